/*
 * Collects category, brand, type and gender text for a product search, checks it, and stores the
 * joined value as the survey question's answer. Localized labels are exposed as properties for
 * binding because the page is its own binding context. A valid search marks the given product and
 * the global setting as selected, then leaves the page.
 */
using System;
using RenneRio.Helpers;
using RenneRio.Models;
using RenneRio.Services;
using BrivoRia.Shared.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneRio
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SurveySearchProductDetailPage : ContentPage
    {

        /// <summary>
        /// Each label is looked up again on every read; the null fallback keeps a missing key from
        /// binding as null.
        /// </summary>
        public FlowDirection rightToLeft => LanguageManager.Instance.IsRightToLeft() ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
        public string warning => LanguageManager.Instance.GetValue("warning") ?? "";
        public string ok => LanguageManager.Instance.GetValue("ok") ?? "";
        public string cancel => LanguageManager.Instance.GetValue("cancel") ?? "";
        public string error => LanguageManager.Instance.GetValue("error") ?? "";
        public string SurveySearchProduct_Category => LanguageManager.Instance.GetValue("SurveySearchProduct_Category") ?? "";
        public string SurveySearchProduct_Brand => LanguageManager.Instance.GetValue("SurveySearchProduct_Brand") ?? "";
        public string SurveySearchProduct_ProductType => LanguageManager.Instance.GetValue("SurveySearchProduct_ProductType") ?? "";
        public string SurveySearchProduct_Gender => LanguageManager.Instance.GetValue("SurveySearchProduct_Gender") ?? "";
        public string SurveySearchProductDetailPage_Title => LanguageManager.Instance.GetValue("SurveySearchProductDetailPage_Title") ?? "";
        public string add_Product => LanguageManager.Instance.GetValue("add_Product") ?? "";
        public string SurveySearchProduct_emptyFormWarning => LanguageManager.Instance.GetValue("SurveySearchProduct_emptyFormWarning") ?? "";

        private SurveyQuestion _surveyQuestion { get; set; }
        private SearchProduct _searchProduct { get; set; }
        public Question Question { get; set; }
        public SurveySearchProductDetailPage(SurveyQuestion surveyQuestion, SearchProduct product)
        {
            _surveyQuestion = surveyQuestion;
            _searchProduct = product;
            this.Question = _surveyQuestion.Question.Clone();
            InitializeComponent();
            // Set after InitializeComponent so bindings resolve against this page's own
            // properties.
            this.BindingContext = this;
        }

        private void SearchBar_SearchButtonPressed(object sender, EventArgs e)
        {
            // Product type is not checked, so it may be empty and leave a blank segment, for
            // example "Shoes/Acme//Men".
            if (String.IsNullOrEmpty(searchCategory.Text)
                || String.IsNullOrEmpty(searchBrand.Text)
                || String.IsNullOrEmpty(searchGender.Text))
            {
                // The alert is not awaited and the page stays open for correction.
                DisplayAlert(error, SurveySearchProduct_emptyFormWarning, ok);
            }
            else
            {
                string searchText = searchCategory.Text + "/" + searchBrand.Text + "/" + searchType.Text + "/" + searchGender.Text;
                // Upper-casing makes "shoes/acme/boot/men" become "SHOES/ACME/BOOT/MEN".
                _surveyQuestion.Answer.Text = searchText.ToUpperInvariant();
                _searchProduct.IsSelected = true;
                Settings.IsProductSelected = true;
                // The pop is not awaited, so this handler returns before navigation finishes.
                Navigation.PopAsync();
            }
        }
    }
}
