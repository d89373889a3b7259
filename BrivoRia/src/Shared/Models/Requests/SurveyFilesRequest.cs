using System.Collections.Generic;

namespace BrivoRia.Shared.Models.Requests
{
    /// <summary>
    /// Uploaded survey photos of a person for a project.
    /// </summary>
    public class SurveyFilesRequest
    {
        public int ProjectId { get; set; }
        public string PersonCode { get; set; }
        public List<SurveyFiles> SurveyFilesReq { get; set; } = new List<SurveyFiles>();
    }
}
