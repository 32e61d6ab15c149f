/*
 * Drives the surgery waiting-room screen for a chosen reference. The constructor picks a starting
 * reference. ReloadDataCommand then loads the subscriptions, keeps the "QUI" ones, marks the
 * selected row and fetches that reference's timeline; SelectPatient re-marks the rows and
 * refetches when the user picks one. SelectedReferenceId and Subscriptions are the shared state:
 * the timeline request follows the reference, and a fetched timeline is shown only if some row is
 * selected. The subscription load must run before the timeline load, because the latter adds the
 * signed-in patient's row to the list the former rebuilds.
 */
using System.Collections.ObjectModel;
using NorvaTec.Models;
using NorvaTec.Services;
using NorvaTec.Views.WaitingRoom;
using NorvaTec.Classes.Utils;
using System.Text.Json;

namespace NorvaTec.ViewModels
{
    /// <summary>
    /// Shows the surgery timeline for one selected "QUI" subscription, or for the signed-in
    /// patient under the "activePatientReference" pseudo-reference when content is restricted.
    /// Mirrors EmergenciesWaitingRoomViewModel.
    /// </summary>
    public class WaitingRoomViewModel: BaseViewModel
    {
        private readonly SecureStorageService secureStorageService;
        private readonly WaitingRoomRestAPIClientService waitingRoomRestAPIClientService;

        /// <summary>
        /// Asked whether the page shows restricted content, which decides whether the signed-in
        /// patient's pseudo-row is offered.
        /// </summary>
        private WaitingRoomPage ViewDelegate;

        /// <summary>
        /// Starts empty; SelectPatient returns early on an empty or null reference, so nothing is
        /// marked until a reference is known.
        /// </summary>
        private string _selectedReferenceId = string.Empty;

        public string SelectedReferenceId { get => _selectedReferenceId; set => SetProperty(ref _selectedReferenceId, value); }

        private string _lastUpdateTime;

        /// <summary>
        /// Refreshed with the current culture's short time pattern after each successful
        /// subscription load.
        /// </summary>
        public string LastUpdateTime
        {
            get => _lastUpdateTime;
            set => SetProperty(ref _lastUpdateTime, value);
        }

        private ObservableCollection<WaitingRoomSubscription> _subscriptions;

        public ObservableCollection<WaitingRoomSubscription> Subscriptions
        {
            get => _subscriptions;
            set => SetProperty(ref _subscriptions, value);
        }

        private bool _hasMultipleSubscriptions;

        /// <summary>
        /// Counted after the QUI filter and before the signed-in patient's row is inserted, so that
        /// row does not count toward it.
        /// </summary>
        public bool HasMultipleSubscriptions
        {
            get => _hasMultipleSubscriptions;
            set => SetProperty(ref _hasMultipleSubscriptions, value);
        }

        private List<WaitingRoomTimeline> _timelines;

        /// <summary>
        /// The surgery status comes as a single timeline entry; setting a new list raises change
        /// notifications for every step time, text and opacity.
        /// </summary>
        public List<WaitingRoomTimeline> Timelines
        {
            get => _timelines;
            set
            {
                // The notifications below are raised whether or not SetProperty reports a change;
                // those properties compute from the first entry and store nothing.
                SetProperty(ref _timelines, value);

                OnPropertyChanged(nameof(NoTimelineMessages));
                OnPropertyChanged(nameof(ShowTimeline));
                OnPropertyChanged(nameof(TimeIn));
                OnPropertyChanged(nameof(TimeStart));
                OnPropertyChanged(nameof(TimeFamilyNotice));
                OnPropertyChanged(nameof(TextFamilyNotice));
                OnPropertyChanged(nameof(TimeFamilyEntry));
                OnPropertyChanged(nameof(TextFamilyEntry));
                OnPropertyChanged(nameof(TimeBeforeOut));
                OnPropertyChanged(nameof(TimeOut));
                OnPropertyChanged(nameof(TextOut));
                OnPropertyChanged(nameof(OpacityStepOne));
                OnPropertyChanged(nameof(OpacityStepTwo));
                OnPropertyChanged(nameof(OpacityStepThree));
                OnPropertyChanged(nameof(OpacityStepFour));
                OnPropertyChanged(nameof(OpacityStepFive));
                OnPropertyChanged(nameof(OpacityStepSix));
            }
        }

