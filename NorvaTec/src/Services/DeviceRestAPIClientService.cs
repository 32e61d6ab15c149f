/*
 * Calls the server's device endpoints through the shared HTTPClientService. Unbinding and the
 * session check are GET requests with the device UUID in the path. Device information and username
 * binding are posted as serialized JSON. Replies are parsed case-insensitively, and a missing
 * reply yields null everywhere except the session check.
 */
using NorvaTec.Classes.Utils;
using NorvaTec.Models;
using System.Text.Json;

namespace NorvaTec.Services;

public class DeviceRestAPIClientService
{
    public readonly HTTPClientService http;

    public DeviceRestAPIClientService(HTTPClientService _http)
    {
        this.http = _http;
    }

    public async Task<DefaultResponse> RequestUnbindDevice(string uuid)
    {
        var result = await this.http.GetContentFromURL("/device/" + uuid + "/unbind");

        return result == null ? null : JsonSerializer.Deserialize<DefaultResponse>(result, JsonDefaults.CaseInsensitive);
    }

    public async Task<bool> SessionIsValid(string uuid)
    {
        var result = await this.http.GetContentFromURL("/device/" + uuid + "/sessionIsValid");

        // When no content comes back the session counts as valid (true); otherwise the Valid flag
        // of the parsed DefaultResponse decides.
        return result == null ? true : JsonSerializer.Deserialize<DefaultResponse>(result, JsonDefaults.CaseInsensitive).Valid;
    }


    public async Task<DefaultResponse> SendDeviceInformation(DeviceInfo deviceInfo)
    {
        string jsonContent = JsonSerializer.Serialize(deviceInfo);
        string? jsonResult = await this.http.PostContentToURL("/device/saveInformation", jsonContent);

        return jsonResult == null ? null : JsonSerializer.Deserialize<DefaultResponse>(jsonResult, JsonDefaults.CaseInsensitive);
    }

    public async Task<UsernameDeviceBindingResponse> BindUsernameWithDevice(UsernameDeviceBindingRequest deviceBindingInfo)
    {
        string jsonContent = JsonSerializer.Serialize(deviceBindingInfo);
        string? jsonResult = await this.http.PostContentToURL("/device/bindUsername", jsonContent);

        // Unlike the other methods here, the reply is parsed as a UsernameDeviceBindingResponse.
        return jsonResult == null ? null : JsonSerializer.Deserialize<UsernameDeviceBindingResponse>(jsonResult, JsonDefaults.CaseInsensitive);
    }
}
