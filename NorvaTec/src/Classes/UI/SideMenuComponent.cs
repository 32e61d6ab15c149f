/*
 * Builds and drives a slide-in side menu, shared through the static instancia, that is placed into
 * the AbsoluteLayout of the current page. InitWithLayout creates the panel and a transparent
 * full-screen button behind it. LoadSections chooses which sections appear from keys in secure
 * storage, and RenderSections turns them into buttons. A tap on a row goes through OpenSection to
 * page navigation, a lock-screen message, an external browser or logout. AnimateMenu toggles
 * MenuShowing and slides the panel in or out. Changing the active patient rewrites permission
 * flags in secure storage from the patients service, rebuilds the sections and notifies listeners
 * through MessagingCenter and OnChangeActivePatient.
 */
using Acr.UserDialogs;
using NorvaTec.Models;
using NorvaTec.Services;
using Microsoft.Maui.Controls.Shapes;
using NorvaTec.Classes.Utils;
using System.Collections.ObjectModel;
using System.Text.Json;
using NorvaTec.Views;
using NorvaTec.Views.Shared;
using NorvaTec.ViewModels;
using NorvaTec.Views.MySpace;
using NorvaTec.Views.WaitingRoom;
using Microsoft.Maui.Layouts;

namespace NorvaTec.Classes.UI;

/// <summary>
/// Holds one panel at a time. Container, ScrollView, OutSideButton, ActiveUserIndicator and
/// SectionsContainer are replaced on each InitWithLayout, while the injected services and the
/// MessagingCenter subscriptions stay for the life of the instance.
/// </summary>
public class SideMenuComponent
{
    /// <summary>
    /// Injected through the constructor; secure storage backs every decision about which rows show
    /// and what a tap does.
    /// </summary>
    private readonly SecureStorageService secureStorageService;
    private readonly NotificationsClientService notificationsClientService;
    private readonly AuthRestAPIClientService authRestAPIClientService;
    private readonly WaitingRoomRestAPIClientService waitingRoomRestAPIClientService;
    private readonly PatientsRestAPIClientService patientsRestAPIClientService;

    /// <summary>
    /// True while the panel is open. AnimateMenu flips it before animating, and InitWithLayout
    /// resets it to false because the rebuilt panel starts off-screen.
    /// </summary>
    public bool MenuShowing = false;
    Button OutSideButton;
    SideMenuActiveUserComponent ActiveUserIndicator;
    ScrollView ScrollView;
    AbsoluteLayout Container;
    IUserDialogs Dialog;
    /// <summary>
    /// CurrentPage has several roles. Its Section marks the selected row, its Navigation stack
    /// receives every push, and its type name tags the panel's AutomationId.
    /// </summary>
    public ZenratoContentPage CurrentPage;

    /// <summary>
    /// Replaced by a new collection on each LoadSections call; RenderSections reads it to produce
    /// the rows.
    /// </summary>
    ObservableCollection<Section> Sections;
    VerticalStackLayout SectionsContainer;

    /// <summary>
    /// Height of each section button in device-independent units.
    /// </summary>
    public const int MENU_ROW_HEIGHT = 52;

    /// <summary>
    /// Set after the first InitWithLayout, so the MessagingCenter subscriptions are only registered
    /// on that first call.
    /// </summary>
    public bool IsInitialized = false;

    private EventHandler _onChangeActivePatient;
    private static SideMenuComponent _instancia {get;set;}
    /// <summary>
    /// Resolved lazily from ServiceHelper on the first read and then cached; the setter lets
    /// callers replace the shared instance.
    /// </summary>
    public static SideMenuComponent instancia {
        get {
            if(_instancia == null)
                _instancia = ServiceHelper.Get<SideMenuComponent>();

            return _instancia;
        }
        set {
            _instancia = value;
        }
    }
    /// <summary>
    /// Raised after a successful active-patient change, with a ChangeActivePatientEventArgs
    /// carrying the new patient's Id.
    /// </summary>
    public EventHandler OnChangeActivePatient { 
        get => _onChangeActivePatient;
        set { _onChangeActivePatient = value; } 
    }
    /// <summary>
    /// True when Container already holds a child tagged with the AutomationId that InitWithLayout
    /// gives the current page type's panel. False before a layout or page is known.
    /// </summary>
    public bool loadedScrollView { 
        get { 
            if(Container == null || CurrentPage == null)
                return false;

            return Container.Children.FirstOrDefault(x => { return x.AutomationId == $"ScrollView_Sections_{CurrentPage.GetType().ToString()}";}) != null; 
        }
    }

    /// <summary>
    /// Only stores dependencies and an empty section list; no view exists until InitWithLayout
    /// runs.
    /// </summary>
    public SideMenuComponent(SecureStorageService _secureStorageService, WaitingRoomRestAPIClientService _waitingRoomRestAPIClientService, PatientsRestAPIClientService _patientsRestAPIClientService, AuthRestAPIClientService _authRestAPIClientService, NotificationsClientService _notificationsClientService, ZenratoContentPage _page)
    {
        secureStorageService = _secureStorageService;
        waitingRoomRestAPIClientService = _waitingRoomRestAPIClientService;
        patientsRestAPIClientService = _patientsRestAPIClientService;
        authRestAPIClientService = _authRestAPIClientService;   
        notificationsClientService = _notificationsClientService;
        CurrentPage = _page;

        Sections = new ObservableCollection<Section>();
    }

