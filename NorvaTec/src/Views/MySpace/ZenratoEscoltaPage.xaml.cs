/*
 * Collects the user's opinion through a ZenratoEscoltaViewModel built from the contact client and
 * this page. A five-button satisfaction selector built in code writes the tapped button's index
 * into the view model's opinion. Send and claim-form taps go to the view model.
 * ShowDataSentConfirmationPage and ShowClaimForm are public so the view model can call them. The
 * confirmation's dismiss callback pops this page. ClaimFormPage, pushed from here, pops itself
 * after its own confirmation. Badge and side-menu handling match the other section pages.
 */
using NorvaTec.Classes.UI;
using NorvaTec.Classes.Utils;
using NorvaTec.Models;
using NorvaTec.Services;
using NorvaTec.ViewModels;
using NorvaTec.Views.Shared;

namespace NorvaTec.Views.MySpace
{
    /// <summary>
    /// "Zenrato escolta": the user rates the experience with a satisfaction level and a message,
    /// or goes on to the claim form.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ZenratoEscoltaPage : ZenratoContentPage
    {
        private readonly SecureStorageService secureStorageService;
        private readonly NotificationsClientService notificationsClientService;
        private readonly PatientsRestAPIClientService patientsRestAPIClientService;
        private readonly ContactRestAPIClientService contactRestAPIClientService;

        private SideMenuComponent SideMenu;
        /// <summary>
        /// Built in the constructor and placed in SatisfactionLevelContainer, since its buttons are
        /// added in code.
        /// </summary>
        private SatisfactionLevelSelectorComponent SatisfactionLevelSelector;
        private ZenratoEscoltaViewModel viewModel;

        public ZenratoEscoltaPage(SecureStorageService _secureStorageService, NotificationsClientService _notificationsClientService, PatientsRestAPIClientService _patientsRestAPIClientService, ContactRestAPIClientService _contactRestAPIClientService)
        {
            secureStorageService = _secureStorageService;
            notificationsClientService = _notificationsClientService;
            patientsRestAPIClientService = _patientsRestAPIClientService;
            contactRestAPIClientService = _contactRestAPIClientService;
            Section = new Section
            {
                Id = SectionIdentificator.ZENRATO_ESCOLTA,
                Title = "Zenrato escolta",
                IsRoot = false,
                Image = "icona_menu_tramits_zenrato_atencio_usuari",
                IsRestricted = true
            };
            InitializeComponent();

            SideMenu = SideMenuComponent.instancia;
            SideMenu.CurrentPage = this;

            NavigationPage.SetBackButtonTitle(this, "");
            Title = "Zenrato escolta";

            BindingContext = viewModel = new ZenratoEscoltaViewModel(contactRestAPIClientService, this);

            // The buttons take the levels in the order they are added, from least to most satisfied.
            SatisfactionLevelSelector = new SatisfactionLevelSelectorComponent(60);
            // All five buttons share one handler, which tells them apart only by the buttonIndex
            // in the event args.
            SatisfactionLevelSelector.AddButton("icona_satisfaccio_1_seleccionada", "icona_satisfaccio_1", OnSatisfactionLevelSelected);
            SatisfactionLevelSelector.AddButton("icona_satisfaccio_2_seleccionada", "icona_satisfaccio_2", OnSatisfactionLevelSelected);
            SatisfactionLevelSelector.AddButton("icona_satisfaccio_3_seleccionada", "icona_satisfaccio_3", OnSatisfactionLevelSelected);
            SatisfactionLevelSelector.AddButton("icona_satisfaccio_4_seleccionada", "icona_satisfaccio_4", OnSatisfactionLevelSelected);
            SatisfactionLevelSelector.AddButton("icona_satisfaccio_5_seleccionada", "icona_satisfaccio_5", OnSatisfactionLevelSelected);
            // Placed in the XAML container, so the selector's size and spacing come from the
            // component itself.
            SatisfactionLevelContainer.Content = SatisfactionLevelSelector;
        }

        public override bool ContentIsRestricted()
        {
            return true;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            SideMenu.CurrentPage = this;

            // The badge is refreshed about 300 ms after appearing and the side menu checked about
            // 600 ms after. The subscription is removed in OnDisappearing.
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
            MessagingCenter.Unsubscribe<NotificationsClientService>(this, "UpdateNotificationsBadge");

            if (SideMenu.MenuShowing)
            {
                SideMenu.AnimateMenu();
            }
        }

        private void OnSatisfactionLevelSelected(object sender, EventArgs args)
        {
            // The args must be SatisfactionLevelButtonEventArgs or the cast throws. The index is
            // stored as given, with no offset, and a later tap replaces the earlier value.
            viewModel.opinion.SatisfactionLevel = ((SatisfactionLevelButtonEventArgs)args).buttonIndex;
        }

        private async void OnSendDataSelected(object sender, EventArgs args)
        {
            // Sending is left to the view model, which can call ShowDataSentConfirmationPage once
            // it is done.
            await viewModel.SendData();
        }

        private async void OnShowClaimFormSelected(object sender, EventArgs args)
        {
            // The tap goes to the view model rather than straight to ShowClaimForm; the public
            // ShowClaimForm below is there for the view model to call.
            await viewModel.ShowClaimForm();
        }

        public async Task ShowClaimForm()
        {
            // A new claim form is pushed each time, on this page's navigation stack.
            await Navigation.PushAsync(PageFactory.CreateClaimFormPage());
        }

        public async Task ShowDataSentConfirmationPage()
        {
            await Dispatcher.DispatchAsync(async () =>
            {
                // The confirmation opens modally inside its own NavigationPage so it gets a
                // navigation bar. The bar colour is set here.
                await Navigation.PushModalAsync(new NavigationPage(new ConfirmationPage("", "La vostra opinió s'ha enviat correctament. Gràcies per ajudar-nos a millorar.", "", false, OnDismissConfirmationPage))
                {
                    BarBackgroundColor = Color.FromArgb("#0071b9")
                });
            });
        }

        /// <summary>
        /// Once the opinion is sent the user goes back to where they came from.
        /// </summary>
        private async void OnDismissConfirmationPage(object sender, EventArgs args)
        {
            await Navigation.PopAsync();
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
