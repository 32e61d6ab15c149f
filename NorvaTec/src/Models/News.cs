using System.Collections.Generic;

namespace NorvaTec.Models
{
    /// <summary>
    /// A news item of the RSS feed; Id is its link.
    /// </summary>
    public class News
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public string Subtitle { get; set; }
        public string Date { get; set; }
        public string Image { get; set; }
    }

    public class NewsResponse : DefaultResponse
    {
        public List<News> News { get; set; }
    }
}