    /// <summary>
    /// Builds the menu panel of the current page inside its layout: the active-user header, one
    /// row per section, and the button that closes the menu when tapped outside it.
    /// </summary>
    public void InitWithLayout(AbsoluteLayout layout)
    {
        // A page popped before its delayed build ran is no longer the current page: the current
        // page's panel does not go into its layout.
        if (!CurrentPage.GetVisualTreeDescendants().Contains(layout))
            return;

        Container = layout;
        // Dialog is only assigned here, so the logout confirmation and the patient picker depend
        // on InitWithLayout having run first.
        Dialog = UserDialogs.Instance;

        // The tag holds the page type's full name, so each page type gets its own panel identity
        // within a layout.
        var automationId = $"ScrollView_Sections_{CurrentPage.GetType().ToString()}";
        // Removes a panel left on this layout by an earlier call, matched by the tag, together
        // with the previous outside button. This keeps repeated calls from stacking duplicates.
        foreach (var child in Container.Children.Where(x => x.AutomationId == automationId || x == OutSideButton).ToList())
        {
            Container.Children.Remove(child);
        }

        // The header receives the patient and settings callbacks. SectionsContainer must exist
        // before LoadSections, or RenderSections would return without drawing any rows.
        ActiveUserIndicator = new SideMenuActiveUserComponent(secureStorageService, OnSelectPatientButtonClicked, OnSelectSettingsButtonClicked);
        SectionsContainer = new VerticalStackLayout();
        LoadSections();
        ActiveUserIndicator.LoadActivePatient();

        // The panel starts shifted right by the main page's width. With the zero proportional
        // bounds set below, it takes no space until AnimateMenu opens it.
        ScrollView = new ScrollView
        {
            AutomationId = automationId,
            BackgroundColor = Colors.White,
            TranslationX = Microsoft.Maui.Controls.Application.Current.MainPage.Width,
            Content = new VerticalStackLayout { Children = { ActiveUserIndicator, SectionsContainer } }
        };
        AbsoluteLayout.SetLayoutBounds(ScrollView, new Rect(0, 0, 0, 0));
        AbsoluteLayout.SetLayoutFlags(ScrollView, AbsoluteLayoutFlags.All);

        // A transparent, hidden black button. Once shown it covers the layout behind the panel and
        // dims it, and a tap closes the menu through AnimateMenu.
        OutSideButton = new Button { BackgroundColor = Colors.Black, Opacity = 0, IsVisible = false };
        OutSideButton.Clicked += async (sender, args) => await AnimateMenu();
        AbsoluteLayout.SetLayoutFlags(OutSideButton, AbsoluteLayoutFlags.All);

        MenuShowing = false;
        // Adding the button before the panel keeps the panel later in the child order and
        // therefore drawn above it, so taps on the panel reach its rows.
        Container.Children.Add(OutSideButton);
        Container.Children.Add(ScrollView);

        // Every one of these messages leads to ReloadSideMenu. Guarding with IsInitialized keeps
        // later InitWithLayout calls from registering the handlers again.
        if (!IsInitialized)
        {
            MessagingCenter.Subscribe<SetupPINViewModel>(this, "ReloadSideMenu", (sender) => ReloadSideMenu());
            MessagingCenter.Subscribe<TramitsViewModel>(this, "ReloadSideMenu", (sender) => ReloadSideMenu());
            MessagingCenter.Subscribe<PatientsPage>(this, "ReloadSideMenu", (sender) => ReloadSideMenu());
            MessagingCenter.Subscribe<UnbindDeviceViewModel>(this, "ReloadSideMenu", (sender) => ReloadSideMenu());
            MessagingCenter.Subscribe<SignInPINView>(this, "ReloadSideMenu", (sender) => ReloadSideMenu());
            MessagingCenter.Subscribe<AppointmentsPage>(this, "ActivePatientHasChanged", (sender) => ReloadSideMenu());
            MessagingCenter.Subscribe<ActivePatientIndicatorView>(this, "ActivePatientHasChanged", (sender) => ReloadSideMenu());
            MessagingCenter.Subscribe<AppointmentDetailsViewModel>(this, "ActivePatientHasChanged", (sender) => ReloadSideMenu());
            MessagingCenter.Subscribe<PatientRequestUnbindHoldedPatientViewModel>(this, "ActivePatientHasChanged", (sender) => ReloadSideMenu());
        }
        IsInitialized = true;
    }

    /// <summary>
    /// Called from the MessagingCenter handlers registered in InitWithLayout. It rebuilds the rows
    /// from the current storage and reloads the active patient shown in the header.
    /// </summary>
    void ReloadSideMenu()
    {
        LoadSections();
        ActiveUserIndicator?.LoadActivePatient();
    }

    /// <summary>
    /// One row per section; a tap opens it.
    /// </summary>
    void RenderSections()
    {
        // Before InitWithLayout there is no container, so LoadSections then only fills Sections.
        if (SectionsContainer == null)
            return;

        // Rows are rebuilt from scratch each time. A root section gets left padding 20 and a
        // nested one 40, and the section matching the page's Section is shown bold.
        SectionsContainer.Children.Clear();
        foreach (Section section in Sections)
        {
            Button row = new Button
            {
                Text = section.Title,
                ImageSource = section.Image,
                HeightRequest = MENU_ROW_HEIGHT,
                Padding = new Thickness(section.IsRoot ? 20 : 40, 0, 0, 0),
                FontAttributes = section.IsSelected ? FontAttributes.Bold : FontAttributes.None,
                BackgroundColor = Colors.White,
                TextColor = Color.FromArgb("#0071b9")
            };
            // The lambda captures this iteration's section, so each row opens its own section.
            row.Clicked += (sender, args) => OpenSection(section);
            SectionsContainer.Children.Add(row);
        }
    }

    /// <summary>
    /// Decrypts the stored username with ZenratoCrypto and compares it with three fixed values.
    /// Only a match adds the Tancar sessió row to the logged-in menu.
    /// </summary>
    private bool IsDebugUser() {
        var username = ZenratoCrypto.Decrypt(secureStorageService.GetValue("username"), "<ENCRYPTION_KEY>");
        return (username == "TEST0000000001" || username == "TEST0000000002" || username == "TEST0000000003");
    }


