/*
 * Modal page for asking to unbind a held patient from the patient in charge. The constructor
 * stores both ids and the parent's dismiss handler, then builds a view model from the services,
 * this page and the ids, and uses it as the binding context. Sending is done by that view model.
 * On close, the parent is notified only if RequestSent is true.
 */
using NorvaTec.Classes.Utils;
using NorvaTec.Models;
using NorvaTec.Services;
using NorvaTec.Views.Shared;
using NorvaTec.ViewModels;

namespace NorvaTec.Views.MySpace;

public partial class PatientRequestUnbindHoldedPatientPage : ZenratoContentPage
{
	private readonly PatientsRestAPIClientService patientsRestAPIClientService;
	private readonly SecureStorageService secureStorageService;
	private string PatientInChargeId;
	private string HoldedPatientId;

	/// <summary>
	/// Parent callback, raised at most once per close and only after a request was sent.
	/// </summary>
	private event EventHandler OnDismissPage;
	public bool RequestSent; // Retornar a la pantalla anterior i refrescar la llista de pacients

	// View model associat
	private PatientRequestUnbindHoldedPatientViewModel viewModel;

	// Constructor de la pàgina
	public PatientRequestUnbindHoldedPatientPage(PatientsRestAPIClientService _patientsRestAPIClientService, SecureStorageService _secureStorageService,
												string _patientInChargeId, string _holdedPatientId, EventHandler _onDismissPage)
	{
		this.patientsRestAPIClientService = _patientsRestAPIClientService;
		this.secureStorageService = _secureStorageService;

		Section = new Section() {
			Id = SectionIdentificator.PACIENTS,
			Title = "Usuaris",
			IsRoot = false,
			Image = "icona_menu_tramits_zenrato_pacients",
			IsRestricted = true
		};

		this.PatientInChargeId = _patientInChargeId;
		this.HoldedPatientId = _holdedPatientId;

		this.OnDismissPage = _onDismissPage;
		this.RequestSent = false;
	
		Title = "Desvincular pacient a càrrec";

		InitializeComponent();

		BindingContext = viewModel = new PatientRequestUnbindHoldedPatientViewModel(patientsRestAPIClientService, secureStorageService, this,
																					this.PatientInChargeId, this.HoldedPatientId);
	}

	public override bool ContentIsRestricted()
	{
		return true;
	}

	// Al prémer el botó de tancar finestra, si s'ha efectuat una petició hi ha d'haver un canvi a la pàgina pare
	private async void OnDismissButtonClicked(object sender, EventArgs _args)
	{
		if (RequestSent)
		{
			// PatientsPage.OnDismissPatientProfileModal casts its args to this type and forces a
			// list reload when RequestSent is true.
			var eventArgs = new OnDismissPatientProfileModalEventArgs() {
				RequestSent = this.RequestSent
			};
			OnDismissPage?.Invoke(this, eventArgs);
		}
		// The modal is popped whether or not a request was sent.
		await Navigation.PopModalAsync();
	}

	private async void OnSendRequestSelected(object sender, EventArgs args)
	{
		// The view model was given this page in the constructor.
		await viewModel.SendUnbindHoldedPatientRequest();
	}
}
