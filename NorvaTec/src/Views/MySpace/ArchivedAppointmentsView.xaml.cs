/*
 * Shows a patient's past appointments either as a list or as a month calendar with a grouped day
 * list under it, switched by a layout button bar. The control tree is built in code by this
 * class's own InitializeComponent, and InitializeView then creates the view model as binding
 * context, the button bar and the calendar. The view model's flags drive which branch is visible
 * through bindings. UpdateCalendarViewWithAppointmentsAsync turns appointments into coloured
 * calendar days, LoadAppointments fetches them on demand, and tapping a calendar row opens details
 * through DelegatePage.
 */
using NorvaTec.Classes.UI;
using NorvaTec.Classes.Utils;
using NorvaTec.Models;
using NorvaTec.Services;
using NorvaTec.ViewModels;
using Plugin.Maui.Calendar.Enums;
using Plugin.Maui.Calendar.Models;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;

namespace NorvaTec.Views.MySpace;

public partial class ArchivedAppointmentsView : ContentView
{
    /// <summary>
    /// Shared by the placeholder text, legend labels, group headers and the calendar shadow line.
    /// </summary>
    private static readonly Color PrimaryBlue = Color.FromRgb(0, 113, 185);
    /// <summary>
    /// Background of the group headers, the top note, the calendar list and the legend.
    /// </summary>
    private static readonly Color LightBlue = Color.FromRgb(229, 243, 253);
    private static readonly Color SeparatorBlue = Color.FromRgb(200, 231, 240);
    /// <summary>
    /// Used only by SetFullBounds: with size-proportional flags, a width and height of 1 mean the
    /// whole parent.
    /// </summary>
    private static readonly Rect FullBounds = new Rect(0, 0, 1, 1);

    /// <summary>
    /// Always refers to this instance; assigned at the start of InitializeComponent.
    /// </summary>
    private ArchivedAppointmentsView ArchivedView;
    /// <summary>
    /// These controls are created in InitializeComponent and stay null until it has run.
    /// </summary>
    private StackLayout ArchivedAppointmentsContainer;
    private StackLayout ContentContainer;
    private CollectionView AppointmentsItemsList;
    private StackLayout AppointmentsItemsCalendar;
    private StackLayout AppointmentsCalendarContainer;
    private ListView CalendarAppointmentsItemsList;

    readonly AppointmentsRestAPIClientService appointmentsRestAPIClientService;
    private string _patientId;

    public string PatientId
    {
        get => _patientId;
        // The value reaches the view model only once it exists; during construction viewModel is
        // still null, so the view model gets the id through its own constructor instead.
        set
        {
            _patientId = value;
            if (viewModel != null)
            {
                viewModel.PatientId = value;
            }
        }
    }

    ArchivedAppointmentsViewModel viewModel;
    public AppointmentsPage DelegatePage { get; set; }

    SelectAppointmentLayoutButtonBarComponent selectAppointmentLayoutButtonBar;

    Plugin.Maui.Calendar.Controls.Calendar AppointmentsCalendar;

    /// <summary>
    /// Completed once the view is placed in the page, which happens only when its tab is first
    /// selected.
    /// </summary>
    readonly TaskCompletionSource<bool> loaded = new TaskCompletionSource<bool>();
    /// <summary>
    /// Callers can await this to act only after the view is in the page.
    /// </summary>
    public Task WhenLoaded => loaded.Task;

    /// <summary>
    /// Static, so every instance shares one template; the factory builds a new cell per header.
    /// </summary>
    static readonly DataTemplate GroupHeaderTemplate = new DataTemplate(() =>
    {
        var label = new Label
        {
            TextColor = PrimaryBlue,
            FontAttributes = FontAttributes.None,
            Margin = new Thickness(24, 22, 0, 8)
        };
        // Header text is each group's Key.
        label.SetBinding(Label.TextProperty, new Binding("Key"));
        // Medium named size, looked up for the label's own type.
        label.FontSize = Device.GetNamedSize(NamedSize.Medium, label.GetType());

        var layout = new StackLayout
        {
            VerticalOptions = LayoutOptions.FillAndExpand,
            Padding = new Thickness(5),
            BackgroundColor = LightBlue
        };
        layout.Children.Add(label);

        return new ViewCell
        {
            Height = 56,
            View = layout
        };
    });

