/*
 * Loads one appointment's details for a modal details page and lets the user confirm it. The
 * constructor starts LoadData without awaiting it. LoadData calls LoadAppointmentDetails, which
 * fetches the account's patients first so that the details request carries all their ids. When
 * there is more than one patient and the appointment belongs to someone other than the stored
 * active patient, it switches the active patient on the server and in secure storage. LoadData
 * then either closes the page with an error or fills the flags the page binds to.
 * ConfirmAppointment later sends the confirmation and updates those flags and the page.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using NorvaTec.Models;
using Microsoft.Maui.Controls;
using NorvaTec.Views.MySpace;
using System.Text.Json;
using NorvaTec.Classes.Utils;
using NorvaTec.Services;
using Microsoft.Maui.ApplicationModel;


namespace NorvaTec.ViewModels
{
    /// <summary>
    /// Plain data holder for one entry of InfoLinks: a display name, its target and an image name.
    /// </summary>
    public class AppointmentInfoLink
    {
        public string Name { get; set; }
        public string Link { get; set; }  
        public string ImageName { get; set; }
    }


    /// <summary>
    /// Sorts attached documents by deferring to each document's own CompareTo, so x must not be
    /// null; LoadData only uses it on a list it has checked to be non-empty.
    /// </summary>
    public class AppointmentAttachedDocumentComparer: IComparer<AppointmentAttachedDocument>
    {
        public int Compare(AppointmentAttachedDocument x, AppointmentAttachedDocument y)
        {
            return x.CompareTo(y);
        }
    }


    /// <summary>
    /// View model behind AppointmentDetailsPage; every call back into the page goes through
    /// PageDelegate.
    /// </summary>
    public class AppointmentDetailsViewModel: BaseViewModel
    {
        readonly SecureStorageService secureStorageService;
        readonly AppointmentsRestAPIClientService appointmentsRestAPIClientService;
        readonly PatientsRestAPIClientService patientsRestAPIClientService;
        /// <summary>
        /// Set once in the constructor and used by both the load and the confirmation, so one
        /// instance always serves a single appointment.
        /// </summary>
        private readonly string AppointmentId;
        private readonly AppointmentDetailsPage PageDelegate;


        /// <summary>
        /// The flags are reset before LoadData starts, so the page first binds to an unloaded
        /// state. The task is discarded, so the constructor returns while the load is still running
        /// and nothing awaits its result. _showAppointmentStatus ends up as IsUpcomingAppointment.
        /// </summary>
        public AppointmentDetailsViewModel(
            SecureStorageService _secureStorageService,
            AppointmentsRestAPIClientService _appointmentsRestAPIClientService,
            PatientsRestAPIClientService _patientsRestAPIClientService,
            AppointmentDetailsPage _pageDelegate,
            string _appointmentId,
            bool _showAppointmentStatus = true)
        {
            this.secureStorageService = _secureStorageService;
            this.appointmentsRestAPIClientService = _appointmentsRestAPIClientService;
            this.patientsRestAPIClientService = _patientsRestAPIClientService;
            this.PageDelegate = _pageDelegate;
            this.AppointmentId = _appointmentId;
            this.IsUpcomingAppointment = _showAppointmentStatus;
            this.HasJustificationDocument = false;
            this.HasAttachedContent = false;
            this.AppointmentLoaded = false;

            _ = LoadData();
        }


        Appointment _appointment;
        /// <summary>
        /// Set only by a successful LoadData; it stays null after a failed load.
        /// </summary>
        public Appointment appointment { get => _appointment; set { SetProperty(ref _appointment, value); } }

        bool _appointmentLoaded;
        public bool AppointmentLoaded { get => _appointmentLoaded; set { SetProperty(ref _appointmentLoaded, value); } }

        bool _isUpcomingAppointment;
        public bool IsUpcomingAppointment { get => _isUpcomingAppointment; set { SetProperty(ref _isUpcomingAppointment, value); } }

        bool _hasAttachedContent;
        public bool HasAttachedContent { get => _hasAttachedContent; set { SetProperty(ref _hasAttachedContent, value); } }

        bool _hasJustificationDocument;
        public bool HasJustificationDocument { get => _hasJustificationDocument; set { SetProperty(ref _hasJustificationDocument, value); } }

        string _idJustificationFile;
        public string IdJustificationFile { get => _idJustificationFile; set { SetProperty(ref _idJustificationFile, value); } }

        bool _canConfirmAppointment;
        public bool CanConfirmAppointment { get => _canConfirmAppointment; set { SetProperty(ref _canConfirmAppointment, value); } }

        /// <summary>
        /// Links shown under the appointment; no response field fills them, so the list stays
        /// empty.
        /// </summary>
        public List<AppointmentInfoLink> InfoLinks { get; } = new List<AppointmentInfoLink>();

        


        /// <summary>
        /// Shows a loading dialog, then treats a thrown exception, a null response and a response
        /// with Valid false alike as failure. On success it copies the appointment and its derived
        /// flags into bindable properties, then decides on the action bar button.
        /// </summary>
        public async Task LoadData()
        {
            await MainThread.InvokeOnMainThreadAsync(() => { Dialog.ShowLoading("Carregant", null); });
            
            AppointmentResponse response = null;
            try
            {
                response = await this.LoadAppointmentDetails(this.AppointmentId);
            }
            catch (Exception)
            {
                // A load that throws fails below as one with no answer.
            }
            // On failure the action bar button is hidden and the alert is awaited before
            // PopModalAsync, so the page closes only after the user dismisses the message.
            if (response == null || !response.Valid)
            {
                this.AppointmentLoaded = false;
                await MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    this.PageDelegate.ShowActionsBarButton(false);
                    Dialog.HideLoading();
                    await PageDelegate.DisplayAlert("Error", "No s'han pogut obtenir les dades de la cita. Intenti-ho més tard.", "Continuar");
                    await PageDelegate.Navigation.PopModalAsync();
                });
            }
            else
            {
                // The status shown is the upcoming one only when the page shows a status at all.
                response.Appointment.IsUpcoming = this.IsUpcomingAppointment;
                this.appointment = response.Appointment;
                this.AppointmentLoaded = true;
                // Only a proposed (pending) upcoming appointment can be accepted.
                this.CanConfirmAppointment = this.IsUpcomingAppointment && this.appointment.Status == AppointmentStatus.PENDING;

                this.IdJustificationFile = this.appointment.IdJustificationFile;
                // Any non-empty id counts as a justification document; null and "" both give
                // false.
                this.HasJustificationDocument = !string.IsNullOrEmpty(this.appointment.IdJustificationFile);

                // A missing or empty list leaves HasAttachedContent false and skips the sort.
                this.HasAttachedContent = this.appointment.Documents?.Count > 0;
                // Sorts the appointment's own Documents list in place, so the page sees the
                // documents in CompareTo order.
                if (this.HasAttachedContent) { this.appointment.Documents.Sort(new AppointmentAttachedDocumentComparer()); }

                await MainThread.InvokeOnMainThreadAsync(() =>
                {
                    // Only PENDING and CONFIRMED appointments keep the action bar button; any
                    // other status hides it, even when the appointment is upcoming.
                    this.PageDelegate.ShowActionsBarButton(this.appointment.Status == AppointmentStatus.PENDING || this.appointment.Status == AppointmentStatus.CONFIRMED);
                });

                Dialog.HideLoading();
            }           
        }


        /// <summary>
        /// A null response and an invalid one both give the same alert. On success it flags the
        /// page for a list reload, disables confirming, waits 1 s, shows the success modal, waits
        /// 300 ms and then hides the action bar button. HideLoading runs after whichever branch was
        /// taken.
        /// </summary>
        public async Task ConfirmAppointment()
        {
            Dialog.ShowLoading("Confirmant cita");

            var response = await this.SendAppointmentConfirmation(this.AppointmentId);
            if (response == null)
            {
                await PageDelegate.DisplayAlert("Error", "No s'ha pogut confirmar la cita. Disculpeu les molèsties.", "Continuar");
            }
            else if (!response.Valid)
            {
                await PageDelegate.DisplayAlert("Error", "No s'ha pogut confirmar la cita. Disculpeu les molèsties.", "Continuar");
            }
            else
            {
                // Sets the page's NeedReloadAppointmentsList flag so that code reading it can
                // refresh the appointments list.
                this.PageDelegate.NeedReloadAppointmentsList = true;
                this.CanConfirmAppointment = false;
                await Task.Delay(1000);
                this.PageDelegate.ShowAppointmentSuccessConfirmationModal();
                await Task.Delay(300);
                this.PageDelegate.ShowActionsBarButton(false);
            }

            Dialog.HideLoading();
        }


        /// <summary>
        /// Returns null when the patients request, the details request or the active-patient switch
        /// fails. For example, with patients A and B stored, active patient A and an appointment
        /// for B, it calls SelectActivePatient(B), stores B's JSON as active_patient, then notifies
        /// subscribers and alerts the user before returning the response.
        /// </summary>
        public async Task<AppointmentResponse> LoadAppointmentDetails(string appointmentId)
        {
            PatientsResponse patientsResponse = await this.GetPatients();
            if (patientsResponse == null || !patientsResponse.Valid) { return null; }
            List<Patient> patients = patientsResponse.Patients;

            List<string> patient_ids = new List<string>();
            foreach(Patient patient in patients) { patient_ids.Add(patient.Id);  }

            var response = await appointmentsRestAPIClientService.GetAppointmentDetails(appointmentId, patient_ids);
            if (response == null || !response.Valid) { return null; }
            string appointment_patient_id = response.Appointment.IdPatient;


            // With a single patient, no active-patient check or switch is done.
            if (patients.Count > 1)
            {
                // active_patient holds a serialized Patient; it is read back with case-insensitive
                // property matching.
                string? active_patient_json = this.secureStorageService.GetValue("active_patient");
                // With no stored active patient, the appointment's patient becomes the active one.
                Patient? active_patient = active_patient_json == null ? null : JsonSerializer.Deserialize<Patient>(active_patient_json, JsonDefaults.CaseInsensitive);
                string active_patient_id = active_patient?.Id;

                // When nothing is stored, active_patient_id is null, so any non-null appointment
                // patient id differs from it and triggers the switch.
                if (active_patient_id != appointment_patient_id)
                {
                    var selectResponse = await SelectActivePatient(appointment_patient_id);
                    if (selectResponse == null) { return null; }
                    if (!selectResponse.Valid) { return null; }

                    // Looks up the appointment's patient in the fetched list to persist it. If no
                    // id matches, the server switch has still happened but storage keeps the old
                    // value.
                    foreach(var patient in patients)
                    {
                        if (patient.Id == appointment_patient_id)
                        {
                            var patient_json = JsonSerializer.Serialize(patient);
                            this.secureStorageService.SetValue("active_patient", patient_json);

                            // Dispatch is not awaited, so LoadAppointmentDetails returns before
                            // the message is sent and the alert is shown.
                            Microsoft.Maui.Controls.Application.Current.Dispatcher.Dispatch(async () =>
                            {
                                // Subscribers to "ActivePatientHasChanged" receive this view model
                                // as the sender.
                                MessagingCenter.Instance.Send<AppointmentDetailsViewModel>(this, "ActivePatientHasChanged");

                                // These are static defaults, so they also apply to later Acr
                                // dialogs anywhere in the app.
                                Acr.UserDialogs.ConfirmConfig.DefaultOkText = "Continuar";
                                Acr.UserDialogs.ConfirmConfig.DefaultYes = "Continuar";
                                await Acr.UserDialogs.UserDialogs.Instance.AlertAsync(patient.Fullname + "\nés ara l'usuari actiu de l'aplicació.");
                            });
                        }
                    }
                }
            }

            return response;
        }


        public async Task<DefaultResponse> SendAppointmentConfirmation(string appointmentId)
        {
            return await appointmentsRestAPIClientService.ConfirmAppointment(appointmentId);
        }


        public async Task<PatientsResponse> GetPatients()
        {
            return await patientsRestAPIClientService.GetPatients();
        }


        public async Task<DefaultResponse> SelectActivePatient(string patientId)
        {
            // The request carries only the id of the patient to activate.
            SelectPatientRequest request = new SelectPatientRequest { Id = patientId };
            return await patientsRestAPIClientService.SelectActivePatient(request);
        }
    }
}
