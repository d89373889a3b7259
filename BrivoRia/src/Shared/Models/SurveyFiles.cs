namespace BrivoRia.Shared.Models
{
    /// <summary>
    /// An uploaded survey photo, addressed by URL.
    /// </summary>
    public class SurveyFiles
    {
        public int Id { get; set; }
        public string MediaUrl { get; set; }
    }
}
