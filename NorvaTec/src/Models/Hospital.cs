using System.Collections.Generic;

namespace NorvaTec.Models
{
    /// <summary>
    /// A hospital of centers.json: its "where are we" items, its services by category and which
    /// of its four pictures ({code}/image/1 to 4) exist.
    /// </summary>
    public class Hospital
    {
        public string Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public List<HospitalInfoItem> Info { get; set; }
        public List<HospitalServiceCategory> Services { get; set; }
        public bool Image1 { get; set; }
        public bool Image2 { get; set; }
        public bool Image3 { get; set; }
        public bool Image4 { get; set; }

        /// <summary>
        /// Picture name (the last part of its URL) to whether the hospital has it, in order.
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
    /// One "where are we" item: Type is "location", "phone" or "bus"; Lat and Lon, when both are
    /// set, open the map.
    /// </summary>
    public class HospitalInfoItem
    {
        public string Type { get; set; }
        public string Title { get; set; }
        public string Text { get; set; }
        public string TextPhoneA { get; set; }
        public string PhoneA { get; set; }
        public string TextPhoneB { get; set; }
        public string PhoneB { get; set; }
        public string TextLink { get; set; }
        public string Link { get; set; }
        public string Lat { get; set; }
        public string Lon { get; set; }
    }

    public class HospitalServiceCategory
    {
        public string Category { get; set; }
        public List<HospitalServiceItem> List { get; set; }
    }

    /// <summary>
    /// One service of a hospital; Type picks its icon (for example "wifi" or "aparcament").
    /// </summary>
    public class HospitalServiceItem
    {
        public string Type { get; set; }
        public string Title { get; set; }
        public string Subtitle { get; set; }
        public string Text { get; set; }
        public string TextLink { get; set; }
        public string Link { get; set; }
    }
}
