/*
 * API answers that carry a list of appointments or a single appointment beside the inherited Valid
 * flag.
 */
using System.Collections.Generic;

namespace NorvaTec.Models
{
    public class AppointmentsResponse : DefaultResponse
    {
        public List<Appointment> Appointments { get; set; }
    }

    public class AppointmentResponse : DefaultResponse
    {
        public Appointment Appointment { get; set; }
    }
}
