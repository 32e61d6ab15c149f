/*
 * Wraps a refresh button and passes each press on as OnRefreshDataRequest, keeping the original
 * event args but making this view the sender.
 */
using Microsoft.Maui.Controls.Xaml;

namespace NorvaTec.Views.WaitingRoom
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WaitingRoomRefreshButtonView : ContentView
    {
        public event EventHandler OnRefreshDataRequest;

        public WaitingRoomRefreshButtonView()
        {
            InitializeComponent();
        }

        private void OnRefreshButtonPressed(object sender, System.EventArgs e)
        {
            OnRefreshDataRequest?.Invoke(this, e);
        }
    }
}
