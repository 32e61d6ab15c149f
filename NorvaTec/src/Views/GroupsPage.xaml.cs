/*
 * Rebuilds ContentContainer from the stored groups each time the page appears, after reloading the
 * device's subscriptions, and again whenever the layout bar reports a new index. Every tile gets
 * two callbacks: one opens the group by id, the other runs the confirm-then-call flow and answers
 * the tile through its ConfirmationCallback. Group images are addressed from the API URL of the
 * hospital store's HTTP client. Like the other root pages, it points the shared side menu at
 * itself and keeps the notifications badge current while visible.
 */
using Acr.UserDialogs;
using NorvaTec.Classes.UI;
using NorvaTec.Classes.Utils;
using NorvaTec.Models;
using NorvaTec.Services;
using NorvaTec.Views.Shared;

namespace NorvaTec.Views
{
    /// <summary>
    /// Shows the patient groups as a grid or as a list. A group opens its details; its bell
    /// subscribes the device to the group's notifications (topic = group id), or unsubscribes it,
    /// after a confirmation.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GroupsPage : ZenratoContentPage
    {
        private readonly GroupsPersistentDataStore groupsPersistentDataStore;
        private readonly GroupSubscriptionsClientService groupSubscriptionsClientService;
        /// <summary>
        /// Used here only to reach the HTTP client's API URL when building group image addresses.
        /// </summary>
        private readonly HospitalPersistentDataStore hospitalPersistentDataStore;
        private readonly NotificationsClientService notificationsClientService;

        private SideMenuComponent SideMenu;

        /// <summary>
        /// The SelectLayoutButtonBarComponent index of the layout shown: 0 grid, 1 list. It starts
        /// as the list, like the bar.
        /// </summary>
        private int selectedLayoutIndex = 1;

        public GroupsPage(GroupsPersistentDataStore _groupsPersistentDataStore, GroupSubscriptionsClientService _groupSubscriptionsClientService, HospitalPersistentDataStore _hospitalPersistentDataStore, NotificationsClientService _notificationsClientService)
        {
            groupsPersistentDataStore = _groupsPersistentDataStore;
            groupSubscriptionsClientService = _groupSubscriptionsClientService;
            hospitalPersistentDataStore = _hospitalPersistentDataStore;
            notificationsClientService = _notificationsClientService;

            Section = new Section
            {
                Id = SectionIdentificator.GRUPS_DE_PACIENTS,
                Title = "Grups de pacients",
                IsRoot = true,
                Image = "icona_menu_principal_grupspacients",
                IsRestricted = false
            };

            InitializeComponent();

            SideMenu = SideMenuComponent.instancia;
            SideMenu.CurrentPage = this;

            NavigationPage.SetBackButtonTitle(this, "");
            Title = "Grups de pacients";

            // The bar calls OnSelectedLayout with the index of the button pressed; nothing is
            // drawn here, as the first render waits for OnAppearing to reload the subscriptions.
            SelectLayoutContainer.Content = new SelectLayoutButtonBarComponent(OnSelectedLayout);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            SideMenu.CurrentPage = this;

            // The subscriptions are read again on every appearance, so the bells also show changes
            // made elsewhere, such as in the settings.
            Dispatcher.Dispatch(async () =>
            {
                // Awaited first so that IsSubscribed, read while building each tile, sees the
                // reloaded subscriptions.
                await groupSubscriptionsClientService.Reload();
                RenderGroups();
            });

            // A separate dispatch, so the badge and side menu steps do not wait for the
            // subscription reload.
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
            // Unsubscribing keeps a hidden page from updating its badge; an open shared menu is
            // animated as the page leaves.
            MessagingCenter.Unsubscribe<NotificationsClientService>(this, "UpdateNotificationsBadge");

            if (SideMenu.MenuShowing)
            {
                SideMenu.AnimateMenu();
            }
        }

        /// <summary>
        /// Builds the selected layout again from the stored groups and the current subscriptions.
        /// </summary>
        private void RenderGroups()
        {
            // Read again on each render, so a layout switch also picks up changes in the stored
            // groups.
            List<PatientsGroup> groups = groupsPersistentDataStore.GetGroupsOfPatients();

            if (selectedLayoutIndex == 0)
            {
                // Two squares a row.
                Grid grid = new Grid
                {
                    ColumnDefinitions =
                    {
                        new ColumnDefinition(GridLength.Star),
                        new ColumnDefinition(GridLength.Star)
                    }
                };
                // Rows are added on even indexes, one per pair: with five groups, rows come at i =
                // 0, 2 and 4, group 3 lands in column 1 of row 1, and the third row holds only
                // group 4.
                for (int i = 0; i < groups.Count; i++)
                {
                    if (i % 2 == 0)
                    {
                        grid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
                    }
                    PatientsGroup group = groups[i];
                    grid.Add(new CheckboxImageButtonSquareComponent(group.Title, GroupImage(group), group.Id, groupSubscriptionsClientService.IsSubscribed(group.Id), OnGroupSelected, OnGroupSubscriptionChanged), i % 2, i / 2);
                }
                // Assigning Content replaces the tiles of any earlier render.
                ContentContainer.Content = grid;
            }
            else
            {
                VerticalStackLayout list = new VerticalStackLayout();
                foreach (PatientsGroup group in groups)
                {
                    list.Add(new CheckboxImageButtonLargeComponent(group.Title, GroupImage(group), group.Id, groupSubscriptionsClientService.IsSubscribed(group.Id), OnGroupSelected, OnGroupSubscriptionChanged));
                }
                ContentContainer.Content = list;
            }
        }

        /// <summary>
        /// The group's first picture, or none when it has no picture.
        /// </summary>
        private string GroupImage(PatientsGroup group)
        {
            // The image comes from the first entry whose value is true, in the order
            // GetEnabledImages yields them; for group id 7 the address is the API URL followed by
            // /files/group/7/image/ and that entry's key.
            foreach (KeyValuePair<string, bool> entry in group.GetEnabledImages())
            {
                if (entry.Value)
                {
                    return hospitalPersistentDataStore.http.APIUrl() + "/files/group/" + group.Id + "/image/" + entry.Key;
                }
            }
            // Also reached when GetEnabledImages yields no entries.
            return null;
        }

        private void OnSelectedLayout(object sender, EventArgs args)
        {
            // Only the index is stored; RenderGroups then reads the groups and subscriptions
            // again.
            selectedLayoutIndex = ((SelectLayoutButtonEventArgs)args).buttonIndex;
            RenderGroups();
        }

        private async void OnGroupSelected(object sender, EventArgs args)
        {
            // The tile's group id arrives as buttonIndex and is looked up again in the store.
            PatientsGroup group = groupsPersistentDataStore.GetGroupWithId(((ImageButtonEventArgs)args).buttonIndex);
            await Navigation.PushAsync(PageFactory.CreateGroupDetailsPage(group.Title, group.Id));
        }

        /// <summary>
        /// Asks first; the bell changes only when the user accepts and the server answers.
        /// </summary>
        private async void OnGroupSubscriptionChanged(object sender, EventArgs args)
        {
            ChangeGroupSubscriptionEventArgs eventArgs = (ChangeGroupSubscriptionEventArgs)args;
            PatientsGroup group = groupsPersistentDataStore.GetGroupWithId(eventArgs.GroupId);

            string message = eventArgs.Subscribe
                ? "Voleu rebre les notificacions del grup " + group.Title + "?"
                : "Voleu deixar de rebre les notificacions del grup " + group.Title + "?";
            // ConfirmAsync is true only when Acceptar is chosen.
            bool confirm = await UserDialogs.Instance.ConfirmAsync(message, "Grups de pacients", "Acceptar", "Cancel·lar");

            // changed stays false when the user cancels, so the tile is told Confirm = false
            // without any server call.
            bool changed = false;
            if (confirm)
            {
                UserDialogs.Instance.ShowLoading("Carregant");
                changed = eventArgs.Subscribe
                    ? await groupSubscriptionsClientService.SubscribeTo(group.Id)
                    : await groupSubscriptionsClientService.UnsubscribeFrom(group.Id);
                // The loading dialog is hidden before the error alert, so the two are not shown
                // together.
                UserDialogs.Instance.HideLoading();

                // The error alert is shown only after a failed server call, not after a cancel.
                if (!changed)
                {
                    await DisplayAlert("Error", "No s'ha pogut canviar la subscripció. Proveu-ho més tard.", "Continuar");
                }
            }

            // Reached on every path (cancel, failure or success), so the tile always gets an
            // answer and can set its bell from Confirm.
            eventArgs.ConfirmationCallback(this, new ChangeGroupSubscriptionConfirmationEventArgs { Confirm = changed });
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
