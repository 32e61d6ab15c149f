using System;
using Microsoft.Maui.Controls;

namespace NorvaTec.Classes.UI
{
    /// <summary>
    /// One cell of a grid: the picture on top and the text under it.
    /// </summary>
    public class ImageButtonSquareComponent : ImageButtonComponent
    {
        public ImageButtonSquareComponent(string text, string imageSource, string index, EventHandler onClickedEventHandler)
            : base(index, onClickedEventHandler)
        {
            this.Content = CreateLayout(text, imageSource, OnButtonPressed);
        }

        /// <summary>
        /// For subclasses that build the layout themselves.
        /// </summary>
        protected ImageButtonSquareComponent(string index, EventHandler onClickedEventHandler)
            : base(index, onClickedEventHandler)
        {
        }

        /// <summary>
        /// Picture in row 0 and the text button in row 1; an extra control of a subclass goes over
        /// the picture.
        /// </summary>
        protected Grid CreateLayout(string text, string imageSource, EventHandler onButtonPressed)
        {
            Grid layout = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition(new GridLength(120)),
                    new RowDefinition(GridLength.Auto)
                }
            };

            layout.Add(new Image { Source = imageSource, Aspect = Aspect.AspectFill }, 0, 0);

            Button button = new Button { Text = text };
            button.Clicked += onButtonPressed;
            layout.Add(button, 0, 1);

            return layout;
        }

        private void OnButtonPressed(object sender, EventArgs e)
        {
            OnClicked();
        }
    }
}
