/*
 * Shows the active patient's name, role and round avatar in the side menu, or an anonymous icon
 * when there is none. LoadActivePatient reads the patient as JSON from secure storage and treats
 * it as active only when a "pin" key also exists, then calls LoadActivePatientAvatar to rebuild
 * the avatar. The component listens for "ActivePatientHasChanged" from nine sender types and
 * reloads on each. The settings and change-patient buttons only forward their clicks to handlers
 * given at construction.
 */
using System;
using NorvaTec.Models;
using System.Text.Json;
using NorvaTec.Services;
using NorvaTec.ViewModels;
using NorvaTec.Views.MySpace;
using NorvaTec.Views;
using NorvaTec.Classes.Utils;
using Microsoft.Maui.Controls.Xaml;


namespace NorvaTec.Classes.UI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SideMenuActiveUserComponent : ContentView
    {
        private readonly SecureStorageService secureStorageService;

        private EventHandler OnSelectChangeActivePatient;
        private EventHandler OnSelectSettings;
        /// <summary>
        /// Null whenever storage lacks the patient or the pin; the avatar code checks this before
        /// reading Image.
        /// </summary>
        private Patient? ActivePatient = null;

        public SideMenuActiveUserComponent(SecureStorageService _secureStorageService, EventHandler _onSelectChangeActivePatient, EventHandler _onSelectSettings)
        {
            // Must run first so the named labels and containers exist before any load touches
            // them.
            InitializeComponent();

            this.secureStorageService = _secureStorageService;
            this.OnSelectChangeActivePatient = _onSelectChangeActivePatient;
            this.OnSelectSettings = _onSelectSettings;

            // MessagingCenter matches on both message name and sender type, so the same message
            // sent by a type not listed here is not received.
            MessagingCenter.Subscribe<App>(this, "ActivePatientHasChanged", OnActivePatientChangedByApp);
            MessagingCenter.Subscribe<MySpacePage>(this, "ActivePatientHasChanged", OnActivePatientChangedByMySpacePage);
            MessagingCenter.Subscribe<AppointmentsPage>(this, "ActivePatientHasChanged", OnActivePatientChangedByAppointmentsPage);
            MessagingCenter.Subscribe<PatientsPage>(this, "ActivePatientHasChanged", OnActivePatientChangedByPatientsPage);
            MessagingCenter.Subscribe<ActivePatientIndicatorView>(this, "ActivePatientHasChanged", OnActivePatientChangedByIndicatorView);
            MessagingCenter.Subscribe<PatientRequestUnbindHoldedPatientViewModel>(this, "ActivePatientHasChanged", OnActivePatientChangedByUnbindViewModel);
            MessagingCenter.Subscribe<SideMenuComponent>(this, "ActivePatientHasChanged", OnActivePatientChangedBySideMenu);
            MessagingCenter.Subscribe<SetupPINViewModel>(this, "ActivePatientHasChanged", OnActivePatientChangedBySetupPIN);
            MessagingCenter.Subscribe<AppointmentDetailsViewModel>(this, "ActivePatientHasChanged", OnActivePatientChangedByAppointmentDetails);
        }

        /// <summary>
        /// Both keys are required: a stored patient without "pin" is shown as nobody, with labels
        /// cleared and hidden.
        /// </summary>
        public void LoadActivePatient()
        {
            if (this.secureStorageService.HasKey("active_patient") && this.secureStorageService.HasKey("pin"))
            {
                string? activePatientJson = this.secureStorageService.GetValue("active_patient");
                // The stored JSON is turned back into a Patient whose Fullname and RoleText fill
                // the labels.
                ActivePatient = JsonSerializer.Deserialize<Models.Patient>(activePatientJson, JsonDefaults.CaseInsensitive);

                this.FullnameLabel.Text = ActivePatient.Fullname;
                this.RoleLabel.Text = ActivePatient.RoleText;
                // The chained assignment shows the name, the role and the change-patient button
                // together.
                this.FullnameLabel.IsVisible =
                    this.SelectPatientButton.IsVisible =
                    this.RoleLabel.IsVisible =
                    true;
            }
            else
            {
                this.ActivePatient = null;
                this.FullnameLabel.Text = "";
                this.RoleLabel.Text = "";
                this.FullnameLabel.IsVisible =
                    this.SelectPatientButton.IsVisible =
                    this.RoleLabel.IsVisible =
                    false;
            }

            // Runs on both branches so the avatar always matches ActivePatient.
            LoadActivePatientAvatar();
        }

        public void LoadActivePatientAvatar()
        {
            // Cleared first so repeated loads never stack avatars.
            this.AvatarContainer.Children.Clear();
            // Besides a missing patient, only an Image that is exactly the empty string selects
            // the anonymous icon.
            if (ActivePatient == null || ActivePatient.Image == "")
            {

                Image anonymousImage = new Image
                {
                    Source = ImageSource.FromFile("icona_perfil_usuari_anonim.png"),

                    Margin = 0,
                    HeightRequest = 64,
                    MinimumHeightRequest = 64,
                    WidthRequest = 64,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };

                this.AvatarContainer.Children.Add(anonymousImage);

                return;
            }

            // The clip ellipse is centred at (32, 32) with radius 32, a 64-unit circle over the
            // 64 by 64 image, the size of the anonymous icon.
            Image patientImage = new Image
            {
                Margin = 0,
                HeightRequest = 64,
                WidthRequest = 64,
                Source = ActivePatient.Image,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Clip = new Microsoft.Maui.Controls.Shapes.EllipseGeometry
                {
                    Center = new Microsoft.Maui.Graphics.Point(32, 32),
                    RadiusX = 32,
                    RadiusY = 32
                }
            };


            this.AvatarContainer.Children.Add(patientImage);
        }

        void OnSelectSettingsButtonClicked(object sender, EventArgs args)
        {
            // Sender becomes this component; nothing happens when no handler was given.
            if (OnSelectSettings != null) OnSelectSettings(this, args);
        }

        void OnSelectPatientButtonClicked(object sender, EventArgs args)
        {
            // Same forwarding as the settings button, for the change-patient button.
            if (OnSelectChangeActivePatient != null) OnSelectChangeActivePatient(this, args);
        }


        /// <summary>
        /// Each of the nine callbacks ignores its sender and just reloads from storage.
        /// </summary>
        private void OnActivePatientChangedByApp(App obj) { LoadActivePatient(); }

        private void OnActivePatientChangedByMySpacePage(MySpacePage obj) { LoadActivePatient(); }

        private void OnActivePatientChangedByAppointmentsPage(AppointmentsPage obj) { LoadActivePatient(); }

        private void OnActivePatientChangedByPatientsPage(PatientsPage obj) { LoadActivePatient(); }

        private void OnActivePatientChangedByIndicatorView(ActivePatientIndicatorView obj) { LoadActivePatient(); }

        private void OnActivePatientChangedByUnbindViewModel(PatientRequestUnbindHoldedPatientViewModel obj) { LoadActivePatient(); }

        private void OnActivePatientChangedBySideMenu(SideMenuComponent obj) { LoadActivePatient(); }

        private void OnActivePatientChangedBySetupPIN(SetupPINViewModel obj) { LoadActivePatient(); }

        private void OnActivePatientChangedByAppointmentDetails(AppointmentDetailsViewModel obj) { LoadActivePatient(); }

    }
}
