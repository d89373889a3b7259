namespace BrivoRia.Shared.Models.Requests
{
    /// <summary>
    /// Asks for a person's saved surveys of a project in one week.
    /// </summary>
    public class AnsweredSurveysRequest
    {
        public string PersonCode { get; set; }
        public int ProjectId { get; set; }
        public int WeekId { get; set; }
    }
}
