/*
 * Builds the MAUI application by chaining extension methods on the builder, each adding one group
 * of registrations to the dependency-injection container: Firebase, the app's services and data
 * stores, view models, pages and views, and the side menu. Services, stores and the side menu are
 * singletons, so any state they hold is shared for the app's lifetime, while pages and view models
 * are transient and are created fresh on each resolve. After the container is built, it is
 * published through ServiceHelper so that code outside constructor injection can resolve from it.
 * Firebase itself is started later, when an Android activity is created, not while the builder
 * runs.
 */
using Acr.UserDialogs;
using NorvaTec.Classes.UI;
using NorvaTec.Classes.Utils;
using NorvaTec.Droid.Services;
using NorvaTec.Services;
using NorvaTec.ViewModels;
using NorvaTec.Views;
using NorvaTec.Views.Shared;
using Microsoft.Maui.LifecycleEvents;
using Plugin.Firebase.Auth;
using Plugin.Firebase.Bundled.Shared;
using Plugin.Firebase.Bundled.Platforms.Android;
using Plugin.Firebase.CloudMessaging;

namespace NorvaTec;

/// <summary>
/// Owns the app's startup wiring; every registration method here is a private extension that
/// returns the same builder, so the calls in CreateMauiApp can be chained.
/// </summary>
public static class MauiProgram
{
    /// <summary>
    /// Entry point that produces the configured MauiApp; the chain's order only matters where one
    /// type is registered twice, and then the last registration is the one resolved.
    /// </summary>
    public static MauiApp CreateMauiApp()
    {
        var builder = MauiApp.CreateBuilder();
        // ConfigureEffects binds the shared routing effect ViewShadowEffect to its platform
        // implementation ShadowEffect.
        builder
            .UseMauiApp<App>()
            .RegisterFirebaseServices()
            .RegisterZenratoServices()
            .RegisterZenratoViewModels()
            .RegisterZenratoViews()
            .RegisterZenratoOtherComponents()
            .ConfigureEffects(effects => effects.Add<ViewShadowEffect, ShadowEffect>());

        // Build freezes the service collection, so every registration has to be added by the
        // chained calls above.
        var app = builder.Build();
        // Must follow Build, because the service provider only exists afterwards; anything reading
        // ServiceHelper.Services earlier would not find this container.
        ServiceHelper.Services = app.Services;
        return app;
    }

