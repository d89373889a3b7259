/*
 * Lets the user enter a survey question's product answer as brand, sub-brand and flavor text. It
 * pre-fills these fields from the question's stored answer and writes the checked result back
 * before closing the modal page. The constructor uses the question type to decide which entry
 * fields are shown, and splits a stored answer on '|' into Brand, SubBrand and Flavor. The page
 * binds to itself, so the entries and labels read these properties and the localized strings. Done
 * uses the same split by type to check and join the fields with " | ", marks the question answered
 * and pops the modal; Cancel pops it without touching the answer.
 */
using BrivoRia.Models;
using BrivoRia.Shared.Models;
using RenneRio.Models;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RenneRio.Services;

namespace RenneRio.Views.Survey
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProductSelectionPage : ContentPage
    {
        /// <summary>
        /// Each localized string falls back to an empty string when LanguageManager returns null
        /// for the key, so bindings never receive null.
        /// </summary>
        public string productSelection_label_warning { get { return LanguageManager.Instance.GetValue("productSelection_label_warning") ?? ""; } }
        public string productSelection_entry_brand { get { return LanguageManager.Instance.GetValue("productSelection_entry_brand") ?? ""; } }
        public string productSelection_entry_subBrand { get { return LanguageManager.Instance.GetValue("productSelection_entry_subBrand") ?? ""; } }
        public string productSelection_entry_variety { get { return LanguageManager.Instance.GetValue("productSelection_entry_variety") ?? ""; } }

        public string productSelection_button_save { get { return LanguageManager.Instance.GetValue("productSelection_button_save") ?? ""; } }
        public string productSelection_button_cancel { get { return LanguageManager.Instance.GetValue("productSelection_button_cancel") ?? ""; } }
        public string error { get { return LanguageManager.Instance.GetValue("error") ?? ""; } }
        public string ok { get { return LanguageManager.Instance.GetValue("ok") ?? ""; } }
        public string productSelectionPage_allArea { get { return LanguageManager.Instance.GetValue("productSelectionPage_allArea") ?? ""; } }
        /// <summary>
        /// Recomputed from the current language setting on every read.
        /// </summary>
        public FlowDirection rightToLeft { get => LanguageManager.Instance.IsRightToLeft() ? FlowDirection.RightToLeft : FlowDirection.LeftToRight; }
        public Question Question { get; }
        /// <summary>
        /// Set only for BrandSelectionWithoutDatabase; makes Done require just the brand and store
        /// it without separators.
        /// </summary>
        public bool _checkBrand { get; set; }
        /// <summary>
        /// Set only for the flavor question type when a stored answer was pre-filled; lets Done
        /// accept an empty flavor if a brand is present.
        /// </summary>
        public bool _descFromSurvey { get; set; }
        public SurveyQuestion SurveyQuestion { get; }
        public Project Project { get; }
        public ObservableCollection<Product> FilteredProducts { get; set; }
        private List<Product> _products = new List<Product>();

        public string Brand { get; set; } = string.Empty;
        public string SubBrand { get; set; } = string.Empty;
        public string Flavor { get; set; } = string.Empty;
        

        public ProductSelectionPage(SurveyQuestion item)
        {
            SurveyQuestion = item;
            // Done reads the type from SurveyQuestion.Question rather than this clone, and results
            // are written only to SurveyQuestion.Answer.
            Question = SurveyQuestion.Question.Clone();
            // Must run before the subBrand and flavor controls are used below.
            InitializeComponent();

            if (Question.Type == QuestionType.BrandSelectionWithoutDatabase)
            {
                string answer = SurveyQuestion.Answer.Text;
                if (!String.IsNullOrEmpty(answer))
                {
                    Brand = answer;
                }
                subBrand.IsVisible = false;
                flavor.IsVisible = false;

                _checkBrand = true;
            }
            else if (Question.Type == QuestionType.BrandSelectionWithoutDatabaseFlavourType)
            {
                subBrand.IsVisible = false;
                string answer = SurveyQuestion.Answer.Text;
                
                if (!String.IsNullOrEmpty(answer))
                {
                    // For example, "Acme | Lemon" splits into two parts and is trimmed to Brand
                    // "Acme" and Flavor "Lemon". An answer with no '|' or with three or more parts
                    // keeps only the first part as Brand and hides the flavor field.
                    string[] parts = item.Answer.Text?.Split('|') ?? new string[] { string.Empty };
                    if (parts.Length == 2)
                    {
                        Brand = parts[0].Trim();
                        Flavor = parts[1].Trim();
                    }
                    else
                    {
                        Brand = parts[0].Trim();
                        flavor.IsVisible = false;
                    }

                    if (Brand != null || Flavor != null)
                    {
                        // Once the answer has been pre-filled from the survey, Done requires only
                        // the brand for this question type.
                        _descFromSurvey = true;
                    }
                }
            }
            else
            {
                // For example, "Acme | Zero | Lemon" gives Brand "Acme", SubBrand "Zero" and
                // Flavor "Lemon". A null answer gives a single empty part, so Brand stays empty,
                // and four or more parts keep only the first.
                string[] parts = item.Answer.Text?.Split('|') ?? new string[] { string.Empty };
                if (parts.Length == 3)
                {
                    Brand = parts[0].Trim();
                    SubBrand = parts[1].Trim();
                    Flavor = parts[2].Trim();
                }
                else if (parts.Length == 2)
                {
                    Brand = parts[0].Trim();
                    SubBrand = parts[1].Trim();
                }
                else
                {
                    Brand = parts[0].Trim();
                }
            }

            // Set after the fields are filled, so the bindings pick up the pre-filled values.
            BindingContext = this;
        }

        private async void Done(object sender, EventArgs e)
        {
            if (_checkBrand) 
            {
                if (string.IsNullOrEmpty(this.Brand))
                {
                    await this.DisplayAlert(error, productSelectionPage_allArea, ok);

                    return;
                }
                else
                {
                    this.SurveyQuestion.Answer.Text = this.Brand;
                    this.SurveyQuestion.IsAnswered = true;
                    await this.Navigation.PopModalAsync();
                }
            } else if (SurveyQuestion.Question.Type == QuestionType.BrandSelectionWithoutDatabaseFlavourType) {
                // With no pre-filled answer, or with an empty brand, both brand and flavor must be
                // filled. With a pre-filled answer and a brand, an empty flavor is accepted and is
                // stored as "Brand | ".
                if (!_descFromSurvey || string.IsNullOrEmpty(this.Brand))
                {
                    if (string.IsNullOrEmpty(this.Brand) || string.IsNullOrEmpty(this.Flavor))
                    {
                        await this.DisplayAlert(error, productSelectionPage_allArea, ok);

                        return;
                    }
                }

                this.SurveyQuestion.Answer.Text = this.Brand + " | " + this.Flavor;
                this.SurveyQuestion.IsAnswered = true;
                await this.Navigation.PopModalAsync();
            }
            else
            {
                // Every other question type needs all three fields before the joined answer is
                // saved.
                if (string.IsNullOrEmpty(this.Brand) || string.IsNullOrEmpty(this.SubBrand) || string.IsNullOrEmpty(this.Flavor))
                {
                    await this.DisplayAlert(error, productSelectionPage_allArea, ok);

                    return;
                }
                else
                {
                    this.SurveyQuestion.Answer.Text = this.Brand + " | " + this.SubBrand + " | " + this.Flavor;
                    this.SurveyQuestion.IsAnswered = true;
                    await this.Navigation.PopModalAsync();
                }
            }

            
        }

        /// <summary>
        /// Closes the modal and leaves SurveyQuestion's answer and answered flag unchanged.
        /// </summary>
        private async void Cancel(object sender, EventArgs e)
        {
            await this.Navigation.PopModalAsync();
        }
    }
}
