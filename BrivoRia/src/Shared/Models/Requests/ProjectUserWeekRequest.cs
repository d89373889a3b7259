namespace BrivoRia.Shared.Models.Requests
{
    /// <summary>
    /// Asks for a project's weeks with a person's answers.
    /// </summary>
    public class ProjectUserWeekRequest
    {
        public int ProjectId { get; set; }
        public string PersonCode { get; set; }
        public bool SearchByPersonCode { get; set; }
        public string UserId { get; set; }
    }
}
