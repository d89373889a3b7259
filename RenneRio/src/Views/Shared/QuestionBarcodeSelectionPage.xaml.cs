/*
 * A popup that asks how a product barcode should be supplied: typed by hand, read with the camera,
 * or marked as absent. The manual and no-barcode choices pass a text to the shared
 * BarcodeConnector singleton, while camera reading opens a modal page chosen by the project's
 * barcode type. Every path closes all open popups once its work is handed off. XAML binds to the
 * page itself for its localized labels and flow direction.
 */
using RenneRio.Helpers;
using RenneRio.Services;
using BrivoRia.Shared.Models;

using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;

using ZXing.Mobile;

using ZXing.Net.Mobile.Forms;
using System.Threading.Tasks;

namespace RenneRio.Views.Shared
{
    public partial class QuestionBarcodeSelectionPage : PopupPage
    {
        /// <summary>
        /// Only assigned in the UPC branch; its scan results go to BarcodeConnector rather than to
        /// this page.
        /// </summary>
        private ZXingScannerPage scanPage;

        /// <summary>
        /// Falls back to an empty string when LanguageManager has no value for the key.
        /// </summary>
        public string questionBarcodeSelectionPage_cancel { get => LanguageManager.Instance.GetValue("questionBarcodeSelectionPage_cancel") ?? ""; }
        public Project project { get; set; }

        public QuestionBarcodeSelectionPage(Project Project, bool fromDiary = false)
        {
            // Read later by BarcodeEntryWithCamera, so a null project fails there and not here.
            project = Project;
            InitializeComponent();
            // Lets the XAML bind to the localized string properties declared on this class.
            BindingContext = this;
            if(fromDiary)
            {
                // Runs after InitializeComponent, because btnNoBarcode exists only once the XAML
                // is loaded.
                btnNoBarcode.Text = noBarcode_openProductInsertion;
            }
        }

        /// <summary>
        /// This and the lifecycle, animation, back-button and background-tap overrides below only
        /// call the PopupPage base and keep its default behaviour.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        protected override void OnAppearingAnimationBegin()
        {
            base.OnAppearingAnimationBegin();

        }

        protected override void OnAppearingAnimationEnd()
        {
            base.OnAppearingAnimationEnd();
        }

        protected override void OnDisappearingAnimationBegin()
        {
            base.OnDisappearingAnimationBegin();
        }

        protected override void OnDisappearingAnimationEnd()
        {
            base.OnDisappearingAnimationEnd();
        }

        protected override Task OnAppearingAnimationBeginAsync()
        {
            return base.OnAppearingAnimationBeginAsync();
        }

        protected override Task OnAppearingAnimationEndAsync()
        {
            return base.OnAppearingAnimationEndAsync();
        }

        protected override Task OnDisappearingAnimationBeginAsync()
        {
            return base.OnDisappearingAnimationBeginAsync();
        }

        protected override Task OnDisappearingAnimationEndAsync()
        {
            return base.OnDisappearingAnimationEndAsync();
        }

        protected override bool OnBackButtonPressed()
        {
            return base.OnBackButtonPressed();
        }

        protected override bool OnBackgroundClicked()
        {
            return base.OnBackgroundClicked();
        }

        private async void ManualBarcodeEntry(object sender, EventArgs e)
        {
            ManualBarcodePage manualBarcodeEntry = new ManualBarcodePage();

            // Subscribed before the page is pushed. The handler forwards the typed text and then
            // closes every popup, including this one and the manual-entry page.
            manualBarcodeEntry.BarcodeResult += async (r) =>
            {
                BarcodeConnector.Instance.HandleResult(this, r.Text);

                await Navigation.PopAllPopupAsync();
            };

            await Navigation.PushPopupAsync(manualBarcodeEntry);
        }

        private async void BarcodeEntryWithCamera(object sender, EventArgs e)
        {
            // UPC projects open the scanner, EAN projects NewBarcodePage; the popups close either way.
            if (project.BarcodeType == BarcodeType.UPC)
            {
                // The cancel label is localized, and its click goes to the connector, not to this
                // page.
                Button abort = new Button { Text = questionBarcodeSelectionPage_cancel };

                abort.VerticalOptions = LayoutOptions.Start;
                abort.BackgroundColor = Color.LightGray;
                abort.TextColor = Color.Black;
                abort.Clicked += BarcodeConnector.Instance.Abort_Clicked;

                var overlay = new ZXingDefaultOverlay();

                // Two rows, a star row and a fixed 100-unit row; putting the button in row 1 pins
                // it to a strip at the bottom of the overlay.
                var grid = new Grid();
                grid.Children.Add(abort);
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(100) });
                Grid.SetRow(abort, 1);

                overlay.Children.Add(grid);

                overlay.BindingContext = overlay;

                // Null options leave ZXing on its default scanning options, and the overlay built
                // above replaces the default overlay.
                scanPage = new ZXingScannerPage(null, overlay);

                scanPage.OnScanResult += BarcodeConnector.Instance.ScanPage_OnScanResult;

                await Navigation.PushModalAsync(scanPage);
            }
            else if (project.BarcodeType == BarcodeType.EAN)
            {
                await Navigation.PushModalAsync(new NewBarcodePage());
            }

            // Runs after either modal push. If the barcode type is neither UPC nor EAN, no page
            // opens and only the popups close.
            await Navigation.PopAllPopupAsync();
        }

        private async void NoBarcode(object sender, EventArgs e)
        {
            // The literal NOBARCODE goes through the same HandleResult path as a real barcode
            // text.
            BarcodeConnector.Instance.HandleResult(this, "NOBARCODE");

            await Navigation.PopAllPopupAsync();
        }

        public string questionBarcodeSelection_button_manualBarcodeEntry { get => LanguageManager.Instance.GetValue("questionBarcodeSelection_button_manualBarcodeEntry") ?? ""; }
        public string questionBarcodeSelection_button_barcodeReadingWithCamera { get => LanguageManager.Instance.GetValue("questionBarcodeSelection_button_barcodeReadingWithCamera") ?? ""; }
        public string questionBarcodeSelection_button_noBarcodeProduct { get => LanguageManager.Instance.GetValue("questionBarcodeSelection_button_noBarcodeProduct") ?? ""; }
        public string noBarcode_openProductInsertion { get => LanguageManager.Instance.GetValue("noBarcode_openProductInsertion") ?? ""; }
        /// <summary>
        /// Switches the layout to right-to-left when the current language reads that way.
        /// </summary>
        public FlowDirection rightToLeft { get => LanguageManager.Instance.IsRightToLeft() ? FlowDirection.RightToLeft : FlowDirection.LeftToRight; }
    }
}
