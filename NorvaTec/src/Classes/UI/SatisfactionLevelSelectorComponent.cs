/*
 * Builds a horizontal row of image buttons, one per satisfaction level, where the chosen level
 * shows its selected image and the rest show their unselected one. Each AddButton call creates a
 * SatisfactionLevelButtonComponent tagged with the next level value and then rebuilds the whole
 * grid, so the row is complete after the last call. A tap raises the caller's handler first and
 * the selector's own highlight handler second, which records the level and refreshes every button.
 * While nothing is selected (UNDEFINED), every button shows its selected image.
 */
using System;
using System.Collections.Generic;
using Microsoft.Maui.Controls.Xaml;

namespace NorvaTec.Classes.UI
{
    /// <summary>
    /// Carries the level of the tapped button from the button to both of its handlers.
    /// </summary>
    public class SatisfactionLevelButtonEventArgs : EventArgs
    {
        public SatisfactionLevel buttonIndex { get; set; }

    }
    public class SatisfactionLevelButtonComponent : ContentView
    {
        ImageButton imageButton;

        String imageNameSelected;
        String imageNameUnselected;

        int buttonWidth;

        /// <summary>
        /// Public so the selector can compare each button's level with the selected one.
        /// </summary>
        public SatisfactionLevel satisfactionLevelIndex;

        private event EventHandler onTabSelected;

        private event EventHandler onHighlightTab;

        public SatisfactionLevelButtonComponent(string imageNameSelected, string imageNameUnselected, int buttonWidth, SatisfactionLevel satisfactionLevel,
            EventHandler onHighlightTabEventHandler, EventHandler onTabSelectedEventHandler)
        {
            this.imageNameSelected = imageNameSelected;
            this.imageNameUnselected = imageNameUnselected;
            this.buttonWidth = buttonWidth;
            this.satisfactionLevelIndex = satisfactionLevel;
            this.onHighlightTab = onHighlightTabEventHandler;
            this.onTabSelected = onTabSelectedEventHandler;

            // The AutomationId appends the enum's text form to the prefix; the button starts
            // unselected and is square, buttonWidth on each side.
            this.imageButton = new ImageButton
            {
                AutomationId = "SatisfactionLevelButton_" + satisfactionLevel,
                Source = imageNameUnselected,
                WidthRequest = buttonWidth,
                HeightRequest = buttonWidth,
                BackgroundColor = Colors.Transparent
            };
            this.imageButton.Clicked += OnImageButtonClicked;
            this.Content = this.imageButton;
        }

        /// <summary>
        /// Swaps only the image source: true shows the selected image, false the unselected one.
        /// </summary>
        public void Highlight(bool value)
        {
            if (value)
            {
                imageButton.Source = imageNameSelected;
            }
            else
            {
                imageButton.Source = imageNameUnselected;
            }
        }

        void OnClicked()
        {
            // Both handlers must be set or the tap does nothing at all, including no highlight; a
            // selector button added with a null select handler therefore ignores taps.
            if(onTabSelected != null && onHighlightTab != null)
            {
                SatisfactionLevelButtonEventArgs args = new SatisfactionLevelButtonEventArgs();
                args.buttonIndex = satisfactionLevelIndex;

                // The caller's handler runs before the highlight changes, so it sees the previous
                // visual state.
                onTabSelected(this, args);
                onHighlightTab(this, args);
            }
        }

