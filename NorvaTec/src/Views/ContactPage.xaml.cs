/*
 * A contact page. The constructor stores the injected services, claims the shared side menu and
 * binds a ContactViewModel, which does the actual sending. Each time the page appears it takes the
 * menu back, refreshes the notification badge, listens for badge updates and lays out the menu if
 * that has not been done yet. On leaving, it stops listening and closes an open menu.
 */
using NorvaTec.Classes.UI;
using NorvaTec.Classes.Utils;
using NorvaTec.Models;
using NorvaTec.Services;
using NorvaTec.ViewModels;
using NorvaTec.Views.Shared;

namespace NorvaTec.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContactPage : ZenratoContentPage
    {
        private readonly NotificationsClientService notificationsClientService;
        private readonly SecureStorageService secureStorageService;
        private readonly ContactRestAPIClientService contactRestAPIClientService;

        private SideMenuComponent SideMenu;
        public bool RequestSent;
        private ContactViewModel viewModel;


        public ContactPage(NotificationsClientService _notificationsClientService, SecureStorageService _secureStorageService, ContactRestAPIClientService _contactRestAPIClientService)
        {
            notificationsClientService = _notificationsClientService;
            secureStorageService = _secureStorageService;
            contactRestAPIClientService = _contactRestAPIClientService;
            Section = new Section
            {
                Id = SectionIdentificator.CONTACTE,
                Title = "Àrea personal",
                IsRoot = true,
                Image = "icona_menu_contactar",
                IsRestricted = false
            };
            InitializeComponent();

            // SideMenuComponent.instancia is one instance shared by every page, so each page must
            // point CurrentPage at itself; OnAppearing does this again because another page may
            // have claimed the menu in the meantime.
            SideMenu = SideMenuComponent.instancia;
            SideMenu.CurrentPage = this;

            NavigationPage.SetBackButtonTitle(this, "");
            Title = "Contacte";

            // The view model is given this page along with the storage and contact services.
            BindingContext = viewModel =  new ContactViewModel(secureStorageService, contactRestAPIClientService, this);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            SideMenu.CurrentPage = this;

            // The two 300 ms delays stagger the work: the badge refreshes about 300 ms after the
            // page appears, and the menu layout check runs at about 600 ms.
            Dispatcher.Dispatch(async () =>
            {
                await Task.Delay(300);
                notificationsClientService.UpdateToolbarItemBadge(this, NotificationToolbarItem);
                // This pairs with the Unsubscribe in OnDisappearing under the same message name.
                MessagingCenter.Subscribe<NotificationsClientService>(this, "UpdateNotificationsBadge", (sender) =>
                {
                    notificationsClientService.UpdateToolbarItemBadge(this, NotificationToolbarItem);
                });

                await Task.Delay(300);
                // loadedScrollView is checked so the shared menu is placed into LayoutContainer
                // only while it is not yet loaded.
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

            // When the menu is showing, AnimateMenu is called without awaiting, so the page goes
            // on leaving while the animation runs.
            if (SideMenu.MenuShowing)
            {
                SideMenu.AnimateMenu();
            }
        }

        private async void OnSendRequestSelected(object sender, EventArgs args)
        {
            await viewModel.SendContactMessage();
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
