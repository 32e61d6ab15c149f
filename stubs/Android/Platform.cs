// Plain stand-in for what MAUI's Android layer does at run time: one UI thread with a queue, the
// window, a minimal handler for each page (so pages appear, navigate, animate and show alerts),
// and the alerts answered by whoever plays the user (the device console or a test).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Animations;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Handlers;

namespace Microsoft.Maui
{
    /// <summary>
    /// What the phone shows and how the user answers it: the device console or a test sets these.
    /// </summary>
    public static class AndroidScreen
    {
        /// <summary>The phone's screen size, in device-independent units.</summary>
        public static Size Size { get; set; } = new Size(412, 915);

        /// <summary>An alert (title, message, accept, cancel): true for accept.</summary>
        public static Func<string, string, string, string, Task<bool>> AnswerAlert { get; set; } = (title, message, accept, cancel) => Task.FromResult(true);

        /// <summary>An action sheet (title, cancel, destruction, buttons): the chosen button's text.</summary>
        public static Func<string, string, string, string[], Task<string>> AnswerActionSheet { get; set; } = (title, cancel, destruction, buttons) => Task.FromResult(cancel);

        /// <summary>A prompt (title, message, accept, cancel, placeholder, initial value): the text typed, null when cancelled.</summary>
        public static Func<string, string, string, string, string, string, Task<string>> AnswerPrompt { get; set; } = (title, message, accept, cancel, placeholder, initial) => Task.FromResult(initial);

        public static UiThread UiThread { get; private set; }

        internal static IMauiContext MauiContext { get; private set; }

        static Android.App.Activity Activity;

        /// <summary>The page the user sees: the top modal page, else the window's; in a navigation page, its current page.</summary>
        public static Page CurrentPage
        {
            get
            {
                var application = Application.Current;
                Page page = application?.Windows.FirstOrDefault()?.Page;
                if (page?.Navigation.ModalStack.Count > 0)
                    page = page.Navigation.ModalStack.Last();
                return page is NavigationPage navigationPage ? navigationPage.CurrentPage : page;
            }
        }

        /// <summary>The number of the badge on a toolbar item of the current page, null when there is none.</summary>
        public static int? BadgeOf(ToolbarItem item)
        {
            var toolbar = Activity?.FindViewById<ActionBar>(Resource.Id.action_bar);
            var view = toolbar?.ViewOf(item);
            return (view?.Overlays.OfType<Google.Android.Material.Badge.BadgeDrawable>().LastOrDefault())?.Number;
        }

        /// <summary>Starts the UI thread and sets the dispatcher and main thread that MAUI uses.</summary>
        public static void StartUiThread()
        {
            if (UiThread != null)
                return;
            UiThread = new UiThread();
            DispatcherProvider.SetCurrent(UiThread);
            typeof(MainThread).GetMethod("SetCustomImplementation", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)
                .Invoke(null, new object[] { (Func<bool>)(() => UiThread.IsDispatchRequired == false), (Action<Action>)(action => UiThread.Dispatch(action)) });
        }

        /// <summary>Creates the app's window (as Android does when the activity starts) and gives it and its pages handlers.</summary>
        internal static void CreateWindow(IServiceProvider services, Android.App.Activity activity)
        {
            Activity = activity;
            activity.Window.DecorView.AddView(new ActionBar(activity));
            MauiContext = new MauiContext(new PlatformServices(services));
            var application = (Application)services.GetRequiredService<IApplication>();
            application.ModalPushed += (sender, args) => Attach(args.Modal);
            var window = (Window)((IApplication)application).CreateWindow(new ActivationState(MauiContext));
            var windowHandler = new WindowStandInHandler();
            windowHandler.SetMauiContext(MauiContext);
            window.Handler = windowHandler;
            Attach(window.Page);
            ((IWindow)window).Created();
            ((IWindow)window).Activated();
        }

        /// <summary>Gives a page (and, for a navigation page, its root) a handler and the screen's size.</summary>
        internal static void Attach(Page page)
        {
            if (page == null || page.Handler != null)
                return;
            IViewHandler handler = page is NavigationPage ? new NavigationStandInHandler() : new PageStandInHandler();
            handler.SetMauiContext(MauiContext);
#pragma warning disable CS0618
            page.Layout(new Rect(Point.Zero, Size));
#pragma warning restore CS0618
            page.Handler = handler;
        }

        /// <summary>The app's services, plus what the platform registers: the alerts and the animations.</summary>
        class PlatformServices : IServiceProvider, IKeyedServiceProvider
        {
            readonly IServiceProvider services;
            readonly IAnimationManager animationManager = new AnimationManager(new Ticker());

