/*
 * Shop-like record keyed by the string PK, with a code, a name, active and custom-entry flags, a
 * sort order, its Project, and a creation time set to local now.
 */
using BrivoRia.Shared.Models;
using System;

namespace BrivoRia.Models
{
    public class IndShop
    {
        public string PK { get; set; }
        public string Code { get; set; }
        public string ShopName { get; set; }
        public bool IsActive { get; set; }
        public bool IsCustomEntry { get; set; }
        public int Order { get; set; }
        public Project Project { get; set; }

        public DateTime CreatedAt { get; set; } = DateTime.Now;
    }
}