        private void OnImageButtonClicked(object sender, EventArgs e) { OnClicked(); }
    }

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public class SatisfactionLevelSelectorComponent : ContentView
    {
        /// <summary>
        /// Kept in add order; a button's position here becomes its grid column.
        /// </summary>
        List<SatisfactionLevelButtonComponent> buttons;

        Grid groupGrid;
        /// <summary>
        /// UNDEFINED means no choice yet, which lights every button rather than none.
        /// </summary>
        SatisfactionLevel selectedSatisfactionLevelIndex = SatisfactionLevel.UNDEFINED;

        /// <summary>
        /// Level given to the next added button; it starts at the enum's default value (underlying
        /// 0) and goes up by one per AddButton, so the third button added gets the level whose
        /// underlying value is 2.
        /// </summary>
        SatisfactionLevel currentIndex;

        private int buttonWidth = 100;

        /// <summary>
        /// Sets the square size used for every button added afterwards; 100 when omitted.
        /// </summary>
        public SatisfactionLevelSelectorComponent(int buttonWidth_ = 100)
        {
            this.buttonWidth = buttonWidth_;

            buttons = new List<SatisfactionLevelButtonComponent>();
        }

        public void AddButton(string imageNameSelected, string imageNameUnselected, EventHandler onSelectEventHandler = null)
        {
            SatisfactionLevelButtonComponent btn = new SatisfactionLevelButtonComponent(imageNameSelected, imageNameUnselected, this.buttonWidth,
                this.currentIndex, onHighlightTabEventHandler, onSelectEventHandler)
            {
                Padding = 0,
                Margin = 0,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Center,

                WidthRequest = this.buttonWidth,
                BackgroundColor = Colors.Transparent
            };

            AbsoluteLayout.SetLayoutBounds(btn, new Rect(0, 0, 1, this.buttonWidth));
            AbsoluteLayout.SetLayoutFlags(btn, Microsoft.Maui.Layouts.AbsoluteLayoutFlags.HeightProportional);

            this.buttons.Add(btn);

            // Advanced only after the new button has taken the current value.
            currentIndex++;

            // Rebuilds the whole row rather than appending just the new button.
            RenderButtons();
        }

        void onHighlightTabEventHandler(object sender, EventArgs args)
        {
            // The cast holds because only this selector's buttons call this handler, and they
            // always pass SatisfactionLevelButtonEventArgs.
            selectedSatisfactionLevelIndex = ((SatisfactionLevelButtonEventArgs)args).buttonIndex;
            HighlightSelectedTab();
        }
        /// <summary>
        /// Changes the highlight from code without raising any caller handler; passing UNDEFINED
        /// lights all buttons.
        /// </summary>
        public void SelectTabAtIndex(SatisfactionLevel index)
        {
            selectedSatisfactionLevelIndex = index;
            HighlightSelectedTab();
        }

        void HighlightSelectedTab()
        {
            // With UNDEFINED every button is lit; otherwise only the one whose level matches, so a
            // level that no button carries leaves them all unlit.
            foreach (SatisfactionLevelButtonComponent btn in this.buttons)
            {
                if(this.selectedSatisfactionLevelIndex == SatisfactionLevel.UNDEFINED)
                { 
                    btn.Highlight(true);
                }
                else
                {
                    btn.Highlight(btn.satisfactionLevelIndex == this.selectedSatisfactionLevelIndex);
                }
            }
        }

        private void CreateEmptyGrid()
        {
            // A fresh grid replaces the previous one on every render, so column definitions from
            // earlier renders never pile up.
            this.groupGrid = new Grid
            {
                Padding = 0,
                Margin = 0,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start,
            };

            AbsoluteLayout.SetLayoutBounds(this.groupGrid, new Rect(0, 0, 1, this.buttonWidth));
            AbsoluteLayout.SetLayoutFlags(this.groupGrid, Microsoft.Maui.Layouts.AbsoluteLayoutFlags.HeightProportional);

            this.groupGrid.BackgroundColor = Colors.Transparent;

            // One star row that takes the full height.
            this.groupGrid.RowDefinitions.Add(item: new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
        }
        public void RenderButtons()
        {
            CreateEmptyGrid();

            int idx = 0;
            // One equal star column per button; with five buttons each column gets a fifth of the
            // width.
            for (idx = 0; idx < this.buttons.Count; idx++)
            {
                this.groupGrid.ColumnDefinitions.Add(item: new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            }

            idx = 0;
            foreach(SatisfactionLevelButtonComponent btn in this.buttons)
            {
                Grid.SetColumn(btn, idx);
                Grid.SetRow(btn, 0);

                this.groupGrid.Children.Add(btn);
                idx++;
            }

            // Reapplied so a newly added button, created with its unselected image, matches the
            // current selection, e.g. lit while nothing is selected.
            HighlightSelectedTab();

            this.Content = this.groupGrid;
        }
    }
}
