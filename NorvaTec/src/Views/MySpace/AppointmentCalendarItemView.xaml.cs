/*
 * Loads the compiled XAML layout for a calendar appointment item; it has no other logic.
 */
namespace NorvaTec.Views.MySpace
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AppointmentCalendarItemView : ContentView
    {
        public AppointmentCalendarItemView()
        {
            InitializeComponent();
        }
    }
}
