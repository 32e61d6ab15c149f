/*
 * Drives the appointment screens of the running app against the in-memory server started for each
 * test, signing in through the personal area first and then tapping and typing as a user would.
 * Most tests read the screen as text and wait for a phrase before asserting. Some reach into the
 * live view models, views and calendar control. Others change the server's State directly between
 * steps, so the next reload the app makes picks up the change.
 */
using System.Globalization;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using NorvaTec.Models;
using NorvaTec.ViewModels;
using NorvaTec.Views.MySpace;
using Plugin.Firebase.CloudMessaging;
using Calendar = Plugin.Maui.Calendar.Controls.Calendar;
using Plugin.Maui.Calendar.Models;

namespace NorvaTec.Tests;

/// <summary>
/// Appointments through the app: the lists and calendars, the details and their documents,
/// accepting, asking for a change of date or a cancellation, and the arrival confirmation (Qmatic).
/// </summary>
public class AppointmentsTests : AppTest
{
    /// <summary>
    /// The indicator colours the tests expect: orange for a date change in process, red for a
    /// cancellation in process and blue for the other statuses met here.
    /// </summary>
    static readonly Color Blue = Color.FromArgb("#3C91BF"), Orange = Color.FromArgb("#F39200"), Red = Color.FromArgb("#F73C33");

