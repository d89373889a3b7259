/*
 * Builds a read-only summary of a survey's answers for display. The constructor clones each answer
 * through the survey page's view model and drops every clone whose text is null or empty. It then
 * rewrites each remaining multi-select answer's text as a readable list of the chosen titles. The
 * page then becomes its own binding context, so the XAML reads the answers and the localized
 * labels below straight from its properties.
 */
using BrivoRia.Shared.Models;
using RenneRio.Services;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneRio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BasketSurveySummaryPage : ContentPage
    {
        private SurveyPage _surveyPage;
        /// <summary>
        /// Each localized label is looked up again on every read, and a missing key yields an empty
        /// string rather than null, so bindings never receive null.
        /// </summary>
        public string surveySummary_contentpage_title
        {
            get
            {
                return LanguageManager.Instance.GetValue("surveySummary_contentpage_title") ?? "";
            }
        }
        public string surveySummary_label_question
        {
            get
            {
                return LanguageManager.Instance.GetValue("surveySummary_label_question") ?? "";
            }
        }
        public string surveySummary_button_saveAnswer
        {
            get
            {
                return LanguageManager.Instance.GetValue("surveySummary_button_saveAnswer") ?? "";
            }
        }
        public string ok
        {
            get
            {
                return LanguageManager.Instance.GetValue("ok") ?? "";
            }
        }
        public string error
        {
            get
            {
                return LanguageManager.Instance.GetValue("error") ?? "";
            }
        }
        public string successRecord
        {
            get
            {
                return LanguageManager.Instance.GetValue("successRecord") ?? "";
            }
        }
        public string surveySummaryPage_consumptionSuccess
        {
            get
            {
                return LanguageManager.Instance.GetValue("surveySummaryPage_consumptionSuccess") ?? "";
            }
        }
        public string surveySummaryPage_consumptionFail
        {
            get
            {
                return LanguageManager.Instance.GetValue("surveySummaryPage_consumptionFail") ?? "";
            }
        }
        public string surveySummaryPage_consumptionOfflineSaved
        {
            get
            {
                return LanguageManager.Instance.GetValue("surveySummaryPage_consumptionOfflineSaved") ?? "";
            }
        }
        /// <summary>
        /// Flips the layout direction whenever the current language reads right to left.
        /// </summary>
        public Xamarin.Forms.FlowDirection rightToLeft
        {
            get
            {
                return LanguageManager.Instance.IsRightToLeft() ? Xamarin.Forms.FlowDirection.RightToLeft : Xamarin.Forms.FlowDirection.LeftToRight;
            }
        }
        public bool VisibleControl { get; set; }
        public BrivoRia.Shared.Models.Survey Survey { get; set; }
        public List<Answer> Answers { get; set; }

        public BasketSurveySummaryPage(BrivoRia.Shared.Models.Survey survey, SurveyPage surveyPage)
        {
            Survey = survey;
            _surveyPage = surveyPage;
            // Works on clones, so the text rewritten below changes only what this page shows.
            Answers = Survey.Answers.Select(a => surveyPage.ViewModel.CloneAnswerForSummaryView(a, true)).ToList();

            // This filter runs before multi-select text is rebuilt, so a multi-select clone that
            // arrives with empty text is removed even if its JSON holds selections.
            var answersWithEmptyText = Answers.FindAll(r => string.IsNullOrEmpty(r.Text));
            var rowCount = answersWithEmptyText.Count();
            for (var i = 0; i < rowCount; i++)
            {
                Answers.Remove(answersWithEmptyText[i]);
            }

            foreach (var answer in Answers)
            {
                // since this is a summary view, we need to parse all the answers and make the MultiSelect on a user friendly format using it's title
                if (answer.Question.Type == QuestionType.MultiSelect)
                {
                    // The answer stores its choices as JSON, and answers whose JSON deserializes
                    // to null keep their cloned text.
                    var choices = JsonConvert.DeserializeObject<List<LightChoice>>(answer.MultiSelectionAnswer);
                    if (choices == null) continue;
                    var selectedTitles = new StringBuilder();
                    // The last selected choice, matched by Id, marks where the trailing comma
                    // stops. Example: Red (selected), Green (not selected) and Blue (selected)
                    // produce "red,blue".
                    var lastSelectedChoice = choices.LastOrDefault(cl => cl.IsSelected);
                    foreach (var choice in choices)
                    {
                        if (!choice.IsSelected) continue;

                        selectedTitles.Append(choice.Title.ToLower());
                        if (lastSelectedChoice.Id != choice.Id)
                        {
                            selectedTitles.Append(",");
                        }
                        else
                        {
                            selectedTitles.Append("");
                        }
                        // This assignment runs after each selected choice, so the final text is
                        // the one built at the last selected choice. If nothing is selected, the
                        // text stays as cloned.
                        answer.Text = selectedTitles.ToString();
                    }
                }
            }

            // The binding context is set before the XAML loads, so its bindings resolve against
            // this page from the start.
            BindingContext = this;
            InitializeComponent();
        }

       private void ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection stops a tapped row from staying highlighted, which keeps the
            // list a display-only summary.
            var listview = (ListView)sender;
            listview.SelectedItem = null;
        }
    }
}
