using NorvaTec.Classes.UI;
using NorvaTec.Models;
using NorvaTec.Services;
using NorvaTec.ViewModels;
using Plugin.Maui.Calendar.Controls;
using Plugin.Maui.Calendar.Models;
using System.Globalization;
using System.Runtime.CompilerServices;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui;
using Plugin.Firebase.CloudMessaging;
using Microsoft.Maui.ApplicationModel;

namespace NorvaTec.Views.MySpace;

public partial class UpcomingAppointmentsView : ContentView
{
    readonly AppointmentsRestAPIClientService appointmentsRestAPIClientService;
    private string _patientId;

    public string PatientId
    {
        get => _patientId;
        set
        {
            _patientId = value;
            if (viewModel != null)
            {
                viewModel.PatientId = value;
            }
        }
    }

    NorvaTec.ViewModels.UpcomingAppointmentsViewModel viewModel;
    public AppointmentsPage DelegatePage { get; set; }

    SelectAppointmentLayoutButtonBarComponent selectAppointmentLayoutBarButton;

    Plugin.Maui.Calendar.Controls.Calendar AppointmentsCalendar;

    public UpcomingAppointmentsView
        (
            AppointmentsRestAPIClientService _appointmentsRestAPIClientService,
            AppointmentsPage _delegatePage,
            string patientId
        )
    {
        appointmentsRestAPIClientService = _appointmentsRestAPIClientService;
        DelegatePage = _delegatePage;
        PatientId = patientId;
        InitializeComponent();
        InitializeView();
    }

    void InitializeView()
    {
        BindingContext = viewModel = new UpcomingAppointmentsViewModel(appointmentsRestAPIClientService, this, PatientId);

        viewModel.ShowAppointmentsAsList = true;

        System.Threading.Tasks.Task.Run(async () =>
        {
        });
    }

    void AppointmentsCalendar_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (e.PropertyName == "SelectedDate")
        {
            var HasEvents = false;
            var SelectedDateColor = Colors.Transparent;
            var keyValuePair = AppointmentsCalendar.Events.FirstOrDefault(x => x.Key == AppointmentsCalendar.SelectedDate);

            if (keyValuePair.Key.Year > 1900)
            {
                if (keyValuePair.Value.Count > 0)
                {
                    HasEvents = true;
                    SelectedDateColor = ((List<AppointmentDate>)keyValuePair.Value)[0].HasAttended ? Color.FromArgb("#3C91BF") : Color.FromArgb("#F73C33");
                }
            }

            AppointmentsCalendar.SelectedDayTextColor = HasEvents ? Colors.White : Color.FromArgb("#3C91BF");
            AppointmentsCalendar.SelectedDateColor = HasEvents ? Colors.White : Color.FromArgb("#3C91BF");
            AppointmentsCalendar.EventIndicatorSelectedTextColor = HasEvents ? Colors.White : Color.FromArgb("#3C91BF");
            AppointmentsCalendar.SelectedDayBackgroundColor = HasEvents ? SelectedDateColor : Colors.White;

        }
    }

    public void UpdateCalendarViewWithAppointments(List<NorvaTec.Models.Appointment> appointments)
    {
        if (appointments.Count == 0)
        {
            viewModel.ShowContentContainer = false;
        }
        MainThread.BeginInvokeOnMainThread(() =>
        {
            selectAppointmentLayoutBarButton.IsVisible = appointments.Count > 0;
        });

        var groupedAppointments = new Dictionary<string, List<AppointmentDate>>();
        foreach (NorvaTec.Models.Appointment appointment in appointments)
        {
            if (!groupedAppointments.ContainsKey(appointment.DateString))
            {
                groupedAppointments[appointment.DateString] = new List<AppointmentDate>();
            }
            groupedAppointments[appointment.DateString].Add(new AppointmentDate(appointment.Timestamp));
            var appointmentDate = groupedAppointments[appointment.DateString].Last();
            if (appointment.Status == AppointmentStatus.CONFIRMED)
            {
                appointmentDate.HasConfirmed = true;
            }
            else if (appointment.Status == AppointmentStatus.PENDING)
            {
                appointmentDate.HasPending = true;
            }
            else if (appointment.Status == AppointmentStatus.PROCESSING_DATE_CHANGE)
            {
                appointmentDate.HasProcessing = true;
            }
            else if (appointment.Status == AppointmentStatus.PROCESSING_CANCELATION)
            {
                appointmentDate.HasCancelation = true;
            }

        }

        var selectDate = DateTime.Now;

        if (groupedAppointments.Count > 0)
        {
            var events = new EventCollection();
            {
                var itemsDay = new List<AppointmentDate>();

                foreach (KeyValuePair<string, List<AppointmentDate>> pair in groupedAppointments)
                {
                    itemsDay.Clear();

                    foreach (AppointmentDate date in pair.Value)
                    {
                        itemsDay.Add(date);
                    }

                    var dayEvent = new DayEventCollection<AppointmentDate>(itemsDay[0].HasAttended ? Color.FromArgb("#3C91BF") : Color.FromArgb("#F73C33"), Colors.Transparent);

                    dayEvent.AddRange(itemsDay);

                    events.Add(itemsDay[0].timestamp, dayEvent);


                    if( (selectDate.Date == DateTime.Now.Date) || ( selectDate > itemsDay[0].timestamp ) )
                    {
                        selectDate = itemsDay[0].timestamp;
                    }
                }
            }

            AppointmentsCalendar.Events.Clear();
            AppointmentsCalendar.Events = events;
            AppointmentsCalendar.SelectedDate = selectDate;

        }

    }

    public void CleanData()
    {
        viewModel.CleanData();
    }


    public async Task LoadAppointments(bool forceReload = false)
    {
        if (viewModel.Appointments.Count == 0 || forceReload)
        {
            await viewModel.ExecuteLoadAppointmentsCommand();
        }
    }


    void onSelectedOptionIndex(Object sender, EventArgs args)
    {
        SelectAppointmentLayoutButtonEventArgs event_args = args as SelectAppointmentLayoutButtonEventArgs;

        switch ((int)event_args.buttonIndex)
        {
            //calendar
            case 0:
                viewModel.ShowAppointmentsAsList = false;
                break;
            //list
            case 1:
                viewModel.ShowAppointmentsAsList = true;
                break;
        }
    }


    void ShowAppointmentSuccessConfirmationModal()
    {
        this.DelegatePage.ShowAppointmentSuccessConfirmationModal();
    }
}
