/*
 * Checks by rendered screen text that home lists no surveys entry, the side menu offers the
 * personal area but not appointments, and its surveys entry opens that section.
 */
namespace NorvaTec.Tests;

public class StartTests : AppTest
{
    [Fact]
    public async Task TheMainMenuOpensASectionThroughTheSideMenu()
    {
        Assert.StartsWith("== Inici ==", await this.Screen());
        Assert.DoesNotContain("[Enquestes]", await this.Screen());

        await this.Phone.TapAsync("Menú");
        string menu = await this.Screen();
        Assert.Contains("[Àrea personal]", menu);
        Assert.DoesNotContain("[Cites]", menu);

        await this.Phone.TapAsync("Enquestes");
        string surveys = await this.Screen();
        Assert.StartsWith("== Enquestes ==", surveys);
        Assert.Contains("Enquesta de satisfacció", surveys);
    }
}
