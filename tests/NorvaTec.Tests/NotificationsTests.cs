/*
 * Drives contact, surveys, the notification centre, pushes, badges and settings through the
 * running app, and also calls the notification services from the app's container directly. Pushes
 * are built from a short key=value string and are either received or tapped on the phone. Some
 * tests then check the server's State for what arrived: recorded messages, read flags, tokens and
 * topics. Others preset secure-storage keys such as locked, pin or subscriptions to steer the app.
 */
using Microsoft.Maui.Controls;
using NorvaTec.Classes.Utils;
using NorvaTec.Models;
using NorvaTec.Services;
using Plugin.Firebase.CloudMessaging;

namespace NorvaTec.Tests;

/// <summary>
/// Contact, surveys, the notification centre, pushes, badges and settings, through the app.
/// </summary>
public class NotificationsTests : AppTest
{
    /// <summary>
    /// "type=NEWS,idNews=x" gives Data {type: NEWS, idNews: x} and the body "title."; keys and
    /// values must contain no commas or equals signs.
    /// </summary>
    static FCMNotification Push(string title, string data) => new FCMNotification
    {
        Title = title,
        Body = title + ".",
        Data = data.Split(',').Select(pair => pair.Split('=')).ToDictionary(pair => pair[0], pair => pair[1])
    };

    /// <summary>
    /// Both are looked up in the app's service container on every access rather than kept in
    /// fields.
    /// </summary>
    NotificationsClientService Notifications => ServiceHelper.Get<NotificationsClientService>();

    SecureStorageService Storage => ServiceHelper.Get<SecureStorageService>();

    /// <summary>
    /// Unlike the appointments helper, it matches the raw screen text and, after up to about five
    /// seconds of polling, reads the screen once more for the result.
    /// </summary>
    async Task<string> WaitFor(string text)
    {
        for (int i = 0; i < 50 && !(await this.Screen()).Contains(text); i++)
            await Task.Delay(100);
        return await this.Screen();
    }

    /// <summary>Opens a section from the side menu, which a page builds 600 ms after it shows.</summary>
    async Task Open(string section)
    {
        await this.SideMenuBuilt();
        await this.Phone.TapAsync("Menú");
        await this.Phone.TapAsync(section);
    }

    static async Task Until(Func<bool> condition)
    {
        // Polls for about five seconds, then asserts once more, so a condition still false fails
        // the test.
        for (int i = 0; i < 50 && !condition(); i++)
            await Task.Delay(100);
        Assert.True(condition());
    }

    async Task SignIn()
    {
        await this.Phone.TapAsync("Àrea personal");
        await this.Phone.TypeAsync("CIP", "TEST0000000001");
        await this.Phone.TypeAsync("Contrasenya", "1234");
        await this.Phone.TapAsync("Entrar");
        await this.WaitFor("Repetiu el PIN");
        await this.Phone.TypeAsync("PIN", "1111");
        await this.Phone.TypeAsync("Repetiu el PIN", "1111");
        await this.Phone.TapAsync("Desar");
        // Sign-in counts as done once the personal area shows its Cites button.
        await this.WaitFor("[Cites]");
    }

    async Task Unlock()
    {
        await this.WaitFor("Introdueix el teu PIN");
        // Four taps of 1 enter 1111, the PIN that SignIn saves.
        for (int i = 0; i < 4; i++)
            await this.Phone.TapAsync("1");
        await this.Phone.TapAsync("Entrar");
    }

    /// <summary>
    /// Sends the contact form twice. Signed out, name and email are required and the message is
    /// recorded as anonymous with no user. Signed in, the name field is gone and the message is
    /// recorded under user u1.
    /// </summary>
    [Fact]
    public async Task ContactSendsAnAnonymousMessageOrTheUsersMessage()
    {
        await this.Open("Contacte");
        await this.Phone.TypeAsync("Nom", "Anna Vidal");
        await this.Phone.TapAsync("ENVIAR");
        // With only the name filled in, the app does not send and logs the empty-fields warning as
        // its last log line.
        Assert.Contains("hi ha camps sense omplir", this.Phone.Log.Last());
        await this.Phone.TypeAsync("Correu electrònic", "anna@example.com");
        await this.Phone.TypeAsync("Missatge", "Hola");
        await this.Phone.TapAsync("ENVIAR");
        Assert.Contains("El missatge s'ha enviat correctament.", await this.WaitFor("enviat"));
        var anonymous = this.Server.State.Recorded.Single();
        Assert.Equal(("anonymousMessage", null, "anna@example.com"), (anonymous.Kind, anonymous.UserId, (string)anonymous.Body["Email"]));

        await this.Phone.BackAsync();
        await this.SignIn();
        await this.Open("Contacte");
        // Entries show in the screen text as "<label", so the absence of "<Nom" means the
        // signed-in form has no name field.
        Assert.DoesNotContain("<Nom", await this.Screen());
        await this.Phone.TypeAsync("Missatge", "Canvi de telèfon");
        await this.Phone.TapAsync("ENVIAR");
        await this.WaitFor("enviat");
        var message = this.Server.State.Recorded.Last();
        Assert.Equal(("message", "u1", "Canvi de telèfon"), (message.Kind, message.UserId, (string)message.Body["Message"]));
    }

