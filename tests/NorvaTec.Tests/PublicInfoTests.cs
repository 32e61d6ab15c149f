/*
 * Drives the app's public screens end to end on a test phone. Each test taps labelled controls,
 * reads the rendered screen as text, and checks both that text and the log lines the phone records
 * for opened links and shown alerts. The screen text marks images, carousels, web views and a
 * loading state with bracketed tags, and the assertions match those tags. Loads from the test
 * server finish after the screen goes quiet, so ScreenWith, StoresFetched and LoadingEnded poll
 * every 200 ms up to 50 times (about 10 seconds) before asserting. Some tests edit the server's
 * state or relaunch the phone with a fresh data folder mid-test, to exercise fetched, shipped and
 * failing data.
 */
using System.Globalization;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using NorvaTec.Models;
using NorvaTec.ViewModels;
using Plugin.Firebase.CloudMessaging;

namespace NorvaTec.Tests;

/// <summary>
/// Every test begins by tapping a home-screen entry, so each relies on the app already standing on
/// its start screen when the test body runs.
/// </summary>
public class PublicInfoTests : AppTest
{
    /// <summary>Waits until the screen shows this text (the app's loads outlast the UI's quiet time).</summary>
    async Task<string> ScreenWith(string text)
    {
        // Starts empty so the loop's first check fails and at least one read happens after a 200
        // ms delay; if the text never appears, the final assert reports the last screen read.
        string screen = "";
        for (int i = 0; i < 50 && !screen.Contains(text); i++)
        {
            await Task.Delay(200);
            screen = await this.Screen();
        }
        Assert.Contains(text, screen);
        return screen;
    }

    /// <summary>The screen's lines, without their indentation.</summary>
    async Task<string[]> Lines() => (await this.Screen()).Split('\n').Select(l => l.Trim()).ToArray();

    /// <summary>Waits until the start has kept the server's groups (fetched after its centres).</summary>
    async Task StoresFetched()
    {
        // A new service instance is enough because the check reads the device storage the app
        // writes to. After 50 tries the method returns silently even if the key never appeared,
        // and the taps that follow then see whatever data the app holds.
        var storage = new NorvaTec.Services.SecureStorageService();
        for (int i = 0; i < 50 && !storage.HasKey("groups.json", true); i++)
            await Task.Delay(200);
    }

    /// <summary>
    /// Reads the topics straight from the server's device record, so tests check what the app
    /// actually sent rather than what it shows.
    /// </summary>
    List<string> ServerTopics() => this.Server.State.Device(App.deviceId).Topics;

    [Fact]
    public async Task UrgenciesShowEachHospitalsWaitingTimesAndTheStoreLinks()
    {
        await this.Phone.TapAsync("Urgències");
        string urgencies = await this.Screen();
        Assert.Contains("Hospital General Norvatec", urgencies);
        Assert.Contains("Hospital Norvatec Nord", urgencies);

        await this.Phone.TapAsync("Hospital Norvatec Nord");
        // Waiting times load after the tap, so the wait is on a time this hospital's data returns.
        // The heading check confirms the page belongs to that hospital, and the missing 'Urgències
        // adults' line shows that only its own times are listed.
        string times = await this.ScreenWith("Urgències 1 h 10 min");
        Assert.StartsWith("== Hospital Norvatec Nord ==", times);
        Assert.DoesNotContain("Urgències adults", times);

        await this.Phone.BackAsync();
        // The store entries open the browser instead of a page in the app, and the phone logs each
        // one as a '[browser] <url>' line.
        await this.Phone.TapAsync("061 CatSalut Respon");
        await this.Phone.TapAsync("Farmàcies");
        Assert.Contains("[browser] https://play.google.com/store/apps/details?id=cat.gencat.mobi.sem", this.Phone.Log);
        Assert.Contains("[browser] https://play.google.com/store/apps/details?id=net.cofb.android.farmaguia", this.Phone.Log);
    }

