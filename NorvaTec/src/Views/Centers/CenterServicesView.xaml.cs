/*
 * Sizes the services list to fit its content. Each row reports its measured height through
 * UpdateListHeight, which adds up the heights and counts down from the view model's service total.
 * When the countdown ends, it adds space for group headers and a margin, applies the total as the
 * list's height, and resets for the next pass.
 */
using NorvaTec.ViewModels;
using NorvaTec.Views.Shared;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Controls;

namespace NorvaTec.Views.Centers;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class CenterServicesView : ContentView
{
    private double ServiceItemsListHeight;
    private int ServiceItemsListCount;

    public CenterServicesView(CenterDetailsViewModel viewModel)
    {
        InitializeComponent();
        BindingContext = viewModel;
        // If the total is 0, the first height event ends the countdown immediately, because the
        // check is less than or equal to 0.
        ServiceItemsListCount = viewModel.ServiceItemsCount;
    }

    private void UpdateListHeight(object sender, OnHeightCalculatedEventArgs args)
    {
        ServiceItemsListHeight += args.Height;

        // The countdown starts at the model's item count and is reset to it for the next pass.
        if (--ServiceItemsListCount <= 0)
        {
            int numberOfGroups = ((CenterDetailsViewModel)BindingContext).Services.Count;
            // Each group header adds a fixed 64 units, so 3 groups add 192 on top of the row
            // heights.
            int groupHeight = numberOfGroups * 64;  // GroupHeight

            ServiceItemsListHeight += groupHeight;

            ServiceItemsListHeight += 25; // Scroll margin

            ServiceItemsList.HeightRequest = ServiceItemsListHeight;
            ServiceItemsList.MinimumHeightRequest = ServiceItemsListHeight;
            ServiceItemsListHeight = 0;
            ServiceItemsListCount = ((CenterDetailsViewModel)BindingContext).ServiceItemsCount;
        }
    }
}
