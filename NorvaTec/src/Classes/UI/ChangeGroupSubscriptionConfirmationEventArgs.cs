/*
 * Carries the user's answer to a subscription change; a true Confirm value lets the change take
 * effect.
 */
using System;

namespace NorvaTec.Classes.UI
{
    public class ChangeGroupSubscriptionConfirmationEventArgs: EventArgs
    {
        public bool Confirm { get; set; }
    }
}
