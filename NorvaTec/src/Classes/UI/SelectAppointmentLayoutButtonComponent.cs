/*
 * An icon with a transparent button laid over it that reports its index to a handler when tapped.
 * A bar of these shows only the unselected ones, since Highlight hides a button instead of
 * restyling it.
 */
using System;

namespace NorvaTec.Classes.UI
{
    public class SelectAppointmentLayoutButtonEventArgs : EventArgs
    {
        public int buttonIndex { get; set; }

    }

    public class SelectAppointmentLayoutButtonComponent : ContentView
    {
        Button tabButton;

        public int index;

        Image currentImage;

        private event EventHandler onButtonSelected;

        /// <summary>
        /// A transparent button over the image, so a tap anywhere on the icon selects it.
        /// </summary>
        public SelectAppointmentLayoutButtonComponent(Image image, int index, EventHandler onSelect)
        {
            this.index = index;
            this.currentImage = image;
            this.onButtonSelected = onSelect;

            this.tabButton = new Button
            {
                BackgroundColor = Colors.Transparent,
                Padding = 0,
                Margin = 0
            };
            AbsoluteLayout.SetLayoutBounds(this.tabButton, new Rect(0, 0, 1, 1));
            // With every flag set, the bounds (0, 0, 1, 1) are fractions, so the button spans the
            // whole layout.
            AbsoluteLayout.SetLayoutFlags(this.tabButton, Microsoft.Maui.Layouts.AbsoluteLayoutFlags.All);
            this.tabButton.Clicked += OnTabButtonClicked;

            var container = new AbsoluteLayout();
            container.Children.Add(this.currentImage);
            // Added after the image so it is drawn on top and takes the taps.
            container.Children.Add(this.tabButton);

            this.Content = container;
        }

        public void Highlight(bool value)
        {
            // Selected means hidden; false shows it again.
            this.IsVisible = !value;
        }

        void OnClicked()
        {
            // With no handler the tap is ignored.
            if(onButtonSelected != null)
            {
                SelectAppointmentLayoutButtonEventArgs args = new SelectAppointmentLayoutButtonEventArgs();
                args.buttonIndex = index;

                onButtonSelected(this, args);
            }
        }
        
        private void OnTabButtonClicked(object sender, EventArgs e) { OnClicked(); }


    }
}
