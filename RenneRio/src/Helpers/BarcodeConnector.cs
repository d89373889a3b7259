/*
 * Hands barcode scan results from a modal scanner back to the page stored in CurrentSurveyPage,
 * then closes that modal. One shared instance is created on first read of Instance.
 * CurrentSurveyPage must be set before either result handler runs. Both handlers switch to the
 * main thread, pass the text to BarcodePage_BarcodeResult with a null sender, and pop the top
 * modal page. HandleResult instead raises BarcodeResult for its subscribers.
 */
using System;
using System.Diagnostics;
using RenneRio.Interface;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing;
using ZXing.Net.Mobile.Forms;

namespace RenneRio.Helpers
{
    public class BarcodeConnector
    {
        private static BarcodeConnector _instance;

        public static BarcodeConnector Instance
        {
            get
            {
                // The first read creates the instance, and every later read returns that same
                // object.
                if (_instance == null)
                {
                    _instance = new BarcodeConnector();
                }

                return _instance;
            }
        }

        public IBarcodeReceiver CurrentSurveyPage { get; set; }

        /// <summary>
        /// Reading Instance here is enough to create the shared object ahead of its first real use.
        /// </summary>
        public static void Init()
        {
            var connectorInstance = Instance;
        }

        public event EventHandler<string> BarcodeResult;

        public void HandleResult(object sender, string e)
        {
            this.BarcodeResult?.Invoke(sender, e);
        }

        public async void ScanPage_OnScanResult(Result result)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                this.CurrentSurveyPage.BarcodePage_BarcodeResult(null, result.Text);
                await Xamarin.Forms.Application.Current.MainPage.Navigation.PopModalAsync();
            });
        }

        public void BarcodePage_ScanResultAsync(string result)
        {
            try
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    this.CurrentSurveyPage.BarcodePage_BarcodeResult(null, result);
                    Xamarin.Forms.Application.Current.MainPage.Navigation.PopModalAsync();

                });
            }
            catch (ArgumentOutOfRangeException e)
            {
                Debug.WriteLine(e.Message);
            }

        }
        public void Abort_Clicked(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                // Abort only closes the scanner, so no result reaches the page.
                await Xamarin.Forms.Application.Current.MainPage.Navigation.PopModalAsync();
            });
        }
    }
}
