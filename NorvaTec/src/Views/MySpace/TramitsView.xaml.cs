/*
 * Shows a grid of menu option cells whose visibility is computed by a TramitsViewModel. The
 * constructor stores the services, sends a notifications badge update message and binds the view
 * model. ReloadMenuOptions hides every cell, awaits the view model's load, then on the main thread
 * sizes the grid rows and reveals the chosen cells. CheckMandatoryReload reports when no cell is
 * visible.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using NorvaTec.Services;
using NorvaTec.ViewModels;

namespace NorvaTec.Views.MySpace;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class TramitsView : ContentView
{

    public enum TramitsOptions
    {
        CITES,
        TRIA_MENU,
        ZENRATO_ESCOLTA,
        PACIENTS,
        SALA_ESPERA,
        CONFIRMACIO_CITA,
        LLISTA_ESPERA,
        PACIENT_URGENCIES,
        PACIENT_INGRESSAT,
    };

        private readonly NotificationsClientService notificationsClientService;
        private readonly SecureStorageService secureStorageService;
        private readonly PatientsRestAPIClientService patientsRestAPIClientService;
        private TramitsViewModel viewModel;
        public ContentPage ContentPageDelegate;

        public TramitsView(
            NotificationsClientService _notificationsClientService,
            SecureStorageService _secureStorageService,
            PatientsRestAPIClientService _patientsRestAPIClientService,
            MySpacePage _contentPageDelegate)
    {
            notificationsClientService = _notificationsClientService;
            secureStorageService = _secureStorageService;
            patientsRestAPIClientService = _patientsRestAPIClientService;
            ContentPageDelegate = _contentPageDelegate;
            InitializeComponent();
        // The message is sent with the notifications service as sender once the XAML components
        // exist.
        MessagingCenter.Instance.Send<NotificationsClientService>(notificationsClientService, "UpdateNotificationsBadge");
            // The same instance is the binding context and the one ReloadMenuOptions reads, so its
            // cell changes reach the bound XAML.
            BindingContext = viewModel = new TramitsViewModel(secureStorageService, patientsRestAPIClientService, _contentPageDelegate);
        }

        public async Task ReloadMenuOptions()
        {
            // Hiding every cell first keeps earlier options off screen while loading runs.
            foreach (MenuOptionCell menuOptionCell in viewModel.Cells)
            {
                menuOptionCell.IsVisible = false;
            }
            viewModel.IsLoading = true;
            await viewModel.LoadMenuOptions();
            MainThread.BeginInvokeOnMainThread(() =>
            {
                // Two cells per row, rounded up: 5 visible options give (5+1)/2 = 3 rows, and 0
                // give 0 rows.
                int visibleRows = ((from tuple in viewModel.CalculatedVisibilities
                                    where tuple.Item2
                                    select tuple).Count() + 1) / 2;
                // Row 0 is never changed; rows past the needed count collapse to zero height.
                for (int i = 1; i < GridTramits.RowDefinitions.Count; i++)
                {
                    GridTramits.RowDefinitions[i].Height = (i <= visibleRows) ? GridLength.Star : new GridLength(0, GridUnitType.Absolute);
                }
                // Each item is the key into Cells, and flag says whether that cell shows.
                foreach (var (item, flag) in viewModel.CalculatedVisibilities)
                {
                    viewModel.Cells[item].IsVisible = flag;
                }
                viewModel.IsLoading = false;
            });
        }

        /// <summary>
        /// Also true when Cells is empty or when every cell is still hidden.
        /// </summary>
        internal bool CheckMandatoryReload()
        {
            return !viewModel.Cells.Any((MenuOptionCell cell) => cell.IsVisible);
        }
    }
