using System;
using Microsoft.Maui.Controls;

namespace NorvaTec.Classes.UI
{
    /// <summary>
    /// Carries the index of the tapped image button.
    /// </summary>
    public class ImageButtonEventArgs : EventArgs
    {
        public string buttonIndex { get; set; }
    }

    /// <summary>
    /// A picture with a text that raises the handler given at creation, with the button's index,
    /// when tapped; subclasses decide the layout.
    /// </summary>
    public abstract class ImageButtonComponent : ContentView
    {
        protected string buttonIndex;

        private event EventHandler onButtonClicked;

        protected ImageButtonComponent(string index, EventHandler onClickedEventHandler)
        {
            this.buttonIndex = index;
            this.onButtonClicked = onClickedEventHandler;
        }

        protected void OnClicked()
        {
            // With no handler attached, the tap does nothing.
            if (onButtonClicked != null)
            {
                ImageButtonEventArgs args = new ImageButtonEventArgs();
                args.buttonIndex = buttonIndex;

                onButtonClicked(this, args);
            }
        }
    }
}
