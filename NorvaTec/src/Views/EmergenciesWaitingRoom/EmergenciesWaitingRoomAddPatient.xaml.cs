/*
 * Forwards the add-intervention button press to any subscriber of OnAddInterventionRequest, with
 * this view as sender and the button's own event args.
 */
using NorvaTec.Classes.Utils;
using NorvaTec.Services;
using NorvaTec.Views.Shared;

namespace NorvaTec.Views.EmergenciesWaitingRoom;

public partial class EmergenciesWaitingRoomAddPatientView : ContentView
{
    public event EventHandler OnAddInterventionRequest;

    public EmergenciesWaitingRoomAddPatientView()
    {
        InitializeComponent();
    }

    void OnAddInterventionButtonPressed(object obj, EventArgs args)
    {
        OnAddInterventionRequest?.Invoke(this, args);
    }
}