    [Fact]
    public async Task ACentreShowsItsPicturesWhereItIsAndItsServices()
    {
        await this.Phone.TapAsync("Centres");
        await this.Phone.TapAsync("Hospital General Norvatec");
        string[] where = await this.Lines();
        // Picture URLs are the server's address plus the centre's file path and a 1-based index,
        // so two pictures give the line '<base>1, <base>2'.
        string pictures = this.Server.Url + "/files/center/HGN/image/";
        Assert.Contains($"carousel: {pictures}1, {pictures}2", where);
        Assert.Contains("Carrer Major, 1, 08001 Barcelona", where);

        await this.Phone.TapAsync("Veure al mapa");
        await this.Phone.TapAsync("930000002");
        await this.Phone.TapAsync("Horaris");
        // SERVEIS switches tab; the address disappearing shows that the info tab's content was
        // replaced rather than appended to.
        await this.Phone.TapAsync("SERVEIS");
        string services = await this.Screen();
        Assert.Contains("Atenció al pacient", services);
        Assert.Contains("Documentació clínica", services);
        Assert.DoesNotContain("Carrer Major", services);
        await this.Phone.TapAsync("Condicions");

        // Assert.Equal compares sequences, so the four browser lines must appear in exactly the
        // order the links were tapped.
        Assert.Equal(new[]
        {
            "[browser] http://maps.google.com/?daddr=41.3870,2.1700",
            "[browser] tel:930000002",
            "[browser] https://www.hospital-news.example/transport",
            "[browser] https://www.hospital-news.example/wifi"
        }, this.Phone.Log.Where(l => l.StartsWith("[browser]")));

        // A link kept without its scheme: the app says it cannot open it.
        this.Server.State.Files["centers.json"]["hgn"]["Info"][2]["Link"] = "www.hospital-news.example/transport";
        // Relaunches against the same server with a new data folder and waits for the stores, so
        // the edited centre data is fetched anew before the centre is opened.
        await this.Phone.LaunchAsync(this.Server.Url, null, Path.Combine(Path.GetTempPath(), "norvatec-tests", Guid.NewGuid().ToString("N")));
        await this.StoresFetched();
        await this.Phone.TapAsync("Centres");
        await this.Phone.TapAsync("Hospital General Norvatec");
        await this.Phone.TapAsync("Horaris");
        // Log.Last() requires the alert to be the newest log entry, so no browser line may follow
        // the tap.
        Assert.Contains("No s'ha pogut obrir l'enllaç", this.Phone.Log.Last());
    }

    [Fact]
    public async Task GroupsShowAsGridOrListAndOpenTheirContentFolders()
    {
        await this.Phone.TapAsync("Grups de pacients");
        Assert.Contains("[image File: grid_icon]", await this.Screen());
        await this.Phone.TapAsync("grid_icon");
        // The container's child type tells the two layouts apart: grid_icon switches it to a Grid,
        // and list_icon switches it back to a VerticalStackLayout.
        Assert.IsType<Grid>(((ScrollView)this.Phone.Page.FindByName("ContentContainer")).Content);
        string grid = await this.Screen();
        Assert.Contains("[image File: list_icon]", grid);
        Assert.Contains("[Cardiologia]", grid);
        await this.Phone.TapAsync("list_icon");
        Assert.IsType<VerticalStackLayout>(((ScrollView)this.Phone.Page.FindByName("ContentContainer")).Content);

        await this.Phone.TapAsync("Diabetis");
        // The guide stays hidden until its 'Documents' folder is expanded; after 'Tancar' a second
        // tap on the folder collapses it while the other folder names stay shown.
        Assert.DoesNotContain("Guia de l'autocontrol", await this.Screen());
        await this.Phone.TapAsync("Documents");
        Assert.Contains("Guia de l'autocontrol", await this.Screen());
        await this.Phone.TapAsync("Guia de l'autocontrol");
        // A PDF link opens in an embedded web view at the viewer address held in Guide, whose url
        // parameter is the escaped PDF address.
        Assert.Contains($"[web {Guide}]", await this.Screen());

        await this.Phone.TapAsync("Tancar");
        await this.Phone.TapAsync("Documents");
        string closed = await this.Screen();
        Assert.Contains("Vídeos", closed);
        Assert.DoesNotContain("Guia de l'autocontrol", closed);

        // A content still opens after the notification centre was opened over the group.
        await this.Phone.TapAsync("Notificacions");
        await this.Phone.BackAsync();
        await this.Phone.TapAsync("Documents");
        await this.Phone.TapAsync("Guia de l'autocontrol");
        Assert.Contains($"[web {Guide}]", await this.Screen());
    }

    /// <summary>
    /// This is the form ParsedLink produces for a .pdf link, which the last test checks directly.
    /// </summary>
    const string Guide = "https://drive.google.com/viewerng/viewer?embedded=true&url=https%3A%2F%2Fwww.hospital-news.example%2Fgrups%2Fdiabetis%2Fguia.pdf";

