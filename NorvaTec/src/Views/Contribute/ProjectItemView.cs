/*
 * Measures the project container once, shortly after construction, and raises OnHeightCalculated
 * with its height plus 30.
 */
namespace NorvaTec.Views.Contribute;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class ProjectItemView : ContentView
{
    public event EventHandler<Shared.OnHeightCalculatedEventArgs>? OnHeightCalculated;

    public ProjectItemView()
    {
        InitializeComponent();
        _ = CalculateHeight();
    }

    async Task CalculateHeight()
    {
        // If layout has not given the container a height by the end of this delay, no event is
        // raised.
        await Task.Delay(300);
        var rectangle = ProjectContainer.Bounds;
        if (rectangle.Height > 0)
        {
            var eventArg = new Shared.OnHeightCalculatedEventArgs
            {
                Height = rectangle.Height + 30
            };
            // Only handlers attached before the delay ends receive the event.
            OnHeightCalculated?.Invoke(this, eventArg);
        }
    }
}
