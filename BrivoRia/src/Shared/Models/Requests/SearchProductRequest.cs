namespace BrivoRia.Shared.Models.Requests
{
    /// <summary>
    /// Searches a project's products by text.
    /// </summary>
    public class SearchProductRequest
    {
        public int ProjectId { get; set; }
        public string SearchText { get; set; }
    }
}
