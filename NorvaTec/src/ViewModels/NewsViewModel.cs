using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;
using NorvaTec.Models;
using NorvaTec.Services;
using NorvaTec.Views;

namespace NorvaTec.ViewModels
{
    /// <summary>
    /// The news of the hospital's feed, loaded by LoadNewsCommand.
    /// </summary>
    public class NewsViewModel : BaseViewModel
    {
        readonly NewsRSSReaderService newsRSSReaderService;
        readonly NewsPage PageDelegate;

        public ObservableCollection<News> News { get; set; }

        public Command LoadNewsCommand { get; set; }

        public NewsViewModel(NewsRSSReaderService _newsRSSReaderService, NewsPage _pageDelegate)
        {
            newsRSSReaderService = _newsRSSReaderService;
            PageDelegate = _pageDelegate;

            News = new ObservableCollection<News>();

            LoadNewsCommand = new Command(async () =>
            {
                await ExecuteLoadNewsCommand();
            });
        }

        /// <summary>
        /// Replaces the list with the feed's news; a feed that cannot be read or parsed leaves the
        /// list as it was and shows an error.
        /// </summary>
        async Task ExecuteLoadNewsCommand()
        {
            Dialog.ShowLoading("Carregant");

            NewsResponse response;
            try
            {
                response = await newsRSSReaderService.GetNews();
            }
            catch (Exception)
            {
                Dialog.HideLoading();
                await PageDelegate.DisplayAlert("Error", "No s'han pogut carregar les notícies. Proveu-ho més tard.", "Continuar");
                return;
            }

            News.Clear();
            foreach (News item in response.News)
            {
                News.Add(item);
            }

            Dialog.HideLoading();
        }
    }
}
