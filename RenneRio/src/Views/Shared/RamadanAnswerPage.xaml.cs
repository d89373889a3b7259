/*
 * Shows a popup where a person marks each Ramadan day they have not yet answered, up to today, as
 * yes, no or no answer, then sends those answers and moves on to the week selection page. The
 * constructor starts LoadData, which fetches the person's last answered date and today's date from
 * the service. It builds the page only after that reply arrives and fills Questions from the Hijri
 * calendar. SaveButton_Clicked turns Questions into one request and posts it. On a true reply it
 * calls GoSurveyWeek, which pushes the next page and then pops all popups.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using BrivoRia.Models.Responses;
using BrivoRia.Shared.Models;
using BrivoRia.Shared.Models.Requests;
using RenneRio.Helpers;
using RenneRio.Models;
using RenneRio.Services;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneRio.Views.Shared
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RamadanAnswerPage : PopupPage
    {
        /// <summary>
        /// Used here only to be passed on to SurveyWeekSelectionPage.
        /// </summary>
        Project project;
        private string _title = string.Empty;
        /// <summary>
        /// Holds a default pair, with null key and value, until the constructor sets it.
        /// </summary>
        private KeyValuePair<string, string> _personCode = default(KeyValuePair<string, string>);
        private ObservableCollection<RamadanQuestion> _questions = new ObservableCollection<RamadanQuestion>();

        /// <summary>
        /// Each text property looks its key up again on every read and falls back to an empty
        /// string when no value is found; the XAML can bind to them because BindingContext is this
        /// page.
        /// </summary>
        public string ramadanAnswerPage_label_intro { get => LanguageManager.Instance.GetValue("ramadanAnswerPage_label_intro") ?? ""; }
        public string ramadanAnswerPage_picker_choose { get => LanguageManager.Instance.GetValue("ramadanAnswerPage_picker_choose") ?? ""; }
        public string productSelection_button_save { get => LanguageManager.Instance.GetValue("productSelection_button_save") ?? ""; }
        public string productSelection_alert_error { get => LanguageManager.Instance.GetValue("productSelection_alert_error") ?? ""; }
        public string surveySummaryPage_consumptionFail { get => LanguageManager.Instance.GetValue("surveySummaryPage_consumptionFail") ?? ""; }
        public string error { get => LanguageManager.Instance.GetValue("error") ?? ""; }
        public string ok { get => LanguageManager.Instance.GetValue("ok") ?? ""; }
        public string yes { get => LanguageManager.Instance.GetValue("yes") ?? ""; }
        public string no { get => LanguageManager.Instance.GetValue("no") ?? ""; }
        public string ramadanAnswerPage_noAnswer { get => LanguageManager.Instance.GetValue("ramadanAnswerPage_noAnswer") ?? ""; }
        
        public FlowDirection rightToLeft => LanguageManager.Instance.IsRightToLeft() ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;

        public KeyValuePair<string, string> PersonCode
        {
            get
            {
                return _personCode;
            }

            set
            {
                _personCode = value;
                OnPropertyChanged(nameof(PersonCode));
            }
        }
        
        /// <summary>
        /// Choices offered for each day; the int key is what is sent as the answer code.
        /// </summary>
        public List<KeyValuePair<int, string>> RamadanChoices { get; set; }
        public List<ProjectWeek> ProjectWeeks { get; set; }
        public ObservableCollection<RamadanQuestion> Questions
        {
            get
            {
                return _questions;
            }

            set
            {
                _questions = value;
                OnPropertyChanged(nameof(Questions));
            }
        }
        
        public RamadanServices services = new RamadanServices();
        
        public RamadanResponse RamadanResponse { get; set; } = new RamadanResponse();
        /// <summary>
        /// LoadData is not awaited, so the constructor returns before the page content exists.
        /// </summary>
        public RamadanAnswerPage(Project project, KeyValuePair<string, string> personCode, List<ProjectWeek> projectWeeks)
        {
            this.project = project;
            this.PersonCode = personCode;
            this.ProjectWeeks = projectWeeks;
            this.Questions = new ObservableCollection<RamadanQuestion>();
            LoadData();
        }
        
        private async void LoadData()
        {
            // Because of this await, InitializeComponent and BindingContext below run only after
            // the service replies.
            RamadanResponse = await services.GetDateData(PersonCode.Key);
            // Codes: 1 for yes, 0 for no, 3 for no answer.
            RamadanChoices = new List<KeyValuePair<int,string>>{new KeyValuePair<int, string>(1, yes), new KeyValuePair<int, string>(0, no), new KeyValuePair<int, string>(3, ramadanAnswerPage_noAnswer)};

            // When the last answer was given today, no day is left to answer, so it goes straight
            // to week selection.
            if (RamadanResponse.LastAnsweredDate.Date == RamadanResponse.Today.Date)
            {
                GoSurveyWeek();
            }
            // Month 9 of the Um al-Qura calendar is Ramadan; on any other month Questions stays
            // empty.
            UmAlQuraCalendar hijri = new UmAlQuraCalendar();
            int hijriYear = hijri.GetYear(RamadanResponse.Today);
            int hijriMonth = hijri.GetMonth(RamadanResponse.Today);
            
            InitializeComponent();
            
            if (hijriMonth == 9)
            {
                
                List<RamadanQuestion> temp = new List<RamadanQuestion>();
            
            // Makes one question for every day of the current Hijri month, 29 or 30 of them, each
            // turned into a Gregorian DateTime.
            for (int i = 1; i <= hijri.GetDaysInMonth(hijriYear, hijriMonth); i++)
            {
                RamadanQuestion ramadanQuestion = new RamadanQuestion();
                ramadanQuestion.DayOfRamadan = new DateTime(hijriYear, hijriMonth, i, hijri);
                // The title is the date as dd-MM-yyyy, then the Turkish day name, taken by
                // indexing DayNames with DayOfWeek.
                ramadanQuestion.Title =  ramadanQuestion.DayOfRamadan.ToString("dd-MM-yyyy") +" - "+ CultureInfo.GetCultureInfo("tr-TR").DateTimeFormat.DayNames[(int)ramadanQuestion.DayOfRamadan.DayOfWeek];
                temp.Add(ramadanQuestion);
            }
            // Keeps days after the last answered date and up to today: with today on Ramadan day
            // 12 and the last answer on day 9, days 10, 11 and 12 remain.
            Questions = temp.Where(s => s.DayOfRamadan.Date <= RamadanResponse.Today.Date && s.DayOfRamadan.Date > RamadanResponse.LastAnsweredDate.Date).ToObservableCollection();
            
            }
            // Set last, so bindings read the filled Questions and RamadanChoices.
            BindingContext = this;

        }

        private async void SaveButton_Clicked(object sender, EventArgs e)
        {
            // The busy flag is posted to the main thread, not set directly.
            Device.BeginInvokeOnMainThread(() =>
            {
                IsBusy = true;
            });

            // Saving needs a choice for every shown day; an answer whose Value is still null
            // counts as not chosen.
            if (Questions.Any(q => q.AnswerCode.Value == null))
            {
                await DisplayAlert(error, productSelection_alert_error, ok);
                // Cleared after the alert, which lets the busy flag posted above be set first.
                IsBusy = false;
                return;
            }

            RamadanRequest req = new RamadanRequest();
            List<RamadanAnswer> answers = new List<RamadanAnswer>(); 
            // Builds one answer per shown day, using the chosen key as the code.
            foreach (var item in Questions)
            {
                RamadanAnswer answer = new RamadanAnswer();
                answer.Code = item.AnswerCode.Key;
                answer.RamadanDate = item.DayOfRamadan;
                answer.PersonCode = PersonCode.Key;
                answers.Add(answer);
            }

            // Count matches the number of answers sent.
            req.Count = answers.Count();
            req.RamadanAnswers = answers;
            try
            {
                // A failed post or a reply that cannot be read as a bool also lands in the catch
                // below.
                string resstr = await ServiceHelper.CmosHttpPost("Ramadan", JsonConvert.SerializeObject(req));
                // Only an answer of true means the answers were stored; otherwise the user stays
                // here and can save again.
                if (!JsonConvert.DeserializeObject<bool>(resstr))
                    throw new Exception();
            }
            catch (Exception)
            {
                await DisplayAlert(error, surveySummaryPage_consumptionFail, ok);
                IsBusy = false;
                return;
            }

            GoSurveyWeek();
        }

        /// <summary>
        /// Pushes the week selection page with the same project, person and weeks, then pops all
        /// popups.
        /// </summary>
        public async void GoSurveyWeek()
        {
            await Navigation.PushAsync(new SurveyWeekSelectionPage(this.project, this.PersonCode, ProjectWeeks));
            await Navigation.PopAllPopupAsync();
        }
    }
}