    [Fact]
    public async Task SurveysOpenTheirLinkInTheBrowser()
    {
        await this.Open("Enquestes");
        Assert.Contains("L'app Norvatec", await this.Screen());

        await this.Phone.TapAsync("PARTICIPAR");
        // PARTICIPAR logs the survey's link as opened in the browser, the last log line.
        Assert.Equal("[browser] https://www.hospital-news.example/enquestes/satisfaccio", this.Phone.Log.Last());
    }

    /// <summary>
    /// A push received while the app runs joins the server's notifications in one list. The order
    /// check passes when the six titles appear on screen in the given order, with the device's new
    /// push first.
    /// </summary>
    [Fact]
    public async Task TheCentreMergesTheDeviceAndServerNotificationsAndMarksTheOpenedOneRead()
    {
        await this.SignIn();
        await this.Phone.ReceivePushAsync(Push("Jornada de portes obertes", "type=NEWS,idNews=" + this.Server.Url + "/news/nova-unitat-cardiologia"));
        await this.Phone.TapAsync("Notificacions");
        string list = await this.WaitFor("Guia de");
        string[] titles = { "Jornada de portes obertes", "Sala d'espera", "Nova cita", "Guia de l'autocontrol", "Canvi de data", "Notícia" };
        Assert.Equal(titles, titles.OrderBy(t => list.IndexOf(t)));

        await this.Phone.TapAsync("Guia de l'autocontrol");
        // Opening n5 shows its PDF in a web view and clears its unread flag on the server.
        Assert.Contains("guia.pdf]", await this.WaitFor("[web"));
        Assert.False(this.Server.State.Notifications.Single(n => n.Id == "n5").IsUnread);
        // Once the web view is closed, the group opened under it still opens its contents.
        await this.Phone.TapAsync("Tancar");
        await this.Phone.TapAsync("Documents");
        await this.Phone.TapAsync("Guia de l'autocontrol");
        Assert.Contains("guia.pdf]", await this.WaitFor("[web"));
        // Two backs return to the list, where the received news push opens its article, known by
        // its "600 pacients" text.
        await this.Phone.BackAsync();
        await this.Phone.BackAsync();
        await this.Phone.TapAsync("Jornada");
        Assert.Contains("Nova unitat de cardiologia", await this.WaitFor("600 pacients"));
    }

    /// <summary>
    /// The bell shows 0 before sign-in and the server's 3 unread after, mirrored as a string on the
    /// app icon badge; opening one notification from another page brings both to 2.
    /// </summary>
    [Fact]
    public async Task BellsShowTheUnreadCountOnEveryPageAndOnTheAppIcon()
    {
        Assert.Contains("[toolbar] Notificacions (0) | Menú", await this.Screen());
        await this.SignIn();
        Assert.Contains("Notificacions (3)", await this.Screen());
        Assert.Equal("3", ((App)Application.Current).ApplicationIconBadgeNumber);

        await this.Open("Contacte");
        Assert.Contains("[toolbar] Notificacions (3) | Menú", await this.WaitFor("(3)"));
        await this.Phone.TapAsync("Notificacions");
        await this.Phone.TapAsync("Sala d'espera");
        await this.Phone.BackAsync();
        Assert.Contains("Notificacions (2)", await this.WaitFor("(2)"));
        Assert.Equal("2", ((App)Application.Current).ApplicationIconBadgeNumber);
    }

