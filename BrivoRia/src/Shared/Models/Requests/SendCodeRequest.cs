namespace BrivoRia.Shared.Models.Requests
{
    /// <summary>
    /// Asks for a password reset code to be e-mailed.
    /// </summary>
    public class SendCodeRequest
    {
        public string Email { get; set; }
    }
}
