/*
 * A shop tied to a Project, with display order and active flag. Its IsCustomEntry flag makes
 * Basket.DisplayName add the basket's custom shop name.
 */
using BrivoRia.Shared.Models;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BrivoRia.Models
{
    public class Shop
    {
        /// <summary>
        /// Id is the key and is stored in the ShopCode column, apart from the Code property.
        /// </summary>
        [Key]
        [Column("ShopCode")]
        public string Id { get; set; }
        public string Code { get; set; }
        public string ShopName { get; set; }
        public bool IsActive { get; set; }
        public bool IsCustomEntry { get; set; }
        public int Order { get; set; }
        public Project Project { get; set; }

        public DateTime CreatedAt { get; set; } = DateTime.Now;
    }
}
