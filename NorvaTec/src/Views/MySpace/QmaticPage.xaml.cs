/*
 * Shows the active patient's appointments for today. The QmaticViewModel is built from the
 * appointments client, secure storage and this page, and reports back through
 * UpdateViewWithAppointments once for each group, confirmed or not, so that group's list can be
 * sized. Appointments are loaded on every appearance, at the end of the dispatched work, after the
 * badge and side-menu steps. The confirm button pushes a new results page. Badge and side-menu
 * handling follow the other section pages.
 */
using NorvaTec.Classes.UI;
using NorvaTec.Classes.Utils;
using NorvaTec.Models;
using NorvaTec.Services;
using NorvaTec.ViewModels;
using NorvaTec.Views.Shared;
using Microsoft.Maui.Devices;

namespace NorvaTec.Views.MySpace;

/// <summary>
/// Today's appointments of the active patient, split into those still to confirm and those
/// confirmed; confirming on arrival opens the results page with the tickets.
/// </summary>
public partial class QmaticPage : ZenratoContentPage
{
    readonly PatientsRestAPIClientService patientsRestAPIClient;
    readonly NotificationsClientService notificationsClientService;
    readonly AppointmentsRestAPIClientService appointmentsRestAPIClientService;
    readonly SecureStorageService secureStorageService;
    SideMenuComponent SideMenu;
    QmaticViewModel viewModel;

    public QmaticPage(PatientsRestAPIClientService _patientsRestAPIClient, NotificationsClientService _notificationsClientService, AppointmentsRestAPIClientService _appointmentsRestAPIClientService, SecureStorageService _secureStorageService)
    {
        patientsRestAPIClient = _patientsRestAPIClient;
        notificationsClientService = _notificationsClientService;
        appointmentsRestAPIClientService = _appointmentsRestAPIClientService;
        secureStorageService = _secureStorageService;
        Section = new Section
        {
            Id = SectionIdentificator.CONFIRMAR_CITA,
            Title = "Confirmació de cita",
            IsRoot = false,
            Image = "icona_menu_tramits_zenrato_confirmar_cita",
            IsRestricted = true
        };
        InitializeComponent();
        NavigationPage.SetBackButtonTitle(this, "");
        Title = "Confirmació de cita";

        SideMenu = SideMenuComponent.instancia;
        SideMenu.CurrentPage = this;

        // The view model gets secure storage and this page, and calls UpdateViewWithAppointments
        // once it has the appointments.
        BindingContext = viewModel = new QmaticViewModel(appointmentsRestAPIClientService, secureStorageService, this);
    }

    /// <summary>
    /// Called once per group; as on the results page, the group's list is made tall enough to
    /// show every card without scrolling itself.
    /// </summary>
    public void UpdateViewWithAppointments(List<Appointment> appointments, bool isConfirmedGroup)
    {
        // Room added below the cards, which differs by platform.
        int additionalHeight;
        if (DeviceInfo.Platform == DevicePlatform.iOS)
        {
            additionalHeight = 30;
        }
        else
        {
            additionalHeight = 80;
        }
        // The flag picks which of the two XAML lists is resized. The other list keeps its height.
        ListView appointmentsItemsList = isConfirmedGroup ? ConfirmedAppointmentsItemsList : NotConfirmedAppointmentsItemsList;
        // Each card counts as 250 units, plus the platform extra. For example, 3 appointments on
        // Android give 3 × 250 + 80 = 830, and an empty group gives just 30 or 80. The minimum
        // height is set as well so the list is not laid out smaller.
        appointmentsItemsList.MinimumHeightRequest = appointmentsItemsList.HeightRequest = (appointments.Count * 250) + additionalHeight;
    }

    public override bool ContentIsRestricted()
    {
        return true;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        SideMenu.CurrentPage = this;
        // Loading starts about 600 ms after appearing, since it is queued after both delays below.
        Dispatcher.Dispatch(async () =>
        {
            await Task.Delay(300);
            notificationsClientService.UpdateToolbarItemBadge(this, NotificationToolbarItem);
            // Subscribed on every appearance and removed in OnDisappearing.
            MessagingCenter.Subscribe<NotificationsClientService>(this, "UpdateNotificationsBadge", (sender) =>
            {
                notificationsClientService.UpdateToolbarItemBadge(this, NotificationToolbarItem);
            });
            await Task.Delay(300);
            if (!SideMenu.loadedScrollView)
            {
                SideMenu.InitWithLayout(LayoutContainer);
            }

            // Loaded on every appearance, since confirming on the results page changes them.
            await viewModel.ExecuteLoadAppointmentsCommand();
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

    private async void OnConfirmSelected(object sender, EventArgs args)
    {
        // A new results page is created for each tap.
        await Navigation.PushAsync(PageFactory.CreateQmaticResultsPage());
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
