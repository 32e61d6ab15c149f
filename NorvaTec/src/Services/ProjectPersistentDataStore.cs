/*
 * Loads a dictionary of projects keyed by id from the embedded resource projects.json when
 * constructed, and serves lookups from it. The data is read once and never written back, so
 * changing the projects means changing the resource.
 */
using NorvaTec.Classes.Utils;
using NorvaTec.Models;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json;

namespace NorvaTec.Services
{
    public class ProjectPersistentDataStore
    {
        private string FileName = "projects.json";

        public Dictionary<string, Project> Projects;

        public ProjectPersistentDataStore()
        {
            this.Projects = LoadLocalData();
        }

        public Dictionary<string, Project> LoadLocalData()
        {
            // The assembly containing HospitalPersistentDataStore is used, so the resource must be
            // embedded in that assembly under the NorvaTec.Resources prefix.
            var assembly = typeof(HospitalPersistentDataStore).GetTypeInfo().Assembly;
            // GetManifestResourceStream returns null for a missing resource name, and the
            // StreamReader constructor then throws, so construction fails.
            Stream stream = assembly.GetManifestResourceStream("NorvaTec.Resources." + FileName);
            string text = "";
            using (var reader = new System.IO.StreamReader(stream))
            {
                text = reader.ReadToEnd();
            }

            return JsonSerializer.Deserialize<Dictionary<string, Project>>(text,JsonDefaults.CaseInsensitive);
        }

        public Project GetProjectWithId(string ProjectId)
        {
            // A missing id returns null rather than throwing KeyNotFoundException.
            if (!this.Projects.ContainsKey(ProjectId)) {
                return null;
            }
            return this.Projects[ProjectId];
        }

        public List<Project> GetProjects()
        {
            // Copies the values into a new list, so adding to or removing from it leaves Projects
            // unchanged; the order follows dictionary enumeration.
            List<Project> projects = new List<Project>();
            foreach (KeyValuePair<string, Project> pair in this.Projects)
            {
                projects.Add(pair.Value);
            }
            return projects;
        }
    }
}
