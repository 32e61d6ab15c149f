// Plain stand-in for MAUI's MessagingCenter, which Microsoft.Maui.Controls 10 made internal (so the
// registry's package does not serve it to the app). Same namespace; only the members that the app
// calls. A message is keyed by its text, the sender type and the argument type (none, or TArgs):
// Send<A> reaches only Subscribe<A> with the same message, Send<A, T> only Subscribe<A, T>. The
// callbacks run at once on the sender's thread. Subscribers are held in a plain list, and a
// subscriber that subscribes twice to the same message is called twice, as with MAUI's.
namespace Microsoft.Maui.Controls
{
    public interface IMessagingCenter
    {
        void Send<TSender, TArgs>(TSender sender, string message, TArgs args) where TSender : class;
        void Send<TSender>(TSender sender, string message) where TSender : class;
        void Subscribe<TSender, TArgs>(object subscriber, string message, Action<TSender, TArgs> callback, TSender source = null) where TSender : class;
        void Subscribe<TSender>(object subscriber, string message, Action<TSender> callback, TSender source = null) where TSender : class;
        void Unsubscribe<TSender, TArgs>(object subscriber, string message) where TSender : class;
        void Unsubscribe<TSender>(object subscriber, string message) where TSender : class;
    }

    public class MessagingCenter : IMessagingCenter
    {
        class Subscription
        {
            /// <summary>
            /// This stub holds each subscriber by a strong reference, so a subscriber that never
            /// unsubscribes stays reachable and keeps getting messages, unlike MAUI's
            /// MessagingCenter, which holds subscribers weakly and drops those that have been
            /// garbage-collected.
            /// </summary>
            public object Subscriber;
            public string Message;
            public Type SenderType;
            public Type ArgsType;
            public object Source;
            public Action<object, object> Callback;
        }

        readonly List<Subscription> subscriptions = new List<Subscription>();

        public static IMessagingCenter Instance { get; } = new MessagingCenter();

        static MessagingCenter()
        {
            // Every subscription is dropped when AndroidLauncher.NewProcess fires. MAUI's
            // MessagingCenter has no such reset: its subscriptions last as long as its instance.
            AndroidLauncher.NewProcess += () => ((MessagingCenter)Instance).subscriptions.Clear();
        }

        public static void Send<TSender, TArgs>(TSender sender, string message, TArgs args) where TSender : class
        {
            Instance.Send(sender, message, args);
        }

        public static void Send<TSender>(TSender sender, string message) where TSender : class
        {
            Instance.Send(sender, message);
        }

        public static void Subscribe<TSender, TArgs>(object subscriber, string message, Action<TSender, TArgs> callback, TSender source = null) where TSender : class
        {
            Instance.Subscribe(subscriber, message, callback, source);
        }

        public static void Subscribe<TSender>(object subscriber, string message, Action<TSender> callback, TSender source = null) where TSender : class
        {
            Instance.Subscribe(subscriber, message, callback, source);
        }

        public static void Unsubscribe<TSender, TArgs>(object subscriber, string message) where TSender : class
        {
            Instance.Unsubscribe<TSender, TArgs>(subscriber, message);
        }

        public static void Unsubscribe<TSender>(object subscriber, string message) where TSender : class
        {
            Instance.Unsubscribe<TSender>(subscriber, message);
        }

        void IMessagingCenter.Send<TSender, TArgs>(TSender sender, string message, TArgs args)
        {
            InnerSend(message, typeof(TSender), typeof(TArgs), sender, args);
        }

        void IMessagingCenter.Send<TSender>(TSender sender, string message)
        {
            InnerSend(message, typeof(TSender), null, sender, null);
        }

        void IMessagingCenter.Subscribe<TSender, TArgs>(object subscriber, string message, Action<TSender, TArgs> callback, TSender source)
        {
            ArgumentNullException.ThrowIfNull(callback);
            InnerSubscribe(subscriber, message, typeof(TSender), typeof(TArgs), source, (sender, args) => callback((TSender)sender, (TArgs)args));
        }

        void IMessagingCenter.Subscribe<TSender>(object subscriber, string message, Action<TSender> callback, TSender source)
        {
            ArgumentNullException.ThrowIfNull(callback);
            InnerSubscribe(subscriber, message, typeof(TSender), null, source, (sender, args) => callback((TSender)sender));
        }

        void IMessagingCenter.Unsubscribe<TSender, TArgs>(object subscriber, string message)
        {
            InnerUnsubscribe(subscriber, message, typeof(TSender), typeof(TArgs));
        }

        void IMessagingCenter.Unsubscribe<TSender>(object subscriber, string message)
        {
            InnerUnsubscribe(subscriber, message, typeof(TSender), null);
        }

        void InnerSend(string message, Type senderType, Type argsType, object sender, object args)
        {
            ArgumentNullException.ThrowIfNull(message);
            ArgumentNullException.ThrowIfNull(sender);

            List<Subscription> matching;
            lock (subscriptions)
            {
                matching = subscriptions.FindAll(s => IsKey(s, message, senderType, argsType) && (s.Source == null || ReferenceEquals(s.Source, sender)));
            }

            foreach (Subscription subscription in matching)
            {
                // A callback may unsubscribe others (or itself) while the message is delivered;
                // those are no longer called.
                bool stillSubscribed;
                lock (subscriptions)
                {
                    stillSubscribed = subscriptions.Contains(subscription);
                }

                if (stillSubscribed)
                {
                    subscription.Callback(sender, args);
                }
            }
        }

        void InnerSubscribe(object subscriber, string message, Type senderType, Type argsType, object source, Action<object, object> callback)
        {
            ArgumentNullException.ThrowIfNull(subscriber);
            ArgumentNullException.ThrowIfNull(message);

            lock (subscriptions)
            {
                subscriptions.Add(new Subscription
                {
                    Subscriber = subscriber,
                    Message = message,
                    SenderType = senderType,
                    ArgsType = argsType,
                    Source = source,
                    Callback = callback
                });
            }
        }

        void InnerUnsubscribe(object subscriber, string message, Type senderType, Type argsType)
        {
            ArgumentNullException.ThrowIfNull(subscriber);
            ArgumentNullException.ThrowIfNull(message);

            lock (subscriptions)
            {
                subscriptions.RemoveAll(s => ReferenceEquals(s.Subscriber, subscriber) && IsKey(s, message, senderType, argsType));
            }
        }

        static bool IsKey(Subscription subscription, string message, Type senderType, Type argsType)
        {
            return subscription.Message == message && subscription.SenderType == senderType && subscription.ArgsType == argsType;
        }
    }
}
