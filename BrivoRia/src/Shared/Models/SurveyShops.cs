namespace BrivoRia.Shared.Models
{
    /// <summary>
    /// A shop offered as an answer to a shop question.
    /// </summary>
    public class SurveyShops
    {
        public int Id { get; set; }
        public string ShopName { get; set; }
        public bool IsCustomEntry { get; set; }
        public bool IsSelected { get; set; }
    }
}
