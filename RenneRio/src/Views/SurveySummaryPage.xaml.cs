/*
 * Builds a read-only summary of a finished survey and then saves it. The constructor takes the
 * answers from the survey page's view model and drops those with empty text. It then rewrites some
 * answers' Text for display: multi-select choices, basket contents and one date answer. Only after
 * that does it bind the page to itself and load the XAML. The save handler picks a weekly or a
 * normal save, and an online or an offline one. On success it hands control back to the survey
 * page's completion methods on the main thread, and the list handler just clears the selection.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;
using RenneRio.Helpers;
using RenneRio.Models;
using RenneRio.Services;
using BrivoRia.Shared.Models;
using Newtonsoft.Json;
using Plugin.Connectivity;
using Xamarin.Forms;
using Calendar = System.Globalization.Calendar;

namespace RenneRio.Views
{
    public partial class SurveySummaryPage : ContentPage
    {
        /// <summary>
        /// The page that opened this summary. Its view model supplies the answer copies, the survey
        /// to save and the weekly conversion, and its SurveyDone or WeeklySurveyDone methods finish
        /// the flow.
        /// </summary>
        private SurveyPage _surveyPage;

        #region Get Language

        /// <summary>
        /// Each text is looked up in LanguageManager on every read and falls back to an empty
        /// string when the key is missing. A missing translation therefore shows as blank, and it
        /// adds nothing to strings built from it, such as the basket text.
        /// </summary>
        public string surveySummary_contentpage_title { get { return RenneRio.Services.LanguageManager.Instance.GetValue("surveySummary_contentpage_title") ?? ""; } }
        public string surveySummary_label_question { get { return RenneRio.Services.LanguageManager.Instance.GetValue("surveySummary_label_question") ?? ""; } }
        public string surveySummary_button_saveAnswer { get { return RenneRio.Services.LanguageManager.Instance.GetValue("surveySummary_button_saveAnswer") ?? ""; } }
        public string ok { get { return RenneRio.Services.LanguageManager.Instance.GetValue("ok") ?? ""; } }
        public string summaryPagebasketTitle { get { return RenneRio.Services.LanguageManager.Instance.GetValue("summaryPagebasketTitle") ?? ""; } }
        public string summaryPagebasketTitles { get { return RenneRio.Services.LanguageManager.Instance.GetValue("summaryPagebasketTitles") ?? ""; } }
        public string error { get { return RenneRio.Services.LanguageManager.Instance.GetValue("error") ?? ""; } }
        public string successRecord { get { return RenneRio.Services.LanguageManager.Instance.GetValue("successRecord") ?? ""; } }
        public string surveySummaryPage_consumptionSuccess { get { return RenneRio.Services.LanguageManager.Instance.GetValue("surveySummaryPage_consumptionSuccess") ?? ""; } }
        public string surveySummaryPage_consumptionFail { get { return RenneRio.Services.LanguageManager.Instance.GetValue("surveySummaryPage_consumptionFail") ?? ""; } }
        public string surveySummaryPage_consumptionOfflineSaved { get { return RenneRio.Services.LanguageManager.Instance.GetValue("surveySummaryPage_consumptionOfflineSaved") ?? ""; } }

        #endregion

        /// <summary>
        /// Evaluated on each read, so it follows whatever direction LanguageManager reports at the
        /// time.
        /// </summary>
        public FlowDirection rightToLeft => LanguageManager.Instance.IsRightToLeft() ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;

        public bool VisibleControl { get; set; }
        public BrivoRia.Shared.Models.Survey Survey { get; set; }
        public List<Answer> Answers { get; set; }
        /// <summary>
        /// Assigned the same list instance as Answers near the end of the constructor, so changes
        /// made through either name are seen by both.
        /// </summary>
        public List<Answer> showAnswer { get; set; }
        public SurveySummaryPage(BrivoRia.Shared.Models.Survey survey, SurveyPage surveyPage)
        {
            Survey = survey;
            _surveyPage = surveyPage;

            // Answers is built from Survey.Answers through the survey page's view model. The Text
            // rewrites below act on whatever objects that call returns.
            Answers = Survey.Answers.Select(a => surveyPage.ViewModel.CloneAnswerForSummaryView(a, true)).ToList();

            //if text is empty  remove
            var emptylist = Answers.FindAll(r =>string.IsNullOrEmpty(r.Text)) ;
            // Only filled and read inside the basket branch below.
            var basketSurveyAnswerList = new List<BasketSurveyAnswer>();
            // The empty answers are collected first and removed afterwards, so Answers is not
            // changed while FindAll scans it.
            for (int i = 0; i < emptylist.Count(); i++)
            {
                Answers.Remove(emptylist[i]);
            }

            foreach (var item in Answers)
            {
                // MultiSelectionAnswer holds a JSON list of choices. When it deserializes to null,
                // the answer keeps its existing Text.
                if (item.Question.Type== QuestionType.MultiSelect)
                {
                    var choices = JsonConvert.DeserializeObject<List<LightChoice>>(item.MultiSelectionAnswer);
                    if (choices == null)
                    {
                        continue;
                    }
                    StringBuilder selectedTitles = new StringBuilder();
                    // The last selected choice is found by Id so that no comma follows it. For
                    // example, with A selected, B not and C selected, Text becomes "a,c". Titles
                    // are lower-cased.
                    var lastSelectedChoice = choices.LastOrDefault(cl => cl.IsSelected == true);
                    foreach (var itemChoice in choices)
                    {
                        if (itemChoice.IsSelected==true)
                        {
                            selectedTitles.Append(itemChoice.Title.ToLower());
                            if (lastSelectedChoice.Id == itemChoice.Id)
                            {
                                selectedTitles.Append("");
                            }
                            else
                            {
                                selectedTitles.Append(",");
                            }

                            // Text is reassigned after each selected choice, so it ends up holding
                            // the full list. When no choice is selected, Text is left unchanged.
                            item.Text = selectedTitles.ToString();
                        }
                    }
                   
                }
            }


            // If this survey has basket project,then basket question will be added to list.
            if (Survey.Project.IsSurveyBasket && Answers.Any(i => i.Question.Type == QuestionType.EndOfQuestionGroup))
            {
                // The first end-of-group answer carries the basket as a JSON list of
                // BasketSurveyAnswer in its Text.
                var basketAnswer = Answers.FirstOrDefault(i => i.Question.Type == QuestionType.EndOfQuestionGroup);
                basketSurveyAnswerList = JsonConvert.DeserializeObject<List<BasketSurveyAnswer>>(basketAnswer.Text);
                string text = null;
                // Only entries for the project's main basket question are shown.
                var mainAnswers = basketSurveyAnswerList.Where(w => w.QuestionId == Survey.Project.BasketMainQuestionId).ToList();
                foreach (var mainAnswer in mainAnswers)
                {
                    if (string.IsNullOrEmpty(text))
                    {                        
                        // The first entry sets the count prefix and picks the singular or plural
                        // label from the count. For example, entries "x" and "y" give "2" +
                        // summaryPagebasketTitles + "x , y", while a single "x" gives "1" +
                        // summaryPagebasketTitle + "x".
                        if ( mainAnswers.Count()==1)
                        {                            
                            text = mainAnswers.Count().ToString()+ summaryPagebasketTitle+mainAnswer.Text;
                        }
                        else
                        {                            
                            text = mainAnswers.Count().ToString() + summaryPagebasketTitles + mainAnswer.Text;
                        }
                    }
                    else
                    {
                        text = text + " , " + mainAnswer.Text;
                    }
                }

                // With no main-question entries, text stays null and so does the basket answer's
                // Text.
                basketAnswer.Text = text;

            }

            // Added Basket Text because BasketSurveyAnswerList
            showAnswer = Answers;
            // Only the first question that is a Date with AnswerControl set and a shown answer
            // matters. The break stops the scan once the switch is on.
            foreach (var item in Survey.Project.Questions)
            {
                // Settings.DisplayOnlyDate acts as a flag here and is cleared again at the start
                // of the block below. If the setting was already true on entry, that block runs as
                // well.
                if (item.Type == QuestionType.Date && item.AnswerControl == true && showAnswer.Any(a => a.Question.Id == item.Id))
                {
                    Settings.DisplayOnlyDate = true;
                    break;
                }
            }
            if (Settings.DisplayOnlyDate)
            {
                Settings.DisplayOnlyDate = false;
                // First follows the order of showAnswer, not the project's question order used in
                // the scan above, and it throws if no such answer exists.
                var dateAnswer = showAnswer.First(a => a.Question.Type == QuestionType.Date && a.Question.AnswerControl == true);
                var dateText = dateAnswer.Text;
                DateTime result = DateTime.MinValue;
                // The exact formats are tried in turn, with seconds, without seconds, dotted with
                // a dash, date only, then the date answer's own dotted form. Anything else falls
                // through to a culture-dependent DateTime.Parse.
                if (!DateTime.TryParseExact(dateText, "dd-MM-yyyy HH:mm:ss", CultureInfo.InvariantCulture,DateTimeStyles.None, out result))
                {
                    if (!DateTime.TryParseExact(dateText, "dd-MM-yyyy HH:mm", CultureInfo.InvariantCulture, DateTimeStyles.None, out result))
                    {
                        if (!DateTime.TryParseExact(dateText, "dd.MM.yyyy - HH:mm", CultureInfo.InvariantCulture, DateTimeStyles.None, out result))
                        {
                            if (!DateTime.TryParseExact(dateText, "dd-MM-yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out result))
                            {
                                if (!DateTime.TryParseExact(dateText, "dd.MM.yyyy", CultureInfo.CurrentUICulture, DateTimeStyles.None, out result))
                                    result = DateTime.Parse(dateText);
                            }
                        }
                    }
                }
                
                // Only the date answer is reformatted, to day and abbreviated month, e.g.
                // 05-03-2024 14:30 becomes "05 Mar" (month name per current culture).
                dateAnswer.Text = result.ToString("dd MMM");
            }
            // Must come before InitializeComponent so the XAML bindings read this page's
            // properties. These properties raise no change notifications, so their values have to
            // be final at this point.
            BindingContext = this;

            InitializeComponent();

        }
        /// <summary>
        /// Save handler. IsBusy stays true during the save. Every failure path resets it before
        /// returning, and the success path resets it on the main thread at the end.
        /// </summary>
        private async void Go_WellcomePage(object sender, EventArgs e)
        {
            IsBusy = true;


            var ss = new SurveyServices();
            var wss = new WeeklySurveyServices();
            // The survey saved is the one fetched from the survey page's view model, not the
            // Survey property passed to the constructor.
            var survey = _surveyPage.ViewModel.GetSurvey();

            // Widget Project filter
            var projectWeek = _surveyPage.ViewModel.Week;
            var personCode = _surveyPage.ViewModel.PersonCode.Key;
            var weeklySurvey = new WeeklySurvey();

            // An online save takes precedence. Offline storage is tried only when there is no
            // connection and Settings.WorksOffline is true. With neither, nothing is saved and
            // the user stays on this page.
            if (CrossConnectivity.Current.IsConnected)
            {
                // In a weekly-special project, the survey is converted and sent through the weekly
                // service if any answer belongs to a weekly question. Otherwise it is saved as a
                // normal survey.
                if (survey.Project.IsWeeklySpecialSurvey)
                {
                    var check = survey.Answers.Any(q => q.Question.IsWeeklyQuestion == true);
                    if (check)
                    {
                        
                        weeklySurvey = _surveyPage.ViewModel.ConverterSurveyToWeeklySurvey(survey);
                        var results = await wss.SaveWeeklySurveyAsync(weeklySurvey);
                        // A false result shows the failure alert and returns, which leaves the
                        // user on this page to try again. The success alert is awaited before the
                        // completion step below.
                        if (results)
                        {
                            await DisplayAlert($"{successRecord}", $"{surveySummaryPage_consumptionSuccess}", $"{ok}");
                        }
                        else
                        {
                            await DisplayAlert($"{error}", $"{surveySummaryPage_consumptionFail}", $"{ok}");
                            IsBusy = false;
                            return;
                        }

                    }
                    else
                    {
                        var results = await ss.SaveSurveyAsync(survey);
                        if (results)
                        {
                            await DisplayAlert($"{successRecord}", $"{surveySummaryPage_consumptionSuccess}", $"{ok}");
                        }
                        else
                        {
                            await DisplayAlert($"{error}", $"{surveySummaryPage_consumptionFail}", $"{ok}");
                            IsBusy = false;
                            return;
                        }

                    }
                }
                else
                {
                    var results = await ss.SaveSurveyAsync(survey);
                    if (results) 
                    {
                        await DisplayAlert($"{successRecord}", $"{surveySummaryPage_consumptionSuccess}", $"{ok}");
                    }
                    else
                    {
                        await DisplayAlert($"{error}", $"{surveySummaryPage_consumptionFail}", $"{ok}");
                        IsBusy = false;
                        return;
                    }

                }
            }
            else if (Settings.WorksOffline)
            {
                // Offline, a weekly-special project with no weekly-question answers is stored as a
                // normal survey, as it is saved online.
                if (survey.Project.IsWeeklySpecialSurvey)
                {
                    var check = survey.Answers.Any(q => q.Question.IsWeeklyQuestion == true);
                    if (check)
                    {
                        weeklySurvey = _surveyPage.ViewModel.ConverterSurveyToWeeklySurvey(survey);
                        // The offline saves return no result here, so the offline-saved alert is
                        // shown whenever the call does not throw.
                        wss.SaveWeeklySurveyOffline(weeklySurvey);
                        await DisplayAlert($"{successRecord}", $"{surveySummaryPage_consumptionOfflineSaved}", $"{ok}");
                    }
                    else
                    {
                        ss.SaveSurveyOffline(survey);
                        await DisplayAlert($"{successRecord}", $"{surveySummaryPage_consumptionOfflineSaved}", $"{ok}");
                    }
                }
                else
                {
                    ss.SaveSurveyOffline(survey);
                    await DisplayAlert($"{successRecord}", $"{surveySummaryPage_consumptionOfflineSaved}", $"{ok}");
                }
            }
            else
            {
                // Reached when there is no connection and offline work is turned off.
                await DisplayAlert($"{error}", $"{surveySummaryPage_consumptionFail}", $"{ok}");
                IsBusy = false;
                return;
            }

            // Picks the completion method with the same weekly-question check used when saving, so
            // a weekly save ends in WeeklySurveyDone and any other save ends in SurveyDone.
            Device.BeginInvokeOnMainThread(async () =>
            {
                IsBusy = false;
                // Widget Project filter
                if (survey.Project.IsWeeklySpecialSurvey)
                {
                    var check = survey.Answers.Any(q => q.Question.IsWeeklyQuestion == true);
                    if (check)
                    {
                        await _surveyPage.WeeklySurveyDone();
                    }
                    else
                    {
                        await _surveyPage.SurveyDone();
                    }
                }
                else
                {
                    await _surveyPage.SurveyDone();
                }
            });
        }


        /// <summary>
        /// Clears the selection after each pick so that no row stays highlighted on this read-only
        /// list.
        /// </summary>
        void ItemSelected(object sender, EventArgs e)
        {
            ListView listView = (ListView)sender;
            listView.SelectedItem = null;
        }
    }
}
