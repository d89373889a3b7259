namespace BrivoRia.Shared.Models.Responses
{
    /// <summary>
    /// One project week with a person's consumption answer for it.
    /// </summary>
    public class ProjectUserWeekResponse
    {
        public Week Week { get; set; }

        /// <summary>
        /// True once the consumption question for this week has been answered.
        /// </summary>
        public bool AnsweredForConsumption { get; set; }

        public bool ConsumedAnyGoods { get; set; }
    }
}
