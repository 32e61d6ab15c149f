/*
 * Keeps the app's notification list by merging notifications held in a local persistent store with
 * those fetched from the server for the main patient, and drives badges, list views and navigation
 * from them. Unread counts live in two fields, one per source. GetNotifications returns the
 * merged, filtered list and also refreshes the local count and posts badge messages, so the
 * methods that change notifications end by calling it through UpdateNotificationsBadgeCount.
 * OpenNotification routes a notification by type to a news, group, appointment or waiting-room
 * view, going through the lock screen when the app is locked. The remaining methods call the
 * server's per-device endpoints and Firebase Cloud Messaging for topic subscriptions and the push
 * token.
 */
using NorvaTec.Models;
using NorvaTec.Classes.UI;
using Acr.UserDialogs;
using Microsoft.Maui.Controls;
using NorvaTec.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Plugin.Firebase.CloudMessaging;
using System.Text.Json;

namespace NorvaTec.Services
{
    public class NotificationsClientService
    {
        public readonly HTTPClientService http;
        public readonly SecureStorageService secureStorageService;
        public readonly NotificationsPersistentDataStore notificationsPersistentDataStore;
        private readonly IToolbarItemBadgeService toolbarItemBadgeService;
        /// <summary>
        /// This is the unread count reported by the server for the main patient. It is reset to 0
        /// on each server load and on Clear, and recomputed on the device when a server
        /// notification is marked read.
        /// </summary>
        public int UnreadServerNotificationsCount;
        /// <summary>
        /// This is the unread count of the local store. The constructor, GetNotifications and
        /// MarkNotificationAsRead reread it from the store.
        /// </summary>
        public int UnreadLocalNotificationsCount;

        /// <summary>
        /// Reads through to the persistent store on every access, so additions made by
        /// AddNotification show up here.
        /// </summary>
        public List<Models.Notification> NotificationsStoredInDevice
        {
            get
            {
                return notificationsPersistentDataStore.Notifications;
            }
        }

        /// <summary>
        /// Captured from App.deviceId when the service is constructed; every server endpoint path
        /// in this class includes it.
        /// </summary>
        private string UUID = App.deviceId;
        /// <summary>
        /// Each server load replaces this list wholesale, and marking a notification read changes
        /// its entries in place.
        /// </summary>
        public List<Models.Notification> NotificationsStoredInServer = [];

        public NotificationsClientService(HTTPClientService _http,
                                          SecureStorageService _secureStorageService,
                                          NotificationsPersistentDataStore _notificationsPersistentDataStore,
                                          IToolbarItemBadgeService _toolbarItemBadgeService)
        {
            this.http = _http;
            this.secureStorageService = _secureStorageService;
            this.notificationsPersistentDataStore = _notificationsPersistentDataStore;
            this.toolbarItemBadgeService = _toolbarItemBadgeService;
            this.UnreadServerNotificationsCount = 0;
            this.UnreadLocalNotificationsCount = 0;

            // Starting from the store's unread count keeps the badge correct before any server
            // load has happened.
            this.UnreadLocalNotificationsCount = this.notificationsPersistentDataStore.GetUnreadNotificationsCount();
        }

        /// <summary>
        /// Builds the list shown to the user by concatenating both sources and sorting them with
        /// NotificationComparer. It also has the side effects of refreshing the local count and
        /// notifying badge listeners.
        /// </summary>
        public List<Models.Notification> GetNotifications()
        {
            List<Models.Notification> allNotifications = new List<Models.Notification>(this.NotificationsStoredInDevice.Count + this.NotificationsStoredInServer.Count);
            allNotifications.AddRange(this.NotificationsStoredInDevice);
            allNotifications.AddRange(this.NotificationsStoredInServer);

            allNotifications.Sort(new NotificationComparer());

            // An entry is kept if it is from the last seven days or still unread. A read
            // notification ten days old is dropped, while an unread one of the same age stays.
            List<Models.Notification> filteredNotifications = allNotifications.Where(notification => notification.Timestamp >= DateTime.Now.AddDays(-7) || notification.IsUnread == true).ToList<Models.Notification>();

            this.UnreadLocalNotificationsCount = this.notificationsPersistentDataStore.GetUnreadNotificationsCount();
            MessagingCenter.Instance.Send(this, "UpdateNotificationsBadge");
            // The payload is the sum of both counts as text; for example, 2 server plus 1 local
            // sends "3".
            MessagingCenter.Instance.Send(this, "UpdateApplicationIconBadgeNumber", (this.UnreadServerNotificationsCount + this.UnreadLocalNotificationsCount).ToString());

            return filteredNotifications;
        }

