namespace NorvaTec.Models
{
    /// <summary>
    /// What a notification opens.
    /// </summary>
    public enum NotificationType
    {
        NEWS,
        GROUP_OF_PATIENTS,
        NEW_APPOINTMENT,
        CHANGE_APPOINTMENT_DATE,
        CANCELED_APPOINTMENT,
        APPOINTMENT,
        WAITING_ROOM
    }
}
