/*
 * A media URL attached to a Project and Week, a person code and the Login it belongs to. It has
 * created, updated and deleted times, with created set to local now.
 */
using BrivoRia.Shared.Models;
using System;

namespace BrivoRia.Models
{
    public class ProjectFile
    {
        public int Id { get; set; }

        public string MediaUrl { get; set; }

        public Project Project { get; set; }

        public Week Week { get; set; }

        public string PersonCode { get; set; }

        public Login User { get; set; }

        public DateTime CreatedAt { get; set; } = DateTime.Now;

        public DateTime UpdatedAt { get; set; }

        public DateTime DeletedAt { get; set; }
    }
}
