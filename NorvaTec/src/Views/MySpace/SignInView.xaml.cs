/*
 * Runs the credentials sign-in screen inside MySpacePage. It builds a SignInViewModel from both
 * REST clients and this view, then binds to it. Pressing sign-in sets IsValidatingCredentials,
 * shows a loading overlay and executes SendCredentials. While the flag is set, further sign-in
 * presses and the info and password-recovery links are ignored. ShowSetupPINView forwards to the
 * page's PIN setup.
 */
using NorvaTec.Classes.Utils;
using NorvaTec.Models;
using NorvaTec.Services;
using NorvaTec.ViewModels;
using System;
using Acr.UserDialogs;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
namespace NorvaTec.Views.MySpace;

/// <summary>
/// SignInView
/// </summary>
[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class SignInView : ContentView
{
    readonly AuthRestAPIClientService authRestAPIClientService;
    readonly PatientsRestAPIClientService patientsRestAPIClientService;
    MySpacePage ContentPageDelegate;
    /// <summary>
    /// Guard flag raised by ValidateCredentials. Nothing in this view lowers it, so whatever
    /// finishes validation must reset it through the property, or sign-in and the links stay
    /// blocked.
    /// </summary>
    public bool isValidatingCredentials = false;
    public bool IsValidatingCredentials { get => isValidatingCredentials; set => isValidatingCredentials = value; }

    SignInViewModel signInViewModel;


    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="_authRestAPIClientService"></param>
    /// <param name="_patientsRestAPIClientService"></param>
    /// <param name="contentPageDelegate"></param>
    public SignInView(AuthRestAPIClientService _authRestAPIClientService, PatientsRestAPIClientService _patientsRestAPIClientService, MySpacePage contentPageDelegate)
    {
        authRestAPIClientService = _authRestAPIClientService;
        patientsRestAPIClientService = _patientsRestAPIClientService;

        InitializeComponent();

        signInViewModel = new SignInViewModel(authRestAPIClientService, patientsRestAPIClientService, this);
        BindingContext = signInViewModel;

        ContentPageDelegate = contentPageDelegate;
    }


    private void ValidateCredentials(object sender, EventArgs args)
    {
        if (IsValidatingCredentials == false)
        {
            // Raised before the overlay and the command run, so a second tap during the request
            // cannot send the credentials twice.
            IsValidatingCredentials = true;

            UserDialogs.Instance.ShowLoading("Carregant");
            // This view is passed as the command parameter. The overlay shown above is not hidden
            // here.
            signInViewModel.SendCredentials.Execute(this);
        }
    }


    /// <summary>
    /// ShowSetupPINView
    /// </summary>
    public void ShowSetupPINView()
    {
        ContentPageDelegate.ShowSetupPIN();
    }

    private void ShowInfoEspaiZenrato(object sender, EventArgs args)
    {
        if (IsValidatingCredentials == false)
        {
            ContentPageDelegate.ShowInfoEspaiZenrato();
        }
    }

    private void ShowRecoverPassword(object sender, EventArgs args)
    {
        if (IsValidatingCredentials == false)
        {
            ContentPageDelegate.ShowRecoverPassword();
        }
    }

}
