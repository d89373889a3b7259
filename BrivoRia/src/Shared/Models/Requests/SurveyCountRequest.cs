namespace BrivoRia.Shared.Models.Requests
{
    /// <summary>
    /// Asks for a person's survey counts in a project.
    /// </summary>
    public class SurveyCountRequest
    {
        public int ProjectId { get; set; }
        public string PersonCode { get; set; }
    }
}
