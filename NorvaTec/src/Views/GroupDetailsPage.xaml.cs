/*
 * Builds a group's details page: a swipeable carousel of the group's enabled images, a blue title
 * bar and the group's contents view, stacked in one scroll container. Scrolling past the carousel
 * moves the title bar out of the scroll content into a fixed holder on the page layout, and
 * scrolling back returns it. OnAppearing and OnDisappearing add and drop MessagingCenter
 * subscriptions for opening web content and refreshing the notification badge. The modalViewOpened
 * flag is set before any modal web view is pushed, so the OpenWebView subscription survives that
 * modal. An optional start content opens in a modal web view about a second after construction.
 */
using NorvaTec.Classes.UI;
using NorvaTec.Models;
using NorvaTec.Services;
using NorvaTec.Views.Groups;
using NorvaTec.Views.Groups.GroupDetails;
using Microsoft.Maui.Controls;
using NorvaTec.Classes.Utils;
using Acr.UserDialogs;

namespace NorvaTec.Views
{
    public partial class GroupDetailsPage : Shared.ZenratoContentPage
    {
        GroupsPersistentDataStore groupsPersistentDataStore;
        HospitalPersistentDataStore hospitalPersistentDataStore;
        NotificationsClientService notificationsClientService;
        private SideMenuComponent SideMenu;
        private GroupContentsView contentsView;
        private CarouselView carouselView;
        StackLayout scrollTitleContainer;
        StackLayout pageTitleContainer;
        StackLayout scrollLayoutContainer;
        /// <summary>
        /// True while TitleContainer sits in pageTitleContainer on LayoutContainer, false while it
        /// sits in scrollTitleContainer inside the scroll content.
        /// </summary>
        bool titleFixedOnTop;
        private Label TitleLabel;
        private StackLayout TitleContainer;
        /// <summary>
        /// Set to true just before a modal web view is pushed. The OnDisappearing that follows then
        /// keeps the OpenWebView subscription, and the next OnAppearing skips resubscribing and
        /// resets the flag.
        /// </summary>
        bool modalViewOpened;
        Action<ContentTypeListView, object> openWebView;

