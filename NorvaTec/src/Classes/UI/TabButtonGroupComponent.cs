/*
 * Stacks an optional title over a horizontal row of square-cornered tab buttons. The tabs list
 * keeps the buttons in the order they were added, so HighlightTab can recolour all of them. A tap
 * first highlights its tab and then calls the handler given for it.
 */
namespace NorvaTec.Classes.UI
{
    /// <summary>
    /// A title over a row of tabs; the selected tab is highlighted and its handler called.
    /// </summary>
    public class TabButtonGroupComponent : ContentView
    {
        readonly HorizontalStackLayout tabsContainer;
        readonly List<Button> tabs = new List<Button>();

        public TabButtonGroupComponent(string title)
        {
            var container = new VerticalStackLayout { Spacing = 0 };
            // With a null or empty title no label is added, so the tabs sit at the top.
            if (!string.IsNullOrEmpty(title))
            {
                container.Children.Add(new Label { Text = title, TextColor = Colors.White, FontSize = 18, Margin = new Thickness(20, 10) });
            }
            tabsContainer = new HorizontalStackLayout { Spacing = 0 };
            container.Children.Add(tabsContainer);
            Content = container;
        }

        public void AddTab(string text, double width, EventHandler onSelected)
        {
            Button tab = new Button { Text = text, WidthRequest = width, CornerRadius = 0, FontSize = 13 };
            tab.Clicked += (sender, args) =>
            {
                HighlightTab(tab);
                // The handler receives the group as sender, not the tapped button.
                onSelected?.Invoke(this, args);
            };
            tabs.Add(tab);
            // Every AddTab call ends by selecting the first tab again, which resets any earlier
            // choice.
            tabsContainer.Children.Add(tab);

            // The first tab starts selected.
            HighlightTab(tabs[0]);
        }

        void HighlightTab(Button selected)
        {
            foreach (Button tab in tabs)
            {
                // The selected tab is white with blue text, and the others use the reverse
                // colours.
                tab.BackgroundColor = tab == selected ? Colors.White : Color.FromArgb("#0071b9");
                tab.TextColor = tab == selected ? Color.FromArgb("#0071b9") : Colors.White;
            }
        }
    }
}
