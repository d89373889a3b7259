/*
 * Lets the user enter or edit one bill line for a given day and shop: the buyer, barcode, product
 * name, count, price, weight and promotion status. The constructor builds a BillViewModel, fills
 * it from an existing Bill when editing, and binds the page to itself so the XAML reads both the
 * localized strings and NewBill. Barcodes arrive through the BarcodeConnector event, which is
 * subscribed only while the page is shown. Each barcode is looked up as a product over HTTP, and
 * the entry fields are then reset. Save_Clicked checks the fields in order, then hands the result
 * on through MessagingCenter under AddFastItem, AddItem or EditedItem and pops the page.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BrivoRia.Shared.Models;
using RenneRio.ViewModels;
using BrivoRia.Models;
using Newtonsoft.Json;
using RenneRio.Helpers;
using System.Globalization;
using ZXing.Net.Mobile.Forms;
using RenneRio.Services;
using RenneRio.Interface;
using RenneRio.Views.Shared;
using Rg.Plugins.Popup.Extensions;

namespace RenneRio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewBillPage : ContentPage, IBarcodeReceiver
    {
        /// <summary>
        /// Set to true only by the constructor when a Bill is passed; Save then writes into _bill
        /// instead of sending a new Bill.
        /// </summary>
        bool _isEditMode = false;
        /// <summary>
        /// The bill being edited; Save sends this same instance with EditedItem after
        /// NewBill.EditBill has written the entered values into it.
        /// </summary>
        Bill _bill;
        /// <summary>
        /// When not null, a barcode result stops its scanning and pops it as a modal page before
        /// the product lookup.
        /// </summary>
        ZXingScannerPage scanPage;
        /// <summary>
        /// Each localized text is fetched from LanguageManager on every read, and a missing key
        /// (null) becomes an empty string, so bindings and alerts never get null.
        /// </summary>
        public string newBill_contentpage_title => LanguageManager.Instance.GetValue("newBill_contentpage_title") ?? "";
        public string newBill_picker_title => LanguageManager.Instance.GetValue("newBill_picker_title") ?? "";
        public string newBill_label_barcode => LanguageManager.Instance.GetValue("newBill_label_barcode") ?? "";
        public string newBill_label_productName => LanguageManager.Instance.GetValue("newBill_label_productName") ?? "";
        public string newBill_label_quantity => LanguageManager.Instance.GetValue("newBill_label_quantity") ?? "";
        public string newBill_label_netAmount => LanguageManager.Instance.GetValue("newBill_label_netAmount") ?? "";
        public string newBill_label_grammage => LanguageManager.Instance.GetValue("newBill_label_grammage") ?? "";
        public string newBill_entry_grammage => LanguageManager.Instance.GetValue("newBill_entry_grammage") ?? "";
        public string newBill_label_grml => LanguageManager.Instance.GetValue("newBill_label_grml") ?? "";
        public string newBill_label_promotionQuestion => LanguageManager.Instance.GetValue("newBill_label_promotionQuestion") ?? "";
        public string newBill_picker_choose => LanguageManager.Instance.GetValue("newBill_picker_choose") ?? "";
        public string newBill_button_OK => LanguageManager.Instance.GetValue("newBill_button_OK") ?? "";
        public string newBill_button_Cancel => LanguageManager.Instance.GetValue("newBill_button_Cancel") ?? "";
        public string warning => LanguageManager.Instance.GetValue("warning") ?? "";
        public string information => LanguageManager.Instance.GetValue("information") ?? "";
        public string error => LanguageManager.Instance.GetValue("error") ?? "";
        public string ok => LanguageManager.Instance.GetValue("ok") ?? "";
        public string newBillPage_chooseBarcodeMessage => LanguageManager.Instance.GetValue("newBillPage_chooseBarcodeMessage") ?? "";
        public string newBillPage_chooseProductMessage => LanguageManager.Instance.GetValue("newBillPage_chooseProductMessage") ?? "";
        public string newBillPage_checkProductEntry => LanguageManager.Instance.GetValue("newBillPage_checkProductEntry") ?? "";
        public string newBillPage_chooseQuantityMessage => LanguageManager.Instance.GetValue("newBillPage_chooseQuantityMessage") ?? "";
        public string newBillPage_greaterThanHundred => LanguageManager.Instance.GetValue("newBillPage_greaterThanHundred") ?? "";
        public string newBillPage_writeTotal => LanguageManager.Instance.GetValue("newBillPage_writeTotal") ?? "";
        public string newBillPage_greaterThanFiveHundred => LanguageManager.Instance.GetValue("newBillPage_greaterThanFiveHundred") ?? "";
        public string newBillPage_writeGrammage => LanguageManager.Instance.GetValue("newBillPage_writeGrammage") ?? "";
        public string newBillPage_checkGrammage => LanguageManager.Instance.GetValue("newBillPage_checkGrammage") ?? "";
        public string newBillPage_choosePromotionStatus => LanguageManager.Instance.GetValue("newBillPage_choosePromotionStatus") ?? "";
        public string newBillPage_choosePerson => LanguageManager.Instance.GetValue("newBillPage_choosePerson") ?? "";
        public string newBillPage_BarcodeEntryMessage => LanguageManager.Instance.GetValue("newBillPage_BarcodeEntryMessage") ?? "";
        public string newBillPage_noBarcodeMessage => LanguageManager.Instance.GetValue("newBillPage_noBarcodeMessage") ?? "";
        public string newBillPage_manualBarcodeMessage => LanguageManager.Instance.GetValue("newBillPage_manualBarcodeMessage") ?? "";
        public string newBillPage_alert_choosePerson => LanguageManager.Instance.GetValue("newBillPage_alert_choosePerson") ?? "";
        public string newBillPage_label_date => LanguageManager.Instance.GetValue("newBillPage_label_date") ?? "";
        public string newBillPage_label_shop => LanguageManager.Instance.GetValue("newBillPage_label_shop") ?? "";
        public string newBillPage_priceCurrency => LanguageManager.Instance.GetValue("newBillPage_priceCurrency") ?? "";
        public string newBillPage_promotionYes => LanguageManager.Instance.GetValue("newBillPage_promotionYes") ?? "";
        public string newBillPage_promotionNo => LanguageManager.Instance.GetValue("newBillPage_promotionNo") ?? "";
        public string unit => LanguageManager.Instance.GetValue("unit") ?? "";
        public string noBarcode => LanguageManager.Instance.GetValue("noBarcode") ?? "";

        /// <summary>
        /// NewBill members are often changed in place, which raises no change for NewBill itself,
        /// so the barcode handler calls OnPropertyChanged("NewBill") by hand afterwards.
        /// </summary>
        public BillViewModel _newBill;
        public BillViewModel NewBill
        {
            get => _newBill;
            set
            {
                _newBill = value;
                OnPropertyChanged("NewBill");
            }
        }

        /// <summary>
        /// Navigation handed in by the creator; the barcode handler pops the scanner modal through
        /// it, while Save and Back use the page's own Navigation.
        /// </summary>
        public INavigation _Navigation { get; set; }
        readonly DateTime day;
        /// <summary>
        /// When true, Save sends AddFastItem and skips the AddItem/EditedItem choice, even in edit
        /// mode.
        /// </summary>
        public bool FromFastPage { get; set; }
        readonly Week week;
        public Project Project { get; set; }
        /// <summary>
        /// A null bill means a new entry; otherwise the fields and the split price controls are
        /// filled from it. The title formats day with the current culture as a two-digit day, the
        /// month name and the weekday name, followed by the date label, the market and the shop
        /// label.
        /// </summary>
        public NewBillPage(Project project, INavigation Navigation, bool isPackagedGoods, DateTime day, string market, Bill bill = null, bool fromFastPage = false)
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);
            _Navigation = Navigation;
            this.day = day;
            this.FromFastPage = fromFastPage;
            this.Project = project;

            NewBill = new BillViewModel(Settings.PersonCodes,isPackagedGoods, newBillPage_promotionYes, newBillPage_promotionNo);
            
            if(bill != null)
            {
                NewBill.SetBill(bill);
                // Fixed "0.00" with the invariant culture always yields a '.' separator and
                // exactly two decimals, so the split gives two parts, e.g. 12.5 becomes "12.50",
                // then "12" and "50". A culture with a ',' separator would leave one part and
                // priceParts[1] would throw.
                string[] priceParts = (bill.Price.ToString("0.00", CultureInfo.InvariantCulture)).Split('.');
                PriceText.MainPart = priceParts[0];
                PriceText.DecimalPart = priceParts[1];
                _bill = bill;
                _isEditMode = true;
            }

            Title = day.ToString("dd MMMM dddd") + " " + newBillPage_label_date + ", " + market + " " + newBillPage_label_shop + " ";
            // Binding to the page rather than to the view model lets XAML reach both the localized
            // properties and the NewBill.* paths.
            BindingContext = this;
        }

        async void Save_Clicked(object sender, EventArgs e)
        {
            // Ignores a second tap while alerts or navigation are awaited; the finally block
            // clears IsBusy again, also after an early validation alert.
            if (IsBusy)
                return;

            try
            {
                IsBusy = true;
                // Checks run in order and only the first failing rule shows an alert. Count must
                // be 1 to 100, price nonzero and at most 500, and the name 1 to 255 characters.
                // Weight is required only when the product has no catalogue code; a weight of 0,
                // such as the "0" a scan leaves in the field, counts as none.
                if (String.IsNullOrEmpty(NewBill.PersonName))
                    await DisplayAlert(warning, newBillPage_alert_choosePerson, ok);
                else if (String.IsNullOrEmpty(NewBill.Barkod))
                    await DisplayAlert(warning, newBillPage_chooseBarcodeMessage, ok);
                else if (String.IsNullOrEmpty(NewBill.ProductName))
                    await DisplayAlert(warning, newBillPage_chooseProductMessage, ok);
                else if (NewBill.ProductName.Length > 255)
                    await DisplayAlert(warning, newBillPage_checkProductEntry, ok);
                else if (NewBill.Count == 0)
                    await DisplayAlert(warning, newBillPage_chooseQuantityMessage, ok);
                else if (_newBill.Count > 100)
                    await DisplayAlert(warning, newBillPage_greaterThanHundred, ok);
                else if (NewBill.Price == 0)
                    await DisplayAlert(warning, newBillPage_writeTotal, ok);
                else if (_newBill.Price > 500)
                    await DisplayAlert(warning, newBillPage_greaterThanFiveHundred, ok);
                else if (string.IsNullOrEmpty(_newBill.ProductCode) && NewBill.GetNormalizedWeight(NewBill.Weight) == 0)
                    await DisplayAlert(warning, newBillPage_writeGrammage, ok);
                else
                {
                    // Computed again because the earlier weight check only ran for items without a
                    // product code, yet a coded product's weight must also stay at most 999999.
                    var checkWeight = NewBill.GetNormalizedWeight(NewBill.Weight);
                    if (checkWeight > 999999)
                        await DisplayAlert(warning, newBillPage_checkGrammage, ok);
                    else if (String.IsNullOrEmpty(_newBill.Promotion))
                        await DisplayAlert(warning, newBillPage_choosePromotionStatus, ok);
                    else if (String.IsNullOrEmpty(_newBill.PersonName))
                        await DisplayAlert(warning, newBillPage_choosePerson, ok);
                    else if (_newBill.IsPackagedGoods == true && String.IsNullOrEmpty(_newBill.Barkod))
                        await DisplayAlert(warning, newBillPage_BarcodeEntryMessage, ok);
                    else
                    {
                        if (FromFastPage)
                        {
                            // Sends a fresh Bill from GetBill and never touches _bill.
                            MessagingCenter.Send(this, "AddFastItem", NewBill.GetBill());
                            Bill model = NewBill.GetBill();
                        }

                        else
                        {
                            if (!_isEditMode)
                            {
                                MessagingCenter.Send(this, "AddItem", NewBill.GetBill());
                            }
                            else
                            {
                                // EditBill copies the view model values into the original _bill,
                                // and that same object is the message payload.
                                NewBill.EditBill(_bill);
                                MessagingCenter.Send(this, "EditedItem", _bill);
                            }
                        }
                        // MessagingCenter.Send calls subscribers synchronously, so they already
                        // have the bill when the page is popped.
                        Device.BeginInvokeOnMainThread(async () => await Navigation.PopAsync());
                    }
                }
            }
            catch (FormatException)
            {
                // Weight text that is not a number, such as "1.2.3", cannot be normalized.
                await DisplayAlert(warning, newBillPage_checkGrammage, ok);
            }
            finally
            {
                IsBusy = false;
            }
        }

        protected override void OnAppearing()
        {
            // Registers this page with the shared connector before subscribing to its results.
            BarcodeConnector.Instance.CurrentSurveyPage = this;
            base.OnAppearing();
            // Subscribing here and unsubscribing in OnDisappearing keeps a single handler
            // attached, however often the page reappears.
            BarcodeConnector.Instance.BarcodeResult += BarcodePage_BarcodeResult;
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            BarcodeConnector.Instance.BarcodeResult -= BarcodePage_BarcodeResult;
            // Leaving the page restores packaged-goods mode, undoing a NOBARCODE result or a
            // failed lookup that set it to false.
            NewBill.IsPackagedGoods = true;
        }
        async void Back_Clicked(object sender, EventArgs e)
        {
            // Pops without sending any message, so nothing entered is kept.
            await Navigation.PopAsync();
        }

        private async void BarcodeInput_Focused(object sender, FocusEventArgs e)
        {
            // Focus is dropped at once so no keyboard opens; the barcode is chosen in a popup that
            // gets the Project and fromDiary set to true.
            BarcodeInput.Unfocus();
            bool fromDiary = true;
            QuestionBarcodeSelectionPage barcodePage = new QuestionBarcodeSelectionPage(this.Project, fromDiary);
            await Navigation.PushPopupAsync(barcodePage);
        }

        private void CountText_Focused(object sender, FocusEventArgs e)
        {
            // Clears the "0" left by the barcode reset, so typing 5 gives "5" rather than "05".
            if (CountText.Text == "0")
            {
                CountText.Text = "";
            }
        }

        private void WeightText_Focused(object sender, FocusEventArgs e)
        {
            // Same as for the count: the "0" from the reset is cleared before typing.
            if (WeightText.Text == "0")
            {
                WeightText.Text = "";
            }
        }

        public async void BarcodePage_BarcodeResult(object sender, string e)
        {
            // "NOBARCODE" is a marker, not a code. The item becomes not packaged, the weight row
            // is shown at height 50, and Barkod gets the localized noBarcode text, which passes
            // Save's non-empty barcode check.
            if (e == "NOBARCODE")
            {
                await DisplayAlert(information, newBillPage_noBarcodeMessage, ok);
                NewBill.IsPackagedGoods = false;
                NewBill.WeightDisplayHeight = 50;
                NewBill.Barkod = noBarcode;
                OnPropertyChanged("NewBill");
            }
            else
            {
                if (scanPage != null)
                {
                    // Scanning stops here, before the modal pop that is queued on the main thread
                    // below.
                    scanPage.IsScanning = false;
                }
                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (scanPage != null)
                        await _Navigation.PopModalAsync();

                    Product product;
                    try
                    {
                        // While the lookup runs, IsBusy makes Save_Clicked return at once.
                        IsBusy = true;
                        // The barcode is sent as a path segment. A null result keeps the barcode
                        // and leaves the name and the weight to be typed by hand: the weight row is
                        // shown and an earlier product's code is dropped. Any failure, such as
                        // network or JSON, falls through to manual entry in the catch.
                        product = JsonConvert.DeserializeObject<Product>(await ServiceHelper.CmosHttpGet("Products/" + e));
                        if(product != null)
                        {
                            NewBill.ProductName = product.Description;
                            NewBill.Barkod = e;
                            NewBill.ProductCode = product.Code;
                            // Height 0 hides the weight row, since Save requires no weight for a
                            // product with a catalogue code.
                            NewBill.WeightDisplayHeight = 0;
                        }
                        else
                        {
                            NewBill.Barkod = e;
                            NewBill.ProductCode = null;
                            NewBill.IsPackagedGoods = false;
                            NewBill.WeightDisplayHeight = 50;
                        }
                    }
                    catch(Exception)
                    {
                        // On a failed lookup the item is treated as not packaged, without the code
                        // of an earlier product. The weight row is shown at 50 and focus moves to
                        // the product name for manual entry.
                        NewBill.Barkod = e;
                        NewBill.ProductCode = null;
                        NewBill.IsPackagedGoods = false;
                        NewBill.WeightDisplayHeight = 50;
                        await DisplayAlert(error, newBillPage_manualBarcodeMessage, ok);
                        productName.Focus();
                    }
                    finally
                    {
                        // Raised in finally so the bound fields refresh after a found product, a
                        // null result or a failure alike.
                        OnPropertyChanged("NewBill");
                        IsBusy = false;
                    }
                });
                // This reset is queued separately and is not awaited by the lookup, whose lambda
                // hands control back at its first await, so it can run while the lookup is still
                // pending. It clears price, count, weight and promotion but keeps the barcode and
                // product name.
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (e == "NOBARCODE")
                    {
                        productName.Text = "";
                    }
                    NewBill.Price = 0;
                    NewBill.Count = 0;
                    NewBill.Weight = "0";
                    NewBill.Promotion = null;
                    // The controls are reset as well as the view model; otherwise the fields would
                    // still show the previous item's values.
                    PriceText.Value = 0;
                    CountText.Text = "0";
                    WeightText.Text = "0";
                    PromotionPicker.SelectedItem = null;
                });
            }
        }

        private void PriceText_ValueChanged(object sender, TeldaTor.Assets.XamarinControls.DecimalValueChangedEventArgs e)
        {
            // The only path from the price control to the view model; in edit mode the control was
            // filled from MainPart and DecimalPart in the constructor.
            NewBill.Price = e.NewValue;
        }
    }
}
