/*
 * Shows the emergency waiting room, where the data itself is loaded by
 * EmergenciesWaitingRoomViewModel commands. The constructor builds the section metadata and checks
 * secure storage for a logged-in, unlocked user. For restricted content it also inserts an
 * active-patient indicator, then binds a view model for the optional referenceId and starts a
 * reload. Adding an intervention pushes an enter-code page whose callback swaps in a new view
 * model for the returned reference id. OnAppearing and OnDisappearing pair up attaching and
 * detaching the patient-change handler and the notifications-badge subscription.
 */
using System;

using NorvaTec.ViewModels;
using NorvaTec.Models;
using NorvaTec.Services;
using NorvaTec.Views.Groups.GroupDetails;
using NorvaTec.Views.Shared;
using NorvaTec.Views.MySpace;
using NorvaTec.Views.WaitingRoom;
using NorvaTec.Classes.UI;
using NorvaTec.Classes.Utils;

namespace NorvaTec.Views.EmergenciesWaitingRoom;

public partial class EmergenciesWaitingRoomPage : ZenratoContentPage
{
    /// <summary>
    /// Shared singleton menu; the page registers itself as CurrentPage here and again on every
    /// appearance.
    /// </summary>
    private SideMenuComponent SideMenu;
    readonly SecureStorageService secureStorageService;
    readonly NotificationsClientService notificationsClientService;
    readonly PatientsRestAPIClientService patientsRestAPIClientService;
    readonly WaitingRoomRestAPIClientService waitingRoomRestAPIClientService;
    ActivePatientIndicatorView activePatientIndicatorView;
    EmergenciesWaitingRoomViewModel viewModel;

    /// <summary>
    /// True only when the pin, main_patient and locked keys all exist and locked reads exactly
    /// "false".
    /// </summary>
    private bool UserIsLoggedInAndAppUnlocked;
    /// <summary>
    /// Backing field for IsValidatingCode; writing it directly bypasses the property, so the
    /// loading dialog is not hidden.
    /// </summary>
    public bool isValidatingCode = false;

    public EmergenciesWaitingRoomPage(
        SecureStorageService _secureStorageService,
        NotificationsClientService _notificationsClientService,
        PatientsRestAPIClientService _patientsRestAPIClientService,
        WaitingRoomRestAPIClientService _waitingRoomRestAPIClientService,
        bool isRegisteredUser = true,
        string referenceId = null
    )
    {

        IsRestricted = true;
        notificationsClientService = _notificationsClientService;
        secureStorageService = _secureStorageService;
        patientsRestAPIClientService = _patientsRestAPIClientService;
        waitingRoomRestAPIClientService = _waitingRoomRestAPIClientService;
        // A non-registered user gets a root, unrestricted section; a registered user gets a
        // non-root, restricted one.
        Section = new Section
        {
            Id = SectionIdentificator.SALA_ESPERA_URGENCIES,
            Title = "Sala d'espera d'urgències",
            IsRoot = !isRegisteredUser,
            Image = "icona_menu_principal_quirofan",
            IsRestricted = isRegisteredUser,
        };

        // ContentIsRestricted returns this value, so an unregistered user never gets the
        // active-patient indicator.
        this.IsRestricted = isRegisteredUser;
        InitializeComponent();
        NavigationPage.SetBackButtonTitle(this, "");
        Title = "Sala d'espera d'urgències";

        SideMenu = SideMenuComponent.instancia;
        SideMenu.CurrentPage = this;

        //users loggined and valid app startup when -> userpin exists, main patient exists and app is not locked
        UserIsLoggedInAndAppUnlocked = this.secureStorageService.HasKey("pin", false) && this.secureStorageService.HasKey("main_patient", false) && this.secureStorageService.HasKey("locked", false) && this.secureStorageService.GetValue("locked", false) == "false";
        // If this check or the restriction check fails, activePatientIndicatorView stays null,
        // which OnAppearing and OnDisappearing test before touching it.
        if (UserIsLoggedInAndAppUnlocked)
        {
            if (ContentIsRestricted())
            {
                activePatientIndicatorView = new ActivePatientIndicatorView(secureStorageService, patientsRestAPIClientService)
                {
                    Page = this,
                    ShowSwitchPatientButton = true,
                    IsVisible = true,
                    OnChangeActivePatient = OnChangeActivePatient
                };
                // Index 0 places the indicator above everything already declared in the layout.
                StackLayoutContainer.Children.Insert(0, activePatientIndicatorView);
            }
        }

        // referenceId is null unless the caller supplied one.
        BindingContext = viewModel = new EmergenciesWaitingRoomViewModel(
            secureStorageService,
            waitingRoomRestAPIClientService,
            patientsRestAPIClientService,
            this,
            referenceId
        );

        ReloadData();
    }

