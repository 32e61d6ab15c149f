/*
 * Sets up the app: it routes lock-screen and badge messages and Firebase push events to the
 * notifications service, builds the main window, and on each start locks the PIN area, reports
 * this device and refreshes the stored data from the server. The device id is read from
 * Preferences once, created if absent, and cached in a static field. The start-up steps are
 * awaited one after another, so each step begins only when the one before it has finished.
 */
using System.Text.Json;
using NorvaTec.Classes.UI;
using NorvaTec.Classes.Utils;
using NorvaTec.Services;
using NorvaTec.Views;
using Plugin.Firebase.CloudMessaging;

namespace NorvaTec;

public partial class App : Application
{
    /// <summary>
    /// Null until deviceId is first read, then shared by every reader for the life of the process.
    /// </summary>
    private static string _deviceId;

    private readonly SecureStorageService secureStorageService;
    private readonly NotificationsClientService notificationsClientService;

    /// <summary>
    /// The unread count that the app icon shows.
    /// </summary>
    public string ApplicationIconBadgeNumber { get; private set; } = "0";

    public App(SecureStorageService _secureStorageService, NotificationsClientService _notificationsClientService)
    {
        InitializeComponent();

        secureStorageService = _secureStorageService;
        notificationsClientService = _notificationsClientService;

        // The lock screen is asked for by the side menu, the notifications page and the
        // notifications service.
        MessagingCenter.Subscribe<SideMenuComponent, LockScreenWithSelectedSectionPageData>(this, "LockScreen", (sender, data) => ShowLockScreen(data));
        MessagingCenter.Subscribe<NotificationsPage, LockScreenWithSelectedSectionPageData>(this, "LockScreen", (sender, data) => ShowLockScreen(data));
        MessagingCenter.Subscribe<NotificationsClientService, LockScreenWithSelectedSectionPageData>(this, "LockScreen", (sender, data) => ShowLockScreen(data));
        // The count arrives as a string and replaces the whole badge value.
        MessagingCenter.Subscribe<NotificationsClientService, string>(this, "UpdateApplicationIconBadgeNumber", (sender, count) => ApplicationIconBadgeNumber = count);

        // The returned tasks are discarded, so these handlers return at once without waiting for
        // the service.
        CrossFirebaseCloudMessaging.Current.TokenChanged += (sender, args) => _ = notificationsClientService.UpdateDeviceNotificationsTokenIfNeeded(args.Token);
        CrossFirebaseCloudMessaging.Current.NotificationReceived += (sender, args) => _ = notificationsClientService.AddNotification(ToNotification(args.Notification));
        // The cast only works because CreateWindow puts a NavigationPage at the root of the first
        // window.
        CrossFirebaseCloudMessaging.Current.NotificationTapped += (sender, args) => _ = notificationsClientService.OpenNotification(ToNotification(args.Notification), (NavigationPage)Windows[0].Page);
    }

    /// <summary>
    /// The device's id: made on the first start and kept for the install.
    /// </summary>
    public static string deviceId
    {
        get
        {
            // Preferences are read only on the first access; later reads return the cached value.
            if (_deviceId == null)
            {
                _deviceId = Preferences.Default.Get("device_id", (string)null);
                if (_deviceId == null)
                {
                    // A new GUID is made only when none is stored, so the id stays the same across
                    // starts.
                    _deviceId = Guid.NewGuid().ToString();
                    Preferences.Default.Set("device_id", _deviceId);
                }
            }
            return _deviceId;
        }
    }

    protected override Window CreateWindow(IActivationState activationState)
    {
        // The root must stay a NavigationPage, because the tapped-notification handler casts to
        // it.
        return new Window(new NavigationPage(PageFactory.CreateMainMenuPage()) { BarBackgroundColor = Color.FromArgb("#0071b9") });
    }

    protected override async void OnStart()
    {
        // A signed-in user unlocks the personal area with the PIN on every start.
        if (secureStorageService.HasKey("pin"))
            secureStorageService.SetValue("locked", "true");

        // Because OnStart is async void, an exception in any awaited step ends OnStart there and
        // skips the steps after it.
        await ServiceHelper.Get<DeviceRestAPIClientService>().SendDeviceInformation(new Services.DeviceInfo
        {
            Uuid = deviceId,
            Platform = DeviceInfo.Platform.ToString(),
            Model = DeviceInfo.Model,
            Manufacturer = DeviceInfo.Manufacturer,
            Version = DeviceInfo.VersionString,
            Name = DeviceInfo.Name
        });
        await ServiceHelper.Get<HospitalPersistentDataStore>().UpdateLocalDataFromServer();
        await ServiceHelper.Get<GroupsPersistentDataStore>().UpdateLocalDataFromServer();
        await ServiceHelper.Get<EmergenciesPatientPersistentDataStore>().UpdateLocalDataFromServer();
        await ServiceHelper.Get<HospitalizedPatientPersistentDataStore>().UpdateLocalDataFromServer();
        // Subscriptions are restored only after all four data stores have been refreshed.
        await notificationsClientService.RestoreSubscriptions();
        await notificationsClientService.LoadNotificationsStoredInServer();
    }

    private void ShowLockScreen(LockScreenWithSelectedSectionPageData data)
    {
        // Dispatching moves the modal push onto the UI thread, whichever thread sent the message.
        Dispatcher.Dispatch(async () =>
        {
            // The lock page gets its own NavigationPage so that it shows a bar in the app colour.
            await Windows[0].Page.Navigation.PushModalAsync(new NavigationPage(new LockScreenPage(secureStorageService, data)) { BarBackgroundColor = Color.FromArgb("#0071b9") });
        });
    }

    /// <summary>
    /// A push's data holds the notification's fields by name (type, idAppointment, idNews...).
    /// </summary>
    private static Models.Notification ToNotification(FCMNotification push)
    {
        // Round-tripping push.Data through JSON maps its keys onto Notification properties without
        // regard to case, so a key "idNews" fills IdNews.
        var notification = JsonSerializer.Deserialize<Models.Notification>(JsonSerializer.Serialize(push.Data), JsonDefaults.CaseInsensitive);
        // When the data lacks these fields, the id becomes a random GUID and the title and text
        // come from the push itself.
        notification.Id ??= Guid.NewGuid().ToString();
        notification.Title ??= push.Title;
        notification.Message ??= push.Body;
        // A default DateTime means the data carried no timestamp, so the arrival time is used
        // instead.
        if (notification.Timestamp == default)
            notification.Timestamp = DateTime.Now;
        notification.IsUnread = true;
        return notification;
    }
}