            public PlatformServices(IServiceProvider services)
            {
                this.services = services;
                UiThread.Animating = () => animationManager.Ticker.IsRunning;
            }

            public object GetService(Type serviceType)
            {
                if (serviceType == typeof(IAnimationManager))
                    return animationManager;
                return services.GetService(serviceType);
            }

            public object GetKeyedService(Type serviceType, object serviceKey)
            {
                switch (serviceKey as string)
                {
                    case "Microsoft.Maui.Controls.DisplayAlert":
                        return (Func<Page, AlertArguments, Task<bool>>)(async (page, args) =>
                        {
                            bool result = await AnswerAlert(args.Title, args.Message, args.Accept, args.Cancel);
                            args.SetResult(result);
                            return result;
                        });
                    case "Microsoft.Maui.Controls.DisplayActionSheet":
                        return (Func<Page, ActionSheetArguments, Task<string>>)(async (page, args) =>
                        {
                            string result = await AnswerActionSheet(args.Title, args.Cancel, args.Destruction, args.Buttons.ToArray());
                            args.SetResult(result);
                            return result;
                        });
                    case "Microsoft.Maui.Controls.DisplayPrompt":
                        return (Func<Page, PromptArguments, Task<string>>)(async (page, args) =>
                        {
                            string result = await AnswerPrompt(args.Title, args.Message, args.Accept, args.Cancel, args.Placeholder, args.InitialValue);
                            args.SetResult(result);
                            return result;
                        });
                }
                return (services as IKeyedServiceProvider)?.GetKeyedService(serviceType, serviceKey);
            }

            public object GetRequiredKeyedService(Type serviceType, object serviceKey)
            {
                return GetKeyedService(serviceType, serviceKey) ?? throw new InvalidOperationException($"No service for {serviceType} {serviceKey}");
            }
        }
    }

    class WindowStandInHandler : ElementHandler<IWindow, object>
    {
        public WindowStandInHandler() : base(new PropertyMapper<IWindow, WindowStandInHandler>())
        {
        }

        protected override object CreatePlatformElement() => new object();
    }

    /// <summary>A page's handler: its platform view is an Android view of the activity.</summary>
    class PageStandInHandler : ViewHandler<IView, object>
    {
        public PageStandInHandler() : base(new PropertyMapper<IView, PageStandInHandler>())
        {
        }

        protected override object CreatePlatformView() => new Android.Views.ViewGroup(AndroidLauncher.Activity);
    }

    /// <summary>The activity's action bar: its menu holds the toolbar items of the page on top, one view each.</summary>
    class ActionBar : AndroidX.AppCompat.Widget.Toolbar
    {
        readonly System.Runtime.CompilerServices.ConditionalWeakTable<ToolbarItem, Android.Views.View> views = new System.Runtime.CompilerServices.ConditionalWeakTable<ToolbarItem, Android.Views.View>();
        int nextId = 0x7f0b0000;

        public ActionBar(Android.Content.Context context) : base(context)
        {
            Id = Resource.Id.action_bar;
        }

        public override Android.Views.IMenu Menu
        {
            get => new PageMenu(this, AndroidScreen.CurrentPage?.ToolbarItems.ToList() ?? new List<ToolbarItem>());
            set { }
        }

        public Android.Views.View ViewOf(ToolbarItem item)
        {
            return views.GetValue(item, key => new Android.Views.View(Context) { Id = nextId++ });
        }

        public override Android.Views.View FindViewById(int id)
        {
            if (id == Id)
                return this;
            return AndroidScreen.CurrentPage?.ToolbarItems.Select(ViewOf).FirstOrDefault(view => view.Id == id);
        }

        class PageMenu : Android.Views.IMenu
        {
            readonly ActionBar actionBar;
            readonly List<ToolbarItem> items;

            public PageMenu(ActionBar actionBar, List<ToolbarItem> items)
            {
                this.actionBar = actionBar;
                this.items = items;
            }

            public int Size() => items.Count;

            public Android.Views.IMenuItem GetItem(int index) => new MenuItem(actionBar.ViewOf(items[index]).Id, items[index].Text);
        }

        record MenuItem(int ItemId, string TitleFormatted) : Android.Views.IMenuItem;
    }

    /// <summary>Does each navigation at once: the pages get handlers and the navigation is finished.</summary>
    class NavigationStandInHandler : ViewHandler<IStackNavigationView, object>
    {
        static readonly CommandMapper<IStackNavigationView, NavigationStandInHandler> Commands = new CommandMapper<IStackNavigationView, NavigationStandInHandler>
        {
            [nameof(IStackNavigation.RequestNavigation)] = RequestNavigation
        };

