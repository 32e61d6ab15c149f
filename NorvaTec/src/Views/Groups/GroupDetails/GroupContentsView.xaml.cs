using NorvaTec.Services;
using NorvaTec.ViewModels;
using NorvaTec.Views.Shared;
using NorvaTec.Classes.UI;

namespace NorvaTec.Views.Groups.GroupDetails;

public partial class GroupContentsView : ContentView
{
    GroupsPersistentDataStore groupsPersistentDataStore;

    double ContentTypesListHeight;
    int ContentTypesListCount;

    public GroupContentsView(GroupsPersistentDataStore _groupsPersistentDataStore, string groupId)
    {
        groupsPersistentDataStore = _groupsPersistentDataStore;
        InitializeComponent();

        GroupContentsViewModel viewModel = new GroupContentsViewModel(groupsPersistentDataStore, groupId);
        BindingContext = viewModel;
        // One height report is awaited from each folder before the list is sized.
        ContentTypesListCount = viewModel.Contents.Count;
    }

    /// <summary>
    /// Each row reports its height once; when the countdown reaches zero the sum plus 135 becomes
    /// the list height. With three rows of 80, the list is 375.
    /// </summary>
    private void UpdateListHeight(object sender, OnHeightCalculatedEventArgs args)
    {
        this.ContentTypesListHeight += args.Height;

        // The count is never set here, so while it is zero or below every report applies the
        // height at once.
        if (--ContentTypesListCount <= 0)
        {
            ContentTypesListHeight += 135;
            ContentTypesList.HeightRequest = ContentTypesListHeight;
            ContentTypesList.MinimumHeightRequest = ContentTypesListHeight;
        }
    }

    void OnContentTypeSelected(object sender, SelectedItemChangedEventArgs e)
    {
        if (e.SelectedItem == null)
            return;

        var selectedContentType = (ContentTypeListViewModel)e.SelectedItem;
        float size = selectedContentType.SwitchShowContents();
        // Adds 80 per row still pending, on top of the size SwitchShowContents returns; the
        // returned size may be negative.
        size += this.ContentTypesListCount * 80;
        this.ContentTypesListHeight += size;
        ContentTypesList.HeightRequest = ContentTypesListHeight;
        ContentTypesList.MinimumHeightRequest = ContentTypesListHeight;
        // Clearing the selection lets the same folder be tapped again to close it; the event it
        // raises again carries no item.
        ContentTypesList.SelectedItem = null;
        //obligamos a que no quede la ultima casilla del contenido seleccionado sin título

        if (DeviceInfo.Platform == DevicePlatform.iOS)
        {
            // Queued on the dispatcher so the cell resizes after the height change; the same-index
            // move of the first content makes the list lay out again.
            Dispatcher.Dispatch(() =>
            {
                if (selectedContentType?.RowCell != null)
                    selectedContentType.RowCell.ForceUpdateSize();
                ((GroupContentsViewModel)BindingContext).Contents.Move(0, 0);
            });
        }
    }
}
