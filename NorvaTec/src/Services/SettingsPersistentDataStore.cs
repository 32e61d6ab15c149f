/*
 * Reads the app settings once, at construction, from the embedded resource settings.json into a
 * single Settings object; nothing is written back.
 */
using NorvaTec.Classes.Utils;
using NorvaTec.Models;
using System.IO;
using System.Reflection;
using System.Text.Json;

namespace NorvaTec.Services
{
    public class SettingsPersistentDataStore
    {
        private string FileName = "settings.json";

        public Settings Settings;

        public SettingsPersistentDataStore()
        {
            this.Settings = LoadLocalData();
        }

        public Settings LoadLocalData()
        {
            // The resource must sit in the same assembly as HospitalPersistentDataStore, under the
            // NorvaTec.Resources prefix.
            var assembly = typeof(HospitalPersistentDataStore).GetTypeInfo().Assembly;
            // A missing resource yields a null stream, and the StreamReader constructor then
            // throws, so construction fails.
            Stream stream = assembly.GetManifestResourceStream("NorvaTec.Resources." + FileName);
            string text = "";
            using (var reader = new System.IO.StreamReader(stream))
            {
                text = reader.ReadToEnd();
            }

            return JsonSerializer.Deserialize<Settings>(text,JsonDefaults.CaseInsensitive);
        }
    }
}