    /// <summary>
    /// Creates every possible section and marks as selected the one whose Id equals
    /// CurrentPage.Section's Id; none is selected when that Section is null. It then decides which
    /// sections to list and draws them.
    /// </summary>
    void LoadSections() {

        Section sectionInici = new Section() { Id = SectionIdentificator.INICI, Title = "Inici", IsRoot = true, Image = "", IsRestricted = false, IsSelected = ( (CurrentPage.Section != null) && (CurrentPage.Section.Id == SectionIdentificator.INICI) ) };
        Section sectionElMeuEspai = new Section() { Id = SectionIdentificator.EL_MEU_ESPAI, Title = "Àrea personal", IsRoot = true, Image = "icona_menu_principal_elmeuespai", IsRestricted = true, IsSelected = ( (CurrentPage.Section != null) && (CurrentPage.Section.Id == SectionIdentificator.EL_MEU_ESPAI) ) };
        
        Section sectionCites = new Section() { Id = SectionIdentificator.CITES, Title = "Cites", IsRoot = false, Image = "icona_menu_tramits_zenrato_cites", IsRestricted = true, IsSelected = ( (CurrentPage.Section != null) && (CurrentPage.Section.Id == SectionIdentificator.CITES) )  };
        Section sectionPacients = new Section() { Id = SectionIdentificator.PACIENTS, Title = "Usuaris", IsRoot = false, Image = "icona_menu_tramits_zenrato_pacients", IsRestricted = true, IsSelected = ( (CurrentPage.Section != null) && (CurrentPage.Section.Id == SectionIdentificator.PACIENTS) )  };
        Section sectionLaMevaSalut = new Section() { Id = SectionIdentificator.LA_MEVA_SALUT, Title = "La Meva Salut", IsRoot = false, Image = "", IsRestricted = false, IsSelected = ( (CurrentPage.Section != null) && (CurrentPage.Section.Id == SectionIdentificator.LA_MEVA_SALUT) )  };
        Section sectionAtencioUsuari = new Section() { Id = SectionIdentificator.ZENRATO_ESCOLTA, Title = "Zenrato escolta", IsRoot = false, Image = "icona_menu_tramits_zenrato_atencio_usuari", IsRestricted = true, IsSelected = ( (CurrentPage.Section != null) && (CurrentPage.Section.Id == SectionIdentificator.ZENRATO_ESCOLTA) )  };
        Section sectionTriaMenu = new Section() { Id = SectionIdentificator.TRIA_MENU, Title = "Trieu el menú", IsRoot = false, Image = "icona_menu_tramits_zenrato_tria_menu", IsRestricted = true, IsSelected = ( (CurrentPage.Section != null) && (CurrentPage.Section.Id == SectionIdentificator.TRIA_MENU) )  };
        Section sectionSalaEsperaPublica = new Section() { Id = SectionIdentificator.SALA_ESPERA_PUBLICA, Title = "Sala d’espera de quiròfan", IsRoot = false, Image = "icona_menu_tramits_zenrato_sala_espera", IsRestricted = false, IsSelected = ( (CurrentPage.Section != null) && (CurrentPage.Section.Id == SectionIdentificator.SALA_ESPERA_PUBLICA) )  };
        Section sectionSalaEsperaPrivada = new Section() { Id = SectionIdentificator.SALA_ESPERA_PRIVADA, Title = "Sala d’espera de quiròfan", IsRoot = false, Image = "icona_menu_tramits_zenrato_sala_espera", IsRestricted = true, IsSelected = ( (CurrentPage.Section != null) && (CurrentPage.Section.Id == SectionIdentificator.SALA_ESPERA_PRIVADA) )  };
        Section sectionSalaEsperaUrgencies = new Section() { Id = SectionIdentificator.SALA_ESPERA_URGENCIES, Title = "Sala d’espera d'urgències", IsRoot = false, Image = "icona_sala_espera_urgencies_menu_lateral", IsRestricted = false, IsSelected = ( (CurrentPage.Section != null) && (CurrentPage.Section.Id == SectionIdentificator.SALA_ESPERA_URGENCIES) )  };
        Section sectionConfirmarCita = new Section() { Id = SectionIdentificator.CONFIRMAR_CITA, Title = "Confirmació de cita", IsRoot = false, Image = "icona_menu_tramits_zenrato_confirmar_cita", IsRestricted = true, IsSelected = ( (CurrentPage.Section != null) && (CurrentPage.Section.Id == SectionIdentificator.CONFIRMAR_CITA) )  };
        Section sectionLlistaEspera = new Section() { Id = SectionIdentificator.LLISTA_ESPERA, Title = "Llista d'espera", IsRoot = false, Image = "icona_menu_tramits_zenrato_llista_espera", IsRestricted = true, IsSelected = ( (CurrentPage.Section != null) && (CurrentPage.Section.Id == SectionIdentificator.LLISTA_ESPERA) )  };
        Section sectionPacientUrgencies = new Section() { Id = SectionIdentificator.PACIENT_URGENCIES, Title = "Pacient urgències", IsRoot = false, Image = "icona_menu_tramits_zenrato_pacient_urgencies", IsRestricted = true, IsSelected = ( (CurrentPage.Section != null) && (CurrentPage.Section.Id == SectionIdentificator.PACIENT_URGENCIES) )  };
        Section sectionPacientIngressat = new Section() { Id = SectionIdentificator.PACIENT_INGRESSAT, Title = "Pacient ingressat", IsRoot = false, Image = "icona_menu_tramits_zenrato_pacient_ingressat", IsRestricted = true, IsSelected = ( (CurrentPage.Section != null) && (CurrentPage.Section.Id == SectionIdentificator.PACIENT_INGRESSAT) )  };

        Section sectionUrgencies = new Section() { Id = SectionIdentificator.URGENCIES, Title = "Urgències", IsRoot = true, Image = "icona_menu_principal_urgencies", IsRestricted = false, IsSelected = ( (CurrentPage.Section != null) && (CurrentPage.Section.Id == SectionIdentificator.URGENCIES) )  };
        Section sectionCentres = new Section() { Id = SectionIdentificator.CENTRES, Title = "Centres", IsRoot = true, Image = "icona_menu_principal_centres", IsRestricted = false, IsSelected = ( (CurrentPage.Section != null) && (CurrentPage.Section.Id == SectionIdentificator.CENTRES) )  };
        Section sectionGrups = new Section() { Id = SectionIdentificator.GRUPS_DE_PACIENTS, Title = "Grups de pacients", IsRoot = true, Image = "icona_menu_principal_grupspacients", IsRestricted = false, IsSelected = ( (CurrentPage.Section != null) && (CurrentPage.Section.Id == SectionIdentificator.GRUPS_DE_PACIENTS) )  };
        Section sectionCollabora = new Section() { Id = SectionIdentificator.COLLABORA, Title = "Col·labora", IsRoot = true, Image = "icona_menu_principal_colabora", IsRestricted = false, IsSelected = ( (CurrentPage.Section != null) && (CurrentPage.Section.Id == SectionIdentificator.COLLABORA) )  };
        Section sectionNoticies = new Section() { Id = SectionIdentificator.NOTICIES, Title = "Notícies", IsRoot = true, Image = "icona_menu_principal_noticies", IsRestricted = false, IsSelected = ( (CurrentPage.Section != null) && (CurrentPage.Section.Id == SectionIdentificator.NOTICIES) )  };
        Section sectionContacte = new Section() { Id = SectionIdentificator.CONTACTE, Title = "Contacte", IsRoot = true, Image = "icona_menu_contactar", IsRestricted = false, IsSelected = ( (CurrentPage.Section != null) && (CurrentPage.Section.Id == SectionIdentificator.CONTACTE) ) };
        Section sectionEnquestes = new Section() { Id = SectionIdentificator.ENQUESTES, Title = "Enquestes", IsRoot = true, Image = "icona_menu_enquestes", IsRestricted = false, IsSelected = ( (CurrentPage.Section != null) && (CurrentPage.Section.Id == SectionIdentificator.ENQUESTES) ) };
        Section sectionNotificacions = new Section() { Id = SectionIdentificator.NOTIFICACIONS, Title = "Centre de notificacions", IsRoot = true, Image = "icona_menu_notificacions", IsRestricted = false, IsSelected = ( (CurrentPage.Section != null) && (CurrentPage.Section.Id == SectionIdentificator.NOTIFICACIONS) ) };
        Section sectionLogout = new Section() { Id = SectionIdentificator.LOGOUT, Title = "Tancar sessió", IsRoot = true, Image = "icona_menu_tancar_sessio", IsRestricted = true, IsSelected = ( (CurrentPage.Section != null) && (CurrentPage.Section.Id == SectionIdentificator.LOGOUT) ) };

        Sections = new ObservableCollection<Section>();
        // The logged-in list needs both main_patient and pin stored. Otherwise a shorter public
        // list is used, which has the emergencies waiting room instead of the public surgery one
        // and none of the patient-specific rows.
        if(secureStorageService.HasKey("main_patient") && secureStorageService.HasKey("pin")) {
            Sections.Add(sectionInici);
            Sections.Add(sectionElMeuEspai);
            Sections.Add(sectionSalaEsperaPublica);
            

            // Each optional row below appears only when its stored flag reads exactly "true". The
            // order of the Add calls is the order shown in the menu.
            if(ActivePatientCanConfirmAppointments())
                Sections.Add(sectionConfirmarCita);

            Sections.Add(sectionCites);
            Sections.Add(sectionPacients);
            Sections.Add(sectionAtencioUsuari);

            if(ActivePatientCanChooseMenu())
                Sections.Add(sectionTriaMenu);

            if(ActivePatientCanEnterWaitingRoom())
                Sections.Add(sectionSalaEsperaPrivada);

            if(ActivePatientCanSeeWaitingList())
                Sections.Add(sectionLlistaEspera);

            if(ActivePatientIsEmergenciesPatient())
                Sections.Add(sectionPacientUrgencies);

            if(ActivePatientIsHospitalized())
                Sections.Add(sectionPacientIngressat);
            
            Sections.Add(sectionLaMevaSalut);

            Sections.Add(sectionUrgencies);
            Sections.Add(sectionCentres);
            Sections.Add(sectionGrups);
            Sections.Add(sectionCollabora);
            Sections.Add(sectionNoticies);
            Sections.Add(sectionContacte);
            Sections.Add(sectionEnquestes);
            Sections.Add(sectionNotificacions);

            // Logout is a restricted section and is listed only for the usernames accepted by
            // IsDebugUser.
            if(IsDebugUser())
                Sections.Add(sectionLogout);
        }
        else {
            Sections.Add(sectionInici);
            Sections.Add(sectionElMeuEspai);

            Sections.Add(sectionUrgencies);
            Sections.Add(sectionSalaEsperaUrgencies);
            Sections.Add(sectionCentres);
            Sections.Add(sectionGrups);
            Sections.Add(sectionCollabora);
            Sections.Add(sectionNoticies);
            Sections.Add(sectionContacte);
            Sections.Add(sectionEnquestes);
            Sections.Add(sectionNotificacions);
        }
        // Because rendering happens here, every caller of LoadSections also redraws the rows.
        RenderSections();
    }

