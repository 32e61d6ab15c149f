/*
 * Code-behind for a ContentView that only builds its XAML-declared layout.
 */
namespace NorvaTec.Views.WaitingRoom;

public partial class WaitingRoomTimelineView : ContentView
{
	#region Constructor
	public WaitingRoomTimelineView()
	{
		// Must run before any named XAML element is used.
		InitializeComponent();
	}
	#endregion
}
