/*
 * Builds a page that stacks an image carousel, a two-tab button bar and a content area inside a
 * scroll container, and swaps the content area between two views when a tab is chosen. Scrolling
 * past the carousel moves the tab bar out of the scrolling stack into a fixed container on the
 * page layout, and scrolling back up returns it. On Android the controls are built on the first
 * appearance after a delay; on other platforms they are built in the constructor. Each appearance
 * refreshes the notification badge and subscribes to badge updates, and leaving the page
 * unsubscribes and closes the shared side menu if it is open.
 */
using NorvaTec.Classes.UI;
using NorvaTec.Classes.Utils;
using NorvaTec.Models;
using NorvaTec.Services;
using NorvaTec.ViewModels;
using NorvaTec.Views.Contribute;
using NorvaTec.Views.Shared;

namespace NorvaTec.Views;

public partial class ContributePage : ZenratoContentPage
{
    /// <summary>
    /// Only used here to read the API base URL for the carousel image addresses.
    /// </summary>
    private readonly HospitalPersistentDataStore hospitalPersistentDataStore;
    private readonly ProjectPersistentDataStore projectPersistentDataStore;
    private readonly NotificationsClientService notificationsClientService;
    /// <summary>
    /// Shared instance taken from SideMenuComponent.instancia; the page registers itself as its
    /// current page here and again on every appearance.
    /// </summary>
    private SideMenuComponent SideMenu;

    /// <summary>
    /// Only the Content of each of these views is placed into activeContentView; the view objects
    /// themselves are never added to the layout.
    /// </summary>
    private HearthView hearthView;
    private DonationsView donationsView;

    private CarouselView carouselView;

    private ContentView activeContentView;
    private TabButtonGroupComponent TabButtonGroup;

    private StackLayout scrollTabButtonGroupContainer;
    private StackLayout pageTabButtonGroupContainer;
    private StackLayout scrollLayoutContainer;
    /// <summary>
    /// True while the tab bar sits in pageTabButtonGroupContainer; it keeps
    /// ContentContainer_Scrolled from moving the bar again on every scroll event and selects how
    /// the tab handlers scroll.
    /// </summary>
    private bool tabButtonsFixedOnTop;

    private ContributeProjectsViewModel viewModel;

    /// <summary>
    /// Makes the Android build in OnAppearing run once, even though the page can appear many times.
    /// </summary>
    private bool PageAppeared = false;

    public ContributePage(
        HospitalPersistentDataStore _hospitalPersistentDataStore,
        ProjectPersistentDataStore _projectPersistentDataStore,
        NotificationsClientService _notificationsClientService
    )
    {
        hospitalPersistentDataStore = _hospitalPersistentDataStore;
        projectPersistentDataStore = _projectPersistentDataStore;
        notificationsClientService = _notificationsClientService;

        Section = new Section()
        {
            Id = SectionIdentificator.COLLABORA,
            Title = "Col·labora",
            IsRoot = true,
            Image = "icona_menu_principal_colabora",
            IsRestricted = false
        };

        InitializeComponent();

        SideMenu = SideMenuComponent.instancia;
        SideMenu.CurrentPage = this;
        NavigationPage.SetBackButtonTitle(this, "");

        // The view model is created before RenderComponents, which passes it to HearthView.
        BindingContext = viewModel = new ContributeProjectsViewModel(projectPersistentDataStore);
        Title = "Col·labora";

        // Android skips this and builds the controls from OnAppearing instead.
        if (DeviceInfo.Platform != DevicePlatform.Android)
        {
            RenderComponents();
        }
    }

