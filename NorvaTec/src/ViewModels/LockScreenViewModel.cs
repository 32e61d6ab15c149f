/*
 * Collects a lock-screen PIN digit by digit and compares it with the PIN held in secure storage.
 * The result is announced through MessagingCenter as LockScreenPINIsValid or
 * LockScreenPINIsInvalid, so listeners act on it rather than this class.
 */
using System;
using NorvaTec.Services;

namespace NorvaTec.ViewModels
{
    public class LockScreenViewModel : BaseViewModel
    {
        private readonly SecureStorageService secureStorageService;

        public LockScreenViewModel(SecureStorageService _secureStorageService)
        {
            secureStorageService = _secureStorageService;

            SelectDigit = new Command<string>((digit)=>
            {
                SecretPIN += digit;
            });
        }

        string secretPIN = string.Empty;

        public System.Windows.Input.ICommand SelectDigit { get; private set; }

        public string SecretPIN
        {
            get => secretPIN;
            set => SetProperty(ref secretPIN, value);
        }

        public void BackspacePressed()
        {
            // Does nothing on an empty entry. Otherwise it drops the last digit.
            if (SecretPIN.Length > 0)
            {
                SecretPIN = SecretPIN.Substring(0, SecretPIN.Length - 1);
            }
        }

        public async void EnterPressed()
        {
            if (secureStorageService.GetValue("pin") != SecretPIN)
            {
                MessagingCenter.Instance.Send(this, "LockScreenPINIsInvalid");
                // After a wrong PIN the invalid message is sent first, and the entry is cleared
                // 300 ms later.
                await Task.Delay(300).ContinueWith(t => SecretPIN = string.Empty);
            }
            else
            {
                SuccessUnlock();
            }
        }

        public void SuccessUnlock()
        {
            MessagingCenter.Instance.Send(this, "LockScreenPINIsValid");
        }
    }
}
