using System;
using Microsoft.Maui.Controls;

namespace NorvaTec.Classes.UI
{
    /// <summary>
    /// One row of a list: the picture on the left and the text beside it.
    /// </summary>
    public class ImageButtonLargeComponent : ImageButtonComponent
    {
        public ImageButtonLargeComponent(string text, string imageSource, string index, EventHandler onClickedEventHandler)
            : base(index, onClickedEventHandler)
        {
            this.Content = CreateLayout(text, imageSource, OnButtonPressed);
        }

        /// <summary>
        /// For subclasses that build the layout themselves.
        /// </summary>
        protected ImageButtonLargeComponent(string index, EventHandler onClickedEventHandler)
            : base(index, onClickedEventHandler)
        {
        }

        /// <summary>
        /// Picture in column 0 and the text button in column 1; column 2 is left for an extra
        /// control of a subclass.
        /// </summary>
        protected Grid CreateLayout(string text, string imageSource, EventHandler onButtonPressed)
        {
            Grid layout = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition(new GridLength(80)),
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(new GridLength(50))
                },
                HeightRequest = 80
            };

            layout.Add(new Image { Source = imageSource, Aspect = Aspect.AspectFill }, 0, 0);

            Button button = new Button { Text = text };
            button.Clicked += onButtonPressed;
            layout.Add(button, 1, 0);

            return layout;
        }

        private void OnButtonPressed(object sender, EventArgs e)
        {
            OnClicked();
        }
    }
}
