using NorvaTec.Classes.Utils;
using NorvaTec.ViewModels;

namespace NorvaTec.Views.MySpace;

public partial class ArchivedAppointmentsView : ContentView
{
	public ArchivedAppointmentsView()
	{
		InitializeComponent();
	}

	private DataTemplate CreateAppointmentItemTemplate()
	{
		return new DataTemplate(() =>
		{
			var itemView = new AppointmentItemView();
			// Binds the whole item, not a property of it.
			itemView.SetBinding(AppointmentItemView.AppointmentProperty, new Binding("."));
			// Each item's own binding context is the appointment, so the command is bound through
			// the element named ArchivedView to reach the screen's view model.
			itemView.SetBinding(AppointmentItemView.ShowDetailsCommandProperty,
				new Binding("BindingContext.ShowDetailsCommand", source: FindByName("ArchivedView")));
			return itemView;
		});
	}
}
