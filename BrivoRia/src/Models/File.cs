/*
 * A stored media item: its URL, an integer processing status that starts at 0, and created,
 * updated and deleted times, with created set to local now.
 */
using System;

namespace BrivoRia.Models
{
    public class File
    {
        public int Id { get; set; }
        public string MediaUrl { get; set; }
        public int ProcessStatus { get; set; } = 0;
        public DateTime UpdatedAt { get; set; }
        public DateTime DeletedAt { get; set; }
        public DateTime CreatedAt { get; set; } = DateTime.Now;
    }
}
