// Stand-in for the ZXing.Net.Mobile.Forms package: a scanner page whose "camera" is the host calling Scan(text); ZXing core types come from the real ZXing.Net.
using System;
using Xamarin.Forms;
using ZXing;
using ZXing.Mobile;

namespace ZXing.Mobile
{
    /// <summary>Scanner settings; the app only ever passes null, so there are none to read.</summary>
    public class MobileBarcodeScanningOptions
    {
    }
}

namespace ZXing.Net.Mobile.Forms
{
    public delegate void ScanResultDelegate(Result result);

    /// <summary>The overlay drawn over the camera view; the app adds its own children to it.</summary>
    public class ZXingDefaultOverlay : Grid
    {
    }

    /// <summary>
    /// A page showing the camera with an overlay (the given one or a default one). While
    /// IsScanning is true, every code the host passes to Scan is reported through OnScanResult.
    /// </summary>
    public class ZXingScannerPage : ContentPage
    {
        public ZXingScannerPage(MobileBarcodeScanningOptions options = null, View customOverlay = null)
        {
            Content = customOverlay ?? new ZXingDefaultOverlay();
        }

        public event ScanResultDelegate OnScanResult;

        /// <summary>Whether scanned codes are reported. On while the page is shown; the app may switch it off.</summary>
        public bool IsScanning { get; set; } = true;

        /// <summary>
        /// For the host: the camera reads <paramref name="text"/>. It is reported as an EAN-13 result
        /// when the page is scanning and ignored otherwise.
        /// </summary>
        public void Scan(string text)
        {
            if (text == null)
                throw new ArgumentNullException(nameof(text));
            if (!IsScanning)
                return;
            OnScanResult?.Invoke(new Result(text, null, null, BarcodeFormat.EAN_13));
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            IsScanning = true;
        }

        protected override void OnDisappearing()
        {
            IsScanning = false;
            base.OnDisappearing();
        }
    }
}
