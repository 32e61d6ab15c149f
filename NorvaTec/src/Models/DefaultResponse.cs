namespace NorvaTec.Models
{
    /// <summary>
    /// The answer of every API call that only reports whether it worked.
    /// </summary>
    public class DefaultResponse
    {
        public bool Valid { get; set; }
    }
}
