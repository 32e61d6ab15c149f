using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using NorvaTec.Classes.Utils;
using NorvaTec.Models;

namespace NorvaTec.Services;

/// <summary>
/// Shared client of the REST API: routes are relative to APIUrl(), bodies are JSON, and the token
/// kept at sign-in goes with every call. A call with no good answer gives null.
/// </summary>
public class HTTPClientService
{
    /// <summary>
    /// Preferences key of the API base URL (absolute, with no trailing "/").
    /// </summary>
    public const string APIUrlKey = "api_url";

    private readonly SecureStorageService secureStorage;
    private readonly HttpClient client = new HttpClient();

    public HTTPClientService(SecureStorageService _secureStorage)
    {
        this.secureStorage = _secureStorage;
    }

    public string APIUrl()
    {
        return Preferences.Default.Get(APIUrlKey, "").TrimEnd('/');
    }

    public async Task<string?> GetContentFromURL(string relativeRoute)
    {
        return await Send(new HttpRequestMessage(HttpMethod.Get, APIUrl() + relativeRoute));
    }

    public async Task<string?> PostContentToURL(string relativeRoute, string jsonBody)
    {
        var request = new HttpRequestMessage(HttpMethod.Post, APIUrl() + relativeRoute);
        request.Content = new StringContent(jsonBody, Encoding.UTF8, "application/json");
        return await Send(request);
    }

    /// <summary>
    /// Signs in: on a valid answer the token and the user id are kept ("jwt", "uid") and sent
    /// with the later calls.
    /// </summary>
    public async Task<AuthResponse> AuthenticateWithCredentialsToURL(string route, AuthRequest authRequest)
    {
        var content = await PostContentToURL(route, JsonSerializer.Serialize(authRequest));
        if (content == null) return null;

        var response = JsonSerializer.Deserialize<AuthResponse>(content, JsonDefaults.CaseInsensitive);
        if (response != null && response.Valid)
        {
            this.secureStorage.SetValue("jwt", response.Token);
            this.secureStorage.SetValue("uid", response.UserId);
        }
        return response;
    }

    public async Task LogoutToUrl(string route)
    {
        await PostContentToURL(route, "{}");
        LocalLogout();
    }

    /// <summary>
    /// Forgets the token and the user id kept at sign-in.
    /// </summary>
    public void LocalLogout()
    {
        this.secureStorage.DeleteKey("jwt");
        this.secureStorage.DeleteKey("uid");
    }

    private async Task<string?> Send(HttpRequestMessage request)
    {
        try
        {
            if (this.secureStorage.HasKey("jwt"))
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", this.secureStorage.GetValue("jwt"));

            using var response = await client.SendAsync(request);
            if (!response.IsSuccessStatusCode) return null;

            var content = await response.Content.ReadAsStringAsync();
            return string.IsNullOrWhiteSpace(content) ? null : content;
        }
        catch (Exception)
        {
            return null;
        }
    }
}