    [Fact]
    public async Task PushesArriveTheTokenReachesTheServerAndATappedPushOpensFromANewIntentOrTheLaunch()
    {
        // The app sends its messaging token some time after launch, so the test waits until the
        // device's server entry holds that same token.
        await Until(() => this.Server.State.Device(App.deviceId).NotificationsToken == FirebaseCloudMessagingImplementation.Token);
        Assert.NotNull(FirebaseCloudMessagingImplementation.Token);

        await this.Phone.ReceivePushAsync(Push("Jornada de portes obertes", "type=NEWS,idNews=x"));
        // A received push is stored on the device, with its body as the message.
        Assert.Equal("Jornada de portes obertes.", this.Notifications.NotificationsStoredInDevice.Single().Message);

        await this.Phone.TapPushAsync(Push("Nova cita", "type=NEW_APPOINTMENT,idAppointment=a103"));
        // Signed out, a tapped appointment push does not open: the app logs that sign-in is needed
        // and shows the sign-in form.
        Assert.Contains("Cal que estigui autentificat", string.Join("\n", this.Phone.Log));
        Assert.Contains("<CIP: >", await this.Screen());

        string news = this.Server.Url + "/news/nova-unitat-cardiologia";
        string data = Path.Combine(Path.GetTempPath(), "norvatec-tests", Guid.NewGuid().ToString("N"));
        // A second launch, in a fresh data directory, starts from a tap intent for a news push;
        // the article must open from the launch itself.
        await this.Phone.LaunchAsync(this.Server.Url, this.Server.Url + "/news/rss.xml", data, FirebaseCloudMessagingImplementation.CreateTapIntent(Push("Notícia", "type=NEWS,idNews=" + news)));
        Assert.Contains("600 pacients", await this.WaitFor("600 pacients"));
    }

    /// <summary>
    /// With locked set, appointment and waiting-room pushes open only after the PIN. The second
    /// push, tapped with no new lock, opens straight away.
    /// </summary>
    [Fact]
    public async Task AppointmentAndWaitingRoomPushesOpenThroughTheLockScreenWhenLocked()
    {
        await this.SignIn();
        this.Storage.SetValue("locked", "true");
        await this.Phone.TapPushAsync(Push("Nova cita", "type=NEW_APPOINTMENT,idAppointment=a103"));
        await this.Unlock();
        Assert.Contains("Consulta de traumatologia", await this.WaitFor("Detall cita"));

        await this.Phone.BackAsync();
        await this.Phone.TapPushAsync(Push("Canvi de data", "type=CHANGE_APPOINTMENT_DATE,idAppointment=a104"));
        Assert.Contains("Detall cita", await this.WaitFor("Detall cita"));

        await this.Phone.BackAsync();
        this.Storage.SetValue("locked", "true");
        // The device follows room QUI-7781 on the server before that room's push is tapped.
        this.Server.State.Device(App.deviceId).WaitingRooms.Add("QUI-7781");
        await this.Phone.TapPushAsync(Push("Sala d'espera", "type=WAITING_ROOM,idAppointment=QUI-7781"));
        await this.Unlock();
        Assert.StartsWith("== Sala d'espera de quiròfan ==", await this.WaitFor("parlarà amb la família"));
        // Nothing about emergencies may appear in the log while the surgery waiting room opens.
        Assert.DoesNotContain("urgències", string.Join("\n", this.Phone.Log));
    }

    [Fact]
    public async Task TheCentreOpensAnAppointmentThroughTheLockScreenWhenLocked()
    {
        await this.SignIn();
        this.Storage.SetValue("locked", "true");
        await this.Phone.TapAsync("Notificacions");
        await this.WaitFor("Nova cita");
        await this.Phone.TapAsync("Nova cita");
        await this.Unlock();
        Assert.Contains("Consulta de traumatologia", await this.WaitFor("Detall cita"));
    }

    /// <summary>
    /// Toggling two topics must reach both the server's device entry and the Firebase
    /// subscriptions, and show as on when the page reopens. Unbinding clears the device's user on
    /// the server, hides the option and brings the bell back to 0.
    /// </summary>
    [Fact]
    public async Task SettingsChangeTheSubscriptionsThereAndInFirebaseAndUnbindTheDevice()
    {
        await this.SignIn();
        await this.Open("Configuració");
        await this.Phone.ToggleAsync("Notícies");
        await this.Phone.ToggleAsync("Diabetis");
        var device = this.Server.State.Device(App.deviceId);
        await Until(() => device.Topics.Count == 2);
        // Sorted because the two toggles may reach Firebase in either order; the ids are
        // lowercase, news for Notícies.
        Assert.Equal(new[] { "diabetis", "news" }, FirebaseCloudMessagingImplementation.SubscribedTopics.Order());

        await this.Phone.TapAsync("Tancar");
        await this.Open("Configuració");
        Assert.Contains("(on) Notícies", await this.WaitFor("(on) Diabetis"));
        await this.Phone.TapAsync("Avís legal");
        Assert.StartsWith("== Avís legal ==", await this.Screen());
        await this.Phone.BackAsync();
        await this.Phone.TapAsync("Canviar el PIN");
        Assert.Contains("<PIN nou: >", await this.Screen());
        await this.Phone.BackAsync();

        await this.Phone.TapAsync("Desvincular el dispositiu");
        await this.Phone.TapAsync("DESVINCULAR");
        Assert.Contains("S'ha desvinculat el dispositiu", await this.WaitFor("desvinculat"));
        Assert.Null(device.UserId);
        await this.Phone.TapAsync("TANCAR");
        Assert.DoesNotContain("Desvincular", await this.WaitFor("Avís legal"));
        await this.Phone.TapAsync("Tancar");
        Assert.Contains("Notificacions (0)", await this.WaitFor("(0)"));
    }

