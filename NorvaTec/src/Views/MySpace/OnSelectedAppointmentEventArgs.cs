/*
 * Event data carrying a selected appointment's id, which is null until set.
 */
using System;

namespace NorvaTec.Views.MySpace
{
    public class OnSelectedAppointmentEventArgs : EventArgs
    {
        public string AppointmentId { get; set; }

        public OnSelectedAppointmentEventArgs()
        {
        }
    }
}
