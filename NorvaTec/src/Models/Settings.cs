namespace NorvaTec.Models
{
    /// <summary>
    /// The app's settings.json.
    /// </summary>
    public class Settings
    {
        /// <summary>
        /// Image file of the small logo shown on top of some pages.
        /// </summary>
        public const string SMALL_LOGO_NAME = "logo_zenrato_small";
    }
}
