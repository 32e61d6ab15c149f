/*
 * Sets up the app's Android launcher activity. On launch it switches from the splash theme to the
 * app theme, passes the launching intent to the Firebase messaging and dynamic-link plugins,
 * creates a notification channel and asks for notification permission. The activity is single-top,
 * so later intents reach OnNewIntent and take the same HandleIntent path as the first one.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Runtime;
using Plugin.Firebase.CloudMessaging;
using Plugin.Firebase.DynamicLinks;
using AndroidX.Core.App;
using Android.OS;

namespace NorvaTec
{
    [Activity(Theme = "@style/Maui.SplashTheme", MainLauncher = true, LaunchMode = LaunchMode.SingleTop, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize | ConfigChanges.Density)]
    public class MainActivity : MauiAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            // The activity starts with the splash theme named in its attribute; the app theme is
            // applied before base.OnCreate builds the MAUI content, so that content is built with
            // the app theme rather than the splash theme.
            Theme?.ApplyStyle(Resource.Style.AppTheme, false);

            base.OnCreate(savedInstanceState);

            HandleIntent(Intent);

            CreateNotificationChannelIfNeeded();
            RequestPushNotificationsPermission();
        }

        private async void RequestPushNotificationsPermission()
        {
            // POST_NOTIFICATIONS is a runtime permission only from API 33, so on older versions
            // nothing is requested.
            if (OperatingSystem.IsAndroidVersionAtLeast(33))
            {
                if (AndroidX.Core.Content.ContextCompat.CheckSelfPermission(this, "android.permission.POST_NOTIFICATIONS") != Permission.Granted)
                {
                    // Request the missing permission directly from Android
                    ActivityCompat.RequestPermissions(this, new[] { "android.permission.POST_NOTIFICATIONS" }, 0);
                }
            }
        }

        void CreateNotificationChannel()
        {
            // The id is the package name plus ".general", so a package "com.x" gives
            // "com.x.general"; the messaging plugin is given this same id further down.
            var channelId = PackageName + ".general";

            var manager = (Android.App.NotificationManager)GetSystemService(NotificationService);
            var channel = new Android.App.NotificationChannel(channelId, "General", Android.App.NotificationImportance.Default);
            manager.CreateNotificationChannel(channel);

            FirebaseCloudMessagingImplementation.ChannelId = channelId;
        }

        void CreateNotificationChannelIfNeeded()
        {
            // Notification channels exist only from API 26, so below that no channel is made and
            // the plugin's ChannelId is left unset.
            if ((int)Build.VERSION.SdkInt >= 26)
                CreateNotificationChannel();
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        /// <summary>
        /// Both plugins inspect every intent, whether it started the activity or arrived later, so
        /// tapped notifications and dynamic links are picked up in both cases.
        /// </summary>
        static void HandleIntent(Intent intent)
        {
            FirebaseCloudMessagingImplementation.OnNewIntent(intent);
            FirebaseDynamicLinksImplementation.HandleDynamicLinkAsync(intent);
        }

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);

            HandleIntent(intent);
        }
    }
}