        // Display Texts
        public bool NoTimelineMessages => Timelines == null || Timelines.Count == 0;

        /// <summary>
        /// True only when the list holds at least one entry.
        /// </summary>
        public bool ShowTimeline => !NoTimelineMessages;

        // Functions
        private bool UserIsLoggedInAndAppUnlocked()
        {
            // Signed in means a stored PIN and a stored main patient. Unlocked means either no
            // "locked" key or one holding exactly "false". Example: PIN and main patient stored
            // with locked "true" gives false.
            return secureStorageService.HasKey("pin", false)
                   && secureStorageService.HasKey("main_patient", false)
                   && (!secureStorageService.HasKey("locked", false)
                       || secureStorageService.GetValue("locked", false) == "false");
        }

        public WaitingRoomViewModel(SecureStorageService _secureStorageService,
            WaitingRoomRestAPIClientService _waitingRoomRestAPIClientService,
            WaitingRoomPage viewDelegate,
            string referenceId = null)
        {
            secureStorageService = _secureStorageService;
            waitingRoomRestAPIClientService = _waitingRoomRestAPIClientService;
            ViewDelegate = viewDelegate;

            // An explicit reference wins; otherwise the private room shows the signed-in patient.
            if (!string.IsNullOrWhiteSpace(referenceId))
            {
                SelectedReferenceId = referenceId;
            }
            else if (viewDelegate.ContentIsRestricted() && UserIsLoggedInAndAppUnlocked())
            {
                // The pseudo-reference sends the timeline request to the active-patient endpoint
                // rather than to a subscription.
                SelectedReferenceId = "activePatientReference";
            }

            HasMultipleSubscriptions = false;
            Subscriptions = new ObservableCollection<WaitingRoomSubscription>();
            // Assigning through the property raises the derived notifications once, so bindings
            // start in the empty, no-timeline state.
            Timelines = new List<WaitingRoomTimeline>();

            // Commands
            LoadPatientsCommand = new Command<bool>(async (showLoader) =>
            {
                // The command parameter decides whether this load opens and closes its own loader.
                await ExecuteLoadPatientsCommand(showLoader);
            });

            ReloadDataCommand = new Command(async () =>
            {
                await ExecuteReloadDataCommand();
            });
        }

        async Task ExecuteReloadDataCommand()
        {
            // One loader covers the whole reload; the inner loads get showLoader false, so they
            // neither open nor close it.
            Dialog.ShowLoading("Carregant");
            var loadPatientsSuccess = await ExecuteLoadPatientsCommand(false);
            if (loadPatientsSuccess)
            {
                foreach (var subscription in Subscriptions)
                {
                    // Marks rows against the reference, which the subscription load may have just
                    // replaced with the first row's.
                    subscription.Selected = SelectedReferenceId == subscription.Reference;
                }

                // Runs only after a successful subscription load, so a failed load leaves the
                // previous timeline on screen.
                await ExecuteLoadTimelineCommand(false);
            }

            Dialog.HideLoading();
        }

