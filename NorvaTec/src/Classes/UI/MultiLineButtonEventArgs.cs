namespace NorvaTec.Classes.UI
{
    /// <summary>
    /// Carries the value of the button that was pressed.
    /// </summary>
    public class MultiLineButtonEventArgs : EventArgs
    {
        public object value { get; set; }
    }
}
