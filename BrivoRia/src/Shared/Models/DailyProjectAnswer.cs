/*
 * One person's answer for one day of a Project's Week, with a code and the day. It has created,
 * updated and deleted times, with created set to local now.
 */
using System;

namespace BrivoRia.Shared.Models
{
    public class DailyProjectAnswer
    {
        public int Id { get; set; }

        public int Code { get; set; }

        public Project Project { get; set; }

        public Week Week { get; set; }

        public string PersonCode { get; set; }

        public DateTime DailyDate { get; set; }

        public DateTime CreatedAt { get; set; } = DateTime.Now;

        public DateTime UpdatedAt { get; set; }

        public DateTime DeletedAt { get; set; }

        /// <summary>
        /// Starts at 0 on every new instance.
        /// </summary>
        public int SYNC { get; set; } = 0;

    }
}
