/*
 * Orders notifications newest first by their timestamps.
 */
using System.Collections.Generic;

namespace NorvaTec.Models
{
    /// <summary>
    /// Newest notification first.
    /// </summary>
    public class NotificationComparer : IComparer<Notification>
    {
        public int Compare(Notification x, Notification y)
        {
            // Comparing y to x instead of x to y makes later times sort first.
            return y.Timestamp.CompareTo(x.Timestamp);
        }
    }
}
