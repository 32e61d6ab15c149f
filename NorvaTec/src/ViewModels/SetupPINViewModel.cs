/*
 * Validates and stores the four-digit PIN the user types twice. An invalid entry shows an error
 * dialog and returns false. A valid one replaces the stored PIN and marks the app as unlocked. It
 * then asks the side menu and patient data to reload and refreshes notifications from the server
 * before updating the badge.
 */
using System;
using System.Security.Cryptography;
using System.Threading.Tasks;
using NorvaTec.Classes.Utils;
using NorvaTec.Services;
using NorvaTec.Views.MySpace;
using Acr.UserDialogs;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace NorvaTec.ViewModels
{
    public class SetupPINViewModel : BaseViewModel
    {
        readonly SecureStorageService secureStorageService;
        readonly NotificationsClientService notificationsClientService;

        SetupPINPage ContentViewDelegate;

        public bool isRegisteringPIN;
        /// <summary>
        /// The setter does not raise a change notification. Setting it to false also hides any
        /// Acr.UserDialogs loading indicator.
        /// </summary>
        public bool IsRegisteringPIN { get => isRegisteringPIN; set {
                isRegisteringPIN = value;
                if(!isRegisteringPIN) UserDialogs.Instance.HideLoading();
            } }
        private string SecretPIN = String.Empty;
        private string hiddenPIN = string.Empty;
        public string HiddenPIN { get => hiddenPIN; set => SetProperty(ref hiddenPIN, value); }
        private string pin = string.Empty;
        private string repeatedPIN = string.Empty;
        public string PIN { get => pin; set => SetProperty(ref pin, value); }
        public string RepeatedPIN { get => repeatedPIN; set => SetProperty(ref repeatedPIN, value); }
        private double buttonWidth = Application.Current.MainPage.Width - 40;
        public double ButtonWidth { get => buttonWidth; set => SetProperty(ref buttonWidth, value); }

        public SetupPINViewModel(SecureStorageService _secureStorageService, NotificationsClientService _notificationsClientService, SetupPINPage contentViewDelegate)
        {
            this.secureStorageService = _secureStorageService;
            this.notificationsClientService = _notificationsClientService;
            ContentViewDelegate = contentViewDelegate;
        }

        /// <summary>
        /// Returns true only when the PIN was saved; callers can use the result to decide whether
        /// to leave the screen.
        /// </summary>
        public async Task<bool> ValidateAndSavePIN()
        {
            var ErrorMsg = "";
            var isValid = false;
            // The checks run in order and only the first failing one is reported.
            if (PIN.Length != 4) ErrorMsg = "El PIN ha de tenir 4 dígits numèrics";
            else if (!PIN.All(char.IsAsciiDigit)) ErrorMsg = "El PIN ha de sér un valor numèric";
            else if (PIN != RepeatedPIN) ErrorMsg = "Els valors introduïts han de sér iguals";
            else isValid = true;
            if (isValid == false)
            {
                // The short pause comes before the alert is shown.
                await Task.Delay(50);
                AlertConfig.DefaultOkText = "D'acord";
                await Dialog.AlertAsync(ErrorMsg, "Error");
            }
            else
            {
                // Each key is deleted before its new value is written, so no old PIN or lock state
                // is left behind.
                secureStorageService.DeleteKey("pin");
                secureStorageService.SetValue("pin", PIN);
                secureStorageService.DeleteKey("locked");
                secureStorageService.SetValue("locked", "false");
                //Send command to refresh side menu, and anagraphic data
                MessagingCenter.Instance.Send(this, "ReloadSideMenu");
                MessagingCenter.Instance.Send(this, "ActivePatientHasChanged");
                //load and update notifications
                await notificationsClientService.LoadNotificationsStoredInServer();
                MessagingCenter.Instance.Send(notificationsClientService, "UpdateNotificationsBadge");
            }
            return isValid;
        }
    }
}
