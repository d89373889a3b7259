using System;

namespace BrivoRia.Shared.Models
{
    /// <summary>
    /// A named survey week from StartDay to EndDay.
    /// </summary>
    public class Week
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public DateTime StartDay { get; set; }
        public DateTime EndDay { get; set; }
    }
}
