namespace NorvaTec;

public partial class App : Application
{
    private static string _deviceId;

    public App()
    {
        InitializeComponent();
    }

    /// <summary>
    /// The device's id: made on the first start and kept for the install.
    /// </summary>
    public static string deviceId
    {
        get
        {
            if (_deviceId == null)
            {
                _deviceId = Preferences.Default.Get("device_id", (string)null);
                if (_deviceId == null)
                {
                    _deviceId = Guid.NewGuid().ToString();
                    Preferences.Default.Set("device_id", _deviceId);
                }
            }
            return _deviceId;
        }
    }
}
