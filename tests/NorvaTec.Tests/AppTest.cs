using Device;
using NorvaTec.Server;

namespace NorvaTec.Tests;

/// <summary>
/// A test through the app as the phone runs it: a fresh server stand-in on 127.0.0.1, and the app
/// freshly installed and launched on the device stand-in against it.
/// </summary>
public abstract class AppTest : IAsyncLifetime
{
    protected HospitalServer Server;
    protected readonly Phone Phone = new Phone();
    readonly string dataDirectory = Path.Combine(Path.GetTempPath(), "norvatec-tests", Guid.NewGuid().ToString("N"));

    public async Task InitializeAsync()
    {
        this.Server = await HospitalServer.StartAsync(0);
        await this.Phone.LaunchAsync(this.Server.Url, this.Server.Url + "/news/rss.xml", this.dataDirectory);
    }

    public async Task DisposeAsync()
    {
        await this.Server.StopAsync();
    }

    protected Task<string> Screen() => this.Phone.ScreenAsync();
}