    /// <summary>
    /// Gives a day relative to today as the screens show it, dd/MM/yyyy in the invariant culture,
    /// so Day(0) is today and Day(12) twelve days ahead; the asserts keep matching whatever day the
    /// tests run.
    /// </summary>
    static string Day(int days) => DateTime.Today.AddDays(days).ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);

    /// <summary>The screen once it shows this text, its lines trimmed and joined by "|".</summary>
    async Task<string> WaitFor(string text)
    {
        string screen = "";
        // Each pass trims every screen line and joins them with "|", so asserts can match
        // neighbouring lines such as "Cita confirmada|Consulta de cardiologia"; it polls at most
        // 50 times, 100 ms apart, about five seconds.
        for (int i = 0; i < 50 && !(screen = string.Join("|", (await this.Screen()).Split('\n').Select(l => l.Trim()))).Contains(text); i++)
            await Task.Delay(100);
        // If the text never shows, the last screen read is still returned, so the caller's
        // assertion is what fails.
        return screen;
    }

    /// <summary>Signs in as the seeded user and opens this tràmit of the personal area.</summary>
    async Task Open(string tramit)
    {
        // The seeded account's CIP and password; the first sign-in then asks for a new PIN twice,
        // and 1111 is the one these tests use.
        await this.Phone.TapAsync("Àrea personal");
        await this.Phone.TypeAsync("CIP", "TEST0000000001");
        await this.Phone.TypeAsync("Contrasenya", "1234");
        await this.Phone.TapAsync("Entrar");
        await this.WaitFor("Repetiu el PIN");
        await this.Phone.TypeAsync("PIN", "1111");
        await this.Phone.TypeAsync("Repetiu el PIN", "1111");
        await this.Phone.TapAsync("Desar");
        // The tràmit is tapped only once it appears in brackets, the form buttons take in the
        // screen text, so the tap cannot land before the personal area has loaded.
        await this.WaitFor("[" + tramit + "]");
        await this.Phone.TapAsync(tramit);
    }

    /// <summary>
    /// Single makes the lookup an assertion too: it throws unless the current page holds exactly
    /// one view of type T.
    /// </summary>
    T Find<T>() => this.Phone.Page.GetVisualTreeDescendants().OfType<T>().Single();

    [Fact]
    public async Task ListsAndCalendarsShowThePatientsAppointmentsAndReloadForAnotherPatient()
    {
        await this.Open("Cites");
        string upcoming = await this.WaitFor("Ressonància magnètica");
        Assert.Contains("[image File: calendar_icon]|Cita confirmada|Consulta de cardiologia", upcoming);
        Assert.Contains("Cita pendent de confirmar|Extracció de sang|" + Day(0), upcoming);

        await this.Phone.TapAsync("calendar_icon");
        Assert.Contains(Day(0) + "|Consulta de cardiologia|Extracció de sang|" + Day(1), await this.WaitFor("Cites en procés d'anul·lació"));

        await this.Phone.TapAsync("HISTÒRIC DE CITES");
        Assert.Contains("[image File: calendar_icon]", await this.WaitFor("Control de tensió"));
        await this.Phone.TapAsync("calendar_icon");
        Assert.Contains("Cites presentades|Cites no presentades", await this.WaitFor("Cites no presentades"));

        // The name is queued before the tap, so the choice the tap asks for is answered with the
        // second patient.
        this.Phone.Answers.Enqueue("Jordi Puig Ferrer");
        await this.Phone.TapAsync("Canviar usuari actiu");
        Assert.DoesNotContain("Control de tensió", await this.WaitFor("No teniu cap cita programada"));
        await this.Phone.TapAsync("PROPERES CITES");
        Assert.Contains("Consulta d'urologia", await this.WaitFor("Consulta d'urologia"));
        // The choice is kept on the server per device: the entry keyed by App.deviceId now points
        // at p2.
        Assert.Equal("p2", this.Server.State.Devices[App.deviceId].ActivePatientId);

        // A status this app does not know: the list says it cannot be loaded.
        this.Server.State.Appointments.Single(a => a.Id == "a201").Status = "RESCHEDULED";
        // Switching again forces the upcoming list to reload after the status change; the failure
        // shows only in the phone's log, so the loop polls the log rather than the screen.
        this.Phone.Answers.Enqueue("Jordi Puig Ferrer");
        await this.Phone.TapAsync("Canviar usuari actiu");
        for (int i = 0; i < 50 && !this.Phone.Log.Any(l => l.Contains("No s'han pogut carregar les properes cites")); i++)
            await Task.Delay(100);
        Assert.Contains(this.Phone.Log, l => l.Contains("No s'han pogut carregar les properes cites"));
    }

    /// <summary>
    /// Opens the details of a past appointment, checks its preparation notes and that both kinds of
    /// file open in the browser at the server's URLs. It then checks that upcoming details still
    /// show when the server sends no document list.
    /// </summary>
    [Fact]
    public async Task DetailsShowTheDocumentsAndOpenTheFilesInTheBrowser()
    {
        await this.Open("Cites");
        await this.WaitFor("DETALLS");
        await this.Phone.TapAsync("HISTÒRIC DE CITES");
        await this.WaitFor("Consulta d'oftalmologia");
        await this.Phone.TapAsync("DETALLS");
        string details = await this.WaitFor("JUSTIFICANT");
        Assert.Contains("- Vingueu en dejú de 8 hores.", details);

        await this.Phone.TapAsync("Informe de la visita");
        await this.Phone.TapAsync("JUSTIFICANT DE LA CITA");
        // Browser openings are logged as "[browser] " plus the URL; Substring(10) drops those ten
        // characters, and the URLs must follow the order of the taps.
        Assert.Equal(new[] { this.Server.Url + "/appointment/document/doc-2", this.Server.Url + "/appointment/justification/just-1" },
            this.Phone.Log.Where(l => l.StartsWith("[browser]")).Select(l => l.Substring(10)));

        // An appointment that comes with no document list shows without documents.
        this.Server.State.Appointments.Single(a => a.Id == "a101").Documents = null;
        await this.Phone.TapAsync("Tancar");
        await this.Phone.TapAsync("PROPERES CITES");
        // The server numbers tickets by counting those already given and adding one, so the ticket
        // given for today's confirmed appointment reads A001.
        await this.WaitFor("Torn: A001");
        await this.Phone.TapAsync("DETALLS");
        Assert.Contains("Consulta de cardiologia|" + Day(0) + "|09:00|Consultes externes|Dra. Anna Roca|[SOL·LICITAR CANVI DE DATA]",
            await this.WaitFor("[SOL·LICITAR CANVI DE DATA]"));
    }

    /// <summary>
    /// A tapped NEW_APPOINTMENT push naming a103 opens its details with the accept button.
    /// Accepting must set CONFIRMED on the server, and once the dialogs close, the details and the
    /// list must show it.
    /// </summary>
    [Fact]
    public async Task AcceptingAnAppointmentOpenedFromAPushConfirmsItAndReloadsTheList()
    {
        await this.Open("Cites");
        await this.WaitFor("Consulta de traumatologia");
        await this.Phone.TapPushAsync(new FCMNotification { Title = "Nova cita", Body = "Nova cita.", Data = new Dictionary<string, string> { ["type"] = "NEW_APPOINTMENT", ["idAppointment"] = "a103" } });
        await this.WaitFor("ACCEPTAR LA CITA");
        await this.Phone.TapAsync("ACCEPTAR LA CITA");
        Assert.Contains("Has acceptat la cita proposada", await this.WaitFor("Has acceptat"));
        Assert.Equal("CONFIRMED", this.Server.State.Appointments.Single(a => a.Id == "a103").Status);

        await this.Phone.TapAsync("TANCAR");
        string details = await this.WaitFor("Cita confirmada");
        Assert.DoesNotContain("ACCEPTAR LA CITA", details);
        await this.Phone.TapAsync("Tancar");
        Assert.Contains("Cita confirmada|Consulta de traumatologia", await this.WaitFor("Cita confirmada|Consulta de traumatologia"));
    }

    /// <summary>
    /// Asks for a date change with a message from the details, and for a cancellation without one
    /// from the calendar. It checks the new status labels and, at the end, both requests as the
    /// server recorded them.
    /// </summary>
    [Fact]
    public async Task ChangeOfDateAndCancellationAreAskedAndShown()
    {
        await this.Open("Cites");
        await this.WaitFor("DETALLS");
        await this.Phone.TapAsync("DETALLS");
        await this.WaitFor("SOL·LICITAR CANVI DE DATA");
        await this.Phone.TapAsync("SOL·LICITAR CANVI DE DATA");
        await this.Phone.TypeAsync("Missatge", "Estic de viatge");
        await this.Phone.TapAsync("ENVIAR");
        await this.WaitFor("S'ha enviat la sol·licitud de canvi de data");
        await this.Phone.TapAsync("Tancar");
        Assert.Contains("Cita en procés de canvi de data", await this.WaitFor("canvi de data"));
        await this.Phone.TapAsync("Tancar");
        Assert.Contains("Cita en procés de canvi de data|Consulta de cardiologia", await this.WaitFor("procés de canvi"));

        // The cancellation, with no message, of an appointment picked on the calendar.
        await this.Phone.TapAsync("calendar_icon");
        await this.Phone.TapAsync("Radiografia de tòrax");
        await this.WaitFor("Opcions");
        // Queued before tapping Opcions, so the choice it offers is answered with the
        // cancellation.
        this.Phone.Answers.Enqueue("Anul·lar la cita");
        await this.Phone.TapAsync("Opcions");
        await this.Phone.TapAsync("ENVIAR");
        await this.WaitFor("S'ha enviat la sol·licitud d'anul·lació");
        await this.Phone.TapAsync("Tancar");
        Assert.Contains("Cita en procés d'anul·lació", await this.WaitFor("anul·lació"));

        // Kind is the route's last part and Body what the app sent; the cancellation is expected
        // with a null Description, since no message was typed.
        var requests = this.Server.State.Recorded.Select(r => (r.Kind, (string)r.Body["Id"], (string)r.Body["Description"]));
        Assert.Equal(new[] { ("requestChangeDate", "a101", "Estic de viatge"), ("requestCancel", "a105", (string)null) }, requests);
    }

    /// <summary>
    /// Confirms arrival for today's appointments and checks the tickets shown. It then marks one
    /// ticket invalid on the server and expects the app to list that appointment as not confirmed.
    /// </summary>
    [Fact]
    public async Task ArrivalIsAskedAndTheTicketsShown()
    {
        await this.Open("Confirmació de cita");
        string today = await this.WaitFor("CONFIRMAR LA CITA");
        Assert.Contains("Cites pendents de confirmar|Cita pendent de confirmar|Extracció de sang", today);
        Assert.Contains("[CONFIRMAR LA CITA]|Cites confirmades|Cita confirmada|Consulta de cardiologia", today);

        // The app's confirmation asks for the day's appointments again: the server answers with
        // the tickets of the arrivals it has confirmed.
        await this.Phone.TapAsync("CONFIRMAR LA CITA");
        string results = await this.WaitFor("Torn: A001");
        Assert.Contains("Maria Puig Soler", results);
        Assert.Contains("Extracció de sang", results);

        // A ticket that the queue system holds not valid counts as not confirmed here too.
        this.Server.State.Appointments.Single(a => a.Id == "a101").Ticket.IsValid = false;
        // Choosing the same patient again only makes the page reload with the changed ticket.
        this.Phone.Answers.Enqueue("Maria Puig Soler");
        await this.Phone.TapAsync("Canviar usuari actiu");
        Assert.Contains("[Canviar usuari actiu]|Cites pendents de confirmar|Cita confirmada|Consulta de cardiologia",
            await this.WaitFor("[Canviar usuari actiu]|Cites pendents de confirmar"));
    }

    /// <summary>
    /// Sets two statuses before the lists first load. It checks the upcoming appointments grouped
    /// by day, the colour of one card's band, and the colour of each day on the upcoming and
    /// historical calendars.
    /// </summary>
    [Fact]
    public async Task DaysGroupTheAppointmentsAndStatusesColourTheCardsAndTheCalendarDays()
    {
        this.Server.State.Appointments.Single(a => a.Id == "a103").Status = "PROCESSING_DATE_CHANGE";
        this.Server.State.Appointments.Single(a => a.Id == "a104").Status = "PROCESSING_CANCELATION";
        await this.Open("Cites");
        await this.WaitFor("Ressonància magnètica");
        var upcoming = (UpcomingAppointmentsViewModel)Find<UpcomingAppointmentsView>().BindingContext;
        // Keys are the dd/MM/yyyy dates and counts the appointments on each: two today and one
        // each on days 1, 5 and 12.
        Assert.Equal(new[] { (Day(0), 2), (Day(1), 1), (Day(5), 1), (Day(12), 1) }, upcoming.GroupedAppointments.Select(g => (g.Key, g.Count)));
        Color band = null;
        // The card has to be built on the UI thread; its first StackLayout is the coloured band,
        // orange for a103's date change.
        await AndroidScreen.UiThread.Run(() => band = new AppointmentItemView { Appointment = upcoming.Appointments.Single(a => a.Id == "a103") }
            .Content.GetVisualTreeDescendants().OfType<StackLayout>().First().BackgroundColor);
        Assert.Equal(Orange, band);

        await this.Phone.TapAsync("calendar_icon");
        var calendar = Find<Calendar>();
        var days = calendar.Events.ToDictionary(e => e.Key, e => ((DayEventCollection<AppointmentDate>)e.Value).EventIndicatorColor);
        Assert.Equal(new[] { Blue, Blue, Orange, Red }, new[] { 0, 1, 5, 12 }.Select(d => days[DateTime.Today.AddDays(d)]));
        // The calendar opens on today and paints the selected day in that day's colour; moving the
        // selection to day 5 repaints it orange.
        Assert.Equal((DateTime.Today, Blue), (calendar.SelectedDate.Date, calendar.SelectedDayBackgroundColor));
        await AndroidScreen.UiThread.Run(() => calendar.SelectedDate = DateTime.Today.AddDays(5));
        Assert.Equal(Orange, calendar.SelectedDayBackgroundColor);

        await this.Phone.TapAsync("HISTÒRIC DE CITES");
        await this.WaitFor("Control de tensió");
        calendar = Find<Calendar>();
        // The historical calendar holds two days with events, blue then red, and opens on the day
        // twenty days back.
        Assert.Equal(new[] { Blue, Red }, calendar.Events.Values.Select(v => ((DayEventCollection<AppointmentDate>)v).EventIndicatorColor));
        Assert.Equal((DateTime.Today.AddDays(-20), Blue), (calendar.SelectedDate, calendar.SelectedDayBackgroundColor));
    }
}
