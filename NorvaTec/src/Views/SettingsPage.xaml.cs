using NorvaTec.Classes.Utils;
using NorvaTec.Services;
using NorvaTec.ViewModels;
using NorvaTec.Views.Shared;

namespace NorvaTec.Views
{
    /// <summary>
    /// Opened modally from the side menu: notification subscriptions, change PIN, unbind device
    /// and the legal notice.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPage : ZenratoContentPage
    {
        private readonly HTTPClientService httpClientService;
        private readonly SecureStorageService secureStorageService;
        private readonly SettingsPersistentDataStore settingsPersistentDataStore;

        private SettingsViewModel viewModel;

        public SettingsPage(HTTPClientService _httpClientService, SecureStorageService _secureStorageService, SettingsPersistentDataStore _settingsPersistentDataStore)
        {
            httpClientService = _httpClientService;
            secureStorageService = _secureStorageService;
            settingsPersistentDataStore = _settingsPersistentDataStore;

            InitializeComponent();

            Title = "Configuració";

            // The page is not given the notification and group services, so they come from the
            // container.
            BindingContext = viewModel = new SettingsViewModel(ServiceHelper.Get<NotificationsClientService>(),
                                                               ServiceHelper.Get<GroupSubscriptionsClientService>(),
                                                               ServiceHelper.Get<GroupsPersistentDataStore>(),
                                                               secureStorageService);
        }

        /// <summary>
        /// Read again on each appearance, so returning from the change PIN or unbind pages shows
        /// the current state.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            await viewModel.LoadSettings();
        }

        private async void OnDismissButtonClicked(object sender, EventArgs args)
        {
            await Navigation.PopModalAsync();
        }

        private async void OnChangePINSelected(object sender, EventArgs args)
        {
            await Navigation.PushAsync(PageFactory.CreateChangePINPage());
        }

        private async void OnUnbindDeviceSelected(object sender, EventArgs args)
        {
            await Navigation.PushModalAsync(new NavigationPage(PageFactory.CreateUnbindDevicePage(OnDismissUnbindDevicePage))
            {
                BarBackgroundColor = Color.FromArgb("#0071b9")
            });
        }

        /// <summary>
        /// Raised by the unbind page only once the device was unbound.
        /// </summary>
        private async void OnDismissUnbindDevicePage(object sender, EventArgs args)
        {
            await Navigation.PushModalAsync(new NavigationPage(new ConfirmationPage("", "S'ha desvinculat el dispositiu", "", false, OnDismissConfirmationModal))
            {
                BarBackgroundColor = Color.FromArgb("#0071b9")
            });
        }

        private void OnDismissConfirmationModal(object sender, EventArgs args)
        {
        }

        private async void OnLegalSelected(object sender, EventArgs args)
        {
            await Navigation.PushAsync(new Legal.LegalPage());
        }
    }
}