    public ArchivedAppointmentsView(AppointmentsRestAPIClientService appointmentsRestAPIClientService, AppointmentsPage parentPage, string patientId)
    {
        this.appointmentsRestAPIClientService = appointmentsRestAPIClientService;
        DelegatePage = parentPage;
        PatientId = patientId;
        // InitializeView uses CalendarAppointmentsItemsList and the containers built here, so it
        // has to run second or those references would be null.
        InitializeComponent();
        InitializeView();
    }

    void InitializeView()
    {
        // The view model gets this view as well as the service and the patient id.
        BindingContext = viewModel = new ArchivedAppointmentsViewModel(appointmentsRestAPIClientService, this, PatientId);

        // The view opens in list mode.
        viewModel.ShowAppointmentsAsList = true;

        // onSelectedOptionIndex receives the bar's button presses.
        selectAppointmentLayoutButtonBar = new SelectAppointmentLayoutButtonBarComponent(onSelectedOptionIndex);

        AppointmentsCalendar = new Plugin.Maui.Calendar.Controls.Calendar
        {
            CalendarView = ECalendarViewType.MonthView,
        };
        // Recolours the selected day each time SelectedDate changes.
        AppointmentsCalendar.PropertyChanged += AppointmentsCalendar_PropertyChanged;
        CalendarAppointmentsItemsList.ItemSelected += AppointmentTapped;

        // Index 0 puts the layout bar ahead of the container's existing children.
        ArchivedAppointmentsContainer.Children.Insert(0, selectAppointmentLayoutButtonBar);
        // The calendar goes into the white container above the grouped list.
        AppointmentsCalendarContainer.Children.Add(AppointmentsCalendar);
    }

    protected override void OnParentSet()
    {
        base.OnParentSet();
        if (Parent != null)
        {
            // Parent can be set more than once; TrySetResult ignores later calls, where SetResult
            // would throw, and a later null parent does not reset the task.
            loaded.TrySetResult(true);
        }
    }

