/*
 * Loads an admitted patient's appointments for PatientId and shows either the list or a
 * no-appointments message. Each load first clears the list and both flags, then shows a loading
 * dialog and asks the hospitalized patient service. It fills Appointments and sets one of the two
 * flags. On a failed answer it shows an alert and leaves both flags false. An exception ends the
 * load quietly, with both flags false, and the finally block hides the dialog.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using NorvaTec.Models;
using NorvaTec.Services;
using NorvaTec.Views.MySpace;

namespace NorvaTec.ViewModels.MySpace
{
    /// <summary>
    /// Lists the admitted patient's coming appointments and toggles between the list and an
    /// empty-state message.
    /// </summary>
    public class HospitalizedPatientAppointmentsViewModel : BaseViewModel
    {
        private readonly HospitalizedPatientRestAPIClientService hospitalizedPatientRestAPIClientService;

        /// <summary>
        /// A public field, read on every load, so changing it makes the next load fetch another
        /// patient.
        /// </summary>
        public string PatientId;

        HospitalizedPatientAppointmentsView ViewDelegate;

        private ObservableCollection<Appointment> _appointments;
        public ObservableCollection<Appointment> Appointments { get => _appointments; set => SetProperty(ref _appointments, value); }

        private bool _showNoAppointmentsMsg;
        public bool ShowNoAppointmentsMsg { get => _showNoAppointmentsMsg;
            set => SetProperty(ref _showNoAppointmentsMsg, value); }

        private bool _showContentContainer;
        public bool ShowContentContainer { get => _showContentContainer;
            set => SetProperty(ref _showContentContainer, value); }

        public Command LoadAppointmentsCommand { get; set; }

        public HospitalizedPatientAppointmentsViewModel(HospitalizedPatientRestAPIClientService _hospitalizedPatientRestAPIClientService,
                                                        HospitalizedPatientAppointmentsView viewDelegate, string patientId)
        {
            hospitalizedPatientRestAPIClientService = _hospitalizedPatientRestAPIClientService;
            ViewDelegate = viewDelegate;
            PatientId = patientId;

            // ShowContentContainer starts false by default, so nothing shows before the first
            // load.
            ShowNoAppointmentsMsg = false;
            Appointments = new ObservableCollection<Appointment>();
            LoadAppointmentsCommand = new Command(async () => await ExecuteLoadAppointmentsCommand());
        }

        /// <summary>
        /// Both flags false and an empty list means neither the list nor the message is shown.
        /// </summary>
        public void CleanData()
        {
            ShowContentContainer = false;
            Appointments.Clear();
            ShowNoAppointmentsMsg = false;
        }

        /// <summary>
        /// Errors are swallowed; the finally block always hides the loading dialog.
        /// </summary>
        public async Task ExecuteLoadAppointmentsCommand()
        {
            try
            {
                // Clearing first keeps the previous patient's appointments off screen while the
                // new ones load.
                CleanData();

                // The loading dialog is shown on the main thread.
                Microsoft.Maui.Controls.Application.Current.Dispatcher.Dispatch(() =>
                {
                    Dialog.ShowLoading("Carregant");
                });

                HospitalizedPatientAppointmentsResponse appointmentsResponse = await getHospitalizedPatientAppointments();

                string errorMsg = "No s'han pogut carregar les cites, provi-ho més tard.";
                // Null covers no answer from the service; Valid false is an answer that reports
                // failure.
                if (appointmentsResponse == null || !appointmentsResponse.Valid)
                {
                    Dialog.HideLoading();
                    Dialog.Alert(errorMsg);
                    return;
                }

                List<Appointment> appointmentsResult = appointmentsResponse.Appointments;

                // Exactly one of the list and the no-appointments message ends up shown.
                if (appointmentsResult.Count == 0)
                {
                    // ShowContentContainer is set again here, although CleanData already cleared
                    // it.
                    ShowNoAppointmentsMsg = true;
                    ShowContentContainer = false;
                }
                else
                {
                    // Adds each appointment in the order the service returned them; each Add
                    // updates the bound list.
                    appointmentsResult.ForEach(Appointments.Add);
                    ShowContentContainer = true;
                }

                // The dialog is hidden here and again in finally, so every path ends with it
                // hidden.
                Dialog.HideLoading();
            }
            catch (Exception ex)
            {
            }
            finally
            {
                Dialog.HideLoading();
            }
        }

        /// <summary>
        /// Reads PatientId when it is called, not when the view model is built.
        /// </summary>
        public async Task<HospitalizedPatientAppointmentsResponse> getHospitalizedPatientAppointments()
        {
            return await hospitalizedPatientRestAPIClientService.GetHospitalizedPatientAppointments(PatientId);
        }
    }
}
