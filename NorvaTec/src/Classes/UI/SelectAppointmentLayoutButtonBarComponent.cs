/*
 * Shows a pale blue bar holding two icon buttons, calendar at index 0 and list at index 1, placed
 * at the same spot near the right edge. Highlight hides the selected button, so only the other
 * icon is visible and the pair works as a toggle: tapping it selects its index, swaps which icon
 * shows, and forwards the same event args to the caller's handler. The constructor adds both
 * buttons before Render places them in a new container.
 */
using System;
using System.Collections.Generic;
using Microsoft.Maui.Controls.Xaml;

namespace NorvaTec.Classes.UI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public class SelectAppointmentLayoutButtonBarComponent : ContentView
    {
        List<SelectAppointmentLayoutButtonComponent> buttons;

        AbsoluteLayout container;

        private event EventHandler onSelectedOptionIndex;

        /// <summary>
        /// Starting at 1 hides the list button, so the calendar icon shows first.
        /// </summary>
        private int selectedIndex = 1;


        public SelectAppointmentLayoutButtonBarComponent(EventHandler onSelectedOptionEventHandler)
        {
            onSelectedOptionIndex = onSelectedOptionEventHandler;

            this.buttons = new List<SelectAppointmentLayoutButtonComponent>();

            AddButton(new Image { Source = "calendar_icon" }, 0, onSelectTabEventHandler);
            AddButton(new Image { Source = "list_icon" }, 1, onSelectTabEventHandler);

            Render();
        }

        public void AddButton(Image image, int index, EventHandler onSelectEventHandler = null)
        {
            SelectAppointmentLayoutButtonComponent btn = new SelectAppointmentLayoutButtonComponent(image, index, onSelectEventHandler)
            {
                Padding = 0,
                Margin = 0,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Center
            };

            // x is the page width minus 52, e.g. a width of 400 gives 348; the width is read once,
            // when the button is added, and is -1 if the page has not been laid out yet.
            double currentWidth = Application.Current.MainPage.Width;
            double imageSize = 30;
            double offsetX = 22;

            // The image sits at the origin of the button's own layout, 30 by 30.
            AbsoluteLayout.SetLayoutBounds(image, new Rect(0, 0, imageSize, imageSize));
            AbsoluteLayout.SetLayoutBounds(btn, new Rect(currentWidth - (imageSize + offsetX), 5, imageSize, imageSize));

            this.buttons.Add(btn);
        }


        void onSelectTabEventHandler(object sender, EventArgs args)
        {
            // The cast holds since only the buttons built here call this, with
            // SelectAppointmentLayoutButtonEventArgs.
            selectedIndex = ((SelectAppointmentLayoutButtonEventArgs)args).buttonIndex;
            HighlightSelectedTab();

            // The caller gets the bar as sender and the new index in the args' buttonIndex.
            onSelectedOptionIndex(this, args);
        }

        void HighlightSelectedTab()
        {
            foreach (SelectAppointmentLayoutButtonComponent btn in this.buttons)
            {
                // True for the selected button, which Highlight turns into hidden.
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
            // A new container on each call, so calling Render again does not put the buttons twice
            // into one layout.
            CreateEmptyContainer();

            foreach (SelectAppointmentLayoutButtonComponent btn in this.buttons)
            {
                this.container.Children.Add(btn);
            }

            HighlightSelectedTab();

            this.Content = this.container;
        }


    }
}
