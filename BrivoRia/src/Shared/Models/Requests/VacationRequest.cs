namespace BrivoRia.Shared.Models.Requests
{
    /// <summary>
    /// Turns the login's vacation status on or off.
    /// </summary>
    public class VacationRequest
    {
        public bool OnVacation { get; set; }
    }
}
