namespace NorvaTec.Models
{
    /// <summary>
    /// A project of projects.json that users can contribute to.
    /// </summary>
    public class Project
    {
        public string Name { get; set; }
        public string Link { get; set; }
    }
}
