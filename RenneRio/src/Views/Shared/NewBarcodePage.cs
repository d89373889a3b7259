using RenneRio.Helpers;
using ZXing.Net.Mobile.Forms;

namespace RenneRio.Views.Shared
{
    /// <summary>Modal scanner for LiquidCrystal/EAN projects; BarcodeConnector delivers the code and closes the page.</summary>
    public class NewBarcodePage : ZXingScannerPage
    {
        public NewBarcodePage()
        {
            OnScanResult += (result) =>
            {
                IsScanning = false;
                BarcodeConnector.Instance.BarcodePage_ScanResultAsync(result.Text);
            };
        }
    }
}
