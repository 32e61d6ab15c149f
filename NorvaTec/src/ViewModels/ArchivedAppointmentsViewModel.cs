/*
 * Loads a patient's past appointments and exposes them three ways: the flat Appointments
 * collection, GroupedAppointments with one group per DateString, and the view's calendar.
 * ExecuteLoadAppointmentsCommand clears everything and fetches the list. It marks each appointment
 * as not upcoming, builds the groups in order of first appearance and then sets the visibility
 * flags. ShowNoAppointmentsMsg is set for an empty list and ShowContentContainer otherwise. While
 * the message is shown, ShowAppointmentsAsCalendar reads false. ShowDetailsCommand opens the
 * details modal for one appointment id.
 */
using NorvaTec.Classes.Utils;
using NorvaTec.Models;
using NorvaTec.Services;
using NorvaTec.Views.MySpace;
using Microsoft.Maui.Controls;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;
using static System.Net.Mime.MediaTypeNames;



namespace NorvaTec.ViewModels
{
    public class ArchivedAppointmentsViewModel: BaseViewModel
    {
        readonly AppointmentsRestAPIClientService appointmentsRestAPIClientService;

        public string PatientId;
        private readonly ArchivedAppointmentsView ViewDelegate;

        
        /// <summary>
        /// GroupedAppointments starts with one group keyed "a" holding one item built from new
        /// Appointment(false). It stays there until the first load clears it.
        /// </summary>
        public ArchivedAppointmentsViewModel(AppointmentsRestAPIClientService _appointmentsRestAPIClientService, ArchivedAppointmentsView viewDelegate, string patientId)
        {
            this.appointmentsRestAPIClientService = _appointmentsRestAPIClientService;
            this.ViewDelegate = viewDelegate;
            this.PatientId = patientId;

            ShowNoAppointmentsMsg = false;

            this.Appointments = new ObservableCollection<Appointment>();
            LoadAppointmentsCommand = new Command(async () => await ExecuteLoadAppointmentsCommand());


            GroupedAppointments = new ObservableCollection<BindableGroup<string, AppointmentCalendarItemViewModel>>();
            List<AppointmentCalendarItemViewModel> appointment_list = new List<AppointmentCalendarItemViewModel>();
            appointment_list.Add(new AppointmentCalendarItemViewModel(new Appointment(false)));
            GroupedAppointments.Add(new BindableGroup<string, AppointmentCalendarItemViewModel>("a", appointment_list));


            // Passes false as the second argument of the page's details modal for every archived
            // appointment.
            ShowDetailsCommand = new Command<string>((string appointmentId) =>
            {
                this.ViewDelegate.DelegatePage.ShowAppointmentDetailsModal(appointmentId, false);
            });


        }


        public ObservableCollection<BindableGroup<string, AppointmentCalendarItemViewModel>> GroupedAppointments
        {
            get => _groupedAppointments;
            set { SetProperty(ref _groupedAppointments, value); }
        }
        private ObservableCollection<BindableGroup<string, AppointmentCalendarItemViewModel>> _groupedAppointments;
        

        public ObservableCollection<Appointment> Appointments
        {
            get => _appointments;
            set { SetProperty(ref _appointments, value); }
        }
        private ObservableCollection<Appointment> _appointments;
        public Command LoadAppointmentsCommand { get; set; }



        public bool ShowAppointmentsAsCalendar
        {
            // Reads false whenever the no-appointments message is shown, whatever was last set.
            get => _showAppointmentsAsCalendar && !this.ShowNoAppointmentsMsg;
            set { SetProperty(ref _showAppointmentsAsCalendar, value); }
        }
        bool _showAppointmentsAsCalendar;

        public bool ShowAppointmentsAsList
        {
            get => _showAppointmentsAsList;
            set 
            {
                // Setting list mode also sets calendar mode to its opposite, so for example true
                // gives list on and calendar off.
                ShowAppointmentsAsCalendar = !value;
                SetProperty(ref _showAppointmentsAsList, value);
            }
        }
        bool _showAppointmentsAsList;

        public bool ShowNoAppointmentsMsg
        {
            get => _showNoAppointmentsMsg;
            set { SetProperty(ref _showNoAppointmentsMsg, value); }
        }
        bool _showNoAppointmentsMsg;

        public bool ShowContentContainer
        {
            get => _showContentContainer;
            set { SetProperty(ref _showContentContainer, value); }
        }
        bool _showContentContainer;

