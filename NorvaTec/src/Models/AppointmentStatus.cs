using System.Text.Json.Serialization;

namespace NorvaTec.Models
{
    /// <summary>
    /// Read from the API by name ("PENDING") or by number.
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public enum AppointmentStatus
    {
        PENDING,
        CONFIRMED,
        PROCESSING_DATE_CHANGE,
        PROCESSING_CANCELATION,
        QMATIC_CONFIRMED,
        QMATIC_NOT_CONFIRMED
    }
}
