/*
 * Shows one news item and its text. One constructor takes a News already loaded and fetches only
 * its paragraphs, using News.Id as the URL. The other takes a URL and fetches both the item and
 * its paragraphs. Both run the work on a background task between ShowLoading and HideLoading, and
 * the results reach bindings through SetProperty.
 */
using System;
using System.Threading.Tasks;
using NorvaTec.Models;
using NorvaTec.Services;

namespace NorvaTec.ViewModels
{
    public class NewsDetailViewModel : BaseViewModel
    {
        private readonly NewsRSSReaderService newsRSSReaderService;

        public NewsDetailViewModel(NewsRSSReaderService _newsRSSReaderService, News _news)
        {
            newsRSSReaderService = _newsRSSReaderService;

            News = _news;

            // Loading runs on a background task so the constructor returns at once; Paragraphs
            // stays empty until the content arrives and raises a change notification. The loading
            // dialog is hidden even when the content cannot be fetched.
            loadTask = Task.Run(async () =>
            {
                Dialog.ShowLoading("Carregant", null);
                try
                {
                    Paragraphs = await loadNewsParagraphs();
                }
                finally
                {
                    Dialog.HideLoading();
                }
            });
        }

        /// <summary>
        /// Here News stays null until LoadNewsWithUrl sets it, so bindings on News must cope with
        /// null at first. This task is not kept in loadTask.
        /// </summary>
        public NewsDetailViewModel(NewsRSSReaderService _newsRSSReaderService, string url)
        {
            newsRSSReaderService = _newsRSSReaderService;

            Task.Run(async () =>
            {
                Dialog.ShowLoading("Carregant", null);
                try
                {
                    await LoadNewsWithUrl(url);
                }
                finally
                {
                    Dialog.HideLoading();
                }
            });
        }

        /// <summary>
        /// The item is fetched before the paragraphs. An exception in the first call skips the
        /// second, and the caller's finally still hides the dialog.
        /// </summary>
        private async Task LoadNewsWithUrl(string url)
        {
            News = await this.newsRSSReaderService.LoadNewsWithURL(url);
            Paragraphs = await this.newsRSSReaderService.GetNewsContentWithURL(url);
        }

        private Task loadTask;

        /// <summary>
        /// Starts as an empty string rather than null, so a bound label shows nothing until the
        /// content arrives.
        /// </summary>
        private string _paragraphs = string.Empty;
        public string Paragraphs
        {
            get => _paragraphs;
            set => SetProperty(ref _paragraphs, value);
        }

        private News _news;
        public News News 
        { 
            get => _news; 
            set => SetProperty(ref _news, value); 
        }

        /// <summary>
        /// Passes News.Id where a URL is expected, so News must be set before this runs. The first
        /// constructor assigns News before it starts the task.
        /// </summary>
        private async Task<string> loadNewsParagraphs()
        {
            return await newsRSSReaderService.GetNewsContentWithURL(News.Id);
        }
    }
}
