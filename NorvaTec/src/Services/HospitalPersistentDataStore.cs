/*
 * Caches hospitals keyed by id. At construction they are read from the centers.json entry in
 * secure storage or, when that key is absent, from the copy embedded under NorvaTec.Resources.
 * UpdateLocalDataFromServer fetches /files/centers.json and, only on a non-null reply, overwrites
 * the stored text and re-parses it into Hospitals. GetHospitals and GetHospitalWithId serve from
 * that dictionary without network access.
 */
using System.Collections.Generic;
using System.Text.Json;
using System.Reflection;
using NorvaTec.Services;
using NorvaTec.Classes.Utils;
using NorvaTec.Models;

namespace NorvaTec.Services;

public class HospitalPersistentDataStore 
{
    public Dictionary<string,Hospital>? Hospitals;
    public readonly HTTPClientService http;
    public readonly SecureStorageService secureStorage;

    private string FileName = "centers.json";

    public HospitalPersistentDataStore(HTTPClientService _http,SecureStorageService _secureStorageService)
    {
        this.http = _http;
        this.secureStorage = _secureStorageService;

        this.Hospitals = LoadLocalData();
    }

    public async Task UpdateLocalDataFromServer()
    {
        // A null reply leaves both storage and the current Hospitals unchanged.
        var result = await http.GetContentFromURL("/files/" + FileName);

        if (result != null) 
        {
            this.secureStorage.SetValue(FileName, result, true);
            this.Hospitals = LoadLocalData();
        }
    }

    public Dictionary<string,Hospital>? LoadLocalData()
    {
        string jsonContent = "";
        
        if (secureStorage.HasKey(FileName, true)) 
        { 
            jsonContent = secureStorage.GetValue(FileName, true); 
        } 
        else 
        {
            var assembly = typeof(HospitalPersistentDataStore).GetTypeInfo().Assembly;
            string resourcePath = "NorvaTec.Resources."+FileName;

            using var reader = new StreamReader(assembly.GetManifestResourceStream(resourcePath)!);
            jsonContent = reader.ReadToEnd();
        }

        // The keys of the JSON object become hospital ids, and a JSON null yields a null
        // dictionary.
        return JsonSerializer.Deserialize<Dictionary<string,Hospital>>(jsonContent, JsonDefaults.CaseInsensitive);
    }

    public List<Hospital>? GetHospitals()
    {
        // This is a fresh copy of the values, so changing the list does not alter Hospitals.
        List<Hospital> hospitals = new List<Hospital>();

        foreach (var hospital in this.Hospitals!.Values)
        {
            hospitals.Add(hospital);
        }

        return hospitals;
    }

    public Hospital? GetHospitalWithId(string HospitalId)
    {
        // Unknown ids give null rather than a KeyNotFoundException from the indexer.
        if (!this.Hospitals!.ContainsKey(HospitalId)) 
        {
            return null;
        }

        return this.Hospitals![HospitalId];
    }
}
