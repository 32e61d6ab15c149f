/*
 * Holds the content of the emergencies patient page (title, subtitle, description and image text)
 * and the API answer that wraps it beside the inherited Valid flag.
 */
namespace NorvaTec.Models
{
    /// <summary>
    /// What the emergencies patient page shows (emergenciesPatient.json).
    /// </summary>
    public class EmergenciesPatientInfo
    {
        public string Title { get; set; }
        public string Subtitle { get; set; }
        public string Description { get; set; }
        public string Image { get; set; }
    }

    public class EmergenciesPatientInfoResponse : DefaultResponse
    {
        public EmergenciesPatientInfo EmergenciesPatientInfo { get; set; }
    }
}
