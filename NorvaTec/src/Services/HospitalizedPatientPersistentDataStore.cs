/*
 * Caches a HospitalizedPatientInfo built from hospitalizedPatient.json. The JSON comes from secure
 * storage when present and otherwise from the embedded resource of that name. The constructor
 * loads it once, and UpdateLocalDataFromServer replaces the stored JSON with the server copy from
 * /files/ and reloads. GetHospitalizedPatient returns the cached object without reading storage
 * again.
 */
using System.Text.Json;
using NorvaTec.Classes.Utils;
using NorvaTec.Models;
using System.Reflection;

namespace NorvaTec.Services;

 
public class HospitalizedPatientPersistentDataStore 
{
    public HospitalizedPatientInfo? HospitalizedPatient;
    public readonly HTTPClientService http;
    public readonly SecureStorageService secureStorage;

    private string FileName = "hospitalizedPatient.json";

    public HospitalizedPatientPersistentDataStore(HTTPClientService _http, SecureStorageService _secureStorageService)
    {
        this.http = _http;
        this.secureStorage = _secureStorageService;
        this.HospitalizedPatient = this.LoadLocalData();
    }

    public async Task UpdateLocalDataFromServer()
    {
        var result = await http.GetContentFromURL("/files/" + FileName);

        if (result != null) 
        {
            // The text is written before the reload so that the reload reads it, using the same
            // true flag as HasKey and GetValue.
            secureStorage.SetValue(FileName, result, true);
            this.HospitalizedPatient = this.LoadLocalData();
        }
    }

    public HospitalizedPatientInfo? LoadLocalData()
    {
        string jsonContent = "";
        
        if (secureStorage.HasKey(FileName, true)) 
        { 
            jsonContent = secureStorage.GetValue(FileName, true);
        }
        else 
        {
            var assembly = typeof(HospitalizedPatientPersistentDataStore).GetTypeInfo().Assembly;
            string resourcePath = "NorvaTec.Resources."+FileName;

            using var reader = new StreamReader(assembly.GetManifestResourceStream(resourcePath)!);
            jsonContent = reader.ReadToEnd();
        }
        // Unlike the emergencies store, a JSON null is passed through here, so HospitalizedPatient
        // can be null.
        var result = JsonSerializer.Deserialize<HospitalizedPatientInfo>(jsonContent, JsonDefaults.CaseInsensitive); 


        return result;
    }

    public HospitalizedPatientInfo? GetHospitalizedPatient()
    {
        return this.HospitalizedPatient;
    }
}
