/*
 * Backs the screen where the logged-in user asks to unsubscribe as a registered user, with an
 * optional reason bound to Message. After a confirmation dialog, it sends an unsubscribe request
 * for the patient in charge together with that reason. A rejected request shows an error alert. A
 * valid one waits a second and then flips both this view model and the page into the request-sent
 * state, which hides the form.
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
    public class PatientRequestUnsubscribeViewModel : BaseViewModel
    {
        readonly PatientsRestAPIClientService patientsRestAPIClientService;
        string PatientInChargeId;
        PatientRequestUnsubscribePage PageDelegate;

        bool _showRequestForm;
        public bool ShowRequestForm {
            get => _showRequestForm; 
            set => SetProperty(ref _showRequestForm, value);
        }

        bool _requestSent;
        public bool RequestSent {
            get
            {
                return _requestSent;
            }
            set
            {
                // Hiding the form follows from setting RequestSent, so callers set only
                // RequestSent.
                this.ShowRequestForm = !value;
                this.SetProperty(ref _requestSent, value);
            }
        }

        public string TitlePage => "Baixa usuari registrat";
        public string SubtitlePage => "Podeu sol·licitar la baixa com a usuari registrat a l'app Zenrato. Si voleu, indiqueu-ne el motiu.";

        string _message;
        public string Message {
            get => _message;    
            set => SetProperty(ref _message, value); 
        }


        /// <summary>
        /// Read once when the view model is built, so Application.Current.MainPage must already
        /// exist with its width laid out. A width of 400 gives 360.
        /// </summary>
        private double buttonWidth = Application.Current.MainPage.Width - 40;
        public double ButtonWidth { get => buttonWidth; set => SetProperty(ref buttonWidth, value); }

        public PatientRequestUnsubscribeViewModel(PatientsRestAPIClientService _patientsRestAPIClientService, PatientRequestUnsubscribePage _pageDelegate, string _patientInChargeId)
        {
            patientsRestAPIClientService = _patientsRestAPIClientService;
            PageDelegate = _pageDelegate;
            PatientInChargeId = _patientInChargeId;
            RequestSent = false;
            ShowRequestForm = true;
        }

        public async Task SendUnsubscribePatientRequest()
        {
            // These are static Acr.UserDialogs defaults and stay in effect for later confirm
            // dialogs.
            ConfirmConfig.DefaultOkText = "Continuar";
            ConfirmConfig.DefaultCancelText = "Cancel·lar";

            var result = await Dialog.ConfirmAsync("Aquesta acció no es podrà desfer.", "Segur que voleu donar-vos de baixa com a usuari registrat a l'app Zenrato?");

            if (result)
            {
                Dialog.ShowLoading("Enviant sol·licitud");
                // Message is null if the user never typed a reason, and it is passed on as is.
                var response = await SendUnsubscribePatientRequest(PatientInChargeId, this.Message);
                // On a null response no alert is shown; the loading indicator is still hidden.
                if (response != null)
                {
                    if (!response.Valid)
                    {
                        await PageDelegate.DisplayAlert("Error", "No s'ha pogut realitzar la operació. Disculpeu les molèsties.", "Continuar");
                    } else
                    {
                        // The one-second wait comes before the state change, with the loading
                        // indicator still visible.
                        await Task.Delay(1000);
                        RequestSent = true;
                        PageDelegate.RequestSent = true;
                    }
                }
                Dialog.HideLoading();
            }
        }

        /// <summary>
        /// Builds the request with the given id as Id and the message as Description, then returns
        /// the service's response.
        /// </summary>
        public async Task<DefaultResponse> SendUnsubscribePatientRequest(string _patientInChargeId, string msg)
        {

            return await patientsRestAPIClientService.RequestUnsubscribePatient(
                new PatientUnsubscribeRequest
                {
                    Id = _patientInChargeId,
                    Description = msg,
                }
           );
        }
    }

}