    public bool IsValidatingCode
    {
        get => isValidatingCode;
        // Only a false value hides the loading dialog; setting true shows nothing here.
        set
        {
            isValidatingCode = value;
            if (!isValidatingCode)
            {
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
            }
        }
    }

    private void LoadPatients(bool forceReload = false, bool showLoadingIndicator = true)
    {
        // The non-short-circuit | evaluates both sides. Loading runs when no subscriptions exist
        // or a reload is forced. For example, Count 3 with forceReload false skips it, while Count
        // 0 loads.
        if (viewModel.Subscriptions.Count == 0 | forceReload)
        {
            // showLoadingIndicator is handed to the command as its parameter.
            viewModel.LoadPatientsCommand.Execute(showLoadingIndicator);
        }
    }

    private void LoadTimeline(bool showLoadingIndicator = true)
    {
        viewModel.LoadTimelineCommand.Execute(showLoadingIndicator);
    }

    private void ReloadData()
    {
        viewModel.ReloadDataCommand.Execute(null);
    }

    public void RefreshData(object sender, EventArgs args)
    {
        ReloadData();
    }

    private bool IsRestricted = false;
    public override bool ContentIsRestricted()
    {
        return IsRestricted;
    }

    public void ChangeSelectedPatient(object sender, ChangeSelectedPatientEventArgs args)
    {
        viewModel.SelectPatient(args.ReferenceId, true);
    }

    private async void AddIntervention(object sender, EventArgs args)
    {
        // The callback lets the enter-code page report the reference id it resolves back to this
        // page.
        await this.Navigation.PushAsync(PageFactory.CreateEnterCodeEmergenciesWaitingRoomPage(OnAddInterventionCallbackEventHandler));
    }

    /// <summary>
    /// Replaces the whole view model rather than updating it, so the page rebinds to state for
    /// args.ReferenceId before reloading.
    /// </summary>
    public void OnAddInterventionCallbackEventHandler(object sender, OnAddInterventionCallbackEventArgs args)
    {
        BindingContext = viewModel = new EmergenciesWaitingRoomViewModel(
            secureStorageService,
            waitingRoomRestAPIClientService,
            patientsRestAPIClientService,
            this,
            args.ReferenceId
        );

        ReloadData();
    }

    private void OnChangeActivePatient(object sender, EventArgs args)
    {
        // Direct cast: args of any other type throw InvalidCastException.
        ChangeActivePatientEventArgs eventArgs = (ChangeActivePatientEventArgs)args;
        if (eventArgs.NeedReloadData)
        {
            ReloadData();
        }
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();

        // Reclaims the shared menu, since another page may have set itself as CurrentPage
        // meanwhile.
        SideMenu.CurrentPage = this;
        // Attached again on each appearance, since disappearing detaches it.
        if (activePatientIndicatorView != null) activePatientIndicatorView.OnChangeActivePatient = OnChangeActivePatient;

        // Two 300 ms delays run on the dispatcher: first the badge is refreshed and the badge
        // message subscribed, then the side menu is set up.
        Dispatcher.Dispatch(async () =>
        {
            await Task.Delay(300);
            notificationsClientService.UpdateToolbarItemBadge(this, NotificationToolbarItem);

            // Subscribed on every appearance; the Unsubscribe in OnDisappearing keeps this from
            // stacking handlers.
            MessagingCenter.Subscribe<NotificationsClientService>(this, "UpdateNotificationsBadge", (NotificationsClientService sender) =>
            {
                notificationsClientService.UpdateToolbarItemBadge(this, NotificationToolbarItem);
            });

            await Task.Delay(300);

            // loadedScrollView makes the menu layout initialise once, using this page's
            // LayoutContainer.
            if (!SideMenu.loadedScrollView) SideMenu.InitWithLayout(LayoutContainer);
        });
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();

        // Detaches the patient-change handler while the page is hidden; OnAppearing attaches it
        // again.
        if (activePatientIndicatorView != null) activePatientIndicatorView.OnChangeActivePatient -= OnChangeActivePatient;
        MessagingCenter.Unsubscribe<NotificationsClientService>(this, "UpdateNotificationsBadge");

        // Closes the menu if it is open so the page is not left with it showing.
        if (SideMenu.MenuShowing) SideMenu.AnimateMenu();
    }

    private async void ShowNotifications(object sender, EventArgs e)
    {
        await this.Navigation.PushAsync(PageFactory.CreateNotificationsPage());
    }

    private async void AnimateSideMenu(object sender, EventArgs e)
    {
        await SideMenu.AnimateMenu();
    }

}
