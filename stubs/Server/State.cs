// Stand-in for the hospital's REST API and news feed: what it knows, held in memory. The seed
// (seed.json) fills it at start; the calls change it. Dates in the seed are relative to today
// (Day: days from today, HoursAgo, DaysAgo) so that upcoming and archived stay so.
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace NorvaTec.Server;

public class State
{
    public List<User> Users { get; set; } = new List<User>();
    public List<PatientRecord> Patients { get; set; } = new List<PatientRecord>();
    public List<AppointmentRecord> Appointments { get; set; } = new List<AppointmentRecord>();

    /// <summary>Files served at /appointment/document/{id} and /appointment/justification/{id}.</summary>
    public Dictionary<string, DocumentFile> Documents { get; set; } = new Dictionary<string, DocumentFile>();

    public List<WaitingRoomRecord> WaitingRooms { get; set; } = new List<WaitingRoomRecord>();
    public JsonArray WaitingTimes { get; set; } = new JsonArray();
    public JsonArray Surveys { get; set; } = new JsonArray();
    public List<NotificationRecord> Notifications { get; set; } = new List<NotificationRecord>();
    public List<NewsItem> News { get; set; } = new List<NewsItem>();

    /// <summary>The JSON files served under /files/ (centers.json, groups.json, ...).</summary>
    public Dictionary<string, JsonNode> Files { get; set; } = new Dictionary<string, JsonNode>();

    /// <summary>Live sign-ins by token.</summary>
    public Dictionary<string, Session> Sessions { get; } = new Dictionary<string, Session>();

    public Dictionary<string, Device> Devices { get; } = new Dictionary<string, Device>();

    /// <summary>What was sent to be handled by people (messages, requests), in order.</summary>
    public List<Recorded> Recorded { get; } = new List<Recorded>();

    public static State Load(string path)
    {
        var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
        var state = JsonSerializer.Deserialize<State>(File.ReadAllText(path), options);
        var today = DateTime.Today;
        foreach (var appointment in state.Appointments)
        {
            appointment.Timestamp = today.AddDays(appointment.Day) + TimeSpan.Parse(appointment.Time, CultureInfo.InvariantCulture);
            if (appointment.Status == "CONFIRMED" && appointment.Timestamp.Date == today)
            {
                state.GiveTicket(appointment);
            }
        }
        foreach (var notification in state.Notifications)
        {
            notification.Timestamp = DateTime.Now.AddHours(-notification.HoursAgo);
        }
        return state;
    }

    public User UserNamed(string username)
    {
        return this.Users.FirstOrDefault(u => string.Equals(u.Username, username?.Trim(), StringComparison.OrdinalIgnoreCase));
    }

    public PatientRecord Patient(string id)
    {
        return this.Patients.FirstOrDefault(p => p.Id == id);
    }

    public Device Device(string id)
    {
        if (!this.Devices.TryGetValue(id, out var device))
        {
            device = new Device { Id = id };
            this.Devices[id] = device;
        }
        return device;
    }

    /// <summary>The account holder first, then the patients the account holds.</summary>
    public List<PatientRecord> PatientsOf(User user)
    {
        return new[] { user.PatientId }.Concat(user.Holds).Select(this.Patient).Where(p => p != null).ToList();
    }

    /// <summary>The patient the device acts for: the one selected if the user still has it, else the holder.</summary>
    public PatientRecord ActivePatient(Device device, User user)
    {
        var patients = this.PatientsOf(user);
        return patients.FirstOrDefault(p => p.Id == device.ActivePatientId) ?? patients[0];
    }

    /// <summary>
    /// The assistance bits the app reads: 0 hospitalized (with 16, the menu choice), 1 emergencies
    /// patient, 4 on the waiting list, 16 menu service, 18 an appointment today to confirm on
    /// arrival, 19 in surgery (its waiting room).
    /// </summary>
    public uint Options(PatientRecord patient)
    {
        uint options = 0;
        if (patient.Hospitalized != null) options |= 1u << 0;
        if (patient.Emergencies != null) options |= 1u << 1;
        if (patient.PendingRequests.Count > 0) options |= 1u << 4;
        if (patient.MenuUrl != null) options |= 1u << 16;
        if (this.Appointments.Any(a => a.IdPatient == patient.Id && a.Timestamp.Date == DateTime.Today)) options |= 1u << 18;
        if (patient.SurgeryRoom != null) options |= 1u << 19;
        return options;
    }

