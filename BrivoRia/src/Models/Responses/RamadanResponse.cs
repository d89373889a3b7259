/*
 * Pairs today's date with the last date an answer was recorded, as sent back.
 */
using System;

namespace BrivoRia.Models.Responses
{
    public class RamadanResponse
    {
        public DateTime Today { get; set; }

        public DateTime LastAnsweredDate { get; set; }
    }
}
