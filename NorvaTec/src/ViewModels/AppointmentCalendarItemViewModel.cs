/*
 * Wraps one Appointment for calendar display. It exposes the appointment's id, title, status
 * colour and date string as read-only properties that read the wrapped instance on every access.
 */
using NorvaTec.Models;
using Microsoft.Maui.Controls;

namespace NorvaTec.ViewModels
{
    public class AppointmentCalendarItemViewModel : BaseViewModel
    {
        private Appointment appointment;
        public string AppointmentId => appointment.Id;

        public string Title => appointment.Title;

        public string StatusColor => appointment.StatusColor;

        public string DateString => appointment.DateString;  

        public AppointmentCalendarItemViewModel(Appointment _appointment)
        {
            appointment = _appointment;
        }
    }
}
