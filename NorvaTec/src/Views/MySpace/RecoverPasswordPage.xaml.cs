using NorvaTec.Services;
using NorvaTec.ViewModels;
using NorvaTec.Views.Shared;

namespace NorvaTec.Views.MySpace;

/// <summary>
/// Asks the server to send the user the steps to change a forgotten password.
/// </summary>
[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class RecoverPasswordPage : ZenratoContentPage
{
    private readonly RecoverPasswordRestAPIClientService recoverPasswordRestAPIClientService;
    private RecoverPasswordPageViewModel viewModel;

    public RecoverPasswordPage(RecoverPasswordRestAPIClientService _recoverPasswordRestAPIClientService)
    {
        recoverPasswordRestAPIClientService = _recoverPasswordRestAPIClientService;

        Title = "Recuperar contrasenya";
        InitializeComponent();

        BindingContext = viewModel = new RecoverPasswordPageViewModel(recoverPasswordRestAPIClientService, this);
    }
}
