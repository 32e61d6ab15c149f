/*
 * A MAUI content view whose layout comes entirely from its compiled XAML, with no code-behind
 * logic.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace NorvaTec.Views.EmergenciesWaitingRoom
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EmergenciesWaitingRoomTimelineView : ContentView
    {
        public EmergenciesWaitingRoomTimelineView()
        {
            // Builds the controls declared in the XAML; without this call the view has no content.
            InitializeComponent();
        }
    }
}
