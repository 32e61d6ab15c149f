using System.Text.Json;
using NorvaTec.Classes.UI;
using NorvaTec.Models;
using NorvaTec.Services;
using NorvaTec.ViewModels;

namespace NorvaTec.Views.MySpace
{
    /// <summary>
    /// Shows the active patient on top of a page and lets the user switch to another patient of
    /// the account; the host page hears of a switch through OnChangeActivePatient.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ActivePatientIndicatorView : ContentView
    {
        private readonly SecureStorageService secureStorageService;
        private readonly PatientsRestAPIClientService patientsRestAPIClientService;

        private ActivePatientIndicatorViewModel viewModel;

        /// <summary>
        /// The host page, which shows the patient choice.
        /// </summary>
        public ContentPage Page
        {
            get => viewModel.Page;
            set => viewModel.Page = value;
        }

        public bool ShowSwitchPatientButton
        {
            get => viewModel.ShowSwitchPatientButton;
            set => viewModel.ShowSwitchPatientButton = value;
        }

        /// <summary>
        /// Raised with ChangeActivePatientEventArgs once the server has accepted the new patient.
        /// </summary>
        public EventHandler OnChangeActivePatient
        {
            get => viewModel.OnChangeActivePatient;
            set => viewModel.OnChangeActivePatient = value;
        }

        public ActivePatientIndicatorView(SecureStorageService _secureStorageService, PatientsRestAPIClientService _patientsRestAPIClientService)
        {
            secureStorageService = _secureStorageService;
            patientsRestAPIClientService = _patientsRestAPIClientService;

            InitializeComponent();

            BindingContext = viewModel = new ActivePatientIndicatorViewModel(patientsRestAPIClientService, secureStorageService);
        }

        private async void OnSwitchPatientButtonClicked(object sender, EventArgs args)
        {
            await viewModel.ExecuteLoadPatientsCommand();

            List<string> patientButtons = new List<string>();
            foreach (Patient patient in viewModel.Patients)
            {
                patientButtons.Add(patient.Fullname);
            }

            var action = await Page.DisplayActionSheet("Seleccioneu un usuari", "Cancel·lar", null, patientButtons.ToArray());

            // Cancel matches no name and gives -1; duplicate full names resolve to the first one.
            int index = patientButtons.FindIndex(a => a == action);
            if (index < 0)
            {
                return;
            }

            Patient selectedPatient = viewModel.Patients[index];
            DefaultResponse result = await patientsRestAPIClientService.SelectActivePatient(new SelectPatientRequest { Id = selectedPatient.Id });
            // On a null or invalid response the previous active patient stays.
            if (result != null && result.Valid)
            {
                AssistanceStatus newPatientAssistanceStatus = await viewModel.GetActivePatientAssistanceStatus();
                secureStorageService.SetValue("active_patient_can_choose_menu", newPatientAssistanceStatus.CanChooseMenu ? "true" : "false");
                secureStorageService.SetValue("active_patient_can_enter_waiting_room", newPatientAssistanceStatus.CanEnterWaitingRoom ? "true" : "false");
                secureStorageService.SetValue("active_patient_can_confirm_appointments", newPatientAssistanceStatus.CanConfirmAppointments ? "true" : "false");
                uint mask = patientsRestAPIClientService.tramitsDisponibles ?? 0;
                secureStorageService.SetValue("active_patient_can_see_waiting_list", (mask & 0x10) == 0x10 ? "true" : "false");
                secureStorageService.SetValue("active_patient_is_emergencies_patient", (mask & 0x02) == 0x02 ? "true" : "false");
                secureStorageService.SetValue("active_patient_is_hospitalized", (mask & 0x01) == 0x01 ? "true" : "false");

                secureStorageService.SetValue("active_patient", JsonSerializer.Serialize(selectedPatient));
                viewModel.LoadActivePatient();

                // Listeners read the new patient, since it is stored before they are told.
                MessagingCenter.Instance.Send(this, "ActivePatientHasChanged");

                OnChangeActivePatient?.Invoke(this, new ChangeActivePatientEventArgs { PatientId = selectedPatient.Id, NeedReloadData = true });
            }
        }
    }
}
