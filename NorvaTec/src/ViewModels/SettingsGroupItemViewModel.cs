using System.Threading.Tasks;

using NorvaTec.Models;
using NorvaTec.Services;

namespace NorvaTec.ViewModels
{
    /// <summary>
    /// One patients group on the settings screen, with the switch of its notifications. The
    /// group's topic is its id.
    /// </summary>
    public class SettingsGroupItemViewModel : BaseViewModel
    {
        readonly PatientsGroup Group;
        readonly GroupSubscriptionsClientService groupSubscriptionsClientService;

        public string Title => Group.Title;

        bool isSubscribed;
        public bool IsSubscribed
        {
            get => isSubscribed;
            set
            {
                if (SetProperty(ref isSubscribed, value))
                {
                    _ = SaveSubscription(value);
                }
            }
        }

        public SettingsGroupItemViewModel(PatientsGroup _group, GroupSubscriptionsClientService _groupSubscriptionsClientService)
        {
            Group = _group;
            groupSubscriptionsClientService = _groupSubscriptionsClientService;
            isSubscribed = groupSubscriptionsClientService.IsSubscribed(Group.Id);
        }

        /// <summary>
        /// A change that fails puts the switch back, without sending it again.
        /// </summary>
        async Task SaveSubscription(bool subscribe)
        {
            Dialog.ShowLoading("Enviant sol·licitud");
            bool changed = subscribe ? await groupSubscriptionsClientService.SubscribeTo(Group.Id) : await groupSubscriptionsClientService.UnsubscribeFrom(Group.Id);
            Dialog.HideLoading();

            if (!changed)
            {
                isSubscribed = !subscribe;
                OnPropertyChanged(nameof(IsSubscribed));
                await Dialog.AlertAsync("No s'ha pogut canviar la subscripció. Proveu-ho més tard.", "Error");
            }
        }
    }
}
