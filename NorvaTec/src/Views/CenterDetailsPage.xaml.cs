/*
 * Shows one hospital's details: an image carousel, a pair of tab buttons and the content of the
 * selected tab, all inside the scroll view ContentContainer. The constructor builds these views in
 * code and fills the carousel from the hospital's enabled images. While scrolling, OnScroll moves
 * the tab buttons out of the scroll content into a container on LayoutContainer once the carousel
 * has scrolled away, and moves them back when it returns. The side menu is one shared instance, so
 * OnAppearing points it at this page again, and the notification badge subscription exists only
 * while the page is visible.
 */
using Acr.UserDialogs;
using NorvaTec.ViewModels;
using NorvaTec.Models;
using System;
using System.Threading.Tasks;
using NorvaTec.Services;
using System.Collections.Generic;
using NorvaTec.Classes.UI;
using NorvaTec.Views.Centers;
using NorvaTec.Classes.Utils;

namespace NorvaTec.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class CenterDetailsPage
{
    private readonly HospitalPersistentDataStore hospitalPersistentDataStore;
    private readonly NotificationsClientService notificationsClientService;
    /// <summary>
    /// Shared with other pages; the constructor and OnAppearing each set its CurrentPage to this
    /// page.
    /// </summary>
    private SideMenuComponent SideMenu;
    private CenterInfoView informationView;
    private CenterServicesView servicesView;
    private CarouselView carouselView;
    private ContentView activeContentView;
    private TabButtonGroupComponent TabButtonGroup;
    /// <summary>
    /// Holds the tab buttons while they scroll with the content.
    /// </summary>
    private StackLayout scrollTabButtonGroupContainer;
    /// <summary>
    /// Holds the tab buttons while they are pinned on LayoutContainer, outside the scroll view.
    /// </summary>
    private StackLayout pageTabButtonGroupContainer;
    private StackLayout scrollLayoutContainer;
    /// <summary>
    /// True while the tab buttons sit in pageTabButtonGroupContainer. OnScroll checks it so the
    /// buttons move only when they cross the carousel's bottom edge, not on every scroll event.
    /// </summary>
    private bool tabButtonsFixedOnTop;
    private string HospitalName;
    private CenterDetailsViewModel viewModel;

