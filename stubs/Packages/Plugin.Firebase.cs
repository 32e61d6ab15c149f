// Plain stand-in for the NuGet packages Plugin.Firebase (Bundled, Auth, CloudMessaging,
// DynamicLinks), which the registry does not serve. Only the members that the app calls, plus the
// few statics the device stand-in uses to play Firebase: cloud messaging works after
// CrossFirebase.Initialize with cloud messaging enabled, which gives the device its token; a push
// arrives through FirebaseCloudMessagingImplementation.DeliverPush, and a tap on a shown push comes
// back to the activity as an intent (CreateTapIntent) that OnNewIntent turns into NotificationTapped.
using Plugin.Firebase.Bundled.Shared;
using Plugin.Firebase.CloudMessaging;

namespace Plugin.Firebase.Bundled.Shared
{
    /// <summary>
    /// Which Firebase features the app turns on.
    /// </summary>
    public class CrossFirebaseSettings
    {
        public CrossFirebaseSettings(
            bool isAnalyticsEnabled = false,
            bool isAuthEnabled = false,
            bool isCloudMessagingEnabled = false,
            bool isCrashlyticsEnabled = false,
            bool isFirestoreEnabled = false,
            bool isPerformanceEnabled = false,
            bool isRealtimeDatabaseEnabled = false,
            bool isRemoteConfigEnabled = false,
            bool isStorageEnabled = false,
            string googleClientId = null)
        {
            IsAnalyticsEnabled = isAnalyticsEnabled;
            IsAuthEnabled = isAuthEnabled;
            IsCloudMessagingEnabled = isCloudMessagingEnabled;
            IsCrashlyticsEnabled = isCrashlyticsEnabled;
            IsFirestoreEnabled = isFirestoreEnabled;
            IsPerformanceEnabled = isPerformanceEnabled;
            IsRealtimeDatabaseEnabled = isRealtimeDatabaseEnabled;
            IsRemoteConfigEnabled = isRemoteConfigEnabled;
            IsStorageEnabled = isStorageEnabled;
            GoogleClientId = googleClientId;
        }

        public bool IsAnalyticsEnabled { get; }
        public bool IsAuthEnabled { get; }
        public bool IsCloudMessagingEnabled { get; }
        public bool IsCrashlyticsEnabled { get; }
        public bool IsFirestoreEnabled { get; }
        public bool IsPerformanceEnabled { get; }
        public bool IsRealtimeDatabaseEnabled { get; }
        public bool IsRemoteConfigEnabled { get; }
        public bool IsStorageEnabled { get; }
        public string GoogleClientId { get; }
    }
}

namespace Plugin.Firebase.Bundled.Platforms.Android
{
    public static class CrossFirebase
    {
        /// <summary>
        /// The settings of the last Initialize, null before it.
        /// </summary>
        public static CrossFirebaseSettings Settings { get; private set; }

        public static void Initialize(global::Android.App.Activity activity, CrossFirebaseSettings settings)
        {
            ArgumentNullException.ThrowIfNull(activity);
            ArgumentNullException.ThrowIfNull(settings);

            Settings = settings;
            if (settings.IsCloudMessagingEnabled)
            {
                FirebaseCloudMessagingImplementation.Instance.Start();
            }
        }
    }
}

namespace Plugin.Firebase.Auth
{
    public interface IFirebaseAuth
    {
    }

    public static class CrossFirebaseAuth
    {
        static readonly IFirebaseAuth current = new FirebaseAuthImplementation();

        public static IFirebaseAuth Current
        {
            get { return current; }
        }

        sealed class FirebaseAuthImplementation : IFirebaseAuth
        {
        }
    }
}

namespace Plugin.Firebase.DynamicLinks
{
    public static class FirebaseDynamicLinksImplementation
    {
        /// <summary>
        /// The app has no dynamic links, so there is nothing to handle in the intent.
        /// </summary>
        public static Task HandleDynamicLinkAsync(global::Android.Content.Intent intent)
        {
            return Task.CompletedTask;
        }
    }
}

