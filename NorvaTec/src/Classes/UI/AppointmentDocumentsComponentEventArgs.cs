/*
 * Event data that carries one string value, settable after construction.
 */
namespace NorvaTec.Classes.UI
{
    public class AppointmentDocumentsComponentEventArgs : EventArgs
    {
        public string value { get; set; }
    }
}
