/*
 * Wraps one notification for a row of the notification centre, reading its fields directly and
 * formatting its timestamp with a fixed pattern.
 */
using System.Globalization;

using NorvaTec.Models;

namespace NorvaTec.ViewModels
{
    /// <summary>
    /// What one row of the notification centre shows.
    /// </summary>
    public class NotificationItemViewModel : BaseViewModel
    {
        readonly NotificationExtended Notification;

        public string Title => Notification.Title;

        public string Message => Notification.Message;

        /// <summary>
        /// Invariant culture keeps the slashes and colon fixed. Example: day 5, month 3 at 14:07
        /// shows as 05/03/yyyy 14:07.
        /// </summary>
        public string Date => Notification.Timestamp.ToString("dd/MM/yyyy HH:mm", CultureInfo.InvariantCulture);

        public bool IsUnread => Notification.IsUnread;

        public NotificationItemViewModel(NotificationExtended _notification)
        {
            Notification = _notification;
        }
    }
}
