/*
 * Shows a basket's total with a localized currency label and, when the confirm button fires, sends
 * the basket through BasketServices. Localized strings are properties looked up on every read, and
 * the page binds to itself. After a successful send it clears the stored basket, unwinds
 * navigation and marks the diary page's project week as answered with goods consumed.
 * Settings.IsBaskentSend is a flag shared between the send path and the exception handler.
 */
using System;
using RenneRio.Helpers;
using RenneRio.Services;
using BrivoRia.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace RenneRio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SummeryPage : ContentPage
    {

        private readonly bool isEditMode;

        /// <summary>
        /// Each of these getters asks LanguageManager again on every read, and a missing key yields
        /// an empty string instead of null.
        /// </summary>
        public string summary_contentpage_title
        {
            get { return LanguageManager.Instance.GetValue("summary_contentpage_title") ?? ""; }
        }
        public string summary_label_market
        {
            get { return LanguageManager.Instance.GetValue("summary_label_market") ?? ""; }
        }

        public string summary_label_choosenWeek
        {
            get { return LanguageManager.Instance.GetValue("summary_label_choosenWeek") ?? ""; }
        }

        public string summary_label_choosenDay
        {
            get { return LanguageManager.Instance.GetValue("summary_label_choosenDay") ?? ""; }
        }

        public string summary_label_quantity
        {
            get { return LanguageManager.Instance.GetValue("summary_label_quantity") ?? ""; }
        }

        public string summary_label_totalAmount
        {
            get { return LanguageManager.Instance.GetValue("summary_label_totalAmount") ?? ""; }
        }

        public string summary_label_total
        {
            get { return LanguageManager.Instance.GetValue("summary_label_total") ?? ""; }
        }

        public string summary_label_empty
        {
            get { return LanguageManager.Instance.GetValue("summary_label_empty") ?? ""; }
        }

        public string summary_button_confirmCart
        {
            get { return LanguageManager.Instance.GetValue("summary_button_confirmCart") ?? ""; }
        }

        public string summaryPage_currency
        {
            get { return LanguageManager.Instance.GetValue("summaryPage_currency") ?? ""; }
        }

        public string warning
        {
            get { return LanguageManager.Instance.GetValue("warning") ?? ""; }
        }

        public string error
        {
            get { return LanguageManager.Instance.GetValue("error") ?? ""; }
        }

        public string yes
        {
            get { return LanguageManager.Instance.GetValue("yes") ?? ""; }
        }

        public string no
        {
            get { return LanguageManager.Instance.GetValue("no") ?? ""; }
        }

        public string ok
        {
            get { return LanguageManager.Instance.GetValue("ok") ?? ""; }
        }

        private DiaryWelcomePage _diaryPage { get; set; }
        public string TotalWithCurrency { get; set; }
        public Basket Basket { get; set; }

        public SummeryPage(Basket basket, DiaryWelcomePage diaryPage, bool isEditMode = false)
        {
            Basket = basket;
            _diaryPage = diaryPage;
            this.isEditMode = isEditMode;
            // The page binds to its own properties, so XAML bindings resolve against the localized
            // strings, Basket and TotalWithCurrency.
            BindingContext = this;
            // Computed once with no change notification; for example, a TotalPrice of 12.5 and a
            // currency text of "EUR" give "12.5 EUR", with the number formatted by the current
            // culture.
            TotalWithCurrency = Basket.TotalPrice.ToString() + " " + summaryPage_currency;
            InitializeComponent();
        }

        async void Go_WellcomePage(object sender,EventArgs e)
        {
            try
            {
                BasketServices basketServices = new  BasketServices();
                // Disabled so the user cannot start a second send while this one is awaited; it is
                // re-enabled only when the service returns false.
                summaryPageButton.IsEnabled = false;
                var sent = await basketServices.SendBasketAsync(Basket, isEditMode);
                if (sent)
                {
                    // Set as soon as the send succeeds so that, if the navigation below throws,
                    // the catch block still closes this page and marks the week.
                    Settings.IsBaskentSend = true;
                    Settings.CurrentBasket = null;
                    // A new basket was entered in the modal SelectionPage, which is closed; a
                    // continued one has no modal, and its list (the page below) and this page are
                    // closed.
                    if (Navigation.ModalStack.Count > 0)
                    {
                        await Navigation.PopModalAsync();
                        await Navigation.PopToRootAsync();
                    }
                    else
                    {
                        // Removes the page directly below this one; with a stack of [Root, List,
                        // Summary] this removes List, and PopAsync then leaves Root.
                        Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
                        await Navigation.PopAsync();
                    }
                    // Updates the week on the diary page after navigation, whichever branch was
                    // taken.
                    _diaryPage.projectWeek.ConsumedAnyGoods = true;
                    _diaryPage.projectWeek.IsAnswered = true;
                }
                else
                {
                    summaryPageButton.IsEnabled = true;
                }
                // Resets the flag after a normal run so a later exception does not see a stale
                // true.
                Settings.IsBaskentSend = false;
            }
            catch (Exception ex)
            {
                // This is true only when the exception came after a successful send. In that case
                // the page is closed and the week is marked as in the success path.
                if(Settings.IsBaskentSend)
                {
                    Settings.IsBaskentSend = false;
                    Navigation.RemovePage(this);
                    await Navigation.PopAsync();
                    _diaryPage.projectWeek.ConsumedAnyGoods = true;
                    _diaryPage.projectWeek.IsAnswered = true;
                }
                // The alert appears for every exception, including one raised after the basket was
                // already sent.
                await DisplayAlert(error, ex.Message, ok);
            }
        }
    }
}
