/*
 * Fetches the survey list from the /surveys endpoint, which takes no device id, and returns it
 * deserialized, or null when the HTTP reply is null.
 */
using NorvaTec.Classes.Utils;
using NorvaTec.Models;
using System;
using System.Text.Json;
using System.Threading.Tasks;
using System.Web;

namespace NorvaTec.Services
{
    public class SurveysRestAPIClientService
    {
        public readonly HTTPClientService http;

        public SurveysRestAPIClientService(HTTPClientService _http) 
        {
            http = _http;
        } 
   
        public async Task<SurveysResponse> GetSurveys()
        { 
            string result = await http.GetContentFromURL("/surveys"); if (result == null) { return null; }
            return JsonSerializer.Deserialize<SurveysResponse>(result, JsonDefaults.CaseInsensitive);
        }
    }
}
