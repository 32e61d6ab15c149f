namespace NorvaTec.Views.Shared;

/// <summary>
/// Shows a web address inside the app; it is pushed modally, so its toolbar item closes it.
/// </summary>
[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class WebViewPage : ZenratoContentPage
{
    public WebViewPage(string title, string url)
    {
        InitializeComponent();

        Title = title;
        ContentWebView.Source = url;
    }

    private async void OnDismissButtonClicked(object sender, EventArgs e)
    {
        await Navigation.PopModalAsync();
    }
}
