namespace NorvaTec.Models
{
    /// <summary>
    /// Message of a signed-in user.
    /// </summary>
    public class UserMessageRequest
    {
        public string Message { get; set; }
    }

    /// <summary>
    /// Message of a user who has not signed in, with the details to answer them.
    /// </summary>
    public class AnonymousMessageRequest
    {
        public string Name { get; set; }
        public string Email { get; set; }
        public string Message { get; set; }
    }

    /// <summary>
    /// Complaint sent from the claim form.
    /// </summary>
    public class ComplaintRequest
    {
        public string Message { get; set; }
    }

    /// <summary>
    /// Opinion sent from "Zenrato escolta".
    /// </summary>
    public class OpinionRequest
    {
        public string Message { get; set; }
    }
}