        public async Task LoadNotificationsStoredInServer()
        {
            // The server list and its unread count are emptied before the credential check, so
            // without uid, jwt, main_patient and pin the server notifications disappear from the
            // merged list and the badges.
            this.NotificationsStoredInServer.Clear();
            this.UnreadServerNotificationsCount = 0;
            if (this.secureStorageService.HasKey("uid") &&
                this.secureStorageService.HasKey("jwt") &&
                this.secureStorageService.HasKey("main_patient") &&
                this.secureStorageService.HasKey("pin"))
            {
                (List<Models.Notification> notifications, int UnreadNotifications) result = await this.GetMainPatientNotificationsFromServer();
                // The fetched list replaces the server list rather than being appended to it.
                this.NotificationsStoredInServer = result.notifications;
                this.UnreadServerNotificationsCount = result.UnreadNotifications;

                // Listeners are told to reload the list, and then the badge recount runs
                // GetNotifications over the new data.
                this.ReloadNotificationsListViews();
                await this.UpdateNotificationsBadgeCount(true);
            }
        }


        /// <summary>
        /// With askOpenNotification set, the user first confirms in a dialog that shows the
        /// notification's message and title. Declining returns without marking anything read.
        /// Accepting reloads the server notifications before navigating.
        /// </summary>
        public async Task OpenNotification(Models.Notification _notification, NavigationPage _navigationPage, bool askOpenNotification = false)
        {
            if (_notification == null) { return; }

            // Logged in means that pin and main_patient are stored, and locked means that the
            // locked key holds the text "true". Both are read once, before the dialog and the
            // dispatch.
            bool userIsLoggedIn = this.secureStorageService.HasKey("pin") && this.secureStorageService.HasKey("main_patient");
            bool appIsLocked = this.secureStorageService.HasKey("locked") && this.secureStorageService.GetValue("locked") == "true";

            if (askOpenNotification == true)
            {
                // These are static defaults of the dialogs library, so they stay in force for
                // confirm dialogs shown later elsewhere.
                ConfirmConfig.DefaultOkText = "Veure";
                ConfirmConfig.DefaultCancelText = "Tancar";

                bool confirm = await UserDialogs.Instance.ConfirmAsync(_notification.Message, _notification.Title);

                if (confirm == false) { return; }

                await this.LoadNotificationsStoredInServer();                
            }

            // The dispatched work runs on the UI thread and is not awaited, so OpenNotification
            // returns before the view opens.
            Microsoft.Maui.Controls.Application.Current!.Dispatcher.Dispatch(async () =>
            {
                NotificationExtended notification = new NotificationExtended(_notification);

                switch (notification.Type)
                {
                    case NotificationType.NEWS:
                        // The news page opens modally inside its own NavigationPage, and the push
                        // task is discarded rather than awaited.
                        _ = _navigationPage.Navigation.PushModalAsync(new NavigationPage(new Views.NewsDetailPage(notification.IdNews)) { BarBackgroundColor = Color.FromArgb("#0071b9") });
                        break;
                    case NotificationType.GROUP_OF_PATIENTS:
                        // The group page is built from the notification's Subtitle and IdGroup,
                        // and its Title and Url are wrapped as the page content.
                        _ = _navigationPage.PushAsync(Classes.Utils.PageFactory.CreateGroupDetailsPage(notification.Subtitle, notification.IdGroup, new ContentExtended(new Content
                        {
                            Title = notification.Title,
                            Subtitle = string.Empty,
                            Link = notification.Url
                        })));
                        break;
                    // The four appointment types share one rule. Logged in and locked goes through
                    // the lock screen, logged in and unlocked opens the appointment modal
                    // directly, and otherwise the user is sent to the sign-in page with a message.
                    case NotificationType.NEW_APPOINTMENT:                        
                        if (userIsLoggedIn == true && appIsLocked == true)
                        {
                            this.OpenLockedAppointmentView(notification.IdAppointment!, _navigationPage);
                        }
                        else if (userIsLoggedIn == true)
                        {
                            this.OpenAppointmentView(notification.IdAppointment!, _navigationPage);
                        }
                        else
                        {                            
                           await this.OpenSignInViewWithMessage(_navigationPage, "Cal que estigui autentificat per a poder accedir a la fitxa de la cita.");
                        }
                        break;
                    case NotificationType.CHANGE_APPOINTMENT_DATE:
                        if (userIsLoggedIn == true && appIsLocked == true)
                        {
                            this.OpenLockedAppointmentView(notification.IdAppointment!, _navigationPage);
                        }
                        else if (userIsLoggedIn == true)
                        {
                            this.OpenAppointmentView(notification.IdAppointment!, _navigationPage);
                        }
                        else
                        {
                            await this.OpenSignInViewWithMessage(_navigationPage,  "Cal que estigui autentificat per a poder accedir a la fitxa de la cita.");
                        }
                        break;
                    case NotificationType.CANCELED_APPOINTMENT:
                        if (userIsLoggedIn == true && appIsLocked == true)
                        {
                            this.OpenLockedAppointmentView(notification.IdAppointment!, _navigationPage);
                        }
                        else if (userIsLoggedIn == true)
                        {
                            this.OpenAppointmentView(notification.IdAppointment!, _navigationPage);
                        }
                        else
                        {
                            await this.OpenSignInViewWithMessage(_navigationPage, "Cal que estigui autentificat per a poder accedir a la fitxa de la cita.");
                        }
                        break;
                    case NotificationType.APPOINTMENT:
                        if (userIsLoggedIn == true && appIsLocked == true)
                        {
                            this.OpenLockedAppointmentView(notification.IdAppointment!, _navigationPage);
                        }
                        else if (userIsLoggedIn == true)
                        {
                            this.OpenAppointmentView(notification.IdAppointment!, _navigationPage);
                        }
                        else
                        {
                            await this.OpenSignInViewWithMessage(_navigationPage, "Cal que estigui autentificat per a poder accedir a la fitxa de la cita.");
                        }
                        break;
                    // Waiting-room notifications skip the login check: unless the app is both
                    // logged in and locked, the waiting-room modal opens directly.
                    case NotificationType.WAITING_ROOM:
                        if (userIsLoggedIn == true && appIsLocked == true)
                        {
                            this.OpenLockedWaitingRoomView(notification.IdAppointment!, _navigationPage);
                        }
                        else
                        {
                            this.OpenWaitingRoomView(notification.IdAppointment!, _navigationPage);
                        }
                        break;
                }

                // This runs after the switch for every type, including types the switch does not
                // handle. On the lock-screen path it runs before the user has unlocked, and it is
                // not awaited.
                _ = this.MarkNotificationAsRead(notification.Id);
            });
        }

