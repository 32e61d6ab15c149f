/*
 * Holds the hospitalized-patient details shown by a MAUI view. The constructor seeds
 * HospitalizedPatientInfo from the persistent data store. The load command fetches fresh data
 * through the REST client for PatientId and merges the doctor and nurse names into the existing
 * object. A loading dialog is shown while the request runs, and an alert is shown on a null or
 * invalid response.
 */
using System;
using System.Threading.Tasks;
using NorvaTec.Classes.Utils;
using NorvaTec.Models;
using NorvaTec.Services;
using NorvaTec.Views;
using NorvaTec.Views.MySpace;

namespace NorvaTec.ViewModels.MySpace
{
    public class HospitalizedPatientInformationViewModel : BaseViewModel
    {

        private readonly HospitalizedPatientPersistentDataStore hospitalizedPatientPersistentDataStore;
        private readonly HospitalizedPatientRestAPIClientService hospitalizedPatientRestAPIClientService;

        public string PatientId;

        HospitalitzedPatientInformationView ViewDelegate;
        HospitalizedPatientPage DelegatePage;

        private HospitalizedPatientInfo _hospitalizedPatientInfo;

        public Command LoadHospitalizedPatientInfoCommand { get; set; }

        public HospitalizedPatientInfo HospitalizedPatientInfo
        {
            get => _hospitalizedPatientInfo;
            set => SetProperty(ref _hospitalizedPatientInfo, value);
        }

        public HospitalizedPatientInformationViewModel(HospitalizedPatientPersistentDataStore _hospitalizedPatientPersistentDataStore, 
                                                    HospitalizedPatientRestAPIClientService _hospitalizedPatientRestAPIClientService,
                                                    HospitalitzedPatientInformationView viewDelegate, string patientId)
        {

            hospitalizedPatientPersistentDataStore = _hospitalizedPatientPersistentDataStore;
            hospitalizedPatientRestAPIClientService = _hospitalizedPatientRestAPIClientService;
            ViewDelegate = viewDelegate;
            PatientId = patientId;

            // Bound views trigger the load through this command; it awaits
            // ExecuteLoadHospitalizedPatientInfoCommand, whose own try/catch keeps exceptions from
            // escaping.
            LoadHospitalizedPatientInfoCommand = new Command(async () => await ExecuteLoadHospitalizedPatientInfoCommand());

            HospitalizedPatientInfo = hospitalizedPatientPersistentDataStore.HospitalizedPatient;

            // Falls back to an empty instance so the load step can write DoctorName and NurseName
            // into it without a null check.
            if (HospitalizedPatientInfo == null)
            {
                HospitalizedPatientInfo = new HospitalizedPatientInfo();
            }
        }
        public void CleanData()
        {
        }


        public async Task ExecuteLoadHospitalizedPatientInfoCommand()
        {
            try
            {
                CleanData();

                // Showing the dialog is queued on the UI dispatcher, so it can be requested from
                // any thread before the request starts.
                Microsoft.Maui.Controls.Application.Current.Dispatcher.Dispatch(() =>
                {
                    Dialog.ShowLoading("Carregant");
                });

                HospitalizedPatientInfoResponse hospitalizedPatientInfoResponse = await getHospitalizedPatientInfoResponse();

                string errorMsg = "No s'ha pogut carregar la informació del pacient ingressat, provi-ho més tard.";
                if (hospitalizedPatientInfoResponse == null)
                {
                    Dialog.HideLoading();
                    Dialog.Alert(errorMsg);
                    return;
                }

                if (!hospitalizedPatientInfoResponse.Valid)
                {
                    Dialog.HideLoading();
                    Dialog.Alert(errorMsg);
                    return;
                }

                HospitalizedPatientInfo hospitalizedPatientInfoResult = hospitalizedPatientInfoResponse.HospitalizedPatientInfo;

                // Only these two fields are copied; other values in the stored object stay as they
                // were.
                HospitalizedPatientInfo.DoctorName = hospitalizedPatientInfoResult.DoctorName;
                HospitalizedPatientInfo.NurseName = hospitalizedPatientInfoResult.NurseName;

                // The property still points to the same object, so this explicit notification is
                // what makes bindings re-read the changed names.
                OnPropertyChanged(nameof(HospitalizedPatientInfo));

                Dialog.HideLoading();
            }
            catch (Exception ex)
            {
            }
            finally
            {
                // Runs on every exit, including the early returns and exceptions, so the loading
                // dialog is hidden even when an earlier HideLoading was skipped.
                Dialog.HideLoading();
            }
        }

        public async Task<HospitalizedPatientInfoResponse> getHospitalizedPatientInfoResponse()
        {
            return await hospitalizedPatientRestAPIClientService.GetHospitalizedPatientInfo(PatientId);
        }

    }
}
