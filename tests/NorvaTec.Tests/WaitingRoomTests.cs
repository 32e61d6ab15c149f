/*
 * Exercises the surgery and emergencies waiting rooms end to end through the Phone harness,
 * reading rendered screen text, the alert log and the page's view model. WaitFor and Alerted poll
 * every 200 ms up to 50 times, then assert. Tests steer the outcome by editing the fake server's
 * state before the app asks, either the device's followed references or a stored timeline.
 */
using Microsoft.Maui.Storage;
using NorvaTec.ViewModels;
using Plugin.Firebase.CloudMessaging;

namespace NorvaTec.Tests;

public class WaitingRoomTests : AppTest
{
    /// <summary>Waits until the screen shows this text (codes are checked for a second at least).</summary>
    async Task<string> WaitFor(string text)
    {
        // About 10 s at most; on timeout the assertion below fails with the last screen.
        for (int i = 0; i < 50 && !(await this.Screen()).Contains(text); i++)
            await Task.Delay(200);
        string screen = await this.Screen();
        Assert.Contains(text, screen);
        return screen;
    }

    /// <summary>Waits until an alert with this text has been shown.</summary>
    async Task Alerted(string text)
    {
        // Any log line with the text ends the wait, but the assertion also needs the [alert]
        // prefix.
        for (int i = 0; i < 50 && !this.Phone.Log.Any(l => l.Contains(text)); i++)
            await Task.Delay(200);
        Assert.Contains(this.Phone.Log, l => l.StartsWith("[alert]") && l.Contains(text));
    }

    /// <summary>Opens a section from the side menu, which a page builds 600 ms after it shows.</summary>
    async Task Open(string section)
    {
        // Tapping Menú before the side menu exists would miss the section entry.
        await this.SideMenuBuilt();
        await this.Phone.TapAsync("Menú");
        await this.Phone.TapAsync(section);
    }

    async Task EnterCode(string code)
    {
        // Codes are typed without the hyphen; the server then lists them hyphenated, e.g. QUI7781
        // as QUI-7781.
        await this.Phone.TypeAsync("Codi", code);
        await this.Phone.TapAsync("Accedeix");
    }

    async Task SignIn()
    {
        await this.Phone.TapAsync("Àrea personal");
        await this.Phone.TypeAsync("CIP", "TEST0000000001");
        await this.Phone.TypeAsync("Contrasenya", "1234");
        await this.Phone.TapAsync("Entrar");
        // The PIN form appears asynchronously after Entrar, so typing waits for it.
        await this.WaitFor("Repetiu el PIN");
        await this.Phone.TypeAsync("PIN", "1111");
        await this.Phone.TypeAsync("Repetiu el PIN", "1111");
        await this.Phone.TapAsync("Desar");
        await this.WaitFor("[Pacient ingressat]");
    }

    /// <summary>The references the server keeps as followed by this device.</summary>
    List<string> Rooms() => this.Server.State.Device(App.deviceId).WaitingRooms;

    /// <summary>
    /// Throws InvalidCastException if the page on screen has another view model type.
    /// </summary>
    T ViewModel<T>() => (T)this.Phone.Page.BindingContext;

    [Fact]
    public async Task TheSurgeryRoomIsEnteredByCodeThenOpensDirectly()
    {
        await this.SignIn();
        // Menu entries use a typographic apostrophe and page titles a straight one, so each string
        // must keep its own form.
        await this.Open("Sala d’espera de quiròfan");
        Assert.StartsWith("== Sala d'espera de quiròfan ==", await this.WaitFor("<Codi: >"));

        await this.EnterCode("QUI0000");
        await this.Alerted("Codi incorrecte.");
        Assert.Empty(this.Rooms());

        await this.EnterCode("QUI7781");
        string room = await this.WaitFor("ENTRADA BLOC QUIRÚRGIC");
        Assert.Contains("08:05", room);
        Assert.Contains("El cirurgià parlarà amb la família a la sala 2.", room);
        Assert.Equal(new[] { "QUI-7781" }, this.Rooms());

        await this.Phone.TapAsync("Informació");
        Assert.Contains("La sala d'espera de quiròfan us permet seguir", await this.Screen());

        await this.Phone.BackAsync();
        await this.Phone.BackAsync();
        await this.Phone.BackAsync();
        // The reference is now followed, so reopening skips the code page.
        await this.Open("Sala d’espera de quiròfan");
        room = await this.WaitFor("08:40");
        Assert.DoesNotContain("Codi", room);
    }

    [Fact]
    public async Task ThePrivateRoomShowsTheActivePatientAndAPushOpensAFollowedRoom()
    {
        await this.SignIn();
        await this.Phone.TapAsync("Sala d'espera de quiròfan");
        string room = await this.WaitFor("08:05");
        Assert.Contains("Maria Puig Soler", room);
        Assert.Contains("[Canviar usuari actiu]", room);

        // Seeded before the push so the named reference counts as followed.
        this.Rooms().Add("QUI-3390");
        // A WAITING_ROOM push naming another reference switches the open room to it.
        await this.Phone.TapPushAsync(new FCMNotification
        {
            Title = "Sala d'espera",
            Body = "Laia Puig Ferrer ha entrat a quiròfan.",
            Data = new Dictionary<string, string> { ["type"] = "WAITING_ROOM", ["idAppointment"] = "QUI-3390" }
        });
        room = await this.WaitFor("09:10");
        Assert.StartsWith("== Sala d'espera de quiròfan ==", room);
        Assert.DoesNotContain("08:05", room);
        Assert.Equal("QUI-3390", this.ViewModel<WaitingRoomViewModel>().SelectedReferenceId);
    }

