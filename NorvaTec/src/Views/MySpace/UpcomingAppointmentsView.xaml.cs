/*
 * Shows a patient's upcoming appointments either as a list of cards or as a month calendar with a
 * grouped list and a colour legend, and a bar of two buttons switches between them. The
 * constructor stores the service, the parent page and the patient id, builds the whole layout in
 * code, then creates the view model as BindingContext and adds the bar and the calendar once.
 * Bindings to view-model properties decide whether the empty-state message, the content, the list
 * and the calendar section are visible. UpdateCalendarViewWithAppointments turns appointments into
 * one coloured calendar entry per DateString and selects the earliest day. Selecting a day
 * recolours it, and tapping a row in the calendar list opens that appointment's details on the
 * parent page.
 */
using NorvaTec.Classes.UI;
using NorvaTec.Models;
using NorvaTec.Services;
using NorvaTec.ViewModels;
using Plugin.Maui.Calendar.Controls;
using Plugin.Maui.Calendar.Enums;
using Plugin.Maui.Calendar.Models;
using System.Globalization;
using System.Runtime.CompilerServices;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Controls;
using Plugin.Firebase.CloudMessaging;
using Microsoft.Maui.ApplicationModel;

namespace NorvaTec.Views.MySpace;

public partial class UpcomingAppointmentsView : ContentView
{
    readonly AppointmentsRestAPIClientService appointmentsRestAPIClientService;
    /// <summary>
    /// Backing field for PatientId; it holds the id even before the view model exists.
    /// </summary>
    private string _patientId;

    public string PatientId
    {
        get => _patientId;
        // The constructor sets PatientId before the view model is created, so then only _patientId
        // is stored and InitializeView passes it to the view model. Later sets are also forwarded
        // to the view model.
        set
        {
            _patientId = value;
            if (viewModel != null)
            {
                viewModel.PatientId = value;
            }
        }
    }

    /// <summary>
    /// Created in InitializeView and used as the BindingContext, so every binding built in
    /// InitializeComponent resolves against it.
    /// </summary>
    NorvaTec.ViewModels.UpcomingAppointmentsViewModel viewModel;
    public AppointmentsPage DelegatePage { get; set; }

    SelectAppointmentLayoutButtonBarComponent selectAppointmentLayoutButtonBar;

    Plugin.Maui.Calendar.Controls.Calendar AppointmentsCalendar;

    /// <summary>
    /// Set to this in InitializeComponent; the list item template uses it as a binding source to
    /// reach the view model's command.
    /// </summary>
    private UpcomingAppointmentsView UpcomingView;
    private StackLayout UpcomingAppointmentsContainer;
    private StackLayout ContentContainer;
    private CollectionView AppointmentsItemsList;
    private StackLayout AppointmentsItemsCalendar;
    private StackLayout AppointmentsCalendarContainer;
    private ListView CalendarAppointmentsItemsList;

    public UpcomingAppointmentsView
        (
            AppointmentsRestAPIClientService appointmentsRestAPIClientService,
            AppointmentsPage parentPage,
            string patientId
        )
    {
        this.appointmentsRestAPIClientService = appointmentsRestAPIClientService;
        DelegatePage = parentPage;
        // Order matters: PatientId must be set before InitializeView reads it. InitializeComponent
        // must also run first, because MaybeLoadCalendar subscribes to
        // CalendarAppointmentsItemsList and inserts into UpcomingAppointmentsContainer, which it
        // creates.
        PatientId = patientId;
        InitializeComponent();
        InitializeView();
    }

    void InitializeView()
    {
        BindingContext = viewModel = new UpcomingAppointmentsViewModel(appointmentsRestAPIClientService, this, PatientId);

        // The view starts in list mode; the bar's calendar button sets this to false.
        viewModel.ShowAppointmentsAsList = true;

        // The bar and the calendar exist before the first load, which hides the bar and fills
        // the calendar.
        selectAppointmentLayoutButtonBar = new SelectAppointmentLayoutButtonBarComponent(onSelectedOptionIndex);
        MaybeLoadCalendar();
    }