    [Fact]
    public async Task AGroupsBellSubscribesAfterTheConfirmationAndTheSettingsAgree()
    {
        // Waits for the server's groups so that the bells toggled below belong to the fetched
        // list.
        await this.StoresFetched();
        await this.Phone.TapAsync("Grups de pacients");
        // Queues the answer for the next confirmation dialog; cancelling must leave both the icon
        // and the server's topics unchanged.
        this.Phone.Answers.Enqueue("Cancel·lar");
        await this.Phone.TapAsync("icona_notificacio_positiu");
        Assert.DoesNotContain("icona_notificacio_activa_positiu", await this.Screen());
        Assert.Empty(this.ServerTopics());

        // No answer is queued this time and the subscription goes through, so an unanswered
        // confirmation counts as accepted here.
        await this.Phone.TapAsync("icona_notificacio_positiu");
        Assert.Contains("Voleu rebre les notificacions del grup Diabetis?", this.Phone.Log.Last());
        // The pattern ties each bell icon to the group title just before it, so only Diabetis may
        // show the active icon.
        Assert.Matches(@"\[Diabetis\]\s+\[image File: icona_notificacio_activa_positiu\]\s+\[Cardiologia\]\s+\[image File: icona_notificacio_positiu\]", await this.Screen());
        // The subscription must reach both the server's device record and the messaging plugin's
        // own topic list.
        Assert.Equal(new[] { "diabetis" }, this.ServerTopics());
        Assert.Contains("diabetis", FirebaseCloudMessagingImplementation.SubscribedTopics);

        await this.Phone.TapAsync("Menú");
        await this.Phone.TapAsync("Configuració");
        // Waits on a group that only the server's data has, so the settings list is complete
        // before its on/off states are read.
        string settings = await this.ScreenWith("Malalties respiratòries");
        Assert.Matches(@"Diabetis\s+\(on\)", settings);
        Assert.Matches(@"Cardiologia\s+\(off\)", settings);
        await this.Phone.TapAsync("Tancar");

        // Tapping the active bell asks to unsubscribe; with no queued answer it goes through and
        // both topic lists are empty again.
        await this.Phone.TapAsync("icona_notificacio_activa_positiu");
        Assert.Contains("Voleu deixar de rebre les notificacions del grup Diabetis?", this.Phone.Log.Last());
        Assert.DoesNotContain("icona_notificacio_activa_positiu", await this.Screen());
        Assert.Empty(this.ServerTopics());
        Assert.DoesNotContain("diabetis", FirebaseCloudMessagingImplementation.SubscribedTopics);
    }

    [Fact]
    public async Task ContributeListsTheProjectsWithTheirLinksAndTheDonationsTab()
    {
        await this.Phone.TapAsync("Col·labora");
        string projects = await this.Screen();
        // The trailing ', ' requires at least a second picture after the first one.
        Assert.Contains($"carousel: {this.Server.Url}/files/contribute/image/1, ", projects);
        Assert.Contains("Recerca en càncer infantil", projects);
        await this.Phone.TapAsync("Voluntariat");
        Assert.Contains("[browser] https://www.hospital-news.example/collabora/voluntariat", this.Phone.Log);

        // The donations tab replaces the project list, so the 'Voluntariat' label must be gone
        // from the screen.
        await this.Phone.TapAsync("FEU UNA DONACIÓ");
        string donations = await this.Screen();
        Assert.Contains("Amb la vostra donació ens ajudeu", donations);
        Assert.DoesNotContain("Voluntariat", donations);
    }

    [Fact]
    public async Task NewsOpenTheirArticleFromTheListAndFromANotification()
    {
        await this.Phone.TapAsync("Notícies");
        await this.ScreenWith("Jornada de portes obertes");
        await this.Phone.TapAsync("Comença la campanya de vacunació");
        string article = await this.ScreenWith("La campanya de vacunació contra la grip comença dilluns.");
        // Rebuilds the time the server gives the second article, DaysAgo days before today at
        // 10:00 UTC, in local time. For example, DaysAgo 2 on a UTC day 15 gives day 13 at 10:00
        // UTC, and the screen must show that moment's local date.
        var published = DateTime.UtcNow.Date.AddDays(-this.Server.State.News[1].DaysAgo).AddHours(10).ToLocalTime();
        Assert.Contains(published.ToString("dd/MM/yyyy", CultureInfo.CurrentCulture), article);

        await this.Phone.BackAsync();
        await this.Phone.BackAsync();
        // A NEWS push carries the article's URL in idNews, and tapping it must open that article
        // directly.
        await this.Phone.TapPushAsync(new FCMNotification
        {
            Title = "Notícia",
            Body = "Nova unitat de cardiologia.",
            Data = { ["type"] = "NEWS", ["idNews"] = this.Server.Url + "/news/nova-unitat-cardiologia" }
        });
        string opened = await this.ScreenWith("La unitat atendrà més de 600 pacients l'any.");
        Assert.Contains("Nova unitat de cardiologia", opened);

        // An article gone from the site, from the list and from a notification: the loading ends.
        await this.Phone.BackAsync();
        await this.Phone.TapAsync("Notícies");
        await this.ScreenWith("Jornada de portes obertes");
        // The article is removed after the list has shown it, so the tap asks for a page the
        // server no longer has; the test only requires the loading marker to go away.
        this.Server.State.News.RemoveAll(n => n.Slug == "jornada-portes-obertes");
        await this.Phone.TapAsync("Jornada de portes obertes");
        await this.LoadingEnded();
        await this.Phone.BackAsync();
        await this.Phone.BackAsync();
        // The same removed article, reached through a notification, must also end its loading.
        await this.Phone.TapPushAsync(new FCMNotification
        {
            Title = "Notícia",
            Body = "Retirada.",
            Data = { ["type"] = "NEWS", ["idNews"] = this.Server.Url + "/news/jornada-portes-obertes" }
        });
        await this.LoadingEnded();
    }

