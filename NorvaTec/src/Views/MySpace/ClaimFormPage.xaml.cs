/*
 * Backs the claim form with a ClaimFormViewModel built from the contact client and this page, so
 * the view model can reach the page's public members. The send button only forwards to the view
 * model's SendData. ShowDataSentConfirmationPage is public so the view model can call it after
 * sending; it shows a modal confirmation whose dismiss callback pops this page off the navigation
 * stack.
 */
using NorvaTec.Models;
using NorvaTec.Services;
using NorvaTec.ViewModels;
using NorvaTec.Views.Shared;

namespace NorvaTec.Views.MySpace
{
    /// <summary>
    /// The claim form reached from "Zenrato escolta": the user's details and the complaint.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ClaimFormPage : ZenratoContentPage
    {
        private readonly SecureStorageService secureStorageService;
        private readonly ContactRestAPIClientService contactRestAPIClientService;

        private ClaimFormViewModel viewModel;

        public ClaimFormPage(SecureStorageService _secureStorageService, ContactRestAPIClientService _contactRestAPIClientService)
        {
            secureStorageService = _secureStorageService;
            contactRestAPIClientService = _contactRestAPIClientService;
            // The section carries the same id, title and image as ZenratoEscoltaPage, which pushes
            // this form, and is marked restricted.
            Section = new Section
            {
                Id = SectionIdentificator.ZENRATO_ESCOLTA,
                Title = "Zenrato escolta",
                IsRoot = false,
                Image = "icona_menu_tramits_zenrato_atencio_usuari",
                IsRestricted = true
            };
            InitializeComponent();

            // An empty back-button title means pages pushed over this one show no text beside the
            // back arrow.
            NavigationPage.SetBackButtonTitle(this, "");
            Title = "Reclamació";

            // The view model gets this page, so it can call ShowDataSentConfirmationPage once the
            // claim is sent.
            BindingContext = viewModel = new ClaimFormViewModel(contactRestAPIClientService, this);
        }

        public override bool ContentIsRestricted()
        {
            return true;
        }

        private async void OnSendDataSelected(object sender, EventArgs args)
        {
            await viewModel.SendData();
        }

        public async Task ShowDataSentConfirmationPage()
        {
            // The push goes through the dispatcher so it runs on the UI thread, even if the caller
            // resumes on another thread after awaiting a network call.
            await Dispatcher.DispatchAsync(async () =>
            {
                await Navigation.PushModalAsync(new NavigationPage(new ConfirmationPage("", "La vostra reclamació s'ha enviat correctament.", "", false, OnDismissConfirmationPage))
                {
                    BarBackgroundColor = Color.FromArgb("#0071b9")
                });
            });
        }

        /// <summary>
        /// Once the claim is sent the form closes, back to "Zenrato escolta".
        /// </summary>
        private async void OnDismissConfirmationPage(object sender, EventArgs args)
        {
            await Navigation.PopAsync();
        }
    }
}
