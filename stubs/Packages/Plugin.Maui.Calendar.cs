// Plain stand-in for the NuGet package Plugin.Maui.Calendar, which the registry does not serve. Only
// the members that the app calls. The calendar is shown as plain controls: the selected date, one
// button per day that has events (a tap selects that day), and the month view's list of items.
using System.Collections;
using System.Globalization;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Plugin.Maui.Calendar.Enums;
using Plugin.Maui.Calendar.Models;

namespace Plugin.Maui.Calendar.Enums
{
    public enum ECalendarViewType
    {
        MonthView
    }
}

namespace Plugin.Maui.Calendar.Models
{
    /// <summary>
    /// The events of the calendar: a day and its events. As in the package, a day is keyed by its
    /// date: the time of the key added is dropped.
    /// </summary>
    public class EventCollection : Dictionary<DateTime, ICollection>
    {
        public new void Add(DateTime key, ICollection value)
        {
            base.Add(key.Date, value);
        }
    }

    /// <summary>
    /// The events of one day, with the colours of the day's indicator.
    /// </summary>
    public class DayEventCollection<T> : List<T>, IDayEventColors
    {
        public DayEventCollection(Color eventIndicatorColor, Color eventIndicatorSelectedColor)
        {
            EventIndicatorColor = eventIndicatorColor;
            EventIndicatorSelectedColor = eventIndicatorSelectedColor;
        }

        public Color EventIndicatorColor { get; set; }
        public Color EventIndicatorSelectedColor { get; set; }
    }

    interface IDayEventColors
    {
        Color EventIndicatorColor { get; }
        Color EventIndicatorSelectedColor { get; }
    }
}

namespace Plugin.Maui.Calendar.Controls
{
    // A ListView (obsolete in MAUI 10), as the app's ItemTapped handler casts the sender to one.
#pragma warning disable CS0618
    /// <summary>
    /// The month view's list: it shows the items of DataSource (an IEnumerable), and a tap on an
    /// item raises ItemTapped with the list as sender.
    /// </summary>
    public class MonthView
    {
        object dataSource;

        public MonthView()
        {
            List = new ListView();
            List.ItemSelected += (sender, e) => ItemTapped?.Invoke(List, e);
        }

        public event EventHandler<SelectedItemChangedEventArgs> ItemTapped;

        public ListView List { get; }

        public object DataSource
        {
            get { return dataSource; }
            set
            {
                dataSource = value;
                List.ItemsSource = value as IEnumerable;
            }
        }
    }
#pragma warning restore CS0618

    public class Calendar : ContentView
    {
        public static readonly BindableProperty EventsProperty =
            BindableProperty.Create(nameof(Events), typeof(EventCollection), typeof(Calendar), null, defaultValueCreator: bindable => new EventCollection(), propertyChanged: OnDayChanged);

        public static readonly BindableProperty SelectedDateProperty =
            BindableProperty.Create(nameof(SelectedDate), typeof(DateTime), typeof(Calendar), default(DateTime), BindingMode.TwoWay, propertyChanged: OnDayChanged, defaultValueCreator: bindable => DateTime.Today);

        public static readonly BindableProperty SelectedDayTextColorProperty =
            BindableProperty.Create(nameof(SelectedDayTextColor), typeof(Color), typeof(Calendar), Colors.White, propertyChanged: OnLookChanged);

        public static readonly BindableProperty SelectedDateColorProperty =
            BindableProperty.Create(nameof(SelectedDateColor), typeof(Color), typeof(Calendar), Colors.Black, propertyChanged: OnLookChanged);

        public static readonly BindableProperty EventIndicatorSelectedTextColorProperty =
            BindableProperty.Create(nameof(EventIndicatorSelectedTextColor), typeof(Color), typeof(Calendar), Colors.White, propertyChanged: OnLookChanged);

        public static readonly BindableProperty SelectedDayBackgroundColorProperty =
            BindableProperty.Create(nameof(SelectedDayBackgroundColor), typeof(Color), typeof(Calendar), Colors.Blue, propertyChanged: OnLookChanged);

        public static readonly BindableProperty CalendarViewProperty =
            BindableProperty.Create(nameof(CalendarView), typeof(ECalendarViewType), typeof(Calendar), ECalendarViewType.MonthView);

