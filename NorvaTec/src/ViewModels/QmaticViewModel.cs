/*
 * Loads the active patient's appointments for the confirmation screen. Each appointment gets a
 * status from its ticket and is placed in the full list and in either the confirmed or the
 * not-confirmed list. Both split lists are handed to the page. The number of unconfirmed
 * appointments chooses the header text and decides whether the confirm button shows. The patient
 * id comes from the stored active patient when the view model is built.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using NorvaTec.Classes.Utils;
using NorvaTec.Models;
using NorvaTec.Services;
using System.Text.Json;
using Microsoft.Maui.Storage;
using Microsoft.Maui.Controls;
using NorvaTec.Views.MySpace;

namespace NorvaTec.ViewModels
{
    public class QmaticViewModel : BaseViewModel
    {
        readonly SecureStorageService secureStorageService;
        readonly AppointmentsRestAPIClientService appointmentsRestAPIClientService;
        QmaticPage ViewDelegate;

        private double buttonWidth = Application.Current.MainPage.Width - 40;
        public double ButtonWidth { get => buttonWidth; set => SetProperty(ref buttonWidth, value); }
        public string PatientId;

        private string headTitle = "";
        public string HeadTitle { get => headTitle; set => SetProperty(ref headTitle, value); }
        private string headSubTitle = "";
        public string HeadSubTitle { get => headSubTitle; set => SetProperty(ref headSubTitle, value); }
        private string confirmButtonTitle = "";
        public string ConfirmButtonTitle { get => confirmButtonTitle; set => SetProperty(ref confirmButtonTitle, value); }
        private bool showConfirmButton;
        public bool ShowConfirmButton { get => showConfirmButton; set => SetProperty(ref showConfirmButton, value); }
        private bool showConfirmedAppointmentsInfo;
        public bool ShowConfirmedAppointmentsInfo { get => showConfirmedAppointmentsInfo; set => SetProperty(ref showConfirmedAppointmentsInfo, value); }
        private bool showNotConfirmedAppointmentsInfo;
        public bool ShowNotConfirmedAppointmentsInfo { get => showNotConfirmedAppointmentsInfo; set => SetProperty(ref showNotConfirmedAppointmentsInfo, value); }

        private ObservableCollection<Appointment> _appointments;
        public ObservableCollection<Appointment> Appointments
        {
            get => _appointments;
            set => SetProperty(ref _appointments, value);
        }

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
        public Command LoadAppointmentsCommand { get; set; }

        public QmaticViewModel(AppointmentsRestAPIClientService _appointmentsRestAPIClientService, SecureStorageService _secureStorageService, QmaticPage viewDelegate)
        {
            this.appointmentsRestAPIClientService = _appointmentsRestAPIClientService;
            this.secureStorageService = _secureStorageService;
            ViewDelegate = viewDelegate;
            // Throws during construction if "active_patient" is not a JSON Patient; the id is not
            // re-read on later loads.
            PatientId = JsonSerializer.Deserialize<Patient>((secureStorageService.GetValue("active_patient")), JsonDefaults.CaseInsensitive).Id;
            Appointments = new ObservableCollection<Appointment>();
            ConfirmedAppointments = new ObservableCollection<Appointment>();
            NotConfirmedAppointments = new ObservableCollection<Appointment>();
            LoadAppointmentsCommand = new Command(async () => await ExecuteLoadAppointmentsCommand());
        }

        public async Task ExecuteLoadAppointmentsCommand()
        {
            try
            {
                Appointments.Clear();
                ConfirmedAppointments.Clear();
                NotConfirmedAppointments.Clear();
                // Posted to the UI thread through the dispatcher, while the hide calls below run
                // on the current thread.
                App.Current.Dispatcher.Dispatch(() =>
                {
                    Dialog.ShowLoading("Carregant");
                });

                var appointmentsResponse = await getQmaticAppointments();
                var errMsg = "No s'han pogut carregar les cites, provi-ho més tard.";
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
                var appointments = appointmentsResponse.Appointments;
                Appointments.Clear();
                ConfirmedAppointments.Clear();
                NotConfirmedAppointments.Clear();
                // Both info flags start false on each load and become true only when an
                // appointment of that kind is seen, so a list with no entries keeps its flag
                // false.
                ShowConfirmedAppointmentsInfo = false;
                ShowNotConfirmedAppointmentsInfo = false;
                foreach (var appointment in appointments)
                {
                    appointment.IsUpcoming = true;
                    appointment.NeedShowDetailButton = false;
                    // A ticket counts as valid only when it is present and IsValid is true; a
                    // missing ticket means not confirmed.
                    appointment.Status = appointment.Ticket != null && appointment.Ticket.IsValid ? AppointmentStatus.QMATIC_CONFIRMED : AppointmentStatus.QMATIC_NOT_CONFIRMED;
                    Appointments.Add(appointment);
                    if (appointment.Status == AppointmentStatus.QMATIC_NOT_CONFIRMED)
                    {
                        NotConfirmedAppointments.Add(appointment);
                        ShowNotConfirmedAppointmentsInfo = true;
                        // Skips the confirmed branch, so every appointment goes into Appointments
                        // plus exactly one of the two split lists.
                        continue;
                    }
                    ConfirmedAppointments.Add(appointment);
                    ShowConfirmedAppointmentsInfo = true;
                }

                // The page is called once per list, with true for the confirmed list and false for
                // the not-confirmed one; ToList hands it a copy of each collection.
                ViewDelegate.UpdateViewWithAppointments(ConfirmedAppointments.ToList(), true);
                ViewDelegate.UpdateViewWithAppointments(NotConfirmedAppointments.ToList(), false);

                // The header depends only on unconfirmed appointments. For example, one gives the
                // singular text and three give the plural text, and the button shows in both
                // cases.
                if (NotConfirmedAppointments.Count == 1)
                {
                    ShowConfirmButton = true;
                    HeadTitle = "Vostè avui té una cita.";
                    HeadSubTitle = "Si us plau, confirmi la cita a l’arribada al centre.";
                    ConfirmButtonTitle = "CONFIRMAR LA CITA";
                }
                else if (NotConfirmedAppointments.Count > 1)
                {
                    HeadTitle = "Vostè avui té vàries cites.";
                    HeadSubTitle = "Si us plau, confirmi les cites a l’arribada al centre.";
                    ConfirmButtonTitle = "CONFIRMAR LES CITES";
                    ShowConfirmButton = true;
                }
                else
                {
                    // With nothing left to confirm, the button is hidden and the header keeps
                    // whatever text it already had, which is empty on the first load.
                    ShowConfirmButton = false;
                }

                Dialog.HideLoading();

            }
            catch (Exception)
            {
            }
            finally
            {
                // Ensures the indicator is hidden after the early returns and after exceptions,
                // which the empty catch discards silently.
                Dialog.HideLoading();
            }
        }



        public async Task<AppointmentsResponse> getQmaticAppointments()
        {
            return await appointmentsRestAPIClientService.GetQmaticAppointments(PatientId);
        }
    }

}
