/*
 * Runs the PIN unlock screen inside MySpacePage. The constructor creates a SignInPINViewModel that
 * receives this view, binds to it, and places the PIN controls based on the main page width. Key
 * presses go to the view model. Fingerprint unlock and the forgot-PIN flow run here, against the
 * shared SecureStorageService. A successful fingerprint calls the view model's SuccessUnlock.
 * Forgetting the PIN wipes the stored session keys and returns the page to sign-in, and
 * NavigateToTramits passes the stored appointment id to the page.
 */
using NorvaTec.Classes.Utils;
using NorvaTec.Models;
using NorvaTec.Services;
using NorvaTec.ViewModels;
using System;
using System.Text.Json;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Devices;
namespace NorvaTec.Views.MySpace;

/// <summary>
/// SignInPINView
/// </summary>
[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class SignInPINView : ContentView
{
    readonly SecureStorageService secureStorageService;
    MySpacePage ContentPageDelegate;
    SignInPINViewModel signInPINViewModel;
    /// <summary>
    /// Appointment id handed to ShowTramits by NavigateToTramits; stays null when the constructor
    /// receives none.
    /// </summary>
    private string openAppointmentId = null;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="_secureStorageService"></param>
    /// <param name="contentPageDelegate"></param>
    /// <param name="_openAppointmentId"></param>
    public SignInPINView(SecureStorageService _secureStorageService, MySpacePage contentPageDelegate, string _openAppointmentId = null)
    {
        secureStorageService = _secureStorageService;

        // Must run before any named control (FingerprintIconButton, InputPin, LabelInputPin,
        // BackSpaceButton) is touched, because it creates them.
        InitializeComponent();
        openAppointmentId = _openAppointmentId;

        signInPINViewModel = new SignInPINViewModel(secureStorageService, this);
        BindingContext = signInPINViewModel;

        ContentPageDelegate = contentPageDelegate;


        // Hidden first because CheckDeviceHasFingerprintReader is async void: it returns before
        // its check completes and sets visibility later.
        FingerprintIconButton.IsVisible = false;
        CheckDeviceHasFingerprintReader();


        // Splits the width, less 20 on each side, into three keypad columns, halves one column and
        // subtracts 18. For a 400-wide page: (400 - 40) / 3 / 2 - 18 = 42.
        double space = (Application.Current.MainPage.Width - 20 - 20) / 3 / 2 - 18;

        // The extra 55 on the right keeps the PIN entry clear of the backspace button. With space
        // 42 the margins are 42 left and 97 right.
        InputPin.Margin = new Thickness(space, 0, space + 55, 0);
        LabelInputPin.Margin = new Thickness(space, 20, space, 0);
        // Pushes the backspace button toward the right edge. For width 400 and space 42: 400 - 20
        // - 42 - 65 = 273 left margin.
        BackSpaceButton.Margin = new Thickness(Application.Current.MainPage.Width - 20 - space - 65, 0, 0, 0);

    }


    /// <summary>
    /// Fire-and-forget check from the constructor. The button shows only when the plugin reports
    /// Available and the platform is iOS. A NotImplementedException from the plugin keeps it
    /// hidden.
    /// </summary>
    private async void CheckDeviceHasFingerprintReader()
    {
        try
        {
            var available = await Plugin.Fingerprint.CrossFingerprint.Current.GetAvailabilityAsync(false);
            bool hasReader = available == Plugin.Fingerprint.Abstractions.FingerprintAvailability.Available && DeviceInfo.Platform == DevicePlatform.iOS;
            FingerprintIconButton.IsVisible = hasReader;
        }
        catch (NotImplementedException)
        {
            FingerprintIconButton.IsVisible = false;
        }
    }

    /// <summary>
    /// Does nothing unless main_patient exists in secure storage, because the patient's Name is
    /// built into the prompt text.
    /// </summary>
    private async void ShowCaptureFingerprint(object sender = null, EventArgs args = null)
    {
        if(secureStorageService.HasKey("main_patient"))
        {
            string mainPatientJSON = secureStorageService.GetValue("main_patient");
            Patient mainPatient = JsonSerializer.Deserialize<Patient>(mainPatientJSON, JsonDefaults.CaseInsensitive);
            var result = await Plugin.Fingerprint.CrossFingerprint.Current.AuthenticateAsync(new Plugin.Fingerprint.Abstractions.AuthenticationRequestConfiguration("Empremta", mainPatient.Name + ", introdueix la teva empremta"));

            if (result.Authenticated)
            {
                // A two-second loading overlay runs before SuccessUnlock hands control to the view
                // model.
                UserDialogs.Instance.ShowLoading("Desbloquejant");
                await Task.Delay(2000);
                UserDialogs.Instance.HideLoading();

                await signInPINViewModel.SuccessUnlock();
            }
            else
            {
                // Every result that is not authenticated marks storage as locked. This includes
                // FallbackRequested and other statuses that show no alert.
                secureStorageService.SetValue("locked", "true");

                // Case order has no effect in C#. FallbackRequested and default exit without an
                // alert. Each other status sets the OK text and then awaits its alert.
                switch (result.Status)
                {
                    case Plugin.Fingerprint.Abstractions.FingerprintAuthenticationResultStatus.FallbackRequested:
                        break;

                    default: break;

                    case Plugin.Fingerprint.Abstractions.FingerprintAuthenticationResultStatus.TooManyAttempts:
                        // DefaultOkText is a static setting, so it also applies to dialogs shown
                        // later anywhere in the app.
                        ConfirmConfig.DefaultOkText = "Continuar";
                        await UserDialogs.Instance.AlertAsync("Massa intents fallits");
                        break;

                    case Plugin.Fingerprint.Abstractions.FingerprintAuthenticationResultStatus.Denied:
                        ConfirmConfig.DefaultOkText = "Continuar";
                        await UserDialogs.Instance.AlertAsync("Accés denegat");
                        break;

                    case Plugin.Fingerprint.Abstractions.FingerprintAuthenticationResultStatus.NotAvailable:
                        ConfirmConfig.DefaultOkText = "Continuar";
                        await UserDialogs.Instance.AlertAsync("Servei no disponible");
                        break;

                    case Plugin.Fingerprint.Abstractions.FingerprintAuthenticationResultStatus.Failed:
                        ConfirmConfig.DefaultOkText = "Continuar";
                        await UserDialogs.Instance.AlertAsync("La operació ha fallat");
                        break;

                    case Plugin.Fingerprint.Abstractions.FingerprintAuthenticationResultStatus.Unknown:
                        ConfirmConfig.DefaultOkText = "Continuar";
                        await UserDialogs.Instance.AlertAsync("Operació desconeguda");
                        break;

                    case Plugin.Fingerprint.Abstractions.FingerprintAuthenticationResultStatus.UnknownError:
                        ConfirmConfig.DefaultOkText = "Continuar";
                        await UserDialogs.Instance.AlertAsync("Error desconegut");
                        break;
                }
            }
        }
    }


    private void BackspacePressed(object sender, EventArgs args)
    {
        signInPINViewModel.BackspacePressed();
    }

    private void EnterPressed(object sender, EventArgs args)
    {
        Console.WriteLine("EnterPressed called");
        signInPINViewModel.EnterPressed();
        Console.WriteLine("Fi EnterPressed called");
    }


    /// <summary>
    /// Asks for confirmation first; declining leaves storage and the current view untouched.
    /// </summary>
    private async void ForgotPIN(object sender, EventArgs args)
    {
        ConfirmConfig.DefaultOkText = "Continuar";
        ConfirmConfig.DefaultCancelText = "Cancel·lar";
        bool answer = await UserDialogs.Instance.ConfirmAsync("Voleu provar d'accedir introduïnt les vostres credencials?", "No recordo el meu PIN");
        if (answer)
        {
            // Clears the PIN, the JWT, the patient records, the active-patient permission flags,
            // the lock state and the identity keys, so the next sign-in starts without stored
            // session data.
            secureStorageService.DeleteKey("pin");
            secureStorageService.DeleteKey("jwt");
            secureStorageService.DeleteKey("main_patient");
            secureStorageService.DeleteKey("active_patient");
            secureStorageService.DeleteKey("active_patient_can_choose_menu");
            secureStorageService.DeleteKey("active_patient_can_enter_waiting_room");
            secureStorageService.DeleteKey("active_patient_can_confirm_appointments");
            secureStorageService.DeleteKey("active_patient_can_see_waiting_list");
            secureStorageService.DeleteKey("active_patient_is_emergencies_patient");
            secureStorageService.DeleteKey("active_patient_is_hospitalized");
            secureStorageService.DeleteKey("locked");
            secureStorageService.DeleteKey("uid");
            secureStorageService.DeleteKey("username");
            // Sent before switching views so that subscribers can rebuild the side menu without
            // the deleted session.
            MessagingCenter.Instance.Send(this, "ReloadSideMenu");

            ContentPageDelegate.ShowSignIn();
        }
    }

    /// <summary>
    /// Passes the appointment id captured at construction, possibly null, to the page's
    /// ShowTramits.
    /// </summary>
    public async Task NavigateToTramits()
    {
        ContentPageDelegate.ShowTramits(openAppointmentId);
    }

}
