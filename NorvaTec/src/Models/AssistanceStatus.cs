namespace NorvaTec.Models
{
    /// <summary>
    /// What the active patient may do, read from the options bits.
    /// </summary>
    public class AssistanceStatus
    {
        public bool CanChooseMenu { get; set; }
        public bool CanEnterWaitingRoom { get; set; }
        public bool CanConfirmAppointments { get; set; }
    }
}
