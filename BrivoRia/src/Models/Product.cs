/*
 * Product tied to a Project, with code, barcode, description and active flag. MarketEnd is null
 * when no end date is set, and the creation time is set to local now.
 */
using System;
using BrivoRia.Shared.Models;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BrivoRia.Models
{
    public class Product
    {
        /// <summary>
        /// Id is the key and is stored in a column named PK, apart from the Code property.
        /// </summary>
        [Key]
        [Column("PK")]
        public string Id { get; set; }
        public string Code { get; set; }
        public string Barcode { get; set; }
        public string Description { get; set; }
        public DateTime? MarketEnd { get; set; }
        public Project Project { get; set; }
        public bool IsActive { get; set; }

        public DateTime CreatedAt { get; set; } = DateTime.Now;
    }
}
