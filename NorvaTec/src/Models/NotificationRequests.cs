/*
 * Request and response bodies for the notification routes. They cover marking a notification as
 * read, checking and changing topic subscriptions, restoring a list of topics, sending the
 * device's push token and fetching a patient's notifications. Each response class extends
 * DefaultResponse, so it carries the same status fields as the other responses.
 */
using System.Collections.Generic;

namespace NorvaTec.Models
{
    public class MarkNotificationAsReadRequest
    {
        public string Id { get; set; }
        public string UserId { get; set; }
    }

    public class IsSubscribedToTopicRequest
    {
        public string Topic { get; set; }
    }

    public class IsSubscribedToTopicResponse : DefaultResponse
    {
        public bool IsSubscribed { get; set; }
    }

    public class SubscribeToTopicRequest
    {
        public string Topic { get; set; }
    }

    public class UnsubscribeFromTopicRequest
    {
        public string Topic { get; set; }
    }

    public class RestoreSubscriptionsRequest
    {
        public List<string> Topics { get; set; }
    }

    public class UpdateNotificationsTokenRequest
    {
        public string Token { get; set; }
    }

    public class GetSubscribedTopicsResponse : DefaultResponse
    {
        public List<string> Topics { get; set; }
    }

    public class GetPatientNotificationsRequest
    {
        public string UserId { get; set; }
    }

    public class GetPatientNotificationsResponse : DefaultResponse
    {
        /// <summary>
        /// These arrive in the shape of Notification, which NotificationExtended reads and
        /// NotificationComparer sorts.
        /// </summary>
        public List<Notification> Notifications { get; set; }
        public int UnreadNotifications { get; set; }
    }
}
