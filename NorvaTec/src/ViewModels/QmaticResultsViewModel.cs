/*
 * Reloads the active patient's appointments after a confirmation and splits them into two bindable
 * lists. Appointments with a valid ticket go into the confirmed list and all others into the
 * not-confirmed list. Each list has a visibility flag that is true when the list has entries. Both
 * lists are also passed to the page through UpdateViewWithAppointments. The patient id is read
 * once from secure storage in the constructor, and errors from the service end in an alert.
 */
using System;
using System.Collections.ObjectModel;
using System.Text.Json;
using System.Threading.Tasks;
using NorvaTec.Classes.Utils;
using NorvaTec.Models;
using NorvaTec.Services;
using NorvaTec.Views.MySpace;
using Microsoft.Maui;
using Microsoft.Maui.Controls;

namespace NorvaTec.ViewModels
{
    public class QmaticResultsViewModel : BaseViewModel
    {
        readonly AppointmentsRestAPIClientService appointmentsRestAPIClientService;
        readonly SecureStorageService secureStorageService;
        QmaticResultsPage ViewDelegate;

        /// <summary>
        /// Computed from the main page width when the object is built, for example 400 becomes 360.
        /// </summary>
        private double buttonWidth = Application.Current.MainPage.Width - 40;
        public double ButtonWidth { get => buttonWidth; set => SetProperty(ref buttonWidth, value); }
        public string PatientId;

        private bool showConfirmedAppointments;
        private bool showNotConfirmedAppointments;

        private ObservableCollection<Appointment> _confirmedAppointments;
        public ObservableCollection<Appointment> ConfirmedAppointments
        {
            get => _confirmedAppointments;
            set => SetProperty(ref _confirmedAppointments, value);
        }

        private ObservableCollection<Appointment> _notConfirmedAppointments;
        public ObservableCollection<Appointment> NotConfirmedAppointments
        {
            get => _notConfirmedAppointments;
            set => SetProperty(ref _notConfirmedAppointments, value);
        }
        public Command ConfirmAndLoadAppointmentsCommand { get; set; }


        public QmaticResultsViewModel(SecureStorageService _secureStorageService, AppointmentsRestAPIClientService _appointmentsRestAPIClient, QmaticResultsPage viewDelegate)
        {
            this.secureStorageService = _secureStorageService;
            this.appointmentsRestAPIClientService = _appointmentsRestAPIClient;
            ViewDelegate = viewDelegate;
            // Requires "active_patient" to hold a JSON Patient; its Id is fixed for this view
            // model's lifetime.
            PatientId = JsonSerializer.Deserialize<Patient>((secureStorageService.GetValue("active_patient")), JsonDefaults.CaseInsensitive).Id;
            ConfirmedAppointments = new ObservableCollection<Appointment>();
            NotConfirmedAppointments = new ObservableCollection<Appointment>();
            ConfirmAndLoadAppointmentsCommand = new Command(async () => await ExecuteConfirmAndLoadAppointmentsCommand());
        }

        public async Task ExecuteConfirmAndLoadAppointmentsCommand()
        {
            try
            {
                // The confirmed list is emptied before the request, while the not-confirmed list
                // is cleared only once a valid response arrives.
                ConfirmedAppointments.Clear();
                // The loading indicator is shown through the app dispatcher, so it is posted to
                // the UI thread.
                App.Current.Dispatcher.Dispatch(() =>
                {
                    Dialog.ShowLoading("Carregant");
                });
                var appointmentsResponse = await getQmaticAppointments();
                var errMsg = "No s'han pogut confirmar les cites, provi-ho més tard.";
                // A null response and an invalid one both produce the same alert text.
                if (appointmentsResponse == null)
                {
                    Dialog.HideLoading();
                    Dialog.Alert(errMsg);
                    return;
                }

                if (!appointmentsResponse.Valid)
                {
                    Dialog.HideLoading();
                    Dialog.Alert(errMsg);
                    return;
                }

                // As on the other appointments screen, an appointment counts as confirmed only
                // when it has a valid ticket.
                var data = appointmentsResponse.Appointments.FindAll(x => x.Ticket != null && x.Ticket.IsValid);

                ConfirmedAppointments.Clear();
                foreach (var appointment in data)
                {
                    appointment.IsUpcoming = true;
                    appointment.NeedShowDetailButton = false;
                    ConfirmedAppointments.Add(appointment);
                }

                ShowConfirmedAppointments = data.Count > 0;

                // This filter is the exact negation of the confirmed one, so each appointment
                // lands in exactly one list. For example, three appointments with one valid ticket
                // give one confirmed and two not confirmed, and both Show flags become true.
                var notConfirmedData = appointmentsResponse.Appointments.FindAll(x => x.Ticket == null || !x.Ticket.IsValid);
                NotConfirmedAppointments.Clear();

                foreach (var appointment in notConfirmedData)
                {
                    appointment.IsUpcoming = true;
                    appointment.NeedShowDetailButton = false;
                    NotConfirmedAppointments.Add(appointment);
                }

                ShowNotConfirmedAppointments = notConfirmedData.Count > 0;

                // The page receives the filtered lists, and the bindable collections hold the same
                // appointment objects.
                ViewDelegate.UpdateViewWithAppointments(data, notConfirmedData);

                Dialog.HideLoading();
            }
            catch (Exception)
            {
            }
            finally
            {
                // Hides the indicator on every path; any exception in the body is swallowed with
                // no alert.
                Dialog.HideLoading();
            }
        }



        /// <summary>
        /// Fetches the appointments again; whether that confirms them depends on the service.
        /// </summary>
        public async Task<AppointmentsResponse> getQmaticAppointments()
        {
            return await appointmentsRestAPIClientService.GetQmaticAppointments(PatientId);
        }

        public bool ShowConfirmedAppointments { get => showConfirmedAppointments; set => SetProperty(ref showConfirmedAppointments, value); }
        public bool ShowNotConfirmedAppointments { get => showNotConfirmedAppointments; set => SetProperty(ref showNotConfirmedAppointments, value); }
    }

}
