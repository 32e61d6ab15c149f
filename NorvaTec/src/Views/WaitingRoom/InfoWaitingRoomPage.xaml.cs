using NorvaTec.Views.Shared;

namespace NorvaTec.Views.WaitingRoom;

/// <summary>
/// Explains what the surgery waiting room shows and how to enter it.
/// </summary>
public partial class InfoWaitingRoomPage : ZenratoContentPage
{
    public InfoWaitingRoomPage()
    {
        InitializeComponent();
        NavigationPage.SetBackButtonTitle(this, "");
        Title = "Sala d'espera de quiròfan";
    }
}
