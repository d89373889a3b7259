namespace BrivoRia.Shared.Models.Requests
{
    /// <summary>
    /// Asks for a project's weeks with a family's answers.
    /// </summary>
    public class ProjectFamilyWeekRequest
    {
        public int ProjectId { get; set; }
        public string FamilyCode { get; set; }
        public bool SearchByFamilyCode { get; set; }
    }
}
