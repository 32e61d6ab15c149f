/*
 * Turns one notification into a displayed row. Setting Notification, usually through a binding,
 * wraps the value in a NotificationItemViewModel and makes that the binding context of
 * ItemContainer, so the labels read from the view model.
 */
using NorvaTec.Models;
using NorvaTec.ViewModels;

namespace NorvaTec.Views.Notifications
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationItemView : ContentView
    {
        /// <summary>
        /// Defaults to null. The change callback runs only when the value actually changes, so
        /// assigning the same notification again builds no new view model.
        /// </summary>
        public static readonly BindableProperty NotificationProperty = BindableProperty.Create(nameof(Notification), typeof(NotificationExtended), typeof(NotificationItemView), null, propertyChanged: OnNotificationChanged);

        public NotificationExtended Notification
        {
            get => (NotificationExtended)GetValue(NotificationProperty);
            set => SetValue(NotificationProperty, value);
        }

        public NotificationItemView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The row's labels bind to a view model of the notification set, not to the notification
        /// the cell inherits.
        /// </summary>
        static void OnNotificationChanged(BindableObject bindable, object oldValue, object newValue)
        {
            NotificationItemView view = (NotificationItemView)bindable;
            // Null clears the context instead of wrapping null, and each new value gets a fresh
            // view model.
            view.ItemContainer.BindingContext = newValue == null ? null : new NotificationItemViewModel((NotificationExtended)newValue);
        }
    }
}
