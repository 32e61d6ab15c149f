using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows.Input;
using NorvaTec.Classes.Utils;
using NorvaTec.Models;
using NorvaTec.Services;
using NorvaTec.Views.MySpace;
using Microsoft.Maui.Controls;

namespace NorvaTec.ViewModels
{
    /// <summary>
    /// Signs in with username and password, then keeps what the rest of the app reads about the
    /// user: the encrypted username, the main and active patient and the active patient's rights.
    /// </summary>
    public class SignInViewModel : BaseViewModel
    {
        readonly AuthRestAPIClientService authRestAPIClientService;
        readonly PatientsRestAPIClientService patientsRestAPIClientService;
        readonly SecureStorageService secureStorageService;
        SignInView ContentViewDelegate;

        string username = string.Empty;
        public string Username { get => username; set => SetProperty(ref username, value); }

        string password = string.Empty;
        public string Password { get => password; set => SetProperty(ref password, value); }

        public ICommand SendCredentials { get; private set; }

        public SignInViewModel(AuthRestAPIClientService _authRestAPIClientService, PatientsRestAPIClientService _patientsRestAPIClientService, SignInView contentViewDelegate)
        {
            authRestAPIClientService = _authRestAPIClientService;
            patientsRestAPIClientService = _patientsRestAPIClientService;
            secureStorageService = _patientsRestAPIClientService.secureStorageService;
            ContentViewDelegate = contentViewDelegate;

            SendCredentials = new Command(async () => await SignIn());
        }

        /// <summary>
        /// The view showed the loading dialog and set IsValidatingCredentials before running the
        /// command; both are undone here on every path, before the error or the PIN setup shows.
        /// </summary>
        async Task SignIn()
        {
            string errorMessage;
            try
            {
                errorMessage = await AuthenticateAndSaveUser();
            }
            finally
            {
                Dialog.HideLoading();
                ContentViewDelegate.IsValidatingCredentials = false;
            }

            if (errorMessage != null)
            {
                await Dialog.AlertAsync(errorMessage, "Error", "Continuar");
            }
            else
            {
                ContentViewDelegate.ShowSetupPINView();
            }
        }

        /// <summary>
        /// Returns the message to show when the sign-in fails, null when it succeeds.
        /// </summary>
        async Task<string> AuthenticateAndSaveUser()
        {
            // A valid answer keeps the token and the user id ("jwt", "uid").
            AuthResponse authResponse = await authRestAPIClientService.Authenticate(new AuthRequest { Username = Username, Password = Password });
            if (authResponse == null || !authResponse.Valid)
            {
                return "Les credencials introduïdes no són vàlides.";
            }

            PatientsResponse patientsResponse = await patientsRestAPIClientService.GetPatients();
            if (patientsResponse == null || !patientsResponse.Valid || patientsResponse.Patients.Count == 0)
            {
                return "No s'han pogut carregar els pacients, provi-ho més tard.";
            }

            secureStorageService.SetValue("username", ZenratoCrypto.Encrypt(Username, "<ENCRYPTION_KEY>"));

            // The account holder comes first in the list; the active patient is the one the server
            // has selected for this device, else the holder.
            Patient mainPatient = patientsResponse.Patients[0];
            Patient activePatient = patientsResponse.Patients.FirstOrDefault(p => p.IsSelected) ?? mainPatient;
            secureStorageService.SetValue("main_patient", JsonSerializer.Serialize(mainPatient));
            secureStorageService.SetValue("active_patient", JsonSerializer.Serialize(activePatient));

            await patientsRestAPIClientService.GetAssistenceStatus();
            SaveActivePatientRights(patientsRestAPIClientService.tramitsDisponibles ?? 0);
            return null;
        }

        /// <summary>
        /// Same bits as the tràmits menu: choose menu needs bits 0 and 16, waiting room bit 19,
        /// confirm appointments bit 18, waiting list bit 4, emergencies patient bit 1 and
        /// hospitalized bit 0. Rights that could not be fetched are all stored as "false".
        /// </summary>
        void SaveActivePatientRights(uint options)
        {
            secureStorageService.SetValue("active_patient_can_choose_menu", (options & 0x01) == 0x01 && (options >> 16 & 0x1) == 0x1 ? "true" : "false");
            secureStorageService.SetValue("active_patient_can_enter_waiting_room", (options >> 19 & 0x1) == 0x1 ? "true" : "false");
            secureStorageService.SetValue("active_patient_can_confirm_appointments", (options >> 18 & 0x1) == 0x1 ? "true" : "false");
            secureStorageService.SetValue("active_patient_can_see_waiting_list", (options & 0x10) == 0x10 ? "true" : "false");
            secureStorageService.SetValue("active_patient_is_emergencies_patient", (options & 0x02) != 0x00 ? "true" : "false");
            secureStorageService.SetValue("active_patient_is_hospitalized", (options & 0x01) == 0x01 ? "true" : "false");
        }
    }
}