        public GroupDetailsPage(GroupsPersistentDataStore _groupsPersistentDataStore, HospitalPersistentDataStore _hospitalPersistentDataStore, NotificationsClientService _notificationsClientService, string groupTitle, string groupId, ViewModels.ContentExtended startContent = null)
        {
            groupsPersistentDataStore = _groupsPersistentDataStore;
            hospitalPersistentDataStore = _hospitalPersistentDataStore;
            notificationsClientService = _notificationsClientService;
            this.Section = new Section
            {
                Id = SectionIdentificator.GRUPS_DE_PACIENTS,
                Title = "Grups de pacients",
                IsRoot = true,
                Image = "icona_menu_principal_grupspacients",
                IsRestricted = false
            };
            
            InitializeComponent();
            // SideMenu is one shared instance, so CurrentPage is pointed at this page here and
            // again on every OnAppearing.
            this.SideMenu = SideMenuComponent.instancia;
            this.SideMenu.CurrentPage = this;

            NavigationPage.SetBackButtonTitle(this, "");
            this.Title = "";

            modalViewOpened = false;
            // Subscribed in OnAppearing, since a page pushed over this one unsubscribes it.
            openWebView = async (obj, content) =>
            {
                if (((ViewModels.ContentExtended)content).ParsedLink().StartsWith("http://", StringComparison.OrdinalIgnoreCase) && DeviceInfo.Platform == DevicePlatform.iOS)
                {
                    // The static defaults are set first because null is passed for the OK and
                    // cancel texts below, so the dialog takes these captions.
                    ConfirmConfig.DefaultOkText = "Continuar";
                    ConfirmConfig.DefaultCancelText = "Cancel·lar";
                    var answer = await Acr.UserDialogs.UserDialogs.Instance.ConfirmAsync("Per a la correcta visualització d'aquest contingut és necessari obrir-lo amb el navegador web del dispositiu.", "Voleu sortir de l'aplicació i obrir el navegador web?", null, null);
                    if (answer)
                    {
                        await Browser.OpenAsync(new Uri(((ViewModels.ContentExtended)content).ParsedLink()));
                    }
                }
                else
                {
                    // Set before the push because pushing the modal makes this page's
                    // OnDisappearing run, and the flag must already be true there.
                    modalViewOpened = true;
                    await Navigation.PushModalAsync(new NavigationPage(new Shared.WebViewPage(((ViewModels.ContentExtended)content).Title, ((ViewModels.ContentExtended)content).ParsedLink())) { BarBackgroundColor = Color.FromArgb("#0071b9") });
                }

            };


            // Each enabled image key is appended to this base path. For example, group "7" with
            // key "a" gives APIUrl() + "/files/group/7/image/a". Keys whose value is false are
            // skipped.
            String imagePath = this.hospitalPersistentDataStore.http.APIUrl() + "/files/group/" + groupId + "/image/";
            Dictionary<string, bool> enabledImages = this.groupsPersistentDataStore.GetGroupWithId(groupId).GetEnabledImages();
            List<string> imageSources = new List<string>();
            foreach (KeyValuePair<string, bool> entry in enabledImages)
            {
                if (entry.Value)
                {
                    imageSources.Add(imagePath + entry.Key);
                }
            }

            /// Carousel
            carouselView = new CarouselView
            {
                HeightRequest = Application.Current.MainPage.Width * 0.66f,
                ItemsSource = imageSources,
                ItemTemplate = new DataTemplate(() =>
                {
                    // Each item's Source is bound to the URL string itself through the "." path.
                    // The image fills the carousel, whose height is 0.66 of the main page width; a
                    // 390-wide page gives about 257.
                    Image image = new Image
                    {
                        Aspect = Aspect.Fill,
                        HorizontalOptions = LayoutOptions.Fill,
                        VerticalOptions = LayoutOptions.Fill,
                    };
                    image.SetBinding(Image.SourceProperty, ".");
                    return image;
                })
            };
            // Dots are only needed with two or more images; with none or one there is nothing to
            // page through, and the carousel alone goes into the scroll layout.
            View carouselContainer = carouselView;
            if (imageSources.Count > 1)
            {
                IndicatorView indicatorView = new IndicatorView
                {
                    IndicatorColor = Colors.LightGray,
                    SelectedIndicatorColor = Color.FromArgb("#0071b9"),
                    HorizontalOptions = LayoutOptions.Center
                };
                // Linking the indicator lets the carousel drive its dots. The carousel and dots
                // are stacked in one layout, so the carousel still comes first in the scroll
                // content.
                carouselView.IndicatorView = indicatorView;
                VerticalStackLayout indicatorLayout = new VerticalStackLayout();
                indicatorLayout.Children.Add(carouselView);
                indicatorLayout.Children.Add(indicatorView);
                carouselContainer = indicatorLayout;
            }


            /// Title section
            TitleLabel = new Label
            {
                Text = groupTitle,
                BackgroundColor = Colors.Transparent,
                TextColor = Colors.White,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
                FontAttributes = FontAttributes.Bold,
                FontSize = 21.5,
                Margin = 0,
                HeightRequest = 50
            };


            TitleContainer = new StackLayout()
            {
                BackgroundColor = Colors.Transparent,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 50
            };

            TitleContainer.Padding = new Thickness(30, 15, 0, 15);
            TitleContainer.BackgroundColor = Color.FromArgb("#0071b9");
            // Sized to the full main page width so the blue bar spans the screen both in the
            // scroll content and when pinned.
            TitleContainer.WidthRequest = Application.Current.MainPage.Width;
            TitleContainer.Children.Add(TitleLabel);

            
            /// Title containers
            titleFixedOnTop = false;
            // Its fixed height and minimum height of 56 keep the slot's space in the scroll
            // content after TitleContainer is moved out, so the contents below do not jump up when
            // the title is pinned.
            scrollTitleContainer = new StackLayout()
            {
                Spacing = 0,
                HeightRequest = 56,
                WidthRequest = TitleContainer.Width,
                MinimumHeightRequest = 56,
                BackgroundColor = Color.FromArgb("#0071b9")
            };
            scrollTitleContainer.Children.Add(TitleContainer);

            // Transparent holder that carries TitleContainer onto LayoutContainer while the title
            // is pinned.
            pageTitleContainer = new StackLayout()
            {
                Spacing = 0,
                HeightRequest = 56,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                WidthRequest = TitleContainer.Width,
                BackgroundColor = Colors.Transparent
            };

            /// Host View
            contentsView = new GroupContentsView(groupsPersistentDataStore, groupId);

            /// Scroll Layout
            /// 
            scrollLayoutContainer = new StackLayout()
            {
                Spacing = 0,
                BackgroundColor = Colors.Transparent,
                Margin = new Thickness(0, 0, 0, 0),
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill
            };
            // The order is carousel, title slot, then group contents. The pinning threshold below
            // depends on the carousel being above the title slot.
            scrollLayoutContainer.Children.Add(carouselContainer);
            scrollLayoutContainer.Children.Add(scrollTitleContainer);
            scrollLayoutContainer.Children.Add(contentsView);
            ContentContainer.Content = scrollLayoutContainer;

            // Pins the title bar once the scroll offset passes the carousel's bottom edge and
            // returns it to the scroll content when scrolling back above it; titleFixedOnTop
            // keeps each move from repeating on every scroll event.
            ContentContainer.Scrolled += (sender, e) =>
            {
                // The threshold is the carousel's bottom edge. With Bounds.Y of 0 and a height of
                // 257, the title pins at ScrollY 257 and unpins below it. A view can have only one
                // parent, so each view is removed from its current parent before it is added
                // elsewhere.
                if (e.ScrollY >= (carouselView.Bounds.Y + carouselView.Bounds.Height) && !this.titleFixedOnTop)
                {
                    (TitleContainer.Parent as Layout)?.Remove(TitleContainer);
                    pageTitleContainer.Children.Add(TitleContainer);
                    (pageTitleContainer.Parent as Layout)?.Remove(pageTitleContainer);
                    LayoutContainer.Children.Add(pageTitleContainer);
                    titleFixedOnTop = true;
                    // Runs after adding pageTitleContainer to LayoutContainer so the side menu
                    // stays drawn above the newly added title.
                    SideMenu.BringToFront();
                }

                if (e.ScrollY < (carouselView.Bounds.Y + carouselView.Bounds.Height) && titleFixedOnTop)
                {
                    (TitleContainer.Parent as Layout)?.Remove(TitleContainer);
                    // The title goes back into its reserved slot in the scroll content.
                    // pageTitleContainer stays on LayoutContainer, empty, and is removed from it
                    // before the next pin adds it again.
                    scrollTitleContainer.Children.Add(TitleContainer);
                    titleFixedOnTop = false;
                    SideMenu.BringToFront();
                }
            };

            if (startContent != null)
            {
                // Waits one second before pushing the start content, then opens it the same way as
                // the non-browser branch of openWebView.
                Dispatcher.Dispatch(async () =>
                {
                    await Task.Delay(1000);
                    // As for OpenWebView, so the push keeps the OpenWebView subscription.
                    modalViewOpened = true;
                    await Navigation.PushModalAsync(new NavigationPage(new Shared.WebViewPage(startContent.Title, startContent.ParsedLink())) { BarBackgroundColor = Color.FromArgb("#0071b9") });
                });
            }
        }

