/*
 * Sends a request to cancel one appointment, together with the user's free-text Message. The page
 * toggles between the form and a "sent" state. RequestSent's setter keeps ShowRequestForm its
 * opposite. SendAppointmentCancelRequest shows a loading dialog and calls the overload. It alerts
 * on a null or invalid response; on success it waits 1 s and marks both this view model and the
 * page as sent. It hides the loading dialog in every case.
 */
using System;
using System.Threading.Tasks;
using NorvaTec.Models;
using NorvaTec.Services;
using NorvaTec.Views.MySpace;
using Microsoft.Maui.Controls;

namespace NorvaTec.ViewModels
{
    public class AppointmentRequestCancelViewModel: BaseViewModel
    {
        readonly AppointmentsRestAPIClientService appointmentsRestAPIClientService;
        private readonly string AppointmentId;
        private readonly AppointmentRequestCancelPage PageDelegate;

        public AppointmentRequestCancelViewModel(
            AppointmentsRestAPIClientService _appointmentsRestAPIClientService,
            AppointmentRequestCancelPage _pageDelegate,
            string _appointmentId)
        {
            this.appointmentsRestAPIClientService = _appointmentsRestAPIClientService;
            this.PageDelegate = _pageDelegate;
            this.AppointmentId = _appointmentId;
            this.RequestSent = false;
            this.ShowRequestForm = true;
        }


        bool _showRequestForm;
        public bool ShowRequestForm
        {
            get => _showRequestForm;
            set
            {
                SetProperty(ref _showRequestForm, value);
            }
        }

        bool _requestSent;
        public bool RequestSent
        {
            get => _requestSent;
            set
            {
                // ShowRequestForm is updated before RequestSent, so setting RequestSent to true
                // hides the form, and setting it to false shows it again.
                this.ShowRequestForm = !value;
                SetProperty(ref _requestSent, value);
            }
        }


        string _message;
        public string Message
        { 
            get => _message; 
            set { SetProperty(ref _message, value); }
        }




        /// <summary>
        /// Stays on the form after any failure, so the user can retry with the same Message.
        /// </summary>
        public async Task SendAppointmentCancelRequest()
        {
            Dialog.ShowLoading("Enviant sol·licitud");

            var response = await this.SendAppointmentCancelRequest(this.AppointmentId, this.Message);
            if (response == null)
            {
                await PageDelegate.DisplayAlert("Error", "No s'ha pogut enviar la sol·licitud. Disculpeu les molèsties.", "Continuar");
            }
            else if (!response.Valid)
            {
                await PageDelegate.DisplayAlert("Error", "No s'ha pogut enviar la sol·licitud. Disculpeu les molèsties.", "Continuar");
            }
            else
            {
                await Task.Delay(1000);
                this.RequestSent = true;
                // The page keeps its own RequestSent flag, so both are set to keep the page and
                // the bindings in step.
                this.PageDelegate.RequestSent = true;
            }

            Dialog.HideLoading();
        }

        public async Task<DefaultResponse> SendAppointmentCancelRequest(string appointmentId, string msg)
        {
            // Message is passed as it stands, so an untouched field sends a null Description.
            AppointmentCancelRequest request = new AppointmentCancelRequest { Id = appointmentId, Description = msg };
            return await appointmentsRestAPIClientService.RequestAppointmentCancel(request);
        }
    }
}
