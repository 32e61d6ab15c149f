/*
 * Fetches the device's pending requests with one GET whose path carries the URL-encoded device id,
 * and reads the body case-insensitively into a PendingRequestsResponse.
 */
using NorvaTec.Classes.Utils;
using NorvaTec.Models;
using System;
using System.Text.Json;
using System.Threading.Tasks;
using System.Web;

namespace NorvaTec.Services
{
    public class PendingRequestsRestAPIClientService
    {
        public readonly HTTPClientService http;

        public PendingRequestsRestAPIClientService(HTTPClientService _http)
        {
            http = _http;
        }

        /// <summary>
        /// patientId is not used; the request is keyed only by the device id.
        /// </summary>
        public async Task<PendingRequestsResponse> GetPendingRequests(string patientId)
        {
            // Only null counts as no result here, so an empty body still reaches the deserializer,
            // which throws on empty input.
            string result = await http.GetContentFromURL("/pendingRequests/" + HttpUtility.UrlEncode(App.deviceId)); if (result == null) { return null; }
            return JsonSerializer.Deserialize<PendingRequestsResponse>(result, JsonDefaults.CaseInsensitive);
        }
    }
}
