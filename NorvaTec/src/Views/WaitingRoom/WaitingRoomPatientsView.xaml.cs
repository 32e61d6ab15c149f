/*
 * Shows the waiting-room patient list and resizes its list view whenever the bound subscription
 * collection changes. It also passes patient-selection events on to subscribers, with this view as
 * the sender.
 */
using System.Collections.ObjectModel;
using NorvaTec.Models;
using Microsoft.Maui.Controls.Xaml;

namespace NorvaTec.Views.WaitingRoom;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class WaitingRoomPatientsView : ContentView
{
	public event EventHandler<ChangeSelectedPatientEventArgs> OnChangeSelectedPatient;

	public WaitingRoomPatientsView()
	{
		InitializeComponent();
	}

	protected override void OnBindingContextChanged()
	{
		base.OnBindingContextChanged();

		((ObservableCollection<WaitingRoomSubscription>)BindingContext).CollectionChanged +=
			(sender, e) =>
		{
			int totalItems = ((ObservableCollection<WaitingRoomSubscription>)BindingContext).Count;
			// Height is 93 per item plus 2.0 for an even count or 1.5 for an odd count, so three
			// items give 1.5 + 279 = 280.5.
			PatientsListView.HeightRequest = 
				(((totalItems % 2 == 0) ? 2.0 : 1.5) // primero vamos a ver cuál será el componente más bajo.
				+ (totalItems * 93)); // cada componente mide 93
		};
	}

	/// <summary>
	/// Passes the received args on unchanged but replaces the sender with this view.
	/// </summary>
	public void ChangeSelectedPatient(object sender, ChangeSelectedPatientEventArgs args)
	{
		OnChangeSelectedPatient?.Invoke(this, args);
	}
}
