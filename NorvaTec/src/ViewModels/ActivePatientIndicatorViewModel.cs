/*
 * Keeps the patient state for an active-patient indicator. The active patient is read from secure
 * storage as JSON, and the patient list is fetched through the patients REST client into a bound
 * collection. Assistance permissions are decoded from a status bit mask that the same client
 * refreshes and stores. The constructor must run LoadActivePatient and create the collection
 * before LoadPatientsCommand is used, since the command fills Patients in place. Loading shows and
 * hides the shared loader, and the multiple-patients flag is recomputed after each successful
 * load.
 */
using System;
using System.Collections.ObjectModel;
using NorvaTec.Models;
using NorvaTec.Services;
using NorvaTec.Classes.Utils;
using System.Text.Json;

namespace NorvaTec.ViewModels
{
    public class ActivePatientIndicatorViewModel : BaseViewModel
    {
        /// <summary>
        /// Source of the patient list and of the assistance status, which it exposes in
        /// tramitsDisponibles after each refresh.
        /// </summary>
        private readonly PatientsRestAPIClientService patientsRestAPIClientService;
        private readonly SecureStorageService secureStorageService;

        public ActivePatientIndicatorViewModel(PatientsRestAPIClientService _patientsRestAPIClientService, 
            SecureStorageService _secureStorageService)
        {
            patientsRestAPIClientService = _patientsRestAPIClientService;
            secureStorageService = _secureStorageService;

            // Reads the stored active patient before the list is initialised, so ActivePatient is
            // ready when the view binds.
            LoadActivePatient();

            // Starts false with an empty list, so nothing reports several patients until a load
            // succeeds.
            HasMultiplePatients = false;
            Patients = new ObservableCollection<Patient>();
            
            // Commands
            LoadPatientsCommand = new Command(async () =>
            {
                await ExecuteLoadPatientsCommand();
            });
        }

        // Observers

        private EventHandler _onChangeActivePatient;
        public EventHandler OnChangeActivePatient
        {
            get => _onChangeActivePatient;
            set => SetProperty(ref _onChangeActivePatient, value);
        }

        private ContentPage _page;

        public ContentPage Page
        {
            get => _page;
            set => SetProperty(ref _page, value);
        }

        // Variables

        private bool _showSwitchPatientButton;

        public bool ShowSwitchPatientButton
        {
            get => _showSwitchPatientButton;
            set => SetProperty(ref _showSwitchPatientButton, value);
        }

        private Patient _activePatient;

        public Patient ActivePatient
        {
            get => _activePatient;
            set => SetProperty(ref _activePatient, value);
        }

        private bool _hasMultiplePatients;

        public bool HasMultiplePatients
        {
            get => _hasMultiplePatients;
            set => SetProperty(ref _hasMultiplePatients, value);
        }

        private ObservableCollection<Patient> _patients;

        public ObservableCollection<Patient> Patients
        {
            get => _patients;
            set => SetProperty(ref _patients, value);
        }

        // Commands
        public Command LoadPatientsCommand { get; set; }

        /// <summary>
        /// If the key is missing, the current ActivePatient is kept, which right after construction
        /// is null.
        /// </summary>
        public void LoadActivePatient()
        {
            if (secureStorageService.HasKey("active_patient"))
            {
                var activePatientJSON = secureStorageService.GetValue("active_patient");
                // Throws if the stored JSON is not a Patient.
                ActivePatient = JsonSerializer.Deserialize<Patient>(activePatientJSON, JsonDefaults.CaseInsensitive);
            }
        }

        /// <summary>
        /// Any exception ends the load without a message. The finally block hides the loader on
        /// every path, so the earlier HideLoading calls run a second time.
        /// </summary>
        public async Task ExecuteLoadPatientsCommand()
        {
            try
            {
                Dialog.ShowLoading("Carregant");

                var patientsResponse = await GetPatients();
                var loadPatientsErrorMsg = "No s'han pogut carregar els pacients, provi-ho més tard.";

                // A null response returns without an alert, and an invalid one shows the error.
                if (patientsResponse == null)
                {
                    Dialog.HideLoading();
                    return;
                }

                if (!patientsResponse.Valid)
                {
                    Dialog.HideLoading();
                    Dialog.Alert(loadPatientsErrorMsg);

                    return;
                }
                var patientsList = patientsResponse.Patients;

                // Replaces the contents in place so bindings to Patients stay attached.
                Patients.Clear();
                foreach (var p in patientsList)
                {
                    Patients.Add(p);
                }

                // Recomputed from the new contents: 0 or 1 patient gives false, and 2 or more
                // gives true.
                HasMultiplePatients = Patients.Count > 1;

                Dialog.HideLoading();
            }
            catch (Exception exception)
            {
            }

            finally
            {
                Dialog.HideLoading();
            }
        }

        /// <summary>
        /// Passes the client's response through unchanged, so null and invalid responses reach the
        /// command as they are.
        /// </summary>
        public async Task<PatientsResponse> GetPatients()
        {
            return await patientsRestAPIClientService.GetPatients();
        }

        /// <summary>
        /// Unlike the waiting-room version, this refreshes the status from the server first. Bits 0
        /// and 16 together allow the menu, bit 18 the appointment confirmation, and bit 19 the
        /// waiting room.
        /// </summary>
        public async Task<AssistanceStatus> GetActivePatientAssistanceStatus()
        {
            // Refreshes and reads the mask in one step. For example, a value of 0x50001 (bits 0,
            // 16 and 18) yields CanChooseMenu and CanConfirmAppointments true and
            // CanEnterWaitingRoom false.
            var status = await LoadAssistenceStatus();
            // Without a status, every permission is false.
            if (status == null)
                return new AssistanceStatus { CanChooseMenu = false, CanEnterWaitingRoom = false, CanConfirmAppointments = false };

            var value = status.Value;
            return new AssistanceStatus
            {
                CanChooseMenu = ((value >> 0) & 1) == 1 && ((value >> 16) & 1) == 1,
                CanEnterWaitingRoom = ((value >> 19) & 1) == 1,
                CanConfirmAppointments = ((value >> 18) & 1) == 1
            };
        }

        /// <summary>
        /// The refresh call's own result is discarded. The value returned is whatever the service
        /// holds in tramitsDisponibles after the await, or null when it holds none.
        /// </summary>
        public async Task<uint?> LoadAssistenceStatus()
        {
            await patientsRestAPIClientService.GetAssistenceStatus();
            return patientsRestAPIClientService.tramitsDisponibles;
        }
    }
}
