/*
 * Builds the patient information tab and lets its video player take over the whole page in
 * landscape. The constructor creates the view model from the two services, the patient id and this
 * view, and makes it the binding context. It then sizes the video area from the main page width.
 * The page calls setOriginalLayout to save its normal content, and then calls UpdateView on each
 * display change. UpdateView either puts that saved content back or swaps in the video player
 * alone.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;

using NorvaTec.Services;
using NorvaTec.ViewModels.MySpace;

namespace NorvaTec.Views.MySpace
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HospitalitzedPatientInformationView : ContentView
    {
        private readonly HospitalizedPatientPersistentDataStore hospitalizedPatientPersistentDataStore;
        private readonly HospitalizedPatientRestAPIClientService hospitalizedPatientRestAPIClientService;

        /// <summary>
        /// Serves as this view's binding context, and in landscape it also becomes the parent
        /// page's binding context.
        /// </summary>
        public HospitalizedPatientInformationViewModel viewModel;

        public HospitalitzedPatientInformationView(HospitalizedPatientPersistentDataStore _hospitalizedPatientPersistentDataStore,
                                                   HospitalizedPatientRestAPIClientService _hospitalizedPatientRestAPIClientService,
                                                   HospitalizedPatientPage _delegatePage,
                                                   string patientId)
        {
            this.hospitalizedPatientPersistentDataStore = _hospitalizedPatientPersistentDataStore;
            this.hospitalizedPatientRestAPIClientService = _hospitalizedPatientRestAPIClientService;

            this.BindingContext = this.viewModel = new HospitalizedPatientInformationViewModel(
                this.hospitalizedPatientPersistentDataStore,
                this.hospitalizedPatientRestAPIClientService,
                this,
                patientId);
            
            InitializeComponent();

            // The height is 0.566 of the width, so a 400-wide page gives a 400 by 226.4 video area
            // for both the layout and the player.
            this.VideoContentLayout.WidthRequest = Application.Current.MainPage.Width;
            this.VideoContentLayout.HeightRequest = Application.Current.MainPage.Width * 0.566f;
            this.VideoTag.HeightRequest = Application.Current.MainPage.Width * 0.566f;
            this.VideoTag.WidthRequest = Application.Current.MainPage.Width;
        }

        /// <summary>
        /// Holds the page content saved by setOriginalLayout, which portrait mode puts back on the
        /// page.
        /// </summary>
        View originalView { get; set; }

        internal void UpdateView(DisplayInfoChangedEventArgs args, HospitalizedPatientPage parentPage)
        {
            // The choice is made on the calling thread, and the dispatched block below only
            // applies it.
            bool goesToOriginal = false;
            // Portrait restores the whole tab; landscape shows the video alone.
            if (args.DisplayInfo.Orientation != DisplayOrientation.Landscape)
            {
                this.VideoContentLayout.WidthRequest = Application.Current.MainPage.Width;
                this.VideoContentLayout.HeightRequest = Application.Current.MainPage.Width * 0.566f;
                this.VideoTag.HeightRequest = Application.Current.MainPage.Width * 0.566f;
                this.VideoTag.WidthRequest = Application.Current.MainPage.Width;

                goesToOriginal = true;
            }
            else
            {
                // In landscape the player uses the full page height rather than the 0.566 ratio.
                this.VideoTag.HeightRequest = Application.Current.MainPage.Height;
                this.VideoTag.WidthRequest = Application.Current.MainPage.Width;

                goesToOriginal = false;
            }


            // Ensure all UI updates are on the main thread
            this.Dispatcher.Dispatch(() =>
            {
                if (goesToOriginal)
                {
                    parentPage.BindingContext = originalView;
                    parentPage.Content = originalView;

                    // The player is rebound to the view model once the saved layout replaces it as
                    // page content.
                    this.VideoTag.BindingContext = viewModel;
                }
                else
                {
                    parentPage.BindingContext = viewModel;
                    parentPage.Content = this.VideoTag;
                }
            });
        }

        /// <summary>
        /// Call this while the page still shows its normal layout, before any landscape update
        /// swaps Content.
        /// </summary>
        internal void setOriginalLayout(HospitalizedPatientPage hospitalizedPatientPage)
        {
            this.originalView = hospitalizedPatientPage.Content;
        }
    }
}
