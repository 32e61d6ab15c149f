using System.Collections.Generic;

namespace NorvaTec.Models
{
    /// <summary>
    /// What the hospitalized patient page shows (hospitalizedPatient.json); the doctor and nurse
    /// names come from the patient's own answer.
    /// </summary>
    public class HospitalizedPatientInfo
    {
        public string VideoURL { get; set; }
        public string Title { get; set; }
        public string Subtitle { get; set; }
        public string Description { get; set; }
        public string DoctorName { get; set; }
        public string NurseName { get; set; }
    }

    public class HospitalizedPatientInfoResponse : DefaultResponse
    {
        public HospitalizedPatientInfo HospitalizedPatientInfo { get; set; }
    }

    public class HospitalizedPatientAppointmentsResponse : DefaultResponse
    {
        public List<Appointment> Appointments { get; set; }
    }
}