    public CenterDetailsPage(HospitalPersistentDataStore _hospitalPersistentDataStore, NotificationsClientService _notificationsClientService, string title, string hospitalId, string hospitalCode)
    {
        HospitalName = string.Empty;

        hospitalPersistentDataStore = _hospitalPersistentDataStore;
        notificationsClientService = _notificationsClientService;

        Section = new Section()
        {
            Id = SectionIdentificator.CENTRES,
            Title = "Centres",
            IsRoot = true,
            Image = "icona_menu_principal_centres",
            IsRestricted = false
        };

        InitializeComponent();

        SideMenu = SideMenuComponent.instancia;
        SideMenu.CurrentPage = this;

        NavigationPage.SetBackButtonTitle(this, "");
        Title = "";

        HospitalName = title;

        BindingContext = viewModel = new CenterDetailsViewModel(hospitalPersistentDataStore, hospitalId);

        #region Fill CarouselView

        string folderPath = string.Concat(hospitalPersistentDataStore.http.APIUrl(), "/files/center/", hospitalCode, "/image/");
        // Only names mapped to true become image paths. For example, {"a.jpg": true, "b.jpg":
        // false} yields the single path folderPath + "a.jpg".
        Dictionary<string, bool> enabledImageNames = hospitalPersistentDataStore.GetHospitalWithId(hospitalId).GetEnabledImages();
        List<string> enabledImagePaths = new List<string>();
        foreach(KeyValuePair<string, bool> kvp in enabledImageNames)
        {
            if(kvp.Value)
            {
                enabledImagePaths.Add(folderPath + kvp.Key);
            }
        }

        // The height is 0.66 of the main page width, so a 400-unit-wide page gives a 264-unit-tall
        // carousel.
        carouselView = new CarouselView { HeightRequest = Application.Current.MainPage.Width * 0.66f };
        carouselView.ItemsSource = enabledImagePaths;
        carouselView.ItemTemplate = new DataTemplate(() =>
        {
            Image image = new Image
            {
                Aspect = Aspect.AspectFill
            };
            image.HorizontalOptions = LayoutOptions.Fill;
            image.VerticalOptions = LayoutOptions.Fill;
            // Each item is a URL string, so the binding path "." uses the item itself as the image
            // source.
            image.SetBinding(Image.SourceProperty, ".");
            return image;
        });

        View carouselContainer = carouselView;

        // With zero or one image no indicator is attached; with two or more the indicator is
        // linked, and the stack holding the carousel and its indicator goes into the scroll
        // layout below.
        if (enabledImagePaths.Count > 1)
        {
            IndicatorView indicatorView = new IndicatorView
            {
                IndicatorColor = Colors.LightGray,
                SelectedIndicatorColor = Color.FromArgb("#0071b9"),
                HorizontalOptions = LayoutOptions.Center
            };

            carouselView.IndicatorView = indicatorView;

            VerticalStackLayout stack = new VerticalStackLayout();
            stack.Children.Add(carouselView);
            stack.Children.Add(indicatorView);
            carouselContainer = stack;
        }
        #endregion

        // The two tabs each get half the page width, so together they span it; 400 units gives two
        // 200-unit tabs.
        double tabButtonWidth = Application.Current.MainPage.Width/2;

        #region Tab Buttons
        TabButtonGroup = new TabButtonGroupComponent(HospitalName);
        TabButtonGroup.AddTab("ON SOM?", tabButtonWidth, OnInformacioTabSelected);
        TabButtonGroup.AddTab("SERVEIS", tabButtonWidth, OnServeisTabSelected);
        tabButtonsFixedOnTop = false;

        scrollTabButtonGroupContainer = new StackLayout
        {
            Spacing = 0,
            HeightRequest = 90,
            WidthRequest = TabButtonGroup.Width,
            MinimumHeightRequest = 90,
            BackgroundColor = Color.FromArgb("#0071b9")
        };
        scrollTabButtonGroupContainer.Children.Add(TabButtonGroup);

        pageTabButtonGroupContainer = new StackLayout
        {
            Spacing = 0,
            HeightRequest = 90,
            WidthRequest = TabButtonGroup.Width,
            BackgroundColor = Colors.Transparent
        };
        #endregion

        // Both tab views share the page's view model and are built once. Switching tabs only swaps
        // their Content into activeContentView.
        informationView = new CenterInfoView(viewModel);
        servicesView = new CenterServicesView(viewModel);

        #region Content for tab buttons
        activeContentView = new ContentView
        {
            BackgroundColor = Colors.Transparent,
            HorizontalOptions = LayoutOptions.Fill,
            VerticalOptions = LayoutOptions.Fill,
            Content = informationView.Content
        };
        #endregion

        scrollLayoutContainer = new StackLayout
        {
            Spacing = 0,
            BackgroundColor = Colors.Transparent,
            Margin = new Thickness(0, 0, 0, 0),
            HorizontalOptions = LayoutOptions.Fill,
            VerticalOptions = LayoutOptions.Fill
        };
        scrollLayoutContainer.Children.Add(carouselContainer);
        scrollLayoutContainer.Children.Add(scrollTabButtonGroupContainer);
        scrollLayoutContainer.Children.Add(activeContentView);
        ContentContainer.Content = scrollLayoutContainer;
        // The scroll position drives where the tab buttons live; see OnScroll.
        ContentContainer.Scrolled += OnScroll;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();

        // Another page may have taken over the shared menu while this one was hidden, so it is
        // pointed back here.
        SideMenu.CurrentPage = this;

        Dispatcher.Dispatch(async () =>
        {
            await Task.Delay(300);
            notificationsClientService.UpdateToolbarItemBadge(this, NotificationToolbarItem);
            // Any later badge-update message from the notifications service refreshes this page's
            // toolbar badge. OnDisappearing removes the subscription, so it is active only while
            // the page is shown.
            MessagingCenter.Subscribe<NotificationsClientService> (this, "UpdateNotificationsBadge", (sender) =>
            {
                notificationsClientService.UpdateToolbarItemBadge(this, NotificationToolbarItem);
            });
            await Task.Delay(300);
            // The shared menu is attached to this page's LayoutContainer only if it has not yet
            // loaded a scroll view.
            if (!SideMenu.loadedScrollView) SideMenu.InitWithLayout(LayoutContainer);
        });
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        // Matches the subscription made in OnAppearing.
        MessagingCenter.Unsubscribe<NotificationsClientService>(this, "UpdateNotificationsBadge");

        // AnimateMenu runs only when the menu is showing as the page leaves.
        if (SideMenu.MenuShowing)
        {
            SideMenu.AnimateMenu();
        }
    }

