/*
 * Shows the active patient's appointments in two tabs, upcoming and archived, for the patient
 * whose JSON is kept under "active_patient" in secure storage. On first appearance a background
 * task builds the section, tab group, patient indicator and content views, then every appearance
 * reloads the upcoming list, reattaches the side menu and subscribes to badge updates. The
 * archived list loads only when its tab is first chosen. Appointment details, confirmation, change
 * and cancel pages are pushed as modals, and their dismiss callbacks reload either the open
 * details page (activeAppointmentDetailsPage) or the upcoming list. Changing patient clears both
 * views and reloads them.
 */
using Acr.UserDialogs;
using NorvaTec.Classes.UI;
using NorvaTec.Classes.Utils;
using NorvaTec.Models;
using NorvaTec.Services;
using NorvaTec.Views.Shared;
using Microsoft.Maui.Layouts;
using System.Text.Json;

namespace NorvaTec.Views.MySpace
{

    public partial class AppointmentsPage : ZenratoContentPage
    {
        /// <summary>
        /// Services are injected through the constructor and shared with the views and the patient
        /// indicator built in InitializeUIComponents.
        /// </summary>
        private readonly SecureStorageService secureStorageService;
        private readonly PatientsRestAPIClientService patientsRestAPIClientService;
        private readonly NotificationsClientService notificationsClientService;
        private readonly AppointmentsRestAPIClientService appointmentsRestAPIClientService;

        /// <summary>
        /// Both views are created once and kept for the page's lifetime. The tab handlers only swap
        /// which one activeContentView shows, so each keeps its loaded data between tab switches.
        /// </summary>
        private UpcomingAppointmentsView upcomingAppointmentsView;
        private ArchivedAppointmentsView archivedAppointmentsView;
        private string PatientId;
        private SideMenuComponent SideMenu;
        private ContentView activeContentView;
        private TabButtonGroupComponent TabButtonGroup;
        private ActivePatientIndicatorView ActivePatientIndicatorView;
        private Grid scrollLayoutContainer;
        /// <summary>
        /// Set on the first selection of the archived tab, before its load finishes, so a second
        /// tap meanwhile does not start another load. It also decides whether a patient change
        /// reloads the archived list.
        /// </summary>
        private bool archivedAppointmentsLoaded = false;
        private bool patientsLoaded = false;

        // Atribut per més tard fer navegar a una visita concreta
        private string initialAppointmentId;
        /// <summary>
        /// Set only after configuration and UI creation both return. If either throws, it stays
        /// false and the next appearance runs the build again.
        /// </summary>
        private bool pageInitialized = false;


        /// <summary>
        /// When _initialAppointmentId is not null, InitializePageLifecycle opens that appointment's
        /// details modal once the upcoming list has loaded.
        /// </summary>
        public AppointmentsPage(SecureStorageService _secureStorageService,
                                   PatientsRestAPIClientService _patientsRestAPIClientService,
                                   NotificationsClientService _notificationsClientService,
                                   AppointmentsRestAPIClientService _appointmentsRestAPIClientService,
                                   string _initialAppointmentId = null)
        {
            secureStorageService = _secureStorageService;
            patientsRestAPIClientService = _patientsRestAPIClientService;
            notificationsClientService = _notificationsClientService;
            appointmentsRestAPIClientService = _appointmentsRestAPIClientService;

            InitializeComponent();

            Title = "Cites";
            initialAppointmentId = _initialAppointmentId;
        }

        /// <summary>
        /// OnAppearing returns as soon as the task is scheduled. All the work runs on a thread-pool
        /// thread, which is why every UI change below goes through MainThread or Dispatcher.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            _ = Task.Run(async () =>
            {
                try
                {
                    if (!pageInitialized)
                    {
                        Console.WriteLine("Inici procés pintar pàgina Appointments " + DateTime.Now.ToString("HH:mm:ss.fff"));

                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            UserDialogs.Instance.ShowLoading("Carregant");
                        });

                        await InitializePageConfiguration();
                        await InitializeUIComponents();
                        pageInitialized = true;
                    }

