// Plain stand-in for the Android platform (the Android.*, AndroidX.* and Google.Android.* types that
// MainActivity, Droid/, Resource.Designer.cs and ShadowEffect use). There is no Android here: the
// views and the activity are plain objects that the device stand-in (stubs/Device) drives.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.Views;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public Android.Content.PM.LaunchMode LaunchMode { get; set; }
        public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
    }

    public class Application : Context
    {
    }

    public class Activity : Context
    {
        readonly Dictionary<int, View> views = new Dictionary<int, View>();

        public Activity()
        {
            Window = new Window(this);
        }

        public Intent Intent { get; set; } = new Intent();
        public Android.Content.Res.Resources.Theme Theme { get; } = new Android.Content.Res.Resources.Theme();
        public Window Window { get; }

        /// <summary>The permissions that the user has granted (the device answers the requests).</summary>
        public HashSet<string> GrantedPermissions { get; } = new HashSet<string>();

        public T FindViewById<T>(int id) where T : View
        {
            return Window.DecorView.FindViewById(id) as T;
        }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        /// <summary>
        /// Replaces Intent here, whereas Android's onNewIntent leaves getIntent() returning the
        /// original intent unless setIntent is called.
        /// </summary>
        protected virtual void OnNewIntent(Intent intent)
        {
            Intent = intent;
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
        {
        }
    }

    public enum NotificationImportance
    {
        None = 0,
        Min = 1,
        Low = 2,
        Default = 3,
        High = 4,
    }

    public class NotificationChannel
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
            Name = name;
            Importance = importance;
        }

        public string Id { get; }
        public string Name { get; }
        public NotificationImportance Importance { get; }
    }

    public class NotificationManager
    {
        public List<NotificationChannel> Channels { get; } = new List<NotificationChannel>();

        public void CreateNotificationChannel(NotificationChannel channel)
        {
            // A channel whose id is already listed is ignored here, whereas Android updates the
            // name of the existing channel.
            if (!Channels.Exists(c => c.Id == channel.Id))
                Channels.Add(channel);
        }
    }
}

namespace Android.Content
{
    public class Context
    {
        public const string NotificationService = "notification";

        readonly Dictionary<string, object> services = new Dictionary<string, object>();

        public string PackageName { get; set; } = "com.norvatec.app";

        public object GetSystemService(string name)
        {
            // Only the notification service exists here, and any other name gives null, unlike
            // Android, which returns its other system services.
            if (!services.TryGetValue(name, out var service) && name == NotificationService)
                services[name] = service = new Android.App.NotificationManager();
            return service;
        }
    }

    public class Intent
    {
        public string Action { get; set; }
        public Dictionary<string, string> Extras { get; } = new Dictionary<string, string>();

        public Intent PutExtra(string name, string value)
        {
            Extras[name] = value;
            return this;
        }

        public string GetStringExtra(string name)
        {
            return Extras.TryGetValue(name, out var value) ? value : null;
        }
    }
}

namespace Android.Content.PM
{
    public enum LaunchMode
    {
        Multiple = 0,
        SingleTop = 1,
        SingleTask = 2,
        SingleInstance = 3,
    }

    [Flags]
    public enum ConfigChanges
    {
        Orientation = 128,
        ScreenLayout = 256,
        UiMode = 512,
        ScreenSize = 1024,
        SmallestScreenSize = 2048,
        Density = 4096,
    }

    public enum Permission
    {
        Denied = -1,
        Granted = 0,
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.Property)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }

    public enum JniHandleOwnership
    {
        DoNotTransfer = 0,
        TransferLocalRef = 1,
        TransferGlobalRef = 2,
    }
}

namespace Android.OS
{
    public class Bundle
    {
    }

    public enum BuildVersionCodes
    {
        O = 26,
        Tiramisu = 33,
        UpsideDownCake = 34,
    }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>The API level of the phone that the device stand-in plays.</summary>
            public static BuildVersionCodes SdkInt { get; set; } = BuildVersionCodes.UpsideDownCake;
        }
    }
}

namespace Android.Content.Res
{
    public class Resources
    {
        public class Theme
        {
            public List<int> AppliedStyles { get; } = new List<int>();

            /// <summary>
            /// Only records the style id and ignores force, whereas Android copies the style's
            /// attributes into the theme and uses force to decide whether they overwrite attributes
            /// already set.
            /// </summary>
            public void ApplyStyle(int resId, bool force)
            {
                AppliedStyles.Add(resId);
            }
        }
    }
}

