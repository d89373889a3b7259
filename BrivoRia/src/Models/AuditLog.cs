/*
 * Records one audited event: its AuditType, the kind and id of the object it touched, the Login
 * that caused it, and when it occurred.
 */
using BrivoRia.Shared.Models;
using System;

namespace BrivoRia.Models
{
    public class AuditLog
    {
        public int Id { get; set; }
        public AuditType AuditType { get; set; }
        public string ObjectType { get; set; }
        public string ObjectId { get; set; }

        public Login User { get; set; }

        public DateTime OccuredAt { get; set; }
    }
}
