using NorvaTec.Models;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Dispatching;

namespace NorvaTec.Views.MySpace;

public partial class UpcomingAppointmentsView : ContentView {
    private DataTemplate CreateAppointmentItemTemplate() {
        return new DataTemplate(() => {
            var item = new AppointmentItemView();
            // "." passes the whole appointment object.
            item.SetBinding(AppointmentItemView.AppointmentProperty, new Binding("."));
            // Each card's context is its appointment, so the command is read from UpcomingView's
            // BindingContext instead.
            item.SetBinding(AppointmentItemView.ShowDetailsCommandProperty, new Binding("BindingContext.ShowDetailsCommand", source: UpcomingView));
            return item;
        });
    }
}
