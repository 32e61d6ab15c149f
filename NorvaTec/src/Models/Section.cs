namespace NorvaTec.Models
{
    /// <summary>
    /// A side menu entry; a page keeps the one it belongs to. IsRestricted entries need a signed-in,
    /// unlocked user.
    /// </summary>
    public class Section
    {
        public SectionIdentificator Id { get; set; }
        public string Title { get; set; }
        public string Image { get; set; }
        public bool IsRoot { get; set; }
        public bool IsRestricted { get; set; }
        public bool IsSelected { get; set; }
    }
}