    /// <summary>
    /// The read item eight days old drops out while the unread one thirty days old stays. The two
    /// entries with Id "new" come out once, and the six-day server item sits between them, newest
    /// first.
    /// </summary>
    [Fact]
    public void TheListHoldsBothSourcesNewestFirstFromTheLastWeekOrUnread()
    {
        var store = ServiceHelper.Get<NotificationsPersistentDataStore>();
        store.Add(new Notification { Id = "old", Timestamp = DateTime.Now.AddDays(-8) });
        store.Add(new Notification { Id = "oldUnread", Timestamp = DateTime.Now.AddDays(-30), IsUnread = true });
        store.Add(new Notification { Id = "new", Timestamp = DateTime.Now.AddHours(-1) });
        store.Add(new Notification { Id = "new", Timestamp = DateTime.Now });
        this.Notifications.NotificationsStoredInServer.Add(new Notification { Id = "server", Timestamp = DateTime.Now.AddDays(-6) });

        Assert.Equal(new[] { "new", "server", "oldUnread" }, this.Notifications.GetNotifications().Select(n => n.Id));
    }

    [Fact]
    public async Task ServerUnreadCountComesFromTheServerNeedsAPinAndDropsWhenOneIsRead()
    {
        await this.SignIn();
        Assert.Equal(3, this.Notifications.UnreadServerNotificationsCount);
        await this.Notifications.MarkNotificationAsRead("n1");
        Assert.Equal(2, this.Notifications.UnreadServerNotificationsCount);
        Assert.False(this.Server.State.Notifications.Single(n => n.Id == "n1").IsUnread);

        // Without a stored PIN the server list is not loaded: it is emptied and the unread count
        // falls to 0.
        this.Storage.DeleteKey("pin");
        await this.Notifications.LoadNotificationsStoredInServer();
        Assert.Empty(this.Notifications.NotificationsStoredInServer);
        Assert.Equal(0, this.Notifications.UnreadServerNotificationsCount);
    }

    [Fact]
    public async Task StoredTopicsAreRestoredOnTheServerInFirebaseAndAsGroupTags()
    {
        // A JSON array of topic ids; restoring sends them to the server, subscribes them in
        // Firebase and marks them as group subscriptions.
        this.Storage.SetValue("subscriptions", "[\"diabetis\",\"events\"]");
        await this.Notifications.RestoreSubscriptions();

        Assert.Equal(new[] { "diabetis", "events" }, this.Server.State.Device(App.deviceId).Topics);
        Assert.Equal(new[] { "diabetis", "events" }, FirebaseCloudMessagingImplementation.SubscribedTopics.Order());
        Assert.True(ServiceHelper.Get<GroupSubscriptionsClientService>().IsSubscribed("diabetis"));
    }

    [Fact]
    public async Task ANewTokenIsSentOnceAndBringsBackTheServersTopics()
    {
        var device = this.Server.State.Device(App.deviceId);
        await Until(() => device.NotificationsToken != null);
        device.Topics.Add("cardiologia");
        device.NotificationsToken = "other";
        // Passing the token the app already sent changes nothing on the server, so the "other"
        // planted there stays.
        await this.Notifications.UpdateDeviceNotificationsTokenIfNeeded(FirebaseCloudMessagingImplementation.Token);
        Assert.Equal("other", device.NotificationsToken);

        // A different token is sent, and the topics the server holds for the device, cardiologia
        // here, come back into storage as a JSON array and into Firebase.
        await this.Notifications.UpdateDeviceNotificationsTokenIfNeeded("new-token");
        Assert.Equal("new-token", device.NotificationsToken);
        Assert.Equal("[\"cardiologia\"]", this.Storage.GetValue("subscriptions"));
        Assert.Contains("cardiologia", FirebaseCloudMessagingImplementation.SubscribedTopics);
    }
}
