using System.Collections.Generic;

namespace BrivoRia.Shared.Models.Requests
{
    /// <summary>
    /// Ramadan answers sent together with their count.
    /// </summary>
    public class RamadanRequest
    {
        public int Count { get; set; }
        public List<RamadanAnswer> RamadanAnswers { get; set; }
    }
}
