/*
 * Serves as the home page: each button handler builds a new page through PageFactory and pushes it
 * on this page's navigation stack. On every appearance the page points the shared side menu at
 * itself. After 300 ms on the dispatcher it refreshes the notifications toolbar badge and
 * subscribes to UpdateNotificationsBadge to refresh it again. After another 300 ms it lays the
 * side menu into LayoutContainer, if that has not yet been done. Disappearing drops the
 * subscription and animates the menu if it is showing.
 */
using NorvaTec.Classes.UI;
using NorvaTec.Classes.Utils;
using NorvaTec.Models;
using NorvaTec.Services;
using NorvaTec.Views.Shared;

namespace NorvaTec.Views
{
    /// <summary>
    /// The home page: the main sections, the notifications bell and the side menu.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainMenuPage : ZenratoContentPage
    {
        private readonly NotificationsClientService notificationsClientService;
        private readonly IToolbarItemBadgeService toolbarItemBadgeService;
        private readonly WaitingRoomRestAPIClientService waitingRoomRestAPIClientService;

        private SideMenuComponent SideMenu;

        public MainMenuPage(NotificationsClientService _notificationsClientService, IToolbarItemBadgeService _toolbarItemBadgeService, WaitingRoomRestAPIClientService _waitingRoomRestAPIClientService)
        {
            notificationsClientService = _notificationsClientService;
            toolbarItemBadgeService = _toolbarItemBadgeService;
            waitingRoomRestAPIClientService = _waitingRoomRestAPIClientService;
            // The Section marks this page as the root INICI entry, with an empty image name and no
            // restriction.
            Section = new Section
            {
                Id = SectionIdentificator.INICI,
                Title = "Inici",
                IsRoot = true,
                Image = "",
                IsRestricted = false
            };
            InitializeComponent();

            // SideMenuComponent.instancia is shared by all root pages, so CurrentPage is set here
            // and again in OnAppearing.
            SideMenu = SideMenuComponent.instancia;
            SideMenu.CurrentPage = this;

            NavigationPage.SetBackButtonTitle(this, "");
            Title = "Inici";
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            SideMenu.CurrentPage = this;

            Dispatcher.Dispatch(async () =>
            {
                await Task.Delay(300);
                notificationsClientService.UpdateToolbarItemBadge(this, NotificationToolbarItem);
                // The handler captures this page; it stays registered until OnDisappearing removes
                // it.
                MessagingCenter.Subscribe<NotificationsClientService>(this, "UpdateNotificationsBadge", (sender) =>
                {
                    notificationsClientService.UpdateToolbarItemBadge(this, NotificationToolbarItem);
                });

                await Task.Delay(300);
                // loadedScrollView keeps the shared menu from being laid in more than once,
                // whichever root page appeared first.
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

            // AnimateMenu is called only while the menu is showing, and its task is not awaited
            // here.
            if (SideMenu.MenuShowing)
            {
                SideMenu.AnimateMenu();
            }
        }

        /// <summary>
        /// Each Open handler pushes onto this page's Navigation, so Back returns here.
        /// </summary>
        private async void OpenMySpace(object sender, EventArgs e)
        {
            await Navigation.PushAsync(PageFactory.CreateMySpacePage());
        }

        private async void OpenUrgencies(object sender, EventArgs e)
        {
            await Navigation.PushAsync(PageFactory.CreateUrgenciesPage());
        }

        private async void OpenCenters(object sender, EventArgs e)
        {
            await Navigation.PushAsync(PageFactory.CreateCentersPage());
        }

        private async void OpenGroups(object sender, EventArgs e)
        {
            await Navigation.PushAsync(PageFactory.CreateGroupsPage());
        }

        private async void OpenContribute(object sender, EventArgs e)
        {
            await Navigation.PushAsync(PageFactory.CreateContributePage());
        }

        private async void OpenNews(object sender, EventArgs e)
        {
            await Navigation.PushAsync(PageFactory.CreateNewsPage());
        }

        private async void ShowNotifications(object sender, EventArgs e)
        {
            await Navigation.PushAsync(PageFactory.CreateNotificationsPage());
        }

        private async void AnimateSideMenu(object sender, EventArgs e)
        {
            await SideMenu.AnimateMenu();
        }
    }
}
