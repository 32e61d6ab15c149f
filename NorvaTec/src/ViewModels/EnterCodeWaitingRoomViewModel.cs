/*
 * Sends the code the user typed to the waiting room service and reads the answer. A failed call
 * and an unknown code each show their own alert. A known code opens the room through the page that
 * ran the command. The loading dialog and the page's isValidatingCode flag are reset however the
 * attempt ends.
 */
using NorvaTec.Models;
using NorvaTec.Services;
using NorvaTec.Views.WaitingRoom;

namespace NorvaTec.ViewModels
{
    /// <summary>
    /// Subscribes to a surgery waiting room with a code given by staff, then opens it.
    /// </summary>
    public class EnterCodeWaitingRoomViewModel: BaseViewModel
    {
        private readonly WaitingRoomRestAPIClientService waitingRoomRestAPIClientService;

        private EnterCodeWaitingRoomPage ViewDelegate;

        public EnterCodeWaitingRoomViewModel(WaitingRoomRestAPIClientService _waitingRoomRestAPIClientService,
            EnterCodeWaitingRoomPage viewDelegate)
        {
            waitingRoomRestAPIClientService = _waitingRoomRestAPIClientService;
            ViewDelegate = viewDelegate;
        }

        string code = string.Empty;

        public string Code { get => code; set => SetProperty(ref code, value); }

        /// <summary>
        /// Read once when the view model is built: a main page 400 wide gives 360, and later
        /// resizes don't change it.
        /// </summary>
        double buttonWidth = Application.Current.MainPage.Width - 40;

        public double ButtonWidth
        {
            get => buttonWidth;
            set => SetProperty(ref buttonWidth, value);
        }

        // Commands
        public Command ValidateAndSubscribe => new Command<EnterCodeWaitingRoomPage>(async (EnterCodeWaitingRoomPage _delegate) =>
        {
            // The property builds a new Command on each read. Its parameter must be the
            // EnterCodeWaitingRoomPage, since that page is used for navigation and for the flag.
            try
            {
                Dialog.ShowLoading("Carregant");

                var response = await SubscribeWithCode(Code);
                // Keeps the loading dialog up one second longer after the answer arrives.
                await Task.Delay(1000);

                Dialog.HideLoading();

                // Null covers both no answer and an answer that could not be read.
                if (response == null || !response.Valid)
                {
                    Dialog.Alert("No s'ha pogut realitzar la operació. Provi-ho més tard.");

                    return;
                }

                // The call worked, but the service doesn't know the code.
                if (!response.CodeIsValid)
                {
                    Dialog.Alert("Codi incorrecte.\n\nAssegureu-vos que esteu introduint exactament el codi que us han proporcionat els professionals d’Admissions o d’Infermeria i torneu-ho a provar.");

                    return;
                }

                // ReferenceId names the room the code belongs to.
                _delegate.GoToWaitingRoom(response.ReferenceId);
            }
            catch (Exception exception)
            {
                Dialog.HideLoading();
            }
            finally
            {
                Dialog.HideLoading();
                // Runs on every exit, including the early returns and exceptions, so the page is
                // never left marked as validating.
                _delegate.isValidatingCode = false;
            }
        });

        public async Task<WaitingRoomSubscribeResponse> SubscribeWithCode(string code)
        {
            return await waitingRoomRestAPIClientService.SubscribeWithCode(code);
        }
    }
}
