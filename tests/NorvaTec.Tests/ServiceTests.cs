/*
 * Exercises each REST client of the app directly against a HospitalServer started fresh for every
 * test, with no screens involved. The tests share the base class's HTTPClientService and
 * SecureStorageService, so SignIn stores the jwt and user id there, and every client built on the
 * same objects afterwards acts as that user. Before SignIn, calls that need a user return null or
 * an invalid answer, and several tests check this first. Assertions read both the clients' parsed
 * answers and the server's recorded state (devices, topics, recorded messages) to confirm what was
 * sent.
 */
using System.Globalization;
using System.Text.Json;
using NorvaTec.Classes.Utils;
using NorvaTec.Models;
using NorvaTec.Services;

namespace NorvaTec.Tests;

/// <summary>
/// The app's services against the server stand-in: each family's routes, bodies and answers.
/// </summary>
public class ServiceTests : ServerTest
{
    [Fact]
    public async Task SignInListsSelectsAndReadsThePatientsRights()
    {
        var patients = new PatientsRestAPIClientService(this.Http, this.Storage);

        // Before sign-in no jwt is stored, so the patient list comes back null; a wrong password
        // gives Valid false and still stores no jwt.
        Assert.Null(await patients.GetPatients());
        Assert.False((await this.SignIn("wrong")).Valid);
        Assert.False(this.Storage.HasKey("jwt"));

        await this.SignIn();
        // A good sign-in stores the user id under 'uid'; after listing, 'active_patient' holds p1
        // as JSON.
        Assert.Equal("u1", this.Storage.GetValue("uid"));
        var list = await patients.GetPatients();
        Assert.Equal(new[] { "p1", "p2", "p3" }, list.Patients.Select(p => p.Id));
        Assert.Equal("p1", JsonSerializer.Deserialize<Patient>(this.Storage.GetValue("active_patient")).Id);
        await patients.GetAssistenceStatus();
        // tramitsDisponibles is a bitmask filled by GetAssistenceStatus. For p1 it has bits 0, 4,
        // 16, 18 and 19 set: 1 + 16 + 65536 + 262144 + 524288 = 851985.
        Assert.Equal((uint?)((1u << 0) | (1u << 4) | (1u << 16) | (1u << 18) | (1u << 19)), patients.tramitsDisponibles);
        Assert.StartsWith("https://", (await patients.GetChooseMenuServiceEndpoint()).url);

        // Selecting p2 changes the active patient on the server, so the next status call returns
        // p2's mask, 2. Selecting p4, which is not among this account's patients, is refused.
        Assert.True((await patients.SelectActivePatient(new SelectPatientRequest { Id = "p2" })).Valid);
        Assert.Equal("Jordi Puig Ferrer", (await patients.GetActivePatient()).Fullname);
        await patients.GetAssistenceStatus();
        Assert.Equal((uint?)(1u << 1), patients.tramitsDisponibles);
        Assert.False((await patients.SelectActivePatient(new SelectPatientRequest { Id = "p4" })).Valid);

        // Unsubscribing the active patient p2 moves the active patient back to p1 and leaves two
        // patients in the list.
        Assert.True((await patients.RequestUnsubscribePatient(new PatientUnsubscribeRequest { Id = "p2", Description = "" })).Valid);
        Assert.Equal("p1", (await patients.GetActivePatient()).Id);
        Assert.Equal(2, (await patients.GetPatients()).Patients.Count);
    }

    [Fact]
    public async Task DeviceSessionEndsWhenTheDeviceIsUnbound()
    {
        // The session stays valid only while the device is bound to a username. Once unbound, the
        // stored jwt no longer gets GetPatients an answer, so it returns null.
        var device = new DeviceRestAPIClientService(this.Http);
        await this.SignIn();

        Assert.True((await device.SendDeviceInformation(new NorvaTec.Services.DeviceInfo { Uuid = App.deviceId, Platform = "Android", Model = "Pixel" })).Valid);
        Assert.True((await device.BindUsernameWithDevice(new UsernameDeviceBindingRequest { Uuid = App.deviceId, Username = "TEST0000000001" })).Valid);
        Assert.True(await device.SessionIsValid(App.deviceId));

        Assert.True((await device.RequestUnbindDevice(App.deviceId)).Valid);
        Assert.False(await device.SessionIsValid(App.deviceId));
        Assert.Null(await new PatientsRestAPIClientService(this.Http, this.Storage).GetPatients());
    }

