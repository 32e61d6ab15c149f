/*
 * Drives the screen where the account holder asks to unbind a patient in their charge. After the
 * user confirms, it sends an unsubscribe request for the held patient and shows an alert if the
 * server rejects it. On success it may move the stored active patient back to the main patient,
 * rewrite that patient's stored permission flags and announce the change. Finally it switches both
 * the view model and the page into the request-sent state.
 */
using System;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.Maui;
using NorvaTec.Models;
using NorvaTec.Services;
using Microsoft.Maui.Graphics;
using NorvaTec.Classes.Utils;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using NorvaTec.Views.MySpace;
using Acr.UserDialogs;

namespace NorvaTec.ViewModels
{
    public class PatientRequestUnbindHoldedPatientViewModel : BaseViewModel
    {
        readonly PatientsRestAPIClientService patientsRestAPIClientService;
        readonly SecureStorageService secureStorageService;
        string PatientInChargeId;
        string HoldedPatientId;
        PatientRequestUnbindHoldedPatientPage PageDelegate;

        public string TitlePage => "Desvincular pacient a càrrec";
        public string SubtitlePage => "Podeu sol·licitar que aquest usuari a càrrec deixi d'estar vinculat al vostre compte.";

        bool _showRequestForm;
        public bool ShowRequestForm
        {
            get => _showRequestForm;
            set => SetProperty(ref _showRequestForm, value);
        }
        bool _requestSent;
        /// <summary>
        /// Setting this also sets ShowRequestForm to the opposite value, so the form and the
        /// confirmation state always swap together.
        /// </summary>
        public bool RequestSent
        {
            get
            {
                return _requestSent;
            }
            set
            {
                // ShowRequestForm is updated before RequestSent changes, so a view bound to both
                // never sees both true after a change through this setter.
                this.ShowRequestForm = !value;
                this.SetProperty(ref _requestSent, value);
            }
        }


        public PatientRequestUnbindHoldedPatientViewModel(PatientsRestAPIClientService _patientsRestAPIClientService, SecureStorageService _secureStorageService, PatientRequestUnbindHoldedPatientPage _pageDelegate, string _patientInChargeId, string _holdedPatientId)
        {
            patientsRestAPIClientService = _patientsRestAPIClientService;
            secureStorageService = _secureStorageService;
            PageDelegate = _pageDelegate;
            PatientInChargeId = _patientInChargeId;
            HoldedPatientId = _holdedPatientId;
            RequestSent = false;
            ShowRequestForm = true;
        }

        /// <summary>
        /// Runs the whole flow: confirmation, loading indicator, request, result handling. When the
        /// user cancels, nothing is sent and no loading indicator appears.
        /// </summary>
        public async Task SendUnbindHoldedPatientRequest()
        {
            // ConfirmConfig defaults are static in Acr.UserDialogs, so these button texts also
            // apply to later confirm dialogs elsewhere in the app.
            ConfirmConfig.DefaultOkText = "Continuar";
            ConfirmConfig.DefaultCancelText = "Cancel·lar";

            var result = await Dialog.ConfirmAsync("Aquesta acció no es podrà desfer.", "Segur que voleu desvincular aquest usuari a càrrec?");

            if (result)
            {
                Dialog.ShowLoading("Enviant sol·licitud");
                // The held patient's id is sent, not the patient in charge, and the description is
                // always the empty string.
                var response = await SendUnsubscribePatientRequest(HoldedPatientId, "");
                // A null response shows no alert; only the loading indicator is hidden below.
                if (response != null)
                {
                    if (!response.Valid)
                    {
                        await PageDelegate.DisplayAlert("Error", "No s'ha pogut realitzar la operació. Disculpeu les molèsties.", "Continuar");
                    }
                    else
                    {
                        // The active patient is replaced only when both keys exist; otherwise
                        // storage is left as it is and no change message is sent.
                        if (secureStorageService.HasKey("active_patient") && secureStorageService.HasKey("main_patient"))
                        {
                            secureStorageService.SetValue("active_patient", secureStorageService.GetValue("main_patient"));
                            // The menu flags follow the main patient too.
                            await patientsRestAPIClientService.GetAssistenceStatus();
                            // A null flag set from the service becomes 0, which turns every stored
                            // flag below into "false".
                            uint mask = patientsRestAPIClientService.tramitsDisponibles ?? 0;
                            // The menu flag needs both bits of 0x10001, while each other flag
                            // needs one bit. For example, mask 0x10013 gives menu, waiting list,
                            // emergencies and hospitalized "true", and waiting room and confirm
                            // "false". Mask 0x00001 alone gives hospitalized "true" but menu
                            // "false".
                            secureStorageService.SetValue("active_patient_can_choose_menu", (mask & 0x10001) == 0x10001 ? "true" : "false");
                            secureStorageService.SetValue("active_patient_can_enter_waiting_room", (mask & 0x80000) != 0 ? "true" : "false");
                            secureStorageService.SetValue("active_patient_can_confirm_appointments", (mask & 0x40000) != 0 ? "true" : "false");
                            secureStorageService.SetValue("active_patient_can_see_waiting_list", (mask & 0x10) != 0 ? "true" : "false");
                            secureStorageService.SetValue("active_patient_is_emergencies_patient", (mask & 0x02) != 0 ? "true" : "false");
                            secureStorageService.SetValue("active_patient_is_hospitalized", (mask & 0x01) != 0 ? "true" : "false");
                            // Sent only after every stored value is written, so receivers read the
                            // new active patient and flags.
                            MessagingCenter.Instance.Send<PatientRequestUnbindHoldedPatientViewModel>(this, "ActivePatientHasChanged");
                        }
                        await Task.Delay(1000);
                        // The view model and the page each keep their own RequestSent, so both are
                        // set.
                        RequestSent = true;
                        PageDelegate.RequestSent = true;
                    }
                }
                Dialog.HideLoading();
            }
        }

        /// <summary>
        /// Wraps the id and message in a PatientUnsubscribeRequest and returns the service's
        /// response unchanged, which may be null.
        /// </summary>
        public async Task<DefaultResponse> SendUnsubscribePatientRequest(string _patientId, string msg)
        {

            return await patientsRestAPIClientService.RequestUnsubscribePatient(
                new PatientUnsubscribeRequest
                {
                    Id = _patientId,
                    Description = msg,
                }
           );
        }
    }

}
