namespace NorvaTec.Models
{
    /// <summary>
    /// The ticket the hospital's queue system (Qmatic) gives an appointment confirmed on arrival.
    /// </summary>
    public class QmaticTicket
    {
        public bool IsValid { get; set; }
        public string Reference { get; set; }
        public string Location { get; set; }
        public string Block { get; set; }
        public string Office { get; set; }
        public string Time { get; set; }
        public string Turn { get; set; }
    }
}
