using NorvaTec.Classes.UI;
using NorvaTec.Classes.Utils;
using NorvaTec.Models;
using NorvaTec.Services;
using NorvaTec.Views.MySpace;
using NorvaTec.Views.Shared;

namespace NorvaTec.Views
{
    /// <summary>
    /// The personal area. It shows the sign-in form while signed out, the PIN keypad while a PIN
    /// is set and the app is locked, and the tràmits once unlocked; PIN setup and the info and
    /// password pages are pushed over it.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MySpacePage : ZenratoContentPage
    {
        private readonly SecureStorageService secureStorageService;
        private readonly PatientsRestAPIClientService patientsRestAPIClientService;
        private readonly NotificationsClientService notificationsClientService;

        private SideMenuComponent SideMenu;
        private bool forceShowSetupPIN;
        private string openAppointmentId;
        private bool showLaMevaSalut;

        private TramitsView tramitsView;
        // The active patient the tràmits were loaded for; another one needs them loaded again.
        private string tramitsActivePatient;

        public MySpacePage(SecureStorageService _secureStorageService, PatientsRestAPIClientService _patientsRestAPIClientService, NotificationsClientService _notificationsClientService, bool _forceShowSetupPIN = false, string _openAppointmentId = null, bool _showLaMevaSalut = false)
        {
            secureStorageService = _secureStorageService;
            patientsRestAPIClientService = _patientsRestAPIClientService;
            notificationsClientService = _notificationsClientService;
            forceShowSetupPIN = _forceShowSetupPIN;
            openAppointmentId = _openAppointmentId;
            showLaMevaSalut = _showLaMevaSalut;
            Section = new Section
            {
                Id = SectionIdentificator.EL_MEU_ESPAI,
                Title = "Àrea personal",
                IsRoot = true,
                Image = "icona_menu_principal_elmeuespai",
                IsRestricted = true
            };
            InitializeComponent();

            SideMenu = SideMenuComponent.instancia;
            SideMenu.CurrentPage = this;

            NavigationPage.SetBackButtonTitle(this, "");
            Title = "Àrea personal";
        }

        public override bool ContentIsRestricted()
        {
            return ContentContainer.Content is TramitsView;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            SideMenu.CurrentPage = this;
            // A patient switched from the side menu changes the tràmits shown here.
            SideMenu.OnChangeActivePatient = OnChangeActivePatient;

            Dispatcher.Dispatch(async () =>
            {
                await Task.Delay(300);
                notificationsClientService.UpdateToolbarItemBadge(this, NotificationToolbarItem);
                MessagingCenter.Subscribe<NotificationsClientService>(this, "UpdateNotificationsBadge", (sender) =>
                {
                    notificationsClientService.UpdateToolbarItemBadge(this, NotificationToolbarItem);
                });

                await Task.Delay(300);
                if (!SideMenu.loadedScrollView)
                {
                    SideMenu.InitWithLayout(LayoutContainer);
                }
            });

            // Chosen again on every appearance, since a page pushed over this one may have signed
            // in, set the PIN or locked the app.
            await ShowViewForCurrentState();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            MessagingCenter.Unsubscribe<NotificationsClientService>(this, "UpdateNotificationsBadge");
            SideMenu.OnChangeActivePatient = null;

            if (SideMenu.MenuShowing)
            {
                SideMenu.AnimateMenu();
            }
        }

        /// <summary>
        /// Signed in means a token and a main patient; without a PIN the sign-in is not finished,
        /// so the form shows again. The app counts as locked unless "locked" holds "false".
        /// </summary>
        private async Task ShowViewForCurrentState()
        {
            bool signedIn = secureStorageService.HasKey("jwt") && secureStorageService.HasKey("main_patient");
            if (signedIn && forceShowSetupPIN)
            {
                forceShowSetupPIN = false;
                ShowSetupPIN();
            }
            else if (!signedIn || !secureStorageService.HasKey("pin"))
            {
                if (!(ContentContainer.Content is SignInView))
                {
                    ShowSignIn();
                }
            }
            else if (secureStorageService.GetValue("locked") != "false")
            {
                if (!(ContentContainer.Content is SignInPINView))
                {
                    ContentContainer.Content = new SignInPINView(secureStorageService, this, openAppointmentId);
                }
            }
            else
            {
                await ShowTramits(openAppointmentId);
            }

            if (showLaMevaSalut)
            {
                showLaMevaSalut = false;
                GoToLaMevaSalut();
            }
        }

        public void ShowSignIn()
        {
            ContentContainer.Content = PageFactory.CreateSignInView(this);
        }

        /// <summary>
        /// Called after a sign-in: the PIN setup page comes back here and opens the tràmits.
        /// </summary>
        public void ShowSetupPIN()
        {
            Dispatcher.Dispatch(async () =>
            {
                await Navigation.PushAsync(PageFactory.CreateSetupPINPage(this));
            });
        }

        /// <summary>
        /// Shows the tràmits of the active patient, loading them when none is shown yet or the
        /// active patient has changed, then opens the given appointment once.
        /// </summary>
        public async Task ShowTramits(string _openAppointmentId)
        {
            openAppointmentId = null;
            if (!(ContentContainer.Content is TramitsView))
            {
                tramitsView = new TramitsView(notificationsClientService, secureStorageService, patientsRestAPIClientService, this);
                ContentContainer.Content = tramitsView;
            }

            string activePatient = secureStorageService.GetValue("active_patient");
            if (tramitsView.CheckMandatoryReload() || activePatient != tramitsActivePatient)
            {
                tramitsActivePatient = activePatient;
                await tramitsView.ReloadMenuOptions();
            }

            if (_openAppointmentId != null)
            {
                await Navigation.PushAsync(PageFactory.CreateAppointmentsPage(_openAppointmentId));
            }
        }

        public async void ShowInfoEspaiZenrato()
        {
            await Navigation.PushAsync(new InfoEspaiZenratoPage());
        }

        public async void ShowRecoverPassword()
        {
            await Navigation.PushAsync(PageFactory.CreateRecoverPasswordPage());
        }

        public async void GoToLaMevaSalut()
        {
            await Navigation.PushAsync(new InfoLaMevaSalutPage());
        }

        private async void OnChangeActivePatient(object sender, EventArgs args)
        {
            await ShowViewForCurrentState();
        }

        private async void ShowNotifications(object sender, EventArgs e)
        {
            await Navigation.PushAsync(PageFactory.CreateNotificationsPage());
        }

        private async void AnimateSideMenu(object sender, EventArgs e)
        {
            await SideMenu.AnimateMenu();
        }
    }
}
