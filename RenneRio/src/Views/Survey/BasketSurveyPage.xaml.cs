/*
 * Lets a surveyor answer one basket's worth of questions and then append them to a running basket
 * collection. When the page appears it builds fresh copies of every basket question in the parent
 * SurveyPage's list and binds them to the list view. Tapping a row opens an answer page chosen by
 * question type, reusing the parent page's callbacks. Barcode answers come back through the shared
 * BarcodeConnector event while the page is shown. Adding the basket checks mandatory answers, tags
 * every copy with a new SyncTransactionLevel, moves them into BasketSurveys and opens the basket
 * welcome page.
 */
using BrivoRia.Shared.Models;
using RenneRio.Helpers;
using RenneRio.Models;
using RenneRio.Services;
using RenneRio.Views.Shared;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneRio.Views.Survey
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BasketSurveyPage : ContentPage, Interface.IBarcodeReceiver
    {
        #region Properties
        /// <summary>
        /// Backing list for the rows on screen; OnAppearing fills it only while it is empty, so
        /// answers survive returning from an answer page.
        /// </summary>
        ObservableCollection<SurveyQuestion> _filteredSurveyQuestions = new ObservableCollection<SurveyQuestion>();
        public ObservableCollection<SurveyQuestion> FilteredBasketSurveyQuestions
        {
            get { return _filteredSurveyQuestions; }
            set
            {
                _filteredSurveyQuestions = value;
                OnPropertyChanged(nameof(FilteredBasketSurveyQuestions));
            }
        }
        /// <summary>
        /// Holds the questions of every basket added so far, passed in by the caller or started
        /// empty, and handed on to the welcome page.
        /// </summary>
        ObservableCollection<SurveyQuestion> _basketSurveys = new ObservableCollection<SurveyQuestion>();
        public ObservableCollection<SurveyQuestion> BasketSurveys
        {
            get { return _basketSurveys; }
            set
            {
                _basketSurveys = value;
                OnPropertyChanged(nameof(BasketSurveys));
            }
        }
        public BrivoRia.Shared.Models.Project _project { get; set; }
        public KeyValuePair<string, string> _personCode { get; set; }
        public ProjectWeek Week { get; set; }
        public SurveyPage SurveyPage { get; set; }
        public SurveyQuestion SurveyQuestion { get; set; }
        /// <summary>
        /// The row last tapped; the barcode handler writes its result into this question.
        /// </summary>
        SurveyQuestion selectedSurveyQuestion;
        /// <summary>
        /// Read on each binding evaluation, so it follows the current language's direction.
        /// </summary>
        public FlowDirection rightToLeft
        {
            get
            {
                return LanguageManager.Instance.IsRightToLeft() ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            }
        }
        string _progressText = "";
        public string ProgressText
        {
            get { return _progressText; }
            set
            {
                _progressText = value;
                OnPropertyChanged(nameof(ProgressText));
            }
        }
        #endregion
        #region Constructors
        /// <summary>
        /// BasketSurveys is set before InitializeComponent and BindingContext so bindings see a
        /// non-null collection from the start.
        /// </summary>
        public BasketSurveyPage(SurveyQuestion surveyQuestion , Project project, KeyValuePair<string, string> personCode, ProjectWeek week, SurveyPage sp, ObservableCollection<SurveyQuestion> basketSurvey = null)
        {
            _project = project;
            _personCode = personCode;
            Week = week;
            SurveyQuestion = surveyQuestion;
            SurveyPage = sp;
            if (basketSurvey == null) BasketSurveys = new ObservableCollection<SurveyQuestion>();
            else BasketSurveys = basketSurvey;
            InitializeComponent();
            BindingContext = this;
        }
        #endregion
        #region Methods
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Barcode answers reach this page while it is shown, as they reach SurveyPage.
            BarcodeConnector.Instance.CurrentSurveyPage = this;
            // Subscribed on each appearance and removed in OnDisappearing, so the handler is
            // attached only while the page is visible.
            BarcodeConnector.Instance.BarcodeResult += BarcodePage_BarcodeResult;
            // An empty list means the page is new or the previous basket was just moved out by
            // InsertSurveyToBasket, so a fresh set of copies is built.
            if (FilteredBasketSurveyQuestions.Count == 0)
            {
                foreach (SurveyQuestion sq in SurveyPage.ViewModel.SurveyQuestions)
                {
                    if (sq.Question.IsBasketQuestion)
                    {
                        if (BasketSurveys != null)
                        {
                            // NewQuestion gives a separate copy, so answers here do not overwrite
                            // the parent survey's own question objects.
                            FilteredBasketSurveyQuestions.Add(sq.NewQuestion());
                        }
                    }
                }
                foreach (SurveyQuestion sq in FilteredBasketSurveyQuestions)
                {
                    // Each copy gets the basket list as its root list, so it works within this
                    // basket's questions rather than the full survey.
                    sq.RootSqList = FilteredBasketSurveyQuestions;
                }
            }
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            BarcodeConnector.Instance.BarcodeResult -= BarcodePage_BarcodeResult;
        }
        /// <summary>
        /// The basket's barcode question that was opened takes the code; "NOBARCODE" records a
        /// product without a barcode (DecimalValue 0), as on SurveyPage.
        /// </summary>
        public async void BarcodePage_BarcodeResult(object sender, string e)
        {
            // Taken into a local so the checks and writes below use one question even if another
            // row is tapped meanwhile.
            SurveyQuestion q = selectedSurveyQuestion;
            // Results arriving while no barcode question is selected are dropped.
            if (q == null || (q.Question.Type != QuestionType.Barcode && q.Question.Type != QuestionType.BarcodeNoCameraOption))
                return;
            q.Answer.Text = e;
            q.IsAnswered = true;
            if (e == "NOBARCODE")
            {
                q.Answer.DecimalValue = 0;
                await DisplayAlert(information, surveyPage_noBarcodeInfo, ok);
            }
        }
        /// <summary>
        /// Handles a tap on a row: checks answer order when the project requires it, then opens the
        /// answer page for the question's type.
        /// </summary>
        async void QuestionSelectedEvent(object sender, SelectedItemChangedEventArgs e)
        {
            // Setting SelectedItem to null below raises this event again with a null item, which
            // stops here.
            if (e.SelectedItem == null)
                return;
            var selectedQuestion = (SurveyQuestion)e.SelectedItem;
            selectedSurveyQuestion = selectedQuestion;
            if (selectedQuestion != null)
            {
                // Order is enforced only for mandatory, unanswered questions when the project
                // demands ordered answers; answered or optional rows always open.
                if (selectedQuestion.Question.IsMandatory && _project.MustAnswerWithOrder && !selectedQuestion.IsAnswered)
                {

                    // Example: questions with orders 1 and 2 are answered and order 3 is hidden,
                    // so the next displayed mandatory one after 2 might be 4; tapping order 5 then
                    // shows the alert.
                    var selectedQuestionOrder = selectedQuestion.Question.Order;

                    // Find the last answered question
                    var lastAnsweredQuestion = FilteredBasketSurveyQuestions
                        .Where(s => s.IsAnswered)
                        .OrderByDescending(s => s.Question.Order)
                        .FirstOrDefault();

                    // Get the order of the most recently answered question, if any
                    var lastAnsweredOrder = lastAnsweredQuestion?.Question.Order ?? 0;

                    // Find the next mandatory question after the last answered question
                    var nextMandatoryQuestionOrder = FilteredBasketSurveyQuestions
                        .Where(sq => sq.ShouldDisplay)
                        .OrderBy(sq => sq.Question.Order)
                        .FirstOrDefault(sq => sq.Question.Order > lastAnsweredOrder && sq.Question.IsMandatory)?.Question.Order ?? selectedQuestion.Question.Order;

                    // When no displayed mandatory question lies beyond the last answered one, the
                    // fallback above equals the selected order and this check passes.
                    if (selectedQuestion.Question.Order != nextMandatoryQuestionOrder)
                    {
                        await DisplayAlert(information, surveyPage_orderQuestion, ok);
                        ((ListView)sender).SelectedItem = null;
                        return;
                    }
                }

                // IsBusy stays true while the answer page is being pushed and is cleared after the
                // push returns.
                IsBusy = true;
                switch (selectedQuestion.Question.Type)
                {
                    case QuestionType.Radiobutton:
                    case QuestionType.Rating:
                    case QuestionType.NestedRating:
                    case QuestionType.NPS:
                    case QuestionType.ValidatedSingle:
                    case QuestionType.ImageQuestion:
                    case QuestionType.EndOfGroup:
                    case QuestionType.Dropdown:
                    case QuestionType.Empty:
                        // These single-choice types get SurveyPage's next-question callback;
                        // checkbox and rotation types below get its display-condition update
                        // instead.
                        await Navigation.PushAsync(new SelectQuestionPage(selectedQuestion, _project, SurveyPage.NextQuestionCallback));
                        break;
                    case QuestionType.Checkbox:
                    case QuestionType.RotationOrder:
                        await Navigation.PushAsync(new SelectQuestionPage(selectedQuestion, _project, SurveyPage.UpdateDisplayConditions));
                        break;
                    case QuestionType.Date:
                    case QuestionType.Time:
                    case QuestionType.DateTime:
                        // Pushed on the application's main page navigation rather than this
                        // page's, and given the project week to work with.
                        await Xamarin.Forms.Application.Current.MainPage.Navigation.PushAsync(new DateTimeAnswerPage(selectedQuestion, Week.Week, _project.DisplaysTimeInProject));
                        break;
                    case QuestionType.Text:
                        await Navigation.PushAsync(new TextAnswerPage(selectedQuestion));
                        break;
                    case QuestionType.Quantity:
                    case QuestionType.Price:
                        await Navigation.PushAsync(new DecimalAnswerPage(selectedQuestion));
                        break;
                    case QuestionType.Product:
                    case QuestionType.Linkset:
                    case QuestionType.ProductList:
                        // Product-style questions open modally.
                        await Navigation.PushModalAsync(new ProductSelectionPage(selectedQuestion));
                        break;
                    case QuestionType.Barcode:
                        var barcodePage = new QuestionBarcodeSelectionPage(_project, false);
                        // Both barcode variants open the same popup; its result reaches
                        // BarcodePage_BarcodeResult through BarcodeConnector, not through this
                        // call.
                        await Navigation.PushPopupAsync(barcodePage);
                        break;
                    case QuestionType.BarcodeNoCameraOption:
                        var barcode = new QuestionBarcodeSelectionPage(_project, false);
                        await Navigation.PushPopupAsync(barcode);
                        break;
                    case QuestionType.Photo:
                        // Only the Photo type offers the no-photo choice; the chosen text,
                        // including cancel, is handed to SurveyPage.PhotoSelection.
                        string result = await DisplayActionSheet(choosePhoto, cancel, null, chooseLibrary, takePhoto , noPhoto);
                        await SurveyPage.PhotoSelection(result, selectedQuestion);
                        break;
                    case QuestionType.PhotoNoUserInput:
                        string resultPhoto = await DisplayActionSheet(choosePhoto, cancel, null, chooseLibrary, takePhoto);
                        await SurveyPage.PhotoSelection(resultPhoto, selectedQuestion);
                        break;
                    case QuestionType.Range:
                    case QuestionType.Rank:
                        await Navigation.PushAsync(new ShopSelectionPage(selectedQuestion, _project, SurveyPage.UpdateDisplayConditions));
                        break;
                    case QuestionType.SingleSelectSearch:
                        await Navigation.PushAsync(new SearchSelectionPage(selectedQuestion, _project, SurveyPage.NextQuestionCallback));
                        break;
                    // Types with no case here open nothing.
                    default:
                        break;
                }
                IsBusy = false;
            }

            // Clearing the selection lets the same row be tapped again, since the event fires only
            // when the selection changes.
            var listView = (ListView)sender;
            listView.SelectedItem = null;
        }
        async void AddedBasket(object sender, EventArgs e)
        {
            // The query is lazy, so Count, the loop and First each evaluate it again against the
            // current answers.
            var unAnsweredMandatoryQuestions = FilteredBasketSurveyQuestions.Where(sq => sq.ShouldDisplay && sq.Question.IsMandatory && !sq.IsAnswered);
            if (unAnsweredMandatoryQuestions.Count() > 0)
            {
                foreach (var q in unAnsweredMandatoryQuestions)
                {
                    // Flags every missing mandatory answer, not just the first, so all of them
                    // show an error.
                    q.ShowError = true;
                }

                await DisplayAlert(error, surveyPage_completeQuestionError, ok);
                var first = unAnsweredMandatoryQuestions.First();
                // Scrolls to the first missing answer in list order.
                ListView.ScrollTo(first, ScrollToPosition.Center, true);
                return;
            }
            // Insert must come before navigation so the welcome page receives the collection with
            // this basket included.
            InsertSurveyToBasket();
            GoBack(null, null);
        }
        async void GoBack(object sender, EventArgs e)
        {
            // Pushes a new welcome page carrying the updated basket collection and the same
            // project, person, week and survey page.
            await Navigation.PushAsync(new BasketSurveyWelcomePage(BasketSurveys, SurveyQuestion, _project, _personCode, Week, SurveyPage));
        }
        /// <summary>
        /// Moves the answered copies into BasketSurveys as one basket, tagged with a level one
        /// above the highest used so far.
        /// </summary>
        public void InsertSurveyToBasket()
        {
            // Takes the highest SyncTransactionLevel already in BasketSurveys; with no baskets
            // yet, FirstOrDefault gives null.
            int? GlobalLevel = BasketSurveys.Select(a => a.Answer.SyncTransactionLevel).OrderByDescending(o => o.Value).FirstOrDefault();
            // Example: an empty collection gives null, so this basket gets 1; existing levels 1, 1
            // and 2 give 3.
            if (GlobalLevel == null || GlobalLevel == 0) GlobalLevel = 1;
            else GlobalLevel = GlobalLevel + 1;
            foreach (var question in FilteredBasketSurveyQuestions)
            {
                question.Answer.SyncTransactionLevel = GlobalLevel;
                // The same question objects are added, not copies, so their answers travel with
                // them into BasketSurveys.
                BasketSurveys.Add(question);
            }
            // Emptying the list makes the next OnAppearing build a new set of copies for another
            // basket.
            FilteredBasketSurveyQuestions.Clear();
        }

        /// <summary>
        /// Runs the same mandatory-answer check as AddedBasket but adds nothing and does not
        /// navigate.
        /// </summary>
        public async void ControlAnswered()
        {

            var unAnsweredMandatoryQuestions = FilteredBasketSurveyQuestions.Where(sq => sq.ShouldDisplay && sq.Question.IsMandatory && !sq.IsAnswered);

            if (unAnsweredMandatoryQuestions.Count() > 0)
            {

                foreach (var q in unAnsweredMandatoryQuestions)
                {
                    q.ShowError = true;
                }

                await DisplayAlert(error, surveyPage_completeQuestionError, ok);
                var first = unAnsweredMandatoryQuestions.First();
                ListView.ScrollTo(first, ScrollToPosition.Center, true);
                return;
            }
        }
        #endregion
        /// <summary>
        /// Localized texts are read each time they are bound, and a missing key gives an empty
        /// string; the welcome text fills {PERSON_NAME} from the parent survey's person code value.
        /// </summary>
        public string survey_label_welcome { get => LanguageManager.Instance.GetValue("survey_label_welcome")?.Replace("{PERSON_NAME}", SurveyPage.ViewModel.PersonCode.Value) ?? ""; }
        public string survey_toolbaritem_signOut { get => LanguageManager.Instance.GetValue("survey_toolbaritem_signOut") ?? ""; }
        public string survey_label_question { get => LanguageManager.Instance.GetValue("survey_label_question") ?? ""; }
        public string survey_button_continue { get => LanguageManager.Instance.GetValue("survey_button_continue") ?? ""; }
        public string information { get => LanguageManager.Instance.GetValue("information") ?? ""; }
        public string error { get => LanguageManager.Instance.GetValue("error") ?? ""; }
        public string ok { get => LanguageManager.Instance.GetValue("ok") ?? ""; }
        public string chooseLibrary { get => LanguageManager.Instance.GetValue("chooseLibrary") ?? ""; }
        public string takePhoto { get => LanguageManager.Instance.GetValue("takePhoto") ?? ""; }
        public string choosePhoto { get => LanguageManager.Instance.GetValue("choosePhoto") ?? ""; }
        public string noPhoto { get => LanguageManager.Instance.GetValue("noPhoto") ?? ""; }
        public string cancel { get => LanguageManager.Instance.GetValue("cancel") ?? ""; }
        public string surveyPage_orderQuestion { get => LanguageManager.Instance.GetValue("surveyPage_orderQuestion") ?? ""; }
        public string surveyPage_noBarcodeInfo { get => LanguageManager.Instance.GetValue("surveyPage_noBarcodeInfo") ?? ""; }
        public string surveyPage_noBarcode { get => LanguageManager.Instance.GetValue("surveyPage_noBarcode") ?? ""; }
        public string surveyPage_completeQuestionError { get => LanguageManager.Instance.GetValue("surveyPage_completeQuestionError") ?? ""; }
        public string surveyPage_noCamera { get => LanguageManager.Instance.GetValue("surveyPage_noCamera") ?? ""; }
        public string surveyPage_noProperty { get => LanguageManager.Instance.GetValue("surveyPage_noProperty") ?? ""; }
        public string surveyPage_progressText { get => LanguageManager.Instance.GetValue("surveyPage_progressText") ?? ""; }
        public string surveyPage_consumptionSuccess { get => LanguageManager.Instance.GetValue("surveyPage_consumptionSuccess") ?? ""; }
        public string surveyPage_InternetError { get => LanguageManager.Instance.GetValue("surveyPage_InternetError") ?? ""; }
        public string added { get => LanguageManager.Instance.GetValue("added") ?? ""; }
        public string not_added { get => LanguageManager.Instance.GetValue("not_added") ?? ""; }
        public string basketSurveyPage_labelWarning { get => LanguageManager.Instance.GetValue("basketSurveyPage_labelWarning") ?? ""; }
    }
}
