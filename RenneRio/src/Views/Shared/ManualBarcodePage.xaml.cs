/*
 * Wraps a typed code in a ZXing Result so that BarcodeResult subscribers can treat it like a
 * camera scan. Its labels come from LanguageManager.
 */
using RenneRio.Services;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing;

namespace RenneRio.Views.Shared
{
    /// <summary>Popup for typing a barcode by hand; OK closes it and reports the code through BarcodeResult.</summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ManualBarcodePage : PopupPage
    {
        public event Action<Result> BarcodeResult;

        public ManualBarcodePage()
        {
            InitializeComponent();
            // Set after InitializeComponent. The XAML bindings to the text properties resolve
            // against this page once it is set.
            BindingContext = this;
        }

        private async void Ok_Clicked(object sender, EventArgs e)
        {
            // Empty input keeps the popup open and raises nothing; whitespace-only text passes
            // this check.
            if (string.IsNullOrEmpty(BarcodeEntry.Text))
                return;

            await Navigation.PopPopupAsync();
            // The format is always reported as EAN_13, and raw bytes and result points are null.
            // For example, typing "123" yields an EAN_13 result with text "123".
            BarcodeResult?.Invoke(new Result(BarcodeEntry.Text, null, null, BarcodeFormat.EAN_13));
        }

        private async void Cancel_Clicked(object sender, EventArgs e)
        {
            // Cancel closes the popup without raising BarcodeResult.
            await Navigation.PopPopupAsync();
        }

        public string manualBarcode_entry_barcode { get => LanguageManager.Instance.GetValue("manualBarcode_entry_barcode") ?? ""; }
        public string manualBarcode_button_OK { get => LanguageManager.Instance.GetValue("manualBarcode_button_OK") ?? ""; }
        public string manualBarcode_button_Cancel { get => LanguageManager.Instance.GetValue("manualBarcode_button_Cancel") ?? ""; }
        public FlowDirection rightToLeft { get => LanguageManager.Instance.IsRightToLeft() ? FlowDirection.RightToLeft : FlowDirection.LeftToRight; }
    }
}
