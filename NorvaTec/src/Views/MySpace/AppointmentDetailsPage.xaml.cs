/*
 * Shows the details of one appointment and closes itself with PopModalAsync. The constructor
 * stores the API services and builds a restricted Section. It then hands the services, this page,
 * the id and the upcoming flag to an AppointmentDetailsViewModel, which becomes the
 * BindingContext. Change-date and cancel requests are forwarded to PageDelegate, which owns those
 * modals. Documents and justifications open in the system browser after a confirm dialog, using
 * URLs built from the appointments API base. On dismiss, the page reports
 * NeedReloadAppointmentsList to the handler the opener passed in.
 */
using NorvaTec.Classes;
using NorvaTec.Classes.UI;
using NorvaTec.Classes.Utils;
using NorvaTec.Models;
using NorvaTec.Services;
using NorvaTec.Views.Shared;
using Microsoft.Maui.ApplicationModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using static System.Net.Mime.MediaTypeNames;
using NorvaTec.ViewModels;

namespace NorvaTec.Views.MySpace
{
    public partial class AppointmentDetailsPage : ZenratoContentPage
    {
        /// <summary>
        /// Only this service is used directly here, for the API base URL of download links; the
        /// other two services are only passed on to the view model.
        /// </summary>
        private readonly AppointmentsRestAPIClientService appointmentsRestAPIClientService;
        private readonly SecureStorageService secureStorageService;
        private readonly PatientsRestAPIClientService patientsRestAPIClientService;

        /// <summary>
        /// Copied into the dismiss event args so the opener knows whether to refetch its list;
        /// nothing in this class sets it to true.
        /// </summary>
        public bool NeedReloadAppointmentsList = false;
        public bool IsUpcomingAppointment;

        /// <summary>
        /// Page that owns the change-date, cancel and success modals; actions here call it with
        /// AppointmentId.
        /// </summary>
        private ZenratoContentPage PageDelegate;
        private string AppointmentId;
        private AppointmentDetailsViewModel ViewModel;

        /// <summary>
        /// Gates the overflow menu: OnShowActionsMenuClicked returns at once while this is false,
        /// so the toolbar icon does nothing until ShowActionsBarButton(true).
        /// </summary>
        private bool ActionsEnabled;

        /// <summary>
        /// Handler supplied by the opener, raised once after this page is popped in
        /// OnDismissButtonClicked.
        /// </summary>
        private event EventHandler OnDismissPage;

        public AppointmentDetailsPage(
            AppointmentsRestAPIClientService _appointmentsRestAPIClientService,
            SecureStorageService _secureStorageService,
            PatientsRestAPIClientService _patientsRestAPIClientService,
            ZenratoContentPage _pageDelegate,
            string _appointmentId,
            bool _isUpcomingAppointment,
            EventHandler _onDismissPage
        )
        {
            appointmentsRestAPIClientService = _appointmentsRestAPIClientService;
            secureStorageService = _secureStorageService;
            patientsRestAPIClientService = _patientsRestAPIClientService;
            // Marked restricted, matching ContentIsRestricted returning true.
            Section = new Section()
            {
                Id = SectionIdentificator.CITES,
                Title = "Cites",
                IsRoot = false,
                Image = "icona_menu_tramits_zenrato_cites",
                IsRestricted = true
            };
            PageDelegate = _pageDelegate;
            AppointmentId = _appointmentId;
            IsUpcomingAppointment = _isUpcomingAppointment;
            OnDismissPage = _onDismissPage;

            InitializeComponent();

            NavigationPage.SetBackButtonTitle(this, "");

            Title = "Detall cita";

            NeedReloadAppointmentsList = false;

            ActionsEnabled = false;

            // Built after InitializeComponent, so XAML elements such as ActionsContainer and
            // toolBarItemOptions already exist when the view model gets this page.
            BindingContext = ViewModel = new AppointmentDetailsViewModel(secureStorageService, appointmentsRestAPIClientService, patientsRestAPIClientService, this, AppointmentId, IsUpcomingAppointment);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        public override bool ContentIsRestricted()
        {
            return true;
        }

        /// <summary>
        /// Toggles the action container and the overflow icon together; false sets an empty file
        /// name, which clears the icon.
        /// </summary>
        public void ShowActionsBarButton(bool value)
        {
            ActionsEnabled = value;
            ActionsContainer.IsVisible = value;
            if (ActionsEnabled)
                toolBarItemOptions.IconImageSource = ImageSource.FromFile("icona_menu_desbordat_negatiu.png") as FileImageSource;
            else
                toolBarItemOptions.IconImageSource = ImageSource.FromFile("") as FileImageSource;
        }

        private async void OnInfoLinkSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // ItemSelected also fires with null when the selection is cleared; ignore that change.
            if (e.SelectedItem == null) return;

            AppointmentInfoLink link = (AppointmentInfoLink)e.SelectedItem;

            // link.Link must be an absolute URI string, since the Uri constructor throws
            // otherwise.
            await Browser.Default.OpenAsync(
                new Uri(link.Link),
                BrowserLaunchMode.SystemPreferred
            );
        }

        private async void OnConfirmSelected(object sender, EventArgs args)
        {
            await ViewModel.ConfirmAppointment();
        }