    /// <summary>
    /// Hooks Firebase start-up into the Android lifecycle and exposes the plugin's auth and
    /// messaging objects through the container.
    /// </summary>
    private static MauiAppBuilder RegisterFirebaseServices(this MauiAppBuilder builder)
    {
        builder.ConfigureLifecycleEvents(events =>
        {
            events.AddAndroid(android =>
            {
                // Runs on each Android activity OnCreate, so Firebase initialization is tied to
                // the activity and not to building the app.
                android.OnCreate((activity, _) =>
                {
                    // Passes the activity together with the settings from
                    // CreateCrossFirebaseSettings, so the enabled features are fixed there.
                    CrossFirebase.Initialize(activity, CreateCrossFirebaseSettings());
                });
            });
        });
        // The factory runs on the first resolve, not at registration, and the singleton then keeps
        // whatever CrossFirebaseAuth.Current returned at that moment.
        builder.Services.AddSingleton<IFirebaseAuth>(sp => CrossFirebaseAuth.Current);
        // Same lazy pattern for messaging: the first consumer to resolve IFirebaseCloudMessaging
        // fixes the instance for the app's lifetime.
        builder.Services.AddSingleton<IFirebaseCloudMessaging>(sp => CrossFirebaseCloudMessaging.Current);

        return builder;
    }
    /// <summary>
    /// Registers the HTTP clients, REST API clients and persistent data stores as singletons, so
    /// every page and view model that injects one of them shares a single instance and its cached
    /// state.
    /// </summary>
    private static MauiAppBuilder RegisterZenratoServices(this MauiAppBuilder builder)
    {
        builder.Services.AddSingleton<HTTPClientService>();
        // Consumers that inject IToolbarItemBadgeService get the container's
        // ToolbarItemBadgeService.
        builder.Services.AddSingleton<IToolbarItemBadgeService, ToolbarItemBadgeService>();
        // register on xamarin resolver as well
        DependencyService.Register<IToolbarItemBadgeService, ToolbarItemBadgeService>();
        // Registered by concrete type, like most entries here, so consumers must ask for
        // HTTPDebugClientService itself rather than an interface.
        builder.Services.AddSingleton<HTTPDebugClientService>();
        builder.Services.AddSingleton<SecureStorageService>();
        builder.Services.AddSingleton<DeviceRestAPIClientService>();

        // The persistent data stores are singletons, so data loaded or saved through one page is
        // what every other consumer sees.
        builder.Services.AddSingleton<HospitalPersistentDataStore>();
        builder.Services.AddSingleton<ProjectPersistentDataStore>();
        builder.Services.AddSingleton<GroupsPersistentDataStore>();
        builder.Services.AddSingleton<SettingsPersistentDataStore>();
        builder.Services.AddSingleton<NotificationsPersistentDataStore>();
        builder.Services.AddSingleton<GroupSubscriptionsClientService>();
        builder.Services.AddSingleton<NotificationsClientService>();
        builder.Services.AddSingleton<AppointmentsRestAPIClientService>();
        builder.Services.AddSingleton<PatientsRestAPIClientService>();

        builder.Services.AddSingleton<NewsRSSReaderService>();
        builder.Services.AddSingleton<SurveysRestAPIClientService>();
        builder.Services.AddSingleton<WaitingTimesRestAPIClientService>();


        builder.Services.AddSingleton<RecoverPasswordRestAPIClientService>();
        builder.Services.AddSingleton<ContactRestAPIClientService>();
        builder.Services.AddSingleton<AuthRestAPIClientService>();
        builder.Services.AddSingleton<WaitingRoomRestAPIClientService>();
        builder.Services.AddSingleton<PendingRequestsRestAPIClientService>();

        // The emergencies-patient and hospitalized-patient areas each register an API client next
        // to its data store; both halves need to stay registered for consumers that inject either
        // one.
        builder.Services.AddSingleton<EmergenciesPatientRestAPIClientService>();
        builder.Services.AddSingleton<EmergenciesPatientPersistentDataStore>();

        builder.Services.AddSingleton<HospitalizedPatientRestAPIClientService>();
        builder.Services.AddSingleton<HospitalizedPatientPersistentDataStore>();

        return builder;
    }

