/*
 * Shows the store's hospitals in HospitalsList and pushes a details page for the row tapped. The
 * list is filled once, when the page is built. The page shares the single SideMenuComponent
 * instance with the other root pages, and points it at itself when built and on every appearance.
 * While visible it keeps the notifications toolbar badge current: it refreshes the badge after
 * appearing and again on each UpdateNotificationsBadge message, and drops that subscription when
 * it disappears.
 */
using NorvaTec.Classes.UI;
using NorvaTec.Classes.Utils;
using NorvaTec.Models;
using NorvaTec.Services;
using NorvaTec.Views.Shared;

namespace NorvaTec.Views;

/// <summary>
/// Lists the hospitals of the store; choosing one opens its details page.
/// </summary>
[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class CentersPage : ZenratoContentPage
{
    private readonly HospitalPersistentDataStore hospitalPersistentDataStore;
    private readonly NotificationsClientService notificationsClientService;
    private SideMenuComponent SideMenu;

    public CentersPage(HospitalPersistentDataStore _hospitalPersistentDataStore, NotificationsClientService _notificationsClientService)
    {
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

        // SideMenuComponent.instancia is one shared object, so each page sets CurrentPage to
        // itself; OnAppearing sets it again when this page comes back to the top.
        SideMenu = SideMenuComponent.instancia;
        SideMenu.CurrentPage = this;

        NavigationPage.SetBackButtonTitle(this, "");
        Title = "Centres";

        HospitalsList.ItemsSource = hospitalPersistentDataStore.GetHospitals();
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();

        SideMenu.CurrentPage = this;

        // Both steps wait 300 ms on the dispatcher after appearing; the side menu is laid into
        // LayoutContainer only while its loadedScrollView flag is false.
        Dispatcher.Dispatch(async () =>
        {
            await Task.Delay(300);
            notificationsClientService.UpdateToolbarItemBadge(this, NotificationToolbarItem);
            MessagingCenter.Subscribe<NotificationsClientService>(this, "UpdateNotificationsBadge", (sender) =>
            {
                notificationsClientService.UpdateToolbarItemBadge(this, NotificationToolbarItem);
            });
            await Task.Delay(300);
            if (!SideMenu.loadedScrollView) SideMenu.InitWithLayout(LayoutContainer);
        });
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        MessagingCenter.Unsubscribe<NotificationsClientService>(this, "UpdateNotificationsBadge");

        if (SideMenu.MenuShowing)
        {
            SideMenu.AnimateMenu();
        }
    }

    private async void OnHospitalSelected(object sender, SelectedItemChangedEventArgs e)
    {
        // Clearing the selection raises this event again with a null item.
        if (e.SelectedItem is null)
            return;

        var hospital = (Hospital)e.SelectedItem;
        // Clearing the selection before navigating lets the same hospital be tapped again later.
        HospitalsList.SelectedItem = null;
        await Navigation.PushAsync(PageFactory.CreateCenterDetailsPage(hospital.Name, hospital.Id, hospital.Code));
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
