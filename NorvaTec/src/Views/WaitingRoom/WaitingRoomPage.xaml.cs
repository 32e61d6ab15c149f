/*
 * Shows the surgery waiting room through a WaitingRoomViewModel that is the page's BindingContext,
 * and every reload runs the view model's ReloadDataCommand. The constructor's isRegisteredUser
 * flag chooses the private or the public section and sets IsRestricted, which ContentIsRestricted
 * returns. An ActivePatientIndicatorView is added at the top only for a signed-in, unlocked user
 * on the restricted page, and its patient changes can trigger a reload. OnAppearing and
 * OnDisappearing pair a MessagingCenter subscription for the notification badge.
 */
using System;

using NorvaTec.ViewModels;
using NorvaTec.Models;
using NorvaTec.Services;
using NorvaTec.Views.Shared;
using NorvaTec.Views.MySpace;
using NorvaTec.Classes.UI;
using NorvaTec.Classes.Utils;

namespace NorvaTec.Views.WaitingRoom;

/// <summary>
/// Surgery waiting room. A registered user gets the private room (restricted, the signed-in
/// patient's surgery); otherwise it is the public room of the subscriptions made with a code.
/// </summary>
public partial class WaitingRoomPage : ZenratoContentPage
{
    private SideMenuComponent SideMenu;
    readonly SecureStorageService secureStorageService;
    readonly NotificationsClientService notificationsClientService;
    readonly PatientsRestAPIClientService patientsRestAPIClientService;
    readonly WaitingRoomRestAPIClientService waitingRoomRestAPIClientService;
    ActivePatientIndicatorView activePatientIndicatorView;
    WaitingRoomViewModel viewModel;

    private bool UserIsLoggedInAndAppUnlocked;
    private bool IsRestricted = false;

    public WaitingRoomPage(
        SecureStorageService _secureStorageService,
        NotificationsClientService _notificationsClientService,
        PatientsRestAPIClientService _patientsRestAPIClientService,
        WaitingRoomRestAPIClientService _waitingRoomRestAPIClientService,
        bool isRegisteredUser = true,
        string referenceId = null
    )
    {
        notificationsClientService = _notificationsClientService;
        secureStorageService = _secureStorageService;
        patientsRestAPIClientService = _patientsRestAPIClientService;
        waitingRoomRestAPIClientService = _waitingRoomRestAPIClientService;
        // Example: isRegisteredUser false gives the public section, with IsRoot true and
        // IsRestricted false. The default true gives the private section, restricted and not root.
        Section = new Section
        {
            Id = isRegisteredUser ? SectionIdentificator.SALA_ESPERA_PRIVADA : SectionIdentificator.SALA_ESPERA_PUBLICA,
            Title = "Sala d'espera de quiròfan",
            IsRoot = !isRegisteredUser,
            Image = "icona_menu_tramits_zenrato_sala_espera",
            IsRestricted = isRegisteredUser,
        };

        // Set before the check below, which reads it through ContentIsRestricted.
        this.IsRestricted = isRegisteredUser;
        InitializeComponent();
        NavigationPage.SetBackButtonTitle(this, "");
        Title = "Sala d'espera de quiròfan";

        // SideMenu is one shared instance, so its CurrentPage is set here and set again in
        // OnAppearing each time this page shows.
        SideMenu = SideMenuComponent.instancia;
        SideMenu.CurrentPage = this;

        //users loggined and valid app startup when -> userpin exists, main patient exists and app is not locked
        UserIsLoggedInAndAppUnlocked = this.secureStorageService.HasKey("pin", false) && this.secureStorageService.HasKey("main_patient", false) && this.secureStorageService.HasKey("locked", false) && this.secureStorageService.GetValue("locked", false) == "false";
        // The flag needs the pin, main_patient and locked keys all present, with locked equal to
        // "false". A missing locked key counts as locked, so no indicator is added.
        if (UserIsLoggedInAndAppUnlocked && ContentIsRestricted())
        {
            activePatientIndicatorView = new ActivePatientIndicatorView(secureStorageService, patientsRestAPIClientService)
            {
                Page = this,
                ShowSwitchPatientButton = true,
                IsVisible = true,
                OnChangeActivePatient = OnChangeActivePatient
            };
            StackLayoutContainer.Children.Insert(0, activePatientIndicatorView);
        }

        BindingContext = viewModel = new WaitingRoomViewModel(
            secureStorageService,
            waitingRoomRestAPIClientService,
            this,
            referenceId
        );

        // Runs after viewModel is assigned, because ReloadData dereferences it.
        ReloadData();
    }

    private void ReloadData()
    {
        viewModel.ReloadDataCommand.Execute(null);
    }

    public void RefreshData(object sender, EventArgs args)
    {
        ReloadData();
    }

    public override bool ContentIsRestricted()
    {
        return IsRestricted;
    }

    /// <summary>
    /// Matches the signature of the patient row's OnChangeSelectedPatient event and passes the
    /// row's reference on to the view model.
    /// </summary>
    public void ChangeSelectedPatient(object sender, ChangeSelectedPatientEventArgs args)
    {
        viewModel.SelectPatient(args.ReferenceId, true);
    }

    private void OnChangeActivePatient(object sender, EventArgs args)
    {
        // A direct cast, so args of any other type throw InvalidCastException. A change that does
        // not set NeedReloadData leaves the data as it is.
        ChangeActivePatientEventArgs eventArgs = (ChangeActivePatientEventArgs)args;
        if (eventArgs.NeedReloadData)
        {
            ReloadData();
        }
    }

    private async void ShowInfo(object sender, EventArgs args)
    {
        await this.Navigation.PushAsync(ServiceHelper.Get<InfoWaitingRoomPage>());
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();

        SideMenu.CurrentPage = this;

        // Queued on the dispatcher so that OnAppearing returns at once. The badge is refreshed
        // after 300 ms and the menu layout is handled after about 600 ms.
        Dispatcher.Dispatch(async () =>
        {
            await Task.Delay(300);
            notificationsClientService.UpdateToolbarItemBadge(this, NotificationToolbarItem);

            MessagingCenter.Subscribe<NotificationsClientService>(this, "UpdateNotificationsBadge", (NotificationsClientService sender) =>
            {
                notificationsClientService.UpdateToolbarItemBadge(this, NotificationToolbarItem);
            });

            await Task.Delay(300);

            // The layout is given to the shared menu only while loadedScrollView is false.
            if (!SideMenu.loadedScrollView) SideMenu.InitWithLayout(LayoutContainer);
        });
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();

        MessagingCenter.Unsubscribe<NotificationsClientService>(this, "UpdateNotificationsBadge");

        // AnimateMenu is called only when the menu is showing, and its task is not awaited here.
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
