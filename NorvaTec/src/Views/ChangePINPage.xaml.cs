/*
 * Hands the PIN checking and saving to a ChangePINViewModel, built with the secure storage service
 * and this page and bound as the context; the save handler pops the page only when
 * ValidateAndSavePIN returns true.
 */
using NorvaTec.Services;
using NorvaTec.ViewModels;
using NorvaTec.Views.Shared;

namespace NorvaTec.Views
{
    /// <summary>
    /// Changes the PIN after checking the current one; goes back once the new one is saved.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChangePINPage : ZenratoContentPage
    {
        private readonly SecureStorageService secureStorageService;
        private ChangePINViewModel viewModel;

        public ChangePINPage(SecureStorageService _secureStorageService)
        {
            secureStorageService = _secureStorageService;

            Title = "Canviar PIN";
            InitializeComponent();

            BindingContext = viewModel = new ChangePINViewModel(secureStorageService, this);
        }

        private async void OnSavePINSelected(object sender, EventArgs args)
        {
            // A false result leaves the page open so the user can try again.
            if (await viewModel.ValidateAndSavePIN())
            {
                await Navigation.PopAsync();
            }
        }
    }
}
