using System;

namespace BrivoRia.Shared.Models
{
    /// <summary>
    /// A person's answer for one day of Ramadan.
    /// </summary>
    public class RamadanAnswer
    {
        public int Id { get; set; }
        public int Code { get; set; }
        public DateTime RamadanDate { get; set; }
        public string PersonCode { get; set; }
    }
}