        /// <summary>
        /// Resets the stack to its root, pushes the personal-space page from PageFactory, and only
        /// then shows the alert so that it appears over that page.
        /// </summary>
        private async Task OpenSignInViewWithMessage(NavigationPage _navigationPage, string _message)
        {
            await _navigationPage.PopToRootAsync();
            await _navigationPage.PushAsync(Classes.Utils.PageFactory.CreateMySpacePage(false, null, false));
            await UserDialogs.Instance.AlertAsync(_message);
        }

        /// <summary>
        /// Asks the lock screen, through a LockScreen message, to prompt for unlocking. After an
        /// unlock, the callback opens the waiting room using the ReferenceId and NavigationPage
        /// from its args.
        /// </summary>
        private void OpenLockedWaitingRoomView(string referenceId, NavigationPage _navigationPage)
        {
            Microsoft.Maui.Controls.Application.Current!.Dispatcher.Dispatch(() =>
            {
                LockScreenWithSelectedSectionPageData lockScreenWithSelectedSectionData = new LockScreenWithSelectedSectionPageData
                {
                    SectionId = SectionIdentificator.NONE,
                    IsCancelable = true,
                    ReferenceId = referenceId,
                    OnUnlockCallback = OnUnlockCallbackWaitingRoomEventHandler,
                    NavigationPage = _navigationPage
                };

                MessagingCenter.Instance.Send(this, "LockScreen", lockScreenWithSelectedSectionData);
            });
        }

