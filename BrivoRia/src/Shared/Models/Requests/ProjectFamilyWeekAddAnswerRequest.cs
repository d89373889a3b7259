namespace BrivoRia.Shared.Models.Requests
{
    /// <summary>
    /// A family's answer to whether it consumed anything in a week.
    /// </summary>
    public class ProjectFamilyWeekAddAnswerRequest
    {
        public bool Answer { get; set; }
        public int WeekId { get; set; }
        public bool AddByFamilyCode { get; set; }
        public string FamilyCode { get; set; }
        public string PersonCode { get; set; }
    }
}