    /// <summary>
    /// Each of these flag checks needs pin and active_patient to be stored and the flag key to hold
    /// exactly "true". A missing key, or any other value such as "True", gives false.
    /// </summary>
    bool ActivePatientCanChooseMenu() {
        return secureStorageService.HasKey("pin") && secureStorageService.HasKey("active_patient") && secureStorageService.HasKey("active_patient_can_choose_menu") && secureStorageService.GetValue("active_patient_can_choose_menu") == "true";
    }
    bool ActivePatientCanEnterWaitingRoom() {
        return secureStorageService.HasKey("pin") && secureStorageService.HasKey("active_patient") && secureStorageService.HasKey("active_patient_can_enter_waiting_room") && secureStorageService.GetValue("active_patient_can_enter_waiting_room") == "true";
    }
    bool ActivePatientCanConfirmAppointments() {
        return secureStorageService.HasKey("pin") && secureStorageService.HasKey("active_patient") && secureStorageService.HasKey("active_patient_can_confirm_appointments") && secureStorageService.GetValue("active_patient_can_confirm_appointments") == "true";
    }
    bool ActivePatientCanSeeWaitingList() {
        return secureStorageService.HasKey("pin") && secureStorageService.HasKey("active_patient") && secureStorageService.HasKey("active_patient_can_see_waiting_list") && secureStorageService.GetValue("active_patient_can_see_waiting_list") == "true";
    }
    bool ActivePatientIsHospitalized() {
        return secureStorageService.HasKey("pin") && secureStorageService.HasKey("active_patient") && secureStorageService.HasKey("active_patient_is_hospitalized") && secureStorageService.GetValue("active_patient_is_hospitalized") == "true";
    }
    bool ActivePatientIsEmergenciesPatient() {
        return secureStorageService.HasKey("pin") && secureStorageService.HasKey("active_patient") && secureStorageService.HasKey("active_patient_is_emergencies_patient") && secureStorageService.GetValue("active_patient_is_emergencies_patient") == "true";
    }

