/*
 * Presents one hospital service entry. It passes the entry's text fields through read-only and
 * sets null-based visibility flags once at construction. It derives an icon resource name from the
 * service type and builds a command that opens the entry's link in the browser, showing an alert
 * when that fails.
 */
using System;
using System.Windows.Input;

using NorvaTec.Models;

using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;

using Acr.UserDialogs;


namespace NorvaTec.ViewModels
{
    public class CenterServiceItemViewModel : BaseViewModel
    {
        HospitalServiceItem Item;

        public string ImageName { get; set; }

        public string Text
        {
            get { return Item.Text; }
        }

        public bool TextIsVisible { get; set; }

        public string Subtitle
        {
            get { return Item.Subtitle; }
        }

        public bool SubtitleIsVisible { get; set; }

        public string Title
        {
            get { return Item.Title; }
        }

        public bool TitleIsVisible { get; set; }

        public string TextLink
        {
            get { return Item.TextLink; }
        }

        public string Link
        {
            get { return Item.Link; }
        }

        public bool LinkIsVisible { get; set; }

        public ICommand OpenLink { get; }

        public CenterServiceItemViewModel(HospitalServiceItem serviceItem)
        {
            Item = serviceItem;

            // Item must already be set, since GetImageName reads Item.Type.
            ImageName = GetImageName();

            TextIsVisible = Text != null;
            TitleIsVisible = Title != null;
            SubtitleIsVisible = Subtitle != null;
            // TextLink has no flag of its own; the link row is shown or hidden by whether Link is
            // null.
            LinkIsVisible = Link != null;

            OpenLink = new Command(async () =>
            {
                try
                {
                    // The Uri constructor throws on a null Link (ArgumentNullException) and on a
                    // relative or malformed one (UriFormatException), so both reach the catch.
                    await Browser.Default.OpenAsync(new System.Uri(Link));
                }
                catch (Exception)
                {
                    // This sets the global default OK text for Acr.UserDialogs, and the alert is
                    // fired without being awaited.
                    AlertConfig.DefaultOkText = "Continuar";
                    UserDialogs.Instance.AlertAsync("No s'ha pogut obrir l'enllaç. Disculpeu les molèsties.");
                }
            });
        }

        /// <summary>
        /// Maps a type key to an icon resource name. "quiosc_floristeria_regals" maps to the
        /// shorter "icon_service_quiosc", and any other key, including null, gets
        /// "img_default_icon".
        /// </summary>
        string GetImageName()
        {
            switch (Item.Type)
            {
                case "unitat_atencio_usuari":
                    return "icon_service_unitat_atencio_usuari";
                case "documentacio_clinica":
                    return "icon_service_documentacio_clinica";
                case "servei_televisio":
                    return "icon_service_servei_televisio";
                case "restaurant_cafeteria":
                    return "icon_service_restaurant_cafeteria";
                case "maquines_expenedores":
                    return "icon_service_maquines_expenedores";
                case "quiosc_floristeria_regals":
                    return "icon_service_quiosc";
                case "perruqueria":
                    return "icon_service_perruqueria";
                case "wifi":
                    return "icon_service_wifi";
                case "caixer_automatic":
                    return "icon_service_caixer_automatic";
                case "capella":
                    return "icon_service_capella";
                case "atencio_espiritual":
                    return "icon_service_atencio_espiritual";
                case "aparcament":
                    return "icon_service_aparcament";
                default:
                    return "img_default_icon";
            }
        }
    }
}
