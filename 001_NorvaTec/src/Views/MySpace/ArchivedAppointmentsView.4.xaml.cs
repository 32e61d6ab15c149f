namespace NorvaTec.Views.MySpace;



using Microsoft.Maui.Controls;

#nullable enable
#nullable disable warnings
[global::Microsoft.Maui.Controls.Xaml.XamlCompilation(global::Microsoft.Maui.Controls.Xaml.XamlCompilationOptions.Compile)]
[global::Microsoft.Maui.Controls.Xaml.XamlFilePathAttribute("Views\\MySpace\\Appointments\\ArchivedAppointmentsView.xaml")]
public partial class ArchivedAppointmentsView : global::Microsoft.Maui.Controls.ContentView {

    private static DataTemplate CreateAppointmentItemTemplate()
    {
        // The factory runs per created row, giving each row its own card.
        return new DataTemplate(() =>
        {
            var itemView = new AppointmentCalendarItemView();
            // Path "." binds the card's BindingContext to the row's own context, so each card
            // shows the appointment that row is bound to.
            itemView.SetBinding(BindingContextProperty, new Binding("."));
            return new ViewCell { View = itemView };
        });
    }
}
