using System.Collections.Generic;

namespace NorvaTec.Models
{
    /// <summary>
    /// A patients group of groups.json: its contents by type and which of its four pictures
    /// (group/{id}/image/1 to 4) exist.
    /// </summary>
    public class PatientsGroup
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public List<ContentTypeList> Contents { get; set; }
        public bool Image1 { get; set; }
        public bool Image2 { get; set; }
        public bool Image3 { get; set; }
        public bool Image4 { get; set; }

        /// <summary>
        /// Picture name (the last part of its URL) to whether the group has it, in order.
        /// </summary>
        public Dictionary<string, bool> GetEnabledImages()
        {
            return new Dictionary<string, bool>
            {
                { "1", this.Image1 },
                { "2", this.Image2 },
                { "3", this.Image3 },
                { "4", this.Image4 }
            };
        }
    }

    /// <summary>
    /// The contents of a group of one type (for example videos or documents).
    /// </summary>
    public class ContentTypeList
    {
        public string ContentTypeText { get; set; }
        public string ContentTypeImage { get; set; }
        public List<Content> Items { get; set; }
    }

    public class Content
    {
        public string Title { get; set; }
        public string Subtitle { get; set; }
        public string Link { get; set; }
    }
}
