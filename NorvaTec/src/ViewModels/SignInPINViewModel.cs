/*
 * Backs a PIN keypad. SelectDigit appends digits to SecretPIN, BackspacePressed drops the last
 * digit, and EnterPressed compares the result with the "pin" value in secure storage. On a match,
 * or when a LockScreenViewModel sends "LockScreenPINIsValid", SuccessUnlock stores "locked" as
 * "false" and asks the view to navigate to the tràmits. The view reference serves both for that
 * navigation and to check whether the keypad is still in a window.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using NorvaTec.Services;
using NorvaTec.Views.MySpace;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;

namespace NorvaTec.ViewModels
{
    public class SignInPINViewModel: BaseViewModel
    {
        private readonly SecureStorageService secureStorageService;
        private SignInPINView ContentViewDelegate;

        /// <summary>
        /// Starts empty so that appending and Length checks work before any digit is entered.
        /// </summary>
        private string secretPIN = string.Empty;

        public SignInPINViewModel(SecureStorageService _secureStorageService, SignInPINView contentViewDelegate)
        {
            secureStorageService = _secureStorageService;
            ContentViewDelegate = contentViewDelegate;

            SelectDigit = new Command<string>(digit =>
            {
                SecretPIN += digit;
            });

            // The handler unsubscribes first, so only the first message is handled. A later
            // message is ignored even when the first one found no window and unlocked nothing.
            MessagingCenter.Subscribe<LockScreenViewModel>(this, "LockScreenPINIsValid", async (obj) =>
            {
                MessagingCenter.Unsubscribe<LockScreenViewModel>(this, "LockScreenPINIsValid");

                // A keypad no longer shown (its page closed, or the tràmits shown instead) has
                // nothing to unlock.
                if (ContentViewDelegate.Window == null)
                    return;

                await SuccessUnlock();
            });
        }

        public ICommand SelectDigit { get; private set; }

        public string SecretPIN
        {
            get => secretPIN;
            set => SetProperty(ref secretPIN, value);
        }

        public void BackspacePressed()
        {
            if (SecretPIN.Length > 0)
            {
                SecretPIN = SecretPIN.Substring(0, SecretPIN.Length - 1);
            }
        }

        /// <summary>
        /// This is async void, so callers cannot await it. Exceptions from the alert or the
        /// navigation are not returned to them.
        /// </summary>
        public async void EnterPressed()
        {

            var pinFromStorage = secureStorageService.GetValue("pin", false);
            if (pinFromStorage != SecretPIN)
            {
                await Application.Current!.MainPage!.DisplayAlert("Error", "El PIN introduït no és vàlid.", "Reintentar");
            }
            else
            {
                Console.WriteLine("SuccessUnlock called");
                await SuccessUnlock();
                Console.WriteLine("Fi SuccessUnlock called");
            }
            // Runs after the alert is dismissed or the navigation finishes, so the keypad is empty
            // in either case. After a wrong PIN, every digit must be typed again.
            SecretPIN = string.Empty;
        }

        public async Task SuccessUnlock()
        {
            // The key is removed and then written again, so it ends up holding "false" whatever it
            // held before.
            secureStorageService.DeleteKey("locked");
            secureStorageService.SetValue("locked", "false", false);
            Console.WriteLine("NavigateToTramits called");
            await ContentViewDelegate.NavigateToTramits();
            Console.WriteLine("Fi NavigateToTramits called");
        }
    }
}
