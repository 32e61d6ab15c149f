/*
 * Turns a stored or pushed Notification into the form a page shows and opens. Every field is
 * copied as it is, except Type, which is read from its string as a NotificationType. A type that
 * cannot be read gets a fallback chosen from the ids.
 */
using System;

namespace NorvaTec.Models
{
    /// <summary>
    /// A notification ready to show and open: its Type read as a NotificationType.
    /// </summary>
    public class NotificationExtended
    {
        public string Id { get; set; }
        public NotificationType Type { get; set; }
        public string Title { get; set; }
        public string Subtitle { get; set; }
        public string Message { get; set; }
        public DateTime Timestamp { get; set; }
        public bool IsUnread { get; set; }
        public string IdAppointment { get; set; }
        public string IdNews { get; set; }
        public string IdGroup { get; set; }
        public string Url { get; set; }

        public NotificationExtended(Notification notification)
        {
            this.Id = notification.Id;
            this.Title = notification.Title;
            this.Subtitle = notification.Subtitle;
            this.Message = notification.Message;
            this.Timestamp = notification.Timestamp;
            this.IsUnread = notification.IsUnread;
            this.IdAppointment = notification.IdAppointment;
            this.IdNews = notification.IdNews;
            this.IdGroup = notification.IdGroup;
            this.Url = notification.Url;

            // A missing or unknown type opens the appointment when there is one, the news
            // otherwise.
            if (Enum.TryParse(notification.Type, true, out NotificationType type) && Enum.IsDefined(type))
            {
                this.Type = type;
            }
            else
            {
                // Only null counts as having no appointment: an empty IdAppointment still gives
                // APPOINTMENT.
                this.Type = notification.IdAppointment != null ? NotificationType.APPOINTMENT : NotificationType.NEWS;
            }
        }
    }
}