    /// <summary>
    /// Removing and re-adding the panel moves it to the end of the child list, so it is drawn above
    /// views added to the layout after InitWithLayout.
    /// </summary>
    public void BringToFront() {
        if(Container != null) {
            Container.Children.Remove(ScrollView);
            Container.Children.Add(ScrollView);
        }   
    }

    /// <summary>
    /// Chooses, for each tap, between logout, a direct MySpace push, navigation, or a lock-screen
    /// request. The choice depends on the locked flag (false when absent), whether a pin is stored,
    /// and the section's IsRestricted.
    /// </summary>
    async void OpenSection(Section section)
    {
        var locked = false;
        if(secureStorageService.HasKey("locked"))
            locked = secureStorageService.GetValue("locked") == "true";

        var userIsLogged = secureStorageService.HasKey("pin");
        
        // ConfirmConfig defaults are static, so these button texts also apply to later confirm
        // dialogs that do not set their own.
        if(section.Id == SectionIdentificator.LOGOUT) {
            ConfirmConfig.DefaultOkText = "Continuar";
            ConfirmConfig.DefaultCancelText = "Cancel·lar";

            // Nothing happens when the user cancels. On confirm, the menu closes before Logout
            // starts.
            var confirmation = await Dialog.ConfirmAsync("Desitges realment tancar la sessió?", "Avís");
            if(confirmation)
            {
                await AnimateMenu();
                Logout();
            }
        }
        else if(section.Id == SectionIdentificator.EL_MEU_ESPAI && locked == false && userIsLogged == false) {
            await CurrentPage.Navigation.PushAsync(PageFactory.CreateMySpacePage());
        }
        else {
            // Because & binds tighter than ||, an unrestricted section always passes, while a
            // restricted one needs locked false and a pin. Example: restricted, locked "true", pin
            // stored gives false || (false & true), so the lock-screen branch runs.
            if((section.IsRestricted == false) || (section.IsRestricted == true && locked == false) & userIsLogged == true) {
                // The menu closes before navigating. currentPageName is the type name of the top
                // page on the stack, so the cases below skip pushing a page that is already on
                // top.
                await AnimateMenu();
                var currentPageName = CurrentPage.Navigation.NavigationStack.LastOrDefault().GetType().Name;
                switch (section.Id)
                {
                    // Home pops back to the root page instead of pushing anything.
                    case SectionIdentificator.INICI:
                        await CurrentPage.Navigation.PopToRootAsync();
                        break;
                        
                    case SectionIdentificator.URGENCIES:
                        if(!currentPageName.Equals(nameof(UrgenciesPage)))
                            await CurrentPage.Navigation.PushAsync(PageFactory.CreateUrgenciesPage());
                        break;
                    
                    case SectionIdentificator.CENTRES:
                        if(!currentPageName.Equals(nameof(CentersPage)))
                            await CurrentPage.Navigation.PushAsync(PageFactory.CreateCentersPage());
                        break;
                    
                    case SectionIdentificator.GRUPS_DE_PACIENTS:
                        if(!currentPageName.Equals(nameof(GroupsPage)))
                            await CurrentPage.Navigation.PushAsync(PageFactory.CreateGroupsPage());
                        break;
                    
                    case SectionIdentificator.COLLABORA:
                        if(!currentPageName.Equals(nameof(ContributePage)))
                            await CurrentPage.Navigation.PushAsync(PageFactory.CreateContributePage());
                        break;
                    
                    case SectionIdentificator.NOTICIES:
                        if(!currentPageName.Equals(nameof(NewsPage)))
                            await CurrentPage.Navigation.PushAsync(PageFactory.CreateNewsPage());
                        break;
                    
                    case SectionIdentificator.ENQUESTES:
                        if(!currentPageName.Equals(nameof(SurveysPage)))
                            await CurrentPage.Navigation.PushAsync(PageFactory.CreateSurveysPage());
                        break;
                    
                    case SectionIdentificator.EL_MEU_ESPAI:
                        if(!currentPageName.Equals(nameof(MySpacePage))) {
                            await CurrentPage.Navigation.PushAsync(PageFactory.CreateMySpacePage());
                        }
                        break;
                    
                    case SectionIdentificator.CITES:
                        if(!currentPageName.Equals(nameof(AppointmentsPage))) {
                            await CurrentPage.Navigation.PushAsync(PageFactory.CreateAppointmentsPage());
                        }
                        break;
                    
                    case SectionIdentificator.PACIENTS:
                        if(!currentPageName.Equals(nameof(PatientsPage))) {
                            await CurrentPage.Navigation.PushAsync(PageFactory.CreatePatientsPage());
                        }
                        break;
                    
                    case SectionIdentificator.ZENRATO_ESCOLTA:
                        if(!currentPageName.Equals(nameof(ZenratoEscoltaPage))) {
                            await CurrentPage.Navigation.PushAsync(PageFactory.CreateZenratoEscoltaPage());
                        }
                        break;

                    case SectionIdentificator.TRIA_MENU:
                        // Opens an external URL rather than pushing a page.
                        await OpenChooseMenuService();
                        break;

                    case SectionIdentificator.SALA_ESPERA_PUBLICA:
                    {
                        // The loader is hidden right after the request returns, before any
                        // navigation.
                        UserDialogs.Instance.ShowLoading("Carregant");

                            var response = await waitingRoomRestAPIClientService.GetSubscriptions();
                        // Only subscriptions of type "QUI" are kept here. When there is more than
                        // one, the first one's reference opens the room; with none, or no answer, the
                        // code-entry page is shown.
                        response?.Subscriptions = response.Subscriptions.FindAll(x => x.Type == "QUI");
                        UserDialogs.Instance.HideLoading();
                        if(response?.Subscriptions.Count > 0) {
                            await CurrentPage.Navigation.PushAsync(PageFactory.CreateWaitingRoomPage(false, response.Subscriptions[0].Reference));
                        } else {
                            await CurrentPage.Navigation.PushAsync(PageFactory.CreateEnterCodeWaitingRoomPage());
                        }
                    }
                        break;
                    
                    case SectionIdentificator.SALA_ESPERA_PRIVADA:
                        if(!currentPageName.Equals(nameof(WaitingRoomPage))) {
                            await CurrentPage.Navigation.PushAsync(PageFactory.CreateWaitingRoomPage(true));
                        }
                        break;

                    case SectionIdentificator.SALA_ESPERA_URGENCIES:
                    {
                            UserDialogs.Instance.ShowLoading("Carregant");

                            var response = await waitingRoomRestAPIClientService.GetSubscriptions();
                        // Same flow as the public waiting room, but it keeps "URG" subscriptions
                        // and opens the emergencies pages.
                        response?.Subscriptions = response.Subscriptions.FindAll(x => x.Type == "URG");
                        UserDialogs.Instance.HideLoading();
                        if(response?.Subscriptions.Count > 0) {
                            await CurrentPage.Navigation.PushAsync(PageFactory.CreateEmergenciesWaitingRoomPage(false, response.Subscriptions[0].Reference));
                        } else {
                            await CurrentPage.Navigation.PushAsync(PageFactory.CreateEnterCodeEmergenciesWaitingRoomPage());
                        }
                    }
                        break;

                    case SectionIdentificator.CONFIRMAR_CITA:
                        // Pushes QmaticPage unless it is already on top; when it is on top, the
                        // else branch pushes QmaticResultsPage.
                        if(!currentPageName.Equals(nameof(QmaticPage))) {
                            await CurrentPage.Navigation.PushAsync(PageFactory.CreateQmaticPage());
                        }
                        else if(!currentPageName.Equals(nameof(QmaticResultsPage))) {
                            await CurrentPage.Navigation.PushAsync(PageFactory.CreateQmaticResultsPage());
                        }
                        break;

                    case SectionIdentificator.LA_MEVA_SALUT:
                        // When MySpacePage is on top, CurrentPage is cast to it and
                        // GoToLaMevaSalut is called on it, instead of pushing another MySpace
                        // page.
                        if(currentPageName.Equals(nameof(MySpacePage))) {
                            ((MySpacePage)CurrentPage).GoToLaMevaSalut();
                        }
                        else {
                            await CurrentPage.Navigation.PushAsync(PageFactory.CreateMySpacePage(false, null, true));
                        }
                        break;
                    
                    case SectionIdentificator.CONTACTE:
                        if(!currentPageName.Equals(nameof(ContactPage))) {
                            await CurrentPage.Navigation.PushAsync(PageFactory.CreateContactPage());
                        }
                        break;
                    
                    case SectionIdentificator.NOTIFICACIONS:
                        if(!currentPageName.Equals(nameof(NotificationsPage))) {
                            await CurrentPage.Navigation.PushAsync(PageFactory.CreateNotificationsPage());
                        }
                        break;
                    
                    case SectionIdentificator.LLISTA_ESPERA:
                        if(!currentPageName.Equals(nameof(WaitingListPage))) {
                            await CurrentPage.Navigation.PushAsync(PageFactory.CreateWaitingListPage());
                        }
                        break;

                    case SectionIdentificator.PACIENT_URGENCIES:
                        if(!currentPageName.Equals(nameof(EmergenciesPatientPage))) {
                            await CurrentPage.Navigation.PushAsync(PageFactory.CreateEmergenciesPatientPage());
                        }
                        break;

                    case SectionIdentificator.PACIENT_INGRESSAT:
                        if(!currentPageName.Equals(nameof(HospitalizedPatientPage))) {
                            await CurrentPage.Navigation.PushAsync(PageFactory.CreateHospitalizedPatientPage());
                        }
                        break;
                }
            }
            else {
                // A user with a pin whose section was refused here, which means the session is
                // locked, gets a LockScreen message. The message carries the section Id, is marked
                // cancelable and has no appointment. Without a pin, nothing happens.
                if(userIsLogged)
                {
                    var lockScreenData = new LockScreenWithSelectedSectionPageData() {
                        SectionId = section.Id,
                        IsCancelable = true,
                        AppointmentId = null
                    };

                    MessagingCenter.Instance.Send<SideMenuComponent, LockScreenWithSelectedSectionPageData>(this, "LockScreen", lockScreenData);
                }
            }
        }
    }

