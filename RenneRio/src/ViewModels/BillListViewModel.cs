/*
 * Backs a page that lists the bills of a shopping basket and lets the user add bills by hand, by
 * barcode scan or from NewBillPage, and remove them. The constructor copies the basket's bills
 * into Bills and subscribes to the AddItem and EditedItem messages. Each change then follows one
 * pattern: update Bills, point _basket.Bills at it, store the basket in Settings.CurrentBasket,
 * and read BillCount and TotalPrice back from the basket. Most other members are localized
 * captions that fall back to an empty string for a missing key.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using BrivoRia.Models;
using RenneRio.Helpers;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using RenneRio.Services;
using ZXing.Net.Mobile.Forms;

namespace RenneRio.ViewModels
{
    public class BillListViewModel : BaseViewModel
    {
        public string billList_label_product { get { return LanguageManager.Instance.GetValue("billList_label_product") ?? ""; } }
        public string billList_label_quantity { get { return LanguageManager.Instance.GetValue("billList_label_quantity") ?? ""; } }
        public string billList_label_price { get { return LanguageManager.Instance.GetValue("billList_label_price") ?? ""; } }
        public string billList_button_edit { get { return LanguageManager.Instance.GetValue("billList_button_edit") ?? ""; } }
        public string billList_button_delete { get { return LanguageManager.Instance.GetValue("billList_button_delete") ?? ""; } }
        public string billList_contentpage_title { get { return LanguageManager.Instance.GetValue("billList_contentpage_title") ?? ""; } }
        public string billList_label_market { get { return LanguageManager.Instance.GetValue("billList_label_market") ?? ""; } }
        public string billList_label_selectedweek { get { return LanguageManager.Instance.GetValue("billList_label_selectedweek") ?? ""; } }
        public string billList_label_currentPrice { get { return LanguageManager.Instance.GetValue("billList_label_currentPrice") ?? ""; } }
        public string billList_label_selectedDay { get { return LanguageManager.Instance.GetValue("billList_label_selectedDay") ?? ""; } }
        public string billList_label_total { get { return LanguageManager.Instance.GetValue("billList_label_total") ?? ""; } }
        public string billList_label_productDesc { get { return LanguageManager.Instance.GetValue("billList_label_productDesc"); } }
        public string billList_button_productadd { get { return LanguageManager.Instance.GetValue("billList_button_productadd") ?? ""; } }
        public string billList_button_completedShopping { get { return LanguageManager.Instance.GetValue("billList_button_completedShopping") ?? ""; } }
        public string billList_button_back { get { return LanguageManager.Instance.GetValue("billList_button_back") ?? ""; } }
        public string warning { get { return LanguageManager.Instance.GetValue("warning") ?? ""; } }
        public string error { get { return LanguageManager.Instance.GetValue("error") ?? ""; } }
        public string yes { get { return LanguageManager.Instance.GetValue("yes") ?? ""; } }
        public string no { get { return LanguageManager.Instance.GetValue("no") ?? ""; } }
        public string ok { get { return LanguageManager.Instance.GetValue("ok") ?? ""; } }
        public string billListPage_noProductError { get { return LanguageManager.Instance.GetValue("billListPage_noProductError") ?? ""; } }
        public string billListPage_unsaveChanges { get { return LanguageManager.Instance.GetValue("billListPage_unsaveChanges") ?? ""; } }
        public string billListPage_titleSecond { get { return LanguageManager.Instance.GetValue("billListPage_titleSecond") ?? ""; } }
        public string billListPage_openingProduct { get { return LanguageManager.Instance.GetValue("billListPage_openingProduct") ?? ""; } }
        public string billListPage_packetProduct { get { return LanguageManager.Instance.GetValue("billListPage_packetProduct") ?? ""; } }
        public string billListPage_controlWarning { get { return LanguageManager.Instance.GetValue("billListPage_controlWarning") ?? ""; } }

        /// <summary>
        /// Created fresh for each scan and kept in a field so ScanPage_OnScanResult can stop it
        /// scanning.
        /// </summary>
        private ZXingScannerPage scanPage;

        public INavigation _Navigation { get; set; }

        public ObservableCollection<Bill> Bills { get; set; }

        public Basket _basket { get; set; }

        private int _BillCount = 0;
        public int BillCount { get { return _BillCount; } set { SetProperty(ref _BillCount, value); } }

        private string _TotalPrice = "";
        public string TotalPrice { get { return _TotalPrice; } set { SetProperty(ref _TotalPrice, value); } }


        private bool _isAddMode;
        private string _addModeWidth;

        public bool IsAddMode
        {
            get
            {
                return _isAddMode;
            }
            set
            {
                SetProperty(ref _isAddMode, value);
            }
        }

        /// <summary>
        /// Holds a grid width string set once by the constructor: "*" takes the remaining space in
        /// add mode, and "0" collapses the add column in display mode.
        /// </summary>
        public string AddModeWidth
        {
            get
            {
                return _addModeWidth;
            }
            set
            {
                SetProperty(ref _addModeWidth, value);
            }
        }

        /// <summary>
        /// The bill being composed by the add controls. AddBillButton appends this instance and
        /// then replaces it, and a barcode scan fills in its ProductName.
        /// </summary>
        private Bill newBill = new Bill();
        public Bill NewBill { get { return newBill; } set { SetProperty(ref newBill, value); } }

        public BillListViewModel(INavigation Navigation, Basket basket, bool isDisplayMode = false)
        {

            // With isDisplayMode false (the default), IsAddMode is true and the width is "*". With
            // true, the add controls are hidden by a width of "0".
            IsAddMode = !isDisplayMode;
            AddModeWidth = isDisplayMode ? "0" : "*";

            _Navigation = Navigation;
            _basket = basket;
            // The items are copied into a new collection, so _basket.Bills stays a separate
            // collection holding the same Bill objects until the first add or remove assigns Bills
            // back. A null basket.Bills gives an empty list.
            Bills = new ObservableCollection<Bill>(basket.Bills ?? new ObservableCollection<Bill>());
            // Count and total are taken from the basket rather than summed here. The filled-up
            // flags are recomputed only here, at construction.
            if (Bills.Count > 0)
            {
                BillCount = basket.BillCount;
                TotalPrice = basket.TotalPrice.ToString();
                ControlFilledUpBills();
            }
            // The subscription uses this instance as subscriber. The handler appends the bill sent
            // by NewBillPage and persists the basket.
            MessagingCenter.Subscribe<Views.NewBillPage, Bill>(this, "AddItem", (obj, item) =>
            {
                Bills.Add(item);


                // These Count and Sum values are overwritten a few lines below by the basket's own
                // BillCount and TotalPrice once the basket holds Bills, so the basket's values are
                // the ones left showing.
                BillCount = Bills.Count();
                TotalPrice = Bills.Sum(x => x.Price).ToString();
                _basket.Bills = Bills;
                Settings.CurrentBasket = _basket;
                BillCount = _basket.BillCount;
                TotalPrice = _basket.TotalPrice.ToString();
                // Also raises a change notification for the total caption property.
                OnPropertyChanged(nameof(billList_label_total));
            });

            // The bill carried by EditedItem is not added to Bills. The handler only persists the
            // basket and raises notifications so the edited values and the totals are redrawn.
            MessagingCenter.Subscribe<Views.NewBillPage, Bill>(this, "EditedItem", (obj, item) =>
            {
                Settings.CurrentBasket = _basket;
                OnPropertyChanged(nameof(_basket));

                item.RaisePropertyChanged();
                BillCount = _basket.BillCount;
                TotalPrice = _basket.TotalPrice.ToString();
                OnPropertyChanged(nameof(billList_label_total));
            });

        }

        /// <summary>
        /// Each get returns a new Command. Executing it with a bill removes that bill from Bills
        /// and then runs the same basket sync as adding. Passing a bill that is not in the list
        /// leaves Bills unchanged, but the basket is still stored again.
        /// </summary>
        public Command<Bill> RemoveCommand
        {
            get
            {
                return new Command<Bill>(bill =>
                {
                    Bills.Remove(bill);
                    BillCount = Bills.Count();
                    TotalPrice = Bills.Sum(x => x.Price).ToString();
                    _basket.Bills = Bills;
                    Settings.CurrentBasket = _basket;
                    BillCount = _basket.BillCount;
                    TotalPrice = _basket.TotalPrice.ToString();
                });
            }
        }

        public ICommand ScanPagebutton
        {
            get
            {
                // Pushes a new scanner page modally. The result arrives through
                // ScanPage_OnScanResult, which pops the page again.
                return new Command(async () =>
                {
                    try
                    {

                        scanPage = new ZXingScannerPage();
                        scanPage.OnScanResult += ScanPage_OnScanResult;

                        await _Navigation.PushModalAsync(scanPage);

                    }
                    finally
                    {
                        IsBusy = false;
                    }
                });

            }
        }
        public ICommand AddBillButton
        {
            get
            {
                return new Command(() =>
                {
                    try
                    {
                        // NewBill itself is added, so the replacement with a fresh Bill below is
                        // needed. Without it, later edits in the add controls would change the
                        // bill already in the list.
                        Bills.Add(NewBill);
                        _basket.Bills = Bills;
                        Settings.CurrentBasket = _basket;
                        BillCount = _basket.BillCount;
                        TotalPrice = _basket.TotalPrice.ToString();
                        NewBill = new Bill();
                    }
                    finally
                    {
                        IsBusy = false;
                    }
                });
            }
        }
        /// <summary>
        /// Handles the scanner's result event. Scanning is stopped first so no further results
        /// arrive while the page closes. The rest runs on the main thread because it navigates and
        /// touches bound properties.
        /// </summary>
        private void ScanPage_OnScanResult(ZXing.Result result)
        {
            scanPage.IsScanning = false;

            Device.BeginInvokeOnMainThread(async () =>
            {
                await _Navigation.PopModalAsync();
                // The scanned text is appended to the Products/ path, and the JSON reply is read
                // as a Product. A null result leaves NewBill unchanged.
                var product = Newtonsoft.Json.JsonConvert.DeserializeObject<Product>(await ServiceHelper.CmosHttpGet("Products/" + result.Text));
                if (product != null)
                {
                    NewBill.ProductName = product.Description;

                    // Setting a property on NewBill does not go through SetProperty, so the change
                    // for NewBill is raised by hand to refresh bindings on it.
                    OnPropertyChanged(nameof(NewBill));
                }
            });
        }
        /// <summary>
        /// A bill is filled up only when every check passes: a check after a failed one keeps
        /// IsFilledUp false. For example, a bill with Price 0 and a Promotion set is not filled up.
        /// </summary>
        public void ControlFilledUpBills()
        {
            // Each check after the first sets IsFilledUp from its own condition and the previous
            // result. The flag ends true only if PersonCode, Count, Price and Promotion are set,
            // and Weight as well for bills that are not packaged. Example: a packaged bill with a
            // PersonCode, Count 2, Price 5, Weight 0 and a Promotion ends true, since the Weight
            // check is skipped. The same bill unpackaged turns false at the Weight step and stays
            // false.
            foreach (var b in Bills)
            {
                if (string.IsNullOrEmpty(b.PersonCode))
                {
                    b.IsFilledUp = false;
                }
                else
                {
                    b.IsFilledUp = true;
                }
                if (b.Count == 0 || !b.IsFilledUp)
                {
                    b.IsFilledUp = false;
                }
                else
                {
                    b.IsFilledUp = true;
                }
                if (b.Price == 0 || !b.IsFilledUp)
                {
                    b.IsFilledUp = false;
                }
                else
                {
                    b.IsFilledUp = true;
                }
                if (!b.IsPackaged)
                {
                    if (b.Weight == 0 || !b.IsFilledUp)
                    {
                        b.IsFilledUp = false;
                    }
                    else
                    {
                        b.IsFilledUp = true;
                    }
                }
                if (string.IsNullOrEmpty(b.Promotion) || !b.IsFilledUp)
                {
                    b.IsFilledUp = false;
                }
                else
                {
                    b.IsFilledUp = true;
                }
            }
        }
    }
}