        public NavigationStandInHandler() : base(new PropertyMapper<IStackNavigationView, NavigationStandInHandler>(), Commands)
        {
        }

        protected override object CreatePlatformView() => new object();

        static void RequestNavigation(NavigationStandInHandler handler, IStackNavigationView view, object args)
        {
            var request = (NavigationRequest)args;
            foreach (var page in request.NavigationStack.OfType<Page>())
                AndroidScreen.Attach(page);
            view.NavigationFinished(request.NavigationStack);
        }
    }

    /// <summary>The phone's UI thread: one thread that runs what is dispatched to it, in order.</summary>
    public class UiThread : IDispatcher, IDispatcherProvider
    {
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        readonly Thread thread;

        public UiThread()
        {
            thread = new Thread(Run) { IsBackground = true, Name = "UI" };
            thread.Start();
        }

        /// <summary>Set when something dispatched threw; the device prints it.</summary>
        public static Action<Exception> OnError { get; set; } = e => Console.Error.WriteLine(e);

        void Run()
        {
            SynchronizationContext.SetSynchronizationContext(new UiSynchronizationContext(this));
            foreach (var action in queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    OnError(e);
                }
            }
        }

        public bool IsDispatchRequired => Thread.CurrentThread != thread;

        long dispatched;

        /// <summary>Whether an animation is running (the UI is not settled while one is).</summary>
        public static Func<bool> Animating { get; set; }

        public bool Dispatch(Action action)
        {
            Interlocked.Increment(ref dispatched);
            queue.Add(action);
            return true;
        }

        public bool DispatchDelayed(TimeSpan delay, Action action)
        {
            Task.Delay(delay).ContinueWith(_ => Dispatch(action));
            return true;
        }

        public IDispatcherTimer CreateTimer() => new UiTimer(this);

        public IDispatcher GetForCurrentThread() => this;

        /// <summary>Runs a function on the UI thread and waits for its task.</summary>
        public Task<T> Run<T>(Func<Task<T>> function)
        {
            var done = new TaskCompletionSource<T>();
            Dispatch(async () =>
            {
                try
                {
                    done.SetResult(await function());
                }
                catch (Exception e)
                {
                    done.SetException(e);
                }
            });
            return done.Task;
        }

        public Task Run(Func<Task> function) => Run(async () => { await function(); return true; });

        public Task Run(Action action) => Run(() => { action(); return Task.CompletedTask; });

        /// <summary>
        /// Waits until the UI thread has had nothing to do for quietMilliseconds (what the app
        /// delays by less than that, it has done by then).
        /// </summary>
        public async Task Settle(int quietMilliseconds = 400)
        {
            var quietSince = DateTime.UtcNow;
            while (DateTime.UtcNow - quietSince < TimeSpan.FromMilliseconds(quietMilliseconds))
            {
                long before = dispatched;
                await Run(() => { });
                await Task.Delay(25);
                if (dispatched != before + 1 || Animating?.Invoke() == true)
                    quietSince = DateTime.UtcNow;
            }
        }

        class UiSynchronizationContext : SynchronizationContext
        {
            readonly UiThread uiThread;

            public UiSynchronizationContext(UiThread uiThread)
            {
                this.uiThread = uiThread;
            }

            public override void Post(SendOrPostCallback callback, object state) => uiThread.Dispatch(() => callback(state));

            public override void Send(SendOrPostCallback callback, object state)
            {
                if (uiThread.IsDispatchRequired)
                    uiThread.Run(() => callback(state)).Wait();
                else
                    callback(state);
            }

            public override SynchronizationContext CreateCopy() => this;
        }

        class UiTimer : IDispatcherTimer
        {
            readonly UiThread uiThread;
            Timer timer;

            public UiTimer(UiThread uiThread)
            {
                this.uiThread = uiThread;
            }

            public TimeSpan Interval { get; set; }
            public bool IsRepeating { get; set; } = true;
            public bool IsRunning => timer != null;
            public event EventHandler Tick;

            public void Start()
            {
                timer = new Timer(_ => uiThread.Dispatch(() =>
                {
                    if (!IsRepeating)
                        Stop();
                    Tick?.Invoke(this, EventArgs.Empty);
                }), null, Interval, IsRepeating ? Interval : Timeout.InfiniteTimeSpan);
            }

            public void Stop()
            {
                timer?.Dispose();
                timer = null;
            }
        }
    }
}
