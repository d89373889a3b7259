/*
 * Drives a survey screen. It lists questions from SurveyPageViewModel, and a tapped question opens
 * an answer page picked by its question type, with callbacks that refresh which questions are
 * shown. Barcode scans arrive through BarcodeConnector's BarcodeResult event, which the page
 * handles only while it is visible; a scanned code is looked up with a ProductQuery post and fills
 * a later product question. Photo answers are picked or taken, then saved online or offline.
 * Finishing checks the visible mandatory questions, then pushes a summary page that is given this
 * page; SurveyDone or WeeklySurveyDone later unwinds the navigation stack.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using ZXing.Net.Mobile.Forms;
using BrivoRia.Models;
using RenneRio.Helpers;
using RenneRio.Models;
using RenneRio.Services;
using RenneRio.Views.Shared;
using Acr.UserDialogs;
using BrivoRia.Shared.Models;
using BrivoRia.Shared.Models.Requests;
using RenneRio.ViewModels;
using Newtonsoft.Json;
using Plugin.Connectivity;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing;
using System.Collections.ObjectModel;
using Rg.Plugins.Popup.Extensions;
using System.Resources;
using RenneRio.Views.Survey;

namespace RenneRio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SurveyPage : ContentPage, Interface.IBarcodeReceiver
    {
        /// <summary>
        /// Passed to every child answer page, and used for the answer-order rule
        /// (MustAnswerWithOrder), product lookups and photo saving.
        /// </summary>
        private Project _project;
        private Models.Survey _survey { get; set; }
        /// <summary>
        /// Computed from the language manager on each read.
        /// </summary>
        public FlowDirection rightToLeft
        {
            get
            {
                return LanguageManager.Instance.IsRightToLeft() ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            }
        }
        /// <summary>
        /// The row tapped last. The barcode handler uses it to find the question that gets the
        /// scan, and uses its Order to find the later question that gets the product.
        /// </summary>
        public SurveyQuestion selectedSurveyQuestion { get; set; }
        public SurveyPageViewModel ViewModel { get; set; }

        /// <summary>
        /// The constructor overwrites this initializer with its argument, so it is null when the
        /// caller omits basketSurveyQuestions.
        /// </summary>
        public ObservableCollection<SurveyQuestion> BasketSurveyQuestions { get; set; } = new ObservableCollection<SurveyQuestion>();
        public WeeklySurvey LastWeeklySurvey { get; set; } = new WeeklySurvey();
        public WeeklyAnswer LastWeeklyAnswer { get; set; } = new WeeklyAnswer();
        public SurveyPage(Project project, KeyValuePair<string, string> personCode, ProjectWeek week, ObservableCollection<SurveyQuestion> basketSurveyQuestions = null, ObservableCollection<SurveyQuestion> CallBackQuestions = null)
        {
            _project = project;
            // The view model receives the callback questions and holds the question list, the week
            // and the localized texts used throughout this page.
            ViewModel = new SurveyPageViewModel(project, personCode, week, CallBackQuestions);
            BasketSurveyQuestions = basketSurveyQuestions;
            _survey = new Models.Survey();
            // Registers this page as the scan receiver before the XAML loads; OnAppearing
            // registers it again.
            BarcodeConnector.Instance.CurrentSurveyPage = this;
            BindingContext = ViewModel;
            InitializeComponent();
        }

        /// <summary>
        /// When called while the summary page pushed by FinishClicked is on top, the three pops
        /// remove the summary page, this page and the page below it.
        /// </summary>
        public async Task SurveyDone()
        {
            try
            {
                // Clears the redirect marker, whereas WeeklySurveyDone sets it.
                Settings.RedirectToSurveyPage = null;
                ViewModel.Week.IsAnswered = true;
                ViewModel.Week.ConsumedAnyGoods = true;
                await Navigation.PopAsync();
                await Navigation.PopAsync();
                await Navigation.PopAsync();
            }
            catch (Exception)
            {
                throw;
            }

        }
        public async Task CloseAction()
        {
            await Navigation.PopAsync();
        }

        /// <summary>
        /// Runs on first show and each time a pushed page is popped back to this one.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Resets the basket nesting counter each time the survey list comes back into view.
            Settings.BasketSurveyLevelControl = 0;
            // Paired with the unsubscribe in OnDisappearing, so a scan reaches this handler only
            // while this page is showing; without it, each return to the page would add another
            // subscription.
            BarcodeConnector.Instance.BarcodeResult += BarcodePage_BarcodeResult;
            BarcodeConnector.Instance.CurrentSurveyPage = this; // again after a basket page had the scans
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            BarcodeConnector.Instance.BarcodeResult -= BarcodePage_BarcodeResult;
        }
        /// <summary>
        /// Clears the stored family code, person codes and project lists, then makes a fresh
        /// navigation root at the login page, which drops the whole current stack.
        /// </summary>
        void Logout_Clicked(object sender, EventArgs e)
        {
            Settings.FamilyCode = string.Empty;
            Settings.FamilyCode = string.Empty;
            Settings.PersonCodes = new Dictionary<string, string>();
            Settings.AllProjects = new List<Project>();
            Settings.UserProjects = new List<Project>();

            Application.Current.MainPage = new NavigationPage(new UserLoginPage());
        }

        /// <summary>
        /// Re-evaluates the whole question list through the view model, whichever question is
        /// passed, so its signature fits the completion callback the answer pages take.
        /// </summary>
        public void UpdateDisplayConditions(SurveyQuestion sq)
        {
            ViewModel.UpdateSurveyQuestions();
        }

        /// <summary>
        /// Called by a choice page after an answer. It refreshes visibility, then follows the child
        /// question linked to the chosen option. Because it passes itself on as the callback,
        /// chained sub-questions open one after another until an answer has no child.
        /// </summary>
        public async void NextQuestionCallback(SurveyQuestion sq)
        {
            UpdateDisplayConditions(sq);
            // Dereferences Answer.Choice, so a choice is expected to be set when this runs.
            SurveyQuestion nextQuestion = sq.Children.FirstOrDefault(q => q.Question.ChildAnswerId == sq.Answer.Choice.Id);
            // No child for this option means the chain ends here, and the parent question counts
            // as answered.
            if (nextQuestion == null)
            {
                sq.IsAnswered = true;
                return;
            }
            // True when the child is MultiChoice, MultiList, Picker, SingleChoice or Images; any
            // other child type opens nothing from here.
            if (!(nextQuestion.Question.Type != QuestionType.MultiChoice && nextQuestion.Question.Type != QuestionType.MultiList && nextQuestion.Question.Type != QuestionType.Picker && nextQuestion.Question.Type != QuestionType.SingleChoice) || nextQuestion.Question.Type == QuestionType.Images)
            {
                await Navigation.PushAsync(new SelectQuestionPage(nextQuestion, _project, NextQuestionCallback));
            }
        }

        /// <summary>
        /// Enforces the answer order for mandatory questions, then opens the answer page for the
        /// tapped question's type.
        /// </summary>
        private async void QuestionSelectedEvent(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem == null)
                return;
            SurveyQuestion item = (SurveyQuestion)e.SelectedItem;
            selectedSurveyQuestion = item;
            if (item != null)
            {
                if (item.Question.IsMandatory && (_project.MustAnswerWithOrder))
                {
                    if (!item.IsAnswered)
                    {
                        int selectedQuestionOrder = item.Question.Order;
                        // Highest Order among answered questions, or 0 when none are answered.
                        int lastAnsweredOrder = ViewModel.SurveyQuestions.Where(s => s.IsAnswered).OrderByDescending(s => s.Question.Order).FirstOrDefault()?.Question.Order ?? 0;
                        // If a visible question before the last answered one is still open, only
                        // the earliest such question may be opened. For example, with orders 1, 2
                        // and 5 answered and 3 and 4 open, tapping 4 shows an alert naming
                        // question 3.
                        if (ViewModel.FilteredSurveyQuestions.Any(i => !i.IsAnswered && i.Question.Order < lastAnsweredOrder))
                        {
                            List<SurveyQuestion> controlMandatory = ViewModel.FilteredSurveyQuestions.Where(i => !i.IsAnswered && i.Question.Order < lastAnsweredOrder).ToList();
                            if (controlMandatory != null && controlMandatory.Count != 0 && item.Question.Order != controlMandatory.OrderBy(i => i.Question.Order).FirstOrDefault().Question.Order)
                            {
                                await DisplayAlert(ViewModel.information, controlMandatory.OrderBy(i => i.Question.Order).FirstOrDefault().Question.Title + " " + ViewModel.questionMustFill, ViewModel.ok);
                                ((ListView)sender).SelectedItem = null;
                                return;
                            }
                        }
                        else
                        {
                            // Otherwise the tap must be on the next displayed mandatory question
                            // after the last answer. With 5 answered and mandatory 6 and 8
                            // displayed, tapping 8 finds 6 and is refused; with no later mandatory
                            // question, the item's own Order is used and the tap is allowed.
                            int nextMandatoryQuestionOrder = ViewModel.SurveyQuestions.Where(sq => sq.ShouldDisplay).OrderBy(sq => sq.Question.Order).FirstOrDefault(sq => sq.Question.Order > (lastAnsweredOrder) && sq.Question.IsMandatory)?.Question.Order ?? item.Question.Order;
                            if (item.Question.Order != nextMandatoryQuestionOrder)
                            {
                                await DisplayAlert(ViewModel.information, ViewModel.surveyPage_orderQuestion, ViewModel.ok);
                                ((ListView)sender).SelectedItem = null;
                                return;
                            }
                        }
                    }
                }

                // Sets the page's own busy flag, not the view model's.
                IsBusy = true;
                #region Next Survey Page Redirection
                try
                {
                    // Choice-style types chain through NextQuestionCallback, while slider, NPS and
                    // location pages only refresh visibility; text, number, date, camera and
                    // product pages get no callback from here.
                    switch (item.Question.Type)
                    {
                        case QuestionType.Picker:
                        case QuestionType.MultiList:
                        case QuestionType.SingleChoice:
                        case QuestionType.MultiChoice:
                        case QuestionType.CallBackList:
                        case QuestionType.RadioButton:
                        case QuestionType.BinaryList:
                        case QuestionType.Switch:
                        case QuestionType.NPSList:
                        case QuestionType.Images:

                            await Navigation.PushAsync(new SelectQuestionPage(item, _project, NextQuestionCallback));

                            break;
                        case QuestionType.Slider:
                        case QuestionType.NPS:
                            await Navigation.PushAsync(new SelectQuestionPage(item, _project, UpdateDisplayConditions));
                            break;
                        case QuestionType.Date:
                        case QuestionType.DateTime:
                        case QuestionType.Time:
                            // Pushed on the application main page's navigation rather than on this
                            // page's own.
                            await Application.Current.MainPage.Navigation.PushAsync(new DateTimeAnswerPage(item, ViewModel.Week.Week, _project.DisplaysTimeInProject));
                            break;
                        case QuestionType.Text:
                            await Navigation.PushAsync(new TextAnswerPage(item));
                            break;
                        case QuestionType.Decimal:
                        case QuestionType.Integer:
                        case QuestionType.DecimalList:
                        case QuestionType.Number:
                            await Navigation.PushAsync(new DecimalAnswerPage(item));
                            break;
                        // The popup only starts the scan; the result comes back later through
                        // BarcodeResult to BarcodePage_BarcodeResult, which relies on
                        // selectedSurveyQuestion set above.
                        case QuestionType.Barcode:
                            QuestionBarcodeSelectionPage barcodePage = new QuestionBarcodeSelectionPage(_project, false);
                            await Navigation.PushPopupAsync(barcodePage);
                            break;
                        case QuestionType.CallBackBarcode:
                            QuestionBarcodeSelectionPage barcode = new QuestionBarcodeSelectionPage(_project, false);
                            await Navigation.PushPopupAsync(barcode);
                            break;
                        case QuestionType.Photo:
                            // Photo offers a no-photo choice that answers without an image;
                            // OnlyPhoto below leaves that choice out.
                            string result = await DisplayActionSheet(ViewModel.choosePhoto, ViewModel.cancel, null, ViewModel.chooseLibrary, ViewModel.takePhoto, ViewModel.noPhoto);
                            await PhotoSelection(result, item);
                            break;
                        case QuestionType.OnlyPhoto:
                            string resultPhoto = await DisplayActionSheet(ViewModel.choosePhoto, ViewModel.cancel, null, ViewModel.chooseLibrary, ViewModel.takePhoto);
                            await PhotoSelection(resultPhoto, item);
                            break;
                        case QuestionType.Camera:
                            await Navigation.PushAsync(new SurveyCameraPage(item, _project, ViewModel._personCode));
                            break;
                        case QuestionType.Localization:
                        case QuestionType.ShopLocalization:
                            await Navigation.PushAsync(new ShopSelectionPage(item, _project, UpdateDisplayConditions));
                            break;
                        case QuestionType.BasketSurvey:
                            ObservableCollection<SurveyQuestion> BasketSurveys = new ObservableCollection<SurveyQuestion>();
                            // The basket page gets this page and a new empty collection for its
                            // questions.
                            await Navigation.PushAsync(new BasketSurveyPage(item, _project, ViewModel._personCode, ViewModel.Week, this, BasketSurveys));
                            break;
                        case QuestionType.ProductSearch:
                        case QuestionType.GroupSearch:
                            await Navigation.PushAsync(new SearchSelectionPage(item, _project, NextQuestionCallback));
                            break;
                        case QuestionType.ProductSelection:
                        case QuestionType.MultipleProductSelection:
                        case QuestionType.GroupSelection:
                            await Navigation.PushModalAsync(new ProductSelectionPage(item));
                            break;
                    }
                }
                catch (Exception ex)
                {
                    Debug.WriteLine(ex.Message);
                    throw;
                }

                #endregion
            }
            // Reached once the push call returns, then the selection is cleared so tapping the
            // same row raises ItemSelected again.
            IsBusy = false;
            var listView = (ListView)sender;
            listView.SelectedItem = null;
        }

        /// <summary>
        /// Expects selectedSurveyQuestion to be a Barcode or CallBackBarcode question in the list,
        /// because First throws when nothing matches. The scanned text is stored and the question
        /// is marked answered before anything is looked up.
        /// </summary>
        public async void BarcodePage_BarcodeResult(object sender, string e)
        {
            SurveyQuestion q = ViewModel.SurveyQuestions.First(sq => (sq.Question.Type == QuestionType.Barcode || sq.Question.Type == QuestionType.CallBackBarcode) && sq == selectedSurveyQuestion);
            q.Answer.Text = e;
            q.IsAnswered = true;

            // NOBARCODE is handled as a sentinel: DecimalValue 0 records that no code was given,
            // and the next product-type question is reset so it must be answered by hand.
            if (e == "NOBARCODE")
            {
                q.Answer.DecimalValue = 0;

                // Takes the first ProductSelection, Picker, SingleChoice or
                // MultipleProductSelection question in list order whose Order is above the barcode
                // question's Order.
                SurveyQuestion question = ViewModel.SurveyQuestions.First(sq => (sq.Question.Type == QuestionType.ProductSelection || sq.Question.Type == QuestionType.Picker || sq.Question.Type == QuestionType.SingleChoice || sq.Question.Type == QuestionType.MultipleProductSelection) && sq.Question.Order > selectedSurveyQuestion.Question.Order);
                question.Answer.Text = null;
                question.IsAnswered = false;
                ViewModel.UpdateSurveyQuestions();
                await DisplayAlert(ViewModel.information, ViewModel.surveyPage_noBarcodeInfo, ViewModel.ok);
                return;
            }

            try
            {
                try
                {
                    IsBusy = true;
                    // The request body is the JSON form of the barcode and the project id.
                    var req = JsonConvert.SerializeObject(new FindProductRequest
                    {
                        Barcode = e,
                        ProjectId = _project.Id,
                    });

                    var res = await ServiceHelper.CmosHttpPost("ProductQuery", req);
                    var product = JsonConvert.DeserializeObject<BrivoRia.Models.Product>(res);


                    // A product is accepted only when it belongs to the current project. It then
                    // fills the following product question, and DecimalValue 1 marks the barcode
                    // as matched.
                    if (product != null && _project.Id == product.Project.Id)
                    {
                        SurveyQuestion question = ViewModel.SurveyQuestions.First(sq => (sq.Question.Type == QuestionType.ProductSelection || sq.Question.Type == QuestionType.Picker || sq.Question.Type == QuestionType.SingleChoice || sq.Question.Type == QuestionType.MultipleProductSelection) && sq.Question.Order > selectedSurveyQuestion.Question.Order);
                        question.Answer.Text = product.Description;
                        question.IsAnswered = true;

                        q.Answer.DecimalValue = 1;
                    }
                    else
                    {
                        // On a miss the barcode question keeps the scanned text and stays
                        // answered, while the product question is left unchanged.
                        await DisplayAlert(ViewModel.error, ViewModel.surveyPage_noBarcode, ViewModel.ok);
                    }
                }
                catch (Exception)
                {
                    // A failed post or parse, or no later product question for First to find, all
                    // end in the same not-found alert.
                    await DisplayAlert(ViewModel.error, ViewModel.surveyPage_noBarcode, ViewModel.ok);
                }
            }
            finally
            {
                IsBusy = false;
            }

            // Refreshes visibility after both a match and a miss.
            ViewModel.UpdateSurveyQuestions();
        }

        private async void FinishClicked(object sender, System.EventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                IsBusy = true;
            });

            // A deferred query, so Count, the loop and First each evaluate it again; setting
            // ShowError does not change the result. Basket questions and hidden questions are not
            // required here.
            var unAnsweredMandatoryQuestions =
                        ViewModel.SurveyQuestions.Where(
                            sq =>
                                sq.ShouldDisplay &&
                                sq.Question.IsMandatory &&
                                !sq.IsAnswered && !sq.Question.IsBasketQuestion);

            if (unAnsweredMandatoryQuestions.Count() > 0)
            {
                foreach (var q in unAnsweredMandatoryQuestions)
                {
                    q.ShowError = true;
                }

                await DisplayAlert(ViewModel.error, ViewModel.surveyPage_completeQuestionError, ViewModel.ok);

                var first = unAnsweredMandatoryQuestions.First();
                // Scrolls so the first missing mandatory question is centered in the list.
                ListView.ScrollTo(first, ScrollToPosition.Center, true);
                IsBusy = false;
                return;
            }

            // Collects the answers of every question, shown or hidden, for the summary.
            var survey = new BrivoRia.Shared.Models.Survey
            {
                Answers = ViewModel.SurveyQuestions.Select(a => a.Answer).ToList(),
                Week = ViewModel.Week.Week,
                PersonCode = ViewModel.PersonCode.Key,
                Project = _project
            };

            // The summary page is given this page along with the assembled survey.
            SurveySummaryPage surveySummaryPage = new SurveySummaryPage(survey, this);

            await Navigation.PushAsync(surveySummaryPage);
            IsBusy = false;

        }

        /// <summary>
        /// Matches the action sheet's result against the localized button labels; cancel, or any
        /// other value, matches none and changes nothing.
        /// </summary>
        public async Task PhotoSelection(string result, SurveyQuestion item)
        {
            if (result == ViewModel.noPhoto)
            {
                // No photo counts as an answer and leaves Answer.Text unchanged.
                item.IsAnswered = true;
            }
            else if (result == ViewModel.chooseLibrary)
            {
                await SelectPhoto(item);
            }
            else if (result == ViewModel.takePhoto)
            {
                await TakePhoto(item);
            }
        }


        /// <summary>
        /// Returns quietly when the capture gives no file. The question is answered only when
        /// saving returns a non-empty string, which becomes Answer.Text. Exceptions are shown as an
        /// alert, and the busy flag is cleared on every path.
        /// </summary>
        private async Task TakePhoto(SurveyQuestion item)
        {
            try
            {
                if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                {
                    await DisplayAlert(ViewModel.surveyPage_noCamera, ViewModel.surveyPage_noCamera, ViewModel.ok);
                    return;
                }

                var file = await App.TakePhoto();
                if (file == null)
                    return;

                ViewModel.IsBusy = true;
                ViewModel.ProgressText = ViewModel.surveyPage_progressText;

                var result = await SavePhoto(item, file);

                if (string.IsNullOrEmpty(result))
                {
                    ViewModel.IsBusy = false;
                    return;
                }

                item.IsAnswered = true;
                item.Answer.Text = result;
            }
            catch (Exception ex)
            {
                await DisplayAlert(ViewModel.error, ex.Message, ViewModel.ok);
            }

            ViewModel.IsBusy = false;
        }

        /// <summary>
        /// Same flow as TakePhoto, but it picks an image from the library instead of the camera.
        /// </summary>
        private async Task SelectPhoto(SurveyQuestion item)
        {
            try
            {
                if (!CrossMedia.Current.IsPickPhotoSupported)
                {
                    await DisplayAlert(ViewModel.error, ViewModel.surveyPage_noProperty, ViewModel.ok);
                    return;
                }

                var file = await App.PickPhoto();
                if (file == null)
                    return;

                ViewModel.IsBusy = true;
                ViewModel.ProgressText = ViewModel.surveyPage_progressText;

                var result = await SavePhoto(item, file);

                if (string.IsNullOrEmpty(result))
                {
                    ViewModel.IsBusy = false;
                    return;
                }

                item.IsAnswered = true;
                item.Answer.Text = result;
            }
            catch (Exception ex)
            {
                await DisplayAlert(ViewModel.error, ex.Message, ViewModel.ok);
            }

            ViewModel.IsBusy = false;
        }

        /// <summary>
        /// Uploads when connected, saves locally when offline mode is enabled, and otherwise
        /// returns an empty string, which the callers treat as not saved and leave unanswered.
        /// </summary>
        private async Task<string> SavePhoto(SurveyQuestion item, MediaFile file)
        {
            SurveyServices surveyServices = new SurveyServices();

            if (CrossConnectivity.Current.IsConnected)
            {
                return await surveyServices.SaveSurveyImageAsync(ViewModel.PersonCode.Key, _project.Id, file);
            }
            else if (Settings.WorksOffline)
            {
                return await surveyServices.SaveSurveyImageOffline(ViewModel.PersonCode.Key, _project.Id, file);
            }

            return string.Empty;
        }

        /// <summary>
        /// Makes a fresh navigation root at the main page, which drops the survey stack.
        /// </summary>
        public void GoBack(object sender, EventArgs e)
        {
            Application.Current.MainPage = new NavigationPage(new MainPage());
        }

        /// <summary>
        /// Sets the redirect marker to 1| followed by the project id (project 42 gives "1|42") and
        /// pops two pages. Unlike SurveyDone, it does not change the week's flags.
        /// </summary>
        public async Task WeeklySurveyDone()
        {
            Settings.RedirectToSurveyPage = $"1|{ViewModel.project.Id}";
            await Navigation.PopAsync();
            await Navigation.PopAsync();
        }
    }
}
