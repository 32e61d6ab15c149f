using System.Collections.Generic;

namespace NorvaTec.Models
{
    public class PatientsResponse : DefaultResponse
    {
        public List<Patient> Patients { get; set; }
    }

    /// <summary>
    /// Asks to unbind patient Id from the account; Description is the user's message.
    /// </summary>
    public class PatientUnsubscribeRequest
    {
        public string Id { get; set; }
        public string Description { get; set; }
    }

    public class SelectPatientRequest
    {
        public string Id { get; set; }
    }

    /// <summary>
    /// The active patient's options as a bit field (for example bit 19: may enter the waiting
    /// room).
    /// </summary>
    public class AssistenceStatusResponse : DefaultResponse
    {
        public uint? options { get; set; }
    }

    public class ServiceEndpointResponse : DefaultResponse
    {
        public string url { get; set; }
    }
}
