namespace BrivoRia.Shared.Models.Requests
{
    /// <summary>
    /// A person's answer to whether they consumed anything in a week.
    /// </summary>
    public class ProjectUserWeekAddAnswerRequest
    {
        public bool Answer { get; set; }
        public int WeekId { get; set; }
        public bool AddByPersonCode { get; set; }
        public string PersonCode { get; set; }
    }
}
