/*
 * Holds patient groups keyed by id, loaded at construction from secure storage or, when nothing is
 * stored, from the embedded groups.json resource. UpdateLocalDataFromServer downloads
 * /files/groups.json, saves the raw text under the same key and reloads Groups from storage.
 * Lookups read only the in-memory dictionary, so they reflect the last successful load.
 */
using System.Collections.Generic;
using System.Text.Json;
using NorvaTec.Classes.Utils;
using NorvaTec.Models;
using System.Reflection;

namespace NorvaTec.Services;


public class GroupsPersistentDataStore 
{
    public Dictionary<string,PatientsGroup>? Groups;
    public readonly HTTPClientService http;
    public readonly SecureStorageService secureStorage;

    private string FileName = "groups.json";

    public GroupsPersistentDataStore(HTTPClientService _http,SecureStorageService _secureStorageService)
    {
        this.http = _http;
        this.secureStorage = _secureStorageService;

        this.Groups = LoadLocalData();
    }

    public async Task UpdateLocalDataFromServer()
    {
        var result = await http.GetContentFromURL("/files/" + FileName);

        if (result != null) 
        {
            secureStorage.SetValue(FileName, result, true);
            this.Groups = LoadLocalData();
        }
    }

    public Dictionary<string,PatientsGroup>? LoadLocalData()
    {
        string jsonContent = "";
        
        if (secureStorage.HasKey(FileName, true)) 
        { 
            jsonContent = secureStorage.GetValue(FileName, true); 
        } 
        else 
        {
            var assembly = typeof(GroupsPersistentDataStore).GetTypeInfo().Assembly;
            string resourcePath = "NorvaTec.Resources."+FileName;

            using var reader = new StreamReader(assembly.GetManifestResourceStream(resourcePath)!);
            jsonContent = reader.ReadToEnd();
        }

        // Unlike the emergencies store, a JSON null result is returned as is, which leaves Groups
        // null.
        return JsonSerializer.Deserialize<Dictionary<string,PatientsGroup>>(jsonContent, JsonDefaults.CaseInsensitive);
    }

    public List<PatientsGroup>? GetGroupsOfPatients()
    {
        // A new list is built on each call, in the dictionary's enumeration order, so callers can
        // change it without touching Groups.
        List<PatientsGroup> groups = new List<PatientsGroup>();

        foreach (var group in this.Groups!.Values)
        {
            groups.Add(group);
        }

        return groups;
    }

    public PatientsGroup? GetGroupWithId(string GroupId)
    {
        // The key check returns null for an unknown id instead of letting the indexer throw
        // KeyNotFoundException.
        if (!this.Groups!.ContainsKey(GroupId)) 
        {
            return null;
        }

        return this.Groups![GroupId];
    }
}
