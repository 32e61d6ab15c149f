/*
 * Sizes the project list to the sum of the heights its items report, then opens a tapped project's
 * link in the browser.
 */
using NorvaTec.ViewModels;
using NorvaTec.Views.Contribute;
using NorvaTec.Views.Shared;

namespace NorvaTec.Views.Contribute;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class HearthView : ContentView
{
    private double ProjectItemsListHeight = 0;
    private int ProjectItemsListCount = 0;

    public HearthView(ContributeProjectsViewModel viewModel)
    {
        InitializeComponent();
        BindingContext = viewModel;
        // One height report is expected per project before the list is sized.
        ProjectItemsListCount = viewModel.Projects.Count;
    }
    
    /// <summary>
    /// Each report adds to the total and counts down. For example, three projects reporting 40, 50
    /// and 60 give 150, plus 5, so 155. The counter then reloads so the next round sizes afresh.
    /// </summary>
    private void UpdateListHeight(object sender, OnHeightCalculatedEventArgs args)
    {
        ProjectItemsListHeight += args.Height;
        ProjectItemsListCount -= 1;

        if (ProjectItemsListCount <= 0)
        {
            ProjectItemsListHeight += 5; // 5px padding bottom
            ProjectItemsList.HeightRequest = ProjectItemsListHeight;
            ProjectItemsList.MinimumHeightRequest = ProjectItemsListHeight;
            ProjectItemsListHeight = 0;
            ProjectItemsListCount = ((ContributeProjectsViewModel)BindingContext).Projects.Count;
        }
    }
    private async void OnProjectSelected(object sender, SelectedItemChangedEventArgs e)
    {
        if (e.SelectedItem is  null)
            return;

        var item = (ProjectItemViewModel)e.SelectedItem;
        // Clearing the selection lets the same project be tapped again. The handler re-fires with
        // null and returns at the check above.
        ProjectItemsList.SelectedItem = null;
        await Browser.Default.OpenAsync(new Uri(item.Link));
    }
}