    [Fact]
    public async Task AppointmentsAreListedConfirmedAndChangeRequested()
    {
        var appointments = new AppointmentsRestAPIClientService(this.Http);
        await this.SignIn();

        // Upcoming appointments keep the server's order, which is not by id: a105 comes before
        // a103.
        var upcoming = (await appointments.GetUpcomingAppointments(null)).Appointments;
        Assert.Equal(new[] { "a101", "a102", "a105", "a103", "a104" }, upcoming.Select(a => a.Id));
        var archived = (await appointments.GetArchivedAppointments(null)).Appointments;
        Assert.Equal(new[] { "a090", "a091" }, archived.Select(a => a.Id));
        // The first archived appointment carries a justification file id and three documents, one
        // text and two links.
        Assert.Equal("just-1", archived[0].IdJustificationFile);
        Assert.Equal(new[] { "text", "link", "link" }, archived[0].Documents.Select(d => d.Type));

        // Of today's appointments, the first has a valid ticket and the second has none;
        // confirming a102 leaves every one of them confirmed.
        var today = (await appointments.GetQmaticAppointments(null)).Appointments;
        Assert.True(today[0].Ticket.IsValid);
        Assert.Null(today[1].Ticket);
        Assert.True((await appointments.ConfirmAppointment("a102")).Valid);
        Assert.All((await appointments.GetQmaticAppointments(null)).Appointments, a => Assert.True(a.IsConfirmed));

        // Details are looked up across the given patient ids, so a201 is found under p2; p4's
        // appointment, not held by this account, gives Valid false.
        var held = await appointments.GetAppointmentDetails("a201", new List<string> { "p1", "p2", "p3" });
        Assert.Equal("p2", held.Appointment.IdPatient);
        Assert.False((await appointments.GetAppointmentDetails("a401", new List<string> { "p4" })).Valid);

        // While a cancel request is pending, a date change for the same appointment is refused and
        // the status reads PROCESSING_CANCELATION. The server also records the Description sent
        // with the cancel request.
        Assert.True((await appointments.RequestAppointmentCancel(new AppointmentCancelRequest { Id = "a103", Description = "No hi puc anar" })).Valid);
        Assert.False((await appointments.RequestAppointmentChangeDate(new AppointmentChangeDateRequest { Id = "a103", Description = "Un altre dia" })).Valid);
        var details = await appointments.GetAppointmentDetails("a103", new List<string>());
        Assert.Equal(AppointmentStatus.PROCESSING_CANCELATION, details.Appointment.Status);
        Assert.Equal("No hi puc anar", (string)this.Server.State.Recorded.Single(r => r.Kind == "requestCancel").Body["Description"]);
    }

    [Fact]
    public async Task WaitingRoomIsFollowedByCode()
    {
        var rooms = new WaitingRoomRestAPIClientService(this.Http);

        // The server checks codes without sign-in: URG0000 is rejected, and URG4521 is accepted
        // and yields one subscription with its type and patient name.
        Assert.False((await rooms.SubscribeWithCode("URG0000")).CodeIsValid);
        var subscribed = await rooms.SubscribeWithCode("URG4521");
        Assert.True(subscribed.CodeIsValid);

        var subscription = (await rooms.GetSubscriptions()).Subscriptions.Single();
        Assert.Equal(("URG", "Jordi Puig Ferrer"), (subscription.Type, subscription.Fullname));
        var timeline = (await rooms.GetTimelineForSubscription(subscribed.ReferenceId)).Timelines;
        Assert.Equal(new[] { 1, 2, 3 }, timeline.Select(t => t.StepNumber));

        // The active patient's timeline needs a signed-in user, so it is null before SignIn.
        Assert.Null(await rooms.GetTimelineActivePatient());
        await this.SignIn();
        Assert.Equal("08:05", (await rooms.GetTimelineActivePatient()).Timelines[0].TimeIn);
    }

