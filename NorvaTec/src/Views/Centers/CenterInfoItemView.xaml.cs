/*
 * Reports the container's measured height plus 40 to subscribers, at most once, about 300 ms after
 * construction.
 */
using NorvaTec.Views.Shared;

namespace NorvaTec.Views.Centers
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CenterInfoItemView : ContentView
    {
        public event EventHandler<OnHeightCalculatedEventArgs>? OnHeightCalculated;

        public CenterInfoItemView()
        {
            InitializeComponent();
            // Not awaited, so the constructor returns before measuring happens.
            CalculateHeight();
        }

        async Task CalculateHeight()
        {
            await Task.Delay(300);
            var bounds = ItemContainer.Bounds;
            // A zero height raises nothing and is never retried.
            if (bounds.Height > 0)
            {
                // For example, a measured height of 100 is reported as 140.
                var eventArgs = new OnHeightCalculatedEventArgs { Height = bounds.Height + 40 };
                OnHeightCalculated?.Invoke(this, eventArgs);
            }
        }
    }
}
