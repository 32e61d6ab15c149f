/*
 * Tells listeners which patient became active and whether that patient's data must be reloaded.
 */
namespace NorvaTec.Classes.UI
{
    public class ChangeActivePatientEventArgs : EventArgs
    {
        public string PatientId { get; set; }
        public bool NeedReloadData { get; set; }
    }
}