    [Fact]
    public async Task MySpaceShowsTheActivePatientsStay()
    {
        await this.SignIn();
        var hospitalized = new HospitalizedPatientRestAPIClientService(this.Http);
        var emergencies = new EmergenciesPatientRestAPIClientService(this.Http);

        // Each call passes null and works on the active patient p1 from sign-in. p1 has a hospital
        // stay but no emergency visit; after p2 is selected, emergency info appears.
        Assert.Equal(2, (await new PendingRequestsRestAPIClientService(this.Http).GetPendingRequests(null)).PendingRequests.Count);
        Assert.Equal("Dr. Marc Serra", (await hospitalized.GetHospitalizedPatientInfo(null)).HospitalizedPatientInfo.DoctorName);
        Assert.Equal("a105", (await hospitalized.GetHospitalizedPatientAppointments(null)).Appointments.Single().Id);
        Assert.False((await emergencies.GetEmergenciesPatientInfo(null)).Valid);

        await new PatientsRestAPIClientService(this.Http, this.Storage).SelectActivePatient(new SelectPatientRequest { Id = "p2" });
        Assert.StartsWith("Box 4", (await emergencies.GetEmergenciesPatientInfo(null)).EmergenciesPatientInfo.Subtitle);
    }

    [Fact]
    public async Task NotificationsFollowTopicsAndTheUsersList()
    {
        // The requests are sent as NotificationsClientService sends them (its constructor needs the app's badge service).
        string root = "/notification/device/" + App.deviceId + "/";
        // Sends the token, subscribes to news, restores news and diabetis, then unsubscribes news,
        // which leaves only diabetis.
        await this.Http.PostContentToURL(root + "updateNotificationsToken", JsonSerializer.Serialize(new UpdateNotificationsTokenRequest { Token = "fcm-1" }));
        await this.Http.PostContentToURL(root + "subscribe", JsonSerializer.Serialize(new SubscribeToTopicRequest { Topic = "news" }));
        await this.Http.PostContentToURL(root + "restoreSubscriptions", JsonSerializer.Serialize(new RestoreSubscriptionsRequest { Topics = new List<string> { "news", "diabetis" } }));
        await this.Http.PostContentToURL(root + "unsubscribe", JsonSerializer.Serialize(new UnsubscribeFromTopicRequest { Topic = "news" }));

        // The raw answers are parsed through Read, which ignores property name case.
        var topics = Read<GetSubscribedTopicsResponse>(await this.Http.PostContentToURL(root + "subscriptions", "{}"));
        Assert.Equal(new[] { "diabetis" }, topics.Topics);
        Assert.True(Read<IsSubscribedToTopicResponse>(await this.Http.PostContentToURL(root + "isSubscribed", JsonSerializer.Serialize(new IsSubscribedToTopicRequest { Topic = "diabetis" }))).IsSubscribed);
        Assert.Equal("fcm-1", this.Server.State.Devices[App.deviceId].NotificationsToken);

        // Notifications are fetched for the user id held in storage, so sign-in must come first;
        // marking n1 as read lowers the unread count from 3 to 2.
        await this.SignIn();
        string request = JsonSerializer.Serialize(new GetPatientNotificationsRequest { UserId = this.Storage.GetValue("uid") });
        var list = Read<GetPatientNotificationsResponse>(await this.Http.PostContentToURL(root + "notifications", request));
        Assert.Equal((5, 3), (list.Notifications.Count, list.UnreadNotifications));
        // NotificationExtended derives the type from the raw notification, and the first one is
        // WAITING_ROOM.
        Assert.Equal(NotificationType.WAITING_ROOM, new NotificationExtended(list.Notifications[0]).Type);
        await this.Http.PostContentToURL(root + "markAsRead", JsonSerializer.Serialize(new MarkNotificationAsReadRequest { Id = "n1", UserId = "u1" }));
        Assert.Equal(2, Read<GetPatientNotificationsResponse>(await this.Http.PostContentToURL(root + "notifications", request)).UnreadNotifications);
    }

    [Fact]
    public async Task ContactMessagesAreRecorded()
    {
        var contact = new ContactRestAPIClientService(this.Http);

        // A user message needs sign-in and returns null before it, while an anonymous message is
        // accepted. The empty complaint is refused and goes unrecorded, since the recorded kinds
        // hold only the four accepted sends, in order.
        Assert.Null(await contact.SendUserMessage(new UserMessageRequest { Message = "Hola" }));
        Assert.True((await contact.SendAnonymousMessage(new AnonymousMessageRequest { Name = "Anna", Email = "anna@example.cat", Message = "Horaris?" })).Valid);
        Assert.False((await contact.SendComplaint(new ComplaintRequest { Message = "" })).Valid);
        await this.SignIn();
        Assert.True((await contact.SendUserMessage(new UserMessageRequest { Message = "Hola" })).Valid);
        Assert.True((await contact.SendComplaint(new ComplaintRequest { Message = "Massa espera" })).Valid);
        Assert.True((await contact.SendOpinion(new OpinionRequest { Message = "Molt bé" })).Valid);

        Assert.Equal(new[] { "anonymousMessage", "message", "complaint", "opinion" }, this.Server.State.Recorded.Select(r => r.Kind));
        // Recorded[1], the signed-in message, carries the user id u1, which ties it to the
        // account.
        Assert.Equal("u1", this.Server.State.Recorded[1].UserId);
    }

