// Plain stand-in for MAUI's Android layer: MauiApplication, MauiAppCompatActivity, the AddAndroid
// lifecycle events, Microsoft.Maui.Resource ids, and Color.ToPlatform().
// What the activity does at run time (the UI thread, the window, the handlers) is in Platform.cs.
using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.Maui.Hosting;
using Android.OS;
using Microsoft.Maui.LifecycleEvents;

namespace Microsoft.Maui
{
    /// <summary>The application object that Android creates first; it builds the MAUI app.</summary>
    public abstract class MauiApplication : Android.App.Application, IPlatformApplication
    {
        /// <summary>
        /// Handle and ownership are ignored, whereas on Android they tie the object to its Java
        /// peer.
        /// </summary>
        protected MauiApplication(IntPtr handle, Android.Runtime.JniHandleOwnership ownership)
        {
        }

        protected abstract MauiApp CreateMauiApp();

        public IServiceProvider Services { get; protected set; }
        public IApplication Application { get; protected set; }

        public virtual void OnCreate()
        {
            IPlatformApplication.Current = this;
            var mauiApp = CreateMauiApp();
            Services = mauiApp.Services;
            Application = Services.GetService(typeof(IApplication)) as IApplication;
        }
    }

    /// <summary>
    /// Overrides only OnCreate, whereas MAUI's activity also forwards OnNewIntent and its other
    /// callbacks to the registered lifecycle events, which are not raised here.
    /// </summary>
    public class MauiAppCompatActivity : Android.App.Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            var services = IPlatformApplication.Current.Services;
            var lifecycle = services.GetService(typeof(ILifecycleEventService)) as ILifecycleEventService;
            AndroidScreen.CreateWindow(services, this);
            lifecycle?.InvokeEvents<AndroidLifecycle.OnCreate>(nameof(AndroidLifecycle.OnCreate), del => del(this, savedInstanceState));
        }
    }

    /// <summary>
    /// Starts an app as Android does: its application object, then its main activity with the
    /// launch intent, on the UI thread; later intents reach the running activity.
    /// </summary>
    public static class AndroidLauncher
    {
        public static Android.App.Activity Activity { get; private set; }

        /// <summary>
        /// Raised when an app is launched again in this process: what a new process would not
        /// keep (the stand-ins' statics) is dropped.
        /// </summary>
        public static event Action NewProcess;

        public static async Task<Android.App.Activity> LaunchAsync(System.Reflection.Assembly app, string dataDirectory, Android.Content.Intent launchIntent = null)
        {
            if (Activity != null)
                NewProcess?.Invoke();
            MauiAndroidPlatform.InitEssentials(dataDirectory);
            AndroidScreen.StartUiThread();
            Microsoft.Maui.Controls.DependencyService.RegisterSingleton<Microsoft.Maui.Controls.Internals.IFontNamedSizeService>(new AndroidFontNamedSizes());
            var applicationType = app.GetTypes().First(t => typeof(MauiApplication).IsAssignableFrom(t) && !t.IsAbstract);
            var activityType = app.GetTypes().First(t => t.GetCustomAttribute<Android.App.ActivityAttribute>()?.MainLauncher == true);
            await AndroidScreen.UiThread.Run(() =>
            {
                var application = (MauiApplication)Activator.CreateInstance(applicationType, IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer);
                application.OnCreate();
                Activity = (Android.App.Activity)Activator.CreateInstance(activityType);
                Activity.Intent = launchIntent ?? new Android.Content.Intent { Action = "android.intent.action.MAIN" };
                Call("OnCreate", (Bundle)null);
            });
            await AndroidScreen.UiThread.Settle();
            return Activity;
        }

        /// <summary>An intent for the running activity (SingleTop: it arrives through OnNewIntent).</summary>
        public static async Task DeliverIntentAsync(Android.Content.Intent intent)
        {
            await AndroidScreen.UiThread.Run(() => Call("OnNewIntent", intent));
            await AndroidScreen.UiThread.Settle();
        }

        static void Call(string method, object argument)
        {
            Activity.GetType().GetMethod(method, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public)
                .Invoke(Activity, new[] { argument });
        }
    }

    public static class Resource
    {
        public static class Id
        {
            public const int action_bar = 0x7f0a0036;
        }
    }
}

namespace Microsoft.Maui.LifecycleEvents
{
    public static class AndroidLifecycle
    {
        public delegate void OnCreate(Android.App.Activity activity, Bundle savedInstanceState);
        public delegate void OnNewIntent(Android.App.Activity activity, Android.Content.Intent intent);
    }

    public interface IAndroidLifecycleBuilder : ILifecycleBuilder
    {
    }

    public static class AndroidLifecycleExtensions
    {
        /// <summary>
        /// Only OnCreate can be registered through this builder here, whereas MAUI's Android
        /// builder also offers the other activity and application events.
        /// </summary>
        public static ILifecycleBuilder AddAndroid(this ILifecycleBuilder builder, Action<IAndroidLifecycleBuilder> configureDelegate)
        {
            configureDelegate?.Invoke(new AndroidLifecycleBuilder(builder));
            return builder;
        }

        public static IAndroidLifecycleBuilder OnCreate(this IAndroidLifecycleBuilder lifecycle, AndroidLifecycle.OnCreate del)
        {
            lifecycle.AddEvent(nameof(AndroidLifecycle.OnCreate), del);
            return lifecycle;
        }

        class AndroidLifecycleBuilder : IAndroidLifecycleBuilder
        {
            readonly ILifecycleBuilder builder;

            public AndroidLifecycleBuilder(ILifecycleBuilder builder)
            {
                this.builder = builder;
            }

            public void AddEvent<TDelegate>(string eventName, TDelegate action) where TDelegate : Delegate
            {
                builder.AddEvent(eventName, action);
            }
        }
    }
}

namespace Microsoft.Maui.Platform
{
    public static class AndroidColorExtensions
    {
        public static Android.Graphics.Color ToPlatform(this Microsoft.Maui.Graphics.Color color)
        {
            return new Android.Graphics.Color(color.ToInt());
        }
    }
}

namespace Microsoft.Maui
{
    /// <summary>The sizes that Android gives the named font sizes.</summary>
    class AndroidFontNamedSizes : Microsoft.Maui.Controls.Internals.IFontNamedSizeService
    {
        public double GetNamedSize(Microsoft.Maui.Controls.NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case Microsoft.Maui.Controls.NamedSize.Micro: return 10;
                case Microsoft.Maui.Controls.NamedSize.Small: return 14;
                case Microsoft.Maui.Controls.NamedSize.Medium: return 17;
                case Microsoft.Maui.Controls.NamedSize.Large: return 22;
                case Microsoft.Maui.Controls.NamedSize.Caption: return 12;
                case Microsoft.Maui.Controls.NamedSize.Title: return 24;
                case Microsoft.Maui.Controls.NamedSize.Header: return 14;
                default: return 16;
            }
        }
    }
}
