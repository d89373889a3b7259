/*
 * Records one person's answers to a project's weekly questions for one week; it has the same shape
 * as Survey but holds WeeklyAnswer items.
 */
using System;
using System.Collections.Generic;

namespace BrivoRia.Shared.Models
{
    /// <summary>
    /// A person's answers to a project's weekly questions for one week.
    /// </summary>
    public class WeeklySurvey
    {
        public int Id { get; set; }
        public Project Project { get; set; }
        public Week Week { get; set; }
        public string PersonCode { get; set; }
        public Login Surveyee { get; set; }
        /// <summary>
        /// Starts empty, so answers can be added without a null check.
        /// </summary>
        public List<WeeklyAnswer> Answers { get; set; } = new List<WeeklyAnswer>();
        /// <summary>
        /// Set from the local clock at construction; UpdatedAt and DeletedAt stay at
        /// DateTime.MinValue until assigned.
        /// </summary>
        public DateTime CreatedAt { get; set; } = DateTime.Now;
        public DateTime UpdatedAt { get; set; }
        public DateTime DeletedAt { get; set; }
        public bool IsDeleted { get; set; }
        public bool IsSynchronized { get; set; }
        public string IpAddress { get; set; }
    }
}
