using NorvaTec.Models;
using NorvaTec.Services;
using NorvaTec.Classes.Utils;
using NorvaTec.Classes.UI;
using NorvaTec.ViewModels;
using NorvaTec.Views.Shared;
using Acr.UserDialogs;
using System.Text.Json;

namespace NorvaTec.Views.MySpace;

public class OnSelectedPatientEventArgs : EventArgs
{
	public string PatientId { get; set; }
}

public class OnDismissPatientProfileModalEventArgs : EventArgs
{
	public bool RequestSent { get; set; }
}

public partial class PatientsPage : ZenratoContentPage
{
    private readonly SecureStorageService secureStorageService;
    private readonly PatientsRestAPIClientService patientsRestAPIClientService;
	private SideMenuComponent SideMenu;
    private readonly NotificationsClientService notificationsClientService;
	private string PatientId;

	// View model associat
	private PatientsViewModel viewModel;

	// Control de comsumo de la API
	public override bool ContentIsRestricted() {
		return true;
	}

	// Quan es carrega la pantalla
	protected override void OnAppearing()
	{
		base.OnAppearing();

		// El menú lateral pot arribar a consumir API. En aquesta pàgina cal tenir en compte l'estat de l'usuari actiu
		this.SideMenu.CurrentPage = this;
		// Returns before the data arrives; the list fills in through the view model binding.
		this.LoadPatients();

		// Continuem fent l'inicialització de la pàgina
		MainThread.BeginInvokeOnMainThread(() =>
		{
            // Càrrega nombre de notificacions no llegides
            notificationsClientService.UpdateToolbarItemBadge(this, this.NotificationToolbarItem);

			// Subscriu i rep notificació de quan s'han d'actualitzar les notificacions
			MessagingCenter.Subscribe<NotificationsClientService>(this, "UpdateNotificationsBadge",
				(NotificationsClientService sender) =>
				{
					notificationsClientService.UpdateToolbarItemBadge(this, this.NotificationToolbarItem);
				});

			// Només dibuixem el menú lateral si no s'ha dibuixat ja abans
			if (!this.SideMenu.loadedScrollView)
			{
				// Incialitzem el component de menú lateral
				this.SideMenu.InitWithLayout(this.LayoutContainer);
			}

		});
	}

	// Carrega de la informació
	public void LoadPatients(bool forceReload = false) {
		Task.Run(() =>
		{
			// Runs on a thread-pool thread and returns at once. A filled list is not reloaded
			// unless forceReload is set.
			if (this.viewModel.Patients.Count == 0 || forceReload) // Només carreguem dades si la llista està buida. Si volem forçar l'actualiització es pot incloure el paràmetre
			{
				viewModel.LoadPatientsCommand.Execute(null);
			}
		});
	}

	protected override void OnDisappearing()
	{
		base.OnDisappearing();

		// Treu les notificacions
		MessagingCenter.Unsubscribe<NotificationsClientService>(this, "UpdateNotificationsBadge");

		// Tanca el menu en cas de que estigui obert
		if (SideMenu.MenuShowing) {
			SideMenu.AnimateMenu();
		}
	}

	// Sortir de la finestra de Profile Modal
	// Si hi ha hagut canvi, actualitzem la pàgina ( forçem recàrrega )
	private void OnDismissPatientProfileModal(object sender, EventArgs args)
	{
		// Direct cast, so this handler must only be given OnDismissPatientProfileModalEventArgs,
		// otherwise it throws InvalidCastException.
		var castResult = (OnDismissPatientProfileModalEventArgs)args;
		if (castResult.RequestSent)
		{
			LoadPatients(true);
		}
	}

    // Canvi patient actiu
    private async void OnChangePatientSelected(object sender, EventArgs args)
	{
		List<string> patientButtons = new List<string>();

		foreach(Patient patient in this.viewModel.Patients)
		{
			patientButtons.Add(patient.Fullname);
		}

		var action = await DisplayActionSheet("Seleccioneu un usuari", "Cancel·lar", null, patientButtons.ToArray());

        // The sheet returns the chosen text. Cancel matches no name and gives -1, and duplicate
        // full names resolve to the first patient with that name.
        int index = patientButtons.FindIndex(a => a == action);
		if (index >= 0)
		{
			Patient SelectedPatient = this.viewModel.Patients[index];

			DefaultResponse result = await this.SelectActivePatient(SelectedPatient.Id);
			// On a null or invalid response nothing is stored or broadcast, and the previous
			// active patient's flags remain.
			if (result != null && result.Valid)
			{
				AssistanceStatus newPatientAssistanceStatus = await GetActivePatientAssistanceStatus();
				
				// Actualitzem valors a la memòria persistent
				secureStorageService.DeleteKey("active_patient_can_choose_menu");
				// Each flag is stored as the string "true" or "false". Readers of these keys must
				// compare against those exact strings.
				secureStorageService.SetValue("active_patient_can_choose_menu", newPatientAssistanceStatus.CanChooseMenu ? "true" : "false", false);

                secureStorageService.DeleteKey("active_patient_can_enter_waiting_room");
                secureStorageService.SetValue("active_patient_can_enter_waiting_room", newPatientAssistanceStatus.CanEnterWaitingRoom ? "true" : "false", false);

                secureStorageService.DeleteKey("active_patient_can_confirm_appointments");
                secureStorageService.SetValue("active_patient_can_confirm_appointments", newPatientAssistanceStatus.CanConfirmAppointments ? "true" : "false", false);

                uint mask = patientsRestAPIClientService.tramitsDisponibles ?? 0;
                secureStorageService.SetValue("active_patient_can_see_waiting_list", (mask & 0x10) == 0x10 ? "true" : "false", false);
                secureStorageService.SetValue("active_patient_is_emergencies_patient", (mask & 0x02) == 0x02 ? "true" : "false", false);
                secureStorageService.SetValue("active_patient_is_hospitalized", (mask & 0x01) == 0x01 ? "true" : "false", false);

                // Forcem refresc del Side Menu
                MessagingCenter.Instance.Send(this, "ReloadSideMenu");

                // Refresquem vista de gestió d'usuaris
                LoadPatients(true);

                // Esperem temps abans de mostrar pop up --> evitar solapament de dos pop up
                await Task.Delay(300);

				// Avisem a la resta de pantalles que ha canviat el patient actiu
				ConfirmConfig.DefaultOkText = "Continuar";
				ConfirmConfig.DefaultYes = "Continuar";
				await UserDialogs.Instance.AlertAsync((SelectedPatient.Fullname + "\nara és l'usuari actiu de l'aplicació."), null, null);
                // Sent only after the user dismisses the alert, so other screens react once the
                // message has been seen.
                MessagingCenter.Instance.Send(this, "ActivePatientHasChanged");
            }
		} 
		
	}

