namespace NorvaTec.Views.Contribute;

/// <summary>
/// The "FEU UNA DONACIÓ" tab of the contribute page, which shows its Content.
/// </summary>
[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class DonationsView : ContentView
{
    public DonationsView()
    {
        InitializeComponent();
    }
}
