/*
 * Lists a project's survey weeks for one person and sends a tapped week to a welcome page, a daily
 * answer page, or a popup that asks whether anything was consumed. The constructor formats each
 * week's date range and builds the view model that the XAML binds to. WeekSelected stores the
 * tapped week in the view model. OnAppearing runs when the page shows again, reads that stored
 * week, and may push the welcome page once, guarded by the DailyPageControl setting, which it
 * clears. For daily projects the service is asked first through ControlForSurveyWelcome, and if
 * that is false, GetDateData decides by comparing the last date with today.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BrivoRia.Shared.Models;
using System.Globalization;
using RenneRio.Models;
using RenneRio.ViewModels;
using Rg.Plugins.Popup.Extensions;
using RenneRio.Views.Shared;

namespace RenneRio.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SurveyWeekSelectionPage : ContentPage
	{
		public SurveyWeekSelectionPageModel ViewModel { get; set; }
		public SurveyWeekSelectionPage(Project Project, KeyValuePair<string, string> personCode, List<ProjectWeek> ProjectWeeks)
		{
			foreach (var week in ProjectWeeks)
			{
				// Builds a label such as "dd MMM - dd MMM" from the week's start and end days in
				// the current UI culture, and writes it onto the passed week objects themselves.
				week.CultureText = week.Week.StartDay.ToString("dd MMM", CultureInfo.CurrentUICulture) + " - " + week.Week.EndDay.ToString("dd MMM", CultureInfo.CurrentUICulture);
			}


			// The view model is assigned before InitializeComponent so the XAML bindings resolve
			// against it as soon as they are created.
			BindingContext = ViewModel = new SurveyWeekSelectionPageModel(Project, ProjectWeeks, personCode);

			InitializeComponent();
		}

		protected async override void OnAppearing()
		{
			base.OnAppearing();

			// SelectedWeek is only set by WeekSelected, so a null value means no week is waiting
			// to be reopened.
			if (ViewModel.SelectedWeek != null)
			{
				var control = await ViewModel.service.ControlForSurveyWelcome(ViewModel.PersonCode.Key, ViewModel.Project.Id, ViewModel.SelectedWeek.Week.Id);
				if (ViewModel.SelectedWeek != null & control)
				{
					// The flag is cleared before the push, so the welcome page opens at most once
					// each time the setting is turned on. Clearing SelectedWeek afterwards stops
					// later appearances from repeating it.
					if (RenneRio.Helpers.Settings.DailyPageControl)
					{
						RenneRio.Helpers.Settings.DailyPageControl = false;
						await Navigation.PushAsync(new SurveyWelcomePage(ViewModel.Project, ViewModel.PersonCode, ViewModel.SelectedWeek));
						ViewModel.SelectedWeek = null;
						return;
					}
				}

				// Reached when the control check is false or the flag was already off. The welcome
				// page opens only if the last recorded date is today.
				var DailyResponse = await ViewModel.service.GetDateData(ViewModel.PersonCode.Key, ViewModel.Project.Id, ViewModel.SelectedWeek.Week.Id);
				if (DailyResponse != null && (DailyResponse.LastDate.Date == DailyResponse.Today.Date))
				{
					if (RenneRio.Helpers.Settings.DailyPageControl)
					{
						RenneRio.Helpers.Settings.DailyPageControl = false;
						await Navigation.PushAsync(new SurveyWelcomePage(ViewModel.Project, ViewModel.PersonCode, ViewModel.SelectedWeek));
						ViewModel.SelectedWeek = null;
					}
				}
			}
		}

		/// <summary>
		/// Runs when a row is tapped. It rejects future weeks and weeks that have earlier
		/// unanswered weeks, then routes by answer state, project type and whether the week has
		/// ended.
		/// </summary>
		async void WeekSelected(object sender, SelectedItemChangedEventArgs e)
		{
			var selectedWeek = (ProjectWeek)e.SelectedItem;
			if (selectedWeek == null) return;

			var lstView = (ListView)sender;
			// Clearing the selection lets the same row be tapped again. It also raises this event
			// again with a null item, which the check above ignores.
			lstView.SelectedItem = null;

			ViewModel.SelectedWeek = selectedWeek;
			var currDate = DateTime.Now.Date;

			if (currDate < selectedWeek.Week.StartDay)
			{
				await DisplayAlert(ViewModel.error, ViewModel.surveyWeekSelectionPage_noConsumptionInfo, ViewModel.ok);
				return;
			}

			// Every week that starts earlier must already be answered. For example, tapping the
			// third week while the second is unanswered shows the error and stops.
			var previousWeeks = ViewModel.ProjectWeeks.Where((pw) => pw.Week.StartDay < selectedWeek.Week.StartDay);
			if (previousWeeks.Any((pw) => pw.IsAnswered == false))
			{
				await DisplayAlert(ViewModel.error, ViewModel.surveyWeekSelectionPage_errorWeekEntry, ViewModel.ok);
				return;
			}
			if (selectedWeek.IsAnswered && selectedWeek.ConsumedAnyGoods)
			{

				if (ViewModel.Project.IsDailyProject)
				{
					var control = await ViewModel.service.ControlForSurveyWelcome(ViewModel.PersonCode.Key, ViewModel.Project.Id, selectedWeek.Week.Id);
					if (control)
					{
						await Navigation.PushAsync(new SurveyWelcomePage(ViewModel.Project, ViewModel.PersonCode, selectedWeek));
					}
					else
					{
						var DailyResponse = await ViewModel.service.GetDateData(ViewModel.PersonCode.Key, ViewModel.Project.Id, selectedWeek.Week.Id);
						if (DailyResponse.LastDate.Date == DailyResponse.Today.Date)
						{
							await Navigation.PushAsync(new SurveyWelcomePage(ViewModel.Project, ViewModel.PersonCode, selectedWeek));
						}
						else
						{
							var dailyQuestions = new DailyProjectAnswerPage(
							ViewModel.Project,
							ViewModel.PersonCode,
							ViewModel.ProjectWeeks.ToList(),
							selectedWeek
							);
							await Navigation.PushAsync(dailyQuestions);
						}
					}


				}
				else
				{
					await Navigation.PushAsync(new SurveyWelcomePage(ViewModel.Project, ViewModel.PersonCode, selectedWeek));
				}
				return;
			}

			// A week that ended before today and has no consumption recorded goes through the
			// popup. A week still running skips the popup and goes straight to routing.
			if (DateTime.Now.Date >= selectedWeek.Week.StartDay && DateTime.Now.Date > selectedWeek.Week.EndDay)
			{
				var page = new WeekAnswerSelectionPage(ViewModel.Project, selectedWeek);
				// Runs later, when the popup reports the user's answer, not at the time of the
				// push.
				page.ConsumptionResult += async (object s, WeekAnswerSelectionResult r) =>
				 {
					 // False means nothing was consumed. The answer is saved online when
					 // connected, or offline only if WorksOffline is set. The local week is marked
					 // answered with no consumption only when the save returns true.
					 if (r.Answer == false)
					 {
						 IsBusy = true;
						 var ss = new RenneRio.Services.SurveyServices();
						 var addReq = new BrivoRia.Shared.Models.Requests.ProjectUserWeekAddAnswerRequest()
						 {
							 Answer = r.Answer,
							 WeekId = r.ProjectWeek.Week.Id,
							 AddByPersonCode = true,
							 PersonCode = ViewModel.PersonCode.Key
						 };
						 if (Plugin.Connectivity.CrossConnectivity.Current.IsConnected == true)
						 {
							 if (await ss.SaveProjectWeekAnswerAsync(addReq))
							 {
								 selectedWeek.IsAnswered = true;
								 selectedWeek.ConsumedAnyGoods = false;
							 }
						 }
						 else
						 {
							 if (RenneRio.Helpers.Settings.WorksOffline == true)
							 {
								 if (ss.SaveProjectWeekAnswerOffline(addReq))
								 {
									 selectedWeek.IsAnswered = true;
									 selectedWeek.ConsumedAnyGoods = false;
								 }
							 }
						 }
						 IsBusy = false;
					 }
					 else
					 {
						 // The counter makes sure the GetDateData check runs only when the welcome
						 // page was not already pushed.
						 var welcomePushCount = 0;
						 if (ViewModel.Project.IsDailyProject)
						 {
							 var control = await ViewModel.service.ControlForSurveyWelcome(ViewModel.PersonCode.Key, ViewModel.Project.Id, selectedWeek.Week.Id);
							 if (control)
							 {
								 await Navigation.PushAsync(new SurveyWelcomePage(ViewModel.Project, ViewModel.PersonCode, selectedWeek));
								 welcomePushCount++;
							 }
							 if (welcomePushCount == 0)
							 {
								 var DailyResponse = await ViewModel.service.GetDateData(ViewModel.PersonCode.Key, ViewModel.Project.Id, selectedWeek.Week.Id);
								 if (DailyResponse.LastDate.Date == DailyResponse.Today.Date)
								 {
									 await Navigation.PushAsync(new SurveyWelcomePage(ViewModel.Project, ViewModel.PersonCode, selectedWeek));
								 }
								 else
								 {
									 var dailyQuestions = new DailyProjectAnswerPage(ViewModel.Project, ViewModel.PersonCode, ViewModel.ProjectWeeks.ToList(), selectedWeek);
									 await Navigation.PushAsync(dailyQuestions);
								 }
							 }
						 }
						 else
						 {
							 await Navigation.PushAsync(new SurveyWelcomePage(ViewModel.Project, ViewModel.PersonCode, selectedWeek));
						 }
					 }

				 };
				await Navigation.PushPopupAsync(page);
			}
			else
			{
				// A current week goes straight to the daily or welcome routing, with the same
				// two-step check used for answered weeks.
				if (ViewModel.Project.IsDailyProject)
				{

					var control = await ViewModel.service.ControlForSurveyWelcome(ViewModel.PersonCode.Key, ViewModel.Project.Id, selectedWeek.Week.Id);
					if (control)
					{
						await Navigation.PushAsync(new SurveyWelcomePage(ViewModel.Project, ViewModel.PersonCode, selectedWeek));
						return;
					}
					var DailyResponse = await ViewModel.service.GetDateData(ViewModel.PersonCode.Key, ViewModel.Project.Id, selectedWeek.Week.Id);
					if (DailyResponse.LastDate.Date == DailyResponse.Today.Date)
					{
						await Navigation.PushAsync(new SurveyWelcomePage(ViewModel.Project, ViewModel.PersonCode, selectedWeek));
					}
					else
					{
						var dailyQuestions = new DailyProjectAnswerPage(ViewModel.Project, ViewModel.PersonCode, ViewModel.ProjectWeeks.ToList(), selectedWeek);
						await Navigation.PushAsync(dailyQuestions);
					}
				}
				else
				{
					await Navigation.PushAsync(new SurveyWelcomePage(ViewModel.Project, ViewModel.PersonCode, selectedWeek));
				}
			}
		}
	}
}
