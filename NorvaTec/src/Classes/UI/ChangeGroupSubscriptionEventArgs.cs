/*
 * Describes a requested subscription change for one group, plus the callback that receives the
 * user's confirmation.
 */
using System;

namespace NorvaTec.Classes.UI
{
    public class ChangeGroupSubscriptionEventArgs : EventArgs
    {
        public string GroupId { get; set; }
        public bool Subscribe { get; set; }
        public EventHandler ConfirmationCallback { get; set; }
    }
}
