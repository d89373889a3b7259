namespace BrivoRia.Shared.Models.Requests
{
    /// <summary>
    /// Sets a new password with the code sent by e-mail.
    /// </summary>
    public class ResetPassRequest
    {
        public string Code { get; set; }
        public string Email { get; set; }
        public string NewPassword { get; set; }
        public string NewPasswordAgain { get; set; }
    }
}
