/*
 * Drives the app end to end as the test account's holder, who holds two other patients, and checks
 * both the rendered screen text and what the fake server recorded or stored. Each test starts with
 * SignIn, which logs in, sets a PIN and waits for the signed-in start page. The helpers then poll
 * the screen text instead of sleeping for a fixed time. To switch the active patient, a test
 * queues the patient's name on Phone.Answers before the tap that raises the choice, and
 * ActivePatientOnServer reads the result back from the server's device state. Side-menu contents
 * are checked by their bracketed entries, which differ from patient to patient.
 */
using Microsoft.Maui.Controls;

namespace NorvaTec.Tests;

/// <summary>
/// The patients of the account and the personal services, signed in as TEST0000000001 (Maria,
/// who holds Jordi and Laia): patients list, profile, unsubscribe, unbind, side-menu switch,
/// waiting list, emergencies and hospitalized patient, Zenrato escolta and the claim form.
/// </summary>
public class PatientsTests : AppTest
{
    /// <summary>
    /// Polls the rendered screen every 100 ms for up to 60 tries, about six seconds, then reads it
    /// once more and asserts. A timeout therefore fails with the whole screen in the assertion
    /// message, and callers get the final snapshot for further checks.
    /// </summary>
    async Task<string> WaitFor(string text)
    {
        for (int i = 0; i < 60 && !(await this.Screen()).Contains(text); i++)
            await Task.Delay(100);
        string screen = await this.Screen();
        Assert.Contains(text, screen);
        return screen;
    }