        private async Task<bool> ExecuteLoadPatientsCommand(bool showLoader)
        {
            try
            {
                if (showLoader)
                {
                    Dialog.ShowLoading("Carregant");
                }

                var waitingRoomSubscriptionsResponse = await GetSubscriptions();

                // A null response returns false with no alert, unlike an invalid one below; with
                // showLoader set, the finally block still hides the loader.
                if (waitingRoomSubscriptionsResponse == null)
                {
                    return false;
                }

                if (!waitingRoomSubscriptionsResponse.Valid)
                {
                    if (showLoader)
                    {
                        // Hidden before the alert so the alert is not covered; the finally block
                        // hides it again.
                        Dialog.HideLoading();
                    }

                    Dialog.Alert("No s'ha pogut carregar el llistat d'episodis assistencials, provi-ho més tard.");

                    return false;
                }

                // Only "QUI" subscriptions belong to the surgery waiting room.
                var filteredSubscriptions = waitingRoomSubscriptionsResponse.Subscriptions.FindAll(x => x.Type == "QUI");

                Subscriptions.Clear();
                var hasSubscriptionWithReferenceId = false;

                foreach (var s in filteredSubscriptions)
                {
                    Subscriptions.Add(s);
                    // Records whether any surgery subscription matches the current reference.
                    hasSubscriptionWithReferenceId = hasSubscriptionWithReferenceId || s.Reference == SelectedReferenceId;
                }

                HasMultipleSubscriptions = Subscriptions.Count > 1;
                // Without an unlocked signed-in patient, an unknown reference falls back to the
                // first subscription.
                if (!hasSubscriptionWithReferenceId && Subscriptions.Count >= 1 && !UserIsLoggedInAndAppUnlocked())
                {
                    // Example: reference "R9" with rows "R1" and "R2" and no unlocked session
                    // becomes "R1". With an unlocked session the reference stays, which keeps
                    // "activePatientReference" even though no such row exists yet.
                    SelectedReferenceId = Subscriptions[0].Reference;
                }

                // Only re-marks the rows and republishes the collection; with reloadTimeline false
                // no await is reached, so it finishes before the next line.
                SelectPatient(SelectedReferenceId, false);
                LastUpdateTime = DateTime.Now.ToString("t");
            }
            catch (Exception exception)
            {
                // Any exception ends as false without an alert.
                return false;
            }
            finally
            {
                if (showLoader)
                {
                    Dialog.HideLoading();
                }
            }

            return true;
        }

        private async Task<bool> ExecuteLoadTimelineCommand(bool showLoader)
        {
            try
            {
                // Cleared first, so every failure path and the non-surgery case leave the
                // no-timeline message showing.
                Timelines = new List<WaitingRoomTimeline>();
                if (showLoader)
                {
                    Dialog.ShowLoading("Carregant");
                }

                WaitingRoomTimelineResponse response = null;
                // The signed-in patient's row exists only with an unlocked session; a room opened
                // from a notification without one shows just the subscriptions.
                if (ViewDelegate.ContentIsRestricted() && UserIsLoggedInAndAppUnlocked())
                {
                    // The subscription load rebuilds the list without this row, so it is inserted
                    // again after each reload. The first-row check stops a second insert when only
                    // the timeline reloads, as it does from SelectPatient.
                    if (Subscriptions.Count == 0 || Subscriptions[0].Reference != "activePatientReference")
                    {
                        // Reads the active patient saved as JSON at sign-in, matching property
                        // names without regard to case.
                        Patient activePatient = JsonSerializer.Deserialize<Patient>(secureStorageService.GetValue("active_patient"), JsonDefaults.CaseInsensitive);
                        WaitingRoomSubscription activePatientRoom = new WaitingRoomSubscription
                        {
                            Fullname = activePatient.Fullname,
                            Reference = "activePatientReference",
                            Selected = SelectedReferenceId == "activePatientReference"
                        };
                        Subscriptions.Insert(0, activePatientRoom);
                    }
                }

                // The pseudo-reference has its own endpoint; every other reference is requested as
                // a subscription.
                if (SelectedReferenceId == "activePatientReference")
                {
                    response = await GetTimelineActivePatient();
                }
                else
                {
                    response = await GetTimelineForSubscription(SelectedReferenceId);
                }

                // A null response returns false and leaves the cleared, empty timeline.
                if (response == null)
                {
                    return false;
                }

                // A response is shown only if some row is selected. Otherwise the reference is not
                // a surgery one.
                if (Subscriptions.FirstOrDefault(x => x.Selected) != null)
                {
                    // A reference with no selected row gets the alert below and no timeline. For
                    // example, an unlocked session can keep a reference that matches no surgery
                    // subscription.
                    Timelines = response.Timelines;
                }
                else
                {
                    if (showLoader)
                    {
                        Dialog.HideLoading();
                    }
                    await Dialog.AlertAsync("La intervenció és d'urgències, accediu-hi des del botó de Sala d'espera d'urgències.");
                }
            }
            catch (Exception exception)
            {
                // Exceptions, including a missing or unreadable stored active patient, end as
                // false with the timeline empty.
                return false;
            }
            finally
            {
                if (showLoader)
                {
                    Dialog.HideLoading();
                }
            }

            return true;
        }