    /// <summary>
    /// Fetches the choose-menu endpoint. A null or invalid answer shows an error alert through the
    /// UI dispatcher and stops there.
    /// </summary>
    public async Task OpenChooseMenuService()
    {
        var response = await GetChooseMenuServiceEndpoint();
        if(response == null || !response.Valid) {
            Microsoft.Maui.Controls.Application.Current.Dispatcher.Dispatch(async () =>
            {
                await CurrentPage.DisplayAlert("Error", "No s'ha pogut obrir la opció seleccionada. Intenti-ho més tard.", "Continuar");
            });
            return;
        }

        // Double quotes, spaces and newlines are trimmed from both ends of url before it is
        // parsed. For example, a quoted value with a trailing newline keeps only the text between
        // the quotes.
        await Browser.Default.OpenAsync(new Uri(response.url.Trim('"', ' ', '\n')));
    }
    private async Task<ServiceEndpointResponse?> GetChooseMenuServiceEndpoint() {
        return await patientsRestAPIClientService.GetChooseMenuServiceEndpoint();
    }

    /// <summary>
    /// Toggles MenuShowing and animates to match the new state. It does nothing before
    /// InitWithLayout has set Container.
    /// </summary>
    public async Task AnimateMenu()
    {
        if(Container == null)
            return;

        MenuShowing = !MenuShowing;

        if (MenuShowing)
        {
            // With AbsoluteLayoutFlags.All the rect is proportional: x of 1 right-aligns a panel
            // 0.8 of the layout wide at full height. On a 400-wide layout, the width is 320 and x
            // is (400 - 320) * 1, so the panel spans 80 to 400.
            AbsoluteLayout.SetLayoutBounds(ScrollView, new Rect(1, 0, 0.8, 1));
            AbsoluteLayout.SetLayoutFlags(ScrollView, AbsoluteLayoutFlags.All);

            // The panel is reset off-screen to the right before sliding to 0 over 300 ms, so every
            // opening animates from the same place.
            ScrollView.TranslationX = Microsoft.Maui.Controls.Application.Current.MainPage.Width;

            await ScrollView.TranslateTo(0, 0, 300, Easing.CubicOut);

            // The outside button is stretched over the whole layout only after the slide finishes.
            // Its fade to half opacity is not awaited.
            AbsoluteLayout.SetLayoutBounds(OutSideButton, new Rect(0, 0, 1, 1));
            OutSideButton.IsVisible = MenuShowing;
            OutSideButton.FadeTo(0.5, 300, Easing.CubicOut);

        }
        else
        {
            // Slides out over 250 ms, then collapses the bounds to zero so the closed panel takes
            // no space. The button is hidden right after its fade starts.
            await ScrollView.TranslateTo(Microsoft.Maui.Controls.Application.Current.MainPage.Width, 0, 250, Easing.SinInOut);
            AbsoluteLayout.SetLayoutBounds(ScrollView, new Rect(0, 0, 0, 0));
            AbsoluteLayout.SetLayoutFlags(ScrollView, AbsoluteLayoutFlags.All);
            OutSideButton.FadeTo(0, 300, Easing.CubicOut);
            OutSideButton.IsVisible = MenuShowing;
        }
    }

