/*
 * Extends the large image button with a bell icon in grid column 2 that shows a subscription
 * state. Tapping the bell does not toggle the state at once: it sends
 * ChangeGroupSubscriptionEventArgs with the requested new state and a callback. Only when that
 * callback receives Confirm true does the state flip and the icon reload. Taps on the rest of the
 * layout go through the base OnClicked.
 */
using System;
using Microsoft.Maui.Controls;

namespace NorvaTec.Classes.UI
{
    public class CheckboxImageButtonLargeComponent : ImageButtonLargeComponent
    {
        bool IsChecked;
        ImageButton SubscriptionButton;

        private event EventHandler onCheckboxChanged;

        /// <summary>
        /// The bell shows isChecked; tapping it raises onCheckboxChangedEventHandler with
        /// ChangeGroupSubscriptionEventArgs, and tapping the text raises onClickedEventHandler.
        /// </summary>
        public CheckboxImageButtonLargeComponent(string text, string imageSource, string index, bool isChecked, EventHandler onClickedEventHandler, EventHandler onCheckboxChangedEventHandler)
            : base(index, onClickedEventHandler)
        {
            IsChecked = isChecked;
            onCheckboxChanged = onCheckboxChangedEventHandler;

            // The grid comes from the base class and must exist before the bell is added to it.
            Grid layout = CreateLayout(text, imageSource, OnButtonPressed);

            SubscriptionButton = new ImageButton
            {
                AutomationId = "SubscriptionButton_" + index,
                WidthRequest = 40,
                HeightRequest = 40
            };
            SubscriptionButton.Clicked += Button_Clicked;
            layout.Add(SubscriptionButton, 2, 0);
            // Sets the initial icon from isChecked once the button exists.
            ReloadSubscriptionButtonImage();

            Content = layout;
        }

        private void ReloadSubscriptionButtonImage()
        {
            SubscriptionButton.Source = IsChecked ? "icona_notificacio_activa_positiu" : "icona_notificacio_positiu";
        }

        private void Button_Clicked(object sender, EventArgs e)
        {
            // Subscribe is fixed at tap time as the opposite of IsChecked. For example, with
            // IsChecked false the request says Subscribe true, and only a confirmed callback turns
            // IsChecked to true and shows the active icon.
            ChangeGroupSubscriptionEventArgs eventArgs = new ChangeGroupSubscriptionEventArgs
            {
                GroupId = buttonIndex,
                Subscribe = !IsChecked,
                ConfirmationCallback = new EventHandler(
                    delegate (object s, EventArgs userResponse) {
                        // The confirmation must arrive as
                        // ChangeGroupSubscriptionConfirmationEventArgs, or the cast throws
                        // InvalidCastException.
                        ChangeGroupSubscriptionConfirmationEventArgs confirmEventArgs = (ChangeGroupSubscriptionConfirmationEventArgs)userResponse;
                        if (confirmEventArgs.Confirm)
                        {
                            IsChecked = !IsChecked;
                            ReloadSubscriptionButtonImage();
                        }
                    }
                )
            };
            // Without a handler, the request goes nowhere and the state stays unchanged.
            onCheckboxChanged?.Invoke(this, eventArgs);
        }

        private void OnButtonPressed(object sender, EventArgs e)
        {
            OnClicked();
        }
    }
}
