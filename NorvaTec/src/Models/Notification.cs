using System;

namespace NorvaTec.Models
{
    /// <summary>
    /// A notification as it arrives (push or server list) and as the device stores it. Type is
    /// the name of a NotificationType; the other ids say what it opens: IdAppointment (also the
    /// waiting room reference), IdNews (the news link), IdGroup with Subtitle (the group's title)
    /// and Url (the group content's link).
    /// </summary>
    public class Notification
    {
        public string Id { get; set; }
        public string Type { get; set; }
        public string Title { get; set; }
        public string Subtitle { get; set; }
        public string Message { get; set; }
        public DateTime Timestamp { get; set; }
        public bool IsUnread { get; set; }
        public string IdAppointment { get; set; }
        public string IdNews { get; set; }
        public string IdGroup { get; set; }
        public string Url { get; set; }
    }
}
