/*
 * Fetches hospital waiting times from the /waitingTimes endpoint, which takes no device id, and
 * returns them deserialized. A null reply from the HTTP call returns null instead of reaching the
 * deserializer.
 */
using NorvaTec.Classes.Utils;
using NorvaTec.Models;
using System;
using System.Text.Json;
using System.Threading.Tasks;
using System.Web;

namespace NorvaTec.Services
{
    public class WaitingTimesRestAPIClientService
    {
        public readonly HTTPClientService http;

        public WaitingTimesRestAPIClientService(HTTPClientService _http)
        {
            http = _http;
        }

        public async Task<HospitalWaitingTimesResponse> GetWaitingTimes()
        {
            string result = await http.GetContentFromURL("/waitingTimes"); if (result == null) { return null; }
            return JsonSerializer.Deserialize<HospitalWaitingTimesResponse>(result, JsonDefaults.CaseInsensitive);
        }
    }
}
