using Acr.UserDialogs;
using NorvaTec.ViewModels;
using Microsoft.Maui.Animations;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
namespace NorvaTec.Views.MySpace
{
	public partial class UpcomingAppointmentsView : ContentView
	{
		private sealed partial class AppointmentItemTemplate
		{
			/// <summary>
			/// Creates a fresh card on every call, so no two cells share one view.
			/// </summary>
			internal object LoadDataTemplate()
			{
				var appointmentCalendarItemView = new AppointmentCalendarItemView();
				var viewCell = new ViewCell();
				// Binding "." makes each list item itself the card's context.
				appointmentCalendarItemView.SetBinding(BindableObject.BindingContextProperty, new Binding("."));
				viewCell.View = appointmentCalendarItemView;
				return viewCell;
			}
		}
	}
}