    /// <summary>
    /// Opens settings modally inside its own NavigationPage, with a bar in the same blue as the
    /// menu text.
    /// </summary>
    async void OnSelectSettingsButtonClicked(object sender, EventArgs args)
    {
        await CurrentPage.Navigation.PushModalAsync(new NavigationPage(PageFactory.CreateSettingsPage()) { BarBackgroundColor = Color.FromArgb("#0071b9") });
    }

    /// <summary>
    /// Lets the user pick one of the patients listed for the main patient by name and makes that
    /// patient active on the server and locally. It then rebuilds the menu and notifies listeners.
    /// </summary>
    async void OnSelectPatientButtonClicked(object sender, EventArgs args)
    {
        try
        {
            Dialog.ShowLoading("Carregant");

            var patientsResponse = await GetPatients();

            var errorMessage = "No s'han pogut carregar els pacients, provi-ho més tard.";
            // A null response closes the loader silently. An invalid one shows errorMessage; this
            // includes the empty invalid response that GetPatients returns when main_patient is
            // missing.
            if(patientsResponse == null) {
                Dialog.HideLoading();
                return;
            }

            if(!patientsResponse.Valid) {
                Dialog.HideLoading();
                Dialog.Alert(errorMessage);
                return;
            }

            // The names keep the same order as Patients, so an index into patientButtons selects
            // the matching patient.
            List<string> patientButtons = new List<string>();
            foreach ( var patient in patientsResponse.Patients)
            {
                patientButtons.Add(patient.Fullname);
            }

            Dialog.HideLoading();

            // Matching by Fullname means a duplicate name resolves to the first patient with it.
            // Cancel returns the cancel text, which gives index -1 unless a patient has that name,
            // so nothing changes.
            var action = await CurrentPage.DisplayActionSheet("Seleccioneu un usuari", "Cancel·lar", null, patientButtons.ToArray());
            var indexOfSelectedPatient = patientButtons.FindIndex(a => a == action);
            if(indexOfSelectedPatient >= 0) {
                Models.Patient SelectedPatient = patientsResponse.Patients[indexOfSelectedPatient];
                var response = await SelectActivePatient(SelectedPatient.Id);
                if(response != null && response.Valid) {
                    // The permission keys are rewritten from the freshly selected patient's
                    // status before LoadSections, so the rebuilt menu reflects that patient.
                    var assistanceStatus = await GetActivePatientAssistanceStatus();
                    secureStorageService.DeleteKey("active_patient_can_choose_menu");
                    secureStorageService.SetValue("active_patient_can_choose_menu", assistanceStatus.CanChooseMenu ? "true":"false");

                    secureStorageService.DeleteKey("active_patient_can_enter_waiting_room");
                    secureStorageService.SetValue("active_patient_can_enter_waiting_room", assistanceStatus.CanEnterWaitingRoom ? "true":"false");
                      
                    secureStorageService.DeleteKey("active_patient_can_confirm_appointments");
                    secureStorageService.SetValue("active_patient_can_confirm_appointments", assistanceStatus.CanConfirmAppointments ? "true":"false");

                    // mask is the service's tramitsDisponibles after LoadAssistenceStatus ran
                    // inside GetActivePatientAssistanceStatus, or 0 when it is null. Example: 0x12
                    // sets the waiting list and emergencies flags to true and hospitalized to
                    // false.
                    uint mask = patientsRestAPIClientService.tramitsDisponibles ?? 0;
                    secureStorageService.SetValue("active_patient_can_see_waiting_list", (mask & 0x10) == 0x10 ? "true":"false");
                    secureStorageService.SetValue("active_patient_is_emergencies_patient", (mask & 0x02) == 0x02 ? "true":"false");
                    secureStorageService.SetValue("active_patient_is_hospitalized", (mask & 0x01) == 0x01 ? "true":"false");

                    LoadSections();

                    // active_patient is replaced with the selected patient serialized as JSON.
                    // This happens before the messages and the header reload below run.
                    secureStorageService.DeleteKey("active_patient");

                    secureStorageService.SetValue("active_patient", JsonSerializer.Serialize(SelectedPatient));

                    // This component's own subscriptions are all for other sender types, so these
                    // sends do not re-enter its ReloadSideMenu.
                    MessagingCenter.Instance.Send<SideMenuComponent>(this, "ActivePatientHasChanged");
                    MessagingCenter.Instance.Send<SideMenuComponent>(this, "ReloadPatients");

                    ActiveUserIndicator.LoadActivePatient();

                    var changeActivePatientEventArgs = new ChangeActivePatientEventArgs() { PatientId = SelectedPatient.Id };
                    OnChangeActivePatient?.Invoke(this, changeActivePatientEventArgs);
                }
            }
        }
        catch (Exception) {}
        finally {
            // Every exception above is swallowed, and this finally always hides the loader,
            // including after the early returns.
            Dialog.HideLoading();
        }
    }