        private async void OnOpenAttachedDocument(object sender, AppointmentDocumentsComponentEventArgs args)
        {
            // Sets the library-wide default captions, so they also stay in effect for later
            // confirm dialogs that do not set their own.
            Acr.UserDialogs.ConfirmConfig.DefaultOkText = "Continuar";
            Acr.UserDialogs.ConfirmConfig.DefaultCancelText = "Cancel·lar";

            var confirmed = await Acr.UserDialogs.UserDialogs.Instance.ConfirmAsync(
                "Si continueu endavant amb aquesta operació sortireu de l'aplicació i es descarregarà el document al navegador web. Des de les opcions del navegador web podreu guardar el document al vostre dispositiu.",
                "Voleu sortir de l'aplicació i descarregar el document?"
            );
            // ConfirmAsync gives true only for the OK button; cancelling opens nothing.
            if (confirmed == true)
            {
                // Example: args.value 42 opens <API base>/appointment/document/42.
                await Browser.Default.OpenAsync(
                    new Uri(appointmentsRestAPIClientService.http.APIUrl() + "/appointment/document/" + args.value),
                    BrowserLaunchMode.SystemPreferred
                );
            }
        }

        private async void OnOpenJustificationDocument(object sender, MultiLineButtonEventArgs args)
        {
            Acr.UserDialogs.ConfirmConfig.DefaultOkText = "Continuar";
            Acr.UserDialogs.ConfirmConfig.DefaultCancelText = "Cancel·lar";

            var confirmed = await Acr.UserDialogs.UserDialogs.Instance.ConfirmAsync(
                "Si continueu endavant amb aquesta operació sortireu de l'aplicació i es descarregarà el justificant de la cita al navegador web. Des de les opcions del navegador web podreu guardar el document al vostre dispositiu.",
                "Voleu sortir de l'aplicació i descarregar el justificant?"
            );
            if (confirmed == true)
            {
                // A null value makes the ?. yield null, and string concatenation treats null as
                // empty, so the URL then ends at /appointment/justification/.
                await Browser.Default.OpenAsync(
                    new Uri(appointmentsRestAPIClientService.http.APIUrl() + "/appointment/justification/" + args.value?.ToString()),
                    BrowserLaunchMode.SystemPreferred
                );
            }
        }

        private void OnRequestChangeDateSelected(object sender, EventArgs args)
        {
            // Unlike the menu path, this does not set activeAppointmentDetailsPage before opening
            // the modal.
            PageDelegate.ShowAppointmentRequestChangeDateModal(AppointmentId);
        }

        private void OnRequestCancelSelected(object sender, EventArgs args)
        {
            PageDelegate.ShowAppointmentRequestCancelModal(AppointmentId);
        }

        private async void OnShowActionsMenuClicked(object sender, EventArgs _args)
        {
            if (!ActionsEnabled) return;

            List<string> actionOptions = new List<string>();
            actionOptions.Add("Sol·licitar canvi de data");
            actionOptions.Add("Anul·lar la cita");

            if (actionOptions.Count > 0)
            {
                // Returns the chosen label, or the cancel text or null on dismissal; FindIndex
                // then gives -1 and nothing happens. Example: choosing "Anul·lar la cita" gives
                // index 1, which opens the cancel modal.
                var action = await DisplayActionSheet("Selecciona una acció", "Cancel·lar", null, actionOptions.ToArray());
                var actionIndex = actionOptions.FindIndex(a => a == action);
                if (actionIndex >= 0)
                {
                    if (actionIndex == 0)
                    {
                        // Registers this page with the delegate before the modal opens, so the
                        // delegate holds this instance while the request is in progress.
                        PageDelegate.activeAppointmentDetailsPage = this;
                        PageDelegate.ShowAppointmentRequestChangeDateModal(AppointmentId);
                    }
                    else if (actionIndex == 1)
                    {
                        PageDelegate.activeAppointmentDetailsPage = this;
                        PageDelegate.ShowAppointmentRequestCancelModal(AppointmentId);
                    }
                }
            }
        }

        private async void OnDismissButtonClicked(object sender, EventArgs _args)
        {
            // Pops first and notifies afterwards, so the handler runs once this page is already
            // off the modal stack.
            await Navigation.PopModalAsync();
            if (OnDismissPage != null)
            {
                // The args type carries the flag; subscribers receive it as plain EventArgs and
                // must cast it to read NeedReloadAppointments.
                OnDismissAppointmentRequestChangeModalEventArgs args = new OnDismissAppointmentRequestChangeModalEventArgs()
                {
                    NeedReloadAppointments = NeedReloadAppointmentsList
                };
                OnDismissPage(this, args);
            }
        }

        private async void OnAcceptAppointmentSelected(object sender, EventArgs args)
        {
            // Closes without raising OnDismissPage, so the opener gets no reload flag on this
            // path.
            await Navigation.PopModalAsync();
        }

        public void ShowAppointmentSuccessConfirmationModal()
        {
            PageDelegate.ShowAppointmentSuccessConfirmationModal();
        }

        /// <summary>
        /// Reloads the data into the existing view model.
        /// </summary>
        public void ReloadAppointment()
        {
            // Reuses the same view model instance, so BindingContext and the bindings stay as they
            // are.
            ViewModel.LoadData();
        }
    }

    /// <summary>
    /// Payload for OnDismissPage, also raised by the details page's own dismiss and not only by the
    /// change-date modal.
    /// </summary>
    public class OnDismissAppointmentRequestChangeModalEventArgs : EventArgs
    {
        public bool NeedReloadAppointments { get; set; }
    }
}