    /// <summary>
    /// Signs in with the holder's ID and password, answers the first-time PIN setup with matching
    /// PINs, and returns only once the signed-in start page shows its feedback entry. Every test
    /// here relies on starting from that page.
    /// </summary>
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
        await this.WaitFor("[Zenrato escolta]");
    }

    /// <summary>Opens the side menu (a page builds it 600 ms after it shows) and returns it.</summary>
    async Task<string> Menu(string button = "Menú")
    {
        await this.SideMenuBuilt();
        await this.Phone.TapAsync(button);
        // The switch-user button sits in the menu header, so its appearance shows the menu is
        // open. Callers use the returned text to check which sections the active patient gets.
        return await this.WaitFor("[Canviar d'usuari]");
    }

    /// <summary>Switches the active patient from the side-menu header.</summary>
    async Task SwitchFromHeader(string fullname, string menuButton = "Menú")
    {
        await this.Menu(menuButton);
        // The name is queued before the tap because the tap is what raises the choice that
        // consumes it.
        this.Phone.Answers.Enqueue(fullname);
        await this.Phone.TapAsync("Canviar d'usuari");
    }

    /// <summary>
    /// Exactly one device must have a signed-in user; Single throws if none or several do, which
    /// fails the test.
    /// </summary>
    string ActivePatientOnServer => this.Server.State.Devices.Values.Single(d => d.UserId != null).ActivePatientId;

    [Fact]
    public async Task ThePatientsListSwitchesTheActivePatientEverywhere()
    {
        await this.SignIn();
        // The list marks the active patient with "Seleccionat"; right after sign-in that is the
        // holder.
        await this.Phone.TapAsync("Usuaris");
        string list = await this.WaitFor("Laia Puig Ferrer");
        Assert.Contains("Seleccionat\n            Maria Puig Soler", list);

        // The queued name picks the first held patient (p2 on the server), and the switch logs a
        // confirmation naming the new active patient.
        this.Phone.Answers.Enqueue("Jordi Puig Ferrer");
        await this.Phone.TapAsync("Seleccionat");
        await this.WaitFor("Seleccionat\n            Jordi Puig Ferrer");
        Assert.Equal("p2", this.ActivePatientOnServer);
        Assert.Contains(this.Phone.Log, l => l.Contains("Jordi Puig Ferrer\nara és l'usuari actiu"));

        // Jordi is at emergencies; Maria's waiting list and admission are hers only.
        string menu = await this.Menu("nav_burger");
        Assert.Contains("Jordi Puig Ferrer\n            Usuari a càrrec\n            [Canviar d'usuari]", menu);
        Assert.Contains("[Pacient urgències]", menu);
        Assert.DoesNotContain("[Llista d'espera]", menu);
        Assert.DoesNotContain("[Pacient ingressat]", menu);

        // The first tap closes the menu. Going back then lands on the personal-area shortcuts,
        // which follow the same patient flags as the menu.
        await this.Phone.TapAsync("nav_burger");
        await this.Phone.BackAsync();
        string tramits = await this.WaitFor("[Pacient urgències]");
        Assert.DoesNotContain("[Llista d'espera]", tramits);
    }

    [Fact]
    public async Task TheHolderAsksToUnsubscribeAndAHeldPatientIsUnbound()
    {
        await this.SignIn();
        await this.Phone.TapAsync("Usuaris");
        await this.WaitFor("Laia Puig Ferrer");

        // The holder's profile offers no unbind action; the holder can only ask to unsubscribe.
        await this.Phone.TapAsync("Titular");
        string profile = await this.WaitFor("== Perfil d'usuari ==");
        Assert.DoesNotContain("Desvincular", profile);
        await this.Phone.TapAsync("Baixa usuari registrat");
        await this.Phone.TypeAsync("Motiu de la baixa", "Canvio de ciutat");
        await this.Phone.TapAsync("CONFIRMA");
        await this.WaitFor("La vostra sol·licitud s'ha enviat correctament.");
        // Single also proves the request was sent only once; its body carries the holder's id p1
        // and the typed reason.
        var unsubscribe = this.Server.State.Recorded.Single(r => r.Kind == "unsubscribe");
        Assert.Equal("p1", (string)unsubscribe.Body["Id"]);
        Assert.Equal("Canvio de ciutat", (string)unsubscribe.Body["Description"]);
        await this.Phone.TapAsync("close_dark_blue");

        await this.WaitFor("Laia Puig Ferrer");
        await this.Phone.TapAsync("Laia Puig Ferrer");
        await this.Phone.TapAsync("Desvincular pacient a càrrec");
        await this.Phone.TapAsync("CONFIRMA");
        await this.WaitFor("La vostra sol·licitud s'ha enviat correctament.");
        await this.Phone.TapAsync("close_dark_blue");
        // The pause lets the list reload after the unbind before it is read.
        await Task.Delay(500);
        string list = await this.WaitFor("Jordi Puig Ferrer");
        Assert.DoesNotContain("Laia", list);
        // The server's first user now holds only p2, so the unbind removed p3 from the holds.
        Assert.Equal(new[] { "p2" }, this.Server.State.Users[0].Holds);
    }

    [Fact]
    public async Task UnbindingTheActiveHeldPatientFallsBackToTheMainPatient()
    {
        await this.SignIn();
        // Makes the first held patient active, so the unbind below targets the active patient.
        await this.SwitchFromHeader("Jordi Puig Ferrer");
        await this.WaitFor("[Pacient urgències]");
        await this.Phone.TapAsync("Usuaris");
        await this.WaitFor("Laia Puig Ferrer");

        await this.Phone.TapAsync("Usuari a càrrec");
        await this.WaitFor("Jordi Puig Ferrer\n      Usuari a càrrec");
        // The queued cancel answers the prompt raised during the first attempt, so nothing is
        // recorded. Unbinding is recorded under the same "unsubscribe" kind, and the second
        // CONFIRMA tap sends it.
        this.Phone.Answers.Enqueue("Cancel·lar");
        await this.Phone.TapAsync("Desvincular pacient a càrrec");
        await this.Phone.TapAsync("CONFIRMA");
        Assert.DoesNotContain(this.Server.State.Recorded, r => r.Kind == "unsubscribe");

        await this.Phone.TapAsync("CONFIRMA");
        await this.WaitFor("La vostra sol·licitud s'ha enviat correctament.");
        await this.Phone.TapAsync("close_dark_blue");
        // After the active patient is unbound, the header falls back to the holder, shows the
        // holder's sections and no longer shows the unbound patient.
        string menu = await this.Menu("nav_burger");
        Assert.Contains("Maria Puig Soler\n            Titular\n            [Canviar d'usuari]", menu);
        Assert.Contains("[Llista d'espera]", menu);
        Assert.DoesNotContain("[Pacient urgències]", menu);
        Assert.DoesNotContain("Jordi", menu);
    }

    [Fact]
    public async Task TheSideMenuHeaderSwitchesThePatientAndThePageBelowFollows()
    {
        await this.SignIn();
        await this.Phone.TapAsync("Usuaris");
        await this.WaitFor("Laia Puig Ferrer");

        // Switching from the menu over the patients list also refreshes that list, which then
        // marks the second held patient (p3 on the server) as active.
        await this.SwitchFromHeader("Laia Puig Ferrer", "nav_burger");
        await this.WaitFor("Laia Puig Ferrer\n            Usuari a càrrec\n            Usuari actiu");
        Assert.Equal("p3", this.ActivePatientOnServer);
        // Closes the menu left open after the switch.
        await this.Phone.TapAsync("nav_burger");

        // A page opened after the switch builds its menu from the stored flags: Laia has none.
        await this.Menu("nav_burger");
        await this.Phone.TapAsync("Zenrato escolta");
        await this.WaitFor("== Zenrato escolta ==");
        // This menu belongs to a page opened after the switch, so none of the five
        // patient-specific sections may appear.
        string menu = await this.Menu();
        foreach (var section in new[] { "Confirmació de cita", "Trieu el menú", "Llista d'espera", "Pacient urgències", "Pacient ingressat" })
            Assert.DoesNotContain("[" + section + "]", menu);

        // Switching back to the holder restores every listed section except emergencies.
        this.Phone.Answers.Enqueue("Maria Puig Soler");
        await this.Phone.TapAsync("Canviar d'usuari");
        await this.Phone.TapAsync("Usuaris");
        menu = await this.Menu("nav_burger");
        foreach (var section in new[] { "Confirmació de cita", "Trieu el menú", "Llista d'espera", "Pacient ingressat" })
            Assert.Contains("[" + section + "]", menu);
    }

    [Fact]
    public async Task TheActivePatientIndicatorSwitchesThePatientsMenuToo()
    {
        await this.SignIn();
        // The appointments page has its own active-patient control; switching there must also
        // update the flags the side menu reads.
        await this.Phone.TapAsync("Cites");
        await this.WaitFor("[Canviar usuari actiu]");
        this.Phone.Answers.Enqueue("Jordi Puig Ferrer");
        await this.Phone.TapAsync("Canviar usuari actiu");
        // The urology appointment appears once the page shows the new patient's appointments.
        await this.WaitFor("Consulta d'urologia");

        string menu = await this.Menu();
        Assert.Contains("[Pacient urgències]", menu);
        Assert.DoesNotContain("[Llista d'espera]", menu);
    }

    [Fact]
    public async Task TheWaitingListShowsThePendingRequestsOrTheNoneMessage()
    {
        await this.SignIn();
        await this.Phone.TapAsync("Llista d'espera");
        string list = await this.WaitFor("Intervenció de cataractes");
        // Each pending request renders as title, origin and date on consecutive lines.
        Assert.Contains("Primera visita de dermatologia\n            Derivació de l'atenció primària\n            02/05/2025", list);
        Assert.DoesNotContain("No teniu cap petició", list);

        // Emptying the holder's requests on the server and reopening the page shows that the list
        // is fetched on each opening, and an empty list gives the none message.
        this.Server.State.Patient("p1").PendingRequests.Clear();
        await this.Phone.BackAsync();
        await this.Phone.TapAsync("Llista d'espera");
        list = await this.WaitFor("No teniu cap petició pendent a la llista d'espera.");
        Assert.DoesNotContain("cataractes", list);
    }

    [Fact]
    public async Task TheEmergenciesPatientPageShowsItsInformationAndImage()
    {
        await this.SignIn();
        // The emergencies section belongs to the first held patient, so the test switches to that
        // patient first.
        await this.SwitchFromHeader("Jordi Puig Ferrer");
        await this.WaitFor("[Pacient urgències]");
        await this.Phone.TapAsync("Pacient urgències");
        string page = await this.WaitFor("== Pacient urgències ==");
        Assert.Contains("Què cal saber si sou a urgències", page);

        // The page must hold exactly one remote image, pointing at the server's
        // emergencies-patient file, and fetching that URL must return a PNG. Single fails if there
        // are no remote images or several.
        var images = this.Phone.Page.GetVisualTreeDescendants().OfType<Image>();
        string url = images.Select(i => i.Source).OfType<UriImageSource>().Single().Uri.ToString();
        Assert.Equal(this.Server.Url + "/files/emergenciesPatient/image", url);
        using var http = new HttpClient();
        Assert.Equal("image/png", (await http.GetAsync(url)).Content.Headers.ContentType.MediaType);
    }

    [Fact]
    public async Task TheHospitalizedPatientPageShowsTheInformationAndTheAppointments()
    {
        await this.SignIn();
        await this.Phone.TapAsync("Pacient ingressat");
        string info = await this.WaitFor("Núria Camps");
        // The information page embeds a web view for the video and names the referring doctor
        // under its heading.
        Assert.Contains("[web https://www.hospital-news.example/pacient-ingressat/video]", info);
        Assert.Contains("DOCTOR/A REFERENT\n            Dr. Marc Serra", info);

        // The appointments tab shows the room location, and the cardiology appointment must not
        // appear there.
        await this.Phone.TapAsync("CITES");
        string appointments = await this.WaitFor("Radiografia de tòrax");
        Assert.Contains("Planta 4 · habitació 412", appointments);
        Assert.DoesNotContain("Consulta de cardiologia", appointments);
    }

    [Fact]
    public async Task ZenratoEscoltaSendsAnOpinionAndTheClaimFormAComplaint()
    {
        await this.SignIn();
        await this.Phone.TapAsync("Zenrato escolta");
        await this.WaitFor("Com valoreu la vostra experiència?");
        // Tapping the fourth face marks it selected and leaves the fifth plain. The server
        // receives a zero-based level, so icon 4 is sent as 3.
        await this.Phone.TapAsync("icona_satisfaccio_4");
        Assert.Contains("[image File: icona_satisfaccio_4_seleccionada]\n            [image File: icona_satisfaccio_5]", await this.Screen());
        await this.Phone.TypeAsync("Missatge", "Molt bona atenció");
        await this.Phone.TapAsync("ENVIAR");
        await this.WaitFor("La vostra opinió s'ha enviat correctament.");
        var opinion = this.Server.State.Recorded.Single(r => r.Kind == "opinion").Body;
        Assert.Equal(3, (int)opinion["SatisfactionLevel"]);
        Assert.Equal("Molt bona atenció", (string)opinion["Message"]);
        await this.Phone.TapAsync("TANCAR");
        // Closing the thanks returns to the personal area, and the menu is opened again to reach
        // the feedback entry.
        await this.WaitFor("[Usuaris]");
        await this.Menu();

        await this.Phone.TapAsync("Zenrato escolta");
        await this.Phone.TapAsync("Vull presentar una reclamació");
        await this.WaitFor("== Reclamació ==");
        await this.Phone.TypeAsync("Nom i cognoms", "Maria Puig Soler");
        await this.Phone.TypeAsync("Correu electrònic", "maria@example.com");
        await this.Phone.TypeAsync("Motiu de la reclamació", "Vaig esperar dues hores");
        await this.Phone.TapAsync("ENVIAR");
        await this.WaitFor("La vostra reclamació s'ha enviat correctament.");
        // The complaint body carries the typed email and reason, and Single shows it was sent only
        // once.
        var complaint = this.Server.State.Recorded.Single(r => r.Kind == "complaint").Body;
        Assert.Equal("maria@example.com", (string)complaint["Email"]);
        Assert.Equal("Vaig esperar dues hores", (string)complaint["Message"]);
        await this.Phone.TapAsync("TANCAR");
        // Closing the complaint confirmation returns to the feedback page, not to the start.
        await this.WaitFor("== Zenrato escolta ==");
    }

    [Fact]
    public async Task AnOpinionNeedsALevelOrAMessageAndAComplaintItsReason()
    {
        await this.SignIn();
        await this.Phone.TapAsync("Zenrato escolta");
        await this.WaitFor("Com valoreu la vostra experiència?");
        // Sending with neither a level nor a message keeps the form open and logs the failure
        // message.
        await this.Phone.TapAsync("ENVIAR");
        await this.WaitFor("[ENVIAR]");
        Assert.Contains(this.Phone.Log, l => l.Contains("El vostre missatge no s'ha pogut enviar."));

        // With a level chosen, an empty message goes as a blank.
        await this.Phone.TapAsync("icona_satisfaccio_1");
        await this.Phone.TapAsync("ENVIAR");
        await this.WaitFor("La vostra opinió s'ha enviat correctament.");
        var opinion = this.Server.State.Recorded.Single(r => r.Kind == "opinion").Body;
        // Icon 1 maps to level 0, and the empty message is sent as a single space.
        Assert.Equal(0, (int)opinion["SatisfactionLevel"]);
        Assert.Equal(" ", (string)opinion["Message"]);
        await this.Phone.TapAsync("TANCAR");

        await this.WaitFor("[Usuaris]");
        await this.Phone.TapAsync("Zenrato escolta");
        await this.Phone.TapAsync("Vull presentar una reclamació");
        await this.Phone.TypeAsync("Nom i cognoms", "Maria Puig Soler");
        // A complaint with a name but no reason stays on the form with the name kept, logs the
        // failure and records nothing on the server.
        await this.Phone.TapAsync("ENVIAR");
        string form = await this.WaitFor("== Reclamació ==");
        Assert.Contains("<Nom i cognoms: Maria Puig Soler>", form);
        Assert.Contains(this.Phone.Log, l => l.Contains("La vostra reclamació no s'ha pogut enviar."));
        Assert.DoesNotContain(this.Server.State.Recorded, r => r.Kind == "complaint");
    }
}
