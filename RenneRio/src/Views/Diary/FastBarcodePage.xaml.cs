/*
 * Lets a diary user build a list of bills for one basket by scanning or typing barcodes, then
 * hands that list on to the bill list page. Each code is looked up as a product. A match becomes a
 * packaged Bill in BillsList; a miss opens NewBillPage with a prefilled bill so the line can be
 * entered by hand. On appearing, the page registers itself with the shared BarcodeConnector and
 * subscribes to the "AddFastItem" message, through which bills from NewBillPage join the list. The
 * empty message, the list and the cart button are not bound to the list, so UpdateForcePage
 * recomputes them from BillsList.Count after adds, after removals and on each appearance.
 */
using BrivoRia.Models;
using RenneRio.Services;
using BrivoRia.Shared.Models;
using RenneRio.Helpers;
using RenneRio.Views.Shared;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ZXing.Net.Mobile.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RenneRio.Interface;
using Newtonsoft.Json;

namespace RenneRio.Views.Diary
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FastBarcodePage : ContentPage, IBarcodeReceiver
    {
        #region Properties

        public Basket Basket { get; set; }
        /// <summary>
        /// Holds the bills collected on this page and is the source of the list view, through the
        /// BindingContext set in the constructor; it becomes the basket's bills in Add_Cart.
        /// </summary>
        public ObservableCollection<Bill> BillsList { get; set; } = new ObservableCollection<Bill>();
        /// <summary>
        /// Replaced by each product lookup. It is null after a lookup that finds nothing, so read
        /// it only right after a lookup has set it.
        /// </summary>
        public Product Product { get; set; } = new Product();
        public Project project { get; set; }
        public DiaryWelcomePage diaryPage { get; set; }
        /// <summary>
        /// Only the scanner page opened most recently is kept; every scan button press replaces it.
        /// </summary>
        private ZXingScannerPage scanPage;
        #endregion
        #region Constructors

        /// <summary>
        /// The project is read from the diary page once, here, and BtnBarcode_Clicked uses it to
        /// choose between the two scanners.
        /// </summary>
        public FastBarcodePage(Basket basket, DiaryWelcomePage diaryWelcome)
        {
            diaryPage = diaryWelcome;
            Basket = basket;
            project = diaryWelcome._project;
            InitializeComponent();
            // Binding to the page itself lets the XAML read the label properties at the end of the
            // class and the BillsList collection.
            BindingContext = this;
        }

        #endregion

        #region Events
        protected override void OnAppearing()
        {
            UpdateForcePage();
            // Registers this page with the shared BarcodeConnector, whose scan handlers are
            // attached to the scanner in BtnBarcode_Clicked.
            BarcodeConnector.Instance.CurrentSurveyPage = this;
            base.OnAppearing();

            // Removing a handler that is not attached is a no-op, so this line also runs on the
            // first appearance.
            BarcodeConnector.Instance.BarcodeResult -= BarcodePage_BarcodeResult;

            // The subscription of an earlier appearance is dropped first, so one handler runs.
            MessagingCenter.Unsubscribe<NewBillPage, Bill>(this, "AddFastItem");
            MessagingCenter.Subscribe<NewBillPage, Bill>(this, "AddFastItem", (obj, item) =>
            {
                // A bill already in the list (by Bill's equality) only refreshes the view. A new
                // bill is appended, and the list view follows the collection's change
                // notification.
                if (BillsList.IndexOf(item) != -1)
                    UpdateForcePage();
                else
                    BillsList.Add(item);
            });
        }

        /// <summary>
        /// Both branches set the button text, so the text matches the state even while the button
        /// is hidden; the button is shown only when at least one bill exists.
        /// </summary>
        public void UpdateForcePage()
        {
            if (BillsList.Count > 0)
            {
                EmptyMessage.IsVisible = false;
                ListView.IsVisible = true;
                GotoBarcodePageButton.Text = fastBarcodePage_button_addCart;
                GotoBarcodePageButton.IsVisible = true;
            }
            else
            {
                EmptyMessage.IsVisible = true;
                ListView.IsVisible = false;
                GotoBarcodePageButton.Text = fastPresentation_button_normalDataEntry;
                GotoBarcodePageButton.IsVisible = false;
            }
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            BarcodeConnector.Instance.BarcodeResult -= BarcodePage_BarcodeResult;
            // Under the NewBillPage it opened the page still takes its "AddFastItem"; popped, or
            // under any other page that may close it from beneath, it takes none until it appears.
            if (!(Navigation.NavigationStack.LastOrDefault() is NewBillPage))
                MessagingCenter.Unsubscribe<NewBillPage, Bill>(this, "AddFastItem");
        }

        #endregion

        #region Helper

        async void BtnBarcode_Clicked(object sender, EventArgs e)
        {
            // Normal projects open the scanner, LiquidCrystal projects NewBarcodePage.
            if (project.BarcodeType == BarcodeType.Normal)
            {
                // Builds an overlay whose grid has a star row above a 100-unit row. The cancel
                // button sits in the lower row, and its click goes to the connector's abort
                // handler.
                var abort = new Button
                {
                    Text = questionBarcodeSelectionPage_cancel,
                    VerticalOptions = LayoutOptions.Start,
                    BackgroundColor = Color.LightGray,
                    TextColor = Color.Black
                };

                abort.Clicked += BarcodeConnector.Instance.Abort_Clicked;

                var overlay = new ZXingDefaultOverlay();
                var grid = new Grid();
                grid.Children.Add(abort);
                grid.RowDefinitions.Add(new RowDefinition
                {
                    Height = GridLength.Star
                });
                grid.RowDefinitions.Add(new RowDefinition
                {
                    Height = new GridLength(100)
                });
                Grid.SetRow(abort, 1);
                overlay.Children.Add(grid);
                overlay.BindingContext = overlay;
                scanPage = new ZXingScannerPage(null, overlay);
                // Scan results go to BarcodeConnector rather than straight to this page.
                scanPage.OnScanResult += BarcodeConnector.Instance.ScanPage_OnScanResult;

                await Navigation.PushModalAsync(scanPage);
            }
            else if (project.BarcodeType == BarcodeType.LiquidCrystal)
            {
                await Navigation.PushModalAsync(new NewBarcodePage());
            }
        }
        public void BarcodePage_BarcodeResult(object sender, string e)
        {
            // Runs on the UI thread because this handler adds to the bound collection and shows
            // alerts, and it may be raised from the scanner's callback.
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    IsBusy = true;
                    var productJson = await ServiceHelper.ProductGet("Products/" + e);
                    if (!string.IsNullOrEmpty(productJson))
                    {
                        Product = JsonConvert.DeserializeObject<Product>(productJson);
                    }
                    else
                    {
                        // Clearing Product here makes an empty response take the same branch as an
                        // unknown code.
                        Product = null;
                    }
                    if (Product != null)
                    {
                        var tempBill = new Bill();
                        tempBill.Barkod = Product.Barcode;
                        tempBill.Code = Product.Code;
                        tempBill.ProductName = Product.Description;
                        tempBill.PersonName = Settings.DiarySelectedPerson;
                        tempBill.IsPackaged = true;
                        BillsList.Add(tempBill);
                    }
                    else
                    {
                        // An empty code only shows the alert. Any other unknown code becomes a
                        // bill for NewBillPage carrying the barcode and the selected person.
                        if (!string.IsNullOrEmpty(e))
                        {
                            var scannedBill = new Bill();
                            scannedBill.Barkod = e;
                            scannedBill.PersonName = Settings.DiarySelectedPerson;

                            string personCode = "";
                            foreach (var person in Settings.PersonCodes)
                            {
                                // The selected person is read as "code - name" and only the part
                                // after the first dash is compared. For "7 - Guest - A" the split
                                // gives " Guest - A", trimmed to "Guest - A". A value with no dash
                                // has no second part, so indexing throws and the catch shows the
                                // error alert.
                                if (person.Value == Settings.DiarySelectedPerson.Split(new[] { '-' }, 2)[1].Trim())
                                {
                                    personCode = person.Key;
                                    break;
                                }
                            }

                            // If no entry in PersonCodes matches, the code stays empty.
                            scannedBill.PersonCode = personCode;

                            await DisplayAlert(error, newBillPage_manualBarcodeMessage, ok);
                            // This pushes NewBillPage on top of this page, so OnDisappearing keeps
                            // the "AddFastItem" subscription. That lets the finished bill come
                            // back through the handler in OnAppearing.
                            await Navigation.PushAsync(new NewBillPage(diaryPage._project, Navigation, true, Basket.ShoppingDate, Basket.Shop.ShopName, scannedBill, true));

                        }
                        else
                        {
                            await DisplayAlert(error, newBillPage_manualBarcodeMessage, ok);

                        }
                    }


                    IsBusy = false;
                    UpdateForcePage();
                }
                catch (Exception)
                {
                    // The catch path resets the busy flag but skips UpdateForcePage, so visibility
                    // stays as it was before the failed lookup.
                    IsBusy = false;
                    await DisplayAlert(error, newBillPage_manualBarcodeMessage, ok);
                }
            });
        }

        private void Deleted(object sender, EventArgs e)
        {
            // Each delete button's BindingContext is the Bill of its row in the list template.
            Button button = sender as Button;
            Bill bill = button.BindingContext as Bill;
            RemoveCommand.Execute(bill);
            UpdateForcePage();
        }
        #endregion

        #region Command
        /// <summary>
        /// Removal uses Bill's equality; a bill not in the list leaves it unchanged.
        /// </summary>
        public Command<Bill> RemoveCommand => new Command<Bill>(bill => BillsList.Remove(bill));

        #endregion

        #region ButtonClick

        async void Add_Cart(object sender, EventArgs e)
        {
            // The basket takes BillsList as collected so far, and BillListPage opens with it.
            Basket.Bills = BillsList;
            await Navigation.PushAsync(new BillListPage(Basket, diaryPage, false));
        }
        async void Btn_ManualEntry(object sender, EventArgs e)
        {
            ManualBarcodePage manualBarcodeEntry = new ManualBarcodePage();
            manualBarcodeEntry.BarcodeResult += async (result) =>
            {
                // The typed code is passed to the connector first, and this handler then runs its
                // own product lookup.
                BarcodeConnector.Instance.HandleResult(this, result.Text);
                try
                {
                    IsBusy = true;
                    var productJson = await ServiceHelper.CmosHttpGet("Products/" + result.Text);
                    // An unknown code (404) throws, and the catch hands it to the scan path, which
                    // opens NewBillPage for a manual line. An empty string (a household that works
                    // offline) deserializes to null and goes to the scan path as well.
                    Product = JsonConvert.DeserializeObject<Product>(productJson);
                    if (Product != null)
                    {
                        var tempBill = new Bill();
                        tempBill.Barkod = Product.Barcode;
                        tempBill.Code = Product.Code;
                        tempBill.ProductName = Product.Description;
                        tempBill.PersonName = Settings.DiarySelectedPerson;
                        tempBill.IsPackaged = true;
                        BillsList.Add(tempBill);
                    }
                    else
                        BarcodePage_BarcodeResult(this, result.Text);
                }
                catch (Exception)
                {
                    BarcodePage_BarcodeResult(this, result.Text);
                }
                IsBusy = false;
                UpdateForcePage();
            };
            await Navigation.PushPopupAsync(manualBarcodeEntry);
        }

        async void NoBarcode_Clicked(object sender, EventArgs e)
        {
            // A null bill makes NewBillPage start without a barcode or person prefilled.
            await Navigation.PushAsync(new NewBillPage(diaryPage._project, Navigation, true, Basket.ShoppingDate, Basket.Shop.ShopName, null, true));
        }

        #endregion

        #region Language & Labels

        /// <summary>
        /// Each label property looks up its key on every read and falls back to an empty string
        /// when the key has no value, so a bound label is never given null.
        /// </summary>
        public string delete { get => LanguageManager.Instance.GetValue("delete") ?? ""; }
        public string error { get => LanguageManager.Instance.GetValue("error") ?? ""; }
        public string ok { get => LanguageManager.Instance.GetValue("ok") ?? ""; }
        public string newBillPage_manualBarcodeMessage { get => LanguageManager.Instance.GetValue("newBillPage_manualBarcodeMessage") ?? ""; }
        public string fastBarcodePage_button_barcodeRead { get => LanguageManager.Instance.GetValue("fastBarcodePage_button_barcodeRead") ?? ""; }
        public string fastBarcodePage_label_intro { get => LanguageManager.Instance.GetValue("fastBarcodePage_label_intro") ?? ""; }
        public string fastBarcodePage_Title { get => LanguageManager.Instance.GetValue("fastBarcodePage_Title") ?? ""; }
        public string fastBarcodePage_button_addCart { get => LanguageManager.Instance.GetValue("fastBarcodePage_button_addCart") ?? ""; }
        public string fastBarcodePage_barcode { get => LanguageManager.Instance.GetValue("fastBarcodePage_barcode") ?? ""; }
        public string fastBarcodePage_product { get => LanguageManager.Instance.GetValue("fastBarcodePage_product") ?? ""; }
        public string fastBarcodePage_button_barcodeManual { get => LanguageManager.Instance.GetValue("fastBarcodePage_button_barcodeManual") ?? ""; }
        public string questionBarcodeSelection_button_noBarcodeProduct { get => LanguageManager.Instance.GetValue("questionBarcodeSelection_button_noBarcodeProduct") ?? ""; }

        public string fastPresentation_button_normalDataEntry { get => LanguageManager.Instance.GetValue("fastPresentation_button_normalDataEntry") ?? ""; }
        public string empty_product_list { get => LanguageManager.Instance.GetValue("empty_product_list") ?? ""; }
        public string noBarcode_openProductEntry { get => LanguageManager.Instance.GetValue("noBarcode_openProductEntry") ?? ""; }
        public string readBarcodeProduct { get => LanguageManager.Instance.GetValue("readBarcodeProduct") ?? ""; }
        public string questionBarcodeSelectionPage_cancel { get => LanguageManager.Instance.GetValue("questionBarcodeSelectionPage_cancel") ?? ""; }
        public string fastBarcodePage_buttonDelete { get => LanguageManager.Instance.GetValue("fastBarcodePage_buttonDelete") ?? ""; }

        #endregion
    }
}
