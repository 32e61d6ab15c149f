using NorvaTec.Classes.UI;
using NorvaTec.ViewModels;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;

namespace NorvaTec.Views.MySpace;

public partial class ArchivedAppointmentsView : ContentView
{
    /// <summary>
    /// Shared by the placeholder text, legend labels and the calendar shadow line.
    /// </summary>
    private static readonly Color PrimaryBlue = Color.FromRgb(0, 113, 185);
    private static readonly Color LightBlue = Color.FromRgb(229, 243, 253);
    private static readonly Color SeparatorBlue = Color.FromRgb(200, 231, 240);
    private static readonly Rect FullBounds = new Rect(0, 0, 1, 1);

    /// <summary>
    /// Always refers to this instance; assigned at the start of InitializeComponent.
    /// </summary>
    private ArchivedAppointmentsView ArchivedView;
    private StackLayout ArchivedAppointmentsContainer;
    private StackLayout ContentContainer;
    private CollectionView AppointmentsItemsList;
    private StackLayout AppointmentsItemsCalendar;
    private StackLayout AppointmentsCalendarContainer;
    private ListView CalendarAppointmentsItemsList;

    public ArchivedAppointmentsView()
    {
        InitializeComponent();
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
        AppointmentsItemsList.ItemTemplate = new DataTemplate(new AppointmentItemTemplate { root = this }.LoadDataTemplate);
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
        CalendarAppointmentsItemsList.GroupHeaderTemplate = new DataTemplate(new GroupHeaderTemplate { root = this }.LoadDataTemplate);
        CalendarAppointmentsItemsList.ItemTemplate = new DataTemplate(new CalendarAppointmentTemplate { root = this }.LoadDataTemplate);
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

    private static AbsoluteLayout CreateLegendBullet(string imageFile)
    {
        // Wrapping the image in an AbsoluteLayout lets SetFullBounds stretch it to the grid cell.
        var container = new AbsoluteLayout
        {
            Margin = new Thickness(0)
        };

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
}
