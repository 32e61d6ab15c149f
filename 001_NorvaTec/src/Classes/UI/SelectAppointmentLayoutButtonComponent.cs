using System;

namespace NorvaTec.Classes.UI
{
    /// <summary>
    /// Carries the index of the tapped layout button.
    /// </summary>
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
        /// Hides the button for the active layout, so only the option to switch to stays visible.
        /// </summary>
        public void Highlight(bool value)
        {
            this.IsVisible = !value;
        }

        void OnClicked()
        {
            // With no handler attached, the tap does nothing.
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
