/*
 * Loads the survey list through the REST client into an observable collection. Each survey is
 * wrapped in a SurveyItemViewModel whose command opens the survey's link in the system browser. A
 * null or invalid response hides the loader, shows an alert and leaves the current list untouched.
 * Otherwise the list is cleared and refilled in the server's order.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;

using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;

using NorvaTec.Models;
using NorvaTec.Services;
using NorvaTec.Views;

using Acr.UserDialogs;


namespace NorvaTec.ViewModels
{
    /// <summary>
    /// Lists the surveys the server offers, each with a command to take it.
    /// </summary>
    public class SurveysViewModel : BaseViewModel
    {
        readonly SurveysRestAPIClientService surveysRestAPIClientService;
        SurveysPage PageDelegate;

        public ObservableCollection<SurveyItemViewModel> Surveys { get; set; }

        public Command LoadSurveysCommand { get; set; }

        public SurveysViewModel(SurveysRestAPIClientService _surveysRestAPIClientService, SurveysPage _pageDelegate)
        {
            surveysRestAPIClientService = _surveysRestAPIClientService;
            PageDelegate = _pageDelegate;

            Surveys = new ObservableCollection<SurveyItemViewModel>();
            LoadSurveysCommand = new Command(async () => await ExecuteLoadSurveysCommand());
        }

        async Task ExecuteLoadSurveysCommand()
        {
            Dialog.ShowLoading("Carregant");

            var response = await surveysRestAPIClientService.GetSurveys();
            if (response == null || !response.Valid)
            {
                Dialog.HideLoading();
                Dialog.Alert("No s'han pogut carregar les enquestes, provi-ho més tard.");
                return;
            }

            // Clearing only after a valid response keeps the previous surveys on screen when
            // loading fails.
            Surveys.Clear();
            foreach (var survey in response.Surveys)
            {
                Surveys.Add(new SurveyItemViewModel(survey));
            }

            Dialog.HideLoading();
        }
    }

    /// <summary>
    /// Presents one survey with a command to open its link in the browser.
    /// </summary>
    public class SurveyItemViewModel : BaseViewModel
    {
        Survey Item;

        public string Title
        {
            get { return Item.Title; }
        }

        public string Description
        {
            get { return Item.Description; }
        }

        public string Link
        {
            get { return Item.Link; }
        }

        public ICommand OpenSurvey { get; }

        public SurveyItemViewModel(Survey survey)
        {
            Item = survey;

            OpenSurvey = new Command(async () =>
            {
                try
                {
                    // The Uri constructor throws on an empty, null or malformed link, so those
                    // cases end in the same alert as a browser failure.
                    await Browser.Default.OpenAsync(new System.Uri(Link));
                }
                catch (Exception)
                {
                    // This sets the library's default OK text for every later alert, not only this
                    // one.
                    AlertConfig.DefaultOkText = "Continuar";
                    await UserDialogs.Instance.AlertAsync("No s'ha pogut obrir l'enllaç. Disculpeu les molèsties.");
                }
            });
        }
    }
}
