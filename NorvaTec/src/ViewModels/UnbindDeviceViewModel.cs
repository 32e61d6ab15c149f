using System.Threading.Tasks;

using NorvaTec.Classes.Utils;
using NorvaTec.Models;
using NorvaTec.Services;

namespace NorvaTec.ViewModels
{
    /// <summary>
    /// Unbinds this device from the signed-in user and signs out on the device.
    /// </summary>
    public class UnbindDeviceViewModel : BaseViewModel
    {
        readonly DeviceRestAPIClientService deviceRestAPIClientService;
        readonly SecureStorageService secureStorageService;

        public UnbindDeviceViewModel(DeviceRestAPIClientService _deviceRestAPIClientService, SecureStorageService _secureStorageService)
        {
            deviceRestAPIClientService = _deviceRestAPIClientService;
            secureStorageService = _secureStorageService;
        }

        /// <summary>
        /// Returns whether the server unbound the device; only then is the session removed here.
        /// </summary>
        public async Task<bool> UnbindDevice()
        {
            Dialog.ShowLoading("Enviant sol·licitud");
            DefaultResponse response = await deviceRestAPIClientService.RequestUnbindDevice(App.deviceId);
            Dialog.HideLoading();

            if (response == null || !response.Valid)
            {
                await Dialog.AlertAsync("No s'ha pogut realitzar la operació. Disculpeu les molèsties.", "Error");
                return false;
            }

            LocalSignOut();
            return true;
        }

        /// <summary>
        /// Removes the token, the user id and name, the PIN, the patients and their rights, the lock
        /// flag and the notifications shown, so the app is as before signing in; the side menu is
        /// rebuilt.
        /// </summary>
        void LocalSignOut()
        {
            deviceRestAPIClientService.http.LocalLogout();
            secureStorageService.DeleteKey("username");
            secureStorageService.DeleteKey("pin");
            secureStorageService.DeleteKey("main_patient");
            secureStorageService.DeleteKey("active_patient");
            secureStorageService.DeleteKey("active_patient_can_choose_menu");
            secureStorageService.DeleteKey("active_patient_can_enter_waiting_room");
            secureStorageService.DeleteKey("active_patient_can_confirm_appointments");
            secureStorageService.DeleteKey("active_patient_can_see_waiting_list");
            secureStorageService.DeleteKey("active_patient_is_hospitalized");
            secureStorageService.DeleteKey("active_patient_is_emergencies_patient");
            secureStorageService.DeleteKey("locked");
            ServiceHelper.Get<NotificationsClientService>().Clear();

            MessagingCenter.Instance.Send(this, "ReloadSideMenu");
        }
    }
}
