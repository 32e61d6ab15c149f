/*
 * Pale blue bar with two icon buttons, grid at index 0 and list at index 1, both placed at the
 * same point near the right edge. The selected button is hidden, so the visible icon always offers
 * the other choice; tapping it stores its index, swaps visibility and passes the event args on to
 * the caller's handler. Buttons are added in the constructor, then Render puts them into a fresh
 * container.
 */
using System;
using System.Collections.Generic;
using Microsoft.Maui.Controls.Xaml;

namespace NorvaTec.Classes.UI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public class SelectLayoutButtonBarComponent : ContentView
    {
        List<SelectLayoutButtonComponent> buttons;

        AbsoluteLayout container;

        private event EventHandler onSelectedOptionIndex;

        /// <summary>
        /// An initial value of 1 hides the list icon and shows the grid icon.
        /// </summary>
        private int selectedIndex = 1;


        public SelectLayoutButtonBarComponent(EventHandler onSelectedOptionEventHandler)
        {
            onSelectedOptionIndex = onSelectedOptionEventHandler;

            this.buttons = new List<SelectLayoutButtonComponent>();

            AddButton(new Image { Source = "grid_icon" }, 0, onSelectTabEventHandler);
            AddButton(new Image { Source = "list_icon" }, 1, onSelectTabEventHandler);

            this.Render();
        }

        public void AddButton(Image image, int index, EventHandler onSelectEventHandler = null)
        {
            SelectLayoutButtonComponent btn = new SelectLayoutButtonComponent(image, index, onSelectEventHandler)
            {
                Padding = 0,
                Margin = 0,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Center
            };

            // Read once per button at add time; x is that width minus 52, so a width of 390 puts
            // the icon at 338, 6 from the top.
            double currentWidth = Application.Current.MainPage.Width;
            double imageSize = 30;
            double offsetX = 22;


            AbsoluteLayout.SetLayoutBounds(image, new Rect(0, 0, imageSize, imageSize));

            AbsoluteLayout.SetLayoutBounds(btn, new Rect(currentWidth - (imageSize + offsetX), 6, imageSize, imageSize));

            this.buttons.Add(btn);
        }


        void onSelectTabEventHandler(object sender, EventArgs args)
        {
            // The cast is valid because only buttons created here raise it, with
            // SelectLayoutButtonEventArgs.
            selectedIndex = ((SelectLayoutButtonEventArgs)args).buttonIndex;
            HighlightSelectedTab();

            // Sender is the bar; the args carry the index just chosen.
            onSelectedOptionIndex(this, args);
        }

        void HighlightSelectedTab()
        {
            foreach (SelectLayoutButtonComponent btn in this.buttons)
            {
                // A match means hide; see SelectLayoutButtonComponent.Highlight.
                btn.Highlight(btn.index == this.selectedIndex);
            }
        }

        private void CreateEmptyContainer()
        {
            this.container = new AbsoluteLayout
            {
                Padding = 5,
                Margin = 0,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
            };

            AbsoluteLayout.SetLayoutBounds(this.container, new Rect(0, 0, 1, 50));
            AbsoluteLayout.SetLayoutFlags(this.container, Microsoft.Maui.Layouts.AbsoluteLayoutFlags.SizeProportional);

            this.container.BackgroundColor = Color.FromArgb("#e5f3fd");
        }
        public void Render()
        {
            // A fresh container per call, so repeated renders never add a button twice to one
            // layout.
            CreateEmptyContainer();

            foreach (SelectLayoutButtonComponent btn in this.buttons)
            {
                this.container.Children.Add(btn);
            }

            HighlightSelectedTab();

            this.Content = this.container;
        }


    }
}
