/*
 * Fetches emergency patient details for this device with a GET to /emergenciesPatient/ followed by
 * the URL-encoded App.deviceId. The reply is parsed case-insensitively, or gives null when the
 * HTTP service returns no content.
 */
using NorvaTec.Classes.Utils;
using NorvaTec.Models;
using System.Web;
using System.Text.Json;

namespace NorvaTec.Services;

public class EmergenciesPatientRestAPIClientService
{
    public readonly HTTPClientService http;

    public EmergenciesPatientRestAPIClientService(HTTPClientService _http)
    {
        this.http = _http;
    }

    public async Task<EmergenciesPatientInfoResponse> GetEmergenciesPatientInfo(string patientId)
    {
        var result = await this.http.GetContentFromURL("/emergenciesPatient/" + HttpUtility.UrlEncode(App.deviceId));

        return result == null ? null : JsonSerializer.Deserialize<EmergenciesPatientInfoResponse>(result, JsonDefaults.CaseInsensitive);
    }
}
