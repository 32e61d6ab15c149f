/*
 * LoadSettings first uses stored keys to decide which account options show. It then reloads the
 * group subscriptions and builds one row view model per patients group. Last, it reads the news
 * and events topic state with loadingState raised, so those setters send nothing. After loading,
 * flipping a switch sends the change through SaveSubscription, which puts the switch back on a
 * null or invalid response. Each group row saves its own switch; this class only creates the rows
 * with the shared subscription service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using NorvaTec.Models;
using NorvaTec.Services;

namespace NorvaTec.ViewModels
{
    /// <summary>
    /// The settings screen: the news and events subscriptions as the server has them, one switch
    /// per patients group, and which account options apply to this device.
    /// </summary>
    public class SettingsViewModel : BaseViewModel
    {
        readonly NotificationsClientService notificationsClientService;
        readonly GroupSubscriptionsClientService groupSubscriptionsClientService;
        readonly GroupsPersistentDataStore groupsPersistentDataStore;
        readonly SecureStorageService secureStorageService;

        // While the switches take the server's state, or go back after a failed change, nothing
        // is sent.
        bool loadingState;

        bool subscribedToNews;
        public bool SubscribedToNews
        {
            get => subscribedToNews;
            set
            {
                // SetProperty returns false for an unchanged value, so setting the same value
                // sends nothing; loadingState also stops sending while loading or undoing.
                if (SetProperty(ref subscribedToNews, value) && !loadingState)
                {
                    // The captured value picks subscribe or unsubscribe. The undo sets the public
                    // property to the opposite value, which updates the switch, while
                    // SaveSubscription keeps loadingState raised around it.
                    _ = SaveSubscription(() => value ? notificationsClientService.SubscribeDeviceToZenratoNews() : notificationsClientService.UnsubscribeDeviceToZenratoNews(), () => SubscribedToNews = !value);
                }
            }
        }

        bool subscribedToEvents;
        public bool SubscribedToEvents
        {
            get => subscribedToEvents;
            set
            {
                if (SetProperty(ref subscribedToEvents, value) && !loadingState)
                {
                    // Same pattern as the news switch, for the events topic.
                    _ = SaveSubscription(() => value ? notificationsClientService.SubscribeDeviceToZenratoEvents() : notificationsClientService.UnsubscribeDeviceToZenratoEvents(), () => SubscribedToEvents = !value);
                }
            }
        }

        List<SettingsGroupItemViewModel> groups;
        public List<SettingsGroupItemViewModel> Groups
        {
            get => groups;
            set => SetProperty(ref groups, value);
        }

        bool showChangePIN;
        public bool ShowChangePIN
        {
            get => showChangePIN;
            set => SetProperty(ref showChangePIN, value);
        }

        bool showUnbindDevice;
        public bool ShowUnbindDevice
        {
            get => showUnbindDevice;
            set => SetProperty(ref showUnbindDevice, value);
        }

        public SettingsViewModel(NotificationsClientService _notificationsClientService, GroupSubscriptionsClientService _groupSubscriptionsClientService, GroupsPersistentDataStore _groupsPersistentDataStore, SecureStorageService _secureStorageService)
        {
            notificationsClientService = _notificationsClientService;
            groupSubscriptionsClientService = _groupSubscriptionsClientService;
            groupsPersistentDataStore = _groupsPersistentDataStore;
            secureStorageService = _secureStorageService;
        }

        /// <summary>
        /// Changing the PIN needs a stored PIN, and unbinding needs a signed-in user.
        /// </summary>
        public async Task LoadSettings()
        {
            ShowChangePIN = secureStorageService.HasKey("pin");
            ShowUnbindDevice = secureStorageService.HasKey("main_patient");

            Dialog.ShowLoading("Carregant");
            // Reload must finish first, because each row reads its starting switch state from the
            // service in its constructor.
            await groupSubscriptionsClientService.Reload();
            Groups = groupsPersistentDataStore.GetGroupsOfPatients().Select(group => new SettingsGroupItemViewModel(group, groupSubscriptionsClientService)).ToList();

            loadingState = true;
            // Both topic reads happen under the raised flag, which drops only after the second
            // one.
            SubscribedToNews = await notificationsClientService.DeviceIsSubscribedToTopic("news");
            SubscribedToEvents = await notificationsClientService.DeviceIsSubscribedToTopic("events");
            loadingState = false;
            Dialog.HideLoading();
        }

        /// <summary>
        /// A change the server does not confirm puts the switch back.
        /// </summary>
        async Task SaveSubscription(Func<Task<DefaultResponse>> request, Action undo)
        {
            Dialog.ShowLoading("Enviant sol·licitud");
            DefaultResponse response = await request();
            Dialog.HideLoading();

            // A null response counts as a failure, just like one whose Valid is false.
            if (response == null || !response.Valid)
            {
                loadingState = true;
                // Example: the server rejects switching news on, so the undo sets SubscribedToNews
                // back to false and no new request goes out.
                undo();
                loadingState = false;
                await Dialog.AlertAsync("No s'ha pogut canviar la subscripció. Proveu-ho més tard.", "Error");
            }
        }
    }
}
