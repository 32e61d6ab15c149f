/*
 * Turns a tap on a waiting-room row into an OnChangeSelectedPatient event that carries the row
 * subscription's Reference.
 */
using NorvaTec.Models;
using Microsoft.Maui.Controls.Xaml;

namespace NorvaTec.Views.WaitingRoom;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class WaitingRoomPatientItemView : ContentView
{
    public event EventHandler<ChangeSelectedPatientEventArgs> OnChangeSelectedPatient;

    /// <summary>
    /// BindingContext is the WaitingRoomSubscription the list row shows.
    /// </summary>
    public WaitingRoomPatientItemView()
    {
        InitializeComponent();
    }

    private void OnPatientButtonPressed(object sender, EventArgs e)
    {
        // BindingContext must be a WaitingRoomSubscription or the cast throws. When nothing
        // listens, no event is raised.
        var subscription = (WaitingRoomSubscription)BindingContext;
        OnChangeSelectedPatient?.Invoke(this, new ChangeSelectedPatientEventArgs { ReferenceId = subscription.Reference });
    }
}
