namespace BrivoRia.Shared.Models.Requests
{
    /// <summary>
    /// Asks for a person's weekly survey of a project in one week.
    /// </summary>
    public class WeeklySurveyRequest
    {
        public string PersonCode { get; set; }
        public int WeekId { get; set; }
        public int ProjectId { get; set; }
    }
}
