/*
 * Lists the user's notifications and opens whatever screen a selected notification points to. The
 * constructor builds one view model and binds it to the page. Each appearance reloads that list,
 * subscribes to service messages that reload it or refresh the toolbar badge, and sets up the
 * shared side menu after a short delay; disappearing removes those subscriptions. A selection is
 * routed by notification type, going through the "LockScreen" message first when the app is
 * locked, and each non-null selection ends by marking the notification read.
 */
using NorvaTec.Classes.UI;
using NorvaTec.Classes.Utils;
using NorvaTec.Models;
using NorvaTec.Services;
using NorvaTec.ViewModels;
using System.Threading.Tasks;
using Acr.UserDialogs;

namespace NorvaTec.Views;

public partial class NotificationsPage : Shared.ZenratoContentPage
{
	private readonly NotificationsClientService notificationsClientService;
    /// <summary>
    /// Holds the "pin", "main_patient" and "locked" keys that decide sign-in and lock state for
    /// each selection.
    /// </summary>
    private readonly SecureStorageService secureStorage;
    private SideMenuComponent SideMenu;

    /// <summary>
    /// Created once in the constructor and reused on every appearance, so reloads refresh the same
    /// bound instance.
    /// </summary>
    private NotificationsViewModel viewModel;

    public NotificationsPage(SecureStorageService _secureStorage, NotificationsClientService _notificationsClientService)
	{
		Section = new Section
		{
			Id = SectionIdentificator.NOTIFICACIONS,
			Title = "Centre de notificacions",
			IsRoot = true,
			Image = "icona_menu_notificacions",
			IsRestricted = false
		};
		InitializeComponent();
		logoImage.Source = Models.Settings.SMALL_LOGO_NAME;
		secureStorage = _secureStorage;
		notificationsClientService = _notificationsClientService;

		// The menu comes from a shared static instance, so this page claims it here and again in
		// OnAppearing.
		SideMenu = SideMenuComponent.instancia;
		SideMenu.CurrentPage = this;

		Title = "Notificacions";
		BindingContext = viewModel = new NotificationsViewModel(notificationsClientService);

		// Clearing the selection raises ItemSelected again with a null item, which both this
		// handler and ShowNotificationDetails ignore; this lets the same row be tapped twice in a
		// row.
		NotificationsItemsList.ItemSelected += (sender, e) =>
		{
			if (e.SelectedItem == null)
			{
				return; // has been set to null, do not 'process' tapped event
			}
			((ListView)sender).SelectedItem = null;
		};
    }

    private async void ShowNotificationDetails(object sender, SelectedItemChangedEventArgs args)
	{
		if (args.SelectedItem == null)
		{
			return;
		}

        // Signed in means both the "pin" and "main_patient" keys exist; their values are not
        // checked.
        bool isSignedIn = secureStorage.HasKey("pin") && secureStorage.HasKey("main_patient");

        // Locked only when the key exists and stores exactly "true"; a missing key or any other
        // value counts as unlocked.
        bool isLocked = secureStorage.HasKey("locked") ? secureStorage.GetValue("locked") == "true" : false;

        NotificationExtended notification = (NotificationExtended)args.SelectedItem;

        switch (notification.Type)
		{
			case NotificationType.NEWS:
				await Navigation.PushModalAsync(new NavigationPage(new NewsDetailPage(notification.IdNews))
				{
					BarBackgroundColor = Color.FromArgb("#0071b9"),
				});
				break;

			case NotificationType.GROUP_OF_PATIENTS:
				ContentExtended content = new(new Content()
				{
					Title = notification.Title,
					Subtitle = string.Empty,
					Link = notification.Url
				});

				await Navigation.PushAsync(PageFactory.CreateGroupDetailsPage(notification.Subtitle, notification.IdGroup, content));
				break;

            // All four appointment types share the same rule: a signed-in user gets the
            // appointment, passing through the lock screen if needed, and anyone else only sees an
            // alert.
            case NotificationType.NEW_APPOINTMENT:
				if (isSignedIn == true)
				{
					ShowAppointment(notification.IdAppointment);
				}
                else
				{ 
					await ShowMessage("Cal que estigui autentificat per a poder accedir a la fitxa de la cita."); 
				}
				break;

            case NotificationType.CHANGE_APPOINTMENT_DATE:
                if (isSignedIn == true)
                {
                    ShowAppointment(notification.IdAppointment);
                }
                else
                {
                    await ShowMessage("Cal que estigui autentificat per a poder accedir a la fitxa de la cita.");
                }
                break;

            case NotificationType.CANCELED_APPOINTMENT:
                if (isSignedIn == true)
                {
                    ShowAppointment(notification.IdAppointment);
                }
                else
                {
                    await ShowMessage("Cal que estigui autentificat per a poder accedir a la fitxa de la cita.");
                }
                break;

            case NotificationType.APPOINTMENT:
                if (isSignedIn == true)
                {
                    ShowAppointment(notification.IdAppointment);
                }
                else
                {
                    await ShowMessage("Cal que estigui autentificat per a poder accedir a la fitxa de la cita.");
                }
                break;

            // Waiting-room notifications need no sign-in; the lock screen comes first only for a
            // signed-in user whose app is locked.
            case NotificationType.WAITING_ROOM:
                ShowWaitingRoom(notification.IdAppointment, isSignedIn && isLocked);
                break;
        }

		// Runs after the switch for every type, so a notification is marked read even when only
		// the sign-in alert was shown or its type has no case.
		this.notificationsClientService.MarkNotificationAsRead(notification.Id);
	}

