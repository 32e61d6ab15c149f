/*
 * Sends the complaint form held in complaint through the contact service. SendData shows a loading
 * dialog. It stops silently on a null response and alerts on an invalid one. On success it waits 1
 * s, hides the dialog and awaits the page's confirmation screen.
 */
using System;
using System.Threading.Tasks;
using NorvaTec.Models;
using NorvaTec.Services;
using NorvaTec.Views.MySpace;

namespace NorvaTec.ViewModels
{
    public class ClaimFormViewModel : BaseViewModel
    {
        readonly ContactRestAPIClientService contactRestAPIClientService;
        private readonly ClaimFormPage PageDelegate;


        /// <summary>
        /// Created empty in the constructor and sent as it stands by SendData, so its fields must
        /// be filled before sending.
        /// </summary>
        public ComplaintRequest complaint { get; set; }


        public ClaimFormViewModel(ContactRestAPIClientService _contactRestAPIClientService, ClaimFormPage _pageDelegate)
        {
            this.contactRestAPIClientService = _contactRestAPIClientService;
            this.PageDelegate = _pageDelegate;

            this.complaint = new ComplaintRequest();
        }


        public async Task SendData()
        {
            Dialog.ShowLoading("Enviant dades");

            var response = await this.SendComplaintRequest(this.complaint);
            // A null response only hides the loading dialog and returns without telling the user
            // anything.
            if (response == null)
            {
                Dialog.HideLoading();
                return;
            }
            if (!response.Valid)
            {
                Dialog.HideLoading();
                await PageDelegate.DisplayAlert("Error", "La vostra reclamació no s'ha pogut enviar. Disculpeu les molèsties.", "Continuar");
                return;
            }

            await Task.Delay(1000);
            Dialog.HideLoading();
            await PageDelegate.ShowDataSentConfirmationPage();
        }


        public async Task<DefaultResponse> SendComplaintRequest(ComplaintRequest complaint)
        {
            return await contactRestAPIClientService.SendComplaint(complaint);
        }
    }
}
