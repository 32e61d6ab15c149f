using NorvaTec.Classes.UI;
using NorvaTec.Classes.Utils;
using NorvaTec.Models;
using NorvaTec.Services;
using NorvaTec.ViewModels;
using NorvaTec.Views.MySpace;
using NorvaTec.Views.Shared;

namespace NorvaTec.Views
{
    /// <summary>
    /// Asks for the PIN while the app is locked, shown modally when a "LockScreen" message asks
    /// for it. The right PIN unlocks the app, closes this page and then opens the section it was
    /// given, or runs its unlock callback.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LockScreenPage : ZenratoContentPage
    {
        private readonly SecureStorageService secureStorageService;
        private readonly LockScreenWithSelectedSectionPageData pageData;
        private LockScreenViewModel viewModel;

        /// <summary>
        /// Without page data the page only unlocks the app.
        /// </summary>
        public LockScreenPage(SecureStorageService _secureStorageService, LockScreenWithSelectedSectionPageData _pageData = null)
        {
            secureStorageService = _secureStorageService;
            pageData = _pageData ?? new LockScreenWithSelectedSectionPageData { SectionId = SectionIdentificator.NONE };

            Title = "Àrea personal";
            InitializeComponent();

            BindingContext = viewModel = new LockScreenViewModel(secureStorageService);
            CancelButton.IsVisible = pageData.IsCancelable;

            // Only this page's view model is listened to; the PIN view of the personal area
            // listens to every lock screen, to unlock along with it.
            MessagingCenter.Subscribe<LockScreenViewModel>(this, "LockScreenPINIsValid", OnPINIsValid, viewModel);
            MessagingCenter.Subscribe<LockScreenViewModel>(this, "LockScreenPINIsInvalid", OnPINIsInvalid, viewModel);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            MessagingCenter.Unsubscribe<LockScreenViewModel>(this, "LockScreenPINIsValid");
            MessagingCenter.Unsubscribe<LockScreenViewModel>(this, "LockScreenPINIsInvalid");
        }

        /// <summary>
        /// A lock screen that may not be cancelled stays until the right PIN is entered.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return !pageData.IsCancelable || base.OnBackButtonPressed();
        }

        private async void OnPINIsValid(LockScreenViewModel sender)
        {
            // The view model does not write the flag, so the app is unlocked here.
            secureStorageService.DeleteKey("locked");
            secureStorageService.SetValue("locked", "false");

            await Navigation.PopModalAsync();
            await OpenSelectedSection();

            pageData.OnUnlockCallback?.Invoke(this, new OnUnlockCallbackEventArgs
            {
                AppointmentId = pageData.AppointmentId,
                ReferenceId = pageData.ReferenceId,
                NavigationPage = pageData.NavigationPage
            });
        }

        private async void OnPINIsInvalid(LockScreenViewModel sender)
        {
            await DisplayAlert("Error", "El PIN introduït no és vàlid.", "Reintentar");
        }

        /// <summary>
        /// Opens the restricted section that was chosen while locked, as the side menu does, unless
        /// that page is already on top.
        /// </summary>
        private async Task OpenSelectedSection()
        {
            INavigation navigation = pageData.NavigationPage?.Navigation ?? Application.Current.MainPage.Navigation;
            string currentPageName = navigation.NavigationStack.LastOrDefault()?.GetType().Name;

            ContentPage page = null;
            switch (pageData.SectionId)
            {
                case SectionIdentificator.EL_MEU_ESPAI:
                    if (currentPageName != nameof(MySpacePage))
                        page = PageFactory.CreateMySpacePage();
                    break;
                case SectionIdentificator.CITES:
                    if (currentPageName != nameof(AppointmentsPage))
                        page = PageFactory.CreateAppointmentsPage();
                    break;
                case SectionIdentificator.PACIENTS:
                    if (currentPageName != nameof(PatientsPage))
                        page = PageFactory.CreatePatientsPage();
                    break;
                case SectionIdentificator.ZENRATO_ESCOLTA:
                    if (currentPageName != nameof(ZenratoEscoltaPage))
                        page = PageFactory.CreateZenratoEscoltaPage();
                    break;
                case SectionIdentificator.TRIA_MENU:
                    await SideMenuComponent.instancia.OpenChooseMenuService();
                    break;
                case SectionIdentificator.SALA_ESPERA_PRIVADA:
                    if (currentPageName != nameof(WaitingRoom.WaitingRoomPage))
                        page = PageFactory.CreateWaitingRoomPage(true);
                    break;
                case SectionIdentificator.CONFIRMAR_CITA:
                    if (currentPageName != nameof(QmaticPage))
                        page = PageFactory.CreateQmaticPage();
                    break;
                case SectionIdentificator.LLISTA_ESPERA:
                    if (currentPageName != nameof(WaitingListPage))
                        page = PageFactory.CreateWaitingListPage();
                    break;
                case SectionIdentificator.PACIENT_URGENCIES:
                    if (currentPageName != nameof(EmergenciesPatientPage))
                        page = PageFactory.CreateEmergenciesPatientPage();
                    break;
                case SectionIdentificator.PACIENT_INGRESSAT:
                    if (currentPageName != nameof(HospitalizedPatientPage))
                        page = PageFactory.CreateHospitalizedPatientPage();
                    break;
            }

            if (page != null)
            {
                await navigation.PushAsync(page);
            }
        }

        private void BackspacePressed(object sender, EventArgs args)
        {
            viewModel.BackspacePressed();
        }

        private void EnterPressed(object sender, EventArgs args)
        {
            viewModel.EnterPressed();
        }

        private async void OnCancelSelected(object sender, EventArgs args)
        {
            await Navigation.PopModalAsync();
        }
    }
}
