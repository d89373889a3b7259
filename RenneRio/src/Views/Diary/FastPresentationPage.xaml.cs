/*
 * Popup that lets the user pick fast or normal data entry for a Basket, then hands the basket and
 * the DiaryWelcomePage it received to the chosen page. Its label properties return localized text
 * and the page binds to itself. Each button disables both buttons, pops the current modal, pushes
 * FastBarcodePage or BillListPage (with false), then closes the popup.
 */
using BrivoRia.Models;
using RenneRio.Services;
using System;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace RenneRio.Views.Diary
{
    public partial class FastPresentationPage : PopupPage
    {
        /// <summary>
        /// The empty-string fallback gives the XAML bindings text instead of null when GetValue
        /// finds no value for a key.
        /// </summary>
        public string fastPresentation_button_fastDataEntry { get => LanguageManager.Instance.GetValue("fastPresentation_button_fastDataEntry") ?? ""; }
        public string fastPresentation_button_normalDataEntry { get => LanguageManager.Instance.GetValue("fastPresentation_button_normalDataEntry") ?? ""; }
        public string fastPresentation_label_choose { get => LanguageManager.Instance.GetValue("fastPresentation_label_choose") ?? ""; }


        public Basket Basket { get; set; }
        public DiaryWelcomePage DiaryPage { get; set; }

        public FastPresentationPage(Basket basket, DiaryWelcomePage page)
        {
            Basket = basket;
            DiaryPage = page;
            InitializeComponent();
            BindingContext = this;
        }

        private async void BtnFast_Clicked(object sender, EventArgs e)
        {
            try
            {
                IsBusy = true;
                // Both buttons are disabled before the awaits so a second tap cannot start another
                // navigation while this one runs.
                btnFast.IsEnabled = false;
                btnNormal.IsEnabled = false;
                await Navigation.PopModalAsync();
                await Navigation.PushAsync(new FastBarcodePage(Basket, DiaryPage));
                await Navigation.PopPopupAsync();
            }
            catch (Exception)
            {
                throw;
            }
            // This reset runs only if all three navigation calls complete, because the catch
            // rethrows any exception.
            IsBusy = false;
            btnFast.IsEnabled = true;
            btnNormal.IsEnabled = true;
        }
        private async void BtnNormal_Clicked(object sender, EventArgs e)
        {
            try
            {
                IsBusy = true;
                btnFast.IsEnabled = false;
                btnNormal.IsEnabled = false;
                await Navigation.PopModalAsync();
                // Unlike the fast path, this push goes through the application's main page
                // navigation rather than this page's own Navigation.
                await Application.Current.MainPage.Navigation.PushAsync(new BillListPage(Basket, DiaryPage, false));
                await Navigation.PopPopupAsync();
            }
            catch (Exception)
            {
                throw;
            }
            IsBusy = false;
            btnFast.IsEnabled = true;
            btnNormal.IsEnabled = true;
        }
    }
}
