/*
 * Keeps an EmergenciesPatientInfo in memory. It is backed by a copy in SecureStorageService and,
 * when no copy is stored, by a JSON file embedded in the assembly. The constructor loads it once.
 * UpdateLocalDataFromServer fetches the same file name from /files/, stores the raw text, then
 * reloads from storage so memory and storage agree.
 */
using System.Text.Json;
using NorvaTec.Classes.Utils;
using NorvaTec.Models;
using System.Reflection;

namespace NorvaTec.Services;

 
public class EmergenciesPatientPersistentDataStore 
{
    public EmergenciesPatientInfo? EmergenciesPatient;
    public readonly HTTPClientService http;
    private readonly SecureStorageService secureStorage;

    /// <summary>
    /// Serves as the secure storage key, the name under /files/ on the server and the resource name
    /// under NorvaTec.Resources.
    /// </summary>
    private string FileName = "emergenciesPatient.json";

    public EmergenciesPatientPersistentDataStore(HTTPClientService _http, SecureStorageService _secureStorageService)
    {
        this.http = _http;
        this.secureStorage = _secureStorageService;
        this.EmergenciesPatient = this.LoadLocalData();
    }

    public async Task UpdateLocalDataFromServer()
    {
        var result = await http.GetContentFromURL("/files/" + FileName);

        if (result != null) 
        {
            // Storing first means the reload below parses exactly the downloaded text; a null
            // reply changes nothing.
            secureStorage.SetValue(FileName, result, true);
            this.EmergenciesPatient = this.LoadLocalData();
        }
    }

    public EmergenciesPatientInfo LoadLocalData()
    {
        string jsonContent = "";
        
        // Without a stored copy, the bundled default under NorvaTec.Resources is read instead.
        if (secureStorage.HasKey(FileName, true)) 
        { 
            jsonContent = secureStorage.GetValue(FileName, true);
        }
        else 
        {
            var assembly = typeof(EmergenciesPatientPersistentDataStore).GetTypeInfo().Assembly;
            string resourcePath = "NorvaTec.Resources."+FileName;

            using var reader = new StreamReader(assembly.GetManifestResourceStream(resourcePath)!);
            jsonContent = reader.ReadToEnd();
        }

        var result = JsonSerializer.Deserialize<EmergenciesPatientInfo>(jsonContent, JsonDefaults.CaseInsensitive); 

        // A body of JSON null deserializes to null, which is replaced here by an empty
        // EmergenciesPatientInfo.
        return result is null ? new EmergenciesPatientInfo() : result;
    }

    public EmergenciesPatientInfo? GetEmergenciesPatient()
    {
        return this.EmergenciesPatient;
    }
}
