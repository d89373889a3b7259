namespace BrivoRia.Shared.Models
{
    /// <summary>
    /// A product found by a product search, shown by its description.
    /// </summary>
    public class SearchProduct
    {
        public int Id { get; set; }
        public string ResultDesc { get; set; }
        public bool IsCustomEntry { get; set; }
        public bool IsSelected { get; set; }
    }
}
