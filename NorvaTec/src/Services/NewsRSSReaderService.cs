/*
 * Reads a news RSS feed whose address comes from app preferences, turns each item into a News
 * model, and fetches the body text of a single article page. GetNews loads the feed through
 * LoadRssFeed, where every item element becomes an RSSItem whose text fields are copied into News.
 * LoadNewsWithURL calls GetNews and picks the item whose Id matches a link, so it downloads the
 * whole feed again on every call.
 */
using NorvaTec.Models;
using HtmlAgilityPack;
using Microsoft.Maui.ApplicationModel;
using System.Xml.Linq;
using System.Net.Http.Headers;

namespace NorvaTec.Services
{
    public class NewsRSSReaderService
    {
        /// <summary>
        /// Preferences key of the news feed URL; the hospital's feed when it is not set.
        /// </summary>
        public const string NewsFeedUrlKey = "news_feed_url";

        /// <summary>
        /// Holds the list from the most recent GetNews call; each load replaces it rather than
        /// merging.
        /// </summary>
        private List<News> news;

        public NewsRSSReaderService()
        {
        }

        /// <summary>
        /// Downloads an article page and returns the trimmed text of its element with id
        /// content-core. A page without that element makes documentNode null and the call throws.
        /// HttpClient also throws when the response is larger than the 256000-byte buffer limit.
        /// </summary>
        public async Task<string> GetNewsContentWithURL(string url)
        {
            HttpClient httpClient = new HttpClient();
            httpClient.DefaultRequestHeaders.Accept.Clear();
            httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("text/html"));
            httpClient.MaxResponseContentBufferSize = 256000;
            var response = await httpClient.GetAsync(url);
            var result = await response.Content.ReadAsStringAsync();

            var htmlDocument = new HtmlDocument();
            htmlDocument.LoadHtml(result);
            var documentNode = htmlDocument.GetElementbyId("content-core");
            // InnerText leaves entities as written, so the literal carriage-return entity is
            // turned into a newline here.
            return documentNode.InnerText.Trim().Replace("&#13;", "\n");
        }

        public async Task<NewsResponse> GetNews()
        {
            // A feed address saved in Preferences under NewsFeedUrlKey wins; otherwise the
            // built-in address is used.
            news = await LoadRssFeed(Preferences.Default.Get(NewsFeedUrlKey, "https://www.hospital-news.example/ca/corporatiu/comunicacio/noticies/noticies-col/rss.xml"));

            // Valid is set without any check, so network or parse failures surface as exceptions
            // rather than as an invalid response.
            NewsResponse result = new NewsResponse()
            {
                Valid = true,
                News = news
            };

            return result;
        }

        public async Task<News> LoadNewsWithURL(string url)
        {
            NewsResponse response = await GetNews();
            if (response.Valid == true)
            {
                foreach (News news in response.News)
                {
                    if (news.Id.Replace("http://", "https://") == url.Replace("http://", "https://"))
                    {
                        return news;
                    }
                }
            }

            // When nothing matches, a News carrying only the requested Id is returned, so callers
            // always get a non-null object.
            return new News
            {
                Id = url
            };
        }

        private async Task<List<News>> LoadRssFeed(string url)
        {
            List<News> items = new List<News>();
            HttpClient httpClient = new HttpClient();
            httpClient.DefaultRequestHeaders.Accept.Clear();
            httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/rss+xml"));
            httpClient.MaxResponseContentBufferSize = 256000;
            var response = await httpClient.GetAsync(url);
            var xmlString = await response.Content.ReadAsStringAsync();
            // XDocument.Parse throws on malformed XML, and a missing rss or channel element makes
            // the Element chain throw.
            XDocument xmlDocument = XDocument.Parse(xmlString);
            System.Collections.Generic.List<RSSItem> resultItems = (from element in xmlDocument.Element("rss").Element("channel").Elements("item")
                                                                    select new RSSItem(element)).ToList<RSSItem>();
            foreach (RSSItem resultItem in resultItems)
            {
                // Subtitle takes the item description and Id takes the guid text, which
                // LoadNewsWithURL later compares against a link.
                News item = new News
                {
                    Title = resultItem.Title,
                    Subtitle = resultItem.Description,
                    Date = resultItem.PubDate,
                    Id = resultItem.Link,
                    Image = resultItem.Thumbnail,
                };
                items.Add(item);
            }
            return items;
        }


    }

    public class RSSItem
    {
        /// <summary>
        /// The title, description, guid and pubDate elements must all exist in the item, or the
        /// Element(...).Value access throws.
        /// </summary>
        public RSSItem(XElement element)
        {
            Title = element.Element("title").Value;
            Description = element.Element("description").Value;
            // Link is read from the guid element rather than from link.
            Link = element.Element("guid").Value;
            // RSS dates have English day and month names, so they are parsed with the invariant
            // culture whatever the device's, and stored day-first as text. An unparseable pubDate
            // throws and aborts the whole feed load.
            DateTime pubDate = DateTime.Parse(element.Element("pubDate").Value, System.Globalization.CultureInfo.InvariantCulture);
            // In a custom format string '/' stands for the current culture's date separator. The
            // stored text is therefore a two-digit day, a two-digit month and a four-digit year,
            // joined by that separator.
            PubDate = pubDate.ToString("dd/MM/yyyy");

            // The thumbnail address is not read from the feed; it is built by appending a fixed
            // path segment to the guid text.
            Thumbnail = Link + "/@@images/image";
        }
        /// <summary>
        /// Title of the RSS Item
        /// </summary>
        public string Title { get; protected set; }

        /// <summary>
        /// description/summary of the article
        /// </summary>
        public string Description { get; protected set; }

        /// <summary>
        /// RSS feed link
        /// </summary>
        public string Link { get; protected set; }

        /// <summary>
        /// The publication date of the article in plain text.
        /// </summary>
        public string PubDate { get; protected set; }

        /// <summary>
        /// Link to the article's image.
        /// </summary>
        public string Thumbnail { get; protected set; }
    }

}
