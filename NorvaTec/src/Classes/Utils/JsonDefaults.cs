using System.Text.Json;

namespace NorvaTec.Classes.Utils
{
    /// <summary>
    /// The options every API answer and stored value is read with.
    /// </summary>
    public static class JsonDefaults
    {
        public static readonly JsonSerializerOptions CaseInsensitive = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true
        };
    }
}
