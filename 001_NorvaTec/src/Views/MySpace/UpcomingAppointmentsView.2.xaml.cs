using NorvaTec.Classes.UI;
using NorvaTec.Models;
using NorvaTec.ViewModels;
using System;
using Microsoft.Maui;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Controls;
using System.Linq;

namespace NorvaTec.Views.MySpace
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UpcomingAppointmentsView : ContentView
    {
        #region Constructor

        /// <summary>
        /// Builds the whole view tree in code; the list, the calendar and the empty-state message
        /// show or hide only through view-model bindings.
        /// </summary>
        public UpcomingAppointmentsView()
        {
            InitializeComponent();
        }

        #endregion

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

            var appointmentTemplate = new DataTemplate();
            var appointmentTemplateLoader = new ki
            {
                parentValues = new object[] { appointmentTemplate, AppointmentsItemsList, ContentContainer, UpcomingAppointmentsContainer, this },
                root = this
            };
            appointmentTemplate.LoadTemplate = appointmentTemplateLoader.LoadDataTemplate;
            AppointmentsItemsList.ItemTemplate = appointmentTemplate;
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
            var groupHeaderTemplateLoader = new kj
            {
                parentValues = new object[] { groupHeaderTemplate, CalendarAppointmentsItemsList, calendarListContainer, AppointmentsItemsCalendar, ContentContainer, UpcomingAppointmentsContainer, this },
                root = this
            };
            groupHeaderTemplate.LoadTemplate = groupHeaderTemplateLoader.LoadDataTemplate;
            CalendarAppointmentsItemsList.GroupHeaderTemplate = groupHeaderTemplate;

            var calendarItemTemplate = new DataTemplate();
            var calendarItemTemplateLoader = new kk
            {
                parentValues = new object[] { calendarItemTemplate, CalendarAppointmentsItemsList, calendarListContainer, AppointmentsItemsCalendar, ContentContainer, UpcomingAppointmentsContainer, this },
                root = this
            };
            calendarItemTemplate.LoadTemplate = calendarItemTemplateLoader.LoadDataTemplate;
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
    }
}
