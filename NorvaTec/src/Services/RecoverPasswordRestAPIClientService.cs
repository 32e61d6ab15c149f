/*
 * Sends three JSON POSTs under the recoverPassword route and reads each reply as a
 * DefaultResponse, matching property names case-insensitively. Each request model is serialized
 * with default options. The class holds no state beyond the shared HTTP client, so it does not
 * check the order in which callers make these calls.
 */
using NorvaTec.Classes.Utils;
using NorvaTec.Models;
using System;
using System.Text.Json;
using System.Threading.Tasks;
using System.Web;

namespace NorvaTec.Services
{
    /// <summary>
    /// Each call returns null when the post yields no result.
    /// </summary>
    public class RecoverPasswordRestAPIClientService
    {
        public readonly HTTPClientService http;

        public RecoverPasswordRestAPIClientService(HTTPClientService _http)
        {
            http = _http;
        }

        public async Task<DefaultResponse> RequestRecoverPassword(RecoverPasswordRequest request)
        {
            string content = JsonSerializer.Serialize(request);
            // The device id is URL-encoded so that reserved characters keep it a single path
            // segment.
            string result = await http.PostContentToURL("/recoverPassword/" + HttpUtility.UrlEncode(App.deviceId) + "/requestChangePassword", content);
            // An empty body passes this check and reaches the deserializer.
            if (result == null) { return null; }
            return JsonSerializer.Deserialize<DefaultResponse>(result, JsonDefaults.CaseInsensitive);
        }

		public async Task<DefaultResponse> ValidateRecoverPasswordRequest(ValidateRecoverPasswordRequest request)
		{
			string content = JsonSerializer.Serialize(request);
			string result = await http.PostContentToURL("/recoverPassword/" + HttpUtility.UrlEncode(App.deviceId) + "/validateChangePasswordRequest", content);
			if (result == null) { return null; }
			return JsonSerializer.Deserialize<DefaultResponse>(result, JsonDefaults.CaseInsensitive);
		}

		/// <summary>
		/// Unlike the other two calls, this path carries no device id.
		/// </summary>
		public async Task<DefaultResponse> UpdatePasswordRequest(UpdatePasswordRequest request)
		{
			string content = JsonSerializer.Serialize(request);
			string result = await http.PostContentToURL("/recoverPassword/updatePassword", content);
			if (result == null) { return null; }
			return JsonSerializer.Deserialize<DefaultResponse>(result, JsonDefaults.CaseInsensitive);
		}

	}
}
