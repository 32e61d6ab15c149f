using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using NorvaTec.Models;
using NorvaTec.Services;

namespace NorvaTec.ViewModels
{
    /// <summary>
    /// The notification centre's list: the device and server notifications as the service merges,
    /// sorts and filters them.
    /// </summary>
    public class NotificationsViewModel : BaseViewModel
    {
        readonly NotificationsClientService notificationsClientService;

        List<NotificationExtended> notifications = new List<NotificationExtended>();
        public List<NotificationExtended> Notifications
        {
            get => notifications;
            set => SetProperty(ref notifications, value);
        }

        public NotificationsViewModel(NotificationsClientService _notificationsClientService)
        {
            notificationsClientService = _notificationsClientService;
        }

        /// <summary>
        /// Fetches the server notifications again and then shows the list. Without a signed-in
        /// user the server part is emptied.
        /// </summary>
        public async Task LoadNotifications()
        {
            await notificationsClientService.LoadNotificationsStoredInServer();
            ReloadNotifications();
        }

        public void ReloadNotifications()
        {
            Notifications = notificationsClientService.GetNotifications().Select(notification => new NotificationExtended(notification)).ToList();
        }
    }
}
