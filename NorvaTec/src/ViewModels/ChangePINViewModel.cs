/*
 * Backs the PIN change page. The page binds CurrentPIN, PIN and RepeatedPIN, and
 * ValidateAndSavePIN checks them against the value stored under "pin" in secure storage. The rules
 * are checked in a fixed order and only the first failure is reported, in an alert. The stored PIN
 * is replaced only when every rule passes.
 */
using System.Threading.Tasks;

using NorvaTec.Services;
using NorvaTec.Views;


namespace NorvaTec.ViewModels
{
    public class ChangePINViewModel : BaseViewModel
    {
        readonly SecureStorageService secureStorageService;
        ChangePINPage PageDelegate;

        string SecretPIN = string.Empty;

        string hiddenPIN = string.Empty;
        public string HiddenPIN
        {
            get { return hiddenPIN; }
            set { SetProperty(ref hiddenPIN, value); }
        }

        /// <summary>
        /// Read once when the view model is created, so Application.Current.MainPage must already
        /// exist and have a width. A page 400 wide gives 360.
        /// </summary>
        double buttonWidth = Microsoft.Maui.Controls.Application.Current.MainPage.Width - 40;
        public double ButtonWidth
        {
            get { return buttonWidth; }
            set { SetProperty(ref buttonWidth, value); }
        }

        public ChangePINViewModel(SecureStorageService _secureStorageService, ChangePINPage _pageDelegate)
        {
            secureStorageService = _secureStorageService;
            PageDelegate = _pageDelegate;
        }

        public async Task<bool> ValidateAndSavePIN()
        {
            string errorMessage = "";
            bool isValid = false;

            string savedPIN = secureStorageService.GetValue("pin");

            // Example: if CurrentPIN matches the stored value and PIN is "12a4", the length check
            // passes and the digit check fails, so only the numeric-value message is shown.
            if (CurrentPIN != savedPIN)
            {
                errorMessage = "El PIN actual és incorrecte";
            }
            else if (PIN.Length != 4)
            {
                errorMessage = "El PIN ha de tenir 4 dígits numèrics";

            }
            else if (!PIN.All(char.IsAsciiDigit))
            {
                errorMessage = "El PIN ha de sér un valor numèric";
            }
            else if (PIN != RepeatedPIN)
            {
                errorMessage = "Els valors introduïts han de sér iguals";
            }
            else
            {
                isValid = true;
            }

            if (!isValid)
            {
                // This changes the default OK text for all later alerts, not just this one.
                Acr.UserDialogs.AlertConfig.DefaultOkText = "D'acord";
                await Dialog.AlertAsync(errorMessage, "Error");
            }
            else
            {
                // The old key is removed before the new value is written, so "pin" holds only the
                // new PIN afterwards.
                secureStorageService.DeleteKey("pin");
                secureStorageService.SetValue("pin", PIN);
            }

            // The caller gets true only after the new PIN has been stored; on false the alert has
            // already been shown.
            return isValid;
        }

        string currentPIN = string.Empty;
        public string CurrentPIN
        {
            get { return currentPIN; }
            set { SetProperty(ref currentPIN, value); }
        }

        string pin = string.Empty;
        public string PIN
        {
            get { return pin; }
            set { SetProperty(ref pin, value); }
        }

        string repeatedPIN = string.Empty;
        public string RepeatedPIN
        {
            get { return repeatedPIN; }
            set { SetProperty(ref repeatedPIN, value); }
        }
    }
}
