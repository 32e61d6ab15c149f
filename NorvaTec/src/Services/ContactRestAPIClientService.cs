/*
 * Sends four kinds of contact message for this device to the server. Each method serializes its
 * request to JSON and posts it to a path built from App.deviceId plus a message-type suffix. The
 * reply is parsed as a DefaultResponse with case-insensitive matching, and a null reply from the
 * HTTP service becomes a null result.
 */
using NorvaTec.Classes.Utils;
using NorvaTec.Models;
using System.Web;
using System.Text.Json;

namespace NorvaTec.Services;

public class ContactRestAPIClientService
{
    public readonly HTTPClientService http;

    public ContactRestAPIClientService(HTTPClientService _http)
    {
        this.http = _http;
    }

    public async Task<DefaultResponse> SendUserMessage(UserMessageRequest message)
    {
        string jsonContent = JsonSerializer.Serialize(message);
        // For a device id of abc the path is /contact/abc/message, with the id inserted as is.
        string? jsonResult = await this.http.PostContentToURL("/contact/" + App.deviceId + "/message", jsonContent);

        // A null return can come either from the post returning no content or from a reply body
        // that is the JSON literal null.
        return jsonResult == null ? null : JsonSerializer.Deserialize<DefaultResponse>(jsonResult, JsonDefaults.CaseInsensitive);
    }

    public async Task<DefaultResponse> SendAnonymousMessage(AnonymousMessageRequest message)
    {
        string jsonContent = JsonSerializer.Serialize(message);
        string? jsonResult = await this.http.PostContentToURL("/contact/" + App.deviceId + "/anonymousMessage", jsonContent);

        return jsonResult == null ? null : JsonSerializer.Deserialize<DefaultResponse>(jsonResult, JsonDefaults.CaseInsensitive);
    }

    public async Task<DefaultResponse> SendComplaint(ComplaintRequest complaint)
    {
        string jsonContent = JsonSerializer.Serialize(complaint);
        string? jsonResult = await this.http.PostContentToURL("/contact/" + App.deviceId + "/complaint", jsonContent);

        return jsonResult == null ? null : JsonSerializer.Deserialize<DefaultResponse>(jsonResult, JsonDefaults.CaseInsensitive);
    }

    public async Task<DefaultResponse> SendOpinion(OpinionRequest opinion)
    {
        string jsonContent = JsonSerializer.Serialize(opinion);
        string? jsonResult = await this.http.PostContentToURL("/contact/" + App.deviceId + "/opinion", jsonContent);

        return jsonResult == null ? null : JsonSerializer.Deserialize<DefaultResponse>(jsonResult, JsonDefaults.CaseInsensitive);
    }
}
