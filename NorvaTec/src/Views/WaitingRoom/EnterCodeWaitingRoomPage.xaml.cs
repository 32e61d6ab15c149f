using System;

using NorvaTec.ViewModels;
using NorvaTec.Models;
using NorvaTec.Services;
using NorvaTec.Views.Shared;
using NorvaTec.Classes.UI;
using NorvaTec.Classes.Utils;

namespace NorvaTec.Views.WaitingRoom;

/// <summary>
/// Subscribes to a surgery waiting room with the code given by staff. With a callback it
/// hands the new reference back to the page that opened it; without one it opens the room.
/// </summary>
public partial class EnterCodeWaitingRoomPage : ZenratoContentPage
{
    private SideMenuComponent SideMenu;
    readonly NotificationsClientService notificationsClientService;
    readonly WaitingRoomRestAPIClientService waitingRoomRestAPIClientService;
    readonly EventHandler<OnAddInterventionCallbackEventArgs> onAddInterventionCallback;
    EnterCodeWaitingRoomViewModel viewModel;

    /// <summary>
    /// Set while a code is being validated, so a second tap does not send it again; the view
    /// model clears it whatever the outcome.
    /// </summary>
    public bool isValidatingCode = false;

    public EnterCodeWaitingRoomPage(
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
            Id = SectionIdentificator.SALA_ESPERA_PUBLICA,
            Title = "Sala d'espera de quiròfan",
            IsRoot = true,
            Image = "icona_menu_tramits_zenrato_sala_espera",
            IsRestricted = false,
        };

        InitializeComponent();
        NavigationPage.SetBackButtonTitle(this, "");
        Title = "Sala d'espera de quiròfan";

        SideMenu = SideMenuComponent.instancia;
        SideMenu.CurrentPage = this;

        BindingContext = viewModel = new EnterCodeWaitingRoomViewModel(waitingRoomRestAPIClientService, this);
    }

    private void OnValidateCodeButtonPressed(object sender, EventArgs args)
    {
        if (isValidatingCode) return;

        isValidatingCode = true;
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
            await this.Navigation.PopAsync();
        }
        else
        {
            await this.Navigation.PushAsync(PageFactory.CreateWaitingRoomPage(false, referenceId));
        }
    }

    private async void ShowInfo(object sender, EventArgs args)
    {
        await this.Navigation.PushAsync(ServiceHelper.Get<InfoWaitingRoomPage>());
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();

        SideMenu.CurrentPage = this;

        Dispatcher.Dispatch(async () =>
        {
            await Task.Delay(300);
            notificationsClientService.UpdateToolbarItemBadge(this, NotificationToolbarItem);

            MessagingCenter.Subscribe<NotificationsClientService>(this, "UpdateNotificationsBadge", (NotificationsClientService sender) =>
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
