/*
 * Sizes the info list to fit its entries: each entry's reported height is summed, and once as many
 * reports as there are Info entries have arrived, the total is applied and the tally resets.
 */
namespace NorvaTec.Views.Centers;
using NorvaTec.ViewModels;
using NorvaTec.Views.Shared;

public partial class CenterInfoView : ContentView
{
	double InfoItemsListHeight;
	int InfoItemsListCount;

	public CenterInfoView(CenterDetailsViewModel viewModel)
	{
		InitializeComponent();
		BindingContext = viewModel;
		// One height report is expected per info entry before the list is sized.
		InfoItemsListCount = viewModel.Info.Count;
	}

	private void UpdateListHeight(object sender, OnHeightCalculatedEventArgs args)
	{
		InfoItemsListHeight += args.Height;

		if (--InfoItemsListCount <= 0)
		{
			InfoItemsListHeight += 5;
			InfoItemsList.HeightRequest = InfoItemsListHeight;
			InfoItemsList.MinimumHeightRequest = InfoItemsListHeight;
			InfoItemsListHeight = 0;
			// Re-reading the current Info count lets a later round of height reports resize the
			// list from zero.
			InfoItemsListCount = ((CenterDetailsViewModel)BindingContext).Info.Count;
		}
	}
}