    /// <summary>
    /// Registers pages and views as transient, so navigating to a page again builds a new page and
    /// a new set of injected view models.
    /// </summary>
    private static MauiAppBuilder RegisterZenratoViews(this MauiAppBuilder builder)
    {
        // Types from sub-namespaces are written with their Views.* prefix, while the rest come in
        // through the using directives at the top.
        builder.Services.AddTransient<ZenratoContentPage>();
        builder.Services.AddTransient<CenterDetailsPage>();
        builder.Services.AddTransient<CentersPage>();
        builder.Services.AddTransient<ContactPage>();
        builder.Services.AddTransient<ContributePage>();
        builder.Services.AddTransient<Views.EmergenciesWaitingRoom.EmergenciesWaitingRoomPage>();
        builder.Services.AddTransient<Views.EmergenciesWaitingRoom.EnterCodeEmergenciesWaitingRoomPage>();
        builder.Services.AddTransient<GroupDetailsPage>();
        builder.Services.AddTransient<GroupsPage>();
        builder.Services.AddTransient<MainMenuPage>();
        builder.Services.AddTransient<Views.MySpace.ZenratoEscoltaPage>();
        builder.Services.AddTransient<Views.MySpace.AppointmentDetailsPage>();
        builder.Services.AddTransient<Views.MySpace.AppointmentRequestCancelPage>();
        builder.Services.AddTransient<Views.MySpace.AppointmentRequestChangeDatePage>();
        builder.Services.AddTransient<Views.MySpace.AppointmentsPage>();
        builder.Services.AddTransient<Views.MySpace.EmergenciesPatientPage>();
        builder.Services.AddTransient<Views.MySpace.HospitalizedPatientPage>();
        builder.Services.AddTransient<MySpacePage>();
        builder.Services.AddTransient<Views.MySpace.PatientRequestUnbindHoldedPatientPage>();
        builder.Services.AddTransient<Views.MySpace.PatientRequestUnsubscribePage>();
        builder.Services.AddTransient<Views.MySpace.PatientsPage>();
        builder.Services.AddTransient<Views.MySpace.QmaticPage>();
        builder.Services.AddTransient<Views.MySpace.QmaticResultsPage>();
        builder.Services.AddTransient<Views.MySpace.RecoverPasswordPage>();
        builder.Services.AddTransient<Views.MySpace.WaitingListPage>();
        builder.Services.AddTransient<NewsDetailPage>();
        builder.Services.AddTransient<NewsPage>();
        builder.Services.AddTransient<NotificationsPage>();
        builder.Services.AddTransient<SettingsPage>();
        builder.Services.AddTransient<Views.Settings.UnbindDevicePage>();
        builder.Services.AddTransient<SurveysPage>();
        builder.Services.AddTransient<UrgenciesPage>();
        builder.Services.AddTransient<Views.Urgencies.HospitalWaitingTimesPage>();
        builder.Services.AddTransient<Views.WaitingRoom.EnterCodeWaitingRoomPage>();
        builder.Services.AddTransient<Views.WaitingRoom.WaitingRoomPage>();


        // Pages that the container cannot resolve will fail when they are requested through DI, so
        // a new page has to be added to this list.
        builder.Services.AddTransient<ChangePINPage>();
        builder.Services.AddTransient<Views.EmergenciesWaitingRoom.InfoEmergenciesWaitingRoomPage>();
        builder.Services.AddTransient<Views.Legal.LegalPage>();
        builder.Services.AddTransient<LockScreenPage>();
        builder.Services.AddTransient<Views.MySpace.ClaimFormPage>();
        builder.Services.AddTransient<Views.MySpace.InfoLaMevaSalutPage>();
        builder.Services.AddTransient<Views.MySpace.InfoEspaiZenratoPage>();
        builder.Services.AddTransient<Views.Shared.ConfirmationPage>();
        builder.Services.AddTransient<WebViewPage>();
        builder.Services.AddTransient<Views.WaitingRoom.InfoWaitingRoomPage>();

        // Views embedded inside pages are also transient, so each host page receives its own
        // instance.
        builder.Services.AddTransient<Views.MySpace.ArchivedAppointmentsView>();
        builder.Services.AddTransient<Views.MySpace.UpcomingAppointmentsView>();
        builder.Services.AddTransient<Views.MySpace.HospitalitzedPatientInformationView>();
        builder.Services.AddTransient<Views.MySpace.HospitalizedPatientAppointmentsView>();
        builder.Services.AddTransient<Views.MySpace.SignInPINView>();
        builder.Services.AddTransient<Views.MySpace.SignInView>();
        builder.Services.AddTransient<Views.MySpace.TramitsView>();

        builder.Services.AddTransient<Views.Groups.GroupDetails.GroupContentsView>();

        return builder;
    }

