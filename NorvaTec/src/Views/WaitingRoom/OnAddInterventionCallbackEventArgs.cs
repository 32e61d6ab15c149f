using System;

namespace NorvaTec.Views.WaitingRoom
{
    /// <summary>
    /// Carries the reference of the waiting room a code has just subscribed to.
    /// </summary>
    public class OnAddInterventionCallbackEventArgs : EventArgs
    {
        public string ReferenceId { get; set; }
    }
}
