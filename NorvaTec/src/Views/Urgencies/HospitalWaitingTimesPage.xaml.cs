using NorvaTec.Services;
using NorvaTec.ViewModels;
using NorvaTec.Views.Shared;

namespace NorvaTec.Views.Urgencies;

/// <summary>
/// Shows the emergency waiting times of one hospital, titled with its name.
/// </summary>
[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class HospitalWaitingTimesPage : ZenratoContentPage
{
    private readonly WaitingTimesRestAPIClientService waitingTimesRestAPIClientService;
    private HospitalWaitingTimesViewModel viewModel;
    private bool PageAppeared = false;

    public HospitalWaitingTimesPage(WaitingTimesRestAPIClientService _waitingTimesRestAPIClientService, string title, string hospitalId)
    {
        waitingTimesRestAPIClientService = _waitingTimesRestAPIClientService;

        InitializeComponent();

        NavigationPage.SetBackButtonTitle(this, "");
        Title = title;

        BindingContext = viewModel = new HospitalWaitingTimesViewModel(waitingTimesRestAPIClientService, hospitalId);
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();

        // Loaded on the first appearance only, so coming back to the page keeps the list.
        if (!PageAppeared)
        {
            PageAppeared = true;
            viewModel.LoadWaitingTimesCommand.Execute(null);
        }
    }
}
