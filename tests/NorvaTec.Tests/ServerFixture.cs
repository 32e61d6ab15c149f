using NorvaTec.Models;
using NorvaTec.Server;
using NorvaTec.Services;

namespace NorvaTec.Tests;

/// <summary>
/// A test against the server stand-in: a fresh server on 127.0.0.1 (any free port), with the
/// app's API and news feed settings pointing at it.
/// </summary>
public abstract class ServerTest : PlatformTest, IAsyncLifetime
{
    protected HospitalServer Server;
    protected SecureStorageService Storage;
    protected HTTPClientService Http;

    public async Task InitializeAsync()
    {
        this.Server = await HospitalServer.StartAsync(0);
        Preferences.Default.Set(HTTPClientService.APIUrlKey, this.Server.Url);
        Preferences.Default.Set(NewsRSSReaderService.NewsFeedUrlKey, this.Server.Url + "/news/rss.xml");
        this.Storage = new SecureStorageService();
        this.Http = new HTTPClientService(this.Storage);
    }

    public async Task DisposeAsync()
    {
        await this.Server.StopAsync();
    }

    /// <summary>Signs in as the seed's account holder who holds two other patients.</summary>
    protected Task<AuthResponse> SignIn(string password = "1234")
    {
        return new AuthRestAPIClientService(this.Http).Authenticate(new AuthRequest { Username = "TEST0000000001", Password = password });
    }
}
