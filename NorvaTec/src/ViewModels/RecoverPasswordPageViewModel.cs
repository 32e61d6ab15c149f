/*
 * Backs the password recovery page. The RecoverPassword command rejects an empty username with an
 * alert. Otherwise it sends a recovery request for that username and then either alerts on a
 * rejected request or, after a one-second pause, hides the form and shows the request-sent state.
 * RequestSent and ShowRequestForm are set separately here, so the command keeps them in step.
 */
using System;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.Maui;
using NorvaTec.Models;
using NorvaTec.Services;
using Microsoft.Maui.Graphics;
using NorvaTec.Classes.Utils;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using NorvaTec.Views.MySpace;

namespace NorvaTec.ViewModels
{
    public class RecoverPasswordPageViewModel : BaseViewModel
    {
        readonly RecoverPasswordRestAPIClientService recoverPasswordRestAPIClientService;
        RecoverPasswordPage PageDelegate;
        string username = string.Empty;
        public string Username { get => username; set => SetProperty(ref username, value); }


        bool _showRequestForm;
        public bool ShowRequestForm
        {
            get => _showRequestForm;
            set => SetProperty(ref _showRequestForm, value);
        }

        bool _requestSent;
        public bool RequestSent
        {
            get => _requestSent;
            set => SetProperty(ref _requestSent, value);
        }

        public Command RecoverPassword
        {
            get
            {
                // A new command is built on every read of the property; the page passed as the
                // command parameter is not used, and alerts go through PageDelegate.
                return new Command<RecoverPasswordPage>(async (RecoverPasswordPage _delegate) =>
                {
                    // Only the exact empty string is caught here; any other text goes on to the
                    // request.
                    if (Username == String.Empty)
                    {
                        await PageDelegate.DisplayAlert("Error", "Primer ha d'introduïr un CIP vàlid.", "Continuar");
                    }
                    else
                    {
                        Dialog.ShowLoading("Enviant sol·licitud");
                        var response = await SendRecoverPasswordRequest(Username);
                        // A null response shows nothing and only hides the loading indicator.
                        if (response != null)
                        {
                            if (!response.Valid)
                            {
                                await PageDelegate.DisplayAlert("Error", "No s'ha pogut realitzar la operació. Disculpeu les molèsties.", "Continuar");
                            } else
                            {
                                await Task.Delay(1000);
                                // The form is hidden before RequestSent is set, because these two
                                // properties do not update each other.
                                ShowRequestForm = false;
                                RequestSent = true;
                            }
                        }
                        Dialog.HideLoading();
                    }
                });
            }
        }

        public RecoverPasswordPageViewModel(RecoverPasswordRestAPIClientService _recoverPasswordRestAPIClientService, RecoverPasswordPage _pageDelegate)
        {
            recoverPasswordRestAPIClientService = _recoverPasswordRestAPIClientService;
            PageDelegate = _pageDelegate;
            RequestSent = false;
            ShowRequestForm = true;
        }

        /// <summary>
        /// Wraps the username in a RecoverPasswordRequest and returns the service's response, which
        /// may be null.
        /// </summary>
        public async Task<DefaultResponse> SendRecoverPasswordRequest(string _username)
        {
            
            return await recoverPasswordRestAPIClientService.RequestRecoverPassword(
                new RecoverPasswordRequest
                {
                    Username = _username,
                }
           );
        }
    }

}
