/*
 * Shows one person's saved survey entries for a project and week, and lets them start a new survey
 * or photo entry, delete an entry or open one entry's answers. The page is its own binding
 * context, so the XAML reads the properties and localized strings declared here. Each time it
 * appears, OnAppearing does one of two things: it follows a stored redirect straight into a new
 * SurveyPage, or it rebuilds AnsweredSurveys as one text row per survey. The rows come from the
 * server when online, or from the locally kept unsent surveys when offline. Tapping a row on
 * record-list projects loads that survey's answers into SurveyAnswers and Questions, which are
 * then handed to SummarySurveyListPage.
 */
using BrivoRia.Shared.Models;
using BrivoRia.Shared.Models.Requests;
using RenneRio.Helpers;
using RenneRio.Models;
using RenneRio.Services;
using RenneRio.Views.Survey;
using Newtonsoft.Json;
using Plugin.Connectivity;
using Plugin.LocalNotifications;
using Plugin.Share;
using Plugin.Share.Abstractions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneRio.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SurveyWelcomePage : ContentPage
	{
		#region Fields
		private string _title = string.Empty;
		private KeyValuePair<string, string> _personCode = default(KeyValuePair<string, string>);
		private string _surveyWelcomeSummary;
		Project project;
		/// <summary>
		/// Service used only to fetch one survey's answers when a row is tapped.
		/// </summary>
		SurveyServices ss = new SurveyServices();
		AnsweredSurvey _selectedItem;
		#endregion
		/// <summary>
		/// Filled by FillSummaryAnswers and passed, together with Questions, as the same collection
		/// objects to SummarySurveyListPage.
		/// </summary>
		public ObservableCollection<BrivoRia.Shared.Models.Answer> SurveyAnswers = new ObservableCollection<BrivoRia.Shared.Models.Answer>();
		/// <summary>
		/// Collects the project questions of every survey passed to FillSummaryAnswers; it is
		/// cleared only together with SurveyAnswers, and only when SurveyAnswers is not empty.
		/// </summary>
		public List<Question> Questions = new List<Question>();

		#region Members
		public AnsweredSurvey SelectedItem
		{
			get => _selectedItem;
			set
			{
				_selectedItem = value;
				OnPropertyChanged("SelectedItem");
			}
		}

		/// <summary>
		/// Key is the person code sent to the server and stored on new photo entries; Value is the
		/// name put into the welcome text.
		/// </summary>
		public KeyValuePair<string, string> PersonCode
		{
			get
			{
				return _personCode;
			}

			set
			{
				_personCode = value;
				OnPropertyChanged("PersonCode");
			}
		}

		public string ProjectTitle
		{
			get
			{
				return _title;
			}
			set
			{
				_title = value;
				OnPropertyChanged("Title");
			}
		}

		public string SurveyWelcomeSummary
		{
			get
			{
				return _surveyWelcomeSummary;
			}

			set
			{
				_surveyWelcomeSummary = value;
				OnPropertyChanged("SurveyWelcomeSummary");
			}
		}

		/// <summary>
		/// Rows of the list; each row's Id is the survey Id used both for deleting and for loading
		/// its answers.
		/// </summary>
		public ObservableCollection<AnsweredSurvey> AnsweredSurveys { get; set; }
		public ObservableCollection<BrivoRia.Shared.Models.Survey> Surveys { get; set; }
		public ProjectWeek Week { get; set; }
		#endregion

		#region Constructors
		/// <summary>
		/// The properties are assigned before BindingContext and InitializeComponent, so the first
		/// binding pass already sees the person, week, title and summary.
		/// </summary>
		public SurveyWelcomePage(Project project, KeyValuePair<string, string> personCode, ProjectWeek week)
		{
			PersonCode = personCode;
			Week = week;
			AnsweredSurveys = new ObservableCollection<AnsweredSurvey>();

			this.project = project;
			ProjectTitle = LanguageManager.Instance.GetValue(this.project.Name);
			// The summary is chosen once, from connectivity at construction time; it does not
			// change if the connection changes while the page is open.
			SurveyWelcomeSummary = CrossConnectivity.Current.IsConnected ? surveyWelcomePage_savedSummary : surveyWelcomePage_offlineSummary;

			BindingContext = this;

			InitializeComponent();

			// Only these two consumption types relabel the button; any other type keeps the
			// button's existing text.
			if (this.project.ConsumptionType == ConsumptionType.PurchasedBasedBarcode)
			{
				btn_Consumption.Text = surveyWelcome_button_newConsumption;
			}

			if (this.project.ConsumptionType == ConsumptionType.PurchasedBasedPhoto)
			{
				btn_Consumption.Text = surveyWelcome_button_newPurchased;
			}
		}
		#endregion
		#region Methods
		/// <summary>
		/// Runs on every appearance, including when a pushed page is popped, so entries created or
		/// deleted elsewhere show up after returning.
		/// </summary>
		protected async override void OnAppearing()
		{
			base.OnAppearing();
            bool redirectStatus = false;
            if (!string.IsNullOrEmpty(Settings.RedirectToSurveyPage))
            {
                // The setting is read as a flag and a project Id separated by '|', such as "1|42".
                // Only flag "1" together with an Id equal to this project's Id opens a new survey
                // at once and skips loading the list. The Id part is parsed only when the flag is
                // "1".
                List<string> redirectInfo = Settings.RedirectToSurveyPage.Split('|').ToList();
                switch (redirectInfo[0])
                {
                    case "1":
                        redirectStatus = true;
                        break;
                    case "0":
                        redirectStatus = false;
                        break;
                    default:
                        redirectStatus = false;
                        break;
                }
            if (redirectStatus)
                {
                    if (project.Id == int.Parse(redirectInfo[1]))
                    {
                        // Returning here leaves AnsweredSurveys untouched and IsBusy unset.
                        await Navigation.PushAsync(new SurveyPage(project, PersonCode, Week, null, null));
                        return;
                    }
                }
            }
            List<BrivoRia.Shared.Models.Survey> surveyList = new List<BrivoRia.Shared.Models.Survey>();

            // Cleared before loading so rows from a previous appearance are not repeated.
            AnsweredSurveys.Clear();

			if (CrossConnectivity.Current.IsConnected)
			{
				IsBusy = true;
				// The server query is scoped to the person code, the project and the Id of the
				// selected week.
				AnsweredSurveysRequest query = new AnsweredSurveysRequest
				{
					PersonCode = PersonCode.Key,
					ProjectId = project.Id,
					WeekId = Week.Week.Id
				};
				try
				{
					string result = await ServiceHelper.CmosHttpPost("AnsweredSurveysByUser", JsonConvert.SerializeObject(query));
					// Sorted by descending survey Id, and rows are added in this order.
					surveyList = JsonConvert.DeserializeObject<List<BrivoRia.Shared.Models.Survey>>(result)
							.OrderByDescending(s => s.Id)
							.ToList();
				}
				catch (Exception ex)
				{
					// On a failed request or an unreadable reply the exception text is shown and
					// the list stays empty.
					IsBusy = false;
					await DisplayAlert(error, ex.Message, ok);
					return;
				}
			}
			else
			{
				// Offline without offline mode, surveyList stays empty and the page shows no rows.
				if (Settings.WorksOffline)
				{
					surveyList = Settings.NonsentSurveys;
				}
			}
			#region zamanlı proje
			// rowFormat shapes dated rows in ordinary projects, while answerFormat is the exact
			// text form an answer must have to count as the entry's date.
			string rowFormat = "dd MMM";
			string answerFormat = "dd.MM.yyyy";
			string dateOnlyFormat = "dd MMM";
			// Projects that display time add hours and minutes both to the parse format and to the
			// list format. The basket and date-only rows always use dateOnlyFormat without time.
			if (project.DisplaysTimeInProject)
			{
				rowFormat = "dd MMM HH:mm";
				answerFormat = "dd.MM.yyyy - HH:mm";
			}

            // The lambda's only await is inside its catch, so each row is added before ForEach
            // returns and before IsBusy is cleared. An exception in one survey shows an alert and
            // skips only that survey's row.
            surveyList.ForEach(async s =>
            {
                try
                {
                    // Surveys without answers produce no row.
                    if (s.Answers.Count != 0)
                    {
                        DateTime dtOut = DateTime.Now;
                        // The first text, date or date-time answer that matches answerFormat
                        // exactly in the current UI culture, for example "dd.MM.yyyy - HH:mm"
                        // when time is displayed, is taken as the entry's date; free text is
                        // passed over. Without such an answer, the entry shows the current time.
                        Answer answer = s.Answers.FirstOrDefault(a => (a.Question.Type == QuestionType.Text || a.Question.Type == QuestionType.DateTime || a.Question.Type == QuestionType.Date) && DateTime.TryParseExact(a.Text, answerFormat, CultureInfo.CurrentUICulture, DateTimeStyles.AssumeLocal, out _));
                        if (answer != null)
                        {
                            string dateTimeStr = answer.Text;
                            dtOut = DateTime.ParseExact(dateTimeStr, answerFormat, CultureInfo.CurrentUICulture, DateTimeStyles.AssumeLocal);
                        }
                        // Basket example: the main answer's JSON holds items for the basket main
                        // question with texts "A1" and "B2". The row then reads the date in "dd
                        // MMM" followed by " - A1 , B2". When the project has no basket main
                        // question, no row is added.
                        if (project.IsSurveyBasket)
                        {
                            Question mainQuestion = project.Questions.SingleOrDefault(q => q.Id == project.MainQuestionId);
                            Question basketMainQuestion = project.Questions.SingleOrDefault(q => q.Id == project.BasketMainQuestionId);

                            if (basketMainQuestion != null)
                            {
                                Answer basketAnswer = s.Answers.Where(ans => ans.Question.Id == mainQuestion.Id).FirstOrDefault();
                                // The main question's answer text holds a JSON array of basket
                                // items; items that belong to other questions are left out of the
                                // row.
                                ObservableCollection<BasketSurveyAnswer> basketItems = JsonConvert.DeserializeObject<ObservableCollection<BasketSurveyAnswer>>(basketAnswer.Text);
                                string productCodes = null;
                                foreach (BasketSurveyAnswer bsa in basketItems.Where(w => w.QuestionId == basketMainQuestion.Id))
                                {
                                    if (string.IsNullOrEmpty(productCodes))
                                    {
                                        productCodes = bsa.Text;
                                    }
                                    else
                                    {
                                        productCodes += " , " + bsa.Text;
                                    }
                                }

                                string newSurveyText = dtOut.ToString(dateOnlyFormat, CultureInfo.CurrentUICulture) + " - " + productCodes;
                                AnsweredSurveys.Add(new AnsweredSurvey { Text = newSurveyText, Id = s.Id });
                            }
                        }
                        else
                        {
                            Question mainQuestion = project.Questions.SingleOrDefault(q => q.Id == project.MainQuestionId);

                            // A project without a configured main question produces no row for
                            // this survey.
                            if (mainQuestion != null)
                            {
                                // If the survey has no answer at all for the main question, First
                                // throws and the catch below shows the error instead of adding a
                                // row.
                                if (string.IsNullOrEmpty(s.Answers.First(a => a.Question.Id == mainQuestion.Id).Text))
                                {
                                    // When the main answer is empty, other questions with the same
                                    // trimmed title are checked. The last of them that has an
                                    // answer in this survey becomes the main question for the row
                                    // text.
                                    List<Question> otherMainQuestions = project.Questions.Where(smq => smq.Title.Trim() == mainQuestion.Title.Trim() && smq.Id != mainQuestion.Id).ToList();
                                    for (int i = 0; i < otherMainQuestions.Count(); i++)
                                    {
                                        var isAnswered = s.Answers.Any(a => a.Question.Id == otherMainQuestions[i].Id);
                                        if (isAnswered)
                                            mainQuestion = otherMainQuestions[i];
                                    }
                                }
                                // Settings.DisplayOnlyDate serves as a flag here: it is set when
                                // the project has any Date question and reset at once in the
                                // branch that reads it.
                                foreach (Question q in project.Questions)
                                {
                                    if (q.Type == QuestionType.Date)
                                    {
                                        Settings.DisplayOnlyDate = true;
                                        break;
                                    }
                                }
                                // With a Date question in the project, a row reads "dd MMM - <main
                                // answer>" without a time, even when the project displays time.
                                if (Settings.DisplayOnlyDate)
                                {
                                    Settings.DisplayOnlyDate = false;
                                    string newSurveyText = dtOut.ToString(dateOnlyFormat, CultureInfo.CurrentUICulture) + " - " + s.Answers.First(a => a.Question.Id == mainQuestion.Id).Text;
                                    AnsweredSurveys.Add(new AnsweredSurvey { Text = newSurveyText, Id = s.Id });
                                }
                                else
                                {
                                    // Without a Date question, a matched date answer gives
                                    // "<rowFormat date> - <main answer>". When the main answer is
                                    // empty, the answer to OtherMainQuestionId is used instead.
                                    // With no matched date, the row is only the main answer text,
                                    // or empty.
                                    string newSurveyText = " ";
                                    if (answer != null)
                                    {
                                        if (string.IsNullOrEmpty(s.Answers.First(a => a.Question.Id == mainQuestion.Id).Text))
                                        {
                                            var additionalText = s.Answers.FirstOrDefault(a => a.Question.Id == project.OtherMainQuestionId);
                                            newSurveyText = dtOut.ToString(rowFormat, CultureInfo.CurrentUICulture) + " - " + (additionalText != null ? additionalText.Text : "");
                                        }
                                        else
                                        {
                                            newSurveyText = dtOut.ToString(rowFormat, CultureInfo.CurrentUICulture) + " - " + s.Answers.First(a => a.Question.Id == mainQuestion.Id).Text;
                                        }
                                    }
                                    else
                                    {
                                        newSurveyText = s.Answers.First(a => a.Question.Id == mainQuestion.Id).Text ?? "";
                                    }

                                    AnsweredSurveys.Add(new AnsweredSurvey { Text = newSurveyText, Id = s.Id });
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
					await DisplayAlert(error, ex.Message, ok);
				}
			});
			#endregion

			// Tells bindings to re-read AnsweredSurveys; the collection itself also raises change
			// events as rows are added.
			OnPropertyChanged("AnsweredSurveys");
			IsBusy = false;
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
		}

		/// <summary>
		/// Opens an empty SurveyPage for the same project, person and week; no existing entry is
		/// passed.
		/// </summary>
		async void NewSurveyClick(object sender, EventArgs e)
		{
			await Navigation.PushAsync(new SurveyPage(project, PersonCode, Week, null, null));
		}
		async void NewPhotoClick(object sender, EventArgs e)
		{
			// Starts a photo entry carrying the project, the week and the person code key into
			// CameraProductPage.
			await Navigation.PushAsync(new CameraProductPage(new RenneRio.Models.Survey { Project = project, Week = Week, PersonCode = PersonCode.Key }));
		}

		/// <summary>
		/// The row to delete arrives as the button's CommandParameter. Deletion runs only when the
		/// chosen action-sheet text equals the localized delete label.
		/// </summary>
		async void DeleteSurveyClicked(object sender, EventArgs e)
		{
			var button = (Button)sender;
			AnsweredSurvey s = (AnsweredSurvey)button.CommandParameter;
			var result = await DisplayActionSheet(areYouSure, cancel, delete);
			if (result == delete)
			{
				try
				{
					var res = await ServiceHelper.CmosHttpGet(string.Format("DeleteSurvey/{0}", s.Id));
					// The row is removed only after the server call returns without an exception.
					// Any failure keeps the row and shows a generic failure message rather than
					// the exception text.
					AnsweredSurveys.Remove(s);
					await DisplayAlert(success, surveyWelcomePage_deletedConsumption, ok);
				}
				catch (Exception ex)
				{
					await DisplayAlert(error, surveyWelcomePage_consumptionFail, ok);
				}
			}

		}

		/// <summary>
		/// Only record-list projects react to a tap; other projects ignore the selection.
		/// </summary>
		async void OnSurveyRecordClick(object sender, SelectedItemChangedEventArgs e)
		{
			var item = (AnsweredSurvey)e.SelectedItem;
			if (project.IsRecordList && e.SelectedItem != null)
			{
				AnswersBySurveyRequest request = new AnswersBySurveyRequest()
				{
					ProjectId = project.Id,
					SurveyId = item.Id
				};
				List<BrivoRia.Shared.Models.Survey> answerList = await ss.GetSurveyAnswer(request);
                FillSummaryAnswers(answerList);
				// FillSummaryAnswers has its only await inside its catch, so both collections are
				// filled before this page is pushed.
				await Navigation.PushAsync(new SummarySurveyListPage(project, Questions, SurveyAnswers));
				// Clearing the selection lets the same row be tapped again; the event this raises
				// carries a null item, which the check above ignores.
				ListView.SelectedItem = null;
			}
		}
		/// <summary>
		/// Only the last survey's answers reach SurveyAnswers, while Questions receives the project
		/// questions of every survey in the list. Answers are added in order. The first answer
		/// becomes a short date, photo answers become localized added or not-added labels, and
		/// empty texts become a single space.
		/// </summary>
		private async void FillSummaryAnswers(List<BrivoRia.Shared.Models.Survey> surveys)
		{
			try
			{
				string dateOnlyFormat = "dd MMM";
				List<Answer> templist = new List<Answer>();
				if(SurveyAnswers.Count > 0)
				{
					SurveyAnswers.Clear();
					Questions.Clear();
				}
				foreach (var item in surveys)
				{
					templist = item.Answers;
					Questions.AddRange(item.Project.Questions);
					// The question with Order 99 is removed from the survey's project after it was
					// copied into Questions, so Questions still holds it. If no question has Order
					// 99, Remove is given null and removes nothing.
					Question remove = item.Project.Questions.FirstOrDefault(x => x.Order == 99);
					item.Project.Questions.Remove(remove);
				}
				
				// An empty answer list adds nothing to SurveyAnswers.
				foreach (var answer in templist)
				{
					var dateText = templist[0].Text;
					var output = DateTime.MinValue;
					// On the first pass only, the first answer's text is tried against these
					// formats in order, with DateTime.Parse as the last resort. A text that fits
					// none of them throws and goes to the alert.
					if (answer == templist[0] && !DateTime.TryParseExact(dateText, "dd-MM-yyyy HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out output))
					{
						if (!DateTime.TryParseExact(dateText, "dd-MM-yyyy HH:mm", CultureInfo.InvariantCulture, DateTimeStyles.None, out output))
						{
                            if (!DateTime.TryParseExact(dateText, "dd.MM.yyyy - HH:mm", CultureInfo.InvariantCulture, DateTimeStyles.None, out output))
                            {
                                if (!DateTime.TryParseExact(dateText, "dd-MM-yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out output))
                                {
                                    // The date answer's own form, and a "dd MMM" text, are
                                    // read before the fallback.
                                    if (!DateTime.TryParseExact(dateText, new[] { "dd.MM.yyyy", dateOnlyFormat }, CultureInfo.CurrentCulture, DateTimeStyles.None, out output))
                                        output = DateTime.Parse(dateText);
                                }
                            }
						}
					}
					// When the first answer is a photo, the label set here is then replaced by the
					// date text below.
					if (answer.Question.Type == QuestionType.Photo)
					{
                        if (!string.IsNullOrEmpty(answer.Text))
                        {
                            answer.Text = photoadded;
                        }
                        else
                        {
                            answer.Text = photonotadded;

                        }
                    }
					 
					// The first answer is rewritten as "dd MMM" in the current culture, once, on
					// its own pass.
					if (answer == templist[0])
						templist[0].Text = output.ToString(dateOnlyFormat);
					if(string.IsNullOrEmpty(answer.Text))
                    {
						answer.Text = " ";
                    }
					SurveyAnswers.Add(answer);
				}
			}
			catch (Exception ex)
			{
				await DisplayAlert(error, ex.Message, ok);
			}
		}
        /// <summary>
        /// Replaces the application's root with a new NavigationPage on MainPage, so the whole
        /// current navigation stack is dropped rather than popped.
        /// </summary>
        private void GoBack(object sender, EventArgs e)
        {
            Xamarin.Forms.Application.Current.MainPage = new NavigationPage(new MainPage());
        }
		#endregion
		#region Localization
		/// <summary>
		/// Each string is looked up again on every read, so it follows the current language; a null
		/// lookup result gives an empty string.
		/// </summary>
		public string photoadded => LanguageManager.Instance.GetValue("photoadded") ?? "";
		public string photonotadded => LanguageManager.Instance.GetValue("photonotadded") ?? "";
		/// <summary>
		/// The stored text's {PERSON_NAME} placeholder is filled with PersonCode.Value, and {WEEK}
		/// on the next line with the selected week's name.
		/// </summary>
		public string survey_label_welcome => LanguageManager.Instance.GetValue("survey_label_welcome").Replace("{PERSON_NAME}", PersonCode.Value) ?? "";
		public string survey_label_selectedWeek => LanguageManager.Instance.GetValue("survey_label_selectedWeek").Replace("{WEEK}", Week.Week.Name) ?? "";
		public string surveyWelcome_button_delete => LanguageManager.Instance.GetValue("surveyWelcome_button_delete") ?? "";
		public string surveyWelcome_button_newConsumption => LanguageManager.Instance.GetValue("surveyWelcome_button_newConsumption") ?? "";
		public string surveyWelcome_button_newPurchased => LanguageManager.Instance.GetValue("surveyWelcome_button_newPurchased") ?? "";
		public string surveyWelcome_button_addPhoto => LanguageManager.Instance.GetValue("surveyWelcome_button_addPhoto") ?? "";
		public string ok => LanguageManager.Instance.GetValue("ok") ?? "";
		public string delete => LanguageManager.Instance.GetValue("delete") ?? "";
		public string error => LanguageManager.Instance.GetValue("error") ?? "";
		public string cancel => LanguageManager.Instance.GetValue("cancel") ?? "";
		public string success => LanguageManager.Instance.GetValue("success") ?? "";
		public string areYouSure => LanguageManager.Instance.GetValue("areYouSure") ?? "";
		public string successRecord => LanguageManager.Instance.GetValue("successRecord") ?? "";
		public string surveyWelcomePage_deletedConsumption => LanguageManager.Instance.GetValue("surveyWelcomePage_deletedConsumption") ?? "";
		public string surveyWelcomePage_consumptionFail => LanguageManager.Instance.GetValue("surveyWelcomePage_consumptionFail") ?? "";
		public string surveyWelcomePage_savedSummary => LanguageManager.Instance.GetValue("surveyWelcomePage_savedSummary") ?? "";
		public string surveyWelcomePage_offlineSummary => LanguageManager.Instance.GetValue("surveyWelcomePage_offlineSummary") ?? "";
		/// <summary>
		/// Layout direction for the page, chosen by whether the current language reads right to
		/// left.
		/// </summary>
		public FlowDirection rightToLeft => LanguageManager.Instance.IsRightToLeft() ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
		#endregion
	}
}
