using System;

namespace NorvaTec.Models
{
    /// <summary>
    /// One appointment on the calendar: its time and the state flags that colour its day.
    /// </summary>
    public class AppointmentDate
    {
        public DateTime timestamp { get; set; }
        public bool HasAttended { get; set; }
        public bool HasConfirmed { get; set; }
        public bool HasPending { get; set; }
        public bool HasProcessing { get; set; }
        public bool HasCancelation { get; set; }

        public AppointmentDate(DateTime _timestamp)
        {
            this.timestamp = _timestamp;
        }
    }
}
