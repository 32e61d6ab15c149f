using System;

namespace NorvaTec.Classes.UI
{
    /// <summary>
    /// Carries the index of the tapped grid or list button.
    /// </summary>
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
        /// True hides this button, since it stands for the layout already shown.
        /// </summary>
        public void Highlight(bool value)
        {
            this.IsVisible = !value;
        }

        void OnClicked()
        {
            // The event is only raised when a handler is attached.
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
