namespace NorvaTec.Models
{
    /// <summary>
    /// Credentials sent to sign in.
    /// </summary>
    public class AuthRequest
    {
        public string Username { get; set; }
        public string Password { get; set; }
    }

    /// <summary>
    /// On a valid sign-in, the token sent with later calls and the user's id.
    /// </summary>
    public class AuthResponse : DefaultResponse
    {
        public string Token { get; set; }
        public string UserId { get; set; }
    }
}
