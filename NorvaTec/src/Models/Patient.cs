namespace NorvaTec.Models
{
    /// <summary>
    /// A patient of the signed-in user's account; IsSelected marks the active one.
    /// </summary>
    public class Patient
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Fullname { get; set; }
        public string RoleText { get; set; }
        public string Image { get; set; }
        public bool IsSelected { get; set; }
    }
}
