/*
 * Exercises the personal area end to end: password sign-in, first-time PIN setup, the lock screen
 * after a restart, PIN change, PIN and password recovery, info pages, the shortcuts and logout.
 * Assertions read three places: the rendered screen text, the log of messages the phone showed,
 * and the app's secure storage. That storage keeps the session token, user id, patients, PIN, lock
 * state and per-patient flags as strings. Restart relaunches the app over the same storage; with a
 * PIN stored, the locked flag is then true, so restricted sections ask for the PIN before they
 * open.
 */
using System.Text.Json.Nodes;
using Microsoft.Maui.Storage;
using NorvaTec.Classes.Utils;
using NorvaTec.Services;
using Plugin.Firebase.CloudMessaging;

namespace NorvaTec.Tests;

/// <summary>
/// The personal area through the app: sign-in, PIN, lock screen, change PIN, recover password,
/// info pages, tràmits and logout.
/// </summary>
public class PersonalAreaTests : AppTest
{
    /// <summary>
    /// Resolved from the app's own service container, so the tests read the same stored values the
    /// app uses.
    /// </summary>
    SecureStorageService Storage => ServiceHelper.Get<SecureStorageService>();

    /// <summary>
    /// Polls the screen up to 50 times at 100 ms intervals, about five seconds, then reads it once
    /// more and asserts, so a timeout fails with the whole screen in the message.
    /// </summary>
    async Task<string> WaitFor(string text)
    {
        for (int i = 0; i < 50 && !(await this.Screen()).Contains(text); i++)
            await Task.Delay(100);
        string screen = await this.Screen();
        Assert.Contains(text, screen);
        return screen;
    }

    /// <summary>
    /// Messages the phone shows go to its log, not to the screen text, so this polls the log in the
    /// same way.
    /// </summary>
    async Task Shown(string text)
    {
        for (int i = 0; i < 50 && !this.Phone.Log.Any(l => l.Contains(text)); i++)
            await Task.Delay(100);
        Assert.Contains(this.Phone.Log, l => l.Contains(text));
    }

    /// <summary>Opens a side-menu entry; a page builds its menu 600 ms after it shows.</summary>
    async Task Open(string section)
    {
        await this.SideMenuBuilt();
        await this.Phone.TapAsync("Menú");
        await this.Phone.TapAsync(section);
    }

    /// <summary>
    /// Only fills in and submits the sign-in form; callers decide what to wait for, which lets a
    /// test try a wrong password.
    /// </summary>
    async Task SignIn(string password = "1234")
    {
        await this.Phone.TapAsync("Àrea personal");
        await this.Phone.TypeAsync("CIP", "TEST0000000001");
        await this.Phone.TypeAsync("Contrasenya", password);
        await this.Phone.TapAsync("Entrar");
    }

    async Task SetPin(string pin, string repeated)
    {
        await this.WaitFor("Repetiu el PIN");
        await this.Phone.TypeAsync("PIN", pin);
        await this.Phone.TypeAsync("Repetiu el PIN", repeated);
        await this.Phone.TapAsync("Desar");
    }

    /// <summary>
    /// The usual starting point: signs in, sets PIN 1111 and waits until the signed-in shortcuts
    /// include Cites.
    /// </summary>
    async Task SignInWithPin()
    {
        await this.SignIn();
        await this.SetPin("1111", "1111");
        await this.WaitFor("[Cites]");
    }

    /// <summary>The app started again on the same phone.</summary>
    async Task Restart()
    {
        // Relaunches against the server and its news feed, using the parent of the app-data
        // folder, so stored values carry over. It returns only after the home page and its menu
        // are ready.
        await this.Phone.LaunchAsync(this.Server.Url, this.Server.Url + "/news/rss.xml", Path.GetDirectoryName(FileSystem.AppDataDirectory));
        await this.WaitFor("== Inici ==");
        await this.SideMenuBuilt();
    }

    async Task TapPin(string pin)
    {
        // Enters the PIN on the keypad one digit tap at a time, then submits.
        foreach (char digit in pin)
            await this.Phone.TapAsync(digit.ToString());
        await this.Phone.TapAsync("Entrar");
    }