        /// <summary>
        /// Follows the same lock-screen flow for appointments, passing AppointmentId and routing
        /// the unlock to OnUnlockCallbackEventHandler.
        /// </summary>
        private void OpenLockedAppointmentView(string AppointmentId, NavigationPage _navigationPage)
        {
            Microsoft.Maui.Controls.Application.Current!.Dispatcher.Dispatch(() =>
            {
                LockScreenWithSelectedSectionPageData lockScreenWithSelectedSectionData = new LockScreenWithSelectedSectionPageData
                {
                    SectionId = SectionIdentificator.NONE,
                    IsCancelable = true,
                    AppointmentId = AppointmentId,
                    OnUnlockCallback = OnUnlockCallbackEventHandler,
                    NavigationPage = _navigationPage
                };

                MessagingCenter.Instance.Send(this, "LockScreen", lockScreenWithSelectedSectionData);
            });
        }

        private void OnUnlockCallbackWaitingRoomEventHandler(object? sender, Views.OnUnlockCallbackEventArgs args)
        {
            this.OpenWaitingRoomView(args.ReferenceId, args.NavigationPage);
        }

        private void OpenWaitingRoomView(string _referenceId, NavigationPage _navigationPage)
        {
            Microsoft.Maui.Controls.Application.Current!.Dispatcher.Dispatch(async () =>
            {
                // The short delay lets a preceding push or unlock finish, so that CurrentPage is
                // the page expected. The cast throws if the current page is not a
                // ZenratoContentPage.
                await Task.Delay(300);
                var contentPage = (Views.Shared.ZenratoContentPage)_navigationPage.CurrentPage;
                contentPage.ShowWaitingRoomDetailsModal(_referenceId, true);
            });
        }

        private void OnUnlockCallbackEventHandler(object? sender, Views.OnUnlockCallbackEventArgs args)
        {
            this.OpenAppointmentView(args.AppointmentId, args.NavigationPage);
        }

        /// <summary>
        /// Works like OpenWaitingRoomView, with the same delay and the same cast of the current
        /// page, but opens the appointment details modal for the given id.
        /// </summary>
        private void OpenAppointmentView(string _appointmentId, NavigationPage _navigationPage)
        {
            Microsoft.Maui.Controls.Application.Current!.Dispatcher.Dispatch(async () =>
            {
                await Task.Delay(300);
                var contentPage = (Views.Shared.ZenratoContentPage)_navigationPage.CurrentPage;
                contentPage.ShowAppointmentDetailsModal(_appointmentId, true);
            });
        }

        /// <summary>
        /// A notification id may exist in either list, and each list that holds it is updated. The
        /// local store marks it and its unread count is reread, while the server copy is marked and
        /// posted to the server. List views are then redrawn and the badges recounted.
        /// </summary>
        public async Task MarkNotificationAsRead(string _id)
        {
            if (this.ListHaveNotificationWithId(this.NotificationsStoredInDevice, _id))
            {
                this.notificationsPersistentDataStore.MarkNotificationAsRead(_id);
                this.UnreadLocalNotificationsCount = this.notificationsPersistentDataStore.GetUnreadNotificationsCount();
            }

            if (this.ListHaveNotificationWithId(this.NotificationsStoredInServer, _id))
            {
                await this.MarkNotificationStoredInServerAsRead(_id);
            }

            this.RedrawNotificationsListViews();
            await this.UpdateNotificationsBadgeCount();
        }

        /// <summary>
        /// Clears IsUnread on every entry with the id and counts the unread entries that remain.
        /// For example, with three server notifications of which two are unread, the target
        /// included, the new count is 1. The count is stored only after the server POST has
        /// finished.
        /// </summary>
        private async Task MarkNotificationStoredInServerAsRead(string _id)
        {
            int unreadCount = 0;
            foreach (Models.Notification notification in this.NotificationsStoredInServer)
            {
                if (notification.Id == _id)
                {
                    notification.IsUnread = false;
                }
                else if (notification.IsUnread == true)
                {
                    unreadCount++;
                }
            }

            MarkNotificationAsReadRequest request = new MarkNotificationAsReadRequest
            {
                Id = _id,
                UserId = this.secureStorageService.GetValue("uid")
            };

            string strPayload = JsonSerializer.Serialize(request);

            await this.http.PostContentToURL($"/notification/device/{this.UUID}/markAsRead", strPayload);

            this.UnreadServerNotificationsCount = unreadCount;
            await this.UpdateNotificationsBadgeCount();
        }

