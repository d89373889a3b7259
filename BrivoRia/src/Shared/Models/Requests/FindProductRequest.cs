namespace BrivoRia.Shared.Models.Requests
{
    /// <summary>
    /// Looks up a project's product by barcode.
    /// </summary>
    public class FindProductRequest
    {
        public string Barcode { get; set; }
        public int ProjectId { get; set; }
    }
}
