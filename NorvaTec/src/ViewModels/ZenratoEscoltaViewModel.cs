/*
 * Sends a user opinion. The page fills the OpinionRequest exposed here, SendData posts it through
 * the contact REST client, and the page delegate shows the claim form, error alerts and the
 * confirmation page.
 */
using NorvaTec.Models;
using NorvaTec.Services;
using NorvaTec.Views.MySpace;

namespace NorvaTec.ViewModels
{
    public class ZenratoEscoltaViewModel: BaseViewModel
    {
        private readonly ContactRestAPIClientService contactRestAPIClientService;
        /// <summary>
        /// Created once in the constructor and reused, so each send posts the same object,
        /// including any space written into Message.
        /// </summary>
        public OpinionRequest opinion { get; set; }

        private ZenratoEscoltaPage PageDelegate;

        public ZenratoEscoltaViewModel(ContactRestAPIClientService _contactRestAPIClientService, ZenratoEscoltaPage _pageDelegate)
        {
            contactRestAPIClientService = _contactRestAPIClientService;
            PageDelegate = _pageDelegate;

            opinion = new OpinionRequest();
        }

        public async Task ShowClaimForm()
        {
            await PageDelegate.ShowClaimForm();
        }

        public async Task SendData()
        {
            Dialog.ShowLoading("Enviant dades");

            // An empty message, or none typed, is sent as a single space.
            if(string.IsNullOrEmpty(opinion.Message))
            {
                opinion.Message = " ";
            }

            var response = await SendOpinionRequest(opinion);

            // A null response hides the loader without any message to the user.
            if (response == null)
            {
                Dialog.HideLoading();

                return;
            }

            // An invalid reply alerts the user through the page and stays on the form, unlike a
            // null one, which shows nothing.
            if (!response.Valid)
            {
                Dialog.HideLoading();

                await PageDelegate.DisplayAlert("Error", "El vostre missatge no s'ha pogut enviar. Disculpeu les molèsties.", "Continuar");

                return;
            }

            // Keeps the loader up for one second before showing the confirmation page.
            await Task.Delay(1000);

            Dialog.HideLoading();

            // The confirmation page is reached only after a valid response.
            await PageDelegate.ShowDataSentConfirmationPage();
        }

        /// <summary>
        /// Passes the client's result through without checking it.
        /// </summary>
        public async Task<DefaultResponse> SendOpinionRequest(OpinionRequest opinion)
        {
            return await contactRestAPIClientService.SendOpinion(opinion);
        }
    }
}
