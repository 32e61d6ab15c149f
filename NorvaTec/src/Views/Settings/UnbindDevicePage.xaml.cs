using NorvaTec.Classes.Utils;
using NorvaTec.Services;
using NorvaTec.ViewModels;
using NorvaTec.Views.Shared;

namespace NorvaTec.Views.Settings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UnbindDevicePage : ZenratoContentPage
    {
        private readonly DeviceRestAPIClientService deviceRestAPIClientService;

        /// <summary>
        /// Parent's handler, invoked only after the device was unbound.
        /// </summary>
        private event EventHandler OnDismissPage;

        private UnbindDeviceViewModel viewModel;

        public UnbindDevicePage(DeviceRestAPIClientService _deviceRestAPIClientService, EventHandler _onDismissPage)
        {
            deviceRestAPIClientService = _deviceRestAPIClientService;
            OnDismissPage = _onDismissPage;

            InitializeComponent();

            Title = "Desvincular el dispositiu";

            BindingContext = viewModel = new UnbindDeviceViewModel(deviceRestAPIClientService, ServiceHelper.Get<SecureStorageService>());
        }

        private async void OnDismissButtonClicked(object sender, EventArgs args)
        {
            await Navigation.PopModalAsync();
        }

        /// <summary>
        /// The modal is popped before the parent's handler runs, so the handler can open its own
        /// modal on top of the parent.
        /// </summary>
        private async void OnUnbindDeviceSelected(object sender, EventArgs args)
        {
            if (await viewModel.UnbindDevice())
            {
                await Navigation.PopModalAsync();
                OnDismissPage?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
