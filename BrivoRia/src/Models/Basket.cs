/*
 * A shopping basket holds the bills for one trip to a Shop, plus photos and family, week and sync
 * data. Its count, total and display strings are computed from the other properties on each read.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using BrivoRia.Shared.Models;
using Newtonsoft.Json;
using System.Linq;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;

namespace BrivoRia.Models
{
    public class Basket
    {
        public int Id { get; set; }

        public ObservableCollection<Bill> Bills { get; set; }

        /// <summary>
        /// Reads zero when Bills is null.
        /// </summary>
        public int BillCount
        {
            get => (Bills?.Count ?? 0);
        }

        /// <summary>
        /// Sums Price times Count over every bill; a null Bills gives zero. For example, bills of
        /// 2.50 × 2 and 1.00 × 3 total 8.00.
        /// </summary>
        public decimal TotalPrice
        {

            get
            {
                return Bills?.Sum((b) => b.Price * b.Count) ?? decimal.Zero;
            }
        }

        public Shop Shop { get; set; }

        public List<File> Photos { get; set; }

        /// <summary>
        /// Computed on each read and not stored. A shop marked IsCustomEntry gets CustomShopName in
        /// brackets, so "Other" with "Corner store" reads "Other (Corner store)". With no Shop it
        /// is empty.
        /// </summary>
        [NotMapped]
        public string DisplayName
        {
            get => Shop != null ? (Shop.IsCustomEntry ? Shop.ShopName + " (" + CustomShopName + ")" : Shop.ShopName) : string.Empty;
        }

        /// <summary>
        /// Day and full month name of ShoppingDate in the current culture, then the shop name. For
        /// example, "05 March - Market". A null Shop leaves the text ending in " - ".
        /// </summary>
        [JsonIgnore]
        [NotMapped]
        public string RowTitle {
            get => ShoppingDate.ToString("dd MMMM") + " - " + Shop?.ShopName;
        }

        public string FamilyCode { get; set; }

        public string CustomShopName { get; set; }

        public Week WeekDef { get; set; }

        /// <summary>
        /// Set to local time when the object is built.
        /// </summary>
        public DateTime CreatedAt { get; set; } = DateTime.Now;

        public DateTime ShoppingDate { get; set; }

        public DateTime UpdatedAt { get; set; }

        public DateTime DeletedAt { get; set; }

        public bool IsSynchronized { get; set; }

        public string IpAddress { get; set; }

        [NotMapped]
        public bool UsesCustomShop { get; set; } = false;
    }
}
