/*
 * Shows the products collected so far for one basket survey question, one row per sync transaction
 * level, and lets the user open, delete or save them. The constructor receives the shared basket
 * collection, the parent question and the SurveyPage that opened this page. OnAppearing calls
 * ListControlView, which builds each row from the entry that answers the project's basket main
 * question. Deleting a row removes every answer on that level and moves every higher level down by
 * one, closing the gap. Saving writes all basket answers as JSON onto the parent question, saves
 * the parent survey online or queues it offline, and hands control back to SurveyPage.SurveyDone.
 * Settings.BasketSurveyLevelControl caches the highest listed level between calls and is reset to
 * 0 when the basket empties or is saved.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using BrivoRia.Shared.Models;
using RenneRio.Helpers;
using RenneRio.Models;
using RenneRio.Services;
using Newtonsoft.Json;
using Plugin.Connectivity;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SurveyServices = RenneRio.Services.SurveyServices;

namespace RenneRio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BasketSurveyWelcomePage : ContentPage
    {
        /// <summary>
        /// The parent survey page. FinishClicked reads its view model for the survey to save and
        /// calls its SurveyDone, and ShowProductDetail passes it on to the summary page.
        /// </summary>
        SurveyPage _surveyPage;

        public string[] MainQuestions { get; set; }
        public string _mainQuestion { get; set; }
        public SurveyQuestion SurveyQuestion { get;  set; }
        public List<BasketSurveyAnswer> basketSurveyAnswered { get; set; }
        public Project Project { get;  set; }
        public ProjectWeek Week { get;  set; }
        public KeyValuePair<string, string> PersonCode { get;  set; }

        /// <summary>
        /// The basket itself, handed in by the caller. Removals and level changes made here act on
        /// that same collection object.
        /// </summary>
        public ObservableCollection<SurveyQuestion> BasketSurveys { get;  set; } = new ObservableCollection<SurveyQuestion>();
        /// <summary>
        /// The rows shown in the list, one per sync transaction level. ListControlView fills it and
        /// DeleteProduct removes from it.
        /// </summary>
        public ObservableCollection<SurveyQuestion> LevelSurveyQuestions { get;  set; } = new ObservableCollection<SurveyQuestion>();
        /// <summary>
        /// Scratch list that ShowProductDetail uses to gather the answers of one level. It is
        /// cleared after each navigation.
        /// </summary>
        public ObservableCollection<SurveyQuestion> sq { get;  set; } = new ObservableCollection<SurveyQuestion>();
        public BrivoRia.Shared.Models.Survey Survey { get;  set; }
        /// <summary>
        /// Rebuilt from empty on every save before it is serialized.
        /// </summary>
        public List<BasketSurveyAnswer> basketSurveyAnswer { get; set; } = new List<BasketSurveyAnswer>();
        string _progressText = "";
        public string ProgressText
        {
            get { return _progressText; }
            set
            {
                _progressText = value;
                // Raises a change notification so bindings update, since the page is its own
                // BindingContext.
                OnPropertyChanged(nameof(ProgressText));
            }
        }

        public BasketSurveyWelcomePage(
            ObservableCollection<SurveyQuestion> basketSurveys,
            SurveyQuestion surveyQuestion,
            Project project,
            KeyValuePair<string, string> personCode,
            ProjectWeek week, SurveyPage surveyPage)
        {
            BasketSurveys = basketSurveys;
            SurveyQuestion = surveyQuestion;
            _surveyPage = surveyPage;
            Project = project;
            Week = week;
            PersonCode = personCode;
            // The page binds to its own properties, such as the localized strings and rightToLeft.
            BindingContext = this;
            InitializeComponent();
            try
            {
                IsBusy = true;
                // An empty basket has nothing to list, so the page removes itself. The removal is
                // queued to the main thread so that it runs after the constructor has returned.
                if (!(BasketSurveys.Count() > 0))
                {
                    Device.BeginInvokeOnMainThread(() => { AddedBasket(this, new EventArgs()); });
                    IsBusy=false;
                }
            }
            catch (Exception)
            {
                IsBusy = false;
                throw;
            }

        }

        //Eğer sepet boş değilse listeyi gösterecek
        protected override void OnAppearing()
        {
            ListControlView();
            base.OnAppearing();
        }
        //Sepetteki ürünleri listeleyecek
        public void ListControlView()
        {
            try
            {
                IsBusy = true;
                //Eğer liste boş ise
                if (BasketSurveys.Count() == 0)
                {
                    // With an empty basket the button offers to add a product. Otherwise it offers
                    // to add another product from the same store.
                    buttonName.Text = add_Product;
                    ListView.IsVisible = false;
                    EmptyMessage.IsVisible = true;
                }
                //boş değilse
                else
                {
                    buttonName.Text = add_Product_Same_Store;
                    ListView.IsVisible = true;
                    EmptyMessage.IsVisible = false;
                   
                }
                // Highest sync transaction level in the basket. For example, levels 1, 1, 2, 3
                // give 3. An empty basket yields the default from FirstOrDefault, which is 0.
                int lastSyncTransactionLevel = Convert.ToInt32(BasketSurveys.OrderByDescending(a => a.Answer.SyncTransactionLevel).Select(tlc => tlc.Answer.SyncTransactionLevel).FirstOrDefault());
                // If the cached level equals the basket's highest level, the rows count as already
                // built and the loop is skipped. For example, Settings holding 3 with a basket
                // topping out at 3 returns here. After a delete that empties the basket, both
                // values are 0, so only the visibility changes above take effect.
                if (Settings.BasketSurveyLevelControl == lastSyncTransactionLevel)
                {
                    IsBusy = false;
                    return;
                }
                //sepetteki listeyi yanyana listeleyecek.
                foreach (var item in BasketSurveys)
                {
                    // Only the entry answering the project's basket main question names a row. Its
                    // label is the question title plus the answer text, with a trailing blank when
                    // there is no text.
                    if (item.Question.Id == Project.BasketMainQuestionId)
                    {
                        if (item.Answer.Text != null)
                        {
                            item.BasketSurveyDescription = item.Question.Title + " - " + item.Answer.Text;
                        }
                        else
                        {
                            item.BasketSurveyDescription = item.Question.Title + " -  ";
                        }

                        // Keeps a level from being listed twice when OnAppearing runs again.
                        if (!LevelSurveyQuestions.Any(c => c.Answer.SyncTransactionLevel == item.Answer.SyncTransactionLevel))
                        {
                            LevelSurveyQuestions.Add(item);
                        }
                    }
                }
                // Stores the highest level now listed, which is the value the early return above
                // compares against. It is 0 if no main-question entry was found.
                Settings.BasketSurveyLevelControl = Convert.ToInt32(LevelSurveyQuestions.OrderByDescending(a => a.Answer.SyncTransactionLevel).Select(tlc => tlc.Answer.SyncTransactionLevel).FirstOrDefault());
                IsBusy = false;
            }
            catch (Exception)
            {
                throw;
            }
        }

        //Question detayını gösterecek
        async void ShowProductDetail(object sender, EventArgs e)
        {
            // The tapped button's BindingContext is the row's SurveyQuestion, the main-question
            // entry for its level.
            var button = sender as Button;
            var selectedSurveyQuestion = button.BindingContext as SurveyQuestion;

            // Gathers every basket entry on the tapped level, so the summary page shows all
            // answers for that product and not only the main question.
            foreach (var item in BasketSurveys)
            {
                if (item.Answer.SyncTransactionLevel == selectedSurveyQuestion.Answer.SyncTransactionLevel)
                {
                    sq.Add(item);
                }
            }

            var activeSurvey = new BrivoRia.Shared.Models.Survey
            {
                Answers = sq.Select(a => a.Answer).ToList(),
                Week = Week.Week,
                PersonCode = PersonCode.Key,
                Project = Project
            };

            await Navigation.PushAsync(new BasketSurveySummaryPage(activeSurvey, _surveyPage));
            // Cleared once the push completes, so the next tap starts from an empty list.
            sq.Clear();
        }
        //Sepetteki ürünü silecek
        void DeleteProduct(object sender, EventArgs e)
        {
            var button = sender as Button;
            var selectedSurveyQuestion = button.BindingContext as SurveyQuestion;

            // Drops the row first. The loop below then removes every basket entry that shares its
            // level.
            LevelSurveyQuestions.Remove(selectedSurveyQuestion);

            List<SurveyQuestion> levelQuestions = new List<SurveyQuestion>();

            levelQuestions = BasketSurveys.Where(tl => tl.Answer.SyncTransactionLevel == selectedSurveyQuestion.Answer.SyncTransactionLevel).ToList();

            foreach (var item in levelQuestions)
            {
                BasketSurveys.Remove(item);
            }

            // Renumbers every entry above the deleted level. For example, with levels 1, 2, 3,
            // deleting 2 removes all level-2 entries and turns level 3 into 2. The next
            // ListControlView then sees a highest level of 2 against the cached 3 and runs its
            // loop.
            if (BasketSurveys.Any(s => s.Answer.SyncTransactionLevel > selectedSurveyQuestion.Answer.SyncTransactionLevel))
            {
                var laterQuestions = BasketSurveys.Where(tr => tr.Answer.SyncTransactionLevel > selectedSurveyQuestion.Answer.SyncTransactionLevel).ToList();
                foreach (var item in BasketSurveys)
                {
                    if (laterQuestions.Any(s => s == item))
                    {
                        item.Answer.SyncTransactionLevel--;

                    }
                }
            }
            if (!(BasketSurveys.Count() > 0))
            {
                // Matches the 0 that ListControlView computes for an empty basket.
                Settings.BasketSurveyLevelControl = 0;
            }
            ListControlView();
        }

        //Eklenen sepeti kapatacak 
        private void AddedBasket(object sender, EventArgs e)
        {          
            // Takes this page off the navigation stack. The constructor uses it when the basket is
            // empty.
            Navigation.RemovePage(this);
        }

        //Sepeti kaydedecek
        private async void FinishClicked(object sender, EventArgs e)
        {
            try
            {
                // Disabling the button and setting IsBusy block a second tap while saving. Every
                // path below that leaves the user on this page turns both back.
                btnSave.IsEnabled = false;
                IsBusy = true;
                if (!(BasketSurveys.Count() > 0))
                {
                    await DisplayAlert(warning, basketSurveyWelcome_emptyListWarning, ok);
                    btnSave.IsEnabled = true;
                    IsBusy = false;
                    return;
                }

                // Each basket answer is flattened into a BasketSurveyAnswer. A missing Choice is
                // stored as ChoiceId 0.
                basketSurveyAnswer.Clear();
                foreach (Answer answer in BasketSurveys.Select(a => a.Answer))
                {
                    basketSurveyAnswer.Add(new BasketSurveyAnswer
                    {
                        ChoiceCode = answer.ChoiceCode,
                        ChoiceId = answer.Choice?.Id ?? 0,
                        ChoiceMultiCodeText = answer.ChoiceMultiCodeText,
                        DecimalValue = answer.DecimalValue,
                        MultiSelectionAnswer = answer.MultiSelectionAnswer,
                        QuestionId = answer.Question.Id,
                        SyncTransactionLevel = answer.SyncTransactionLevel,
                        Text = answer.Text,
                        UnitCode = answer.UnitCode,
                    });
                }

                // The same JSON goes into both Text and BasketSurveyText of the parent question,
                // which is then marked answered. The level cache is cleared so the next basket
                // starts fresh.
                SurveyQuestion.Answer.Text = JsonConvert.SerializeObject(basketSurveyAnswer);
                SurveyQuestion.Answer.BasketSurveyText = JsonConvert.SerializeObject(basketSurveyAnswer);
                SurveyQuestion.IsAnswered = true;
                Settings.BasketSurveyLevelControl = 0;

                var ss = new SurveyServices();
                // The survey to save comes from the parent page's view model, not from this page's
                // own Project and Week.
                var survey = _surveyPage.ViewModel.GetSurvey();
                var week = _surveyPage.ViewModel.Week;
                var personCode = _surveyPage.ViewModel.PersonCode.Key;
                
                // When offline, the survey is queued when the household works offline, as
                // SurveySummaryPage does, and the flow goes on to SurveyDone; otherwise nothing is
                // saved and the user stays on this page.
                if (CrossConnectivity.Current.IsConnected)
                {
                    var isSurveySaved = await ss.SaveSurveyAsync(survey);
                    // The success message depends on the project's consumption type. A type
                    // outside these three shows no alert but still goes on to SurveyDone.
                    if (isSurveySaved)
                    {
                        if (survey.Project.ConsumptionType == ConsumptionType.Consumption)
                        {
                            await DisplayAlert(successRecord, surveySummaryPage_consumptionSuccess, ok);
                        }
                        else if (survey.Project.ConsumptionType == ConsumptionType.Purchase)
                        {
                            await DisplayAlert(successRecord, surveySummaryPage_purchaseSuccess, ok);
                        }
                        else if (survey.Project.ConsumptionType == ConsumptionType.Diary)
                        {
                            await DisplayAlert(successRecord, surveySummaryPage_diarySuccess, ok);
                        }
                    }
                    else
                    {
                        // A failed online save keeps the user here with the basket intact, so they
                        // can retry.
                        await DisplayAlert(error, surveySummaryPage_consumptionFail, ok);
                        btnSave.IsEnabled = true;
                        IsBusy = false;
                        return;
                    }
                }
                else if (Settings.WorksOffline)
                {
                    ss.SaveSurveyOffline(survey);
                    await DisplayAlert(successRecord, surveySummaryPage_consumptionOfflineSaved, ok);
                }
                else
                {
                    await DisplayAlert(error, surveySummaryPage_consumptionFail, ok);
                    btnSave.IsEnabled = true;
                    IsBusy = false;
                    return;
                }
            }
            catch (Exception)
            {
                // Any exception while building or saving is reported with the same failure
                // message. The user stays on this page with the button re-enabled.
                await DisplayAlert(error, surveySummaryPage_consumptionFail, ok);
                btnSave.IsEnabled = true;
                IsBusy = false;
                return;
            }

            try
            {
                // Reached only after a successful online save or an offline queue. On the main
                // thread the button is re-enabled and the parent page's SurveyDone runs.
                Device.BeginInvokeOnMainThread(async () =>
                    {
                        btnSave.IsEnabled = true;
                        IsBusy = false;
                        await _surveyPage.SurveyDone();
                    });
            }
            catch (Exception ex)
            {
                await DisplayAlert(error, ex.Message, ok);
                btnSave.IsEnabled = true;
                IsBusy = false;
                return;
            }
        }

        /// <summary>
        /// Localized UI strings, looked up by key on every read. A missing key yields an empty
        /// string instead of null.
        /// </summary>
        public string ok => LanguageManager.Instance.GetValue("ok") ?? "";
        public string delete => LanguageManager.Instance.GetValue("delete") ?? "";
        public string error => LanguageManager.Instance.GetValue("error") ?? "";
        public string warning => LanguageManager.Instance.GetValue("warning") ?? "";
        public string cancel => LanguageManager.Instance.GetValue("cancel") ?? "";
        public string success => LanguageManager.Instance.GetValue("success") ?? "";
        public string complete => LanguageManager.Instance.GetValue("complete") ?? "";
        public string add_Product => LanguageManager.Instance.GetValue("add_Product") ?? "";
        public string add_Product_Same_Store => LanguageManager.Instance.GetValue("add_Product_Same_Store") ?? "";
        public string basketSurveyWelcome_emptyListWarning =>
            LanguageManager.Instance.GetValue("basketSurveyWelcome_emptyListWarning") ?? "";
        public string view_Summary => LanguageManager.Instance.GetValue("view_Summary") ?? "";
        public string empty_product_list => LanguageManager.Instance.GetValue("empty_product_list") ?? "";
        public string listed => LanguageManager.Instance.GetValue("listed") ?? "";
        public string product_List => LanguageManager.Instance.GetValue("product_List") ?? "";

        public string surveySummary_contentpage_title => LanguageManager.Instance.GetValue("surveySummary_contentpage_title") ?? "";
        public string surveySummary_label_question => LanguageManager.Instance.GetValue("surveySummary_label_question") ?? "";
        public string surveySummary_button_saveAnswer => LanguageManager.Instance.GetValue("surveySummary_button_saveAnswer") ?? "";
        public string summaryPagebasketTitle => LanguageManager.Instance.GetValue("summaryPagebasketTitle") ?? "";
        public string surveySummaryPage_purchaseSuccess => LanguageManager.Instance.GetValue("surveySummaryPage_purchaseSuccess") ?? "";
        public string successRecord => LanguageManager.Instance.GetValue("successRecord") ?? "";
        public string surveySummaryPage_consumptionSuccess => LanguageManager.Instance.GetValue("surveySummaryPage_consumptionSuccess") ?? "";
        public string surveySummaryPage_diarySuccess => LanguageManager.Instance.GetValue("surveySummaryPage_diarySuccess") ?? "";
        public string surveySummaryPage_consumptionFail => LanguageManager.Instance.GetValue("surveySummaryPage_consumptionFail") ?? "";
        public string surveySummaryPage_consumptionOfflineSaved => LanguageManager.Instance.GetValue("surveySummaryPage_consumptionOfflineSaved") ?? "";
        /// <summary>
        /// Flow direction for the XAML, right-to-left when the current language reads that way.
        /// </summary>
        public FlowDirection rightToLeft => LanguageManager.Instance.IsRightToLeft() ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
    }
}
