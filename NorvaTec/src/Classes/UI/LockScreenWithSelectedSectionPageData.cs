/*
 * Plain settable holder of what a lock screen needs: the target section, whether it can be
 * cancelled, two string ids, an unlock callback and a navigation page.
 */
using System;
using NorvaTec.Models;
using NorvaTec.Views;
using Microsoft.Maui.Controls;

namespace NorvaTec.Classes.UI
{
    public class LockScreenWithSelectedSectionPageData
    {
        public SectionIdentificator SectionId { get; set; }
        public bool IsCancelable { get; set; }

        public string AppointmentId { get; set; }
        public string ReferenceId { get; set; }

        public EventHandler<OnUnlockCallbackEventArgs> OnUnlockCallback { get; set; }

        public NavigationPage NavigationPage { get; set; }
    }
}
