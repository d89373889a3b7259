/*
 * Holds the bindable state for choosing a shopping day, a person and a shop for a basket, plus
 * localized labels for the page. The constructor turns the people map into display strings,
 * subscribes to a "SelectShop" message from ShopsPage and fills Days from the given week through
 * InitDay. That message is how a shop picked on the shops page reaches this model: the handler
 * stores it in Basket and hides the shop info section.
 */
using RenneRio.Helpers;
using RenneRio.Services;
using RenneRio.Views;
using BrivoRia.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using System.Collections.ObjectModel;
using BrivoRia.Shared.Models;
using Rg.Plugins.Popup.Services;

namespace RenneRio.ViewModels
{
    public class SelectionViewModel : BaseViewModel
    {
        #region Variables for multi language support

        /// <summary>
        /// Each label is looked up through the language manager on every read, falling back to an
        /// empty string when no value comes back, so bindings never receive null.
        /// </summary>
        public string selection_contentpage_title => LanguageManager.Instance.GetValue("selection_contentpage_title") ?? "";
        public string selection_label_market => LanguageManager.Instance.GetValue("selection_label_market") ?? "";
        public string selection_label_chooseMarket => LanguageManager.Instance.GetValue("selection_label_chooseMarket") ?? "";
        public string selection_entry_marketname => LanguageManager.Instance.GetValue("selection_entry_marketname") ?? "";
        public string selection_label_shoppingWeek => LanguageManager.Instance.GetValue("selection_label_shoppingWeek") ?? "";
        public string newBill_picker_title => LanguageManager.Instance.GetValue("newBill_picker_title") ?? "";
        public string selection_label_shoppingday => LanguageManager.Instance.GetValue("selection_label_shoppingday") ?? "";
        public string selection_picker_selectShoppingDay => LanguageManager.Instance.GetValue("selection_picker_selectShoppingDay") ?? "";
        public string selection_button_continue => LanguageManager.Instance.GetValue("selection_button_continue") ?? "";
        public string selection_button_cancel => LanguageManager.Instance.GetValue("selection_button_cancel") ?? "";
        public string warning => LanguageManager.Instance.GetValue("warning") ?? "";
        public string error => LanguageManager.Instance.GetValue("error") ?? "";
        public string ok => LanguageManager.Instance.GetValue("ok") ?? "";
        public string selectionPage_InternetError => LanguageManager.Instance.GetValue("selectionPage_InternetError") ?? "";
        public string selectionPage_chooseWeek => LanguageManager.Instance.GetValue("selectionPage_chooseWeek") ?? "";
        public string selectionPage_chooseMarket => LanguageManager.Instance.GetValue("selectionPage_chooseMarket") ?? "";
        public string selectionPage_writeMarketName => LanguageManager.Instance.GetValue("selectionPage_writeMarketName") ?? "";
        public string selectionPage_chooseDay => LanguageManager.Instance.GetValue("selectionPage_chooseDay") ?? "";
        public string selectionPage_noStartWeek => LanguageManager.Instance.GetValue("selectionPage_noStartWeek") ?? "";
        public string selectionPage_noDataEntry => LanguageManager.Instance.GetValue("selectionPage_noDataEntry") ?? "";
        public string selection_label_errorPerson => LanguageManager.Instance.GetValue("selection_label_errorPerson") ?? "";
        public string selection_label_people => LanguageManager.Instance.GetValue("selection_label_people") ?? "";
        #endregion


        private bool _isShopInfoVisible = true;
        private int _projectId;
        public List<string> People { get; set; }
        public string PersonName { get; set; }
        public Basket Basket { get; set; }

        /// <summary>
        /// The constructor replaces this with the week passed in, which may be null; InitDay checks
        /// for that.
        /// </summary>
        public Week WeekOf { get; set; } = new Week()
        {

        };
        public bool ShouldEnterMarketDetails { get; set; }

        /// <summary>
        /// Raises change notification so the bound shop info section hides when a shop arrives by
        /// message.
        /// </summary>
        public bool IsShopInfoVisible
        {
            get => _isShopInfoVisible;
            set
            {
                _isShopInfoVisible = value;
                OnPropertyChanged(nameof(IsShopInfoVisible));
            }
        }
        public ObservableCollection<string> Days { get; set; }

        /// <summary>
        /// Basket and Days are created before the subscription and before InitDay, because both the
        /// message handler and InitDay write into them.
        /// </summary>
        public SelectionViewModel(Dictionary<string, string> people, int projectId, Week week, bool isCameraPage = false)
        {

            WeekOf = week;
            Basket = new Basket();
            Days = new ObservableCollection<string>();
            People = new List<string>(people.Select(p =>
            {
                // Keeps the part of each key after the first occurrence of Settings.FamilyCode:
                // with code "12" and key "X12Anna", the index is 1 + 2 = 3, the name is "Anna",
                // and the entry reads "Anna - " followed by the value.
                int index = p.Key.IndexOf(Settings.FamilyCode) + Settings.FamilyCode.Length;
                return p.Key.Substring(index, p.Key.Length - index) + " - " + p.Value;
            }));
            // Days is an observable collection, so the entries InitDay adds later notify the view
            // on their own.
            OnPropertyChanged(nameof(Days));
            ShouldEnterMarketDetails = !isCameraPage;
            // The handler runs each time ShopsPage sends a Shop under "SelectShop". It copies the
            // shop's custom-entry flag into the basket and raises a change for Basket as a whole,
            // because the basket's inner properties are set directly.
            MessagingCenter.Subscribe<ShopsPage, Shop>(this, "SelectShop", (obj, shop) =>
            {
                Basket.Shop = shop;
                Basket.UsesCustomShop = shop.IsCustomEntry;
                IsShopInfoVisible = false;
                OnPropertyChanged(nameof(Basket));
            });
            InitDay();
        }
        /// <summary>
        /// Rebuilds Days from WeekOf with one entry per day from StartDay to EndDay inclusive. A
        /// week whose EndDay is six days after StartDay yields seven entries, one ending before its
        /// StartDay yields none, and a null week leaves the list empty.
        /// </summary>
        public void InitDay()
        {
            Days.Clear();
            if (WeekOf == null) return;
            var week = WeekOf;
            for (var day = week.StartDay; day <= week.EndDay; day = day.AddDays(1))
            {
                // Each entry is the day of month, the full month name and the full weekday name,
                // formatted in the current culture.
                Days.Add(day.ToString("dd MMMM dddd"));
            }
        }


    }
}
