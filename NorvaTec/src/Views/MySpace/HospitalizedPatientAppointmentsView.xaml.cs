/*
 * Hosts the appointments tab. It builds a HospitalizedPatientAppointmentsViewModel from the
 * service, this view and the patient id, and sets it as binding context before
 * InitializeComponent, so the XAML bindings resolve against it from the start.
 */
using Microsoft.Maui.Controls;
using NorvaTec.Services;
using NorvaTec.ViewModels.MySpace;

namespace NorvaTec.Views.MySpace
{
    /// <summary>
    /// The appointments tab of the hospitalized patient page.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HospitalizedPatientAppointmentsView : ContentView
    {
        private readonly HospitalizedPatientRestAPIClientService hospitalizedPatientRestAPIClientService;

        /// <summary>
        /// Public so HospitalizedPatientPage can run LoadAppointmentsCommand whenever this tab is
        /// shown.
        /// </summary>
        public HospitalizedPatientAppointmentsViewModel viewModel;

        public HospitalizedPatientAppointmentsView(HospitalizedPatientRestAPIClientService _hospitalizedPatientRestAPIClientService,
                                                   HospitalizedPatientPage _delegatePage,
                                                   string patientId)
        {
            this.hospitalizedPatientRestAPIClientService = _hospitalizedPatientRestAPIClientService;

            this.BindingContext = this.viewModel = new HospitalizedPatientAppointmentsViewModel(
                this.hospitalizedPatientRestAPIClientService,
                this,
                patientId);

            InitializeComponent();
        }
    }
}
