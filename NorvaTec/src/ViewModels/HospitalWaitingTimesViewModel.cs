/*
 * Loads the emergency waiting times behind a loading dialog and keeps only those of one hospital.
 * The service returns every hospital's entries in one answer. The command filters that answer into
 * WaitingTimes, which the page binds to. A failed call shows an alert and leaves the list as it
 * was.
 */
using System.Collections.ObjectModel;
using System.Threading.Tasks;

using Microsoft.Maui.Controls;

using NorvaTec.Models;
using NorvaTec.Services;


namespace NorvaTec.ViewModels
{
    /// <summary>
    /// The emergency waiting times of one hospital: the service answers for every hospital, so
    /// only the entries of HospitalId are kept.
    /// </summary>
    public class HospitalWaitingTimesViewModel : BaseViewModel
    {
        readonly WaitingTimesRestAPIClientService waitingTimesRestAPIClientService;
        readonly string HospitalId;

        public ObservableCollection<HospitalWaitingTime> WaitingTimes { get; set; }

        public Command LoadWaitingTimesCommand { get; set; }

        public HospitalWaitingTimesViewModel(WaitingTimesRestAPIClientService _waitingTimesRestAPIClientService, string hospitalId)
        {
            waitingTimesRestAPIClientService = _waitingTimesRestAPIClientService;
            HospitalId = hospitalId;

            WaitingTimes = new ObservableCollection<HospitalWaitingTime>();
            // Each run of the command fetches everything again; nothing is cached between loads.
            LoadWaitingTimesCommand = new Command(async () => await ExecuteLoadWaitingTimesCommand());
        }

        async Task ExecuteLoadWaitingTimesCommand()
        {
            Dialog.ShowLoading("Carregant");

            var response = await waitingTimesRestAPIClientService.GetWaitingTimes();
            // On failure the loading dialog is hidden before the alert so that the alert is not
            // covered.
            if (response == null || !response.Valid)
            {
                Dialog.HideLoading();
                Dialog.Alert("No s'han pogut carregar els temps d'espera, provi-ho més tard.");
                return;
            }

            // Clearing first makes a reload replace the list instead of adding duplicates.
            WaitingTimes.Clear();
            foreach (var waitingTime in response.WaitingTimes)
            {
                // An exact, case-sensitive match: with HospitalId "H1", entries with "H1" are kept
                // and entries with "h1" are dropped. If no entry matches, the list stays empty.
                if (waitingTime.HospitalId == HospitalId)
                {
                    WaitingTimes.Add(waitingTime);
                }
            }

            Dialog.HideLoading();
        }
    }
}
