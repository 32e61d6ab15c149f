/*
 * Drives the emergency waiting-room screen. It loads the user's waiting-room subscriptions and
 * keeps only those of type URG. It tracks which reference is selected and fetches that reference's
 * timeline for up to three displayed steps. ReloadDataCommand runs the subscription load first and
 * the timeline load only if that succeeded, because the list load may change the selected
 * reference that the timeline request uses. When the page reports restricted content, an entry
 * built from the stored active patient, with reference activePatientReference, heads the list, and
 * its timeline comes from a separate active-patient call.
 */
using System.Collections.ObjectModel;
using NorvaTec.Models;
using NorvaTec.Services;
using NorvaTec.Views.EmergenciesWaitingRoom;
using NorvaTec.Classes.Utils;
using System.Text.Json;

namespace NorvaTec.ViewModels
{
    public class EmergenciesWaitingRoomViewModel: BaseViewModel
    {
        private readonly SecureStorageService secureStorageService;
        private readonly WaitingRoomRestAPIClientService waitingRoomRestAPIClientService;
        private readonly PatientsRestAPIClientService patientsRestAPIClientService;

        /// <summary>
        /// The owning page. It is asked whether its content is restricted, and the answer decides
        /// where timelines come from and whether the active-patient entry is added.
        /// </summary>
        private EmergenciesWaitingRoomPage ViewDelegate;

        /// <summary>
        /// An empty value means nothing is selected. SelectPatient ignores it, and no subscription
        /// gets marked.
        /// </summary>
        private string _selectedReferenceId = string.Empty;

        public string SelectedReferenceId { get => _selectedReferenceId; set => SetProperty(ref _selectedReferenceId, value); }

        private bool _showAddEmergenciesUser;

        public bool ShowAddEmergenciesUser
        {
            get => _showAddEmergenciesUser;
            set => SetProperty(ref _showAddEmergenciesUser, value);
        }

        private bool _showEmergency;

        public bool ShowEmergency
        {
            get => _showEmergency;
            set
            {
                SetProperty(ref _showEmergency, value);
                OnPropertyChanged(nameof(ShowEmergency));
            }
        }

        private string _lastUpdateTime;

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

        public bool HasMultipleSubscriptions
        {
            get => _hasMultipleSubscriptions;
            set => SetProperty(ref _hasMultipleSubscriptions, value);
        }

        // Variable
        private List<WaitingRoomTimeline> _timelines;

        public List<WaitingRoomTimeline> Timelines
        {
            get => _timelines;
            // The step, opacity and empty-message properties are all computed from Timelines. Each
            // must be re-announced here, or bound views keep showing values from the previous
            // list.
            set
            {
                SetProperty(ref _timelines, value);

                OnPropertyChanged(nameof(StepOneExists));
                OnPropertyChanged(nameof(StepTwoExists));
                OnPropertyChanged(nameof(StepThreeExists));
                OnPropertyChanged(nameof(OpacityStepOne));
                OnPropertyChanged(nameof(OpacityStepTwo));
                OnPropertyChanged(nameof(OpacityStepThree));
                OnPropertyChanged(nameof(StepOneTimeline));
                OnPropertyChanged(nameof(StepTwoTimeline));
                OnPropertyChanged(nameof(StepThreeTimeline));
                OnPropertyChanged(nameof(NoTimelineMessages));
            }
        }

        // Display Texts
        public bool NoTimelineMessages => Timelines == null || Timelines.Count == 0;

        // Functions
        private bool UserIsLoggedInAndAppUnlocked()
        {
            // True only when a PIN and a main patient are both stored and the app is not locked. A
            // missing locked key counts as unlocked, while any stored value other than "false"
            // counts as locked.
            return secureStorageService.HasKey("pin", false)
                   && secureStorageService.HasKey("main_patient", false)
                   && (!secureStorageService.HasKey("locked", false)
                       || secureStorageService.GetValue("locked", false) == "false");
        }

        public EmergenciesWaitingRoomViewModel(SecureStorageService _secureStorageService,
            WaitingRoomRestAPIClientService _waitingRoomRestAPIClientService,
            PatientsRestAPIClientService _patientsRestAPIClientService,
            EmergenciesWaitingRoomPage viewDelegate,
            string referenceId = null)
        {
            secureStorageService = _secureStorageService;
            waitingRoomRestAPIClientService = _waitingRoomRestAPIClientService;
            patientsRestAPIClientService = _patientsRestAPIClientService;
            ViewDelegate = viewDelegate;

            // An explicit reference wins. Otherwise, restricted content for a logged-in, unlocked
            // user defaults to the active-patient entry. In every other case the selection stays
            // empty until the subscription load picks one.
            if (!string.IsNullOrWhiteSpace(referenceId))
            {
                SelectedReferenceId = referenceId;
            }
            else if (viewDelegate.ContentIsRestricted() && UserIsLoggedInAndAppUnlocked())
            {
                SelectedReferenceId = "activePatientReference";
            }

            HasMultipleSubscriptions = false;
            // Adding an emergencies user is offered only when the user is not logged in with the
            // app unlocked.
            ShowAddEmergenciesUser = !UserIsLoggedInAndAppUnlocked();
            Subscriptions = new ObservableCollection<WaitingRoomSubscription>();
            // Timelines is assigned through its property so the derived step properties are
            // notified from the start.
            Timelines = new List<WaitingRoomTimeline>();

            // Commands
            LoadPatientsCommand = new Command<bool>(async (showLoader) =>
            {
                await ExecuteLoadPatientsCommand(showLoader);
            });

            LoadTimelineCommand = new Command<bool>(async (showLoader) =>
            {
                await ExecuteLoadTimelineCommand(showLoader);
            });

            ReloadDataCommand = new Command(async () =>
            {
                await ExecuteReloadDataCommand();
            });
        }

