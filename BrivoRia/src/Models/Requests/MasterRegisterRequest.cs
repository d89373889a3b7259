/*
 * Registration payload with name, surname and password only, and no family code.
 */
namespace BrivoRia.Models.Requests
{
    public class MasterRegisterRequest
    {
        public string Name { get; set; }
        public string Surname { get; set; }
        public string Password { get; set; }
    }
}
