/*
 * Shows what an emergencies patient should know, through an EmergenciesPatientViewModel built from
 * the persistent data store, this page and the active patient's id. The id is read once, in the
 * constructor. Like the other section pages, it shares the single side menu instance. On each
 * appearance it refreshes the notification badge, listens for badge updates and attaches the side
 * menu if it has not loaded yet. On disappearing it stops listening and closes the menu if it is
 * open.
 */
using System.Text.Json;
using NorvaTec.Classes.UI;
using NorvaTec.Classes.Utils;
using NorvaTec.Models;
using NorvaTec.Services;
using NorvaTec.ViewModels;
using NorvaTec.Views.Shared;

namespace NorvaTec.Views.MySpace
{
    /// <summary>
    /// What an emergencies patient should know, with its picture, from the stored information.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EmergenciesPatientPage : ZenratoContentPage
    {
        private readonly SecureStorageService secureStorageService;
        private readonly PatientsRestAPIClientService patientsRestAPIClientService;
        private readonly NotificationsClientService notificationsClientService;
        private readonly EmergenciesPatientPersistentDataStore emergenciesPatientPersistentDataStore;

        private SideMenuComponent SideMenu;
        private EmergenciesPatientViewModel viewModel;

        public EmergenciesPatientPage(SecureStorageService _secureStorageService, PatientsRestAPIClientService _patientsRestAPIClientService, NotificationsClientService _notificationsClientService, EmergenciesPatientPersistentDataStore _emergenciesPatientPersistentDataStore)
        {
            secureStorageService = _secureStorageService;
            patientsRestAPIClientService = _patientsRestAPIClientService;
            notificationsClientService = _notificationsClientService;
            emergenciesPatientPersistentDataStore = _emergenciesPatientPersistentDataStore;
            Section = new Section
            {
                Id = SectionIdentificator.PACIENT_URGENCIES,
                Title = "Pacient urgències",
                IsRoot = false,
                Image = "icona_menu_tramits_zenrato_pacient_urgencies",
                IsRestricted = true
            };
            InitializeComponent();

            // SideMenuComponent.instancia is one instance shared by all section pages. CurrentPage
            // is set here and again in OnAppearing, so it follows whichever page is in front.
            SideMenu = SideMenuComponent.instancia;
            SideMenu.CurrentPage = this;

            NavigationPage.SetBackButtonTitle(this, "");
            Title = "Pacient urgències";

            // patientId stays null when no active patient is stored, and the view model then
            // receives null.
            string patientId = null;
            if (secureStorageService.HasKey("active_patient"))
            {
                // The stored value is the active patient as JSON, read with the
                // JsonDefaults.CaseInsensitive options. Only its Id is kept.
                patientId = JsonSerializer.Deserialize<Patient>(secureStorageService.GetValue("active_patient"), JsonDefaults.CaseInsensitive).Id;
            }

            BindingContext = viewModel = new EmergenciesPatientViewModel(emergenciesPatientPersistentDataStore, this, patientId);
        }

        public override bool ContentIsRestricted()
        {
            return true;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            SideMenu.CurrentPage = this;

            // Dispatch queues the work, so OnAppearing returns at once. The badge is refreshed
            // about 300 ms after appearing and the side menu checked about 600 ms after.
            Dispatcher.Dispatch(async () =>
            {
                await Task.Delay(300);
                notificationsClientService.UpdateToolbarItemBadge(this, NotificationToolbarItem);
                // The subscription is removed in OnDisappearing, so each appearance adds it again
                // without piling up handlers.
                MessagingCenter.Subscribe<NotificationsClientService>(this, "UpdateNotificationsBadge", (sender) =>
                {
                    notificationsClientService.UpdateToolbarItemBadge(this, NotificationToolbarItem);
                });

                await Task.Delay(300);
                // The flag lives on the shared menu, so only the first page to appear before the
                // menu has loaded its scroll view attaches it to its own LayoutContainer.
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

            // AnimateMenu, the same call the menu button makes, runs only while the menu shows, so
            // the page is not left with it open. It is not awaited.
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