    /// <summary>The queue system's ticket for an appointment confirmed on its day.</summary>
    public void GiveTicket(AppointmentRecord appointment)
    {
        int turn = this.Appointments.Count(a => a.Ticket != null) + 1;
        appointment.Ticket = new Ticket
        {
            IsValid = true,
            Reference = appointment.Id,
            Location = appointment.Place,
            Block = appointment.Block,
            Office = appointment.Office,
            Time = appointment.Timestamp.ToString("HH:mm", CultureInfo.InvariantCulture),
            Turn = "A" + turn.ToString("000", CultureInfo.InvariantCulture)
        };
    }
}

public class User
{
    public string Id { get; set; }
    public string Username { get; set; }
    public string Password { get; set; }

    /// <summary>The account holder's own patient.</summary>
    public string PatientId { get; set; }

    /// <summary>The patients the holder is in charge of.</summary>
    public List<string> Holds { get; set; } = new List<string>();
}

public class PatientRecord
{
    public string Id { get; set; }
    public string Name { get; set; }
    public string Fullname { get; set; }
    public string MenuUrl { get; set; }

    /// <summary>Reference of the surgery waiting room the patient is in, if any.</summary>
    public string SurgeryRoom { get; set; }

    /// <summary>DoctorName and NurseName while hospitalized.</summary>
    public JsonObject Hospitalized { get; set; }

    /// <summary>Title, Subtitle and Description while at emergencies.</summary>
    public JsonObject Emergencies { get; set; }

    public JsonArray PendingRequests { get; set; } = new JsonArray();
}

public class AppointmentRecord
{
    public string Id { get; set; }
    public string IdPatient { get; set; }
    public string Title { get; set; }
    public int Day { get; set; }
    public string Time { get; set; }
    public DateTime Timestamp { get; set; }
    public string Status { get; set; } = "PENDING";
    public string Place { get; set; }
    public string Block { get; set; }
    public string Office { get; set; }
    public string Doctor { get; set; }
    public bool IsHospitalized { get; set; }
    public bool HasAttended { get; set; }
    public string IdJustificationFile { get; set; }
    public JsonArray Documents { get; set; } = new JsonArray();
    public Ticket Ticket { get; set; }
}

public class Ticket
{
    public bool IsValid { get; set; }
    public string Reference { get; set; }
    public string Location { get; set; }
    public string Block { get; set; }
    public string Office { get; set; }
    public string Time { get; set; }
    public string Turn { get; set; }
}

public class DocumentFile
{
    public string Title { get; set; }
    public string Text { get; set; }

    /// <summary>Served as a one-page PDF of Text instead of plain text.</summary>
    public bool Pdf { get; set; }
}

public class WaitingRoomRecord
{
    public string Code { get; set; }
    public string Type { get; set; }
    public string Reference { get; set; }
    public string Fullname { get; set; }
    public JsonArray Timelines { get; set; } = new JsonArray();
}

public class NotificationRecord
{
    public string Id { get; set; }
    public string UserId { get; set; }
    public string Type { get; set; }
    public string Title { get; set; }
    public string Subtitle { get; set; }
    public string Message { get; set; }
    public double HoursAgo { get; set; }
    public DateTime Timestamp { get; set; }
    public bool IsUnread { get; set; }
    public string IdAppointment { get; set; }

    /// <summary>A news slug (its link on this server is made when answering).</summary>
    public string IdNews { get; set; }
    public string IdGroup { get; set; }
    public string Url { get; set; }
}

public class NewsItem
{
    public string Slug { get; set; }
    public string Title { get; set; }
    public string Description { get; set; }
    public int DaysAgo { get; set; }
    public List<string> Paragraphs { get; set; } = new List<string>();
}

public class Session
{
    public string Token { get; set; }
    public string UserId { get; set; }

    /// <summary>The device the token was first used from; it is valid only there.</summary>
    public string DeviceId { get; set; }
}

public class Device
{
    public string Id { get; set; }
    public string UserId { get; set; }
    public string ActivePatientId { get; set; }
    public JsonNode Info { get; set; }
    public string NotificationsToken { get; set; }
    public List<string> Topics { get; set; } = new List<string>();

    /// <summary>References of the waiting rooms followed by code.</summary>
    public List<string> WaitingRooms { get; set; } = new List<string>();
}

/// <summary>A message or request sent to the hospital: Kind is its route's last part.</summary>
public record Recorded(string Kind, string DeviceId, string UserId, JsonNode Body);