    /// <summary>
    /// Registers view models as transient; two pages that each inject the same view model type
    /// receive separate instances, and state does not carry over between visits.
    /// </summary>
    private static MauiAppBuilder RegisterZenratoViewModels(this MauiAppBuilder builder)
    {
        builder.Services.AddTransient<CenterInfoItemViewModel>();
        builder.Services.AddTransient<CenterServiceItemViewModel>();
        builder.Services.AddTransient<ChangePINViewModel>();
        builder.Services.AddTransient<ContactViewModel>();
        builder.Services.AddTransient<ContributeProjectsViewModel>();
        builder.Services.AddTransient<ProjectItemViewModel>();
        builder.Services.AddTransient<EmergenciesWaitingRoomViewModel>();
        builder.Services.AddTransient<EnterCodeEmergenciesWaitingRoomViewModel>();
        builder.Services.AddTransient<ContentTypeListViewModel>();
        builder.Services.AddTransient<GroupContentsViewModel>();
        builder.Services.AddTransient<LockScreenViewModel>();
        builder.Services.AddTransient<ActivePatientIndicatorViewModel>();
        builder.Services.AddTransient<ZenratoEscoltaViewModel>();
        builder.Services.AddTransient<AppointmentCalendarItemViewModel>();
        builder.Services.AddTransient<AppointmentDetailsViewModel>();
        builder.Services.AddTransient<AppointmentRequestCancelViewModel>();
        builder.Services.AddTransient<AppointmentRequestChangeDateViewModel>();
        builder.Services.AddTransient<ArchivedAppointmentsViewModel>();
        builder.Services.AddTransient<ClaimFormViewModel>();
        builder.Services.AddTransient<EmergenciesPatientViewModel>();
        // Qualified with ViewModels.MySpace, like the WaitingListViewModel entry below, to select
        // the type from that namespace.
        builder.Services.AddTransient<ViewModels.MySpace.HospitalizedPatientAppointmentsViewModel>();
        builder.Services.AddTransient<ViewModels.MySpace.HospitalizedPatientInformationViewModel>();
        builder.Services.AddTransient<MyHealthViewModel>();
        builder.Services.AddTransient<PatientRequestUnbindHoldedPatientViewModel>();
        builder.Services.AddTransient<PatientRequestUnsubscribeViewModel>();
        builder.Services.AddTransient<PatientsViewModel>();

        builder.Services.AddTransient<QmaticResultsViewModel>();
        builder.Services.AddTransient<QmaticViewModel>();
        builder.Services.AddTransient<RecoverPasswordPageViewModel>();
        builder.Services.AddTransient<SetupPINViewModel>();
        builder.Services.AddTransient<SignInPINViewModel>();
        builder.Services.AddTransient<SignInViewModel>();

        builder.Services.AddTransient<TramitsViewModel>();
        builder.Services.AddTransient<UpcomingAppointmentsViewModel>();
        builder.Services.AddTransient<ViewModels.MySpace.WaitingListViewModel>();


        builder.Services.AddTransient<NewsDetailViewModel>();
        builder.Services.AddTransient<NewsViewModel>();
        builder.Services.AddTransient<NotificationItemViewModel>();
        builder.Services.AddTransient<NotificationsViewModel>();
        builder.Services.AddTransient<SettingsViewModel>();
        builder.Services.AddTransient<SettingsGroupItemViewModel>();
        builder.Services.AddTransient<UnbindDeviceViewModel>();
        builder.Services.AddTransient<ConfirmationViewModel>();
        builder.Services.AddTransient<SurveysViewModel>();
        builder.Services.AddTransient<HospitalWaitingTimesViewModel>();
        builder.Services.AddTransient<InformationViewModel>();
        builder.Services.AddTransient<EnterCodeWaitingRoomViewModel>();
        builder.Services.AddTransient<WaitingRoomViewModel>();

        return builder;
    }

    /// <summary>
    /// Holds components that are meant to live for the whole app rather than per page.
    /// </summary>
    private static MauiAppBuilder RegisterZenratoOtherComponents(this MauiAppBuilder builder)
    {
        // As a singleton, SideMenuComponent keeps any transient dependencies it receives alive for
        // the app's lifetime.
        builder.Services.AddSingleton<SideMenuComponent>();

        return builder;
    }

    /// <summary>
    /// Chooses which Firebase features CrossFirebase.Initialize turns on; only cloud messaging and
    /// analytics are enabled here.
    /// </summary>
    static CrossFirebaseSettings CreateCrossFirebaseSettings()
    {
        // A feature left false is not initialized, so code that relies on it needs its flag
        // switched on here first.
        return new CrossFirebaseSettings(
                isAuthEnabled: false,
                isCloudMessagingEnabled: true,
                isAnalyticsEnabled: true,
                isCrashlyticsEnabled: false,
                isFirestoreEnabled: false,
                isPerformanceEnabled: false,
                isRealtimeDatabaseEnabled: false,
                isRemoteConfigEnabled: false,
                isStorageEnabled: false,
                googleClientId: "YOUR_GOOGLE_CLIENT_ID.apps.googleusercontent.com"
            );
    }

}