namespace Plugin.Firebase.CloudMessaging
{
    public class FCMNotification
    {
        public string Title { get; set; }
        public string Body { get; set; }
        public IDictionary<string, string> Data { get; set; } = new Dictionary<string, string>();
    }

    public class FCMTokenChangedEventArgs : EventArgs
    {
        public FCMTokenChangedEventArgs(string token)
        {
            Token = token;
        }

        public string Token { get; }
    }

    public class FCMNotificationReceivedEventArgs : EventArgs
    {
        public FCMNotificationReceivedEventArgs(FCMNotification notification)
        {
            Notification = notification;
        }

        public FCMNotification Notification { get; }
    }

    public class FCMNotificationTappedEventArgs : EventArgs
    {
        public FCMNotificationTappedEventArgs(FCMNotification notification)
        {
            Notification = notification;
        }

        public FCMNotification Notification { get; }
    }

    public interface IFirebaseCloudMessaging
    {
        event EventHandler<FCMTokenChangedEventArgs> TokenChanged;
        event EventHandler<FCMNotificationReceivedEventArgs> NotificationReceived;
        event EventHandler<FCMNotificationTappedEventArgs> NotificationTapped;

        Task<string> GetTokenAsync();
        Task SubscribeToTopicAsync(string topic);
        Task UnsubscribeFromTopicAsync(string topic);
    }

    public static class CrossFirebaseCloudMessaging
    {
        public static IFirebaseCloudMessaging Current
        {
            get { return FirebaseCloudMessagingImplementation.Instance; }
        }
    }

    public sealed class FirebaseCloudMessagingImplementation : IFirebaseCloudMessaging
    {
        // Keys of the extras of the intent that a tap on a shown push gives the activity.
        public const string ExtraMessageId = "google.message_id";
        public const string ExtraTitle = "gcm.notification.title";
        public const string ExtraBody = "gcm.notification.body";

        internal static FirebaseCloudMessagingImplementation Instance = new FirebaseCloudMessagingImplementation();

        static FirebaseCloudMessagingImplementation()
        {
            global::Microsoft.Maui.AndroidLauncher.NewProcess += () => Instance = new FirebaseCloudMessagingImplementation();
        }

        readonly object gate = new object();
        readonly HashSet<string> topics = new HashSet<string>();
        EventHandler<FCMNotificationTappedEventArgs> notificationTapped;
        FCMNotification pendingTappedNotification;
        string token;

        FirebaseCloudMessagingImplementation()
        {
        }

        /// <summary>
        /// The notification channel that shown pushes are posted on.
        /// </summary>
        public static string ChannelId { get; set; }

        /// <summary>
        /// The device's token, null until cloud messaging is initialized.
        /// </summary>
        public static string Token
        {
            get
            {
                lock (Instance.gate)
                {
                    return Instance.token;
                }
            }
        }

        /// <summary>
        /// The topics the device is subscribed to.
        /// </summary>
        public static IReadOnlySet<string> SubscribedTopics
        {
            get
            {
                lock (Instance.gate)
                {
                    return new HashSet<string>(Instance.topics);
                }
            }
        }

        public event EventHandler<FCMTokenChangedEventArgs> TokenChanged;
        public event EventHandler<FCMNotificationReceivedEventArgs> NotificationReceived;

        /// <summary>
        /// A tap that came before anyone listened (the push that launched the app) is raised to the
        /// first handler added.
        /// </summary>
        public event EventHandler<FCMNotificationTappedEventArgs> NotificationTapped
        {
            add
            {
                FCMNotification pending;
                lock (gate)
                {
                    notificationTapped += value;
                    pending = pendingTappedNotification;
                    pendingTappedNotification = null;
                }

                if (pending != null)
                {
                    value(this, new FCMNotificationTappedEventArgs(pending));
                }
            }
            remove
            {
                lock (gate)
                {
                    notificationTapped -= value;
                }
            }
        }

