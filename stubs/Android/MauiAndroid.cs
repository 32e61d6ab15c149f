// Plain stand-in for MAUI's Android layer: MauiApplication, MauiAppCompatActivity, the AddAndroid
// lifecycle events, Microsoft.Maui.Resource ids, and Color.ToPlatform(). What the activity does at run time is in MauiAppCompatActivity.
using System;
using Microsoft.Maui.Hosting;
using Android.OS;
using Microsoft.Maui.LifecycleEvents;

namespace Microsoft.Maui
{
    /// <summary>The application object that Android creates first; it builds the MAUI app.</summary>
    public abstract class MauiApplication : Android.App.Application, IPlatformApplication
    {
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

    public class MauiAppCompatActivity : Android.App.Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            var services = IPlatformApplication.Current.Services;
            var lifecycle = services.GetService(typeof(ILifecycleEventService)) as ILifecycleEventService;
            lifecycle?.InvokeEvents<AndroidLifecycle.OnCreate>(nameof(AndroidLifecycle.OnCreate), del => del(this, savedInstanceState));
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
