/*
 * Lets the user type a code to subscribe to an emergencies waiting room, while keeping the shared
 * side menu and the notifications badge tied to this page. The button handler ignores repeat taps
 * and runs the view model's command with the page itself. The badge subscription is added in
 * OnAppearing and removed in OnDisappearing, so it lasts only while the page is shown.
 */
using System;

using NorvaTec.ViewModels;
using NorvaTec.Models;
using NorvaTec.Services;
using NorvaTec.Views.Shared;
using NorvaTec.Views.WaitingRoom;
using NorvaTec.Classes.UI;
using NorvaTec.Classes.Utils;

namespace NorvaTec.Views.EmergenciesWaitingRoom;

/// <summary>
/// Subscribes to an emergencies waiting room with the code given by staff. With a callback it
/// hands the new reference back to the page that opened it; without one it opens the room.
/// </summary>
public partial class EnterCodeEmergenciesWaitingRoomPage : ZenratoContentPage
{
    private SideMenuComponent SideMenu;
    readonly NotificationsClientService notificationsClientService;
    readonly WaitingRoomRestAPIClientService waitingRoomRestAPIClientService;
    readonly EventHandler<OnAddInterventionCallbackEventArgs> onAddInterventionCallback;
    EnterCodeEmergenciesWaitingRoomViewModel viewModel;

    /// <summary>
    /// Set while a code is being validated, so a second tap does not send it again; the view
    /// model clears it whatever the outcome.
    /// </summary>
    public bool isValidatingCode = false;

    public EnterCodeEmergenciesWaitingRoomPage(
        NotificationsClientService _notificationsClientService,
        WaitingRoomRestAPIClientService _waitingRoomRestAPIClientService,
        EventHandler<OnAddInterventionCallbackEventArgs> _onAddInterventionCallback = null
    )
    {
        notificationsClientService = _notificationsClientService;
        waitingRoomRestAPIClientService = _waitingRoomRestAPIClientService;
        onAddInterventionCallback = _onAddInterventionCallback;
        Section = new Section
        {
            Id = SectionIdentificator.SALA_ESPERA_URGENCIES,
            Title = "Sala d'espera d'urgències",
            IsRoot = true,
            Image = "icona_sala_espera_urgencies_menu_lateral",
            IsRestricted = false,
        };

        InitializeComponent();
        NavigationPage.SetBackButtonTitle(this, "");
        Title = "Sala d'espera d'urgències";

        // The menu is one shared instance, so each page that shows it sets itself as CurrentPage
        // here, and again in OnAppearing when it comes back to the top.
        SideMenu = SideMenuComponent.instancia;
        SideMenu.CurrentPage = this;

        BindingContext = viewModel = new EnterCodeEmergenciesWaitingRoomViewModel(waitingRoomRestAPIClientService, this);
    }

    private void OnValidateCodeButtonPressed(object sender, EventArgs args)
    {
        // A tap while validation is running is ignored; the flag is set before Execute, so a quick
        // second tap finds it already set.
        if (isValidatingCode) return;

        isValidatingCode = true;
        // The page itself is passed as the command parameter.
        viewModel.ValidateAndSubscribe.Execute(this);
    }

    /// <summary>
    /// Called by the view model once the code has subscribed the device to the room.
    /// </summary>
    public async void GoToWaitingRoom(string referenceId)
    {
        if (onAddInterventionCallback != null)
        {
            onAddInterventionCallback(this, new OnAddInterventionCallbackEventArgs { ReferenceId = referenceId });
            // After the reference is handed over, this page is popped so the page that opened it
            // shows again.
            await this.Navigation.PopAsync();
        }
        else
        {
            await this.Navigation.PushAsync(PageFactory.CreateEmergenciesWaitingRoomPage(false, referenceId));
        }
    }

    private async void ShowInfo(object sender, EventArgs args)
    {
        await this.Navigation.PushAsync(ServiceHelper.Get<InfoEmergenciesWaitingRoomPage>());
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();

        SideMenu.CurrentPage = this;

        // The short delays make the badge and menu work run a little after the page has appeared,
        // outside the OnAppearing call itself.
        Dispatcher.Dispatch(async () =>
        {
            await Task.Delay(300);
            notificationsClientService.UpdateToolbarItemBadge(this, NotificationToolbarItem);

            // This is listened to only while the page is shown; OnDisappearing removes the
            // subscription, and each new appearance adds it again.
            MessagingCenter.Subscribe<NotificationsClientService>(this, "UpdateNotificationsBadge", (NotificationsClientService sender) =>
            {
                notificationsClientService.UpdateToolbarItemBadge(this, NotificationToolbarItem);
            });

            await Task.Delay(300);

            // The shared menu is laid into this page's container only if it has not loaded its
            // scroll view yet.
            if (!SideMenu.loadedScrollView) SideMenu.InitWithLayout(LayoutContainer);
        });
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();

        MessagingCenter.Unsubscribe<NotificationsClientService>(this, "UpdateNotificationsBadge");

        // AnimateMenu is called only while MenuShowing is set, the same call the toolbar button
        // makes, so a menu left open is animated away as the page leaves.
        if (SideMenu.MenuShowing) SideMenu.AnimateMenu();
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