        public string MonthText
        {
            get => _monthText;
            set { SetProperty(ref _monthText, value); }
        }
        /// <summary>
        /// The initial month and year texts; no code in this class changes them.
        /// </summary>
        string _monthText = "FEBRER";

        public string Year
        {
            get => _year;
            set { SetProperty(ref _year, value); }
        }
        string _year = "2021";

        public ICommand ShowDetailsCommand { get; }


        /// <summary>
        /// Being async void, it runs up to its first await and then returns, so the steps after
        /// CleanData in ExecuteLoadAppointmentsCommand do not wait for the calendar reset.
        /// </summary>
        public async void CleanData()
        {
            this.ShowContentContainer = false;
            Appointments.Clear();
            GroupedAppointments.Clear();
            await ViewDelegate.UpdateCalendarViewWithAppointmentsAsync(new List<Appointment>());
            this.ShowNoAppointmentsMsg = false;
        }


        public async Task ExecuteLoadAppointmentsCommand()
        {
            try
            {
                CleanData();

                ShowNoAppointmentsMsg = false;
                this.ShowContentContainer = false;

                var response = await this.getArchivedAppointments();

                // On failure the content container stays hidden and no groups are added, so only
                // the alert is seen.
                if (response == null || !response.Valid)
                {
                    await MainThread.InvokeOnMainThreadAsync(() =>
                    {
                        Dialog.Alert("No s'han pogut carregar les cites passades, provi-ho més tard.");
                    });
                    return;
                }

                await MainThread.InvokeOnMainThreadAsync(() =>
                {
                    Appointments.Clear();
                    // Replacing the collection raises a property change for GroupedAppointments,
                    // so bindings switch to the new, empty instance.
                    GroupedAppointments = new ObservableCollection<BindableGroup<string, AppointmentCalendarItemViewModel>>();
                    GroupedAppointments.Clear();
                });

                List<string> dateKeys = new List<string>();

                foreach (Appointment appointment in response.Appointments)
                {
                    appointment.IsUpcoming = false;
                    // Android gets appointments added one by one. iOS gets the whole collection
                    // replaced after the loop. On any other platform Appointments stays empty
                    // while the groups and calendar are still filled.
                    if (DeviceInfo.Platform == DevicePlatform.Android)
                    {
                        await MainThread.InvokeOnMainThreadAsync(() =>
                        {
                            Appointments.Add(appointment);
                        });
                    }

                    string dateKey = appointment.DateString;
                    // Keeps keys in order of first appearance, for example dates X, Y, X give the
                    // keys [X, Y].
                    if (!dateKeys.Any(item => item == dateKey)) { dateKeys.Add(dateKey); }
                    
                }

                if (DeviceInfo.Platform == DevicePlatform.iOS)
                {
                    await MainThread.InvokeOnMainThreadAsync(() =>
                    {
                        Appointments = new ObservableCollection<Appointment>(response.Appointments);
                    });
                }

                // Each key rescans the whole response, so the work grows with keys times
                // appointments. Within a group, items keep the response order.
                foreach (string appointmentKey in dateKeys)
                {
                    List<AppointmentCalendarItemViewModel> appointmentItemViewModelList = new List<AppointmentCalendarItemViewModel>();
                    foreach (Appointment appointment in response.Appointments)
                    {
                        if (appointmentKey == appointment.DateString)
                        {
                            appointmentItemViewModelList.Add(new AppointmentCalendarItemViewModel(appointment));
                        }
                    }

                    await MainThread.InvokeOnMainThreadAsync(() => {
                        GroupedAppointments.Add(new BindableGroup<string, AppointmentCalendarItemViewModel>(
                            appointmentKey, appointmentItemViewModelList));
                    });
                }

                await MainThread.InvokeOnMainThreadAsync(() =>
                {
                    // An empty response shows the message and keeps the container hidden. Any
                    // non-empty response shows the container.
                    if (response.Appointments.Count == 0)
                    {
                        this.ShowNoAppointmentsMsg = true;
                        this.ShowContentContainer = false;
                    }
                    else
                    {
                        this.ShowContentContainer = true;
                    }
                });

                // Update calendar
                await ViewDelegate.UpdateCalendarViewWithAppointmentsAsync(response.Appointments);
            }
            catch (Exception)
            {
            }
        }

        public async Task<AppointmentsResponse> getArchivedAppointments()
        {
            // Always queries for the PatientId set in the constructor, which is a public field and
            // can be changed before the next load.
            return await appointmentsRestAPIClientService.GetArchivedAppointments(this.PatientId);
        }
    }
}
