namespace NorvaTec.Services;

/// <summary>
/// The same client for debugging: it writes each route and whether it answered to the debug
/// output.
/// </summary>
public class HTTPDebugClientService
{
    private readonly HTTPClientService http;

    public HTTPDebugClientService(HTTPClientService _http)
    {
        this.http = _http;
    }

    public async Task<string?> GetContentFromURL(string relativeRoute)
    {
        var content = await http.GetContentFromURL(relativeRoute);
        System.Diagnostics.Debug.WriteLine($"GET {relativeRoute}: {(content == null ? "no answer" : "ok")}");
        return content;
    }
}