        /// <summary>
        /// A push arrives while the app runs: raises NotificationReceived. Returns false (nothing
        /// delivered) while cloud messaging is not initialized, as the device has no token then.
        /// </summary>
        public static bool DeliverPush(FCMNotification notification)
        {
            ArgumentNullException.ThrowIfNull(notification);
            if (Token == null)
            {
                return false;
            }

            Instance.NotificationReceived?.Invoke(Instance, new FCMNotificationReceivedEventArgs(notification));
            return true;
        }

        /// <summary>
        /// The intent that the activity gets when the user taps the shown push.
        /// </summary>
        public static global::Android.Content.Intent CreateTapIntent(FCMNotification notification)
        {
            ArgumentNullException.ThrowIfNull(notification);

            var intent = new global::Android.Content.Intent();
            intent.PutExtra(ExtraMessageId, Guid.NewGuid().ToString("N"));
            if (notification.Title != null)
            {
                intent.PutExtra(ExtraTitle, notification.Title);
            }
            if (notification.Body != null)
            {
                intent.PutExtra(ExtraBody, notification.Body);
            }
            if (notification.Data != null)
            {
                foreach (KeyValuePair<string, string> pair in notification.Data)
                {
                    intent.PutExtra(pair.Key, pair.Value);
                }
            }

            return intent;
        }

        /// <summary>
        /// If the intent comes from a tap on a push, raises NotificationTapped with the push.
        /// </summary>
        public static void OnNewIntent(global::Android.Content.Intent intent)
        {
            if (intent == null || intent.GetStringExtra(ExtraMessageId) == null)
            {
                return;
            }

            var notification = new FCMNotification
            {
                Title = intent.GetStringExtra(ExtraTitle),
                Body = intent.GetStringExtra(ExtraBody)
            };
            foreach (KeyValuePair<string, string> pair in intent.Extras)
            {
                if (!pair.Key.StartsWith("google.", StringComparison.Ordinal) && !pair.Key.StartsWith("gcm.", StringComparison.Ordinal))
                {
                    notification.Data[pair.Key] = pair.Value;
                }
            }

            EventHandler<FCMNotificationTappedEventArgs> handler;
            lock (Instance.gate)
            {
                handler = Instance.notificationTapped;
                if (handler == null)
                {
                    Instance.pendingTappedNotification = notification;
                }
            }

            handler?.Invoke(Instance, new FCMNotificationTappedEventArgs(notification));
        }

        // Failures (no token yet, a bad topic) come back in the task, as the app does not always
        // await these calls.
        public Task<string> GetTokenAsync()
        {
            string current = Token;
            if (current == null)
            {
                return Task.FromException<string>(NotInitialized());
            }

            return Task.FromResult(current);
        }

        public Task SubscribeToTopicAsync(string topic)
        {
            return ChangeTopics(topic, true);
        }

        public Task UnsubscribeFromTopicAsync(string topic)
        {
            return ChangeTopics(topic, false);
        }

        Task ChangeTopics(string topic, bool subscribe)
        {
            if (string.IsNullOrEmpty(topic))
            {
                return Task.FromException(new ArgumentException("The topic is empty.", nameof(topic)));
            }

            lock (gate)
            {
                if (token == null)
                {
                    return Task.FromException(NotInitialized());
                }

                if (subscribe)
                {
                    topics.Add(topic);
                }
                else
                {
                    topics.Remove(topic);
                }
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Called by CrossFirebase.Initialize with cloud messaging enabled: the device gets its
        /// token the first time.
        /// </summary>
        internal void Start()
        {
            string newToken;
            lock (gate)
            {
                if (token != null)
                {
                    return;
                }
                token = newToken = Guid.NewGuid().ToString("N") + ":" + Guid.NewGuid().ToString("N");
            }

            TokenChanged?.Invoke(this, new FCMTokenChangedEventArgs(newToken));
        }

        static Exception NotInitialized()
        {
            return new InvalidOperationException("Firebase cloud messaging is not initialized: call CrossFirebase.Initialize with isCloudMessagingEnabled.");
        }
    }
}