    /// <summary>
    /// Colour of a day on the calendar, as the legend gives it: red while a cancelation is in
    /// process, orange while a date change is, blue otherwise.
    /// </summary>
    static Color DayColor(AppointmentDate date)
    {
        // Cancelation is checked first, so it takes priority over processing when both flags are
        // set.
        if (date.HasCancelation)
        {
            return Color.FromArgb("#F73C33");
        }
        if (date.HasProcessing)
        {
            return Color.FromArgb("#F39200");
        }
        return Color.FromArgb("#3C91BF");
    }

    /// <summary>
    /// The handler receives every property change on the calendar, but it acts only on
    /// SelectedDate.
    /// </summary>
    void AppointmentsCalendar_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (e.PropertyName == "SelectedDate")
        {
            var HasEvents = false;
            var SelectedDateColor = Colors.Transparent;
            // When no key matches, FirstOrDefault returns a default pair whose key is
            // DateTime.MinValue (year 1), so the year check below tells a real match from no
            // match.
            var keyValuePair = AppointmentsCalendar.Events.FirstOrDefault(x => x.Key == AppointmentsCalendar.SelectedDate.Date);

            if (keyValuePair.Key.Year > 1900)
            {
                if (keyValuePair.Value.Count > 0)
                {
                    HasEvents = true;
                    // Only the first entry of that day decides the colour.
                    SelectedDateColor = DayColor(((List<AppointmentDate>)keyValuePair.Value)[0]);
                }
            }

            // A day with events gets white text on the day's colour; a day without events gets
            // blue text on white.
            AppointmentsCalendar.SelectedDayTextColor = HasEvents ? Colors.White : Color.FromArgb("#3C91BF");
            AppointmentsCalendar.SelectedDateColor = HasEvents ? Colors.White : Color.FromArgb("#3C91BF");
            AppointmentsCalendar.EventIndicatorSelectedTextColor = HasEvents ? Colors.White : Color.FromArgb("#3C91BF");
            AppointmentsCalendar.SelectedDayBackgroundColor = HasEvents ? SelectedDateColor : Colors.White;

        }
    }

    public void UpdateCalendarViewWithAppointments(List<NorvaTec.Models.Appointment> appointments)
    {
        // Only the empty case is handled here: the content is hidden, but it is never set back to
        // visible in this method.
        if (appointments.Count == 0)
        {
            viewModel.ShowContentContainer = false;
        }
        MainThread.BeginInvokeOnMainThread(() =>
        {
            // The bar is shown only when there is at least one appointment; this runs on the main
            // thread because it touches the UI.
            selectAppointmentLayoutButtonBar.IsVisible = appointments.Count > 0;
        });

        // Appointments are grouped by DateString, one AppointmentDate per appointment. The else-if
        // chain sets at most one flag per entry, and any status outside these four sets none.
        var groupedAppointments = new Dictionary<string, List<AppointmentDate>>();
        foreach (NorvaTec.Models.Appointment appointment in appointments)
        {
            if (!groupedAppointments.ContainsKey(appointment.DateString))
            {
                groupedAppointments[appointment.DateString] = new List<AppointmentDate>();
            }
            groupedAppointments[appointment.DateString].Add(new AppointmentDate(appointment.Timestamp));
            // Last() is the entry just added for this appointment.
            var appointmentDate = groupedAppointments[appointment.DateString].Last();
            if (appointment.Status == AppointmentStatus.CONFIRMED)
            {
                appointmentDate.HasConfirmed = true;
            }
            else if (appointment.Status == AppointmentStatus.PENDING)
            {
                appointmentDate.HasPending = true;
            }
            else if (appointment.Status == AppointmentStatus.PROCESSING_DATE_CHANGE)
            {
                appointmentDate.HasProcessing = true;
            }
            else if (appointment.Status == AppointmentStatus.PROCESSING_CANCELATION)
            {
                appointmentDate.HasCancelation = true;
            }

        }

        // Starting at MaxValue means the first group always replaces it, so the result is the
        // earliest first timestamp among the groups.
        var selectDate = DateTime.MaxValue;

        // With no groups, the calendar's existing events and selected date are left as they were.
        if (groupedAppointments.Count > 0)
        {
            var events = new EventCollection();
            {
                var itemsDay = new List<AppointmentDate>();

                foreach (KeyValuePair<string, List<AppointmentDate>> pair in groupedAppointments)
                {
                    // itemsDay is reused and emptied for each group; its entries go into dayEvent
                    // before the next Clear.
                    itemsDay.Clear();

                    foreach (AppointmentDate date in pair.Value)
                    {
                        itemsDay.Add(date);
                    }

                    // Example: with two appointments on one DateString, PENDING first and
                    // PROCESSING_CANCELATION second, DayColor sees only the first entry, so the
                    // day shows blue, not red.
                    var dayEvent = new DayEventCollection<AppointmentDate>(DayColor(itemsDay[0]), Colors.Transparent);

                    dayEvent.AddRange(itemsDay);

                    // Each day's entry is keyed by the timestamp of its first appointment.
                    events.Add(itemsDay[0].timestamp, dayEvent);


                    if( selectDate > itemsDay[0].timestamp )
                    {
                        selectDate = itemsDay[0].timestamp;
                    }
                }
            }

            MainThread.BeginInvokeOnMainThread(() =>
            {
                // The collection is replaced on the main thread. Setting SelectedDate can raise
                // the PropertyChanged handler above, which recolours that day.
                AppointmentsCalendar.Events.Clear();
                AppointmentsCalendar.Events = events;
                AppointmentsCalendar.SelectedDate = selectDate;
            });

        }

    }

    public void CleanData()
    {
        viewModel.CleanData();
    }


    public async Task LoadAppointments(bool forceReload = false)
    {
        // A second call while appointments are already loaded does nothing unless forceReload is
        // true.
        if (viewModel.Appointments.Count == 0 || forceReload)
        {
            await viewModel.ExecuteLoadAppointmentsCommand();
        }
    }


    void onSelectedOptionIndex(Object sender, EventArgs args)
    {
        SelectAppointmentLayoutButtonEventArgs event_args = args as SelectAppointmentLayoutButtonEventArgs;

        // Any other index leaves the mode unchanged.
        switch (event_args.buttonIndex)
        {
            //calendar
            case 0:
                viewModel.ShowAppointmentsAsList = false;
                break;
            //list
            case 1:
                viewModel.ShowAppointmentsAsList = true;
                break;
        }
    }


    void ShowAppointmentSuccessConfirmationModal()
    {
        this.DelegatePage.ShowAppointmentSuccessConfirmationModal();
    }

    #region Layout

    /// <summary>
    /// The empty-state message and the content container are both added to the same container;
    /// their bindings decide which one shows.
    /// </summary>
    private void InitializeComponent()
    {
        var primaryColor = Color.FromArgb("#0071B9");
        var lightBackgroundColor = Color.FromArgb("#E5F3FD");

        void SetProportionalBounds(BindableObject view)
        {
            AbsoluteLayout.SetLayoutBounds(view, new Rect(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(view, AbsoluteLayoutFlags.SizeProportional);
        }

        AbsoluteLayout CreateLegendBullet(string source)
        {
            var bullet = new Image
            {
                Margin = new Thickness(0, 5, 0, 0),
                BackgroundColor = Colors.Transparent,
                WidthRequest = 18,
                MinimumWidthRequest = 18,
                HeightRequest = 18,
                MinimumHeightRequest = 18,
                Source = ImageSource.FromFile(source),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand
            };
            SetProportionalBounds(bullet);

            var container = new AbsoluteLayout { Margin = new Thickness(0) };
            container.Children.Add(bullet);
            return container;
        }

        Label CreateLegendLabel(string text)
        {
            return new Label
            {
                BackgroundColor = Colors.Transparent,
                VerticalTextAlignment = TextAlignment.Center,
                Text = text,
                TextColor = primaryColor,
                FontAttributes = FontAttributes.None,
                Margin = new Thickness(0),
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
            };
        }

        UpcomingView = this;

        // Message shown when there are no appointments
        var noAppointmentsContainer = new StackLayout
        {
            Margin = new Thickness(0),
            Padding = new Thickness(0),
            Spacing = 20,
            HorizontalOptions = LayoutOptions.CenterAndExpand,
            VerticalOptions = LayoutOptions.CenterAndExpand
        };
        noAppointmentsContainer.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowNoAppointmentsMsg"));
        SetProportionalBounds(noAppointmentsContainer);

        noAppointmentsContainer.Children.Add(new Image
        {
            WidthRequest = 160,
            MinimumWidthRequest = 160,
            BackgroundColor = Colors.Transparent,
            Source = ImageSource.FromFile("no_appointments_placeholder"),
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center
        });

        noAppointmentsContainer.Children.Add(new Label
        {
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center,
            VerticalTextAlignment = TextAlignment.Center,
            HorizontalTextAlignment = TextAlignment.Center,
            Text = "No teniu cap cita programada",
            TextColor = primaryColor,
            FontAttributes = FontAttributes.Bold,
            Margin = new Thickness(0),
            LineBreakMode = LineBreakMode.WordWrap,
            FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label))
        });

        // Content
        ContentContainer = new StackLayout
        {
            Margin = new Thickness(0),
            Padding = new Thickness(0),
            Spacing = 0,
            HorizontalOptions = LayoutOptions.CenterAndExpand,
            VerticalOptions = LayoutOptions.CenterAndExpand
        };
        ContentContainer.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowContentContainer"));
        SetProportionalBounds(ContentContainer);

        // Appointments as a list
        AppointmentsItemsList = new CollectionView
        {
            SelectionMode = SelectionMode.None,
            BackgroundColor = Colors.Transparent,
            ItemSizingStrategy = ItemSizingStrategy.MeasureAllItems,
            Margin = new Thickness(0),
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand
        };
        AppointmentsItemsList.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowAppointmentsAsList", BindingMode.TwoWay));
        AppointmentsItemsList.SetBinding(ItemsView.ItemsSourceProperty, new Binding("Appointments"));
        SetProportionalBounds(AppointmentsItemsList);

        UpcomingAppointmentsContainer = new StackLayout();

        AppointmentsItemsList.ItemTemplate = CreateAppointmentItemTemplate();
        ContentContainer.Children.Add(AppointmentsItemsList);

        // Appointments as a calendar
        AppointmentsItemsCalendar = new StackLayout
        {
            Spacing = 0,
            BackgroundColor = Colors.Transparent,
            Margin = new Thickness(0),
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand
        };
        AppointmentsItemsCalendar.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowAppointmentsAsCalendar", BindingMode.TwoWay));
        SetProportionalBounds(AppointmentsItemsCalendar);

        AppointmentsCalendarContainer = new StackLayout
        {
            BackgroundColor = Colors.White,
            Margin = new Thickness(0, 10, 0, 0),
            Padding = new Thickness(0),
            Spacing = 0
        };
        AppointmentsItemsCalendar.Children.Add(AppointmentsCalendarContainer);

        var calendarListContainer = new StackLayout
        {
            Orientation = StackOrientation.Vertical,
            Padding = new Thickness(0),
            Spacing = 0,
            BackgroundColor = lightBackgroundColor,
            Margin = new Thickness(0, 0, 0, 0),
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand
        };
        SetProportionalBounds(calendarListContainer);

        var separatorButton = new Button
        {
            HeightRequest = 1,
            Margin = new Thickness(0),
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand,
            BackgroundColor = Colors.White
        };
        SetProportionalBounds(separatorButton);
        separatorButton.Effects.Add(new ViewShadowEffect
        {
            DistanceX = 0f,
            DistanceY = 3f,
            Radius = 0f,
            Color = primaryColor
        });
        calendarListContainer.Children.Add(separatorButton);

        CalendarAppointmentsItemsList = new ListView(ListViewCachingStrategy.RecycleElement)
        {
            SelectionMode = ListViewSelectionMode.Single,
            IsGroupingEnabled = true,
            BackgroundColor = Colors.Transparent,
            SeparatorVisibility = SeparatorVisibility.Default,
            SeparatorColor = Color.FromArgb("#C8E7F0"),
            GroupDisplayBinding = new Binding("Key"),
            HasUnevenRows = true,
            IsPullToRefreshEnabled = false,
            Margin = new Thickness(0, 10, 0, 0),
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand
        };
        CalendarAppointmentsItemsList.SetBinding(ListView.ItemsSourceProperty, new Binding("GroupedAppointments"));
        SetProportionalBounds(CalendarAppointmentsItemsList);

        var groupHeaderTemplate = new DataTemplate();
        groupHeaderTemplate.LoadTemplate = new GroupHeaderTemplate().LoadDataTemplate;
        CalendarAppointmentsItemsList.GroupHeaderTemplate = groupHeaderTemplate;

        var calendarItemTemplate = new DataTemplate();
        calendarItemTemplate.LoadTemplate = new CalendarAppointmentTemplate().LoadDataTemplate;
        CalendarAppointmentsItemsList.ItemTemplate = calendarItemTemplate;

        calendarListContainer.Children.Add(CalendarAppointmentsItemsList);
        AppointmentsItemsCalendar.Children.Add(calendarListContainer);

        // Legend
        var legendContainer = new StackLayout
        {
            HeightRequest = 90,
            MinimumHeightRequest = 90,
            BackgroundColor = lightBackgroundColor,
            Margin = new Thickness(0),
            Padding = new Thickness(25, 25, 0, 25),
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand
        };

        var legendGrid = new Grid
        {
            BackgroundColor = Colors.Transparent,
            RowSpacing = 0,
            Padding = new Thickness(0, 0, 0, 0),
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand
        };
        SetProportionalBounds(legendGrid);
        legendGrid.RowDefinitions.Add(new RowDefinition(new GridLength(30)));
        legendGrid.RowDefinitions.Add(new RowDefinition(new GridLength(30)));
        legendGrid.RowDefinitions.Add(new RowDefinition(new GridLength(30)));
        legendGrid.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(30)));
        legendGrid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));

        legendGrid.Add(CreateLegendBullet("blue_bullet"), 0, 0);
        legendGrid.Add(CreateLegendLabel("Cites pendents"), 1, 0);
        legendGrid.Add(CreateLegendBullet("orange_bullet"), 0, 1);
        legendGrid.Add(CreateLegendLabel("Cites en procés de canvi de data"), 1, 1);
        legendGrid.Add(CreateLegendBullet("red_bullet"), 0, 2);
        legendGrid.Add(CreateLegendLabel("Cites en procés d'anul·lació"), 1, 2);

        legendContainer.Children.Add(legendGrid);
        AppointmentsItemsCalendar.Children.Add(legendContainer);
        ContentContainer.Children.Add(AppointmentsItemsCalendar);

        UpcomingAppointmentsContainer.Children.Add(noAppointmentsContainer);
        UpcomingAppointmentsContainer.Children.Add(ContentContainer);

        Content = UpcomingAppointmentsContainer;
    }

    #endregion

    private void MaybeLoadCalendar()
    {
        // The calendar is built only once; later calls return here, so the bar and the
        // calendar are never added to their containers twice.
        if (AppointmentsCalendar != null)
        {
            return;
        }

        // The calendar shows one month at a time.
        AppointmentsCalendar = new Plugin.Maui.Calendar.Controls.Calendar
        {
            CalendarView = ECalendarViewType.MonthView,
        };

        // Both handlers are attached only here, after the null guard, so they are subscribed once.
        AppointmentsCalendar.PropertyChanged += AppointmentsCalendar_PropertyChanged;
        CalendarAppointmentsItemsList.ItemSelected += AppointmentTapped;

        AddLayoutBarAndCalendar();
    }

    private void AppointmentTapped(object sender, Microsoft.Maui.Controls.SelectedItemChangedEventArgs e)
    {
        // A null selection holds no appointment to open, so it is ignored.
        if (e.SelectedItem == null)
        {
            return;
        }

        ((ListView)sender).SelectedItem = null; // de-select

        // Because the row was cleared just above, tapping the same row again raises ItemSelected
        // anew; the null event caused by clearing stops at the check above.
        var appointment = (AppointmentCalendarItemViewModel)e.SelectedItem;
        DelegatePage.ShowAppointmentDetailsModal(appointment.AppointmentId, true);
    }

    private void AddLayoutBarAndCalendar()
    {
        // Index 0 puts the layout bar ahead of the container's existing children.
        UpcomingAppointmentsContainer.Children.Insert(0, selectAppointmentLayoutButtonBar);
        // The calendar sits in the white container above the calendar list and the legend.
        AppointmentsCalendarContainer.Children.Add(AppointmentsCalendar);
    }

    private DataTemplate CreateAppointmentItemTemplate() {
        return new DataTemplate(() => {
            // Each item gets its own AppointmentItemView.
            var item = new AppointmentItemView();
            // "." passes the whole appointment object.
            item.SetBinding(AppointmentItemView.AppointmentProperty, new Binding("."));
            // Each card's context is its appointment, so the command is read from UpcomingView's
            // BindingContext instead.
            item.SetBinding(AppointmentItemView.ShowDetailsCommandProperty, new Binding("BindingContext.ShowDetailsCommand", source: UpcomingView));
            return item;
        });
    }

    private sealed class GroupHeaderTemplate
    {
        internal object LoadDataTemplate()
        {
            var label = new Label();
            var stackLayout = new StackLayout();
            var viewCell = new ViewCell();

            // Each group header row is a fixed 56 units high.
            viewCell.Height = 56;

            stackLayout.VerticalOptions = LayoutOptions.FillAndExpand;
            stackLayout.Padding = new Thickness(5);
            // Channels are 0–1 floats, so 0.898 × 255 ≈ 229.
            stackLayout.BackgroundColor = new Color(0.8980392f, 0.9529412f, 0.99215686f, 1f);

            // Binds to each group's Key property, so the header shows the group's name; grouped
            // items without a Key leave it blank.
            label.SetBinding(Label.TextProperty, "Key");
            // This matches primaryColor #0071B9: 0.443 × 255 ≈ 113 = 0x71 and 0.725 × 255 ≈ 185 =
            // 0xB9.
            label.TextColor = new Color(0f, 0.44313726f, 0.7254902f, 1f);
            label.FontAttributes = FontAttributes.None;
            label.Margin = new Thickness(24, 22, 0, 8);
            label.FontSize = Device.GetNamedSize(NamedSize.Medium, label.GetType());

            stackLayout.Children.Add(label);
            viewCell.View = stackLayout;
            return viewCell;
        }
    }

    private sealed class CalendarAppointmentTemplate
    {
        /// <summary>
        /// Creates a fresh card on every call, so no two cells share one view.
        /// </summary>
        internal object LoadDataTemplate()
        {
            // The card has no Appointment property set here; it reads its data from the
            // BindingContext bound below.
            var appointmentCalendarItemView = new AppointmentCalendarItemView();
            var viewCell = new ViewCell();
            // Binding "." makes each list item itself the card's context.
            appointmentCalendarItemView.SetBinding(BindableObject.BindingContextProperty, new Binding("."));
            viewCell.View = appointmentCalendarItemView;
            return viewCell;
        }
    }
}
