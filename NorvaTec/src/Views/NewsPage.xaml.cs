/*
 * Shows the news section. The constructor registers the page's Section and attaches the shared
 * side menu from SideMenuComponent.instancia. On the first appearance only, the page creates the
 * NewsViewModel and starts loading when the list is empty. On every appearance it refreshes the
 * notification badge and listens for "UpdateNotificationsBadge" messages until OnDisappearing
 * unsubscribes. Selecting a news item pushes its detail page, and OnUnlockCallbackEventArgs
 * carries an appointment id, a reference id and a navigation page.
 */
using NorvaTec.Services;
using NorvaTec.ViewModels;
using NorvaTec.Classes.Utils;
using NorvaTec.Models;
using NorvaTec.Classes.UI;
using NorvaTec.Views.Shared;
using Microsoft.Maui.Controls.Xaml;

namespace NorvaTec.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class NewsPage : ZenratoContentPage
{
    private readonly NotificationsClientService notificationsClientService;
    private readonly NewsRSSReaderService newsRSSReaderService;

    // side menu component
    private SideMenuComponent SideMenu;

    // viewModel instance
    private NewsViewModel viewModel;

    // appearing check
    private bool PageAppeared = false;


    public NewsPage(NotificationsClientService _notificationsClientService, NewsRSSReaderService _newsRSSReaderService)
    {
        this.notificationsClientService = _notificationsClientService;
        this.newsRSSReaderService = _newsRSSReaderService;

        this.Section = new Section()
        {
            Id = SectionIdentificator.NOTICIES,
            Title = "Notícies",
            IsRoot = true,
            Image = "icona_menu_principal_noticies",
            IsRestricted = false
        };

        InitializeComponent();
        SideMenu = SideMenuComponent.instancia;
        SideMenu.CurrentPage = this;

        NavigationPage.SetBackButtonTitle(this, "");
        Title = "Notícies";

    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // The menu instance is static and shared, so another page may have taken it since the
        // constructor ran; it is pointed back here on each appearance.
        this.SideMenu.CurrentPage = this;

        // This guard keeps the view model and its loaded news from being rebuilt when the user
        // returns from a pushed page.
        if (!this.PageAppeared)
        {
            this.PageAppeared = true;

            Dispatcher.Dispatch(async () =>
            {
                if (DeviceInfo.Platform == DevicePlatform.Android)
                {
                    await Task.Delay(300);
                }
                BindingContext = viewModel = new NewsViewModel(newsRSSReaderService, this);
                // Loading starts only when the newly created view model holds no news.
                if (viewModel.News.Count == 0)
                {
                    viewModel.LoadNewsCommand.Execute(null);
                }
            });
        }

        Dispatcher.Dispatch(async () =>
        {
                await Task.Delay(300);
                notificationsClientService.UpdateToolbarItemBadge(this, NotificationToolbarItem);
            // A new subscription is made on every appearance, balanced by the Unsubscribe in
            // OnDisappearing.
            MessagingCenter.Subscribe<NotificationsClientService>(this, "UpdateNotificationsBadge", (sender) =>
            {
                notificationsClientService.UpdateToolbarItemBadge(this, NotificationToolbarItem);

            });
            await Task.Delay(300);
            // The shared menu is attached to this layout only if it has not yet loaded its scroll
            // view.
            if (!SideMenu.loadedScrollView)
            {
                this.SideMenu.InitWithLayout(LayoutContainer);
            }
        });

    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        MessagingCenter.Unsubscribe<NotificationsClientService>(this, "UpdateNotificationsBadge");
        if (SideMenu.MenuShowing == true)
        {
            SideMenu.AnimateMenu();
        }
        // Clearing the selection lets the same item be tapped again after coming back.
        listOfNews.SelectedItem = null;
    }

    private async void OnNewsSelected(object sender, SelectedItemChangedEventArgs e)
    {
        // The selection is cleared in OnDisappearing, which raises this again with no item.
        if (e.SelectedItem == null)
            return;

        await this.Navigation.PushAsync(PageFactory.CreateNewsDetailPage((News)e.SelectedItem));
    }

    private async void ShowNotifications(object sender, EventArgs e)
    {
        await this.Navigation.PushAsync(PageFactory.CreateNotificationsPage());
    }

    private async void AnimateSideMenu(object sender, EventArgs e)
    {
       await SideMenu.AnimateMenu();
    }

}

    public class OnUnlockCallbackEventArgs : EventArgs
    {

        public string AppointmentId { get; set; }
    public string ReferenceId { get; set; }
    public NavigationPage NavigationPage { get; set; }
}
