/*
 * A tappable icon: an image beneath a transparent button that fills the same layout and raises a
 * handler with its index on tap. Highlight hides the component when it is the selected one.
 */
using System;

namespace NorvaTec.Classes.UI
{
    public class SelectLayoutButtonEventArgs : EventArgs
    {
        public int buttonIndex { get; set; }

    }

    public class SelectLayoutButtonComponent : ContentView
    {
        Button tabButton;

        public int index;

        Image currentImage;

        private event EventHandler onButtonSelected;

        /// <summary>
        /// The image is drawn under a transparent button of the same size that takes the tap.
        /// </summary>
        public SelectLayoutButtonComponent(Image image, int index, EventHandler onButtonSelectedEventHandler)
        {
            this.index = index;
            this.currentImage = image;
            this.onButtonSelected = onButtonSelectedEventHandler;

            // The AutomationId carries the index, e.g. SelectLayoutButton_1 for index 1.
            this.tabButton = new Button
            {
                AutomationId = "SelectLayoutButton_" + index,
                BackgroundColor = Colors.Transparent
            };
            this.tabButton.Clicked += OnTabButtonClicked;
            AbsoluteLayout.SetLayoutBounds(this.tabButton, new Rect(0, 0, 1, 1));
            // With all flags set, the (0, 0, 1, 1) bounds are proportional and cover the whole
            // layout.
            AbsoluteLayout.SetLayoutFlags(this.tabButton, Microsoft.Maui.Layouts.AbsoluteLayoutFlags.All);

            AbsoluteLayout layout = new AbsoluteLayout();
            layout.Children.Add(this.currentImage);
            // Added last, so it lies above the image and catches the tap.
            layout.Children.Add(this.tabButton);
            this.Content = layout;
        }

        public void Highlight(bool value)
        {
            // Selected hides the component; unselected shows it.
            this.IsVisible = !value;
        }

        void OnClicked()
        {
            // Without a handler the tap does nothing.
            if(onButtonSelected != null)
            {
                SelectLayoutButtonEventArgs args = new SelectLayoutButtonEventArgs();
                args.buttonIndex = index;

                onButtonSelected(this, args);
            }
        }
        
        private void OnTabButtonClicked(object sender, EventArgs e) { OnClicked(); }


    }
}