        async Task ExecuteReloadDataCommand()
        {
            // One loader covers both loads. Each inner call is passed false so it neither shows
            // nor hides its own loader.
            Dialog.ShowLoading("Carregant");
            var loadPatientsSuccess = await ExecuteLoadPatientsCommand(false);
            // Only a successful subscription load goes on to re-mark the selection and fetch the
            // timeline. On failure only the loader is hidden.
            if (loadPatientsSuccess)
            {
                // Marks only the subscription whose reference equals the selection. If none
                // matches, all are unmarked, and the timeline load then alerts instead of showing
                // steps.
                foreach (var subscription in Subscriptions)
                {
                    if (SelectedReferenceId == subscription.Reference)
                    {
                        subscription.Selected = true;
                    }
                    else
                    {
                        subscription.Selected = false;
                    }
                }

                ShowEmergency = true;
                await ExecuteLoadTimelineCommand(false);
            }

            Dialog.HideLoading();
        }

        public async Task<AssistanceStatus> GetActivePatientAssistanceStatus()
        {
            // A missing status yields both permissions false.
            var status = LoadAssistenceStatus();
            if (status == null)
                return new AssistanceStatus { CanChooseMenu = false, CanEnterWaitingRoom = false };

            // The status is treated as a bit field. CanChooseMenu needs bits 0 and 16 both set,
            // and CanEnterWaitingRoom needs bit 19. For example, 0x10001 gives CanChooseMenu true
            // and CanEnterWaitingRoom false.
            var value = status.Value;
            return new AssistanceStatus
            {
                CanChooseMenu = ((value >> 0) & 1) == 1 && ((value >> 16) & 1) == 1,
                CanEnterWaitingRoom = ((value >> 19) & 1) == 1
            };
        }