                    await InitializePageLifecycle();
                }
                finally
                {
                    // The loading dialog is hidden in finally, so an exception above, which
                    // nothing observes in this fire-and-forget task, does not leave it showing.
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        UserDialogs.Instance.HideLoading();
                    });
                }
                Console.WriteLine("Fi procés pintar pàgina Appointments " + DateTime.Now.ToString("HH:mm:ss.fff"));
            });
        }
        /// <summary>
        /// Runs on the background thread from OnAppearing. Each tab gets half the main page width,
        /// so a 390-wide page gives two tabs of 195.
        /// </summary>
        private async Task InitializePageConfiguration()
        {
            Section = new Section
            {
                Id = SectionIdentificator.CITES,
                Title = "Cites",
                IsRoot = false,
                Image = "icona_menu_tramits_zenrato_cites",
                IsRestricted = true
            };


            NavigationPage.SetBackButtonTitle(this, "");

            SideMenu = SideMenuComponent.instancia;
            SideMenu.CurrentPage = this;

            // Load the current active patient
            // Without a stored active patient, PatientId and TabButtonGroup stay null, and the
            // views below are still created with a null patient id.
            if (secureStorageService.HasKey("active_patient", false))
            {
                string jsonActivePatient = secureStorageService.GetValue("active_patient", false);
                // Only the patient's Id is kept. Case-insensitive options let the stored JSON use
                // any property casing.
                PatientId = JsonSerializer.Deserialize<Patient>(jsonActivePatient, JsonDefaults.CaseInsensitive).Id;

                double tabWidth = Application.Current.MainPage.Width / 2;

                TabButtonGroup = new TabButtonGroupComponent("")
                {
                    HorizontalOptions = LayoutOptions.Fill
                };
                TabButtonGroup.AddTab("PROPERES CITES", tabWidth, OnUpcomingAppointmentsTabSelected);
                TabButtonGroup.AddTab("HISTÒRIC DE CITES", tabWidth, OnArchivedAppointmentsTabSelected);
            }
        }
        /// <summary>
        /// The views and containers are built off the main thread. Only attaching them to the
        /// page's visual tree is marshalled back. Both appointment views start with the same
        /// PatientId.
        /// </summary>
        private async Task InitializeUIComponents()
        {
            // 2. Crear components d'interfície
            Console.WriteLine("Inicia crea vistes " + DateTime.Now.ToString("HH:mm:ss.fff"));
            upcomingAppointmentsView = new UpcomingAppointmentsView(
                appointmentsRestAPIClientService: appointmentsRestAPIClientService,
                parentPage: this,
                patientId: PatientId);


            archivedAppointmentsView = new ArchivedAppointmentsView(
                    appointmentsRestAPIClientService: appointmentsRestAPIClientService,
                    parentPage: this,
                    patientId: PatientId);
            Console.WriteLine("Fi crea vistes " + DateTime.Now.ToString("HH:mm:ss.fff"));

            // 3. Inicialitzar component indicador de pacient
            ActivePatientIndicatorView = new ActivePatientIndicatorView(secureStorageService, patientsRestAPIClientService)
            {
                Page = this,
                ShowSwitchPatientButton = true,
                HorizontalOptions = LayoutOptions.Fill,
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                OnChangeActivePatient = OnChangeActivePatient,
            };

            // Only the width is proportional: the indicator sits at absolute x 0 and y 40, fills
            // the full width and is 44 high, directly under the tab group and matching the
            // ScrollView's 84 top margin (40 + 44).
            AbsoluteLayout.SetLayoutBounds(ActivePatientIndicatorView, new Rect(0.0d, 40.0d, 1.0d, 44.0d));
            AbsoluteLayout.SetLayoutFlags(ActivePatientIndicatorView, AbsoluteLayoutFlags.WidthProportional);

            // Starts showing the upcoming view, matching the first tab of the tab group.
            activeContentView = new ContentView
            {
                BackgroundColor = Colors.Transparent,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                Content = upcomingAppointmentsView
            };

            // This Grid becomes ContentContainer's content. The tab and patient-change handlers
            // scroll ContentContainer back to the top when the shown view changes.
            scrollLayoutContainer = new Grid
            {
                BackgroundColor = Colors.Transparent,
                Margin = new Thickness(0, 0, 0, 0),
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill
            };

            scrollLayoutContainer.Children.Add(activeContentView);

            // The awaited main-thread call guarantees the children are attached before
            // InitializePageLifecycle checks LayoutContainer.Children.Count.
            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                LayoutContainer.Children.Add(TabButtonGroup);
                LayoutContainer.Children.Add(ActivePatientIndicatorView);
                ContentContainer.Content = scrollLayoutContainer;
            });
        }




        /// <summary>
        /// Runs on every appearance, after the first-time build. The upcoming list is loaded with
        /// false here, whereas the dismiss and patient-change reloads pass true.
        /// </summary>
        private async Task InitializePageLifecycle()
        {
            if (secureStorageService.HasKey("active_patient", false))
            {
                await upcomingAppointmentsView.LoadAppointments(false);

                // initialAppointmentId is cleared after use, so later appearances do not reopen
                // the same appointment.
                if (initialAppointmentId != null)
                {
                    await MainThread.InvokeOnMainThreadAsync(async () =>
                    {
                        // ShowAppointmentDetailsModal is async void, so it returns before the
                        // modal is pushed. The id is already passed by then, so clearing it next
                        // is harmless.
                        ShowAppointmentDetailsModal(initialAppointmentId, false);
                        initialAppointmentId = null;
                    });
                }
            }

            // Re-adds the header and content when the layout has been emptied. In the usual case
            // InitializeUIComponents has already added them and this is skipped.
            if (LayoutContainer.Children.Count == 0)
            {
                await MainThread.InvokeOnMainThreadAsync(() =>
                {
                    LayoutContainer.Children.Add(TabButtonGroup);
                    LayoutContainer.Children.Add(ActivePatientIndicatorView);
                    ContentContainer.Content = scrollLayoutContainer;
                });
            }
            // SideMenu is one shared instance (SideMenuComponent.instancia), so each appearance
            // points it back at this page. InitWithLayout runs only while the menu has not yet
            // loaded a scroll view.
            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                SideMenu.CurrentPage = this;

                if (!SideMenu.loadedScrollView)
                {
                    SideMenu.InitWithLayout(LayoutContainer);
                }


                notificationsClientService.UpdateToolbarItemBadge(this, NotificationToolbarItem);
                // OnDisappearing unsubscribes this same subscriber and message. That pairing keeps
                // repeated appearances from stacking duplicate badge handlers.
                MessagingCenter.Subscribe<NotificationsClientService>(this, "UpdateNotificationsBadge", (sender) =>
                {
                    notificationsClientService.UpdateToolbarItemBadge(this, NotificationToolbarItem);
                });

            });
        }
        /// <summary>
        /// If the shared side menu is open when the page leaves, the same AnimateMenu call used by
        /// the menu button runs, so the page does not leave the menu showing.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            MessagingCenter.Unsubscribe<NotificationsClientService>(this, "UpdateNotificationsBadge");

            if (SideMenu.MenuShowing)
            {
                SideMenu.AnimateMenu();
            }
        }
        /// <summary>
        /// Acts only when the "pin", "main_patient" and "active_patient" keys are all present. It
        /// overwrites the stored active patient with the one the API returns and broadcasts
        /// ActivePatientHasChanged. A null result leaves storage untouched and sends nothing.
        /// </summary>
        private async Task UpdateLocalActivePatientIfNeeded()
        {
            if (secureStorageService.HasKey("pin", false) && secureStorageService.HasKey("main_patient", false) && secureStorageService.HasKey("active_patient", false))
            {
                Patient activePatient = await patientsRestAPIClientService.GetActivePatient();
                if (activePatient != null)
                {
                    secureStorageService.SetValue("active_patient", JsonSerializer.Serialize(activePatient), false);
                    MessagingCenter.Instance.Send(this, "ActivePatientHasChanged");
                }
            }
        }
        /// <summary>
        /// Always true, consistent with IsRestricted on the Section set in
        /// InitializePageConfiguration.
        /// </summary>
        public override bool ContentIsRestricted()
        {
            return true;
        }

        /// <summary>
        /// The created page is stored in activeAppointmentDetailsPage. The confirmation and
        /// change/cancel dismiss callbacks later reload that same page, so it must be opened before
        /// those modals.
        /// </summary>
        public override async void ShowAppointmentDetailsModal(string appointmentId, bool isUpcomingAppointment)
        {
            activeAppointmentDetailsPage = PageFactory.CreateAppointmentDetailsPage(this, appointmentId,
                                                                                                            isUpcomingAppointment, OnDismissAppointmentDetailsModal);

            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                await Navigation.PushModalAsync(new NavigationPage(activeAppointmentDetailsPage)
                {
                    BarBackgroundColor = Microsoft.Maui.Graphics.Color.FromArgb("#0071b9")
                });
            });

        }
        /// <summary>
        /// Dismissing this confirmation reloads the details page, so it relies on
        /// ShowAppointmentDetailsModal having set activeAppointmentDetailsPage first.
        /// </summary>
        public void ShowAppointmentSuccessConfirmationModal()
        {

            Dispatcher.Dispatch(async () =>
            {
                await Navigation.PushModalAsync(new NavigationPage(new ConfirmationPage("",
                                                                          "Has acceptat la cita proposada",
                                                                          "",
                                                                          false, OnDismissAppointmentSuccessConfirmationModal))
                {
                    BarBackgroundColor = Microsoft.Maui.Graphics.Color.FromArgb("#0071b9")
                });
            });
        }
        /// <summary>
        /// Shares its dismiss callback with the cancel modal below, so both outcomes reload the
        /// open details page the same way.
        /// </summary>
        public void ShowAppointmentRequestChangeDateModal(string appointmentId)
        {

            Dispatcher.Dispatch(async () =>
            {

                await Navigation.PushModalAsync(new NavigationPage(PageFactory.CreateAppointmentRequestChangeDatePage(appointmentId, OnDismissAppointmentRequestChangeModal))
                {
                    BarBackgroundColor = Microsoft.Maui.Graphics.Color.FromArgb("#0071b9")
                });
            });
        }
        /// <summary>
        /// Uses the same OnDismissAppointmentRequestChangeModal callback as the change-date modal.
        /// </summary>
        public void ShowAppointmentRequestCancelModal(string appointmentId)
        {

            Dispatcher.Dispatch(async () =>
            {

                await Navigation.PushModalAsync(new NavigationPage(PageFactory.CreateAppointmentRequestCancelPage(appointmentId, OnDismissAppointmentRequestChangeModal))
                {
                    BarBackgroundColor = Microsoft.Maui.Graphics.Color.FromArgb("#0071b9")
                });
            });
        }

        /// <summary>
        /// Scrolls to the top without animation, not awaited, before swapping the view, so the
        /// upcoming list is not shown at the archived list's scroll offset.
        /// </summary>
        private void OnUpcomingAppointmentsTabSelected(object sender, EventArgs args)
        {
            ContentContainer.ScrollToAsync(0, 0, false);
            activeContentView.Content = upcomingAppointmentsView;
        }
        /// <summary>
        /// The first selection shows the archived view with a loading dialog and starts its load
        /// without awaiting. Later selections only swap the view, keeping whatever was loaded.
        /// </summary>
        private void OnArchivedAppointmentsTabSelected(object sender, EventArgs args)
        {
            if (!archivedAppointmentsLoaded)
            {
                archivedAppointmentsLoaded = true;
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    UserDialogs.Instance.ShowLoading("Carregant");
                    ContentContainer.ScrollToAsync(0, 0, false);
                    activeContentView.Content = archivedAppointmentsView;
                });
                _ = LoadArchivedAppointmentsFlowAsync();
            }
            else
            {
                ContentContainer.ScrollToAsync(0, 0, false);
                activeContentView.Content = archivedAppointmentsView;
            }
        }
        /// <summary>
        /// The finally block hides the loading dialog even if loading throws. That exception then
        /// only faults the discarded task.
        /// </summary>
        private async Task LoadArchivedAppointmentsFlowAsync()
        {
            try
            {
                // Espera que la vista estigui carregada
                await archivedAppointmentsView.WhenLoaded;

                await archivedAppointmentsView.LoadAppointments(false);

                // Petit marge abans d'amagar l'indicador de càrrega
                await Task.Delay(150);
            }
            finally
            {
                MainThread.BeginInvokeOnMainThread(() => UserDialogs.Instance.HideLoading());
            }
        }
        /// <summary>
        /// args must be an OnDismissAppointmentRequestChangeModalEventArgs, or the cast throws
        /// InvalidCastException. Only the upcoming list is reloaded, on a thread-pool thread, with
        /// the dialog hidden in finally.
        /// </summary>
        private void OnDismissAppointmentDetailsModal(object sender, EventArgs args)
        {
            if (((OnDismissAppointmentRequestChangeModalEventArgs)args).NeedReloadAppointments)
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    UserDialogs.Instance.ShowLoading("Carregant");
                    ContentContainer.ScrollToAsync(0, 0, true);
                });

                _ = Task.Run(async () =>
                {
                    try
                    {
                        await upcomingAppointmentsView.LoadAppointments(true);
                    }
                    finally
                    {
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            UserDialogs.Instance.HideLoading();
                        });
                    }
                });
            }
        }
        /// <summary>
        /// Refreshes the still-open details page after the proposed appointment was accepted.
        /// </summary>
        private void OnDismissAppointmentSuccessConfirmationModal(object sender, EventArgs args)
        {
            activeAppointmentDetailsPage.ReloadAppointment();
        }
        /// <summary>
        /// The details page is not closed here. It is reloaded in place and flagged with
        /// NeedReloadAppointmentsList. Nothing happens when no reload is needed.
        /// </summary>
        private void OnDismissAppointmentRequestChangeModal(object sender, EventArgs args)
        {
            if (((OnDismissAppointmentRequestChangeModalEventArgs)args).NeedReloadAppointments)
            {
                activeAppointmentDetailsPage.ReloadAppointment();
                activeAppointmentDetailsPage.NeedReloadAppointmentsList = true;
            }
        }
        /// <summary>
        /// Both views are always cleaned and given the new PatientId. The archived view is reloaded
        /// only if it was loaded before; otherwise it loads with the new id on its first tab
        /// selection. When NeedReloadData is false, both views stay cleaned and unreloaded.
        /// </summary>
        private async void OnChangeActivePatient(object sender, EventArgs args)
        {
            if(this.Navigation.NavigationStack.Count > 0)
            {
                UserDialogs.Instance.ShowLoading("Carregant");
                try
                {
                    PatientId = ((ChangeActivePatientEventArgs)args).PatientId;

                    archivedAppointmentsView.CleanData();
                    archivedAppointmentsView.PatientId = PatientId;
                    
                    upcomingAppointmentsView.CleanData();
                    upcomingAppointmentsView.PatientId = PatientId;

                    ContentContainer.ScrollToAsync(0, 0, true);

                    if (((ChangeActivePatientEventArgs)args).NeedReloadData)
                    {
                        await upcomingAppointmentsView.LoadAppointments(true);

                        if (archivedAppointmentsLoaded)
                        {
                            await archivedAppointmentsView.LoadAppointments(true);

                        }
                    }
                }
                finally
                {
                    UserDialogs.Instance.HideLoading();
                }
            }
           
        }
        /// <summary>
        /// Pushes the notifications page onto the navigation stack normally, unlike the appointment
        /// pages, which are pushed as modals.
        /// </summary>
        private async void ShowNotifications(System.Object sender, System.EventArgs e)
        {
            await Navigation.PushAsync(PageFactory.CreateNotificationsPage());
        }
        /// <summary>
        /// Awaits the shared side menu's AnimateMenu, the same call OnDisappearing makes when the
        /// menu is showing.
        /// </summary>
        private async void AnimateSideMenu(System.Object sender, System.EventArgs e)
        {
            await SideMenu.AnimateMenu();
        }
    }
}