    /// <summary>
    /// Wraps the Id in a SelectPatientRequest and returns the service's answer unchanged.
    /// </summary>
    public async Task<DefaultResponse?> SelectActivePatient(string patientId) {

        var request = new SelectPatientRequest() { Id = patientId };
        return await patientsRestAPIClientService.SelectActivePatient(request);
    }
    public async Task<PatientsResponse?> GetPatients()
    {
        // Without main_patient no request is made, and an invalid response with an empty list is
        // returned instead.
        if(secureStorageService.HasKey("main_patient")) {
            return await patientsRestAPIClientService.GetPatients();
        }

        return new PatientsResponse() { Valid = false, Patients = new List<Models.Patient>() };
    }
    /// <summary>
    /// Turns the assistance bitmask into three flags. All three are false when no mask comes back.
    /// </summary>
    public async Task<AssistanceStatus?> GetActivePatientAssistanceStatus() {

        var tramitsDisponibles = await LoadAssistenceStatus();
        if (tramitsDisponibles == null)
        {
            return new AssistanceStatus() { CanChooseMenu = false, CanEnterWaitingRoom = false, CanConfirmAppointments = false };
        }

        var mask = tramitsDisponibles.Value;

        // canChooseMenu needs both bit 0 and bit 16, canEnterWaitingRoom needs bit 19, and
        // canConfirmAppointments needs bit 18. Example: 0x00090001 has bits 0, 16 and 19, so
        // choose-menu and waiting-room are true and confirm is false.
        var canChooseMenu = ((mask & ((uint)1 << 0)) == (uint)1 << 0) && ((mask & ((uint)1 << 16)) == (uint)1 << 16);
        var canEnterWaitingRoom = (mask & ((uint)1 << 19)) == (uint)1 << 19;
        var canConfirmAppointments = (mask & ((uint)1 << 18)) == (uint)1 << 18;

        return new AssistanceStatus() { CanChooseMenu = canChooseMenu, CanEnterWaitingRoom = canEnterWaitingRoom, CanConfirmAppointments = canConfirmAppointments};
    }
    /// <summary>
    /// Awaits the service's GetAssistenceStatus, then returns the service's tramitsDisponibles,
    /// which may be null.
    /// </summary>
    private async Task<uint?> LoadAssistenceStatus()
    {
        await patientsRestAPIClientService.GetAssistenceStatus();

        return patientsRestAPIClientService.tramitsDisponibles;
    }

    /// <summary>
    /// Shows a loader for a fixed 1.5 seconds and calls the auth service's remote logout. It then
    /// rebuilds the menu from whatever keys remain in storage. Errors are swallowed and the loader
    /// always closes.
    /// </summary>
    async void Logout() 
    {
        try
        {
            Dialog.ShowLoading("Tancant la sessió");
            await Task.Delay(1500);
            authRestAPIClientService.RemoteLogout();
            LoadSections();
        }
        catch (Exception) {}
        finally {
            Dialog.HideLoading();
        }
    }
}
