/*
 * Registration payload with name, last name and password, plus the FamilyCode and IndCode that
 * identify the person.
 */
namespace BrivoRia.Models.Requests
{
    public class RegisterRequest
    {
        public string Name { get; set; }
        
        public string LastName { get; set; }
        
        public string Password { get; set; }
        
        public string FamilyCode { get; set; }
        
        public string IndCode { get; set; }
    }
}
