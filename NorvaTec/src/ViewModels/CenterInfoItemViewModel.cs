/*
 * Wraps one hospital info entry for display. It passes the entry's fields through read-only and
 * sets each visibility flag from whether its field is non-null. It splits Text on '#' into up to
 * five separately shown lines and picks an icon name from Type. It also builds commands that open
 * a phone dialer, a maps app or a web link through the platform browser. All flags and Text1–Text5
 * are computed once in the constructor as plain auto-properties, so later edits to them raise no
 * change notification.
 */
using System.Windows.Input;
using Acr.UserDialogs;

using NorvaTec.Models;
using NorvaTec.Views;

using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;


namespace NorvaTec.ViewModels
{
    public class CenterInfoItemViewModel : BaseViewModel
    {
        /// <summary>
        /// Assigned only in the constructor; every pass-through getter below reads it, so it must
        /// be set before any of them run.
        /// </summary>
        HospitalInfoItem Item;

        public string Type
        {
            get { return Item.Type; }
        }

        public string Text
        {
            get { return Item.Text; }
        }

        public bool TextIsVisible { get; set; }

        public string Text1 { get; set; }

        public bool Text1IsVisible { get; set; }

        public string Text2 { get; set; }

        public bool Text2IsVisible { get; set; }

        public string Text3 { get; set; }

        public bool Text3IsVisible { get; set; }

        public string Text4 { get; set; }

        public bool Text4IsVisible { get; set; }

        public string Text5 { get; set; }

        public bool Text5IsVisible { get; set; }

        public string Title
        {
            get { return Item.Title; }
        }

        public bool TitleIsVisible { get; set; }

        public string TextPhoneA
        {
            get { return Item.TextPhoneA; }
        }

        public bool TextPhoneAIsVisible { get; set; }

        public string PhoneA
        {
            get { return Item.PhoneA; }
        }

        public bool PhoneAIsVisible { get; set; }

        public string TextPhoneB
        {
            get { return Item.TextPhoneB; }
        }

        public bool TextPhoneBIsVisible { get; set; }

        public string PhoneB
        {
            get { return Item.PhoneB; }
        }

        public bool PhoneBIsVisible { get; set; }

        public string TextLink
        {
            get { return Item.TextLink; }
        }

        public bool OpenInMapIsVisible { get; set; }

        public string Link
        {
            get { return Item.Link; }
        }

        public bool LinkIsVisible { get; set; }

        public ICommand CallPhoneA { get; }
        public ICommand CallPhoneB { get; }
        public ICommand OpenMap { get; }
        public ICommand OpenLink { get; }

        public string ImageName { get; set; }

        public CenterInfoItemViewModel(HospitalInfoItem infoItem)
        {
            Item = infoItem;

            // Must come after Item is assigned, because GetImageName switches on Item.Type.
            ImageName = GetImageName();

            // Visibility depends only on null: an empty string still counts as present and shows
            // an empty element.
            TextIsVisible = Text != null;
            TitleIsVisible = Title != null;
            TextPhoneAIsVisible = TextPhoneA != null;
            TextPhoneBIsVisible = TextPhoneB != null;
            PhoneAIsVisible = PhoneA != null;
            PhoneBIsVisible = PhoneB != null;
            // The map button needs both coordinates; if either is missing, OpenMap has nothing to
            // point at.
            OpenInMapIsVisible = Item.Lat != null && Item.Lon != null;
            LinkIsVisible = Link != null;

            // Every slot starts hidden so that slots with no matching '#' piece stay collapsed.
            Text1IsVisible = false;
            Text2IsVisible = false;
            Text3IsVisible = false;
            Text4IsVisible = false;
            Text5IsVisible = false;

            if (TextIsVisible)
            {
                // Example: "A#B#" splits into ["A","B",""], which shows Text1="A" and Text2="B"
                // and also makes Text3 visible with an empty string.
                string[] texts = Text.Split('#');

                // Only the first five indices match a case.
                for (int j = 0; j < texts.Length; ++j)
                {
                    switch (j)
                    {
                        case 0:
                            Text1 = texts[j];
                            Text1IsVisible = true;
                            break;
                        case 1:
                            Text2 = texts[j];
                            Text2IsVisible = true;
                            break;
                        case 2:
                            Text3 = texts[j];
                            Text3IsVisible = true;
                            break;
                        case 3:
                            Text4 = texts[j];
                            Text4IsVisible = true;
                            break;
                        case 4:
                            Text5 = texts[j];
                            Text5IsVisible = true;
                            break;
                    }
                }
            }

            CallPhoneA = new Command(async () =>
            {
                // The number is appended to "tel:" exactly as stored; the OS handler decides what
                // to do with the resulting URI.
                await Browser.Default.OpenAsync(new System.Uri("tel:" + PhoneA));
            });

            CallPhoneB = new Command(async () =>
            {
                await Browser.Default.OpenAsync(new System.Uri("tel:" + PhoneB));
            });

            OpenMap = new Command(async () =>
            {
                string uri;

                // Android gets a Google Maps URL and every other platform gets an Apple Maps URL.
                // Both put the coordinates, joined by a comma, into daddr as the destination.
                if (DeviceInfo.Platform == DevicePlatform.Android)
                {
                    uri = "http://maps.google.com/?daddr=" + Item.Lat + "," + Item.Lon;
                }
                else
                {
                    uri = "http://maps.apple.com/?daddr=" + Item.Lat + "," + Item.Lon;
                }

                await Browser.Default.OpenAsync(new System.Uri(uri));
            });

            OpenLink = new Command(async () =>
            {
                try
                {
                    // As with the service and project links, a null or malformed Link throws here
                    // and is turned into the alert below.
                    await Browser.Default.OpenAsync(new System.Uri(Link));
                }
                catch (Exception)
                {
                    // This assignment changes the default OK label for all later Acr.UserDialogs
                    // alerts. AlertAsync is not awaited, so the command finishes without waiting
                    // for the alert to close.
                    AlertConfig.DefaultOkText = "Continuar";
                    UserDialogs.Instance.AlertAsync("No s'ha pogut obrir l'enllaç. Disculpeu les molèsties.");
                }
            });
        }

        /// <summary>
        /// An unknown or null Type falls to default and returns "", so no icon name is set, unlike
        /// the service items, which fall back to a default icon.
        /// </summary>
        string GetImageName()
        {
            switch (Item.Type)
            {
                case "location":
                    return "location_icon";
                case "phone":
                    return "phone_icon";
                case "bus":
                    return "bus_icon";
                default:
                    return "";
            }
        }
    }
}