        private bool ListHaveNotificationWithId(List<Models.Notification> _list, string _id)
        {
            foreach (Models.Notification notification in _list)
            {
                if (notification.Id == _id) { return true; }
            }

            return false;
        }

        public async Task UpdateNotificationsBadgeCount(bool updateRemote = true)
        {
            // Recounts by running GetNotifications for its side effects, the local count and the
            // badge messages, and discards the list it returns.
            this.GetNotifications();
        }

        public void ReloadNotificationsListViews()
        {
            MessagingCenter.Instance.Send(this, "ReloadNotificationsList");
        }

        public void RedrawNotificationsListViews()
        {
            MessagingCenter.Instance.Send(this, "RedrawNotificationsList");
        }

        /// <summary>
        /// A notification without an appointment id is stored locally as already read. One with an
        /// appointment id is not stored here; it triggers a reload of the server list instead.
        /// </summary>
        public async Task AddNotification(Models.Notification _notification)
        {
            if (_notification.IdAppointment == null)
            {
                _notification.IsUnread = false;
                this.notificationsPersistentDataStore.Add(_notification);
            }
            else
            {
                await this.LoadNotificationsStoredInServer();
            }
            this.ReloadNotificationsListViews();
            await this.UpdateNotificationsBadgeCount();
        }

        /// <summary>
        /// Runs on the UI thread and empties both lists and the server unread count. The local
        /// count is then refreshed from the store during the recount that GetNotifications
        /// performs.
        /// </summary>
        public void Clear(bool updateRemote = true)
        {
            Microsoft.Maui.Controls.Application.Current!.Dispatcher.Dispatch(() =>
            {
                this.NotificationsStoredInDevice.Clear();
                this.NotificationsStoredInServer.Clear();
                this.UnreadServerNotificationsCount = 0;

                _ = this.UpdateNotificationsBadgeCount(updateRemote);
            });
        }

        public async Task<DefaultResponse?> SubscribeDeviceToZenratoNews()
        {
            // The flag in secure storage is written before the request, so it reads "true" even
            // when the server call returns null.
            this.secureStorageService.SetValue("subscribed_to_news", "true");
            return await this.SubscribeToTopic("news");
        }

        public async Task<DefaultResponse?> UnsubscribeDeviceToZenratoNews()
        {
            this.secureStorageService.SetValue("subscribed_to_news", "false");
            return await this.UnsubscribeFromTopic("news");
        }

        public async Task<DefaultResponse?> SubscribeDeviceToZenratoEvents()
        {
            this.secureStorageService.SetValue("subscribed_to_events", "true");
            return await this.SubscribeToTopic("events");
        }

        public async Task<DefaultResponse?> UnsubscribeDeviceToZenratoEvents()
        {
            this.secureStorageService.SetValue("subscribed_to_events", "false");
            return await this.UnsubscribeFromTopic("events");
        }

        /// <summary>
        /// Returns true only when a response arrives, deserializes, and has both Valid and
        /// IsSubscribed true. No response gives false.
        /// </summary>
        public async Task<bool> DeviceIsSubscribedToTopic(string topic)
        {
            IsSubscribedToTopicRequest request = new IsSubscribedToTopicRequest
            {
                Topic = topic,
            };

            string strPayload = JsonSerializer.Serialize(request);

            string? responseStr = await this.http.PostContentToURL($"/notification/device/{this.UUID}/isSubscribed", strPayload);
            if (responseStr == null) { return false; }

            IsSubscribedToTopicResponse? response = JsonSerializer.Deserialize<IsSubscribedToTopicResponse>(responseStr, Classes.Utils.JsonDefaults.CaseInsensitive);

            return response is { Valid: true, IsSubscribed: true };
        }

        /// <summary>
        /// Subscribes in two places: the Firebase Cloud Messaging client on the device, whose task
        /// is not awaited, and the server for this device. Returns null when the POST gives back no
        /// body.
        /// </summary>
        public async Task<DefaultResponse?> SubscribeToTopic(string topic)
        {
            // Subscribe to the topic (locally, from the device).
            CrossFirebaseCloudMessaging.Current.SubscribeToTopicAsync(topic);

            // Subscribe to the topic (remotely, from the server).
            SubscribeToTopicRequest request = new SubscribeToTopicRequest
            {
                Topic = topic
            };

            string strPayload = JsonSerializer.Serialize(request);

            string? responseStr = await this.http.PostContentToURL($"/notification/device/{this.UUID}/subscribe", strPayload);
            if (responseStr == null) { return null; }
            return JsonSerializer.Deserialize<DefaultResponse>(responseStr, Classes.Utils.JsonDefaults.CaseInsensitive);
        }

