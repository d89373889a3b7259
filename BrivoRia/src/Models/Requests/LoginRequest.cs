/*
 * Login payload: a family code, a password and a flag marking a demo login.
 */
namespace BrivoRia.Models.Requests
{
    public class LoginRequest
    {
        public string FamilyCode { get; set; }
        
        public bool IsDemo { get; set; }

        public string Password { get; set; }
    }
}
