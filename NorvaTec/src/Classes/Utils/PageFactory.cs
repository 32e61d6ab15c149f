/*
 * Builds the app's screens on demand. Each factory method resolves the services a screen's
 * constructor needs from ServiceHelper. It then calls that constructor with the services first,
 * followed by any caller-supplied arguments such as ids, a parent page or a dismiss handler. No
 * state is kept here, so every call constructs a new page or view object; whether the services
 * handed to it are shared instances depends on how each type is registered in the container.
 * ServiceHelper.Services must be assigned before the first call, or every method here fails at its
 * first Get.
 */
using NorvaTec.Models;
using NorvaTec.Services;
using NorvaTec.ViewModels;
using NorvaTec.Views;
using NorvaTec.Views.EmergenciesWaitingRoom;
using NorvaTec.Views.MySpace;
using NorvaTec.Views.Settings;
using NorvaTec.Views.Shared;
using NorvaTec.Views.Urgencies;
using NorvaTec.Views.WaitingRoom;
using Microsoft.Extensions.DependencyInjection;

namespace NorvaTec.Classes.Utils
{
    /// <summary>
    /// The methods differ only in which services they resolve and in the order those services are
    /// passed, and constructor arguments are positional, so each call must follow its page's
    /// constructor exactly. Services are resolved one by one before the constructor runs, so a type
    /// missing from the container throws at that Get call and no page object is created.
    /// </summary>
    public static class PageFactory
    {
        /// <summary>
        /// Only this method and CreatePatientProfilePage are public; every other factory here is
        /// internal, so these two are the only ones callable from outside the assembly.
        /// </summary>
        public static SettingsPage CreateSettingsPage()
        {
            var httpClientService = ServiceHelper.Get<HTTPClientService>();
            var secureStorage = ServiceHelper.Get<SecureStorageService>();
            var settingsPersistentStore = ServiceHelper.Get<SettingsPersistentDataStore>();
            return new SettingsPage(httpClientService, secureStorage, settingsPersistentStore);
        }
        /// <summary>
        /// patientInChargeId, patient and onDismiss are forwarded unchanged and unchecked, and only
        /// the HTTP client comes from the container, so what a null patient or handler does is
        /// decided by PatientProfilePage.
        /// </summary>
        public static PatientProfilePage CreatePatientProfilePage(string patientInChargeId,
                                                                  Patient patient,
                                                                  EventHandler onDismiss)
        {
            var httpClientService = ServiceHelper.Get<HTTPClientService>();
            return new PatientProfilePage(httpClientService,
                                          patientInChargeId,
                                          patient,
                                          onDismiss);
        }
        /// <summary>
        /// The badge service is resolved by its interface IToolbarItemBadgeService rather than a
        /// concrete type, so the menu receives whichever implementation is registered for that
        /// interface.
        /// </summary>
        internal static MainMenuPage CreateMainMenuPage()
        {
            var notificationsService = ServiceHelper.Get<NotificationsClientService>();
            var toolBarBadgeService = ServiceHelper.Get<IToolbarItemBadgeService>();
            var waitingRoomRestApiClient = ServiceHelper.Get<WaitingRoomRestAPIClientService>();
            return new MainMenuPage(notificationsService, toolBarBadgeService, waitingRoomRestApiClient);
        }
        /// <summary>
        /// The three optional arguments default to false, null and false and are passed after the
        /// services in the same order. For example, CreateMySpacePage(true) sets only
        /// _forceShowSetupPIN, leaves _openAppointmentId null and keeps _showLaMevaSalut false.
        /// </summary>
        internal static MySpacePage CreateMySpacePage(bool _forceShowSetupPIN = false, string _openAppointmentId = null, bool _showLaMevaSalut = false)
        {
            var secureStorage = ServiceHelper.Get<SecureStorageService>();
            var patientsRestApiClient = ServiceHelper.Get<PatientsRestAPIClientService>();
            var notificationsService = ServiceHelper.Get<NotificationsClientService>();
            return new MySpacePage(secureStorage, patientsRestApiClient, notificationsService, _forceShowSetupPIN, _openAppointmentId, _showLaMevaSalut);
        }
        /// <summary>
        /// UrgenciesPage and CentersPage below take the same two services in the same order, so
        /// they are built the same way apart from the page type.
        /// </summary>
        internal static UrgenciesPage CreateUrgenciesPage()
        {
            var hospitalPersistentStore = ServiceHelper.Get<HospitalPersistentDataStore>();
            var notificationsService = ServiceHelper.Get<NotificationsClientService>();
            return new UrgenciesPage(hospitalPersistentStore, notificationsService);
        }
        internal static CentersPage CreateCentersPage()
        {
            var hospitalPersistentStore = ServiceHelper.Get<HospitalPersistentDataStore>();
            var notificationsService = ServiceHelper.Get<NotificationsClientService>();
            return new CentersPage(hospitalPersistentStore, notificationsService);
        }
        /// <summary>
        /// GroupSubscriptionsClientService is stored in a local named subscriptionsRestApiClient;
        /// the local names have no effect, and what matters is that this type is passed second to
        /// GroupsPage.
        /// </summary>
        internal static GroupsPage CreateGroupsPage()
        {
            var groupsPersistentDataStore = ServiceHelper.Get<GroupsPersistentDataStore>();
            var subscriptionsRestApiClient = ServiceHelper.Get<GroupSubscriptionsClientService>();
            var hospitalPersistentStore = ServiceHelper.Get<HospitalPersistentDataStore>();
            var notificationsService = ServiceHelper.Get<NotificationsClientService>();
            return new GroupsPage(groupsPersistentDataStore, subscriptionsRestApiClient, hospitalPersistentStore, notificationsService);
        }
        /// <summary>
        /// ContributePage needs both the hospital store and the project store, in that order, ahead
        /// of the notifications service.
        /// </summary>
        internal static ContributePage CreateContributePage()
        {
            var hospitalPersistentStore = ServiceHelper.Get<HospitalPersistentDataStore>();
            var projectPersistentStore = ServiceHelper.Get<ProjectPersistentDataStore>();
            var notificationsService = ServiceHelper.Get<NotificationsClientService>();
            return new ContributePage(hospitalPersistentStore, projectPersistentStore, notificationsService);
        }
        /// <summary>
        /// Here the notifications service comes before the RSS reader, the reverse of neither being
        /// present in CreateNewsDetailPage, which takes only the reader.
        /// </summary>
        internal static NewsPage CreateNewsPage()
        {
            var notificationsService = ServiceHelper.Get<NotificationsClientService>();
            var newsRssReaderService = ServiceHelper.Get<NewsRSSReaderService>();
            return new NewsPage(notificationsService, newsRssReaderService);
        }
        /// <summary>
        /// The _news item is passed after the reader service. The model type is written with its
        /// full namespace, which avoids any clash with other names in scope for News.
        /// </summary>
        internal static NewsDetailPage CreateNewsDetailPage(NorvaTec.Models.News _news)
        {
            var newsRssReaderService = ServiceHelper.Get<NewsRSSReaderService>();
            return new NewsDetailPage(newsRssReaderService, _news);
        }
        internal static SurveysPage CreateSurveysPage()
        {
            var notificationsService = ServiceHelper.Get<NotificationsClientService>();
            var surveysRestApiClient = ServiceHelper.Get<SurveysRestAPIClientService>();
            return new SurveysPage(notificationsService, surveysRestApiClient);
        }
        /// <summary>
        /// A null initialAppointmentId, the default, is passed through to the page unchanged.
        /// </summary>
        internal static AppointmentsPage CreateAppointmentsPage(string initialAppointmentId = null)
        {
            var secureStorage = ServiceHelper.Get<SecureStorageService>();
            var patientsRestApiClient = ServiceHelper.Get<PatientsRestAPIClientService>();
            var notificationsService = ServiceHelper.Get<NotificationsClientService>();
            var appointmentsRestApiClient = ServiceHelper.Get<AppointmentsRestAPIClientService>();
            return new AppointmentsPage(secureStorage, patientsRestApiClient, notificationsService, appointmentsRestApiClient, initialAppointmentId);
        }
        /// <summary>
        /// initialAppointmentId is accepted but never passed to PatientsPage, so any value given
        /// here has no effect on the page.
        /// </summary>
        internal static PatientsPage CreatePatientsPage(string initialAppointmentId = null)
        {
            var secureStorage = ServiceHelper.Get<SecureStorageService>();
            var patientsRestApiClient = ServiceHelper.Get<PatientsRestAPIClientService>();
            var notificationsService = ServiceHelper.Get<NotificationsClientService>();
            return new PatientsPage(secureStorage, patientsRestApiClient, notificationsService);
        }
        /// <summary>
        /// ZenratoEscoltaPage expects secure storage, notifications, the patients client and then
        /// the contact client, an order that differs from ContactPage's, so each constructor has to
        /// be checked on its own.
        /// </summary>
        internal static ZenratoEscoltaPage CreateZenratoEscoltaPage()
        {
            var secureStorage = ServiceHelper.Get<SecureStorageService>();
            var notificationsService = ServiceHelper.Get<NotificationsClientService>();
            var patientsRestApiClient = ServiceHelper.Get<PatientsRestAPIClientService>();
            var contactRestApiClient = ServiceHelper.Get<ContactRestAPIClientService>();
            return new ZenratoEscoltaPage(secureStorage, notificationsService, patientsRestApiClient, contactRestApiClient);
        }
        /// <summary>
        /// The defaults describe a registered user with no reference id. Calling
        /// CreateWaitingRoomPage(false, "R1") hands false and "R1" to the page, after the four
        /// services, without any checks.
        /// </summary>
        internal static WaitingRoomPage CreateWaitingRoomPage(bool isRegisteredUser = true, string referenceId = null)
        {
            var secureStorage = ServiceHelper.Get<SecureStorageService>();
            var notificationsService = ServiceHelper.Get<NotificationsClientService>();
            var patientsRestApiClient = ServiceHelper.Get<PatientsRestAPIClientService>();
            var waitingRoomRestApiClient = ServiceHelper.Get<WaitingRoomRestAPIClientService>();
            return new WaitingRoomPage(secureStorage, notificationsService, patientsRestApiClient, waitingRoomRestApiClient, isRegisteredUser, referenceId);
        }
        /// <summary>
        /// onAddInterventionCallback defaults to null and is forwarded as is, so a caller that
        /// omits it builds a page with no callback attached. The emergencies variant further down
        /// mirrors this method.
        /// </summary>
        internal static EnterCodeWaitingRoomPage CreateEnterCodeWaitingRoomPage(EventHandler<OnAddInterventionCallbackEventArgs> onAddInterventionCallback = null)
        {
            var notificationsService = ServiceHelper.Get<NotificationsClientService>();
            var waitingRoomRestApiClient = ServiceHelper.Get<WaitingRoomRestAPIClientService>();
            return new EnterCodeWaitingRoomPage(notificationsService,
                                                waitingRoomRestApiClient,
                                                onAddInterventionCallback);
        }
        /// <summary>
        /// Uses the same services and argument order as CreateWaitingRoomPage, and only the
        /// constructed type differs, so a change to either constructor's signature has to be made
        /// in its own factory.
        /// </summary>
        internal static EmergenciesWaitingRoomPage CreateEmergenciesWaitingRoomPage(bool isRegisteredUser = true, string referenceId = null)
        {
            var secureStorage = ServiceHelper.Get<SecureStorageService>();
            var notificationsService = ServiceHelper.Get<NotificationsClientService>();
            var patientsRestApiClient = ServiceHelper.Get<PatientsRestAPIClientService>();
            var waitingRoomRestApiClient = ServiceHelper.Get<WaitingRoomRestAPIClientService>();
            return new EmergenciesWaitingRoomPage(secureStorage, notificationsService, patientsRestApiClient, waitingRoomRestApiClient, isRegisteredUser, referenceId);
        }
        /// <summary>
        /// Identical in shape to CreateEnterCodeWaitingRoomPage; the optional callback is again
        /// forwarded, including when it is null.
        /// </summary>
        internal static EnterCodeEmergenciesWaitingRoomPage CreateEnterCodeEmergenciesWaitingRoomPage(EventHandler<OnAddInterventionCallbackEventArgs> onAddInterventionCallback = null)
        {
            var notificationsService = ServiceHelper.Get<NotificationsClientService>();
            var waitingRoomRestApiClient = ServiceHelper.Get<WaitingRoomRestAPIClientService>();
            return new EnterCodeEmergenciesWaitingRoomPage(notificationsService,
                                                waitingRoomRestApiClient,
                                                onAddInterventionCallback);
        }
        /// <summary>
        /// QmaticPage and QmaticResultsPage take the patients client first and secure storage last,
        /// an order unlike most pages here that lead with secure storage.
        /// </summary>
        internal static QmaticPage CreateQmaticPage()
        {
            var patientsRestApiClient = ServiceHelper.Get<PatientsRestAPIClientService>();
            var notificationsService = ServiceHelper.Get<NotificationsClientService>();
            var appointmentsRestApiClient = ServiceHelper.Get<AppointmentsRestAPIClientService>();
            var secureStorage = ServiceHelper.Get<SecureStorageService>();
            return new QmaticPage(patientsRestApiClient, notificationsService, appointmentsRestApiClient, secureStorage);
        }
        internal static QmaticResultsPage CreateQmaticResultsPage()
        {
            var patientsRestApiClient = ServiceHelper.Get<PatientsRestAPIClientService>();
            var notificationsService = ServiceHelper.Get<NotificationsClientService>();
            var appointmentsRestApiClient = ServiceHelper.Get<AppointmentsRestAPIClientService>();
            var secureStorage = ServiceHelper.Get<SecureStorageService>();
            return new QmaticResultsPage(patientsRestApiClient, notificationsService, appointmentsRestApiClient, secureStorage);
        }
        /// <summary>
        /// ContactPage takes notifications first, then secure storage, then the contact client.
        /// </summary>
        internal static ContactPage CreateContactPage()
        {
            var notificationsService = ServiceHelper.Get<NotificationsClientService>();
            var secureStorage = ServiceHelper.Get<SecureStorageService>();
            var contactRestApiClient = ServiceHelper.Get<ContactRestAPIClientService>();
            return new ContactPage(notificationsService, secureStorage, contactRestApiClient);
        }
        internal static NotificationsPage CreateNotificationsPage()
        {
            var secureStorage = ServiceHelper.Get<SecureStorageService>();
            var notificationsService = ServiceHelper.Get<NotificationsClientService>();
            return new NotificationsPage(secureStorage, notificationsService);
        }
        /// <summary>
        /// WaitingListPage is the only page here built with PendingRequestsRestAPIClientService,
        /// which it receives last.
        /// </summary>
        internal static WaitingListPage CreateWaitingListPage()
        {
            var secureStorage = ServiceHelper.Get<SecureStorageService>();
            var notificationsService = ServiceHelper.Get<NotificationsClientService>();
            var patientsRestApiClient = ServiceHelper.Get<PatientsRestAPIClientService>();
            var pendingRequestsRestApiClient = ServiceHelper.Get<PendingRequestsRestAPIClientService>();
            return new WaitingListPage(secureStorage, notificationsService, patientsRestApiClient, pendingRequestsRestApiClient);
        }
        /// <summary>
        /// Beyond the three services shared with HospitalizedPatientPage, this page also gets its
        /// own EmergenciesPatientPersistentDataStore as the fourth argument.
        /// </summary>
        internal static EmergenciesPatientPage CreateEmergenciesPatientPage()
        {
            var secureStorage = ServiceHelper.Get<SecureStorageService>();
            var patientsRestApiClient = ServiceHelper.Get<PatientsRestAPIClientService>();
            var notificationsService = ServiceHelper.Get<NotificationsClientService>();
            var emergenciesPatientPersistentDataStore = ServiceHelper.Get<EmergenciesPatientPersistentDataStore>();
            return new EmergenciesPatientPage(secureStorage, patientsRestApiClient, notificationsService, emergenciesPatientPersistentDataStore);
        }
        internal static HospitalizedPatientPage CreateHospitalizedPatientPage()
        {
            var secureStorage = ServiceHelper.Get<SecureStorageService>();
            var patientsRestApiClient = ServiceHelper.Get<PatientsRestAPIClientService>();
            var notificationsService = ServiceHelper.Get<NotificationsClientService>();
            return new HospitalizedPatientPage(secureStorage, patientsRestApiClient, notificationsService);
        }
        /// <summary>
        /// startContent is optional and null by default. groupTitle and groupId come after the
        /// three services and before startContent, and both are strings, so swapping them at a call
        /// site still compiles.
        /// </summary>
        internal static GroupDetailsPage CreateGroupDetailsPage(string groupTitle, string groupId, ContentExtended startContent = null)
        {
            var groupsPersistentDataStore = ServiceHelper.Get<GroupsPersistentDataStore>();
            var hospitalPersistentStore = ServiceHelper.Get<HospitalPersistentDataStore>();
            var notificationsService = ServiceHelper.Get<NotificationsClientService>();
            return new GroupDetailsPage(groupsPersistentDataStore, hospitalPersistentStore, notificationsService, groupTitle, groupId, startContent);
        }
        /// <summary>
        /// The ZenratoContentPage given as _pageDelegate, the appointment id, the upcoming flag and
        /// the dismiss handler all follow the three services unchanged, with the appointments
        /// client first.
        /// </summary>
        internal static AppointmentDetailsPage CreateAppointmentDetailsPage(ZenratoContentPage _pageDelegate, string _appointmentId, bool _isUpcomingAppointment, EventHandler _onDismissPage)
        {
            var appointmentsService = ServiceHelper.Get<AppointmentsRestAPIClientService>();
            var secureStorage = ServiceHelper.Get<SecureStorageService>();
            var patientsRestApiClient = ServiceHelper.Get<PatientsRestAPIClientService>();
            return new AppointmentDetailsPage(appointmentsService, secureStorage, patientsRestApiClient, _pageDelegate, _appointmentId, _isUpcomingAppointment, _onDismissPage);
        }
        /// <summary>
        /// hospitalId and hospitalCode are both strings passed in that order; reversing them at a
        /// call site compiles but gives the page the wrong values.
        /// </summary>
        internal static CenterDetailsPage CreateCenterDetailsPage(string title, string hospitalId, string hospitalCode)
        {
            var hospitalPersistentStore = ServiceHelper.Get<HospitalPersistentDataStore>();
            var notificationsService = ServiceHelper.Get<NotificationsClientService>();
            return new CenterDetailsPage(hospitalPersistentStore, notificationsService, title, hospitalId, hospitalCode);
        }
        internal static ClaimFormPage CreateClaimFormPage()
        {
            var secureStorage = ServiceHelper.Get<SecureStorageService>();
            var contactRestApiClient = ServiceHelper.Get<ContactRestAPIClientService>();
            return new ClaimFormPage(secureStorage, contactRestApiClient);
        }
        /// <summary>
        /// Only the waiting-times client is resolved. title and hospitalId are both strings and
        /// follow it in that order.
        /// </summary>
        internal static HospitalWaitingTimesPage CreateHospitalWaitingTimesPage(string title, string hospitalId)
        {
            var waitingTimesRestApiClient = ServiceHelper.Get<WaitingTimesRestAPIClientService>();
            return new HospitalWaitingTimesPage(waitingTimesRestApiClient, title, hospitalId);
        }
        /// <summary>
        /// ChangePINPage depends only on secure storage.
        /// </summary>
        internal static ChangePINPage CreateChangePINPage()
        {
            var secureStorage = ServiceHelper.Get<SecureStorageService>();
            return new ChangePINPage(secureStorage);
        }
        /// <summary>
        /// _onDismissPage is forwarded as given, together with the id, after the patients client.
        /// </summary>
        internal static PatientRequestUnsubscribePage CreatePatientRequestUnsubscribePage(string _patientInChargeId, EventHandler _onDismissPage)
        {
            var patientsRestApiClient = ServiceHelper.Get<PatientsRestAPIClientService>();
            return new PatientRequestUnsubscribePage(patientsRestApiClient, _patientInChargeId, _onDismissPage);
        }
        /// <summary>
        /// The change-date and cancel request pages below have the same shape: the appointments
        /// client, then the appointment id, then the dismiss handler.
        /// </summary>
        internal static AppointmentRequestChangeDatePage CreateAppointmentRequestChangeDatePage(string _appointmentId, EventHandler _onDismissPage)
        {
            var appointmentsRestApiClient = ServiceHelper.Get<AppointmentsRestAPIClientService>();
            return new AppointmentRequestChangeDatePage(appointmentsRestApiClient, _appointmentId, _onDismissPage);
        }
        internal static AppointmentRequestCancelPage CreateAppointmentRequestCancelPage(string _appointmentId, EventHandler _onDismissPage)
        {
            var appointmentsRestApiClient = ServiceHelper.Get<AppointmentsRestAPIClientService>();
            return new AppointmentRequestCancelPage(appointmentsRestApiClient, _appointmentId, _onDismissPage);
        }
        /// <summary>
        /// _patientInChargeId and _holdedPatientId are both strings passed in that order; swapping
        /// them at a call site compiles but supplies the ids reversed.
        /// </summary>
        internal static PatientRequestUnbindHoldedPatientPage CreatePatientRequestUnbindHoldedPatientPage(string _patientInChargeId, string _holdedPatientId, EventHandler _onDismissPage)
        {
            var patientRestApiClient = ServiceHelper.Get<PatientsRestAPIClientService>();
            var secureStorage = ServiceHelper.Get<SecureStorageService>();
            return new PatientRequestUnbindHoldedPatientPage(patientRestApiClient, secureStorage, _patientInChargeId, _holdedPatientId, _onDismissPage);
        }
        /// <summary>
        /// Only the device client is resolved; the dismiss handler is passed on unchanged.
        /// </summary>
        internal static UnbindDevicePage CreateUnbindDevicePage(EventHandler _onDismissPage)
        {
            var deviceRestApiClient = ServiceHelper.Get<DeviceRestAPIClientService>();
            return new UnbindDevicePage(deviceRestApiClient, _onDismissPage);
        }
        internal static RecoverPasswordPage CreateRecoverPasswordPage()
        {
            var recoverPasswordRestApiClient = ServiceHelper.Get<RecoverPasswordRestAPIClientService>();
            return new RecoverPasswordPage(recoverPasswordRestApiClient);
        }
        /// <summary>
        /// Builds a view rather than a page, bound to the HospitalizedPatientPage given as
        /// _delegatePage and to patientId. It needs both the hospitalized-patient store and REST
        /// client, while the appointments view below needs only the client.
        /// </summary>
        internal static HospitalitzedPatientInformationView CreateHospitalitzedPatientInformationView(Views.MySpace.HospitalizedPatientPage _delegatePage, string patientId)
        {
            var hospitalizedPatientPersistentDataStore = ServiceHelper.Get<HospitalizedPatientPersistentDataStore>();
            var hospitalizedPatientRestApiClient = ServiceHelper.Get<HospitalizedPatientRestAPIClientService>();
            return new HospitalitzedPatientInformationView(hospitalizedPatientPersistentDataStore, hospitalizedPatientRestApiClient, _delegatePage, patientId);
        }
        internal static HospitalizedPatientAppointmentsView CreateHospitalizedPatientAppointmentsView(Views.MySpace.HospitalizedPatientPage _delegatePage, string patientId)
        {
            var hospitalizedPatientRestApiClient = ServiceHelper.Get<HospitalizedPatientRestAPIClientService>();
            return new HospitalizedPatientAppointmentsView(hospitalizedPatientRestApiClient, _delegatePage, patientId);
        }
        /// <summary>
        /// Takes an existing MySpacePage instance and passes it last, so the PIN page is tied to
        /// that page object and not to a fresh one from CreateMySpacePage.
        /// </summary>
        internal static SetupPINPage CreateSetupPINPage(MySpacePage mySpacePage)
        {
            var httpClientService = ServiceHelper.Get<HTTPClientService>();
            var secureStorage = ServiceHelper.Get<SecureStorageService>();
            var notificationsService = ServiceHelper.Get<NotificationsClientService>();
            return new SetupPINPage(httpClientService, secureStorage, notificationsService, mySpacePage);
        }
        /// <summary>
        /// The declared return type is ContentView although a SignInView is constructed, so callers
        /// see only the base type and must cast to reach SignInView members. Unlike
        /// CreateSetupPINPage, this view gets the auth and patients clients and no secure storage.
        /// </summary>
        internal static ContentView CreateSignInView(MySpacePage mySpacePage)
        {
            var authRestApiClient = ServiceHelper.Get<AuthRestAPIClientService>();
            var patientsRestApiClient = ServiceHelper.Get<PatientsRestAPIClientService>();
            return new SignInView(authRestApiClient, patientsRestApiClient, mySpacePage);
        }
    }
}
