/*
 * Survey list page that binds a SurveysViewModel and shares one side-menu component with other
 * pages. Each appearance claims the side menu, refreshes the notification badge and subscribes to
 * badge-update messages, which OnDisappearing removes. Surveys are requested only on the first
 * appearance and only while the list is empty.
 */
using NorvaTec.Classes;
using NorvaTec.Classes.UI;
using NorvaTec.Classes.Utils;
using NorvaTec.Models;
using NorvaTec.Services;
using NorvaTec.ViewModels;
using NorvaTec.Views.Shared;

namespace NorvaTec.Views
{
    public partial class SurveysPage : ZenratoContentPage
    {
        SideMenuComponent SideMenu;
        SurveysViewModel viewModel;
        readonly NotificationsClientService notificationsClientService;
        readonly SurveysRestAPIClientService surveysRestAPIClientService;

        public SurveysPage(NotificationsClientService _notificationsClientService, SurveysRestAPIClientService _surveysRestAPIClientService)
        {
            notificationsClientService = _notificationsClientService;
            surveysRestAPIClientService = _surveysRestAPIClientService;

            Section = new Section()
            {
                Id = SectionIdentificator.ENQUESTES,
                Title = "Enquestes",
                IsRoot = true,
                Image = "icona_menu_enquestes",
                IsRestricted = false
            };

            // The view model is bound before InitializeComponent so the XAML bindings resolve
            // against it when the controls are created.
            BindingContext = viewModel = new SurveysViewModel(surveysRestAPIClientService, this);

            InitializeComponent();

            // The side menu is a shared instance, so CurrentPage is pointed back at this page here
            // and again in OnAppearing, after other pages may have taken it.
            SideMenu = SideMenuComponent.instancia;
            SideMenu.CurrentPage = this;
            NavigationPage.SetBackButtonTitle(this, "");
            Title = "Enquestes";
        }

        /// <summary>
        /// Guards the first-load block so surveys are requested at most once per page instance,
        /// even though OnAppearing runs on every return.
        /// </summary>
        bool PageAppeared = false;

        protected override void OnAppearing()
        {
            base.OnAppearing();

            SideMenu.CurrentPage = this;

            if (!PageAppeared)
            {
                PageAppeared = true;
                Dispatcher.Dispatch(async () =>
                {
                    if (DeviceInfo.Platform == DevicePlatform.Android)
                    {
                        // On Android the load waits 300 ms; other platforms start it immediately.
                        await Task.Delay(300);
                    }

                    if (viewModel.Surveys.Count == 0)
                    {
                        viewModel.LoadSurveysCommand.Execute(null);
                    }
                });
            }

            Dispatcher.Dispatch(async () =>
            {
                await Task.Delay(300);

                //Busquem alertes nova correspondencia
                notificationsClientService.UpdateToolbarItemBadge(this, NotificationToolbarItem);

                // A subscription is made on every appearance; the matching Unsubscribe in
                // OnDisappearing keeps handlers from piling up or firing while the page is hidden.
                MessagingCenter.Subscribe<NotificationsClientService>(this, "UpdateNotificationsBadge", (sender) =>
                {
                    notificationsClientService.UpdateToolbarItemBadge(this, NotificationToolbarItem);
                });

                await Task.Delay(300);

                //Carreguem el layout sidemenu
                if (!SideMenu.loadedScrollView) SideMenu.InitWithLayout(LayoutContainer);
            });
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            MessagingCenter.Unsubscribe<NotificationsClientService>(this, "UpdateNotificationsBadge");

            // An open menu is animated closed so it is not left showing when the page goes away.
            if (SideMenu.MenuShowing)
                SideMenu.AnimateMenu();
        }

        async void ShowNotifications(object sender, EventArgs e)
        {
            // Pushed onto this page's navigation stack, so going back returns here.
            await Navigation.PushAsync(PageFactory.CreateNotificationsPage());
        }

        async void AnimateSideMenu(object sender, EventArgs e)
        {
            await SideMenu.AnimateMenu();
        }
    }
}