        /// <summary>
        /// These three methods pass straight through to the REST client.
        /// </summary>
        public async Task<WaitingRoomSubscriptionsResponse> GetSubscriptions()
        {
            return await waitingRoomRestAPIClientService.GetSubscriptions();
        }

        public async Task<WaitingRoomTimelineResponse> GetTimelineForSubscription(string reference_id)
        {
            return await waitingRoomRestAPIClientService.GetTimelineForSubscription(reference_id);
        }

        public async Task<WaitingRoomTimelineResponse> GetTimelineActivePatient()
        {
            return await waitingRoomRestAPIClientService.GetTimelineActivePatient();
        }

        public async Task SelectPatient(string subscriptionId, bool reloadTimeline = true)
        {
            // Null or empty references are ignored; a whitespace-only one is not.
            if (subscriptionId == string.Empty || subscriptionId == null)
            {
                return;
            }

            // A new collection makes bound lists re-render with the updated Selected flags.
            var newCollection = new ObservableCollection<WaitingRoomSubscription>();

            foreach (var subscription in Subscriptions)
            {
                // Every row with a matching reference is selected and all others are cleared.
                subscription.Selected = subscription.Reference == subscriptionId;
                newCollection.Add(subscription);
            }

            SelectedReferenceId = subscriptionId;
            Subscriptions = newCollection;

            if (reloadTimeline)
            {
                // A user's pick refetches the timeline with its own loader.
                await ExecuteLoadTimelineCommand(true);
            }
        }

        // Properties
        public Command<bool> LoadPatientsCommand { get; set; }

        public Command ReloadDataCommand { get; set; }

        /// <summary>
        /// Only the first entry is read. With no entries this is null, so every step property below
        /// is null too.
        /// </summary>
        private WaitingRoomTimeline Timeline => NoTimelineMessages ? null : Timelines[0];

        public string TimeIn => Timeline?.TimeIn;

        public string TimeStart => Timeline?.TimeStart;

        public string TimeFamilyNotice => Timeline?.TimeFamilyNotice;

        public string TextFamilyNotice => Timeline?.TextFamilyNotice;

        public string TimeFamilyEntry => Timeline?.TimeFamilyEntry;

        public string TextFamilyEntry => Timeline?.TextFamilyEntry;

        public string TimeBeforeOut => Timeline?.TimeBeforeOut;

        public string TimeOut => Timeline?.TimeOut;

        public string TextOut => Timeline?.TextOut;

        /// <summary>
        /// The current step is the last one with a time. As in the emergencies timeline, only it
        /// is at full opacity; earlier and pending steps are dimmed to 0.5.
        /// </summary>
        private int CurrentStep
        {
            get
            {
                string[] stepTimes = { TimeIn, TimeStart, TimeFamilyNotice, TimeFamilyEntry, TimeBeforeOut, TimeOut };
                // FindLastIndex gives the zero-based index of the last step with a time, so adding
                // one yields a step from 1 to 6, or 0 with no times. Example: "08:10", "08:40",
                // then blanks gives 2; "08:10", blank, "09:30", then blanks gives 3; all blank
                // gives 0, which dims every step.
                return Array.FindLastIndex(stepTimes, time => !string.IsNullOrWhiteSpace(time)) + 1;
            }
        }

        /// <summary>
        /// Step numbers follow the array order above, so step one tracks TimeIn and step six tracks
        /// TimeOut.
        /// </summary>
        public float OpacityStepOne => CurrentStep == 1 ? 1f : 0.5f;

        public float OpacityStepTwo => CurrentStep == 2 ? 1f : 0.5f;

        public float OpacityStepThree => CurrentStep == 3 ? 1f : 0.5f;

        public float OpacityStepFour => CurrentStep == 4 ? 1f : 0.5f;

        public float OpacityStepFive => CurrentStep == 5 ? 1f : 0.5f;

        public float OpacityStepSix => CurrentStep == 6 ? 1f : 0.5f;
    }
}
