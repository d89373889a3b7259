namespace BrivoRia.Shared.Models.Requests
{
    /// <summary>
    /// Asks for the family's baskets in one week.
    /// </summary>
    public class FamilyBasketRequest
    {
        public Week WeekReq { get; set; }
    }
}
