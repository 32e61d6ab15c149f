using NorvaTec.Classes.UI;
using NorvaTec.Models;
using NorvaTec.ViewModels;
using Plugin.Maui.Calendar.Enums;

namespace NorvaTec.Views.MySpace
{
    public partial class UpcomingAppointmentsView : ContentView
    {
        private async Task MaybeLoadCalendar()
        {
            // The calendar is built only once; later calls return here, so the bar and the
            // calendar are never added to their containers twice.
            if (AppointmentsCalendar != null)
            {
                return;
            }

            AppointmentsCalendar = new Plugin.Maui.Calendar.Controls.Calendar
            {
                CalendarView = ECalendarViewType.MonthView,
                MonthView = new()
                {
                    DataSource = new AppointmentsViewModel(),
                },
            };

            AppointmentsCalendar.MonthView.ItemTapped += AppointmentTapped;

            PostMaybeLoadCalendar();
        }

        private void AppointmentTapped(object sender, Microsoft.Maui.Controls.SelectedItemChangedEventArgs e)
        {
            // A null selection holds no appointment to open, so it is ignored.
            if (e.SelectedItem == null)
            {
                return;
            }

            ((ListView)sender).SelectedItem = null; // de-select

            var appointment = (AppointmentCalendarItemViewModel)e.SelectedItem;
            DelegatePage.ShowAppointmentDetailsModal(appointment.AppointmentId, true);
        }

        private void PostMaybeLoadCalendar()
        {
            // Index 0 puts the layout bar ahead of the container's existing children.
            UpcomingAppointmentsContainer.Children.Insert(0, selectAppointmentLayoutBarButton);
            AppointmentsCalendarContainer.Children.Add(AppointmentsCalendar);
        }
    }
}
