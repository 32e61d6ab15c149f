/*
 * Bodies of the password recovery requests; the last two carry no fields.
 */
namespace NorvaTec.Models
{
    public class RecoverPasswordRequest
    {
        public string Username { get; set; }
    }

    public class ValidateRecoverPasswordRequest
    {
    }

    public class UpdatePasswordRequest
    {
    }
}