    [Fact]
    public async Task SignInRefusesAWrongPasswordThenKeepsTheUserAndAsksForAPin()
    {
        await this.SignIn("9999");
        // The failed attempt keeps the typed ID in the form, so only the password needs retyping.
        await this.Shown("Les credencials introduïdes no són vàlides.");
        Assert.Contains("<CIP: TEST0000000001>", await this.Screen());

        await this.Phone.TypeAsync("Contrasenya", "1234");
        await this.Phone.TapAsync("Entrar");
        Assert.StartsWith("== Configurar PIN ==", await this.WaitFor("Repetiu el PIN"));
        // The stored username is encrypted and must decrypt to the typed ID. The stored token must
        // match a live server session of user u1.
        Assert.Equal("TEST0000000001", ZenratoCrypto.Decrypt(this.Storage.GetValue("username"), "<ENCRYPTION_KEY>"));
        Assert.Equal("u1", this.Server.State.Sessions[this.Storage.GetValue("jwt")].UserId);
        Assert.Equal("u1", this.Storage.GetValue("uid"));
        Assert.Contains("\"Id\":\"p1\"", this.Storage.GetValue("main_patient"));
        Assert.Contains("\"Id\":\"p1\"", this.Storage.GetValue("active_patient"));
        // The active patient's flags are stored as the strings "true" and "false", here set for
        // the holder.
        Assert.Equal("true", this.Storage.GetValue("active_patient_can_choose_menu"));
        Assert.Equal("false", this.Storage.GetValue("active_patient_is_emergencies_patient"));
    }

    [Fact]
    public async Task PinSetupNeedsTheSamePinTwiceThenShowsTheTramitsAndTheSignedInMenu()
    {
        await this.SignIn();
        await this.SetPin("1111", "1112");
        await this.Shown("Els valors introduïts han de sér iguals");
        // Mismatched PINs must leave no PIN in storage.
        Assert.False(this.Storage.HasKey("pin"));

        await this.Phone.TypeAsync("Repetiu el PIN", "1111");
        await this.Phone.TapAsync("Desar");
        Assert.StartsWith("== Àrea personal ==", await this.WaitFor("[Pacient ingressat]"));
        // Saving the PIN also stores the locked flag as false.
        Assert.Equal(("1111", "false"), (this.Storage.GetValue("pin"), this.Storage.GetValue("locked")));

        await this.SideMenuBuilt();
        await this.Phone.TapAsync("Menú");
        string menu = await this.Screen();
        Assert.Contains("Maria Puig Soler", menu);
        Assert.Contains("[Llista d'espera]", menu);
        Assert.Contains("[Tancar sessió]", menu);
    }

    [Fact]
    public async Task AfterARestartTheKeypadRefusesAWrongPinAndOpensTheTramits()
    {
        await this.SignInWithPin();
        await this.Restart();
        // With a PIN set, a restart leaves the app locked.
        Assert.Equal("true", this.Storage.GetValue("locked"));

        await this.Phone.TapAsync("Àrea personal");
        await this.WaitFor("No recordo el meu PIN");
        await this.TapPin("1234");
        await this.Shown("El PIN introduït no és vàlid.");
        // A wrong PIN empties the keypad field for a new attempt.
        Assert.Contains("<InputPin: >", await this.Screen());

        await this.TapPin("1111");
        await this.WaitFor("[Cites]");
        Assert.Equal("false", this.Storage.GetValue("locked"));
    }

    [Fact]
    public async Task ForgettingThePinSignsOutOnThePhoneAndRebuildsTheMenu()
    {
        await this.SignInWithPin();
        await this.Restart();
        await this.Phone.TapAsync("Àrea personal");
        await this.Phone.TapAsync("No recordo el meu PIN");
        await this.WaitFor("<CIP: >");
        Assert.Contains("No recordo el meu PIN", this.Phone.Log.Last());
        // Forgetting the PIN wipes the session keys from storage, and the rebuilt menu shows none
        // of the signed-in entries.
        foreach (string key in new[] { "pin", "jwt", "uid", "main_patient", "username", "active_patient_is_hospitalized" })
            Assert.False(this.Storage.HasKey(key), key);

        await this.SideMenuBuilt();
        await this.Phone.TapAsync("Menú");
        string menu = await this.Screen();
        Assert.DoesNotContain("Maria Puig Soler", menu);
        Assert.DoesNotContain("[Cites]", menu);
        Assert.DoesNotContain("[Tancar sessió]", menu);
    }

    [Fact]
    public async Task ARestrictedSectionChosenWhileLockedOpensAfterTheLockScreen()
    {
        await this.SignInWithPin();
        await this.Restart();
        await this.Open("Cites");
        // A restricted section chosen while locked opens the personal area with the keypad and a
        // cancel button. The right PIN then continues to the chosen section and unlocks.
        Assert.StartsWith("== Àrea personal ==", await this.WaitFor("[Cancel·lar]"));

        await this.TapPin("1111");
        await this.WaitFor("== Cites ==");
        Assert.Equal("false", this.Storage.GetValue("locked"));
    }

