/*
 * Links a Login to a survey link, with an active flag.
 */
namespace BrivoRia.Shared.Models
{
    public class PersonalSurveys
    {
        public int Id { get; set; }
        public Login Login { get; set; }
        public string SurveyLink { get; set; }
        public bool IsActive { get; set; }
    }
}