        #region Event Listeners
        protected override void OnAppearing()
        {
            base.OnAppearing();
            SideMenu.CurrentPage = this;
            // Still subscribed when returning from the modal web view.
            if (!modalViewOpened)
            {
                // Each later appearance subscribes again, because OnDisappearing unsubscribes
                // unless a modal web view was opened.
                MessagingCenter.Subscribe<ContentTypeListView, object>(this, "OpenWebView", openWebView);
            }
            modalViewOpened = false;
            // After 300 ms the badge is refreshed and the badge-update subscription is added.
            // After another 300 ms the side menu is initialised on LayoutContainer, but only if it
            // has not already loaded its scroll view.
            Dispatcher.Dispatch(async () =>
            {
                await Task.Delay(300);
                notificationsClientService.UpdateToolbarItemBadge(this, NotificationToolbarItem);
                MessagingCenter.Subscribe<NotificationsClientService>(this, "UpdateNotificationsBadge", (sender) =>
                {
                    notificationsClientService.UpdateToolbarItemBadge(this, NotificationToolbarItem);
                });

                await Task.Delay(300);
                if (!SideMenu.loadedScrollView)
                {
                    SideMenu.InitWithLayout(LayoutContainer);
                }
            });
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // While a modal web view covers the page, the OpenWebView subscription is kept so
            // OnAppearing need not restore it. The badge subscription is always dropped and is
            // re-added on the next appearance.
            if (!this.modalViewOpened)
            {
                MessagingCenter.Unsubscribe<ContentTypeListView, object>(this, "OpenWebView");
            }
            MessagingCenter.Unsubscribe<NotificationsClientService>(this, "UpdateNotificationsBadge");
            // The menu animation runs only while MenuShowing is true, so a menu left showing is
            // animated as the page disappears.
            if (SideMenu.MenuShowing)
            {
                SideMenu.AnimateMenu();
            }
        }
        #endregion
        /// <summary>
        /// Event handler that pushes the notifications page from PageFactory onto the navigation
        /// stack.
        /// </summary>
        private async void ShowNotifications(object sender, EventArgs e)
        {
            await Navigation.PushAsync(PageFactory.CreateNotificationsPage());
        }

        /// <summary>
        /// Event handler that awaits the side menu animation; the same call is made in
        /// OnDisappearing while the menu is showing.
        /// </summary>
        private async void AnimateSideMenu(object sender, EventArgs e)
        {
            await SideMenu.AnimateMenu();
        }
    }
}