    private void RenderComponents()
    {
        var imagesUrl = $"{hospitalPersistentDataStore.http.APIUrl()}/files/contribute/image/";

        // The height scales with the main page width, e.g. a width of 390 gives 390 × 0.66 =
        // 257.4.
        carouselView = new CarouselView
        {
            HeightRequest = Application.Current.MainPage.Width * 0.66f,
            ItemsSource = new string[4] { $"{imagesUrl}1", $"{imagesUrl}2", $"{imagesUrl}3", $"{imagesUrl}4" },
            ItemTemplate = new DataTemplate(() =>
            {
                var image = new Image
                {
                    Aspect = Aspect.AspectFill,
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Fill,
                };

                // The "." path binds each item itself, the URL string, as the image source.
                image.SetBinding(Image.SourceProperty, ".");

                return image;
            })
        };

        var indicatorView = new IndicatorView
        {
            IndicatorColor = Colors.LightGray,
            SelectedIndicatorColor = Color.FromArgb("#0071b9"),
            HorizontalOptions = LayoutOptions.Center
        };
        carouselView.IndicatorView = indicatorView;

        var carouselContainer = new VerticalStackLayout();
        carouselContainer.Children.Add(carouselView);
        carouselContainer.Children.Add(indicatorView);

        // Each of the two tabs gets half the page width, so together they span it.
        var buttonsWidth = Application.Current.MainPage.Width / 2;

        TabButtonGroup = new TabButtonGroupComponent("");
        TabButtonGroup.AddTab("POSEM-HI EL COR", buttonsWidth, OnHearthTabSelected);
        TabButtonGroup.AddTab("FEU UNA DONACIÓ", buttonsWidth, OnDonationsTabSelected);

        tabButtonsFixedOnTop = false;

        scrollTabButtonGroupContainer = new StackLayout
        {
            Spacing = 0,
            HeightRequest = 40,
            WidthRequest = TabButtonGroup.Width,
            MinimumHeightRequest = 40,
            BackgroundColor = Color.FromArgb("#0071b9")
        };
        scrollTabButtonGroupContainer.Children.Add(TabButtonGroup);

        // Its size is copied from the tab bar when it is built; it stays out of the layout until
        // the first scroll past the carousel.
        pageTabButtonGroupContainer = new StackLayout
        {
            Spacing = 0,
            HeightRequest = TabButtonGroup.Height,
            WidthRequest = TabButtonGroup.Width,
            BackgroundColor = Colors.Transparent
        };

        hearthView = new HearthView(viewModel);
        donationsView = new DonationsView();

        // Starts showing the hearth content, matching the first tab added.
        activeContentView = new ContentView
        {
            BackgroundColor = Color.FromArgb("#fffffe"),
            HorizontalOptions = LayoutOptions.Fill,
            VerticalOptions = LayoutOptions.Fill,
            Content = hearthView.Content
        };

        scrollLayoutContainer = new StackLayout
        {
            Spacing = 0,
            BackgroundColor = Color.FromArgb("#fffffe"),
            Margin = new Thickness(0, 0, 0, 0),
            HorizontalOptions = LayoutOptions.Fill,
            VerticalOptions = LayoutOptions.Fill
        };
        // The carousel goes into the scroll layout inside carouselContainer, with its indicator.
        scrollLayoutContainer.Children.Add(carouselContainer);
        scrollLayoutContainer.Children.Add(scrollTabButtonGroupContainer);
        scrollLayoutContainer.Children.Add(activeContentView);

        ContentContainer.Content = scrollLayoutContainer;
        // Scrolled drives the moves between the scrolling and fixed tab bar containers.
        ContentContainer.Scrolled += ContentContainer_Scrolled;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();

        SideMenu.CurrentPage = this;

        // Only the first Android appearance builds the controls, after a 300 ms delay.
        if (!PageAppeared && DeviceInfo.Platform == DevicePlatform.Android) {
            PageAppeared = true;

            Dispatcher.Dispatch(async () =>
            {
                await Task.Delay(300);
                
                RenderComponents();
            });
        }

        // The badge update and side menu setup run 300 ms and 600 ms after appearing.
        Dispatcher.Dispatch(async () =>
        {
            await Task.Delay(300);

            notificationsClientService.UpdateToolbarItemBadge(this, NotificationToolbarItem);

            // Paired with the Unsubscribe in OnDisappearing, so the page reacts to badge messages
            // only while shown.
            MessagingCenter.Subscribe<NotificationsClientService>(this, "UpdateNotificationsBadge", (sender) =>
            {
                notificationsClientService.UpdateToolbarItemBadge(this, NotificationToolbarItem);
            });

            await Task.Delay(300);

            // The shared side menu is attached to this page's layout only if no page has loaded it
            // yet.
            if (!SideMenu.loadedScrollView)
            {
                SideMenu.InitWithLayout(LayoutContainer);
            }
        });
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();

        MessagingCenter.Unsubscribe<NotificationsClientService>(this, "UpdateNotificationsBadge");

        // A side menu left open is animated closed when the page goes away.
        if (SideMenu.MenuShowing)
        {
            SideMenu.AnimateMenu();
        }
    }

