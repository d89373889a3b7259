using System;
using System.Collections.Generic;

namespace BrivoRia.Shared.Models
{
    /// <summary>
    /// One day to answer in a daily project.
    /// </summary>
    public class DailyProjectQuestion
    {
        public DateTime CurrentDay { get; set; }
        public string Title { get; set; }

        /// <summary>
        /// The picked answer; a null Value means unanswered.
        /// </summary>
        public KeyValuePair<int, string> AnswerCode { get; set; }
    }
}