    [Fact]
    public async Task TheLockScreenShowsOnlyWhileLockedAndCancelKeepsTheLock()
    {
        // A new-appointment push; tapping it while locked must pass through the lock screen before
        // the appointment detail opens.
        var push = new FCMNotification { Title = "Nova cita", Body = "Nova cita.", Data = new Dictionary<string, string> { ["type"] = "NEW_APPOINTMENT", ["idAppointment"] = "a103" } };
        await this.SignInWithPin();
        await this.Restart();

        await this.Phone.TapPushAsync(push);
        await this.WaitFor("[Cancel·lar]");
        // Cancelling returns home and leaves the locked flag true.
        await this.Phone.TapAsync("Cancel·lar");
        await this.WaitFor("== Inici ==");
        Assert.Equal("true", this.Storage.GetValue("locked"));

        await this.Phone.TapPushAsync(push);
        await this.WaitFor("[Cancel·lar]");
        await this.TapPin("1111");
        Assert.StartsWith("== Detall cita ==", await this.WaitFor("Consulta de traumatologia"));

        // Once unlocked, a restricted section opens directly, with no lock screen.
        await this.Phone.BackAsync();
        await this.Open("Cites");
        await this.WaitFor("== Cites ==");
        Assert.DoesNotContain("[Cancel·lar]", await this.Screen());
    }

    [Fact]
    public async Task ChangePinChecksTheCurrentPinThenSavesTheNewOne()
    {
        await this.SignInWithPin();
        await this.Open("Configuració");
        await this.Phone.TapAsync("Canviar el PIN");
        // A wrong current PIN refuses the change even though both new PINs match, and the stored
        // PIN stays 1111.
        await this.Phone.TypeAsync("PIN actual", "9999");
        await this.Phone.TypeAsync("PIN nou", "2222");
        await this.Phone.TypeAsync("Repetiu el PIN nou", "2222");
        await this.Phone.TapAsync("Desar");
        await this.Shown("El PIN actual és incorrecte");
        Assert.Equal("1111", this.Storage.GetValue("pin"));

        // Only the current PIN is retyped; the new PINs are still in their fields.
        await this.Phone.TypeAsync("PIN actual", "1111");
        await this.Phone.TapAsync("Desar");
        await this.WaitFor("== Configuració ==");
        Assert.Equal("2222", this.Storage.GetValue("pin"));
    }

    [Fact]
    public async Task PinRulesReportTheFirstCheckThatFails()
    {
        await this.SignIn();
        // Checks run in order. With 12 and 99, the length check fails before the mismatch is
        // noticed. With 12a4 the length passes and the numeric check fails.
        await this.SetPin("12", "99");
        await this.Shown("El PIN ha de tenir 4 dígits numèrics");
        await this.SetPin("12a4", "9999");
        await this.Shown("El PIN ha de sér un valor numèric");
        Assert.False(this.Storage.HasKey("pin"));
    }

    [Fact]
    public async Task RecoverPasswordNeedsAKnownCipThenShowsTheRequestSent()
    {
        await this.Phone.TapAsync("Àrea personal");
        await this.Phone.TapAsync("He oblidat la contrasenya");
        // An empty ID is refused in the app, and an unknown ID fails on the server.
        await this.Phone.TapAsync("Enviar");
        await this.Shown("Primer ha d'introduïr un CIP vàlid.");
        await this.Phone.TypeAsync("CIP", "TEST0000000009");
        await this.Phone.TapAsync("Enviar");
        await this.Shown("No s'ha pogut realitzar la operació.");

        await this.Phone.TypeAsync("CIP", "TEST0000000001");
        await this.Phone.TapAsync("Enviar");
        string sent = await this.WaitFor("S'ha enviat la sol·licitud de canvi de contrasenya.");
        // After success the form's ID field is gone, and the last server request carries this
        // device's id and user u1.
        Assert.DoesNotContain("<CIP", sent);
        var request = this.Server.State.Recorded.Last();
        Assert.Equal(("requestChangePassword", App.deviceId, "u1"), (request.Kind, request.DeviceId, request.UserId));
    }