    [Fact]
    public async Task PasswordRecoveryNeedsAKnownUsername()
    {
        var recover = new RecoverPasswordRestAPIClientService(this.Http);

        // Recovery is refused for an unknown username, and validation fails until a recovery has
        // been requested for a known one.
        Assert.False((await recover.RequestRecoverPassword(new RecoverPasswordRequest { Username = "NOBODY" })).Valid);
        Assert.False((await recover.ValidateRecoverPasswordRequest(new ValidateRecoverPasswordRequest())).Valid);
        Assert.True((await recover.RequestRecoverPassword(new RecoverPasswordRequest { Username = "TEST0000000002" })).Valid);
        Assert.True((await recover.ValidateRecoverPasswordRequest(new ValidateRecoverPasswordRequest())).Valid);
    }

    [Fact]
    public async Task WaitingTimesAndSurveysAreServed()
    {
        var times = (await new WaitingTimesRestAPIClientService(this.Http).GetWaitingTimes()).WaitingTimes;
        // Distinct drops repeats, so this checks that the times cover exactly these two hospitals,
        // in first-seen order.
        Assert.Equal(new[] { "hgn", "hnn" }, times.Select(t => t.HospitalId).Distinct());
        Assert.Equal(2, (await new SurveysRestAPIClientService(this.Http).GetSurveys()).Surveys.Count);
    }

    [Fact]
    public async Task StoresReplaceTheShippedDataWithTheServers()
    {
        var groups = new GroupsPersistentDataStore(this.Http, this.Storage);
        var hospitals = new HospitalPersistentDataStore(this.Http, this.Storage);
        var emergencies = new EmergenciesPatientPersistentDataStore(this.Http, this.Storage);
        var hospitalized = new HospitalizedPatientPersistentDataStore(this.Http, this.Storage);
        // Before updating, the store holds only the shipped groups, which lack respiratori. Each
        // UpdateLocalDataFromServer then replaces its store's data with the server's copy.
        Assert.Null(groups.GetGroupWithId("respiratori"));

        await groups.UpdateLocalDataFromServer();
        await hospitals.UpdateLocalDataFromServer();
        await emergencies.UpdateLocalDataFromServer();
        await hospitalized.UpdateLocalDataFromServer();

        Assert.Equal("Malalties respiratòries", groups.GetGroupWithId("respiratori").Title);
        Assert.Equal(2, hospitals.GetHospitalWithId("hnn").Services[0].List.Count);
        Assert.EndsWith("sala d'espera.", emergencies.GetEmergenciesPatient().Description);
        Assert.Contains("Hospital General Norvatec", hospitalized.GetHospitalizedPatient().Subtitle);
    }

    [Fact]
    public async Task NewsFeedAndArticleText()
    {
        var reader = new NewsRSSReaderService();

        // Each feed item's Id is its article URL, and the image address is that Id plus
        // '/@@images/image'; the Id then loads both the article and its body text.
        var news = (await reader.GetNews()).News;
        Assert.Equal(3, news.Count);
        Assert.Equal(news[0].Id + "/@@images/image", news[0].Image);
        Assert.Equal("Comença la campanya de vacunació", (await reader.LoadNewsWithURL(news[1].Id)).Title);
        Assert.StartsWith("La campanya de vacunació contra la grip", await reader.GetNewsContentWithURL(news[1].Id));

        // A phone set to Thai, whose month names and calendar are not English, reads the feed too.
        var culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo("th-TH");
        try
        {
            // Only the titles are compared: the same titles as before show that the feed was still
            // parsed under this culture.
            Assert.Equal(news.Select(n => n.Title), (await reader.GetNews()).News.Select(n => n.Title));
        }
        finally
        {
            // The finally block restores the culture even if the assertion throws, so later tests
            // on this thread keep the original culture.
            CultureInfo.CurrentCulture = culture;
        }
    }

    /// <summary>
    /// Deserializes the answers of the raw PostContentToURL calls, ignoring property name case.
    /// </summary>
    static T Read<T>(string json)
    {
        return JsonSerializer.Deserialize<T>(json, JsonDefaults.CaseInsensitive);
    }
}