	public async Task<AssistanceStatus> GetActivePatientAssistanceStatus()
	{
		uint? tramitsDisponibles = await LoadAssistenceStatus();
		// With no status available, every permission defaults to false.
		if (!tramitsDisponibles.HasValue)
		{
			return new AssistanceStatus {
				CanChooseMenu = false,
				CanEnterWaitingRoom = false,
				CanConfirmAppointments = false
			};
		}

		var mask = tramitsDisponibles.Value;
				
		return new AssistanceStatus {
			CanChooseMenu = ((mask & 1) == 1) && (((mask >> 16) & 1) == 1),
			CanEnterWaitingRoom = (((mask >> 19) & 1) == 1),
			CanConfirmAppointments = (((mask >> 18) & 1) == 1)
		};
	}

	private async Task<uint?> LoadAssistenceStatus()
	{
		// The service stores its result in a field, which is read only after the call completes.
		await patientsRestAPIClientService.GetAssistenceStatus();
		return patientsRestAPIClientService.tramitsDisponibles;
	}

	// Acció de mostrar el llistat de notificacions
	private async void ShowNotifications(object sender, EventArgs e)
	{
		await Navigation.PushAsync(PageFactory.CreateNotificationsPage());
	}

	// Acció de mostrar menú lateral
	private async void AnimateSideMenu(object sender, EventArgs e)
	{
		await this.SideMenu.AnimateMenu();
	}

	// Marquem el pacient actiu
	public async Task<DefaultResponse> SelectActivePatient(string patientId)
	{
		SelectPatientRequest request = new SelectPatientRequest { Id = patientId };
		return await patientsRestAPIClientService.SelectActivePatient(request);
	}

	// Obrim el perfil del pacient seleccionat al llistat
	private void OnPatientSelected(object sender, SelectedItemChangedEventArgs e)
	{
		if (e.SelectedItem == null)
		{
			return;
		}

		((ListView)sender).SelectedItem = null;
		Patient selectedPatient = (Patient)e.SelectedItem;

		// The modal is pushed from the dispatcher so it runs after the selection-change handler
		// has returned.
		Dispatcher.Dispatch(async () =>
		{
			await Navigation.PushModalAsync(new NavigationPage(new PatientProfilePage(ServiceHelper.Get<HTTPClientService>(), PatientId, selectedPatient, OnDismissPatientProfileModal))
			{
				BarBackgroundColor = Color.FromArgb("#0071b9")
			});
		});
	}

	// Constructor de la pàgina
	public PatientsPage(SecureStorageService _secureStorageService, PatientsRestAPIClientService _patientsRestAPIClientService, NotificationsClientService _notificationsClientService)
	{
        this.secureStorageService = _secureStorageService;
        this.patientsRestAPIClientService = _patientsRestAPIClientService;
        this.notificationsClientService = _notificationsClientService;

		Section = new Section()
		{
			Id = SectionIdentificator.PACIENTS,
			Title = "Usuaris",
			IsRoot = false,
			Image = "icona_menu_tramits_zenrato_pacients",
			IsRestricted = true
		};
		// The account holder: the patient in charge that the profile pages act for.
		if (this.secureStorageService.HasKey("main_patient"))
		{
			PatientId = JsonSerializer.Deserialize<Patient>(this.secureStorageService.GetValue("main_patient"), JsonDefaults.CaseInsensitive).Id;
		}

		InitializeComponent();

		this.SideMenu = SideMenuComponent.instancia;
		this.SideMenu.CurrentPage = this;

		BindingContext = viewModel = new PatientsViewModel(this.patientsRestAPIClientService, this, PatientId);

		// Subscriure pantalla a events disparats des del menú
		MessagingCenter.Instance.Subscribe<SideMenuComponent>(this, "ReloadPatients",
			(SideMenuComponent sender) =>
			{
				LoadPatients(true);
			});

		MessagingCenter.Instance.Subscribe<App>(this, "ReloadPatients",
		   (App sender) =>
		   {
			   LoadPatients(true);
		   });

		MessagingCenter.Instance.Subscribe<MySpacePage>(this, "ReloadPatients",
		   (MySpacePage sender) =>
		   {
			   LoadPatients(true);
		   });
	}
}
