/*
 * Shows a view model's contents as a list and reports its layout height through an event. Once the
 * contents load, it measures the container, sizes the list at 112 per item, and hands the
 * enclosing ViewCell to the view model. Selecting an item sends it in an "OpenWebView" message.
 */
using NorvaTec.ViewModels;
using NorvaTec.Views.Shared;

namespace NorvaTec.Views.Groups;

public partial class ContentTypeListView : ContentView
{
  public event EventHandler<OnHeightCalculatedEventArgs> OnHeightCalculated;

  public ContentTypeListView()
  {
    InitializeComponent();
  }

  private async Task CalculateHeight()
  {
    // The wait gives layout time to run; if the height is still zero, no event is raised.
    await Task.Delay(300);

    var bounds = ContentTypeListContainer.Bounds;

    if (bounds.Height > 0)
    {
      // A 400-high container reports 430.
      var args = new OnHeightCalculatedEventArgs
      {
        Height = bounds.Height + 30,
      };

      OnHeightCalculated?.Invoke(this, args);
    }
  }

  private void OnContentTypeSelected(object sender, SelectedItemChangedEventArgs e)
  {
    if (e.SelectedItem == null)
      return;

    MessagingCenter.Instance.Send(this, "OpenWebView", e.SelectedItem);
    // Clearing the selection lets the same content be opened again; the event it raises again
    // carries no item.
    ContentsList.SelectedItem = null;
  }
  
  async void OnContentsLoaded(object s, EventArgs e)
  {
    await CalculateHeight();

    // For example, 3 contents give 336.
    var height = ((ContentTypeListViewModel)BindingContext).Contents.Count * 112;
    ContentsList.HeightRequest = height;
    ContentsList.MinimumHeightRequest = height;
    
    #nullable enable
      // This is null when the grandparent isn't a ViewCell.
      var viewCell = RowContainer.Parent!.Parent as ViewCell;
    #nullable restore
    ((ContentTypeListViewModel)BindingContext).RowCell = viewCell;
  }
}