        /// <summary>
        /// If device is subscribed to topics, restores those subscriptions.
        /// This method is useful to restore subscriptions in case of
        /// device reinstallation.
        /// </summary>
        public async Task RestoreSubscriptions()
        {
            // First, If device is already subscribed to topics, try to restore
            // subscriptions to handle the scenario where
            // the user uninstalled and then reinstalled the app
            // and thus the subscriptions were not destroyed in local.
            if (this.secureStorageService.HasKey("subscriptions"))
            {
                // The stored value is a JSON array of topic names, which GetSubscribedTopics
                // writes.
                string subscriptionsStr = this.secureStorageService.GetValue("subscriptions");
                List<string>? topics = JsonSerializer.Deserialize<List<string>>(subscriptionsStr, Classes.Utils.JsonDefaults.CaseInsensitive);

                RestoreSubscriptionsRequest request = new RestoreSubscriptionsRequest
                {
                    Topics = topics!
                };

                string strPayload = JsonSerializer.Serialize(request);
                await this.http.PostContentToURL($"/notification/device/{this.UUID}/restoreSubscriptions", strPayload);

                // The group tag set is rebuilt from scratch: it is cleared here and then filled
                // with every restored topic.
                Classes.Utils.ServiceHelper.Get<GroupSubscriptionsClientService>().SubscribedGroupTags.Clear();
                foreach (string topic in topics!)
                {
                    // Each topic is unsubscribed and then resubscribed on the device, so the local
                    // Firebase subscription is renewed. Neither task is awaited.
                    CrossFirebaseCloudMessaging.Current.UnsubscribeFromTopicAsync(topic);
                    CrossFirebaseCloudMessaging.Current.SubscribeToTopicAsync(topic);

                    // Also, update the local services so the corresponding
                    // markers are displayed right away on UI views (e.g.: group page).
                    Classes.Utils.ServiceHelper.Get<GroupSubscriptionsClientService>().SubscribedGroupTags.Add(topic);
                }
            }
        }

        /// <summary>
        /// Acts only when no token is stored or the given token differs, and a null token is then
        /// ignored. The new token is saved before the POST, after which the topics are fetched from
        /// the server and resubscribed on the device.
        /// </summary>
        public async Task UpdateDeviceNotificationsTokenIfNeeded(string notificationsToken)
        {
            if (!this.secureStorageService.HasKey("notificationsToken") || this.secureStorageService.GetValue("notificationsToken") != notificationsToken)
            {
                if (notificationsToken != null)
                {
                    this.secureStorageService.SetValue("notificationsToken", notificationsToken);

                    UpdateNotificationsTokenRequest request = new UpdateNotificationsTokenRequest
                    {
                        Token = notificationsToken
                    };

                    string strPayload = JsonSerializer.Serialize(request);
                    await this.http.PostContentToURL($"/notification/device/{this.UUID}/updateNotificationsToken", strPayload);

                    // Restore the subscriptions for the device from the server
                    await this.RefreshSubscriptions();
                }
            }
        }

        /// <summary>
        /// Resends the stored token whether or not it has changed; nothing is sent when no token is
        /// stored.
        /// </summary>
        public async Task SendSavedNotificationsTokenToServer()
        {
            if (this.secureStorageService.HasKey("notificationsToken"))
            {
                UpdateNotificationsTokenRequest request = new UpdateNotificationsTokenRequest
                {
                    Token = this.secureStorageService.GetValue("notificationsToken")
                };

                string strPayload = JsonSerializer.Serialize(request);
                await this.http.PostContentToURL($"/notification/device/{this.UUID}/updateNotificationsToken", strPayload);
            }
        }

        /// <summary>
        /// Takes the server's topic list, which GetSubscribedTopics also saves, and renews each
        /// topic on the device. A null list, meaning no response, does nothing.
        /// </summary>
        private async Task RefreshSubscriptions()
        {
            List<string>? topics = await this.GetSubscribedTopics();
            if (topics != null)
            {
                foreach (string topic in topics)
                {
                    CrossFirebaseCloudMessaging.Current.UnsubscribeFromTopicAsync(topic);
                    CrossFirebaseCloudMessaging.Current.SubscribeToTopicAsync(topic);
                }
            }
        }

