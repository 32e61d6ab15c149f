/*
 * Reports the item's laid-out height at most once, about 300 ms after construction, through a
 * height event, adding a fixed 40 units to the measured value.
 */
using NorvaTec.Services;
using NorvaTec.ViewModels;
using NorvaTec.Views.Shared;
using HtmlAgilityPack;
using Microsoft.Maui.Controls.Xaml;
using System;
using System.Threading.Tasks;
using System.Web;

namespace NorvaTec.Views.Centers
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CenterServiceItemView
    {
        public event EventHandler<OnHeightCalculatedEventArgs> OnHeightCalculated;

        public CenterServiceItemView()
        {
            InitializeComponent();
            // The task is not awaited, so the constructor returns at once and handlers attached
            // right after construction still get the event.
            _ = CalculateHeight();
        }

        private async Task CalculateHeight()
        {
            await Task.Delay(300); 

            // If layout has produced no height yet, no event is raised and the measurement is not
            // retried.
            if (ItemContainer.Bounds.Height > 0)
            {
                // For example, a measured height of 120 is reported as 160.
                var eventArgs = new OnHeightCalculatedEventArgs
                {
                    Height = ItemContainer.Bounds.Height + 40, 
                };
                OnHeightCalculated?.Invoke(this, eventArgs);
            }
        }
    }
}
