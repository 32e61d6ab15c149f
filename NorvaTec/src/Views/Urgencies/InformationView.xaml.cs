/*
 * Backs an urgencies information panel whose two event handlers send the user to the store listing
 * of an external app, picking the store link by platform.
 */
using NorvaTec.Services;

namespace NorvaTec.Views.Urgencies
{
    public partial class InformationView : ContentView
    {
        public InformationView()
        {
            InitializeComponent();
        }
        public async void OpenAppCatSalutResponInBrowser(
            Object sender, EventArgs args)
        {
            // Android opens the store's web address in the browser, while every other platform,
            // not only iOS, passes an itms-apps address to the launcher so the store app handles
            // it.
            if (DeviceInfo.Platform == DevicePlatform.Android)
            {
                await Browser.Default.OpenAsync(
                    new Uri("https://play.google.com/store/apps/details?id=cat.gencat.mobi.sem"));
            }
            else
            {
                await Launcher.OpenAsync(
                    new Uri("itms-apps://apps.apple.com/es/app/061-catsalut-respon/id868757784"));
            }
        }

        public async void OpenAppFarmaciesInBrowser(
            Object sender, EventArgs args)
        {
            // Same platform split as the handler above, for a second app.
            if (DeviceInfo.Platform == DevicePlatform.Android)
            {
                await Browser.Default.OpenAsync(
                    new Uri("https://play.google.com/store/apps/details?id=net.cofb.android.farmaguia"));
            }
            else
            {
                await Launcher.OpenAsync(
                    new Uri("itms-apps://apps.apple.com/es/app/farmaguia/id554141855"));
            }
        }
    }
}
