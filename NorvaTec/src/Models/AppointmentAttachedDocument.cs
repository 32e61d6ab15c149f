using System;

namespace NorvaTec.Models
{
    /// <summary>
    /// A document of an appointment: a file to download ("link", IdDocumentFile) or a text to read
    /// ("text", Content in Base64).
    /// </summary>
    public class AppointmentAttachedDocument : IComparable<AppointmentAttachedDocument>
    {
        public string Type { get; set; }
        public string IdDocumentFile { get; set; }
        public string Title { get; set; }
        public string Content { get; set; }

        /// <summary>
        /// Documents are listed by title.
        /// </summary>
        public int CompareTo(AppointmentAttachedDocument other)
        {
            if (other == null) return 1;
            return string.Compare(this.Title, other.Title, StringComparison.CurrentCulture);
        }
    }
}