namespace Android.Graphics
{
    public readonly struct Color
    {
        public Color(int argb)
        {
            ToArgb = argb;
        }

        public int ToArgb { get; }

        public static implicit operator int(Color color) => color.ToArgb;
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable
    {
    }
}

namespace Android.Util
{
    public static class Log
    {
        public static int Debug(string tag, string msg)
        {
            // Writes to standard error and returns 0, whereas Android writes to logcat and returns
            // the number of bytes written.
            Console.Error.WriteLine($"{tag}: {msg}");
            return 0;
        }
    }
}

namespace Android.Widget
{
    public class TextView : Android.Views.View
    {
        public TextView(Context context) : base(context)
        {
        }

        public string Text { get; set; }
    }
}

namespace Android.Views
{
    public class View
    {
        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }
        public int Id { get; set; }

        /// <summary>What is drawn over this view (a badge, for instance).</summary>
        public List<object> Overlays { get; } = new List<object>();

        public virtual View FindViewById(int id)
        {
            return Id == id ? this : null;
        }

        /// <summary>
        /// Always the view itself, since views here have no parent, whereas on Android it is the
        /// topmost ancestor.
        /// </summary>
        public View RootView => this;
    }

    public class ViewGroup : View
    {
        readonly List<View> children = new List<View>();

        public ViewGroup(Context context) : base(context)
        {
        }

        public int ChildCount => children.Count;

        public View GetChildAt(int index) => children[index];

        public void AddView(View child) => children.Add(child);

        public void RemoveAllViews() => children.Clear();

        public override View FindViewById(int id)
        {
            if (Id == id)
                return this;
            foreach (var child in children)
            {
                var found = child.FindViewById(id);
                if (found != null)
                    return found;
            }
            return null;
        }
    }

    public class Window
    {
        public Window(Context context)
        {
            DecorView = new ViewGroup(context);
        }

        public ViewGroup DecorView { get; }
    }

    public interface IMenuItem
    {
        int ItemId { get; }
        string TitleFormatted { get; }
    }

    public interface IMenu
    {
        int Size();
        IMenuItem GetItem(int index);
    }
}

namespace AndroidX.Core.App
{
    public static class ActivityCompat
    {
        /// <summary>Asks the user; the device stand-in grants what is asked.</summary>
        public static void RequestPermissions(Android.App.Activity activity, string[] permissions, int requestCode)
        {
            // Grants every permission and calls OnRequestPermissionsResult before returning,
            // whereas Android asks the user in a dialog and delivers the result later.
            var results = new Android.Content.PM.Permission[permissions.Length];
            for (int i = 0; i < permissions.Length; i++)
            {
                activity.GrantedPermissions.Add(permissions[i]);
                results[i] = Android.Content.PM.Permission.Granted;
            }
            activity.OnRequestPermissionsResult(requestCode, permissions, results);
        }
    }
}

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        public static Android.Content.PM.Permission CheckSelfPermission(Context context, string permission)
        {
            // Any context that is not an Activity gets Denied here, whereas Android checks the
            // app's grants whatever the context.
            return context is Android.App.Activity activity && activity.GrantedPermissions.Contains(permission)
                ? Android.Content.PM.Permission.Granted
                : Android.Content.PM.Permission.Denied;
        }
    }
}

namespace AndroidX.AppCompat.Widget
{
    public class Toolbar : ViewGroup
    {
        public Toolbar(Context context) : base(context)
        {
        }

        public virtual IMenu Menu { get; set; }
    }
}

namespace Google.Android.Material.Badge
{
    public class BadgeDrawable : global::Android.Graphics.Drawables.Drawable
    {
        public static BadgeDrawable Create(Context context) => new BadgeDrawable();

        public int Number { get; set; }
        public int BackgroundColor { get; set; }
        public int BadgeTextColor { get; set; }
        public int HorizontalOffset { get; set; }
        public int VerticalOffset { get; set; }
    }

    public static class BadgeUtils
    {
        public static void AttachBadgeDrawable(BadgeDrawable badgeDrawable, View anchor)
        {
            anchor.Overlays.RemoveAll(o => o is BadgeDrawable);
            anchor.Overlays.Add(badgeDrawable);
        }
    }
}

namespace _Microsoft.Android.Resource.Designer
{
    /// <summary>The resource ids that the Android build generates from the app's resources.</summary>
    public class ResourceConstant
    {
        public static class Style
        {
            public const int AppTheme = 0x7f0f0000;
            public const int Maui_SplashTheme = 0x7f0f0001;
        }
    }
}
