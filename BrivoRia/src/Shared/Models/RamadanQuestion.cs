using System;
using System.Collections.Generic;

namespace BrivoRia.Shared.Models
{
    /// <summary>
    /// One day of Ramadan to answer.
    /// </summary>
    public class RamadanQuestion
    {
        public DateTime DayOfRamadan { get; set; }
        public string Title { get; set; }

        /// <summary>
        /// The picked answer; a null Value means unanswered.
        /// </summary>
        public KeyValuePair<int, string> AnswerCode { get; set; }
    }
}
