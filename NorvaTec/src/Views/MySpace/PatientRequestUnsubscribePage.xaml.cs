using NorvaTec.Classes.Utils;
using NorvaTec.Models;
using NorvaTec.Services;
using NorvaTec.ViewModels;
using NorvaTec.Views.Shared;

namespace NorvaTec.Views.MySpace;

public partial class PatientRequestUnsubscribePage : ZenratoContentPage
{
	private readonly PatientsRestAPIClientService patientsRestAPIClientService;
	private string PatientInChargeId;

	/// <summary>
	/// Parent's handler. It is invoked only after a request was sent, with
	/// OnDismissPatientProfileModalEventArgs, which the parent casts to.
	/// </summary>
	private event EventHandler OnDismissPage;
	public bool RequestSent; // Retornar a la pantalla anterior i refrescar la llista de pacients

	// View model associat
	PatientRequestUnsubscribeViewModel viewModel;

	// Constructor de la pàgina
	public PatientRequestUnsubscribePage(PatientsRestAPIClientService _patientsRestAPIClientService, string _patientInChargeId, EventHandler _onDismissPage)
	{
		this.patientsRestAPIClientService = _patientsRestAPIClientService;

		Section = new Section() { 
			Id = SectionIdentificator.PACIENTS,
			Title = "Usuaris",
			IsRoot = false,
			Image = "icona_menu_tramits_zenrato_pacients",
			IsRestricted = true
		};

		this.PatientInChargeId = _patientInChargeId;

		this.OnDismissPage = _onDismissPage;
		this.RequestSent = false;
	
		Title = "Baixa usuari registrat";

		InitializeComponent();

		// Built after InitializeComponent so the header and subtitle bindings resolve against it.
		BindingContext = viewModel = new PatientRequestUnsubscribeViewModel(patientsRestAPIClientService, this, this.PatientInChargeId);
	}

	public override bool ContentIsRestricted()
	{
		return true;
	}

	// Al prémer el botó de tancar finestra, si s'ha efectuat una petició hi ha d'haver un canvi a la pàgina pare
	private async void OnDismissButtonClicked(object sender, EventArgs _args)
	{
		// Without a sent request the parent keeps its current list.
		if (RequestSent)
		{
			var eventArgs = new OnDismissPatientProfileModalEventArgs() { 
				RequestSent = this.RequestSent
			};
			OnDismissPage?.Invoke(this, eventArgs);
		}
		await Navigation.PopModalAsync();
	}

	private async void OnSendRequestSelected(object sender, EventArgs args)
	{
		// The page stays open after sending; closing happens only through the close button.
		await viewModel.SendUnsubscribePatientRequest();
	}
}