        private async Task<bool> ExecuteLoadPatientsCommand(bool showLoader)
        {
            try
            {
                if (showLoader)
                {
                    Dialog.ShowLoading("Carregant");
                }

                var subscriptionsResponse = await GetSubscriptions();
                var loadWaitingRoomsErrorMsg = "No s'ha pogut carregar el llistat d'episodis assistencials, provi-ho més tard.";

                // A null response ends the load quietly with false. An invalid one also shows the
                // error alert.
                if (subscriptionsResponse == null)
                {
                    if (showLoader)
                    {
                        Dialog.HideLoading();
                    }

                    return false;
                }

                if (!subscriptionsResponse.Valid)
                {
                    if (showLoader)
                    {
                        Dialog.HideLoading();
                    }

                    Dialog.Alert(loadWaitingRoomsErrorMsg);

                    return false;
                }

                // Keeps only URG subscriptions. The collection is cleared and refilled in place,
                // so anything bound to it sees the new items.
                var filteredSubscriptions = subscriptionsResponse.Subscriptions.FindAll(x => x.Type == "URG");

                Subscriptions.Clear();
                var hasSubscriptionWithReferenceId = false;

                foreach (var s in filteredSubscriptions)
                {
                    Subscriptions.Add(s);
                    hasSubscriptionWithReferenceId = hasSubscriptionWithReferenceId || s.Reference == SelectedReferenceId;
                }

                HasMultipleSubscriptions = Subscriptions.Count > 1;
                // If the current selection is not among the loaded references and at least one
                // exists, the first one is selected, but only for users not logged in with the app
                // unlocked. A logged-in user keeps the selection, which may be the active-patient
                // reference that the timeline load adds.
                if(!hasSubscriptionWithReferenceId && Subscriptions.Count >= 1 && !UserIsLoggedInAndAppUnlocked())
                {
                    SelectedReferenceId = Subscriptions[0].Reference;
                }

                // Passed false, so it only marks the selected item and swaps in a new collection,
                // without starting a timeline load.
                SelectPatient(SelectedReferenceId, false);
                // Format "t" is the current culture's short time pattern, such as 14:05.
                LastUpdateTime = DateTime.Now.ToString("t");

                if (showLoader)
                {
                    Dialog.HideLoading();
                }
            }
            catch (Exception exception)
            {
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
                // Clearing first means a failed or refused load leaves no steps from an earlier
                // selection on screen.
                Timelines = new List<WaitingRoomTimeline>();
                if (showLoader)
                {
                    Dialog.ShowLoading("Carregant");
                }

                WaitingRoomTimelineResponse response = null;
                if (ViewDelegate.ContentIsRestricted())
                {
                    // Adds the active-patient entry at the head unless it is already first, so
                    // repeated loads do not add it twice. Its Selected flag follows the current
                    // selection.
                    if (Subscriptions.Count == 0 || Subscriptions[0].Reference != "activePatientReference")
                    {
                        // Needs active_patient in secure storage. Its JSON is matched to Patient
                        // case-insensitively.
                        Patient activePatient = JsonSerializer.Deserialize<Patient>(secureStorageService.GetValue("active_patient"), JsonDefaults.CaseInsensitive);
                        WaitingRoomSubscription activePatientRoom = new WaitingRoomSubscription
                        {
                            Fullname = activePatient.Fullname,
                            Reference = "activePatientReference",
                            Selected = SelectedReferenceId == "activePatientReference"
                        };
                        Subscriptions.Insert(0, activePatientRoom);
                    }

                    // The active-patient entry has its own endpoint, and every other reference is
                    // fetched by its id.
                    if (SelectedReferenceId == "activePatientReference")
                    {
                        response = await GetTimelineActivePatient();
                    }
                    else
                    {
                        response = await GetTimelineForSubscription(SelectedReferenceId);
                    }
                }
                else
                {
                    response = await GetTimelineForSubscription(SelectedReferenceId);
                }

                if (response == null)
                {
                    if (showLoader)
                    {
                        Dialog.HideLoading();
                    }

                    return false;
                }

                // The response is shown only when some subscription is marked selected. Otherwise
                // the user gets an alert, Timelines stays empty, and the method still returns
                // true.
                if(Subscriptions.FirstOrDefault(x => x.Selected) != null)
                {
                    Timelines = response.Timelines;

                    if (showLoader)
                    {
                        Dialog.HideLoading();
                    }
                }
                else
                {
                    if (showLoader)
                    {
                        Dialog.HideLoading();
                    }
                    await Dialog.AlertAsync("La intervenció és de quiròfan, accediex-hi des del botó de Sala d'espera de quiròfan.");
                }
            }
            catch (Exception exception)
            {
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
        /// These three methods pass the request straight to the waiting-room client and return its
        /// response unchanged.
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

        /// <summary>
        /// Null or empty ids are ignored. Otherwise each subscription's Selected flag is set to
        /// whether its reference matches. The same objects go into a new collection, which replaces
        /// Subscriptions last, after any timeline load, so bound lists rebuild with the new marks.
        /// </summary>
        public async Task SelectPatient(string subscriptionId, bool reloadTimeline = true)
        {
            if (subscriptionId == string.Empty || subscriptionId == null)
            {
                return;
            }

            var newCollection = new ObservableCollection<WaitingRoomSubscription>();

            foreach (var subscription in Subscriptions)
            {
                subscription.Selected = subscription.Reference == subscriptionId;
                newCollection.Add(subscription);
            }

            SelectedReferenceId = subscriptionId;

            if (reloadTimeline)
            {
                ShowEmergency = true;
                await ExecuteLoadTimelineCommand(true);
            }

            Subscriptions = newCollection;
        }

        private uint? LoadAssistenceStatus()
        {
            // Returns the value the patients service holds, and null means no status. The caller
            // treats null as having no permissions.
            return patientsRestAPIClientService.tramitsDisponibles;
        }

        // Properties
        public Command<bool> LoadPatientsCommand { get; set; }

        public Command<bool> LoadTimelineCommand { get; set; }

        public Command ReloadDataCommand { get; set; }

        /// <summary>
        /// Each step timeline is null unless the list has enough entries, so views can bind to
        /// three fixed slots without indexing past the end.
        /// </summary>
        public WaitingRoomTimeline StepOneTimeline => !StepOneExists ? null : Timelines[0];

        public WaitingRoomTimeline StepTwoTimeline => !StepTwoExists ? null : Timelines[1];

        public WaitingRoomTimeline StepThreeTimeline => !StepThreeExists ? null : Timelines[2];

        public bool StepOneExists => Timelines != null && Timelines.Count > 0;

        public bool StepTwoExists => Timelines != null && Timelines.Count > 1;

        public bool StepThreeExists => Timelines != null && Timelines.Count > 2;

        /// <summary>
        /// A step is shown at half opacity when a later step exists, so only the newest step is
        /// fully opaque. With two timelines, step one is 0.5 and step two is 1.
        /// </summary>
        public float OpacityStepOne => Timelines.Count > 1 ? 0.5f : 1f;

        public float OpacityStepTwo => Timelines.Count > 2 ? 0.5f : 1f;

        public float OpacityStepThree => Timelines.Count > 3 ? 0.5f : 1f;
    }
}
