/*
 * Shows the active patient's confirmed appointments and keeps the surrounding chrome (side menu,
 * notification badge, patient indicator) in step with this page. The constructor stores the
 * injected services, builds the page's Section metadata, puts the patient indicator at the top and
 * creates the view model, handing it this page. Each appearance runs delayed work on the
 * dispatcher: the badge is refreshed and subscribed, the shared side menu is built if needed, and
 * then appointments load. Switching patient sets the view model's PatientId and forces a reload,
 * and OnDisappearing removes the badge subscription that OnAppearing added.
 */
using NorvaTec.Classes.UI;
using NorvaTec.Classes.Utils;
using NorvaTec.Models;
using NorvaTec.Services;
using NorvaTec.ViewModels;
using NorvaTec.Views.Shared;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Layouts;


namespace NorvaTec.Views.MySpace;

public partial class QmaticResultsPage : ZenratoContentPage
{
	readonly PatientsRestAPIClientService patientsRestAPIClient;
	readonly NotificationsClientService notificationsClientService;
	readonly AppointmentsRestAPIClientService appointmentsRestAPIClientService;
	readonly SecureStorageService secureStorageService;
	/// <summary>
	/// Set from the shared SideMenuComponent.instancia, so every page that does the same holds one
	/// menu object.
	/// </summary>
	SideMenuComponent SideMenu;
	ActivePatientIndicatorView activePatientIndicatorView;
	QmaticResultsViewModel viewModel;
	
	public QmaticResultsPage(PatientsRestAPIClientService _patientsRestAPIClient, NotificationsClientService _notificationsClientService, AppointmentsRestAPIClientService _appointmentsRestAPIClientService, SecureStorageService _secureStorageService)
	{
		patientsRestAPIClient = _patientsRestAPIClient;
		notificationsClientService = _notificationsClientService;
		appointmentsRestAPIClientService = _appointmentsRestAPIClientService;
		secureStorageService = _secureStorageService;
		// Marks this page as restricted and not a root section.
		Section = new Section
		{
			Id = SectionIdentificator.CONFIRMAR_CITA,
			Title = "Confirmació de cita",
			IsRoot = false,
			Image = "icona_menu_tramits_zenrato_confirmar_cita",
			IsRestricted = true
		};
		InitializeComponent();
		NavigationPage.SetBackButtonTitle(this, "");
		Title = "Confirmació de cita";

		SideMenu = SideMenuComponent.instancia;
		SideMenu.CurrentPage = this;

		activePatientIndicatorView = new ActivePatientIndicatorView(secureStorageService, patientsRestAPIClient)
		{
			Page = this,
			ShowSwitchPatientButton = true,
			OnChangeActivePatient = OnChangeActivePatient
		};
		// Index zero keeps the active patient indicator above the appointments.
		StackLayoutContainer.Children.Insert(0, activePatientIndicatorView);

		// The view model receives this page as well as the services, so it holds a reference back
		// to the page.
		BindingContext = viewModel = new QmaticResultsViewModel(secureStorageService, appointmentsRestAPIClientService, this);
	}

	public async Task ConfirmAndLoadAppointments(bool forceReload = false)
	{
		// Skips the fetch when confirmed appointments are already loaded. If the last load
		// returned none, each call fetches again.
		if (viewModel.ConfirmedAppointments.Count == 0 || forceReload)
		{
			await viewModel.ExecuteConfirmAndLoadAppointmentsCommand();
		}
	}
	public void UpdateViewWithAppointments(List<Appointment> confirmedAppointments, List<Appointment> notConfirmedAppointments)
    {
        // Set to correct height. Sadly, I couldn't find a way to do this with allowing the list to scroll manually, just with HeightRequest
        int additionalHeight;
        if (DeviceInfo.Platform == DevicePlatform.iOS)
        {
            additionalHeight = 30;
        }
        else
        {
            additionalHeight = 80;
        }
        // Height grows by 250 per confirmed appointment plus a platform margin, e.g. 3
        // appointments on Android give 3 * 250 + 80 = 830.
        this.AppointmentsItemsList.MinimumHeightRequest = this.AppointmentsItemsList.HeightRequest = (confirmedAppointments.Count * 250) + additionalHeight;
    }
	public override bool ContentIsRestricted()
    {
        return true;
    }
    protected override void OnAppearing()
    {
        base.OnAppearing();
        // Reassigned on every appearance because the shared menu may have been pointed at another
        // page in the meantime.
        SideMenu.CurrentPage = this;
	    Dispatcher.Dispatch(async () =>
        {
            // This is here to add some responsiveness on the app's launch
            await Task.Delay(300);
			notificationsClientService.UpdateToolbarItemBadge(this, NotificationToolbarItem);
			// Registered under this page and message name. OnDisappearing removes it with the same
			// pair.
			MessagingCenter.Subscribe<NotificationsClientService>(this, "UpdateNotificationsBadge", (sender) => {
				notificationsClientService.UpdateToolbarItemBadge(this, NotificationToolbarItem);
			});
            // This is here to add some responsiveness on the app's launch
            await Task.Delay(300);
            // The flag lives on the shared menu, so its layout is built once and not again by
            // later pages.
            if (!SideMenu.loadedScrollView)
            {
                SideMenu.InitWithLayout(LayoutContainer);
            }
            await ConfirmAndLoadAppointments();
        });
    }
    async void OnChangeActivePatient(object sender, EventArgs args)
    {
        // The switch applies only while the page is on a navigation stack; the tickets are
        // fetched again for the new active patient.
        if (Navigation.NavigationStack.Count > 0)
        {
            // The cast throws InvalidCastException if the indicator raises args of another type.
            viewModel.PatientId = ((ChangeActivePatientEventArgs)args).PatientId;
            await ConfirmAndLoadAppointments(true);
        }
    }
    protected override void OnDisappearing()
	{
		base.OnDisappearing();
		MessagingCenter.Unsubscribe<NotificationsClientService>(this, "UpdateNotificationsBadge");
		// Closes the shared menu when leaving, so it does not stay open over the next page.
		if (SideMenu.MenuShowing)
		{
			SideMenu.AnimateMenu();
		}
    }
    private async void ShowNotifications(object sender, EventArgs e)
	{
		await Navigation.PushAsync(PageFactory.CreateNotificationsPage());
    }

	private async void AnimateSideMenu(object sender, EventArgs e)
	{
		await SideMenu.AnimateMenu();
	}
	
	public async Task<DefaultResponse> SelectActivePatient(String patientId)
	{
		SelectPatientRequest request = new SelectPatientRequest();
		request.Id = patientId;

		// Wraps the id in a SelectPatientRequest and returns the client's response unchanged.
		return await this.patientsRestAPIClient.SelectActivePatient(request);
	}
}
