using NorvaTec.ViewModels;

namespace NorvaTec.Views.Shared
{
    /// <summary>
    /// Modal page that tells the user an operation is done; closing it raises onDismiss.
    /// </summary>
    public partial class ConfirmationPage : ZenratoContentPage
    {
        private readonly ConfirmationViewModel viewModel;
        private event EventHandler OnDismissPage;

        public ConfirmationPage(string _title, string _message, string _buttonText, bool _isError, EventHandler _onDismiss)
        {
            OnDismissPage = _onDismiss;

            InitializeComponent();

            NavigationPage.SetBackButtonTitle(this, "");
            Title = _title;

            BindingContext = viewModel = new ConfirmationViewModel(_message, _buttonText, _isError);
        }

        private async void OnDismissButtonClicked(object sender, EventArgs args)
        {
            // The modal is popped before the callback, so the callback works with the page below.
            await Navigation.PopModalAsync();
            OnDismissPage?.Invoke(this, EventArgs.Empty);
        }
    }
}
