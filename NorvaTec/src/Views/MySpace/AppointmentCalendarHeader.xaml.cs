/*
 * DataTemplate whose content comes from its XAML markup, compiled at build time.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace NorvaTec.Views.MySpace;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class AppointmentCalendarHeader : DataTemplate
{
    public AppointmentCalendarHeader()
    {
        // Loads that markup into this template.
        InitializeComponent();
    }
}