    private void OnHearthTabSelected(object sender, EventArgs args)
    {
        Dispatcher.Dispatch(async () =>
        {
            // With the bar fixed or on Android, the page jumps to the top without animation before
            // the content swap.
            if (DeviceInfo.Platform == DevicePlatform.Android || tabButtonsFixedOnTop)
            {
                ContentContainer.ScrollToAsync(0, 0, false);
                activeContentView.Content = hearthView.Content;
            }
            else
            {
                // Otherwise the content is swapped first, then an animated scroll to the top is
                // awaited, followed by a second, unanimated scroll to the same point.
                activeContentView.Content = hearthView.Content;
                await ContentContainer.ScrollToAsync(0, 0, true);
                ContentContainer.ScrollToAsync(0, 0, false);
            }
        });
    }

    private void OnDonationsTabSelected(object sender, EventArgs args)
    {
        Dispatcher.Dispatch(async () =>
        {
            if (DeviceInfo.Platform == DevicePlatform.Android || tabButtonsFixedOnTop)
            {
                ContentContainer.ScrollToAsync(0, 0, false);
                activeContentView.Content = donationsView.Content;
            }
            else
            {
                activeContentView.Content = donationsView.Content;
                await ContentContainer.ScrollToAsync(0, 0, true);
                ContentContainer.ScrollToAsync(0, 0, false);
            }
        });
    }

    private async void ShowNotifications(object sender, EventArgs e)
    {
        await Navigation.PushAsync(PageFactory.CreateNotificationsPage());
    }

    private async void AnimateSideMenu(object sender, EventArgs e)
    {
        await SideMenu.AnimateMenu();
    }

    private void ContentContainer_Scrolled(object sender, ScrolledEventArgs e)
    {
        // The threshold is the carousel's bottom edge, e.g. Y 0 and height 257.4 fix the bar once
        // ScrollY reaches 257.4.
        if (e.ScrollY >= carouselView.Bounds.Y + carouselView.Bounds.Height && !tabButtonsFixedOnTop)
        {
            (TabButtonGroup.Parent as Layout)?.Remove(TabButtonGroup);

            pageTabButtonGroupContainer.Children.Add(TabButtonGroup);

            (pageTabButtonGroupContainer.Parent as Layout)?.Remove(pageTabButtonGroupContainer);

            // Adding the container to LayoutContainer puts it outside the scroll view, so it stays
            // at the top while content scrolls.
            LayoutContainer.Children.Add(pageTabButtonGroupContainer);

            tabButtonsFixedOnTop = true;

            // Keeps the side menu drawn above the newly added tab container.
            SideMenu.BringToFront();
        }
        else if (e.ScrollY < carouselView.Bounds.Y + carouselView.Bounds.Height && tabButtonsFixedOnTop)
        {
            (TabButtonGroup.Parent as Layout)?.Remove(TabButtonGroup);

            // Back in its scroll slot, the bar scrolls with the content again.
            scrollTabButtonGroupContainer.Children.Add(TabButtonGroup);

            tabButtonsFixedOnTop = false;

            SideMenu.BringToFront();
        }
    }
}