    [Fact]
    public async Task TheEmergenciesRoomIsEnteredByCodeAndAddsAnIntervention()
    {
        await this.Open("Sala d’espera d'urgències");
        await this.EnterCode("URG4521");
        string room = await this.WaitFor("Triatge");
        Assert.Contains("17:05", room);
        Assert.Contains("En observació al box 4.", room);
        Assert.DoesNotContain("Seleccionat", room);

        // A second code added from inside the room becomes the selected intervention, and its
        // timeline replaces the first.
        await this.Phone.TapAsync("Afegeix una intervenció");
        await this.EnterCode("URG6610");
        room = await this.WaitFor("18:30");
        Assert.StartsWith("== Sala d'espera d'urgències ==", room);
        Assert.Contains("[Jordi Puig Ferrer]", room);
        // The marker sits on the line under the selected name, at this exact indentation.
        Assert.Contains("[Laia Puig Ferrer]\n            Seleccionat", room);
        Assert.DoesNotContain("17:05", room);

        await this.Phone.TapAsync("Jordi Puig Ferrer");
        Assert.Contains("17:05", await this.WaitFor("Triatge"));

        await this.Phone.BackAsync();
        await this.Phone.TapAsync("Informació");
        Assert.Contains("La sala d'espera d'urgències us permet seguir", await this.Screen());
    }

    [Fact]
    public async Task EachRoomListsOnlyItsTypeAndSendsACodeOfTheOtherType()
    {
        this.Rooms().Add("QUI-7781");
        await this.Open("Sala d’espera d'urgències");
        // Refused here with an alert, yet this surgery code still ends up followed, as the final
        // subscription order shows.
        await this.EnterCode("QUI3390");
        await this.Alerted("La intervenció és de quiròfan");

        this.Rooms().AddRange(new[] { "URG-4521", "URG-6610" });
        await this.Phone.TapAsync("Actualitza");
        string room = await this.WaitFor("Triatge");
        Assert.Contains("[Jordi Puig Ferrer]", room);
        Assert.DoesNotContain("Maria Puig Soler", room);

        // Backs out however many pages are open until home shows.
        while (this.Phone.Page.Title != "Inici")
            await this.Phone.BackAsync();
        await this.SignIn();
        await this.Open("Sala d’espera de quiròfan");
        room = await this.WaitFor("08:05");
        Assert.DoesNotContain("Jordi Puig Ferrer", room);
        // Order follows the server list: the seeded reference, then the one sent from the
        // emergencies room.
        Assert.Equal(new[] { "QUI-7781", "QUI-3390" }, this.ViewModel<WaitingRoomViewModel>().Subscriptions.Select(s => s.Reference));
    }

    [Fact]
    public async Task TimelineStepsShowTheirTimesAndOnlyTheLatestIsOpaque()
    {
        this.Rooms().AddRange(new[] { "URG-4521", "QUI-7781" });
        await this.Open("Sala d’espera d'urgències");
        await this.WaitFor("Triatge");
        var emergencies = this.ViewModel<EmergenciesWaitingRoomViewModel>();
        Assert.Equal(("Box", "17:05"), (emergencies.StepThreeTimeline.Title, emergencies.StepThreeTimeline.TimeIn));
        // Only the latest filled step is fully opaque; the others are 0.5.
        Assert.Equal(new[] { 0.5f, 0.5f, 1f }, new[] { emergencies.OpacityStepOne, emergencies.OpacityStepTwo, emergencies.OpacityStepThree });

        await this.Phone.BackAsync();
        await this.SignIn();
        await this.Open("Sala d’espera de quiròfan");
        await this.WaitFor("08:05");
        var surgery = this.ViewModel<WaitingRoomViewModel>();
        Assert.Equal(new[] { 0.5f, 0.5f, 1f, 0.5f, 0.5f, 0.5f }, new[] { surgery.OpacityStepOne, surgery.OpacityStepTwo, surgery.OpacityStepThree, surgery.OpacityStepFour, surgery.OpacityStepFive, surgery.OpacityStepSix });

        var step = this.Server.State.WaitingRooms.First(r => r.Reference == "QUI-7781").Timelines[0];
        step["TimeOut"] = "12:40";
        step["TextOut"] = "Ha sortit del bloc.";
        await this.Phone.TapAsync("Actualitza");
        Assert.Contains("Ha sortit del bloc.", await this.WaitFor("12:40"));
        // The instance read before refreshing is checked, so Actualitza must update it in place;
        // full opacity moves from step three to step six.
        Assert.Equal((0.5f, 1f), (surgery.OpacityStepThree, surgery.OpacityStepSix));
    }

    [Fact]
    public async Task WithNoServerTheCodePageOpensAndACodeIsSentOnceAndRefused()
    {
        // Points the API base URL at an unreachable endpoint so requests fail.
        Preferences.Default.Set(NorvaTec.Services.HTTPClientService.APIUrlKey, "http://127.0.0.1:1");
        await this.Open("Sala d’espera d'urgències");
        string page = await this.WaitFor("<Codi: >");
        // No loading indicator may remain once the code page shows.
        Assert.DoesNotContain("[loading]", page);

        await this.Phone.TypeAsync("Codi", "URG4521");
        await this.Phone.TapAsync("Accedeix");
        // The second tap must not produce a second alert.
        await this.Phone.TapAsync("Accedeix");
        await this.Alerted("No s'ha pogut realitzar la operació.");
        // Gives a late second alert time to appear before alerts are counted.
        await Task.Delay(1500);
        Assert.Single(this.Phone.Log, l => l.StartsWith("[alert]"));
        Assert.Contains("<Codi: URG4521>", await this.Screen());
    }
}
