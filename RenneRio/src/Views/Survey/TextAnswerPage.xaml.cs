/*
 * Collects a typed answer to one survey question and writes it back onto that question. The page
 * is its own binding context, so the XAML reads the localized labels and the question. Pressing
 * return and pressing save run one check: empty text is refused, decimal text is parsed into
 * DecimalValue, then the question is marked answered and the page pops.
 */
using BrivoRia.Shared.Models;
using RenneRio.Helpers;
using RenneRio.Models;
using RenneRio.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneRio.Views.Survey
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TextAnswerPage : ContentPage
    {
        /// <summary>
        /// A null lookup falls back to an empty string, so bound labels never show null.
        /// </summary>
        public string textAnswer_button_save => LanguageManager.Instance.GetValue("textAnswer_button_save") ?? "";
        public string ok => LanguageManager.Instance.GetValue("ok") ?? "";
        public string error => LanguageManager.Instance.GetValue("error") ?? "";
        public string textAnswerPage_completedAllArea => LanguageManager.Instance.GetValue("textAnswerPage_completedAllArea") ?? "";
        public FlowDirection rightToLeft => LanguageManager.Instance.IsRightToLeft() ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
        public SurveyQuestion SurveyQuestion { get; }
        public TextAnswerPage(SurveyQuestion item)
        {
            SurveyQuestion = item;
            BindingContext = this;
            InitializeComponent();

            if (SurveyQuestion.Question.Type == QuestionType.Decimal)
            {
                // Decimal questions get the numeric keyboard; other types keep the XAML default.
                Entry.Keyboard = Keyboard.Numeric;
            }

        }
        protected override void OnAppearing()
        {
            Entry.Focus();
        }
        private void CompletedEntry(object sender, EventArgs e)
        {
            var entry = (Entry)sender;
            // Return on an empty entry does nothing, without the alert that save shows.
            if (string.IsNullOrEmpty(entry.Text)) return;
            // The event arguments are ignored; SaveButton reads SurveyQuestion.Answer.Text, not
            // the entry.
            SaveButton(null, new TextChangedEventArgs(string.Empty, entry.Text));
        }
        async void SaveButton(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(SurveyQuestion.Answer.Text))
            {
                await DisplayAlert(error, textAnswerPage_completedAllArea, ok);
                return;
            }
            if (SurveyQuestion.Question.Type == QuestionType.Decimal)
            {
                // Parsing uses the current culture; text that is not a number is refused like an
                // empty answer, before IsAnswered is set.
                if (!decimal.TryParse(SurveyQuestion.Answer.Text, out decimal value))
                {
                    await DisplayAlert(error, textAnswerPage_completedAllArea, ok);
                    return;
                }
                SurveyQuestion.Answer.DecimalValue = value;
            }
            // This is reached only after the checks pass.
            SurveyQuestion.IsAnswered = true;
            await Navigation.PopAsync();
        }
    }
}
