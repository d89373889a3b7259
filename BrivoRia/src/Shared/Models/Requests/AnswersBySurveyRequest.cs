namespace BrivoRia.Shared.Models.Requests
{
    /// <summary>
    /// Asks for the answers of one saved survey.
    /// </summary>
    public class AnswersBySurveyRequest
    {
        public int ProjectId { get; set; }
        public int SurveyId { get; set; }
    }
}
