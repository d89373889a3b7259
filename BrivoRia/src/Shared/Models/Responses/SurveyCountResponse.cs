namespace BrivoRia.Shared.Models.Responses
{
    /// <summary>
    /// The number of surveys saved in one week.
    /// </summary>
    public class SurveyCountResponse
    {
        public int WeekId { get; set; }

        public int Count { get; set; }
    }
}
