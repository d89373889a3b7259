namespace BrivoRia.Shared.Models.Responses
{
    /// <summary>
    /// One project week with a family's consumption answer for it.
    /// </summary>
    public class ProjectFamilyWeekResponse
    {
        public Week Week { get; set; }

        /// <summary>
        /// True once the consumption question for this week has been answered.
        /// </summary>
        public bool AnsweredForConsumption { get; set; }

        public bool ConsumedAnyGoods { get; set; }

        /// <summary>
        /// How many baskets the family sent for this week.
        /// </summary>
        public int BasketCount { get; set; }
    }
}
