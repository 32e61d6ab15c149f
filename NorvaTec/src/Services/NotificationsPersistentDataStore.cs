/*
 * Keeps the notification list in memory and mirrors it as one JSON string under the secure storage
 * key "notifications". The constructor loads the list once. Add and MarkNotificationAsRead change
 * it and rewrite the whole list through Save, and GetUnreadNotificationsCount counts from memory,
 * not storage.
 */
using NorvaTec.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using NorvaTec.Classes.Utils;

namespace NorvaTec.Services
{
    public class NotificationsPersistentDataStore
    {
        public List<Notification> Notifications;

        private readonly SecureStorageService secureStorage;

        public NotificationsPersistentDataStore(SecureStorageService _secureStorage)
        {
            secureStorage = _secureStorage;

            this.Notifications = LoadLocalData();
        }

        public List<Notification> LoadLocalData()
        {
            if (secureStorage.HasKey("notifications"))
            {
                // If the stored JSON cannot be read, the key is deleted and an empty list is
                // returned, so bad data is dropped rather than read again on the next load.
                try
                {
                    string jsonStr = secureStorage.GetValue("notifications");
                    return JsonSerializer.Deserialize<List<Notification>>(jsonStr, JsonDefaults.CaseInsensitive);
                }
                catch (Exception) { secureStorage.DeleteKey("notifications"); return new List<Notification>(); }
            }
            else
            {
                return new List<Notification>();
            }

        }

        public int GetUnreadNotificationsCount()
        {
            return Notifications.Count(notification => notification.IsUnread);
        }

        public void MarkNotificationAsRead(string _id)
        {
            foreach (Notification notification in Notifications)
            {
                if (notification.Id == _id)
                {
                    notification.IsUnread = false;

                }
            }

            // Saves even when no notification has the given id; every match is marked read.
            Save();
        }

        public void Add(Notification notification)
        {
            bool exists = false;
            foreach (Notification n in Notifications)
            {
                if (n.Id == notification.Id)
                {
                    exists = true;
                }
            }
            if (!exists)
            {
                // New notifications go to the front, so the list stays newest first; an id already
                // present leaves both the list and storage untouched.
                Notifications.Insert(0, notification);
                Save();
            }
        }

        private void Save()
        {
            string jsonData = JsonSerializer.Serialize(Notifications);
            secureStorage.SetValue("notifications", jsonData);
        }
    }
}
