/*
 * Loads a patient's upcoming appointments and exposes them as a flat collection and grouped by
 * date string. ExecuteLoadAppointmentsCommand, run by LoadAppointmentsCommand, clears the old data
 * and fetches for PatientId. It then rebuilds Appointments and GroupedAppointments on the main
 * thread and hands the list to the view's calendar. ShowNoAppointmentsMsg and ShowContentContainer
 * choose between the empty message and the content, while the list and calendar flags switch
 * between two presentations. ShowDetailsCommand passes an appointment id to the hosting page's
 * details modal.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using NorvaTec.Classes.Utils;
using NorvaTec.Models;
using NorvaTec.Services;
using NorvaTec.Views.MySpace;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;

namespace NorvaTec.ViewModels
{
    public class UpcomingAppointmentsViewModel : BaseViewModel
    {
        private readonly AppointmentsRestAPIClientService appointmentsRestAPIClientService;
        public string PatientId;
        private UpcomingAppointmentsView ViewDelegate;

        private ObservableCollection<BindableGroup<string, AppointmentCalendarItemViewModel>> _groupedAppointments;
        public ObservableCollection<BindableGroup<string, AppointmentCalendarItemViewModel>> GroupedAppointments
        {
            get => _groupedAppointments;
            set => SetProperty(ref _groupedAppointments, value);
        }

        private ObservableCollection<Appointment> _appointments;
        public ObservableCollection<Appointment> Appointments 
        {
            get => _appointments;
            set => SetProperty(ref _appointments, value);
        }

        public Command LoadAppointmentsCommand { get; set; }

        private bool _showAppointmentsAsCalendar;
        public bool ShowAppointmentsAsCalendar 
        {
            // Reads false while the no-appointments message is up, whatever the stored flag holds.
            get => _showAppointmentsAsCalendar && !ShowNoAppointmentsMsg;
            set => SetProperty(ref _showAppointmentsAsCalendar, value);
        }

        private bool _showAppointmentsAsList;
        public bool ShowAppointmentsAsList
        {
            get => _showAppointmentsAsList;
            // Setting list mode sets calendar mode to the opposite first, so the two stay mutually
            // exclusive when changed through this setter.
            set
            {
                ShowAppointmentsAsCalendar = !value;
                SetProperty(ref _showAppointmentsAsList, value);
            }
        }

        private bool _showNoAppointmentsMsg;
        public bool ShowNoAppointmentsMsg
        {
            get => _showNoAppointmentsMsg;
            set => SetProperty(ref _showNoAppointmentsMsg, value);
        }

        private bool _showContentContainer;
        public bool ShowContentContainer
        {
            get => _showContentContainer;
            set => SetProperty(ref _showContentContainer, value);
        }

        public ICommand ShowDetailsCommand { get; }

        public UpcomingAppointmentsViewModel(AppointmentsRestAPIClientService _appointmentsRestAPIClientService, UpcomingAppointmentsView viewDelegate, string patientId)
        {
            appointmentsRestAPIClientService = _appointmentsRestAPIClientService;
            ViewDelegate = viewDelegate;
            PatientId = patientId;

            ShowNoAppointmentsMsg = false;

            Appointments = new ObservableCollection<Appointment>();

            LoadAppointmentsCommand = new Command(async () => { await ExecuteLoadAppointmentsCommand(); });

            GroupedAppointments = new ObservableCollection<BindableGroup<string, AppointmentCalendarItemViewModel>>() { };
            // A placeholder group keyed "a", holding one item made from an empty Appointment,
            // gives the grouped list content before the first load. CleanData removes it.
            List<AppointmentCalendarItemViewModel> placeholderItems = new List<AppointmentCalendarItemViewModel> { new AppointmentCalendarItemViewModel(new Appointment()) };
            GroupedAppointments.Add(new BindableGroup<string, AppointmentCalendarItemViewModel>("a", placeholderItems));

            ShowDetailsCommand = new Command<string>(
                (string appointmentId) => { ViewDelegate.DelegatePage.ShowAppointmentDetailsModal(appointmentId, true); }
            );
        }

        /// <summary>
        /// Puts the view into its empty state: the container is hidden, both collections are
        /// emptied, the calendar gets an empty list and the no-appointments message is off. Unlike
        /// the updates after the fetch, this runs on the calling thread.
        /// </summary>
        public void CleanData()
        {
            ShowContentContainer = false;
            Appointments.Clear();
            GroupedAppointments.Clear();
            ViewDelegate.UpdateCalendarViewWithAppointments(new List<Appointment>());
            ShowNoAppointmentsMsg = false;
        }

        /// <summary>
        /// Every failure, a missing or invalid answer or an exception, shows the error alert over
        /// what CleanData left: an empty, hidden content container.
        /// </summary>
        public async Task ExecuteLoadAppointmentsCommand()
        {
            string errorMessage = "No s'han pogut carregar les properes cites, provi-ho més tard.";
            try
            {
                Console.WriteLine("Inici clean data PRE GET HTTP Upcoming Appointments " + DateTime.Now.ToString("HH:mm:ss.fff"));
                CleanData();
                Console.WriteLine("Fi clean data PRE GET HTTP Upcoming Appointments " + DateTime.Now.ToString("HH:mm:ss.fff"));
                ShowNoAppointmentsMsg = false;
                Console.WriteLine("Inici GET HTTP Upcoming Appointments " + DateTime.Now.ToString("HH:mm:ss.fff"));
                AppointmentsResponse response = await getUpcomingAppointments();
                Console.WriteLine("Fi GET HTTP Upcoming Appointments " + DateTime.Now.ToString("HH:mm:ss.fff"));
                if (response == null)
                {
                    await MainThread.InvokeOnMainThreadAsync(() => { Dialog.Alert(errorMessage); });
                    return;
                }
                else if (response.Valid == false)
                {
                    await MainThread.InvokeOnMainThreadAsync(() => { Dialog.Alert(errorMessage); });
                    return;
                }
                else
                {
                    Console.WriteLine("Inici Processament Coleccio Appointments " + DateTime.Now.ToString("HH:mm:ss.fff"));
                    List<Appointment> appointments = response.Appointments;
                    // GroupedAppointments is replaced with a new collection so bindings receive a
                    // property change. The Clear that follows acts on that new, already empty
                    // instance.
                    await MainThread.InvokeOnMainThreadAsync(() => { Appointments.Clear(); GroupedAppointments = new ObservableCollection<BindableGroup<string, AppointmentCalendarItemViewModel>>() { }; GroupedAppointments.Clear(); });
                    List<string> dateKeys = new List<string>();
                    foreach (var appointment in appointments)
                    {
                        appointment.IsUpcoming = true;
                        // Each appointment is added in its own main-thread call, so the flat list
                        // grows one item at a time while the loop runs.
                        await MainThread.InvokeOnMainThreadAsync(() => { Appointments.Add(appointment);
                        });

                        // dateKeys keeps each distinct DateString in the order first seen. For
                        // dates A, B, A the keys are [A, B], and group A later holds the first and
                        // third appointments.
                        var dateKey = appointment.DateString;
                        if (dateKeys.Any(item => item == dateKey) == false)
                            dateKeys.Add(dateKey);
                    }

                    foreach (var appointmentKey in dateKeys)
                    {
                        List<AppointmentCalendarItemViewModel> appointmentItemViewModelList = new List<AppointmentCalendarItemViewModel> { };
                        // For each key the whole response is scanned again, so items keep their
                        // response order within a group. The work grows as keys times
                        // appointments.
                        foreach (var appointment in appointments)
                        {
                            if (appointmentKey == appointment.DateString)
                                appointmentItemViewModelList.Add(new AppointmentCalendarItemViewModel(appointment));
                        }
                        // Each group is added only after its item list is complete, in its own
                        // main-thread call.
                        await MainThread.InvokeOnMainThreadAsync(() => { GroupedAppointments.Add(new BindableGroup<string, AppointmentCalendarItemViewModel>(appointmentKey, appointmentItemViewModelList)); });
                    }

                    await MainThread.InvokeOnMainThreadAsync(() =>
                    {
                        // An empty response shows the message and keeps the container hidden.
                        // Otherwise the container is shown, and the message stays off as CleanData
                        // left it.
                        if (appointments.Count == 0)
                        {
                            ShowNoAppointmentsMsg = true;
                            ShowContentContainer = false;
                        }
                        else
                        {
                            ShowContentContainer = true;
                        }
                    });
                    // The calendar is updated from the calling thread after the flags have been
                    // set on the main thread.
                    ViewDelegate.UpdateCalendarViewWithAppointments(appointments);
                }
                Console.WriteLine("Fi Processament Coleccio Appointments " + DateTime.Now.ToString("HH:mm:ss.fff"));
            }
            catch (Exception)
            {
                // Reached by exceptions from the fetch and from the rebuild alike, and shows the
                // same alert as an invalid answer.
                await MainThread.InvokeOnMainThreadAsync(() => { Dialog.Alert(errorMessage); });
            }
        }

        /// <summary>
        /// PatientId is read on each call, so changing the public field changes which patient the
        /// next load fetches.
        /// </summary>
        public async Task<AppointmentsResponse> getUpcomingAppointments()
        {
            return await appointmentsRestAPIClientService.GetUpcomingAppointments(PatientId);
        }
    }
}
