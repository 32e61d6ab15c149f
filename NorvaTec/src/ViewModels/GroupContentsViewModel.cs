/*
 * Turns one stored patients group into a list of expandable content sections. The group is looked
 * up by id in the persistent store once, in the constructor. Each of its content types becomes a
 * ContentTypeListViewModel, in the same order, and the list is not refreshed afterwards.
 */
using System.Collections.ObjectModel;
using NorvaTec.Models;
using NorvaTec.Services;

namespace NorvaTec.ViewModels
{
    public class GroupContentsViewModel: BaseViewModel
    {
        private readonly GroupsPersistentDataStore groupsPersistentDataStore;

        private ObservableCollection<ContentTypeListViewModel> _contents;

        public ObservableCollection<ContentTypeListViewModel> Contents
        {
            get => _contents;
            set => SetProperty(ref _contents, value);
        }

        public GroupContentsViewModel(GroupsPersistentDataStore _groupsPersistentDataStore, string groupId)
        {
            groupsPersistentDataStore = _groupsPersistentDataStore;
            PatientsGroup selectedGroup = groupsPersistentDataStore.GetGroupWithId(groupId);
            Contents = new ObservableCollection<ContentTypeListViewModel>();
            foreach (var contentType in selectedGroup.Contents)
            {
                Contents.Add(new ContentTypeListViewModel(contentType));
            }
        }
    }
}