    /// <summary>
    /// Polls while '[loading]' is on screen for up to about 10 seconds, then fails if the marker is
    /// still there.
    /// </summary>
    async Task LoadingEnded()
    {
        for (int i = 0; i < 50 && (await this.Screen()).Contains("[loading]"); i++)
            await Task.Delay(200);
        Assert.DoesNotContain("[loading]", await this.Screen());
    }

    [Fact]
    public async Task TheShippedCentresAndGroupsServeUntilTheServerAnswers()
    {
        // Started against the server: its copies replace the shipped ones once fetched.
        await this.StoresFetched();
        await this.Phone.TapAsync("Grups de pacients");
        Assert.Contains("[Malalties respiratòries]", await this.Screen());

        // A fresh install with no server to answer.
        await this.Phone.LaunchAsync("http://127.0.0.1:9", null, Path.Combine(Path.GetTempPath(), "norvatec-tests", Guid.NewGuid().ToString("N")));
        await this.Phone.TapAsync("Grups de pacients");
        string groups = await this.Screen();
        // With no server, the app uses its shipped data: the shipped groups lack the respiratory
        // group, and the shipped centre still shows its bus line text.
        Assert.Contains("[Cardiologia]", groups);
        Assert.DoesNotContain("Malalties respiratòries", groups);
        await this.Phone.BackAsync();
        await this.Phone.TapAsync("Centres");
        await this.Phone.TapAsync("Hospital General Norvatec");
        Assert.Contains("Autobusos V15 i H12", await this.Screen());
    }

    [Fact]
    public async Task WaitingTimesAndNewsSaySoWhenTheyCannotBeLoaded()
    {
        // Both the API and the news feed are pointed at an address this test expects to fail
        // before any tap, so every load fails; the app must show an error alert and clear the
        // loading marker.
        Preferences.Default.Set(NorvaTec.Services.HTTPClientService.APIUrlKey, "http://127.0.0.1:9");
        Preferences.Default.Set(NorvaTec.Services.NewsRSSReaderService.NewsFeedUrlKey, "http://127.0.0.1:9/news/rss.xml");

        await this.Phone.TapAsync("Urgències");
        await this.Phone.TapAsync("Hospital General Norvatec");
        await this.ScreenWith("== Hospital General Norvatec ==");
        Assert.DoesNotContain("[loading]", await this.Screen());
        Assert.Contains(this.Phone.Log, l => l.Contains("No s'han pogut carregar els temps d'espera"));

        await this.Phone.BackAsync();
        await this.Phone.BackAsync();
        await this.Phone.TapAsync("Notícies");
        // The news error arrives asynchronously, so the test polls the log for it rather than the
        // screen.
        for (int i = 0; i < 50 && !this.Phone.Log.Any(l => l.Contains("No s'han pogut carregar les notícies")); i++)
            await Task.Delay(200);
        Assert.DoesNotContain("[loading]", await this.Screen());
        Assert.Contains(this.Phone.Log, l => l.Contains("No s'han pogut carregar les notícies"));
    }

    [Fact]
    public async Task OnlyAGroupsEnabledPicturesAreShown()
    {
        // Lines() trims each line, so the exact match means the respiratory group's carousel lists
        // only one picture, and Cardiologia's bare 'carousel:' line means its carousel is empty.
        await this.StoresFetched();
        await this.Phone.TapAsync("Grups de pacients");
        await this.Phone.TapAsync("Malalties respiratòries");
        Assert.Contains($"carousel: {this.Server.Url}/files/group/respiratori/image/1", await this.Lines());
        await this.Phone.BackAsync();
        await this.Phone.TapAsync("Cardiologia");
        Assert.Contains("carousel:", await this.Lines());
    }

    /// <summary>
    /// ParsedLink wraps a link ending in .pdf (upper case included) in the viewer with the address
    /// URL-escaped, and trims the spaces around any other link.
    /// </summary>
    [Fact]
    public void ContentLinksOpenPdfsInTheViewerAndOthersTrimmed()
    {
        Assert.Equal("https://drive.google.com/viewerng/viewer?embedded=true&url=https%3A%2F%2Fx.example%2FGUIA.PDF",
            new ContentExtended(new Content { Link = "https://x.example/GUIA.PDF" }).ParsedLink());
        Assert.Equal("https://x.example/video", new ContentExtended(new Content { Link = " https://x.example/video " }).ParsedLink());
    }
}
