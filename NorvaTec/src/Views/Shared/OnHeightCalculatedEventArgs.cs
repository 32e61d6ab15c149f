namespace NorvaTec.Views.Shared
{
    /// <summary>
    /// The height a list item measured for itself, so its list can size to its content.
    /// </summary>
    public class OnHeightCalculatedEventArgs : EventArgs
    {
        public double Height { get; set; }
    }
}
