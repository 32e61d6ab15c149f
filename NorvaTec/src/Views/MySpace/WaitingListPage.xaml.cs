/*
 * Lists the active patient's waiting-list requests through a WaitingListViewModel. The view model
 * gets its PatientId from secure storage on each appearance, not at construction, and the load
 * command runs right after that. Loading starts inside OnAppearing itself, before the delayed
 * badge and side-menu steps that the other section pages also run. On disappearing the badge
 * subscription is dropped and the shared side menu is closed if open.
 */
using System.Text.Json;
using NorvaTec.Classes.UI;
using NorvaTec.Classes.Utils;
using NorvaTec.Models;
using NorvaTec.Services;
using NorvaTec.ViewModels.MySpace;
using NorvaTec.Views.Shared;

namespace NorvaTec.Views.MySpace
{
    /// <summary>
    /// The active patient's requests on the waiting list, or a message when there are none.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WaitingListPage : ZenratoContentPage
    {
        private readonly SecureStorageService secureStorageService;
        private readonly NotificationsClientService notificationsClientService;
        private readonly PatientsRestAPIClientService patientsRestAPIClientService;
        private readonly PendingRequestsRestAPIClientService pendingRequestsRestAPIClientService;

        private SideMenuComponent SideMenu;
        private WaitingListViewModel viewModel;

        public WaitingListPage(SecureStorageService _secureStorageService, NotificationsClientService _notificationsClientService, PatientsRestAPIClientService _patientsRestAPIClientService, PendingRequestsRestAPIClientService _pendingRequestsRestAPIClientService)
        {
            secureStorageService = _secureStorageService;
            notificationsClientService = _notificationsClientService;
            patientsRestAPIClientService = _patientsRestAPIClientService;
            pendingRequestsRestAPIClientService = _pendingRequestsRestAPIClientService;
            Section = new Section
            {
                Id = SectionIdentificator.LLISTA_ESPERA,
                Title = "Llista d'espera",
                IsRoot = false,
                Image = "icona_menu_tramits_zenrato_llista_espera",
                IsRestricted = true
            };
            InitializeComponent();

            SideMenu = SideMenuComponent.instancia;
            SideMenu.CurrentPage = this;

            NavigationPage.SetBackButtonTitle(this, "");
            Title = "Llista d'espera";

            // No patient id is passed here; OnAppearing sets it before each load.
            BindingContext = viewModel = new WaitingListViewModel(pendingRequestsRestAPIClientService, this);
        }

        public override bool ContentIsRestricted()
        {
            return true;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            SideMenu.CurrentPage = this;

            // Reloaded on every appearance, since the active patient may have changed meanwhile.
            if (secureStorageService.HasKey("active_patient"))
            {
                // When no active patient is stored, PatientId keeps the value from the previous
                // appearance, or the view model's initial one.
                viewModel.PatientId = JsonSerializer.Deserialize<Patient>(secureStorageService.GetValue("active_patient"), JsonDefaults.CaseInsensitive).Id;
            }
            // Run synchronously in OnAppearing rather than in the dispatched work, so the request
            // is not held back by the 300 ms waits.
            viewModel.LoadPendingRequestsCommand.Execute(null);

            // The badge is refreshed about 300 ms after appearing and the side menu checked about
            // 600 ms after. The subscription is removed in OnDisappearing.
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
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            MessagingCenter.Unsubscribe<NotificationsClientService>(this, "UpdateNotificationsBadge");

            if (SideMenu.MenuShowing)
            {
                SideMenu.AnimateMenu();
            }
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
