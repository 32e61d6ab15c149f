using NorvaTec.Classes.UI;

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
    /// Complaint sent from the claim form, with the details to answer it.
    /// </summary>
    public class ComplaintRequest
    {
        public string Name { get; set; }
        public string Email { get; set; }
        public string Message { get; set; }
    }

    /// <summary>
    /// Opinion sent from "Zenrato escolta": the satisfaction level chosen and a message.
    /// </summary>
    public class OpinionRequest
    {
        public SatisfactionLevel SatisfactionLevel { get; set; } = SatisfactionLevel.UNDEFINED;
        public string Message { get; set; }
    }
}
