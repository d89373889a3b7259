/*
 * Builds the per-day yes/no questions for one person in one project week. The constructor picks
 * the two answer choices from the project's consumption type, and Init must then be awaited to
 * fetch LastDate, Today and IsFirstDay from DailyProjectAnswerService. If LastDate is already
 * today, the user is sent to the week selection page; otherwise Init makes one question per day up
 * to today or the week's last day, whichever comes first. Questions is replaced as a whole, so
 * bindings update through its property change notification.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using BrivoRia.Models;
using BrivoRia.Models.Responses;
using BrivoRia.Shared.Models;
using RenneRio.Helpers;
using RenneRio.Models;
using RenneRio.Services;
using RenneRio.Views;
using Xamarin.Forms;

namespace RenneRio.ViewModels
{
    public class DailyProjectAnswerViewModel : BaseViewModel
    {
        /// <summary>
        /// Labels are read from LanguageManager on every access and fall back to an empty string
        /// for a missing key.
        /// </summary>
        public string ramadanAnswerPage_label_intro { get => LanguageManager.Instance.GetValue("ramadanAnswerPage_label_intro") ?? ""; }
        public string weekAnswerSelection_button_consumptionOk { get => LanguageManager.Instance.GetValue("weekAnswerSelection_button_consumptionOk") ?? ""; }
        public string weekAnswerSelection_button_consumptionNo { get => LanguageManager.Instance.GetValue("weekAnswerSelection_button_consumptionNo") ?? ""; }
        public string ramadanAnswerPage_picker_choose { get => LanguageManager.Instance.GetValue("ramadanAnswerPage_picker_choose") ?? ""; }
        public string productSelection_button_save { get => LanguageManager.Instance.GetValue("productSelection_button_save") ?? ""; }
        public string productSelection_alert_error { get => LanguageManager.Instance.GetValue("productSelection_alert_error") ?? ""; }
        public string error { get => LanguageManager.Instance.GetValue("error") ?? ""; }
        public string ok { get => LanguageManager.Instance.GetValue("ok") ?? ""; }
        public string yes { get => LanguageManager.Instance.GetValue("yes") ?? ""; }
        public string success { get => LanguageManager.Instance.GetValue("success") ?? ""; }
        public string no { get => LanguageManager.Instance.GetValue("no") ?? ""; }
        public string ramadanAnswerPage_noAnswer { get => LanguageManager.Instance.GetValue("ramadanAnswerPage_noAnswer") ?? ""; }
        public string dailyProjectAnswerPage_label { get => LanguageManager.Instance.GetValue("dailyProjectAnswerPage_label") ?? ""; }
        public string dailyProjectAnswerPage_pickerTitle { get => LanguageManager.Instance.GetValue("dailyProjectAnswerPage_pickerTitle") ?? ""; }
        public string surveyPage_completeQuestionError { get => LanguageManager.Instance.GetValue("surveyPage_completeQuestionError") ?? ""; }
        public string surveyPage_consumptionSuccess { get => LanguageManager.Instance.GetValue("surveyPage_consumptionSuccess") ?? ""; }
        public string surveyPage_InternetError { get => LanguageManager.Instance.GetValue("surveyPage_InternetError") ?? ""; }
        public string weekAnswerSelection_button_cigaretOk { get => LanguageManager.Instance.GetValue("weekAnswerSelection_button_cigaretOk") ?? ""; }
        public string weekAnswerSelection_button_cigaretNo { get => LanguageManager.Instance.GetValue("weekAnswerSelection_button_cigaretNo") ?? ""; }
        public string dailyProjectAnswerPage_cigaretLabel { get => LanguageManager.Instance.GetValue("dailyProjectAnswerPage_cigaretLabel") ?? ""; }
        public string dailyProjectAnswer_consumptionSuccess { get => LanguageManager.Instance.GetValue("dailyProjectAnswer_consumptionSuccess") ?? ""; }

        public Project Project { get; set; }

        /// <summary>
        /// Only the Key is sent to the service; the whole pair is passed on to the week selection
        /// page.
        /// </summary>
        private KeyValuePair<string, string> _personCode = new KeyValuePair<string, string>();
        public KeyValuePair<string, string> PersonCode
        {
            get
            {
                return _personCode;
            }
            set
            {
                _personCode = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Answer options keyed 1 for the positive answer and 0 for the negative one; set only for
        /// the Cigaret and Consumption types and null for any other.
        /// </summary>
        public List<KeyValuePair<int, string>> DailyChoices { get; set; }
        public List<ProjectWeek> ProjectWeeks { get; set; }
        public ProjectWeek SelectedWeek { get; set; }

        private ObservableCollection<DailyProjectQuestion> _questions = new ObservableCollection<DailyProjectQuestion>();

        public ObservableCollection<DailyProjectQuestion> Questions
        {
            get
            {
                return _questions;
            }
            set
            {
                _questions = value;
                OnPropertyChanged();
            }
        }

        public DailyProjectAnswerResponse DailyResponse { get; set; }

        public INavigation Navigation { get; set; }

        /// <summary>
        /// Evaluated on each read, so it follows the current language's direction.
        /// </summary>
        public FlowDirection rightToLeft { get => LanguageManager.Instance.IsRightToLeft() ? FlowDirection.RightToLeft : FlowDirection.LeftToRight; }

        public DailyProjectAnswerViewModel(Project project, KeyValuePair<string, string> personCode, List<ProjectWeek> projectWeeks, ProjectWeek projectWeek, INavigation navigation)
        {
            Project = project;
            PersonCode = personCode;
            ProjectWeeks = projectWeeks;
            SelectedWeek = projectWeek;
            Questions = new ObservableCollection<DailyProjectQuestion>();
            // The two checks are independent; only the labels differ by type, while the keys stay
            // 1 and 0.
            if (Project.ConsumptionType == ConsumptionType.Cigaret)
            {
                DailyChoices = new List<KeyValuePair<int, string>>()
                {
                      new KeyValuePair<int, string>(1, weekAnswerSelection_button_cigaretOk),
                      new KeyValuePair<int, string>(0, weekAnswerSelection_button_cigaretNo)
                };
            }
            if (Project.ConsumptionType == ConsumptionType.Consumption)
            {
                DailyChoices = new List<KeyValuePair<int, string>>()
                {
                      new KeyValuePair<int, string>(1, weekAnswerSelection_button_consumptionOk),
                      new KeyValuePair<int, string>(0, weekAnswerSelection_button_consumptionNo)
                };
            }
        }

        public async Task Init()
        {
            DailyProjectAnswerService service = new DailyProjectAnswerService();
            DailyResponse = await service.GetDateData(PersonCode.Key, Project.Id, SelectedWeek.Week.Id);
            // Only the date parts are compared, so the times of day on LastDate and Today don't
            // matter.
            if (DailyResponse.LastDate.Date == DailyResponse.Today.Date)
            {
                GoSurveyWelcome();
            }
            else
            {
                DateTime controlDate;
                // controlDate is the earlier of today and the week's last day, so days after the
                // week ends are never offered. Example: Today the 6th with EndDay the 10th gives
                // the 6th; with EndDay the 5th it gives the 5th.
                if (SelectedWeek.Week.EndDay >= DailyResponse.Today.Date)
                    controlDate = DailyResponse.Today.Date;
                else
                    controlDate = SelectedWeek.Week.EndDay.Date;

                List<DailyProjectQuestion> dayQuestions = new List<DailyProjectQuestion>();
                // Both ends are inclusive: LastDate the 3rd and controlDate the 6th give the 3rd,
                // 4th, 5th and 6th. If LastDate is after controlDate, the loop adds nothing.
                for (var dt = DailyResponse.LastDate.Date; dt <= controlDate; dt = dt.AddDays(1))
                {
                    var question = new DailyProjectQuestion();
                    question.CurrentDay = dt;
                    // The title is the date as dd-MM-yyyy plus the weekday name in the current UI
                    // culture; casting DayOfWeek to int works because DayNames starts with Sunday,
                    // as DayOfWeek does.
                    question.Title = question.CurrentDay.ToString("dd-MM-yyyy") + " - " + System.Globalization.CultureInfo.CurrentUICulture.DateTimeFormat.DayNames[(int)question.CurrentDay.DayOfWeek];
                    dayQuestions.Add(question);
                }
                // Unless this is the first day, the earliest day is dropped, since sorting newest
                // first and taking the last element picks the oldest date. In the example the 3rd
                // goes and the 4th to 6th remain; on an empty list LastOrDefault gives null and
                // Remove does nothing.
                if (!DailyResponse.IsFirstDay)
                {
                    var deletedQuestion = dayQuestions.OrderByDescending(d => d.CurrentDay).LastOrDefault();
                    dayQuestions.Remove(deletedQuestion);
                }

                // The filter keeps days from LastDate to today inclusive, and assigning through
                // the setter raises the change notification for the page.
                Questions = dayQuestions.Where(s => s.CurrentDay.Date <= DailyResponse.Today.Date && s.CurrentDay.Date >= DailyResponse.LastDate.Date).ToObservableCollection();
            }
        }
        /// <summary>
        /// The week selection page is pushed first, and then this page is taken out of the
        /// navigation stack.
        /// </summary>
        public async void GoSurveyWelcome()
        {
            // The last DailyProjectAnswerPage is looked up after the push, so the new page is
            // never the one removed; Last throws if the stack holds no such page. Because this
            // method is async void, Init doesn't wait for the navigation to finish.
            await Navigation.PushAsync(new SurveyWeekSelectionPage(Project, PersonCode, ProjectWeeks));
            Navigation.RemovePage(Navigation.NavigationStack.Last(p => p is Views.Shared.DailyProjectAnswerPage));
        }

    }
}