    [Fact]
    public async Task InfoPagesOpenFromTheSignInAndFromTheMenu()
    {
        await this.Phone.TapAsync("Àrea personal");
        await this.Phone.TapAsync("Què és l'Espai Zenrato?");
        await this.WaitFor("== Espai Zenrato ==");
        await this.Phone.BackAsync();
        // Two backs leave the info page and then the sign-in form.
        await this.Phone.BackAsync();

        await this.SignInWithPin();
        await this.Open("La Meva Salut");
        await this.WaitFor("== La Meva Salut ==");
        // The page is opened from the menu twice; the second time, going back must return to the
        // shortcuts.
        await this.Phone.BackAsync();
        await this.Phone.BackAsync();
        await this.Open("La Meva Salut");
        await this.WaitFor("== La Meva Salut ==");
        await this.Phone.BackAsync();
        await this.WaitFor("[Cites]");
    }

    [Fact]
    public async Task TramitsShortcutsOpenTheirPagesAndTheMenuChoice()
    {
        await this.SignInWithPin();
        await this.Phone.TapAsync("Trieu el menú");
        // Choosing a menu opens the browser with the active patient's id in the address, not an
        // app page.
        await this.Shown("[browser] https://www.hospital-news.example/tria-menu?pacient=p1");
        await this.Phone.TapAsync("Llista d'espera");
        await this.WaitFor("== Llista d'espera ==");
        await this.Phone.BackAsync();
        await this.Phone.TapAsync("Pacient ingressat");
        await this.WaitFor("== Pacient ingressat ==");

        await this.Phone.BackAsync();
        await this.Phone.BackAsync();
        // Clearing the log makes the check below prove that the menu entry opened the browser
        // again.
        this.Phone.Log.Clear();
        await this.Open("Trieu el menú");
        await this.Shown("[browser] https://www.hospital-news.example/tria-menu?pacient=p1");
    }

    [Fact]
    public async Task TheShortcutsFollowTheAssistanceBits()
    {
        // The holder's server data is changed before sign-in: no admission and an emergencies
        // entry. The shortcuts and stored flags follow, showing emergencies and the waiting list
        // and hiding admission and menu choice.
        var maria = this.Server.State.Patient("p1");
        maria.Hospitalized = null;
        maria.Emergencies = new JsonObject { ["Title"] = "Pacient d'urgències" };
        await this.SignInWithPin();

        string tramits = await this.WaitFor("[Pacient urgències]");
        Assert.Contains("[Llista d'espera]", tramits);
        Assert.DoesNotContain("[Pacient ingressat]", tramits);
        Assert.DoesNotContain("[Trieu el menú]", tramits);
        Assert.Equal("false", this.Storage.GetValue("active_patient_can_choose_menu"));
        Assert.Equal("true", this.Storage.GetValue("active_patient_can_enter_waiting_room"));
        Assert.Equal("true", this.Storage.GetValue("active_patient_can_confirm_appointments"));
    }

    [Fact]
    public async Task TramitsTellWhenTheServerCannotAnswer()
    {
        await this.SignInWithPin();
        // Without a menu address on the server, the shortcut reports that it cannot open.
        this.Server.State.Patient("p1").MenuUrl = null;
        await this.Phone.TapAsync("Trieu el menú");
        await this.Shown("No s'ha pogut obrir la opció seleccionada.");

        // Clearing every server session makes the next shortcut download fail, so the personal
        // area shows the error and no Cites shortcut.
        this.Server.State.Sessions.Clear();
        await this.Phone.BackAsync();
        await this.Phone.TapAsync("Àrea personal");
        await this.Shown("No s'han pogut descarregar algunes de les opcions del menú.");
        Assert.DoesNotContain("[Cites]", await this.Screen());
    }

    [Fact]
    public async Task LogoutEndsTheSessionOnTheServerAndRebuildsTheMenu()
    {
        await this.SignInWithPin();
        // The session ends on the server some time after the prompt, so the test polls the session
        // count for up to five seconds, then expects the token to be gone from storage.
        await this.Open("Tancar sessió");
        await this.Shown("Desitges realment tancar la sessió?");
        for (int i = 0; i < 50 && this.Server.State.Sessions.Count > 0; i++)
            await Task.Delay(100);
        Assert.Empty(this.Server.State.Sessions);
        Assert.False(this.Storage.HasKey("jwt"));

        // After logout the personal area shows an empty sign-in form again.
        await this.Phone.BackAsync();
        await this.Phone.TapAsync("Àrea personal");
        await this.WaitFor("<CIP: >");
    }
}
