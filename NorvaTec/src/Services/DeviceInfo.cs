// Inside NorvaTec.Services the name DeviceInfo is this class; every other file that imports
// NorvaTec.Services and reads MAUI's DeviceInfo.Platform keeps getting MAUI's class through this
// alias (an alias comes before the imported namespaces, so the name is not ambiguous there).
global using DeviceInfo = Microsoft.Maui.Devices.DeviceInfo;

namespace NorvaTec.Services
{
    /// <summary>
    /// What the device tells the server about itself. It lives in NorvaTec.Services because in
    /// NorvaTec.Models its name would clash with MAUI's DeviceInfo.
    /// </summary>
    public class DeviceInfo
    {
        /// <summary>
        /// The app's device id (App.deviceId).
        /// </summary>
        public string Uuid { get; set; }
        public string Platform { get; set; }
        public string Model { get; set; }
        public string Manufacturer { get; set; }
        public string Version { get; set; }
        public string Name { get; set; }
    }
}