        /// <summary>
        /// Mirrors SubscribeToTopic: it unsubscribes on the device without awaiting and then on the
        /// server. Returns null when no body comes back.
        /// </summary>
        public async Task<DefaultResponse?> UnsubscribeFromTopic(string topic)
        {
            // Unsubscribe from the topic (locally, from the device).
            CrossFirebaseCloudMessaging.Current.UnsubscribeFromTopicAsync(topic);

            // Unsubscribe from the topic (remotely, from the server).
            UnsubscribeFromTopicRequest request = new UnsubscribeFromTopicRequest
            {
                Topic = topic
            };

            string strPayload = JsonSerializer.Serialize(request);

            string? responseStr = await this.http.PostContentToURL($"/notification/device/{this.UUID}/unsubscribe", strPayload);
            if (responseStr == null) { return null; }
            return JsonSerializer.Deserialize<DefaultResponse>(responseStr, Classes.Utils.JsonDefaults.CaseInsensitive);
        }

        /// <summary>
        /// Returns null when the POST gives back no body, an empty list when the response is not
        /// Valid, and the topics otherwise. Only a Valid response overwrites the stored
        /// subscriptions.
        /// </summary>
        public async Task<List<string>?> GetSubscribedTopics()
        {
            string? responseStr = await this.http.PostContentToURL($"/notification/device/{this.UUID}/subscriptions", "{}");
            if (responseStr == null) { return null; }
            GetSubscribedTopicsResponse? response = JsonSerializer.Deserialize<GetSubscribedTopicsResponse>(responseStr, Classes.Utils.JsonDefaults.CaseInsensitive);

            // Store the subscriptions if the response is valid.
            if (response!.Valid == true)
            {
                this.secureStorageService.SetValue("subscriptions", JsonSerializer.Serialize(response.Topics));
            }

            return response!.Valid == true ? response.Topics : [];
        }

        /// <summary>
        /// Unlike LoadNotificationsStoredInServer, this checks uid, jwt and main_patient but not
        /// pin. Missing credentials, no response body, or a response that is not Valid each give an
        /// empty list with a count of 0.
        /// </summary>
        private async Task<(List<Models.Notification>, int)> GetMainPatientNotificationsFromServer()
        {
            if (this.secureStorageService.HasKey("uid") == false || this.secureStorageService.HasKey("jwt") == false || this.secureStorageService.HasKey("main_patient") == false)
            {
                return (new List<Models.Notification>(), 0);
            }

            GetPatientNotificationsRequest request = new GetPatientNotificationsRequest
            {
                UserId = this.secureStorageService.GetValue("uid")
            };

            string strPayload = JsonSerializer.Serialize(request);

            string? responseStr = await this.http.PostContentToURL($"/notification/device/{this.UUID}/notifications", strPayload);
            if (responseStr == null) { return (new List<Models.Notification>(), 0); }
            GetPatientNotificationsResponse? response = JsonSerializer.Deserialize<GetPatientNotificationsResponse>(responseStr, Classes.Utils.JsonDefaults.CaseInsensitive);

            return response!.Valid is true ? (response.Notifications, response.UnreadNotifications) : (new List<Models.Notification>(), 0);
        }
        /// <summary>
        /// Sets a toolbar item's badge from the current counts, on the UI thread.
        /// </summary>
        public void UpdateToolbarItemBadge(Microsoft.Maui.Controls.Page page, ToolbarItem item)
        {
            Microsoft.Maui.Controls.Application.Current!.Dispatcher.Dispatch(() =>
            {
                // The badge shows the server and local unread counts together, and is transparent
                // when both are 0.
                string unreadCount = (this.UnreadServerNotificationsCount + this.UnreadLocalNotificationsCount).ToString();
                Color textColor = unreadCount == "0" ? Microsoft.Maui.Graphics.Colors.Transparent : Microsoft.Maui.Graphics.Colors.White;
                Color backgroundColor = unreadCount == "0" ? Microsoft.Maui.Graphics.Colors.Transparent : Microsoft.Maui.Graphics.Colors.Red;

                this.toolbarItemBadgeService.SetBadge(page, item, unreadCount, backgroundColor, textColor, true, 12.5f);
            });
        }

    }
}