    void AppointmentsCalendar_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (e.PropertyName == "SelectedDate")
        {
            var HasEvents = false;
            var SelectedDateColor = Colors.Transparent;
            // With no matching day, FirstOrDefault gives the default pair, whose DateTime key is
            // in year 1 and whose value is null.
            var keyValuePair = AppointmentsCalendar.Events.FirstOrDefault(x => x.Key == AppointmentsCalendar.SelectedDate);

            // The year test detects that default pair before Value is read.
            if (keyValuePair.Key.Year > 1900)
            {
                if (keyValuePair.Value.Count > 0)
                {
                    HasEvents = true;
                    // The cast relies on each day's events being a list of AppointmentDate, as
                    // UpdateCalendarViewWithAppointmentsAsync builds them; the day's first
                    // appointment decides blue for attended or red for missed.
                    SelectedDateColor = ((List<AppointmentDate>)keyValuePair.Value)[0].HasAttended ? Color.FromArgb("#3C91BF") : Color.FromArgb("#F73C33");
                }
            }

            // A day with appointments gets white text on its blue or red fill; an empty day gets
            // blue text on white.
            AppointmentsCalendar.SelectedDayTextColor = HasEvents ? Colors.White : Color.FromArgb("#3C91BF");
            AppointmentsCalendar.SelectedDateColor = HasEvents ? Colors.White : Color.FromArgb("#3C91BF");
            AppointmentsCalendar.EventIndicatorSelectedTextColor = HasEvents ? Colors.White : Color.FromArgb("#3C91BF");
            AppointmentsCalendar.SelectedDayBackgroundColor = HasEvents ? SelectedDateColor : Colors.White;
        }
    }

    /// <summary>
    /// One calendar event per day, blue when the day's first appointment was attended and red
    /// when not; the most recent day is selected.
    /// </summary>
    public async Task UpdateCalendarViewWithAppointmentsAsync(List<Appointment> appointments)
    {
        // Runs on the main thread because it changes controls; callers may be on another thread.
        await MainThread.InvokeOnMainThreadAsync(() =>
        {
            // The list or calendar switch is hidden when there is nothing to show.
            selectAppointmentLayoutButtonBar.IsVisible = appointments.Count > 0;

            var events = new EventCollection();
            // One group per DateString; the first appointment of a group gives both the event
            // colour and the dictionary key.
            foreach (var day in appointments.GroupBy(appointment => appointment.DateString))
            {
                var itemsDay = day.Select(appointment => new AppointmentDate(appointment.Timestamp) { HasAttended = appointment.HasAttended }).ToList();
                var dayEvent = new DayEventCollection<AppointmentDate>(itemsDay[0].HasAttended ? Color.FromArgb("#3C91BF") : Color.FromArgb("#F73C33"), Colors.Transparent);
                dayEvent.AddRange(itemsDay);
                events.Add(itemsDay[0].timestamp, dayEvent);
            }

            // The whole collection is replaced, so days from an earlier patient or load do not
            // remain.
            AppointmentsCalendar.Events = events;
            if (events.Count > 0)
            {
                // The latest day is selected; for example with days on the 3rd and the 17th, the
                // 17th is chosen, and setting it raises SelectedDate so the handler colours it.
                AppointmentsCalendar.SelectedDate = events.Keys.Max();
            }
        });
    }

    public void CleanData()
    {
        viewModel.CleanData();
    }

    public async Task LoadAppointments(bool forceReload = false)
    {
        // For example, with five appointments already loaded and forceReload false, no request is
        // made.
        if (viewModel.Appointments.Count == 0 || forceReload)
        {
            await viewModel.ExecuteLoadAppointmentsCommand();
        }
    }

    void onSelectedOptionIndex(Object sender, EventArgs args)
    {
        // Index 0 means calendar and 1 means list; any other index leaves the mode as it is.
        SelectAppointmentLayoutButtonEventArgs event_args = args as SelectAppointmentLayoutButtonEventArgs;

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

    private void AppointmentTapped(object sender, SelectedItemChangedEventArgs e)
    {
        // A null selection holds no appointment to open, so it is ignored.
        if (e.SelectedItem == null)
        {
            return;
        }

        ((ListView)sender).SelectedItem = null; // de-select

        // Rows come from GroupedAppointments, whose items this cast expects to be
        // AppointmentCalendarItemViewModel.
        var appointment = (AppointmentCalendarItemViewModel)e.SelectedItem;
        DelegatePage.ShowAppointmentDetailsModal(appointment.AppointmentId, false);
    }

    /// <summary>
    /// Builds the whole tree in code. Visibility of each branch comes from view-model bindings, so
    /// BindingContext must expose those properties.
    /// </summary>
    private void InitializeComponent()
    {
        ArchivedView = this;

        ArchivedAppointmentsContainer = new StackLayout();

        var noAppointmentsContainer = new StackLayout
        {
            Margin = new Thickness(0),
            Padding = new Thickness(0),
            Spacing = 20,
            HorizontalOptions = LayoutOptions.CenterAndExpand,
            VerticalOptions = LayoutOptions.CenterAndExpand
        };
        noAppointmentsContainer.SetBinding(IsVisibleProperty, new Binding("ShowNoAppointmentsMsg"));
        SetFullBounds(noAppointmentsContainer);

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
            TextColor = PrimaryBlue,
            FontAttributes = FontAttributes.Bold,
            Margin = new Thickness(0),
            LineBreakMode = LineBreakMode.WordWrap,
            FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label))
        });

        ArchivedAppointmentsContainer.Children.Add(noAppointmentsContainer);

        ContentContainer = new StackLayout
        {
            Margin = new Thickness(0),
            Padding = new Thickness(0),
            Spacing = 0,
            HorizontalOptions = LayoutOptions.CenterAndExpand,
            VerticalOptions = LayoutOptions.CenterAndExpand
        };
        ContentContainer.SetBinding(IsVisibleProperty, new Binding("ShowContentContainer"));
        SetFullBounds(ContentContainer);

        ContentContainer.Children.Add(new Label
        {
            BackgroundColor = LightBlue,
            HorizontalTextAlignment = TextAlignment.Start,
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Start,
            FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
            FontAttributes = FontAttributes.Bold,
            TextColor = PrimaryBlue,
            Margin = new Thickness(20, 20, 20, 10),
            Text = "Visualització de cites limitada als darrers dos anys"
        });

        AppointmentsItemsList = new CollectionView
        {
            SelectionMode = SelectionMode.None,
            BackgroundColor = Colors.Transparent,
            ItemSizingStrategy = ItemSizingStrategy.MeasureAllItems,
            Margin = new Thickness(0),
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand
        };
        AppointmentsItemsList.SetBinding(IsVisibleProperty, new Binding("ShowAppointmentsAsList", BindingMode.OneWay));
        AppointmentsItemsList.SetBinding(ItemsView.ItemsSourceProperty, new Binding("Appointments"));
        SetFullBounds(AppointmentsItemsList);
        AppointmentsItemsList.ItemTemplate = CreateAppointmentItemTemplate();
        ContentContainer.Children.Add(AppointmentsItemsList);

        AppointmentsItemsCalendar = new StackLayout
        {
            Spacing = 0,
            BackgroundColor = Colors.Transparent,
            Margin = new Thickness(0),
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand
        };
        AppointmentsItemsCalendar.SetBinding(IsVisibleProperty, new Binding("ShowAppointmentsAsCalendar", BindingMode.OneWay));
        SetFullBounds(AppointmentsItemsCalendar);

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
            BackgroundColor = LightBlue,
            Margin = new Thickness(0, 0, 0, 0),
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand
        };
        SetFullBounds(calendarListContainer);

        var shadowLine = new Button
        {
            HeightRequest = 1,
            Margin = new Thickness(0),
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand,
            BackgroundColor = Colors.White
        };
        SetFullBounds(shadowLine);
        shadowLine.Effects.Add(new ViewShadowEffect
        {
            DistanceX = 0f,
            DistanceY = 3f,
            Radius = 0f,
            Color = PrimaryBlue
        });
        calendarListContainer.Children.Add(shadowLine);

        CalendarAppointmentsItemsList = new ListView(ListViewCachingStrategy.RecycleElement)
        {
            SelectionMode = ListViewSelectionMode.Single,
            IsGroupingEnabled = true,
            BackgroundColor = Colors.Transparent,
            SeparatorVisibility = SeparatorVisibility.Default,
            SeparatorColor = SeparatorBlue,
            GroupDisplayBinding = new Binding("Key"),
            HasUnevenRows = true,
            IsPullToRefreshEnabled = false,
            Margin = new Thickness(0, 10, 0, 0),
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand
        };
        CalendarAppointmentsItemsList.SetBinding(ListView.ItemsSourceProperty, new Binding("GroupedAppointments"));
        SetFullBounds(CalendarAppointmentsItemsList);
        CalendarAppointmentsItemsList.GroupHeaderTemplate = GroupHeaderTemplate;
        CalendarAppointmentsItemsList.ItemTemplate = CreateCalendarItemTemplate();
        calendarListContainer.Children.Add(CalendarAppointmentsItemsList);

        AppointmentsItemsCalendar.Children.Add(calendarListContainer);

        var legendContainer = new StackLayout
        {
            HeightRequest = 60,
            MinimumHeightRequest = 90,
            BackgroundColor = LightBlue,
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
        SetFullBounds(legendGrid);
        legendGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
        legendGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
        legendGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30) });
        legendGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

        var attendedBullet = CreateLegendBullet("blue_bullet");
        Grid.SetRow(attendedBullet, 0);
        Grid.SetColumn(attendedBullet, 0);
        legendGrid.Children.Add(attendedBullet);

        var attendedLabel = CreateLegendLabel("Cites presentades");
        Grid.SetRow(attendedLabel, 0);
        Grid.SetColumn(attendedLabel, 1);
        legendGrid.Children.Add(attendedLabel);

        var missedBullet = CreateLegendBullet("red_bullet");
        Grid.SetRow(missedBullet, 1);
        Grid.SetColumn(missedBullet, 0);
        legendGrid.Children.Add(missedBullet);

        var missedLabel = CreateLegendLabel("Cites no presentades");
        Grid.SetRow(missedLabel, 1);
        Grid.SetColumn(missedLabel, 1);
        legendGrid.Children.Add(missedLabel);

        legendContainer.Children.Add(legendGrid);
        AppointmentsItemsCalendar.Children.Add(legendContainer);

        ContentContainer.Children.Add(AppointmentsItemsCalendar);
        ArchivedAppointmentsContainer.Children.Add(ContentContainer);

        Content = ArchivedAppointmentsContainer;
    }

    /// <summary>
    /// Builds the bullet cell of the legend grid from an image file.
    /// </summary>
    private static AbsoluteLayout CreateLegendBullet(string imageFile)
    {
        // Wrapping the image in an AbsoluteLayout lets SetFullBounds stretch it to the grid cell.
        var container = new AbsoluteLayout
        {
            Margin = new Thickness(0)
        };

        // An 18 by 18 image moved 5 units down from the top of its cell.
        var bullet = new Image
        {
            Margin = new Thickness(0, 5, 0, 0),
            BackgroundColor = Colors.Transparent,
            WidthRequest = 18,
            MinimumWidthRequest = 18,
            HeightRequest = 18,
            MinimumHeightRequest = 18,
            Source = ImageSource.FromFile(imageFile),
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.StartAndExpand
        };
        SetFullBounds(bullet);
        container.Children.Add(bullet);

        return container;
    }

    /// <summary>
    /// Legend text, in the small named size and the primary blue.
    /// </summary>
    private static Label CreateLegendLabel(string text)
    {
        return new Label
        {
            BackgroundColor = Colors.Transparent,
            VerticalTextAlignment = TextAlignment.Center,
            Text = text,
            TextColor = PrimaryBlue,
            FontAttributes = FontAttributes.None,
            Margin = new Thickness(0),
            FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
        };
    }

    /// <summary>
    /// Sets bounds 0,0,1,1 with only SizeProportional, so width and height are 100% of the parent
    /// while X and Y stay absolute at 0. These attached properties take effect only when the view's
    /// parent is an AbsoluteLayout; under StackLayout or Grid parents they are ignored.
    /// </summary>
    private static void SetFullBounds(BindableObject view)
    {
        AbsoluteLayout.SetLayoutBounds(view, FullBounds);
        AbsoluteLayout.SetLayoutFlags(view, AbsoluteLayoutFlags.SizeProportional);
    }

    private DataTemplate CreateAppointmentItemTemplate()
    {
        // An instance method, unlike CreateCalendarItemTemplate, because the factory reads the
        // ArchivedView field.
        return new DataTemplate(() =>
        {
            var itemView = new AppointmentItemView();
            // Binds the whole item, not a property of it.
            itemView.SetBinding(AppointmentItemView.AppointmentProperty, new Binding("."));
            // Each item's own binding context is the appointment, so the command is bound through
            // the element named ArchivedView to reach the screen's view model.
            itemView.SetBinding(AppointmentItemView.ShowDetailsCommandProperty,
                new Binding("BindingContext.ShowDetailsCommand", source: ArchivedView));
            return itemView;
        });
    }

    /// <summary>
    /// Static, since nothing from the instance is used.
    /// </summary>
    private static DataTemplate CreateCalendarItemTemplate()
    {
        // The factory runs per created row, giving each row its own card.
        return new DataTemplate(() =>
        {
            var itemView = new AppointmentCalendarItemView();
            // Path "." binds the card's BindingContext to the row's own context, so each card
            // shows the appointment that row is bound to.
            itemView.SetBinding(BindingContextProperty, new Binding("."));
            // ListView item templates must produce cells, so the card is wrapped in a ViewCell.
            return new ViewCell { View = itemView };
        });
    }
}
