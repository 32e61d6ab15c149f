using NorvaTec.Classes.Utils;
using NorvaTec.Models;
using NorvaTec.Services;
using NorvaTec.Views.Shared;

namespace NorvaTec.Views.MySpace;

/// <summary>
/// Profile of one patient of the account, shown modally from the patients list. The account
/// holder's own profile leads to the unsubscribe request, a held patient's to the unbind request.
/// </summary>
public partial class PatientProfilePage : ZenratoContentPage
{
	private readonly HTTPClientService httpClientService;
	private string PatientInChargeId;
	private Patient Patient;

	/// <summary>
	/// Parent's handler. It is raised only after a request was sent, with
	/// OnDismissPatientProfileModalEventArgs, which the parent casts to.
	/// </summary>
	private event EventHandler OnDismissPage;
	public bool RequestSent;

	// Constructor de la pàgina
	public PatientProfilePage(HTTPClientService _httpClientService, string _patientInChargeId, Patient _patient, EventHandler _onDismissPage)
	{
		this.httpClientService = _httpClientService;

		Section = new Section() {
			Id = SectionIdentificator.PACIENTS,
			Title = "Usuaris",
			IsRoot = false,
			Image = "icona_menu_tramits_zenrato_pacients",
			IsRestricted = true
		};

		this.PatientInChargeId = _patientInChargeId;
		this.Patient = _patient;

		this.OnDismissPage = _onDismissPage;
		this.RequestSent = false;

		Title = "Perfil d'usuari";

		InitializeComponent();

		BindingContext = this.Patient;

		// The holder can only leave the app; a held patient can only be unbound from the holder.
		bool isPatientInCharge = this.Patient.Id == this.PatientInChargeId;
		UnsubscribeButton.IsVisible = isPatientInCharge;
		UnbindButton.IsVisible = !isPatientInCharge;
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
			var eventArgs = new OnDismissPatientProfileModalEventArgs() {
				RequestSent = this.RequestSent
			};
			OnDismissPage?.Invoke(this, eventArgs);
		}
		await Navigation.PopModalAsync();
	}

	// The request pages are pushed inside this modal, so closing one closes this profile as well.
	private async void OnUnsubscribeSelected(object sender, EventArgs args)
	{
		await Navigation.PushAsync(PageFactory.CreatePatientRequestUnsubscribePage(this.PatientInChargeId, OnDismissRequestPage));
	}

	private async void OnUnbindSelected(object sender, EventArgs args)
	{
		await Navigation.PushAsync(PageFactory.CreatePatientRequestUnbindHoldedPatientPage(this.PatientInChargeId, this.Patient.Id, OnDismissRequestPage));
	}

	/// <summary>
	/// Raised by a request page after its request was sent; the parent list is told at once.
	/// </summary>
	private void OnDismissRequestPage(object sender, EventArgs args)
	{
		RequestSent = true;
		OnDismissPage?.Invoke(this, args);
	}
}
