/*
 * Calls the waiting room endpoints for this device and deserializes the replies; each path is
 * built from the URL-encoded App.deviceId. Every method returns null when the HTTP call gives
 * null. Subscribing with a code and asking for a subscription's timeline send small JSON request
 * bodies built here.
 */
using NorvaTec.Classes.Utils;
using NorvaTec.Models;
using System;
using System.Text.Json;
using System.Threading.Tasks;
using System.Web;

namespace NorvaTec.Services
{
    public class WaitingRoomRestAPIClientService
    {
        public readonly HTTPClientService http;

        public WaitingRoomRestAPIClientService(HTTPClientService _http)
        {
            http = _http;
        }

        public async Task<WaitingRoomSubscriptionsResponse> GetSubscriptions()
        {
            string result = await http.GetContentFromURL("/waitingroom/" + HttpUtility.UrlEncode(App.deviceId) + "/subscriptions"); if (result == null) { return null; }
            return JsonSerializer.Deserialize<WaitingRoomSubscriptionsResponse>(result, JsonDefaults.CaseInsensitive);
        }

        public async Task<WaitingRoomTimelineResponse> GetTimelineForSubscription(string reference_id)
        {
            // The reference id travels in the POST body, not the path, so it needs no URL
            // encoding.
            WaitingRoomTimelineRequest requestInfo = new WaitingRoomTimelineRequest();
            requestInfo.ReferenceId = reference_id;
            string content = JsonSerializer.Serialize(requestInfo);
            string result = await http.PostContentToURL("/waitingroom/" + HttpUtility.UrlEncode(App.deviceId) + "/status", content);
            if (result == null) { return null; }
            return JsonSerializer.Deserialize<WaitingRoomTimelineResponse>(result, JsonDefaults.CaseInsensitive);
        }


        public async Task<WaitingRoomTimelineResponse> GetTimelineActivePatient()
		{
			// Uses the patient route rather than a waiting room one and takes no reference id, yet
			// returns the same timeline type as GetTimelineForSubscription.
			string result = await http.GetContentFromURL("/patient/" + HttpUtility.UrlEncode(App.deviceId) + "/surgerystatus"); if (result == null) { return null; }
			return JsonSerializer.Deserialize<WaitingRoomTimelineResponse>(result, JsonDefaults.CaseInsensitive);
		}
        public async Task<WaitingRoomSubscribeResponse> SubscribeWithCode(string code)
        {
            // The code is sent unchanged, with no check here for null or empty values.
            WaitingRoomSubscribeRequest requestInfo = new WaitingRoomSubscribeRequest();
            requestInfo.Code = code;
            string content = JsonSerializer.Serialize(requestInfo);
            string result = await http.PostContentToURL("/waitingroom/" + HttpUtility.UrlEncode(App.deviceId) + "/subscribe", content);
            if (result == null) { return null; }
            return JsonSerializer.Deserialize<WaitingRoomSubscribeResponse>(result, JsonDefaults.CaseInsensitive);
        }
    }
}