    /// <summary>
    /// Reads the lock flag again instead of taking it from the caller. When locked, the lock screen
    /// receives the appointment id and a callback that reopens the appointment after unlocking.
    /// </summary>
    private void ShowAppointment(string AppointmentId)
    {
        //CHECK LOCK SCREEN
        bool locked = false;
        if (secureStorage.HasKey("locked"))
        {
            locked = secureStorage.GetValue("locked") == "true";
        }

        if (locked)
        {
            LockScreenWithSelectedSectionPageData lockScreenWithSelectedSectionData = new LockScreenWithSelectedSectionPageData
            {
                SectionId = SectionIdentificator.NONE,
                IsCancelable = true,
                AppointmentId = AppointmentId,
                OnUnlockCallback = OnUnlockCallbackEventHandler
            };
            MessagingCenter.Instance.Send<NotificationsPage, LockScreenWithSelectedSectionPageData>(this, "LockScreen", lockScreenWithSelectedSectionData);
        }
        else
        {
            ShowAppointmentDetailsModal(AppointmentId, false);
        }
    }

    /// <summary>
    /// Uses the AppointmentId carried back in the event args, which is the value placed in the lock
    /// screen data above.
    /// </summary>
    private void OnUnlockCallbackEventHandler(object sender, OnUnlockCallbackEventArgs args)
    {
        ShowAppointmentDetailsModal(args.AppointmentId, false);
    }

    /// <summary>
    /// Unlike ShowAppointment, the lock decision comes from the caller, and the id travels in
    /// ReferenceId instead of AppointmentId.
    /// </summary>
    private void ShowWaitingRoom(string referenceId, bool locked)
    {
        if (locked)
        {
            LockScreenWithSelectedSectionPageData lockScreenWithSelectedSectionData = new LockScreenWithSelectedSectionPageData
            {
                SectionId = SectionIdentificator.NONE,
                IsCancelable = true,
                ReferenceId = referenceId,
                OnUnlockCallback = OnUnlockWaitingRoomCallbackEventHandler
            };
            MessagingCenter.Instance.Send<NotificationsPage, LockScreenWithSelectedSectionPageData>(this, "LockScreen", lockScreenWithSelectedSectionData);
        }
        else
        {
            ShowWaitingRoomDetailsModal(referenceId, true);
        }
    }

    /// <summary>
    /// Reads ReferenceId, matching the field set in ShowWaitingRoom, so the two callbacks must not
    /// be swapped.
    /// </summary>
    private void OnUnlockWaitingRoomCallbackEventHandler(object sender, OnUnlockCallbackEventArgs args)
    {
        ShowWaitingRoomDetailsModal(args.ReferenceId, true);
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        SideMenu.CurrentPage = this;

        // The list height is the main page height minus a per-platform margin, e.g. an 800-unit
        // page on iOS gives 736, and 745 elsewhere.
        int pageMargins = DeviceInfo.Platform == DevicePlatform.iOS ? 64 : 55;

        this.NotificationsItemsList.HeightRequest = Application.Current.MainPage.Height - pageMargins;

        // The list is read again on each appearance, with the server's notifications fetched
        // anew, and whenever the service reports a change while the page is shown.
        _ = viewModel.LoadNotifications();
        MessagingCenter.Subscribe<NotificationsClientService>(this, "ReloadNotificationsList", (sender) =>
        {
            viewModel.ReloadNotifications();
        });
        MessagingCenter.Subscribe<NotificationsClientService>(this, "RedrawNotificationsList", (sender) =>
        {
            viewModel.ReloadNotifications();
        });

        // Work inside this block runs 300 ms later, after OnAppearing has returned. The side menu
        // is built only once, guarded by its loadedScrollView flag.
        Dispatcher.Dispatch(async () =>
        {
            // Esperar a que la página esté completamente cargada
            await Task.Delay(300);

            //CREATE SIDEMENU
            if (!SideMenu.loadedScrollView)
            {
                SideMenu.InitWithLayout(this.LayoutContainer);
            }

            //****************************** GESTIÓN DE NOTIFICACIONES ******************************
            notificationsClientService.UpdateToolbarItemBadge(this, this.NotificationToolbarItem);

            // Subscribed only after the delay, so a badge message sent in the first 300 ms is not
            // handled; the badge was already refreshed just above.
            MessagingCenter.Subscribe<NotificationsClientService>(this, "UpdateNotificationsBadge", (sender) =>
            {
                notificationsClientService.UpdateToolbarItemBadge(this, this.NotificationToolbarItem);
            });
        });
    }

    protected override void OnDisappearing()
	{
		base.OnDisappearing();
		// Removes the three subscriptions made in OnAppearing, so the next appearance starts
		// without them and does not add duplicates.
		MessagingCenter.Unsubscribe<NotificationsClientService>(this, "UpdateNotificationsBadge");
		MessagingCenter.Unsubscribe<NotificationsClientService>(this, "ReloadNotificationsList");
		MessagingCenter.Unsubscribe<NotificationsClientService>(this, "RedrawNotificationsList");

        // AnimateMenu is called only while the menu is showing, so the page is left with its menu
        // animated closed.
        if (SideMenu.MenuShowing)
        {
            SideMenu.AnimateMenu();
        }
    }

    /// <summary>
    /// Awaiting the alert keeps ShowNotificationDetails from marking the notification read until
    /// the dialog completes.
    /// </summary>
    private async Task ShowMessage(string _message)
    {
        await Acr.UserDialogs.UserDialogs.Instance.AlertAsync(_message);
    }

    private async void ShowNotifications(object sender, EventArgs e)
    {
    
    }

    /// <summary>
    /// Toggles the shared side menu and awaits its animation.
    /// </summary>
    private async void AnimateSideMenu(object sender, EventArgs e)
    {
        await SideMenu.AnimateMenu();
    }
    }
