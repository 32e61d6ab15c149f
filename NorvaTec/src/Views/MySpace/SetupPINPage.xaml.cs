using NorvaTec.Services;
using NorvaTec.ViewModels;
using NorvaTec.Views.Shared;

namespace NorvaTec.Views.MySpace;

/// <summary>
/// Chooses the PIN after a sign-in; once it is saved the personal area that opened this page
/// shows the tràmits.
/// </summary>
[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class SetupPINPage : ZenratoContentPage
{
    private readonly HTTPClientService httpClientService;
    private readonly SecureStorageService secureStorageService;
    private readonly NotificationsClientService notificationsClientService;
    private MySpacePage ContentPageDelegate;
    private SetupPINViewModel viewModel;

    public SetupPINPage(HTTPClientService _httpClientService, SecureStorageService _secureStorageService, NotificationsClientService _notificationsClientService, MySpacePage _contentPageDelegate)
    {
        httpClientService = _httpClientService;
        secureStorageService = _secureStorageService;
        notificationsClientService = _notificationsClientService;
        ContentPageDelegate = _contentPageDelegate;

        Title = "Configurar PIN";
        InitializeComponent();

        BindingContext = viewModel = new SetupPINViewModel(secureStorageService, notificationsClientService, this);
    }

    /// <summary>
    /// IsRegisteringPIN ignores taps while a save is running.
    /// </summary>
    private async void OnSavePINSelected(object sender, EventArgs args)
    {
        if (viewModel.IsRegisteringPIN)
        {
            return;
        }
        viewModel.IsRegisteringPIN = true;
        bool saved = await viewModel.ValidateAndSavePIN();
        viewModel.IsRegisteringPIN = false;

        if (saved)
        {
            // The tràmits are loaded before going back, so they are what shows.
            await ContentPageDelegate.ShowTramits(null);
            await Navigation.PopAsync();
        }
    }
}
