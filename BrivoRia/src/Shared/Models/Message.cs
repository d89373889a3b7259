/*
 * Complaint text from a person, with created, updated and deleted times, with created set to local
 * now. It also carries deleted and synchronized flags and the sender's IP address.
 */
using System;

namespace BrivoRia.Shared.Models
{
    public class Message
    {
        public int Id { get; set; }
        public string PersonCode { get; set; }
        public string ComplaintInformation { get; set; }
        public DateTime CreatedAt { get; set; } = DateTime.Now;
        public DateTime UpdatedAt { get; set; }
        public DateTime DeletedAt { get; set; }

        public bool IsDeleted { get; set; }
        public bool IsSynchronized { get; set; }
        public string IpAddress { get; set; }
    }
}
