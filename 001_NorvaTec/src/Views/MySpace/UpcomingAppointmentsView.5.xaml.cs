using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace NorvaTec.Views.MySpace;

public partial class UpcomingAppointmentsView : ContentView
{
    private sealed class GroupHeaderTemplate
    {
        internal object LoadDataTemplate()
        {
            var label = new Label();
            var stackLayout = new StackLayout();
            var viewCell = new ViewCell();

            viewCell.Height = 56;

            stackLayout.VerticalOptions = LayoutOptions.FillAndExpand;
            stackLayout.Padding = new Thickness(5);
            // Channels are 0–1 floats, so 0.898 × 255 ≈ 229.
            stackLayout.BackgroundColor = new Color(0.8980392f, 0.9529412f, 0.99215686f, 1f);

            // Binds to each group's Key property, so the header shows the group's name; grouped
            // items without a Key leave it blank.
            label.SetBinding(Label.TextProperty, "Key");
            label.TextColor = new Color(0f, 0.44313726f, 0.7254902f, 1f);
            label.FontAttributes = FontAttributes.None;
            label.Margin = new Thickness(24, 22, 0, 8);
            label.FontSize = Device.GetNamedSize(NamedSize.Medium, label.GetType());

            stackLayout.Children.Add(label);
            viewCell.View = stackLayout;
            return viewCell;
        }
    }
}
