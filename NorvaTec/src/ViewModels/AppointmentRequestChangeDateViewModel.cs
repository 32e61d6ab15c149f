/*
 * Sends a request to move one appointment to another date, together with the user's free-text
 * Message. The page switches from the form to a "sent" state. RequestSent's setter always sets
 * ShowRequestForm to its opposite. SendAppointmentChangeDateRequest shows a loading dialog and
 * calls SendAppointmentChangeRequest. It alerts on a null or invalid response; on success it waits
 * 1 s and marks both itself and the page as sent. It hides the loading dialog whichever branch
 * ran.
 */
using System;
using System.Threading.Tasks;
using NorvaTec.Models;
using NorvaTec.Services;
using NorvaTec.Views.MySpace;
using Microsoft.Maui.Controls;

namespace NorvaTec.ViewModels
{
    public class AppointmentRequestChangeDateViewModel: BaseViewModel
    {
        readonly AppointmentsRestAPIClientService appointmentsRestAPIClientService;
        private readonly string AppointmentId;
        private readonly AppointmentRequestChangeDatePage PageDelegate;

        public AppointmentRequestChangeDateViewModel(
            AppointmentsRestAPIClientService _appointmentsRestAPIClientService,
            AppointmentRequestChangeDatePage _pageDelegate,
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
                // Runs before the field is set, so setting RequestSent to true hides the form
                // first and the two flags never end up equal.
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
        /// After a failure the form stays visible with its text, so sending again reuses the same
        /// Message.
        /// </summary>
        public async Task SendAppointmentChangeDateRequest()
        {
            Dialog.ShowLoading("Enviant sol·licitud");

            var response = await this.SendAppointmentChangeRequest(this.AppointmentId, this.Message);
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
                // The page tracks its own RequestSent value, which is set alongside this one.
                this.PageDelegate.RequestSent = true;
            }

            Dialog.HideLoading();
        }


        public async Task<DefaultResponse> SendAppointmentChangeRequest(string appointmentId, string msg)
        {
            // The description is Message as typed, null if the user entered nothing.
            AppointmentChangeDateRequest request = new AppointmentChangeDateRequest { Id = appointmentId, Description = msg };
            return await appointmentsRestAPIClientService.RequestAppointmentChangeDate(request);
        }
    }
}