        public static readonly BindableProperty MonthViewProperty =
            BindableProperty.Create(nameof(MonthView), typeof(MonthView), typeof(Calendar), null, propertyChanged: OnLookChanged);

        readonly Label selectedDateLabel = new Label();
        readonly HorizontalStackLayout daysLayout = new HorizontalStackLayout();
        readonly VerticalStackLayout layout = new VerticalStackLayout();

        public Calendar()
        {
            Content = layout;
            Render();
        }

        public EventCollection Events
        {
            get { return (EventCollection)GetValue(EventsProperty); }
            set { SetValue(EventsProperty, value); }
        }

        public DateTime SelectedDate
        {
            get { return (DateTime)GetValue(SelectedDateProperty); }
            set { SetValue(SelectedDateProperty, value); }
        }

        /// <summary>
        /// The events of the selected day, null when the day has none.
        /// </summary>
        public ICollection SelectedDayEvents
        {
            get
            {
                EventCollection events = Events;
                if (events == null)
                {
                    return null;
                }

                foreach (KeyValuePair<DateTime, ICollection> pair in events)
                {
                    if (pair.Key.Date == SelectedDate.Date)
                    {
                        return pair.Value;
                    }
                }

                return null;
            }
        }

        public Color SelectedDayTextColor
        {
            get { return (Color)GetValue(SelectedDayTextColorProperty); }
            set { SetValue(SelectedDayTextColorProperty, value); }
        }

        public Color SelectedDateColor
        {
            get { return (Color)GetValue(SelectedDateColorProperty); }
            set { SetValue(SelectedDateColorProperty, value); }
        }

        public Color EventIndicatorSelectedTextColor
        {
            get { return (Color)GetValue(EventIndicatorSelectedTextColorProperty); }
            set { SetValue(EventIndicatorSelectedTextColorProperty, value); }
        }

        public Color SelectedDayBackgroundColor
        {
            get { return (Color)GetValue(SelectedDayBackgroundColorProperty); }
            set { SetValue(SelectedDayBackgroundColorProperty, value); }
        }

        public ECalendarViewType CalendarView
        {
            get { return (ECalendarViewType)GetValue(CalendarViewProperty); }
            set { SetValue(CalendarViewProperty, value); }
        }

        public MonthView MonthView
        {
            get { return (MonthView)GetValue(MonthViewProperty); }
            set { SetValue(MonthViewProperty, value); }
        }

        static void OnDayChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var calendar = (Calendar)bindable;
            calendar.OnPropertyChanged(nameof(SelectedDayEvents));
            calendar.Render();
        }

        static void OnLookChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((Calendar)bindable).Render();
        }

        /// <summary>
        /// Builds the controls again from the selected date, the events and the colours.
        /// </summary>
        void Render()
        {
            DateTime selected = SelectedDate;
            selectedDateLabel.Text = selected.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
            selectedDateLabel.TextColor = SelectedDateColor;

            // One button per day with events, and one for the selected day if it has none.
            var days = new SortedDictionary<DateTime, ICollection>();
            if (Events != null)
            {
                foreach (KeyValuePair<DateTime, ICollection> pair in Events)
                {
                    days.TryAdd(pair.Key.Date, pair.Value);
                }
            }
            days.TryAdd(selected.Date, null);

            daysLayout.Children.Clear();
            foreach (KeyValuePair<DateTime, ICollection> day in days)
            {
                DateTime dayDate = day.Key;
                bool hasEvents = day.Value != null && day.Value.Count > 0;
                var button = new Button
                {
                    Text = dayDate.Day.ToString(CultureInfo.InvariantCulture)
                };

                if (dayDate == selected.Date)
                {
                    button.BackgroundColor = SelectedDayBackgroundColor;
                    button.TextColor = hasEvents ? EventIndicatorSelectedTextColor : SelectedDayTextColor;
                }
                else if (day.Value is IDayEventColors colors)
                {
                    button.BackgroundColor = colors.EventIndicatorColor;
                }

                button.Clicked += (sender, e) => SelectedDate = dayDate;
                daysLayout.Children.Add(button);
            }

            layout.Children.Clear();
            layout.Children.Add(selectedDateLabel);
            layout.Children.Add(daysLayout);
            if (MonthView != null)
            {
                layout.Children.Add(MonthView.List);
            }
        }
    }
}
