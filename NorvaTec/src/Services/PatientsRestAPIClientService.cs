/*
 * Calls the patient endpoints of the REST API and turns the JSON replies into model objects; each
 * path is built from the URL-encoded App.deviceId. GET methods treat a null or empty reply as no
 * result, while POST methods do so only for a null one. GetPatients also caches the selected
 * patient in secure storage under "active_patient". GetAssistenceStatus stores its outcome in
 * tramitsDisponibles instead of returning it.
 */
using NorvaTec.Classes.Utils;
using NorvaTec.Models;
using System;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using System.Web;

namespace NorvaTec.Services
{
    public class PatientsRestAPIClientService
    {
        public readonly HTTPClientService http;
		public readonly SecureStorageService secureStorageService;

		/// <summary>
		/// Starts at 0 and becomes null after GetAssistenceStatus gets an empty reply, a null
		/// response or one that is not Valid.
		/// </summary>
		public uint? tramitsDisponibles { set; get; } = 0;

		public PatientsRestAPIClientService(HTTPClientService _http, SecureStorageService _secureStorageService)
        {
            http = _http;
			secureStorageService = _secureStorageService;
		}

		public async Task<Patient> GetActivePatient()
		{
			string result = await http.GetContentFromURL("/patient/" + HttpUtility.UrlEncode(App.deviceId) + "/patients"); if (String.IsNullOrEmpty(result)) { return null; }
			PatientsResponse response = JsonSerializer.Deserialize<PatientsResponse>(result, JsonDefaults.CaseInsensitive);

			// Returns the first patient with IsSelected set, or null if none is; unlike
			// GetPatients, nothing is written to storage.
			return response.Patients.FirstOrDefault(f => f.IsSelected);
		}

		public async Task<PatientsResponse> GetPatients()
        {
            string result = await http.GetContentFromURL("/patient/" + HttpUtility.UrlEncode(App.deviceId) + "/patients"); if (String.IsNullOrEmpty(result)) { return null; }
            PatientsResponse response = JsonSerializer.Deserialize<PatientsResponse>(result, JsonDefaults.CaseInsensitive);

			Patient activePatient = response.Patients.FirstOrDefault(f => f.IsSelected);
			// With no selected patient, the earlier "active_patient" value is kept, not cleared.
			if(activePatient != null)
			{
				secureStorageService.SetValue("active_patient", JsonSerializer.Serialize(activePatient));
			}
			return response;
        }

		public async Task<DefaultResponse> RequestUnsubscribePatient(PatientUnsubscribeRequest requestInfo)
		{
			string content = JsonSerializer.Serialize(requestInfo);
			string result = await http.PostContentToURL("/patient/" + HttpUtility.UrlEncode(App.deviceId) + "/unsubscribe", content);
			// Only a null reply returns null here; otherwise the deserialized DefaultResponse is
			// passed back as is.
			if(result == null) { return null; }
			return JsonSerializer.Deserialize<DefaultResponse>(result, JsonDefaults.CaseInsensitive);
		}

		public async Task<DefaultResponse> SelectActivePatient(SelectPatientRequest requestInfo)
		{
			string content = JsonSerializer.Serialize(requestInfo);
			string result = await http.PostContentToURL("/patient/" + HttpUtility.UrlEncode(App.deviceId) + "/select", content);
			if (result == null) { return null; }
			return JsonSerializer.Deserialize<DefaultResponse>(result, JsonDefaults.CaseInsensitive);
		}

		public async Task GetAssistenceStatus()
		{
			string result = await http.GetContentFromURL("/patient/" + HttpUtility.UrlEncode(App.deviceId) + "/assistencestatus");
			if (!String.IsNullOrEmpty(result))
			{
				AssistenceStatusResponse response = JsonSerializer.Deserialize<AssistenceStatusResponse>(result, JsonDefaults.CaseInsensitive);
				// A Valid reply copies its options value, so options 3 gives 3, while Valid false
				// gives null.
				tramitsDisponibles = (response == null || !response.Valid) ? null : response.options;
			}
			else
			{
				tramitsDisponibles = null;
			}
		}

		public async Task<ServiceEndpointResponse> GetChooseMenuServiceEndpoint()
		{
			string result = await http.GetContentFromURL("/patient/" + HttpUtility.UrlEncode(App.deviceId) + "/choosemenuservice");
			if(!String.IsNullOrEmpty(result))
			{
				return JsonSerializer.Deserialize<ServiceEndpointResponse>(result, JsonDefaults.CaseInsensitive);
			} else
			{
				return null;
			}
		}
	}
}
