using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace NorvaTec.Views.MySpace
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PatientItemView : ContentView
    {
        /// <summary>
        /// Shows the patient it gets as binding context from the patients list.
        /// </summary>
        public PatientItemView()
        {
            InitializeComponent();
        }
    }
}
