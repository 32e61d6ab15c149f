using System;

namespace NorvaTec.Views.WaitingRoom
{
    /// <summary>
    /// Carries the reference of the waiting-room subscription a user picked.
    /// </summary>
    public class ChangeSelectedPatientEventArgs : EventArgs
    {
        public string ReferenceId { get; set; }
    }
}
