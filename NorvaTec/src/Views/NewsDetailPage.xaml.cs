using NorvaTec.Classes.Utils;
using NorvaTec.Models;
using NorvaTec.Services;
using NorvaTec.ViewModels;
using NorvaTec.Views.Shared;

namespace NorvaTec.Views
{
    /// <summary>
    /// One news item with its article text, loaded by the view model.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewsDetailPage : ZenratoContentPage
    {
        private readonly NewsRSSReaderService newsRSSReaderService;

        private NewsDetailViewModel viewModel;

        /// <summary>
        /// From the news list, with the item already read from the feed.
        /// </summary>
        public NewsDetailPage(NewsRSSReaderService _newsRSSReaderService, News _news)
        {
            newsRSSReaderService = _newsRSSReaderService;
            InitializePage();

            BindingContext = viewModel = new NewsDetailViewModel(newsRSSReaderService, _news);
        }

        /// <summary>
        /// From a news notification, which only carries the item's link: the item is looked up in
        /// the feed.
        /// </summary>
        public NewsDetailPage(string idNews)
        {
            newsRSSReaderService = ServiceHelper.Get<NewsRSSReaderService>();
            InitializePage();

            BindingContext = viewModel = new NewsDetailViewModel(newsRSSReaderService, idNews);
        }

        private void InitializePage()
        {
            Section = new Section
            {
                Id = SectionIdentificator.NOTICIES,
                Title = "Notícies",
                IsRoot = false,
                Image = "icona_menu_principal_noticies",
                IsRestricted = false
            };

            InitializeComponent();

            NavigationPage.SetBackButtonTitle(this, "");
            Title = "Notícies";
        }
    }
}
