namespace NorvaTec.Models
{
    /// <summary>
    /// Binds the signed-in username to the device Uuid.
    /// </summary>
    public class UsernameDeviceBindingRequest
    {
        public string Uuid { get; set; }
        public string Username { get; set; }
    }

    public class UsernameDeviceBindingResponse : DefaultResponse
    {
    }
}
