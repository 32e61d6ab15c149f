/*
 * Reads data for the hospitalized patient tied to this device. Both requests put the URL-encoded
 * App.deviceId in the path, and the appointments request adds /appointments. Each reply is parsed
 * case-insensitively into its response type, or gives null when the HTTP service returns no
 * content.
 */
using NorvaTec.Classes.Utils;
using NorvaTec.Models;
using System.Web;
using System.Text.Json;

namespace NorvaTec.Services;

public class HospitalizedPatientRestAPIClientService
{
    public readonly HTTPClientService http;

    public HospitalizedPatientRestAPIClientService(HTTPClientService _http)
    {
        this.http = _http;
    }

    public async Task<HospitalizedPatientInfoResponse> GetHospitalizedPatientInfo(string patientId)
    {
        var result = await this.http.GetContentFromURL("/hospitalizedPatient/" + HttpUtility.UrlEncode(App.deviceId));

        return result == null ? null : JsonSerializer.Deserialize<HospitalizedPatientInfoResponse>(result, JsonDefaults.CaseInsensitive);
    }

    public async Task<HospitalizedPatientAppointmentsResponse> GetHospitalizedPatientAppointments(string patientId)
    {
        // For a device id of a b the path is /hospitalizedPatient/a+b/appointments, because
        // UrlEncode turns a space into a plus sign.
        var result = await this.http.GetContentFromURL("/hospitalizedPatient/" + HttpUtility.UrlEncode(App.deviceId) + "/appointments");

        return result == null ? null : JsonSerializer.Deserialize<HospitalizedPatientAppointmentsResponse>(result, JsonDefaults.CaseInsensitive);
    }
}
