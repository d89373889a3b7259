/*
 * Carries a Today date, a LastDate and an IsFirstDay flag back to the caller.
 */
using System;

namespace BrivoRia.Models.Responses
{
    public class DailyProjectAnswerResponse
    {
        public DateTime Today { get; set; }

        public DateTime LastDate { get; set; }
        public bool IsFirstDay { get; set; }
    }
}
