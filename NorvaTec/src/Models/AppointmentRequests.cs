namespace NorvaTec.Models
{
    /// <summary>
    /// Asks to change the date of appointment Id; Description is the patient's message.
    /// </summary>
    public class AppointmentChangeDateRequest
    {
        public string Id { get; set; }
        public string Description { get; set; }
    }

    /// <summary>
    /// Asks to cancel appointment Id; Description is the patient's message.
    /// </summary>
    public class AppointmentCancelRequest
    {
        public string Id { get; set; }
        public string Description { get; set; }
    }
}
