using NorvaTec.Views.Shared;

namespace NorvaTec.Views.MySpace;

/// <summary>
/// Tells what the personal area is, from the sign-in form.
/// </summary>
[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class InfoEspaiZenratoPage : ZenratoContentPage
{
    public InfoEspaiZenratoPage()
    {
        Title = "Espai Zenrato";
        InitializeComponent();
    }
}
