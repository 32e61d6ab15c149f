using NorvaTec.Views.Shared;

namespace NorvaTec.Views.Legal
{
    /// <summary>
    /// The legal notice, a fixed text opened from the settings.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LegalPage : ZenratoContentPage
    {
        public LegalPage()
        {
            InitializeComponent();
        }
    }
}
