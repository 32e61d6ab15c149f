/*
 * Drives the contact form in one of two modes, chosen by whether secure storage holds a
 * "main_patient" key. A registered user sends only a message, while an anonymous sender must also
 * give a name and email. SendContactMessage shows a loading dialog, checks the required fields,
 * calls the matching REST client method, and on success sets RequestSent, which hides the form.
 * The loading dialog is hidden on every exit path.
 */
using System.Threading.Tasks;

using Microsoft.Maui.Controls;

using NorvaTec.Models;
using NorvaTec.Services;
using NorvaTec.Views;


namespace NorvaTec.ViewModels
{
    public class ContactViewModel : BaseViewModel
    {
        readonly SecureStorageService secureStorageService;
        readonly ContactRestAPIClientService contactRestAPIClientService;
        ContactPage PageDelegate;

        double buttonWidth = Microsoft.Maui.Controls.Application.Current.MainPage.Width - 40;
        public double ButtonWidth
        {
            get { return buttonWidth; }
            set { SetProperty(ref buttonWidth, value); }
        }

        /// <summary>
        /// Set once in the constructor for the view; SendContactMessage checks the storage key
        /// again rather than reading this flag.
        /// </summary>
        bool _isAnonymous;
        public bool IsAnonymous
        {
            get { return _isAnonymous; }
            set { SetProperty(ref _isAnonymous, value); }
        }

        private bool _showRequestForm;
        public bool ShowRequestForm
        {
            get { return _showRequestForm; }
            set { SetProperty(ref _showRequestForm, value); }
        }

        private bool _requestSent;
        public bool RequestSent
        {
            get { return _requestSent; }
            set
            {
                // Sending and showing the form are kept opposite: setting RequestSent to true
                // hides the form.
                ShowRequestForm = !value;
                SetProperty(ref _requestSent, value);
            }
        }

        string _name;
        public string Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value); }
        }

        string _email;
        public string Email
        {
            get { return _email; }
            set { SetProperty(ref _email, value); }
        }

        string _message;
        public string Message
        {
            get { return _message; }
            set { SetProperty(ref _message, value); }
        }

        string PatientId = string.Empty;

        public ContactViewModel(SecureStorageService _secureStorageService,
                                ContactRestAPIClientService _contactRestAPIClientService,
                                ContactPage _pageDelegate)
        {
            secureStorageService = _secureStorageService;
            contactRestAPIClientService = _contactRestAPIClientService;
            PageDelegate = _pageDelegate;

            // Setting RequestSent to false already sets ShowRequestForm to true; the next line
            // sets it again explicitly.
            RequestSent = false;
            ShowRequestForm = true;

            IsAnonymous = !secureStorageService.HasKey("main_patient");
        }

        public async Task SendContactMessage()
        {
            // The loader is shown before validation, so each early return below must call
            // HideLoading first.
            Dialog.ShowLoading("Enviant missatge");

            DefaultResponse response;

            if (secureStorageService.HasKey("main_patient"))
            {
                // IsNullOrEmpty lets a message made only of spaces through.
                if (string.IsNullOrEmpty(Message))
                {
                    Dialog.HideLoading();
                    await PageDelegate.DisplayAlert("Error", "El missatge no s'ha pogut enviar perquè hi ha camps sense omplir.", "Continuar");
                    return;
                }

                response = await SendUserMessageRequest(Message);
            }
            else
            {
                if (string.IsNullOrEmpty(Name) || string.IsNullOrEmpty(Email) || string.IsNullOrEmpty(Message))
                {
                    Dialog.HideLoading();
                    await PageDelegate.DisplayAlert("Error", "El missatge no s'ha pogut enviar perquè hi ha camps sense omplir.", "Continuar");
                    return;
                }

                response = await SendAnonymousMessageRequest(Name, Email, Message);
            }

            // A null response ends the send after hiding the loader, with no alert raised here.
            if (response is null)
            {
                Dialog.HideLoading();
                return;
            }
            else if (!response.Valid)
            {
                Dialog.HideLoading();
                await PageDelegate.DisplayAlert("Error", "No s'ha pogut enviar el missatge. Disculpeu les molèsties.", "Continuar");
                return;
            }

            // Keeps the loading dialog up for one more second before the form is swapped for the
            // sent state.
            await Task.Delay(1000);

            RequestSent = true;
            Dialog.HideLoading();
        }

        /// <summary>
        /// Wraps the text in a UserMessageRequest; no name or email is sent in this mode.
        /// </summary>
        public async Task<DefaultResponse> SendUserMessageRequest(string msg)
        {
            UserMessageRequest messageRequest = new UserMessageRequest()
            {
                Message = msg
            };

            return await contactRestAPIClientService.SendUserMessage(messageRequest);
        }

        /// <summary>
        /// Packs all three fields into an AnonymousMessageRequest and returns the client's response
        /// unchanged, which may be null.
        /// </summary>
        public async Task<DefaultResponse> SendAnonymousMessageRequest(string name, string email, string msg)
        {
            AnonymousMessageRequest messageRequest = new AnonymousMessageRequest()
            {
                Name = name,
                Email = email,
                Message = msg
            };

            return await contactRestAPIClientService.SendAnonymousMessage(messageRequest);
        }
    }
}
