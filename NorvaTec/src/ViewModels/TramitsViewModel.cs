/*
 * Drives the tràmits grid of the my-space page. LoadMenuOptions gets the active patient's options
 * as a bit mask through LoadAssistenceStatus. It turns the bits into visibility for nine cells,
 * saves the optional flags in secure storage, places the visible cells two per row and sends
 * "ReloadSideMenu". TramitCommand maps the chosen option to a page pushed onto the page's
 * navigation stack, or opens the choose-menu service in the browser. The page passed to the
 * constructor is also used for alerts and dispatching.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using NorvaTec.Classes.Utils;
using NorvaTec.Models;
using NorvaTec.Services;
using NorvaTec.Views;
using NorvaTec.Views.MySpace;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.PlatformConfiguration;

namespace NorvaTec.ViewModels
{
    public class TramitsViewModel : BaseViewModel
    {
        private readonly SecureStorageService secureStorageService;
        private readonly PatientsRestAPIClientService patientsRestAPIClientService;
        public bool IsLoading
        {
            get => isLoading;
            set => SetProperty(ref isLoading, value);
        }
        public ICommand TramitCommand { get; }
        /// <summary>
        /// Copy of the service's mask of available tràmits. LoadMenuOptions treats null as a failed
        /// download. The starting value of 0 would show only the three fixed cells.
        /// </summary>
        private uint? options = 0;
        private bool isLoading = true;
        /// <summary>
        /// Holds pairs of cell index and visibility, rebuilt in index order on each load. The cells
        /// themselves are always created with IsVisible false, so this list is the only place that
        /// keeps the computed visibility.
        /// </summary>
        public List<(int, bool)> CalculatedVisibilities { get; private set; } = new List<(int, bool)>();
        private bool patientCanEnterWaitingRoom = true;
        public TramitsViewModel(SecureStorageService _secureStorageService, PatientsRestAPIClientService _patientsRestAPIClientService, MySpacePage _contentPageDelegate)
        {
            secureStorageService = _secureStorageService;
            patientsRestAPIClientService = _patientsRestAPIClientService;
            TramitCommand = new Command<object>(this.OnTramitExecuted);
            ContentPageDelegate = _contentPageDelegate;

            // Initial layout with every cell hidden and two cells per row from row 1, except cell
            // 8, which sits alone in column 1 of row 5. LoadMenuOptions replaces the whole array.
            Cells[0] = new MenuOptionCell { Row = 1, Col = 0, IsVisible = false };
            Cells[1] = new MenuOptionCell { Row = 1, Col = 1, IsVisible = false };
            Cells[2] = new MenuOptionCell { Row = 2, Col = 0, IsVisible = false };
            Cells[3] = new MenuOptionCell { Row = 2, Col = 1, IsVisible = false };
            Cells[4] = new MenuOptionCell { Row = 3, Col = 0, IsVisible = false };
            Cells[5] = new MenuOptionCell { Row = 3, Col = 1, IsVisible = false};
            Cells[6] = new MenuOptionCell { Row = 4, Col = 0, IsVisible = false };
            Cells[7] = new MenuOptionCell { Row = 4, Col = 1, IsVisible = false };
            Cells[8] = new MenuOptionCell { Row = 5, Col = 1, IsVisible = false };
        }

        private ContentPage contentPageDelegate;
        public ContentPage ContentPageDelegate
        {
            get => contentPageDelegate;
            set => SetProperty(ref contentPageDelegate, value);
        }

        private MenuOptionCell[] cells = new MenuOptionCell[9];
        public MenuOptionCell[] Cells
        {
            get => cells;
            set => SetProperty(ref cells, value);
        }

        public bool PatientCanEnterWaitingRoom
        {
            get => patientCanEnterWaitingRoom;
            set => SetProperty(ref patientCanEnterWaitingRoom, value);
        }


        #region Query Methods
        public async Task LoadMenuOptions()
        {
            await LoadAssistenceStatus();
            // On failure the previous Cells, stored flags and CalculatedVisibilities stay as they
            // were, and no side-menu reload is sent.
            if (options == null)
            {
                await MainThread.InvokeOnMainThreadAsync(async () => await ContentPageDelegate.DisplayAlert("Error", "No s'han pogut descarregar algunes de les opcions del menú. Intenti-ho més tard.", "Continuar"));
                return;
            }

            // Cells 0 to 2 are always shown. Cell 3 needs both bit 0 and bit 16. Cells 4 to 8
            // follow bits 19, 18, 4, 1 and 0. For example, options 0x10001 shows cells 3 and 8 and
            // hides cells 4 to 7.
            bool[] cellIsVisible = new bool[9] { true, true, true, (options & 0x01) == 0x01 ? (options >> 16 & 0x1) == 0x1 : false, (options >> 19 & 0x1) == 0x1, (options >> 18 & 0x1) == 0x1, (options & 0x10) == 0x10, (options & 0x02) != 0x00, (options & 0x01) == 0x01 };
            // The flags for cells 3 to 8 are saved as the strings "true" or "false" and rewritten
            // on every successful load.
            secureStorageService.SetValue("active_patient_can_choose_menu", cellIsVisible[3] ? "true" : "false", false);
            secureStorageService.SetValue("active_patient_can_enter_waiting_room", cellIsVisible[4] ? "true" : "false", false);
            secureStorageService.SetValue("active_patient_can_confirm_appointments", cellIsVisible[5] ? "true" : "false", false);
            secureStorageService.SetValue("active_patient_can_see_waiting_list", cellIsVisible[6] ? "true" : "false", false);
            secureStorageService.SetValue("active_patient_is_emergencies_patient", cellIsVisible[7] ? "true" : "false", false);
            secureStorageService.SetValue("active_patient_is_hospitalized", cellIsVisible[8] ? "true" : "false", false);


            MenuOptionCell[] newCells = new MenuOptionCell[9];
            CalculatedVisibilities.Clear();
            // j is the next row to fill, starting at 1, and i counts the visible cells placed so
            // far. Its parity picks the column. With cells 0, 1, 2 and 4 visible, they land at
            // (1,0), (1,1), (2,0) and (2,1), and each hidden cell gets (1,0).
            int j = 1, i = 0;
            for (int index = 0; index < 9; index++)
            {
                bool isVisible = cellIsVisible[index];
                int column = isVisible ? i % 2 : 0;
                int row = isVisible ? j : 1;

                // The row advances only after a visible cell takes column 1, so each row holds two
                // visible cells.
                if (isVisible && column == 1)
                    j++;

                newCells[index] = new MenuOptionCell { Row = row, Col = column, IsVisible = false };
                CalculatedVisibilities.Add((index, isVisible));
                if (isVisible)
                    i++;
            }

            // A fresh array is assigned rather than the old one being changed, so SetProperty
            // raises a change for Cells.
            Cells = newCells;

            MessagingCenter.Instance.Send(this, "ReloadSideMenu");
        }

        public async Task LoadAssistenceStatus()
        {
            // Fetched for the active patient each time, so the shortcuts follow a patient switch
            // and a restart.
            await patientsRestAPIClientService.GetAssistenceStatus();
            // Reads the field that the service filled during the call above, so the two lines must
            // stay in this order.
            options = patientsRestAPIClientService.tramitsDisponibles;
        }

        public async Task<ServiceEndpointResponse> GetChooseMenuServiceEndpoint()
        {
            return await patientsRestAPIClientService.GetChooseMenuServiceEndpoint();
        }

        public async Task OpenChooseMenuService()
        {
            ServiceEndpointResponse response = await GetChooseMenuServiceEndpoint();
            // For a missing or invalid answer, the alert is dispatched on the page's dispatcher
            // and the browser is not opened.
            if (response == null || response.Valid == false)
            {
                ContentPageDelegate.Dispatcher.Dispatch(async () => await ContentPageDelegate.DisplayAlert("Error", "No s'ha pogut obrir la opció seleccionada. Intenti-ho més tard.", "Continuar"));
                return;
            }

            // Quotes, spaces and newlines are trimmed from both ends of the returned URL before
            // the Uri is built. The Uri constructor throws UriFormatException if what remains is
            // malformed.
            char trimChar = '"';
            await Browser.Default.OpenAsync(new Uri(response.url.Trim(new char[] { trimChar, ' ', '\n' })));
        }
        #endregion

        /// <summary>
        /// While one tap is being handled, further taps are ignored, so quick repeated taps do not
        /// push the same page twice. The flag is cleared at the end of OnTramitExecuted.
        /// </summary>
        private bool tramitClicked = false;

        private async void OnTramitExecuted(object parameter) 
        {
            if (tramitClicked)
                return;

            tramitClicked = true;

            ContentPage page = null;
            // The parameter must be a boxed TramitsOptions value, or the cast throws. TRIA_MENU
            // and any value without a case leave page null, so nothing is pushed.
            switch ((TramitsView.TramitsOptions)parameter)
            {
                case TramitsView.TramitsOptions.CITES:
                    page = PageFactory.CreateAppointmentsPage(null);
                    break;
                case TramitsView.TramitsOptions.TRIA_MENU:
                    await this.OpenChooseMenuService();
                    break;
                case TramitsView.TramitsOptions.ZENRATO_ESCOLTA:
                    page = PageFactory.CreateZenratoEscoltaPage();
                    break;
                case TramitsView.TramitsOptions.PACIENTS:
                    page = PageFactory.CreatePatientsPage(null);
                    break;
                case TramitsView.TramitsOptions.SALA_ESPERA:
                    page = PageFactory.CreateWaitingRoomPage(true, null);
                    break;
                case TramitsView.TramitsOptions.CONFIRMACIO_CITA:
                    page = PageFactory.CreateQmaticPage();
                    break;
                case TramitsView.TramitsOptions.LLISTA_ESPERA:
                    page = PageFactory.CreateWaitingListPage();
                    break;
                case TramitsView.TramitsOptions.PACIENT_URGENCIES:
                    page = PageFactory.CreateEmergenciesPatientPage();
                    break;
                case TramitsView.TramitsOptions.PACIENT_INGRESSAT:
                    page = PageFactory.CreateHospitalizedPatientPage();
                    break;
            }
            
            if (page != null)
            {
                await ContentPageDelegate.Navigation.PushAsync(page);
                // Keeps the guard set for 100 ms more after the push completes.
                await Task.Delay(100);
            }
            tramitClicked = false;
        }
    }
}
