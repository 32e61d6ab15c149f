/*
 * Shows the emergencies patient information held by the persistent data store. The constructor
 * takes the store's EmergenciesPatient, sets its Image to an address under the API base URL and
 * raises a property change so the page rebinds.
 */
using NorvaTec.Models;
using NorvaTec.Services;
using NorvaTec.Views.MySpace;
using Microsoft.Maui.Controls;

namespace NorvaTec.ViewModels
{
    public class EmergenciesPatientViewModel : BaseViewModel
    {
        readonly EmergenciesPatientPersistentDataStore emergenciesPatientPersistentDataStore;
        public string PatientId;
        private readonly EmergenciesPatientPage PageDelegate;

        public EmergenciesPatientViewModel(EmergenciesPatientPersistentDataStore _emergenciesPatientPersistentDataStore, EmergenciesPatientPage pageDelegate, string patientId)        
        {
            this.emergenciesPatientPersistentDataStore = _emergenciesPatientPersistentDataStore;
            this.PageDelegate = pageDelegate;
            this.PatientId = patientId;


            this.EmergenciesPatientInfo = emergenciesPatientPersistentDataStore.EmergenciesPatient;
            // The image address is the API base URL followed by "/files/emergenciesPatient/image".
            this.EmergenciesPatientInfo.Image = emergenciesPatientPersistentDataStore.http.APIUrl() + "/files/emergenciesPatient/image";

            // Setting Image on the object does not go through SetProperty, so the change is raised
            // here for the whole property.
            this.OnPropertyChanged("EmergenciesPatientInfo");
        }



        public Command LoadEmergenciesPatientInfoCommand { get; set; }

        public EmergenciesPatientInfo EmergenciesPatientInfo
        {
            get => _emergenciesPatientInfo;
            set { SetProperty(ref _emergenciesPatientInfo, value); }
        }
        EmergenciesPatientInfo _emergenciesPatientInfo;
    }
}