    private void OnInformacioTabSelected(object sender, EventArgs args)
    {
        Dispatcher.Dispatch(async () =>
        {
            // While the tabs are pinned, scrolling to the top brings ScrollY above the carousel's
            // bottom edge, so OnScroll moves the buttons back into the scroll content.
            if(DeviceInfo.Platform == DevicePlatform.Android || tabButtonsFixedOnTop)
            {
                // Cap animació sobretot per Android
                _ = ContentContainer.ScrollToAsync(0, 0, false);
                activeContentView.Content = informationView.Content;
            } else
            {
                // Primer carregem el contingut i després fem l'animació
                activeContentView.Content = informationView.Content;
                await ContentContainer.ScrollToAsync(0, 0, true);
                // Arreglem el problema de que les etiquetes de la ScrollView es queden invisibles fins a tocarles
                _ = ContentContainer.ScrollToAsync(0, 0, false);
            }
        });
    }

    private void OnServeisTabSelected(object sender, EventArgs args)
    {
        Dispatcher.Dispatch(async () =>
        {
            if(DeviceInfo.Platform == DevicePlatform.Android || tabButtonsFixedOnTop)
            {
                // Cap animació sobretot per Android
                _ = ContentContainer.ScrollToAsync(0, 0, false);
                activeContentView.Content = servicesView.Content;
            } else
            {
                // Primer carregem el contingut i després fem l'animació
                activeContentView.Content = servicesView.Content;
                await ContentContainer.ScrollToAsync(0, 0, true);
                // Arreglem el problema de que les etiquetes de la ScrollView es queden invisibles fins a tocarles
                _ = ContentContainer.ScrollToAsync(0, 0, false);
            }
        });
    }

    private async void ShowNotifications(object sender, EventArgs e)
    {
        // The notifications page comes from PageFactory and is pushed onto this page's navigation
        // stack.
        await Navigation.PushAsync(PageFactory.CreateNotificationsPage());
    }

    private async void AnimateSideMenu(object sender, EventArgs e)
    {
        await SideMenu.AnimateMenu();
    }

    void OnScroll(object sender, ScrolledEventArgs e)
    {
        // The threshold is the carousel's bottom edge. With Bounds.Y 0 and height 264, a ScrollY
        // of 270 pins the tabs and a later ScrollY of 250 unpins them.
        if (e.ScrollY >= carouselView.Bounds.Y + carouselView.Bounds.Height && !tabButtonsFixedOnTop)
        {

            // A view can have only one parent, so the buttons are detached from their current
            // layout before being added to the other container.
            if (TabButtonGroup.Parent is Layout lt)
            {
                lt.Remove(TabButtonGroup);
            }

            pageTabButtonGroupContainer.Children.Add(TabButtonGroup);
            // The container is detached from any current parent first, so it is never added to
            // LayoutContainer twice across repeated pin and unpin cycles.
            if (pageTabButtonGroupContainer.Parent is Layout parent)
            {
                parent.Remove(pageTabButtonGroupContainer);
            }
            LayoutContainer.Children.Add(pageTabButtonGroupContainer);
            tabButtonsFixedOnTop = true;
            // The container added last would otherwise be drawn above the shared side menu.
            SideMenu.BringToFront();
        } else if (e.ScrollY < carouselView.Bounds.Y + carouselView.Bounds.Height && tabButtonsFixedOnTop)
        {
            if (TabButtonGroup.Parent is Layout lt)
            {
                lt.Remove(TabButtonGroup);
            }
            // pageTabButtonGroupContainer stays on LayoutContainer, empty and transparent, until
            // the next time the buttons are pinned.
            scrollTabButtonGroupContainer.Children.Add(TabButtonGroup);
            tabButtonsFixedOnTop = false;
            SideMenu.BringToFront();
        }
    }
}
