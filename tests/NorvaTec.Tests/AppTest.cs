using Device;
using Microsoft.Maui;
using NorvaTec.Classes.UI;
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
        await this.SideMenuBuilt();
    }

    public async Task DisposeAsync()
    {
        await this.Server.StopAsync();
    }

    protected Task<string> Screen() => this.Phone.ScreenAsync();

    /// <summary>Waits until the page shown has built its side menu, which it does 600 ms after it shows.</summary>
    protected async Task SideMenuBuilt()
    {
        var menu = SideMenuComponent.instancia;
        for (int i = 0; i < 100 && !await AndroidScreen.UiThread.Run(() => Task.FromResult(menu.CurrentPage == AndroidScreen.CurrentPage && menu.loadedScrollView)); i++)
            await Task.Delay(100);
    }
}
