namespace NorvaTec.ViewModels
{
    /// <summary>
    /// The texts of a confirmation page; an empty button text falls back to "TANCAR".
    /// </summary>
    public class ConfirmationViewModel : BaseViewModel
    {
        public ConfirmationViewModel(string _message, string _buttonText, bool _isError)
        {
            this.Message = _message;
            this.ButtonText = string.IsNullOrEmpty(_buttonText) ? "TANCAR" : _buttonText;
            this.IsError = _isError;
        }

        string _message;
        public string Message { get => _message; set { SetProperty(ref _message, value); } }

        string _buttonText;
        public string ButtonText { get => _buttonText; set { SetProperty(ref _buttonText, value); } }

        bool _isError;
        public bool IsError { get => _isError; set { SetProperty(ref _isError, value); } }
    }
}
