using System;
using System.Collections.Generic;
using System.ComponentModel;

using RenneRio.Helpers;
using BrivoRia.Models;
using System.Globalization;
using System.Linq;

namespace RenneRio.ViewModels
{
    /// <summary>
    /// Form state for one receipt line, bound to the new bill page.
    /// </summary>
    public class BillViewModel : INotifyPropertyChanged
    {

        private Dictionary<string, string> _people;
        public string newBillPage_promotionYes { get; set; }
        public string newBillPage_promotionNo { get; set; }


        public List<string> PromotionOptions { get; set; } = new List<string>();

        public int WeightDisplayHeight { get; set; } = 0;

        public BillViewModel(Dictionary<string, string> people, bool isPackagedGoods,string newBillPage_promotionYes, string newBillPage_promotionNo)
        {
            IsPackagedGoods = isPackagedGoods;
            this.newBillPage_promotionYes = newBillPage_promotionYes;
            this.newBillPage_promotionNo = newBillPage_promotionNo;
            // This must come after the two promotion texts are assigned, or null options are
            // added.
            LoadPromotion();
            PersonName = Settings.DiarySelectedPerson;
            People = new List<string>(people.Select(p =>
            {
                // The label is the key's text after the family code, then " - " and the name. With
                // family code "F1", key "F1P3" and value "Ann", it reads "P3 - Ann".
                int index = p.Key.IndexOf(Settings.FamilyCode) + Settings.FamilyCode.Length;
                return p.Key.Substring(index, p.Key.Length - index) + " - " + p.Value;
            }));

        }

        public List<string> People { get; set; }

        public string ProductCode { get; set; }

        public string ProductName { get; set; }

        public int Count { get; set; }

        public decimal Price { get; set; }

        public string Barkod { get; set; }

        public string Weight { get; set; }

        public string PersonName { get; set; }

        public string Promotion { get; set; }

        public bool IsPackagedGoods { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;



        /// <summary>
        /// Create new BrivoRia.Models.Bill object from the data in the form
        /// </summary>
        /// <returns> Bill object </returns>
        public Bill GetBill()
        {
            var personId = "";
            foreach (var p in Settings.PersonCodes)
            {
                // This relies on the "code - name" label: the name is all after the first hyphen,
                // so a name with a hyphen matches too. With no hyphen, indexing [1] throws. With
                // no match, the person code stays empty.
                if (p.Value == PersonName.Split(new[] { '-' }, 2)[1].Trim())
                {
                    personId = p.Key;
                    break;
                }
            }

            return new Bill
            {
                Barkod = Barkod,
                Count = Count,
                Price = Price,
                ProductName = ProductName,
                Promotion = Promotion,
                IsPackaged = IsPackagedGoods,
                PersonCode = personId,
                Weight = GetNormalizedWeight(Weight),
                Code = ProductCode,
                PersonName = PersonName
            };

        }


        /// <summary>
        /// Edit the BrivoRia.Models.Bill object from the data in the form
        /// </summary>
        /// <param name="bill"> Bill object </param>
        public void EditBill(Bill bill)
        {
            var personId = "";
            foreach (var p in Settings.PersonCodes)
            {
                if (p.Value == PersonName.Split(new[] { '-' }, 2)[1].Trim())
                {
                    personId = p.Key;
                    break;
                }
            }

            bill.Barkod = Barkod;
            bill.Count = Count;
            bill.Price = Price;
            bill.ProductName = ProductName;
            bill.Promotion = Promotion;
            bill.IsPackaged = IsPackagedGoods;
            bill.PersonCode = personId;
            bill.Weight = GetNormalizedWeight(Weight);
            bill.Code = ProductCode;
            bill.PersonName = PersonName;
            bill.IsFilledUp = true;
        }

        /// <summary>
        /// Set inputs and data of the form
        /// </summary>
        /// <param name="bill"> Bill object </param>
        public void SetBill(Bill bill)
        {
            Barkod = bill.Barkod;
            Count = bill.Count;
            Price = bill.Price;
            ProductName = bill.ProductName;
            Promotion = bill.Promotion;
            IsPackagedGoods = bill.IsPackaged;
            PersonName = bill.PersonName;
            Weight = bill.Weight.ToString();
            ProductCode = bill.Code;

            // Packaged goods hide the weight field with height 0. Other goods show it at 50.
            WeightDisplayHeight = IsPackagedGoods ? 0 : 50;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(string.Empty));
        }

        /// <summary>
        /// Get normalized weight - In inputs the weight can be entered in grams or kilograms, so I convert it to same unit (grams)
        /// </summary>
        /// <param name="w">The weight which I want to normalize</param>
        /// <returns> normalized weight</returns>
        public int GetNormalizedWeight(string w)
        {
            if (String.IsNullOrEmpty(w))
                return 0;

            

            Weight = Weight.Replace(',', '.');

            int grams = 0;

            // Commas become dots so "1,5" and "1.5" both parse under the invariant culture. This
            // rewrites the Weight property itself, not only the argument.
            if (Weight.Contains("."))
            {
                // A decimal value below 10 is taken as kilograms: "1.5" gives 1500 g. From 10 up
                // it is grams, rounded to even: "12.5" gives 12.
                if (decimal.Parse(Weight, CultureInfo.InvariantCulture) < 10)
                {
                    grams = (int)decimal.Round((decimal.Parse(Weight, CultureInfo.InvariantCulture) * 1000));
                }
                else
                {
                    grams = (int)decimal.Round(decimal.Parse(Weight, CultureInfo.InvariantCulture));
                }
            }
            else
            {
                // A whole number of one digit is taken as kilograms: "2" gives 2000 g, while "25"
                // stays 25 g. Text that is not a number makes Parse throw.
                if (Weight.Length == 1)
                {
                    grams = int.Parse(Weight) * 1000;
                }
                else
                {
                    grams = int.Parse(Weight);
                }

            }

            return grams;
        }



        /// <summary>
        /// Set default promotion
        /// </summary>
        public void LoadPromotion()
        {
            // Each call appends, so calling it twice lists both options twice.
            PromotionOptions.Add(newBillPage_promotionYes);
            PromotionOptions.Add(newBillPage_promotionNo);
        }
    }
}
