/*
 * MAUI content view whose layout is declared in its paired XAML, compiled at build time.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace NorvaTec.Views.MySpace
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QmaticTicketItemView : ContentView
    {
        public QmaticTicketItemView()
        {
            // Builds the XAML-declared elements; they do not exist before this call returns.
            InitializeComponent();
        }
    }
}
