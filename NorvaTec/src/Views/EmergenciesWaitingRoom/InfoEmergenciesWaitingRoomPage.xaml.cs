using NorvaTec.Views.Shared;

namespace NorvaTec.Views.EmergenciesWaitingRoom;

/// <summary>
/// Explains what the emergencies waiting room shows and how to enter it.
/// </summary>
public partial class InfoEmergenciesWaitingRoomPage : ZenratoContentPage
{
    public InfoEmergenciesWaitingRoomPage()
    {
        InitializeComponent();
        NavigationPage.SetBackButtonTitle(this, "");
        Title = "Sala d'espera d'urgències";
    }
}
