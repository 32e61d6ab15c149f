/*
 * Wraps the appointment endpoints of a REST backend. Each method builds a relative URL, usually
 * with the URL-encoded App.deviceId as a path segment, and sends it through the shared
 * HTTPClientService with GET or POST. It then deserializes the returned JSON text into a response
 * model using JsonDefaults.CaseInsensitive. A null body from the HTTP service becomes a null
 * result, so callers must check for null before reading Valid or other fields. The class holds no
 * state besides the injected HTTP service.
 */
using System;
using System.Text.Json;
using NorvaTec.Classes.Utils;
using NorvaTec.Models;
using System.Web;

namespace NorvaTec.Services;

public class AppointmentsRestAPIClientService
{
    /// <summary>
    /// Single transport for all calls; every method routes through its GetContentFromURL or
    /// PostContentToURL.
    /// </summary>
    public readonly HTTPClientService http;

    public AppointmentsRestAPIClientService(HTTPClientService _http)
    {
        http = _http;
    }

    public async Task<AppointmentsResponse> GetUpcomingAppointments(string patientId)
    {
        // The request path is keyed by App.deviceId, URL-encoded so characters such as '/' or '+'
        // stay inside one path segment.
        string content = await http.GetContentFromURL($"/upcomingAppointments/{HttpUtility.UrlEncode(App.deviceId)}");
        if (content == null) return null;
        return JsonSerializer.Deserialize<AppointmentsResponse>(content, JsonDefaults.CaseInsensitive);
    }

    public async Task<AppointmentsResponse> GetArchivedAppointments(string patientId)
    {
        string content = await http.GetContentFromURL($"/archivedAppointments/{HttpUtility.UrlEncode(App.deviceId)}");
        if (content == null) return null;
        return JsonSerializer.Deserialize<AppointmentsResponse>(content, JsonDefaults.CaseInsensitive);
    }

    public async Task<AppointmentsResponse> GetQmaticAppointments(string patientId)
    {
        string content = await http.GetContentFromURL($"/qmaticAppointments/{HttpUtility.UrlEncode(App.deviceId)}");
        if (content == null) return null;
        return JsonSerializer.Deserialize<AppointmentsResponse>(content, JsonDefaults.CaseInsensitive);
    }

    public async Task<AppointmentResponse> GetAppointmentDetails(string appointmentId, List<string> patients)
    {
        string patientsJson = JsonSerializer.Serialize(patients);
        // The patient list goes in the POST body as a JSON array, for example ["a","b"], while the
        // device and appointment ids go in the path.
        string content = await http.PostContentToURL($"/appointment/{HttpUtility.UrlEncode(App.deviceId)}/{appointmentId}", patientsJson);
        if (content == null) return null;
        return JsonSerializer.Deserialize<AppointmentResponse>(content, JsonDefaults.CaseInsensitive);
    }

    public async Task<DefaultResponse> ConfirmAppointment(string appointmentId)
    {
        // Unlike the other POSTs, this path carries no device segment, and the body is an empty
        // JSON object.
        string content = await http.PostContentToURL($"/appointment/{appointmentId}/confirm", "{}");
        if (content == null) return null;
        return JsonSerializer.Deserialize<DefaultResponse>(content, JsonDefaults.CaseInsensitive);
    }

    public async Task<DefaultResponse> RequestAppointmentChangeDate(AppointmentChangeDateRequest requestInfo)
    {
        // The whole request object is serialized as the body, and its Id also selects the
        // appointment in the path.
        string requestJson = JsonSerializer.Serialize(requestInfo);
        string content = await http.PostContentToURL($"/appointment/{HttpUtility.UrlEncode(App.deviceId)}/{requestInfo.Id}/requestChangeDate", requestJson);
        if (content == null) return null;
        return JsonSerializer.Deserialize<DefaultResponse>(content, JsonDefaults.CaseInsensitive);
    }

    public async Task<DefaultResponse> RequestAppointmentCancel(AppointmentCancelRequest requestInfo)
    {
        string requestJson = JsonSerializer.Serialize(requestInfo);
        string content = await http.PostContentToURL($"/appointment/{HttpUtility.UrlEncode(App.deviceId)}/{requestInfo.Id}/requestCancel", requestJson);
        if (content == null) return null;
        return JsonSerializer.Deserialize<DefaultResponse>(content, JsonDefaults.CaseInsensitive);
    }

}
