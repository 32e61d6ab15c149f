/*
 * Loads the user's patient list from the patients service into a bindable collection. It marks the
 * patient the server flags as selected and reports whether there is more than one. Loading runs
 * through LoadPatientsCommand, which shows a loading indicator and alerts only when the server
 * answers with an invalid response.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;
using NorvaTec.Models;
using System.Diagnostics;
using NorvaTec.Services;
using NorvaTec.Views.MySpace;

namespace NorvaTec.ViewModels
{
    public class PatientsViewModel : BaseViewModel
    {
        readonly PatientsRestAPIClientService patientsRestAPIClientService;
        string PatientId;
        PatientsPage ViewDelegate;

        private ObservableCollection<Patient> _patients;
        public ObservableCollection<Patient> Patients
        {
            get => _patients;
            set => SetProperty(ref _patients, value);
        }

        private Patient _selectedMyPatient;
        /// <summary>
        /// The active patient, the one the server flags as selected in the loaded list.
        /// </summary>
        public Patient SelectedMyPatient
        {
            get => _selectedMyPatient;
            set => SetProperty(ref _selectedMyPatient, value);
        }

        private bool _hasMultiplePatients = false;
        public bool HasMultiplePatients
        {
            get => _hasMultiplePatients;
            set => SetProperty(ref _hasMultiplePatients, value);
        }

        public Command LoadPatientsCommand { get; set; }

        public PatientsViewModel(PatientsRestAPIClientService _patientsRestAPIClientService, PatientsPage viewDelegate, string patientId)
        {
            patientsRestAPIClientService = _patientsRestAPIClientService;
            ViewDelegate = viewDelegate;
            PatientId = patientId;
            HasMultiplePatients = false;
            Patients = new ObservableCollection<Patient>();
            // The command wraps the async load; exceptions inside it are caught and written to the
            // debug output.
            LoadPatientsCommand = new Command(async () => await ExecuteLoadPatientsCommand());

        }

        async Task ExecuteLoadPatientsCommand()
        {
            try
            {
                Dialog.ShowLoading("Carregant");
                var patientsResponse = await GetPatients();
                var errMsg = "No s'han pogut carregar els pacients, provi-ho més tard.";
                // A null response ends the load with no alert and leaves the current list
                // untouched.
                if (patientsResponse == null)
                {
                    Dialog.HideLoading();
                    return;
                }

                if (!patientsResponse.Valid)
                {
                    Dialog.HideLoading();
                    Dialog.Alert(errMsg);
                    return;
                }

                var patients = patientsResponse.Patients;

                // The same collection is cleared and refilled instead of being replaced, so views
                // bound to Patients see the change through collection notifications.
                Patients.Clear();
                foreach (var patient in patients)
                {
                    Patients.Add(patient);
                }
                // Null when no loaded patient has IsSelected set. If several do, the first in
                // server order wins.
                SelectedMyPatient = Patients.FirstOrDefault(p => p.IsSelected);


                // For example, one patient gives false and two or more give true; an empty list
                // gives false.
                HasMultiplePatients = Patients.Count > 1;

                Dialog.HideLoading();

            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex);
            }
            finally
            {
                // Runs on every path, including the early returns and exceptions, so the indicator
                // is always dismissed.
                Dialog.HideLoading();
            }
        }

        public async Task<PatientsResponse> GetPatients()
        {
            return await patientsRestAPIClientService.GetPatients();
        }


    }
}
