using System.Collections.Generic;

namespace BrivoRia.Shared.Models.Requests
{
    /// <summary>
    /// Daily project answers sent together with their count.
    /// </summary>
    public class DailyProjectRequest
    {
        public int Count { get; set; }
        public List<DailyProjectAnswer> DailyProjectAnswers { get; set; }
    }
}
