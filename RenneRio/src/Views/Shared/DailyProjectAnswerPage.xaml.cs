/*
 * Shows a page where a person answers a project's daily questions for a selected week. The
 * constructor binds a new view model and picks which label to show from the project's consumption
 * type, and each appearance awaits the view model's Init. Saving checks that every question has an
 * answer value, turns each question into one answer record, posts them as JSON, records the
 * outcome in Settings.DailyPageControl, shows an alert and closes the page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RenneRio.Helpers;
using RenneRio.Services;
using RenneRio.ViewModels;
using Newtonsoft.Json;
using BrivoRia.Shared.Models;
using BrivoRia.Shared.Models.Requests;
using RenneRio.Models;

namespace RenneRio.Views.Shared {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DailyProjectAnswerPage : ContentPage {
        public DailyProjectAnswerViewModel ViewModel { get; set; }
        public DailyProjectAnswerService service { get; set; }
        public DailyProjectAnswerPage(Project project, KeyValuePair<string, string> personCode, List<ProjectWeek> projectWeeks, ProjectWeek projectWeek) {
            InitializeComponent();
            BindingContext = ViewModel = new DailyProjectAnswerViewModel(project, personCode, projectWeeks, projectWeek, Navigation);

            // Only SimpleClick and Survey change label visibility; any other consumption type
            // keeps the visibility set in the XAML.
            if (project.ConsumptionType == ConsumptionType.SimpleClick) {
                surveyLabel.IsVisible = false;
                cigaretLabel.IsVisible = true;
            }
            if (project.ConsumptionType == ConsumptionType.Survey) {
                surveyLabel.IsVisible = true;
                cigaretLabel.IsVisible = false;
            }
        }
        protected override async void OnAppearing() {
            base.OnAppearing();
            // Init runs on every appearance, including when the page shows again after a page
            // pushed over it closes.
            await ViewModel.Init();
        }
        async void SaveButton_Clicked(object sender, EventArgs e) {
            Device.BeginInvokeOnMainThread(() => {
                IsBusy = true;
            });

            // A single unanswered question stops the save; the busy flag is cleared before the
            // alert so the page does not stay busy.
            if (ViewModel.Questions.Any(q => q.AnswerCode.Value == null)) {
                IsBusy = false;
                await DisplayAlert(ViewModel.error, ViewModel.surveyPage_completeQuestionError, ViewModel.ok);
                return;
            }
            DailyProjectRequest req = new DailyProjectRequest();
            List<DailyProjectAnswer> answers = new List<DailyProjectAnswer>();
            // Every record gets the same person key, project and selected week, with SYNC set to
            // 0.
            foreach (var item in ViewModel.Questions) {
                DailyProjectAnswer answer = new DailyProjectAnswer();
                answer.Code = item.AnswerCode.Key;
                answer.DailyDate = item.CurrentDay;
                answer.PersonCode = ViewModel.PersonCode.Key;
                answer.Project = ViewModel.Project;
                answer.Week = ViewModel.SelectedWeek.Week;
                answer.SYNC = 0;
                answer.UpdatedAt = DateTime.UtcNow;
                answer.CreatedAt = DateTime.UtcNow;
                answers.Add(answer);
            }
            // Count equals the number of records, so seven questions give a Count of 7.
            req.Count = answers.Count();
            req.DailyProjectAnswers = answers;
            try {
                IsBusy = true;
                var resstr = await ServiceHelper.CmosHttpPost("DailyProjectAnswer", JsonConvert.SerializeObject(req));
                // The reply counts as a success if the text "Ok" appears anywhere in it; on either
                // result the page is closed.
                if (resstr.IndexOf("Ok") != -1) {
                    Settings.DailyPageControl = true;
                    await DisplayAlert(ViewModel.success, ViewModel.dailyProjectAnswer_consumptionSuccess, ViewModel.ok);
                    await Navigation.PopAsync();
                }
                else {
                    Settings.DailyPageControl = false;
                    await DisplayAlert(ViewModel.error, ViewModel.surveyPage_InternetError, ViewModel.ok);
                    await Navigation.PopAsync();
                }
                IsBusy = false;
            }
            catch (Exception) {
                // The exception is rethrown with its stack trace, and the busy flag is not cleared
                // on this path.
                throw;
            }
        }
    }
}
