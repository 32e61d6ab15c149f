/*
 * Builds both tab views once, with the active patient's id, and places a two-button tab group
 * above them. Showing a tab means swapping ContentContainer.Content. That content is the only
 * record of which tab is selected: LoadSelectedTab and OnSizeAllocated both compare it with
 * informationView. Data is loaded for the shown tab on each appearance and on each tab tap.
 * Orientation changes are passed on only while the information view shows. Badge and side-menu
 * handling follow the other section pages.
 */
using System.Text.Json;
using Microsoft.Maui.Devices;
using NorvaTec.Classes.UI;
using NorvaTec.Classes.Utils;
using NorvaTec.Models;
using NorvaTec.Services;
using NorvaTec.Views.Shared;

namespace NorvaTec.Views.MySpace
{
    /// <summary>
    /// The admitted patient's page: an information tab (video, doctor and nurse) and an
    /// appointments tab.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HospitalizedPatientPage : ZenratoContentPage
    {
        private readonly SecureStorageService secureStorageService;
        private readonly PatientsRestAPIClientService patientsRestAPIClientService;
        private readonly NotificationsClientService notificationsClientService;

        private SideMenuComponent SideMenu;
        private TabButtonGroupComponent TabButtonGroup;
        private HospitalitzedPatientInformationView informationView;
        private HospitalizedPatientAppointmentsView appointmentsView;
        /// <summary>
        /// Null when no active patient is stored. It is read only in the constructor and passed to
        /// both views.
        /// </summary>
        private string PatientId;
        /// <summary>
        /// Starts as Portrait, so a first layout in portrait does not call UpdateView, while a
        /// first layout in landscape does.
        /// </summary>
        private DisplayOrientation currentOrientation = DisplayOrientation.Portrait;

        public HospitalizedPatientPage(SecureStorageService _secureStorageService, PatientsRestAPIClientService _patientsRestAPIClientService, NotificationsClientService _notificationsClientService)
        {
            secureStorageService = _secureStorageService;
            patientsRestAPIClientService = _patientsRestAPIClientService;
            notificationsClientService = _notificationsClientService;
            Section = new Section
            {
                Id = SectionIdentificator.PACIENT_INGRESSAT,
                Title = "Pacient ingressat",
                IsRoot = false,
                Image = "icona_menu_tramits_zenrato_pacient_ingressat",
                IsRestricted = true
            };
            InitializeComponent();

            SideMenu = SideMenuComponent.instancia;
            SideMenu.CurrentPage = this;

            NavigationPage.SetBackButtonTitle(this, "");
            Title = "Pacient ingressat";

            if (secureStorageService.HasKey("active_patient"))
            {
                PatientId = JsonSerializer.Deserialize<Patient>(secureStorageService.GetValue("active_patient"), JsonDefaults.CaseInsensitive).Id;
            }

            // Both views are created once and reused, so switching tabs keeps each view's state
            // instead of rebuilding it.
            informationView = PageFactory.CreateHospitalitzedPatientInformationView(this, PatientId);
            appointmentsView = PageFactory.CreateHospitalizedPatientAppointmentsView(this, PatientId);

            // Half the main page width per tab, so the two tabs span the screen.
            double tabWidth = Application.Current.MainPage.Width / 2;
            // The tab group is built in code rather than XAML because each tab's width depends on
            // the main page's width, known only at runtime.
            TabButtonGroup = new TabButtonGroupComponent("")
            {
                HorizontalOptions = LayoutOptions.Fill
            };
            // Tabs are added in this order: information first, then appointments.
            TabButtonGroup.AddTab("INFORMACIÓ", tabWidth, OnInformationTabSelected);
            TabButtonGroup.AddTab("CITES", tabWidth, OnAppointmentsTabSelected);
            // Inserted at index 0 so the tab bar sits above whatever the XAML already placed in
            // the stack.
            StackLayoutContainer.Children.Insert(0, TabButtonGroup);

            // The information tab shows first, so the first OnAppearing loads the patient
            // information.
            ContentContainer.Content = informationView;

            // The information view puts this content back when the phone returns to portrait.
            informationView.setOriginalLayout(this);
        }

        public override bool ContentIsRestricted()
        {
            return true;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            SideMenu.CurrentPage = this;

            // The tab shown is reloaded on every appearance; the other loads when selected.
            LoadSelectedTab();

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

        /// <summary>
        /// Turning the phone while the information tab shows hands the new orientation to that
        /// view, which shows the video alone in landscape.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // The orientation comes from the page's own size, and a square counts as portrait. For
            // example, 844 by 390 gives Landscape and 390 by 844 gives Portrait.
            DisplayOrientation orientation = width > height ? DisplayOrientation.Landscape : DisplayOrientation.Portrait;
            // currentOrientation changes only here, while the information view shows. A turn made
            // on the appointments tab is therefore not recorded until a later layout finds the
            // information view in place.
            if (orientation != currentOrientation && ContentContainer.Content == informationView)
            {
                currentOrientation = orientation;
                // Only width, height and orientation come from the layout, so the DisplayInfo is
                // given a density of 1 and rotation Unknown.
                informationView.UpdateView(new DisplayInfoChangedEventArgs(new DisplayInfo(width, height, 1, orientation, DisplayRotation.Unknown)), this);
            }
        }

        private void LoadSelectedTab()
        {
            // A reference comparison: anything other than informationView is treated as the
            // appointments tab.
            if (ContentContainer.Content == informationView)
            {
                // The commands take no parameter, so null is passed.
                informationView.viewModel.LoadHospitalizedPatientInfoCommand.Execute(null);
            }
            else
            {
                appointmentsView.viewModel.LoadAppointmentsCommand.Execute(null);
            }
        }

        private void OnInformationTabSelected(object sender, EventArgs e)
        {
            // Tapping a tab reloads its data, even when that tab was already showing.
            ContentContainer.Content = informationView;
            LoadSelectedTab();
        }

        private void OnAppointmentsTabSelected(object sender, EventArgs e)
        {
            ContentContainer.Content = appointmentsView;
            LoadSelectedTab();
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
