using NorvaTec.ViewModels;
using NorvaTec.Views.Shared;

namespace NorvaTec.Views.MySpace;

/// <summary>
/// Tells what La Meva Salut is; opened from the side menu through the personal area.
/// </summary>
[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class InfoLaMevaSalutPage : ZenratoContentPage
{
    public InfoLaMevaSalutPage()
    {
        Title = "La Meva Salut";
        InitializeComponent();

        BindingContext = new MyHealthViewModel();
    }
}
