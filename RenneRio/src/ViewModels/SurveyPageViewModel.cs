/*
 * Builds the question list for one person's survey in one project week, decides which questions
 * are shown, and turns the answers back into a Survey or WeeklySurvey. The constructor either
 * adopts a question list handed back from a sub page, or localizes the project's question texts
 * and runs Init. For weekly special projects, Init first fetches the stored weekly survey, then
 * wraps each project question in a SurveyQuestion and nests children under their parents.
 * UpdateSurveyQuestions sets ShouldDisplay on each root question, either through IQL display
 * conditions or, for special weekly questions, by comparing current scans with the stored weekly
 * barcode. It then signals FilteredSurveyQuestions so the view re-reads it. GetSurvey walks the
 * same root list to collect answer clones that carry only a slim copy of each question.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using BrivoRia.Shared.Models;
using RenneRio.IQL;
using RenneRio.Models;
using RenneRio.Services;
using Xamarin.Forms;

namespace RenneRio.ViewModels
{
    /// <summary>
    /// SurveyQuestions is the shared root list: every SurveyQuestion built in Init points back to
    /// it through RootSqList, and filtering, display and export all read from it.
    /// </summary>
    public class SurveyPageViewModel : BaseViewModel
    {
        public Project project { get; set; }
        /// <summary>
        /// Public backing field of PersonCode, so writing it directly raises no change
        /// notification. Key is the code passed to the weekly survey service and stored in the
        /// survey; Value is the name put into the welcome text.
        /// </summary>
        public KeyValuePair<string, string> _personCode;

        public string ProgressText
        {
            get => _ProgressText;
            set => SetProperty(ref _ProgressText, value);
        }
        string _ProgressText = "";

        /// <summary>
        /// FilteredSurveyQuestions returns this same instance on every read and only rebuilds its
        /// contents, so a bound view keeps one collection object.
        /// </summary>
        ObservableCollection<SurveyQuestion> _filteredSurveyQuestions = new ObservableCollection<SurveyQuestion>();
        public KeyValuePair<string,string> PersonCode
        {
            get => _personCode;
            set {
                _personCode = value;
                OnPropertyChanged("PersonCode");
            }
        }

        public ProjectWeek Week { get; set; }

        bool _isSpecialSurvey = false;
        /// <summary>
        /// Init sets this to true when a weekly special project has no stored weekly survey for
        /// this person, week and project; otherwise it keeps its false start value.
        /// </summary>
        public bool IsSpecialSurvey
        {
            get => _isSpecialSurvey;
            set
            {
                _isSpecialSurvey = value;
                OnPropertyChanged("IsSpecialSurvey");
            }
        }

        WeeklySurvey _lastweeklySurvey;
        /// <summary>
        /// The stored weekly survey fetched in Init; it is null when none exists or the project is
        /// not a weekly special survey. Its week decides which root questions Init adds, and its
        /// first WeeklyDynamic answer is the barcode UpdateSurveyQuestions compares against.
        /// </summary>
        public WeeklySurvey LastWeeklySurvey
        {
            get => _lastweeklySurvey;
            set
            {
                _lastweeklySurvey = value;
                OnPropertyChanged("LastWeeklySurvey");
            }
        }
        ObservableCollection<SurveyQuestion> _weeklyfilteredSurveyQuestions = new ObservableCollection<SurveyQuestion>();

        /// <summary>
        /// Filled with three localized labels by LoadProductPicker during construction.
        /// </summary>
        public ObservableCollection<string> ProductPicker { get; set; } = new ObservableCollection<string>();

        /// <summary>
        /// Holds root questions; children live in their parent's Children. Being get-only, it can
        /// only be replaced in the constructor, so every RootSqList reference set in Init points at
        /// the live list.
        /// </summary>
        public ObservableCollection<SurveyQuestion> SurveyQuestions { get; } = new ObservableCollection<SurveyQuestion>();

        /// <summary>
        /// Created when there is a need for a callback on a sub page, example: opening barcodescannerpage for basket product and coming back
        /// </summary>
        /// <param name="project">Current project</param>
        /// <param name="personCode">Current person</param>
        /// <param name="week">Week choosen within the project</param>
        /// <param name="CallBackQuestions">Survey questions and answers to retrieve from when coming back</param>
        public SurveyPageViewModel(Project project, KeyValuePair<string, string> personCode, ProjectWeek week, ObservableCollection<SurveyQuestion> CallBackQuestions = null)
        {
            this.project = project;
            PersonCode = personCode;
            Week = week;
            // The picker labels are loaded on both paths, so a view model rebuilt from a callback
            // also has its picker filled.
            LoadProductPicker();
            // Questions handed back from a sub page replace the empty default and are used as they
            // are; neither localizing nor Init runs for them.
            if (CallBackQuestions != null)
            {
                SurveyQuestions = CallBackQuestions;
            }
            else
            {
                // Localizing must come before Init, because Init copies Title, Description and the
                // Choice objects from project.Questions. Init is async void. For a non-weekly
                // project it runs to the end before the constructor returns. For a weekly special
                // project the constructor returns at the service call, and the list fills in
                // later.
                HandleQuestionTexts();
                Init();
            }

        }

        /// <summary>
        /// Adds without clearing, so each extra call appends another three labels.
        /// </summary>
        public void LoadProductPicker()
        {
            ProductPicker.Add(surveyPageViewModel_productPickerOne);
            ProductPicker.Add(surveyPageViewModel_productPickerTwo);
            ProductPicker.Add(surveyPageViewModel_productPickerThree);
        }

        /// <summary>
        /// Callers cannot await this method. A failure in the weekly survey fetch is reported
        /// through an alert inside it.
        /// </summary>
        public async void Init()
        {
            // The fetch has to finish before any question is built, because the root filter below
            // reads LastWeeklySurvey.
            if (project.IsWeeklySpecialSurvey)
            {
                try
                {
                    var weeklySurveyServices = new WeeklySurveyServices();
                    IsBusy = true;
                    LastWeeklySurvey = await weeklySurveyServices.GetWeeklySurveyAsync(PersonCode.Key, Week.Week.Id,project.Id);
                    if(LastWeeklySurvey == null)
                    {
                        IsSpecialSurvey = true;
                    }
                }
                catch (Exception e)
                {
                    // On failure no questions are built and UpdateSurveyQuestions is not called,
                    // so SurveyQuestions stays empty.
                    IsBusy = false;
                    await Application.Current.MainPage.DisplayAlert(error, e.Message, ok);
                    return;
                }
                IsBusy = false;
            }
            // OrderByDescending on a bool puts true first, so every root question comes before any
            // child; each group is then sorted by Order. Example: root A (Order 2), child C (Order
            // 1) and root B (Order 1) come out as B, A, C, so a child's root parent is already in
            // the list when the child is reached.
            var orderedQuestions = project.Questions.OrderByDescending(q => q.Parent == null).ThenBy(q => q.Order).ToList();
            foreach (var question in orderedQuestions)
            {
                // The parent is searched among the roots, then one level down among the roots'
                // children. A parent nested deeper, or one that comes later in the order, is not
                // found.
                var parent = question.Parent == null ? null : SurveyQuestions.FirstOrDefault(q => q.Id == question.Parent.Id);
                if (question.Parent != null && parent == null) 
                    parent = SurveyQuestions.SelectMany(q => q.Children).FirstOrDefault(q => q.Id == question.Parent.Id);
                
                // The Question is a fresh copy with its own Choices list, but the Choice objects,
                // Children and Parent are shared with the project question. Answer.Question points
                // at the project question itself.
                var sq = new SurveyQuestion
                {
                    Id = question.Id,
                    Question = new Question
                    {
                        Choices = new List<Choice>(question.Choices),
                        Title = question.Title,
                        IsMandatory = question.IsMandatory,
                        Description = question.Description,
                        Type = question.Type,
                        Parent = question.Parent,
                        Children = question.Children,
                        ChildAnswerId = question.ChildAnswerId,
                        UnitCode = question.UnitCode,
                        Order = question.Order,
                        Id = question.Id,
                        MaxMultipleSelection = question.MaxMultipleSelection,
                        DisplayCondition = question.DisplayCondition,
                        MultipleDisplayConditions = question.MultipleDisplayConditions,
                        IsBasketQuestion = question.IsBasketQuestion,
                        IsWeeklyQuestion = question.IsWeeklyQuestion,
                        QuestionTransactionLevel = question.QuestionTransactionLevel,
                        GreatherThan = question.GreatherThan,
                        ShuffleCriteria = question.ShuffleCriteria,
                        AnswerControl = question.AnswerControl,
                        IsOrderChoices = question.IsOrderChoices
                    },
                    Answer = new Answer()
                    {
                        Question = question,
                    },
                    IsAnswered = false,
                    Parent = parent
                };

                // A child whose parent was not found, for example because the weekly filter left
                // that parent out, has a null Parent and is handled here like a root question. A
                // child whose parent was found is appended to that parent's Children without any
                // weekly filtering.
                if (sq.Parent == null)
                {
                    if (project.IsWeeklySpecialSurvey)
                    {
                        // Weekly phase: with no stored survey, or one from another week, only
                        // weekly questions are kept. When the stored survey is for this same week,
                        // only the non-weekly ones are kept. Example: stored week id 12 and
                        // current week id 13 keep the weekly questions only.
                        if(LastWeeklySurvey == null || LastWeeklySurvey.Week.Id != Week.Week.Id)
                        {
                            if (sq.Question.IsWeeklyQuestion)
                            {
                                SurveyQuestions.Add(sq);
                            }
                           
                        }
                        else
                        {
                            if (!sq.Question.IsWeeklyQuestion)
                            {
                                SurveyQuestions.Add(sq);
                            }
                           
                        }
                      
                    }
                    else
                    {
                        // Projects without the weekly special flag keep every root question.
                        SurveyQuestions.Add(sq);

                    }
                }
                else
                {
                    // Add only like this if the question has parent (SHOULD BE CALLED AFTER THE QUESTION IS ADDED TO THE SURVEY QUESTIONS)
                    sq.Parent.Children.Add(sq);

                }
                // Set on roots and children alike, so every question can reach the full root list.
                sq.RootSqList = SurveyQuestions;
            }
            // Runs after the loop, so every question and its RootSqList are in place before any
            // display condition is evaluated.
            UpdateSurveyQuestions();
        }

        /// <summary>
        /// Each read clears and refills the shared collection from SurveyQuestions, keeping
        /// questions whose ShouldDisplay is true and that are not basket questions. Only the root
        /// list is scanned, so children are not listed here on their own. The setter ignores its
        /// value.
        /// </summary>
        public ObservableCollection<SurveyQuestion> FilteredSurveyQuestions
        {
            get
            {
                _filteredSurveyQuestions.Clear();
                foreach (var sq in SurveyQuestions.Where(sq => sq.ShouldDisplay && !sq.Question.IsBasketQuestion))
                {
                    _filteredSurveyQuestions.Add(sq);
                }

                return _filteredSurveyQuestions;
            }
            set
            {
            }
        }

        /// <summary>
        /// Sets ShouldDisplay on root questions only; their children are not visited. A question
        /// without a DisplayCondition is always shown, whichever branch runs.
        /// </summary>
        public void UpdateSurveyQuestions()
        {
            try
            {
                var specialQuestions = new List<SurveyQuestion>();
                var barcodes = new List<SurveyQuestion>();
                var ids = new List<string>();

                // If any root question is weekly, plain condition checks apply to all of them and
                // the barcode comparison is skipped.
                if (SurveyQuestions.Any(s => s.Question.IsWeeklyQuestion))
                {
                    foreach (SurveyQuestion sq in SurveyQuestions)
                    {
                        if (string.IsNullOrEmpty(sq.Question.DisplayCondition))
                        {
                            sq.ShouldDisplay = true;
                        }
                        else
                        {
                            // Handle IQL condition
                            CheckIQLCondition(sq);
                        }
                    }
                }
                else
                {
                    // SpecialWeeklyQuestionsId holds one question id, or several joined by '|'.
                    // Example: "4|9" selects the root questions with ids 4 and 9. An id that is
                    // not a number makes Convert.ToInt32 throw, which the catch below turns into
                    // an alert.
                    if (project.SpecialWeeklyQuestionsId != null)
                    {
                        if (project.SpecialWeeklyQuestionsId.IndexOf("|") != -1)
                        {
                            ids = project.SpecialWeeklyQuestionsId.Split('|').ToList();
                            foreach (var specialQuestion in ids)
                            {
                                // Ids are matched only against root questions.
                                var question = SurveyQuestions.Where(a => a.Question.Id == Convert.ToInt32(specialQuestion)).FirstOrDefault();
                                // An id with no matching question is not among the special ones.
                                if (question != null)
                                    specialQuestions.Add(question);
                            }
                            // The WeeklyDynamic questions are the current scans that are compared
                            // with the stored weekly barcode.
                            if (SurveyQuestions.Any(q => q.Question.Type == QuestionType.WeeklyDynamic))
                            {
                                barcodes = SurveyQuestions.Where(q => q.Question.Type == QuestionType.WeeklyDynamic).ToList();
                            }
                        }
                        else
                        {
                            var question = SurveyQuestions.Where(a => a.Question.Id == Convert.ToInt32(project.SpecialWeeklyQuestionsId)).FirstOrDefault();
                            if (question != null)
                                specialQuestions.Add(question);
                            if (SurveyQuestions.Any(q => q.Question.Type == QuestionType.WeeklyDynamic))
                            {
                                barcodes = SurveyQuestions.Where(q => q.Question.Type == QuestionType.WeeklyDynamic).ToList();
                            }
                        }

                        specialQuestions = specialQuestions.OrderBy(a => a.Question.Order).ToList();
                        // Order matters in the ForEach below. When several scans share a special
                        // question's transaction level, each one overwrites ShouldDisplay, so the
                        // last one by Order decides.
                        barcodes = barcodes.OrderBy(a => a.Question.Order).ToList();
                        foreach (SurveyQuestion sq in SurveyQuestions)
                        {
                            if (string.IsNullOrEmpty(sq.Question.DisplayCondition))
                            {
                                sq.ShouldDisplay = true;
                            }
                            else
                            {
                                // For a special question the scans decide; any other conditional
                                // question uses its IQL condition.
                                if (specialQuestions.Any(s => s.Question == sq.Question))
                                {
                                    // The first WeeklyDynamic answer from the stored weekly survey
                                    // is the barcode the current scans are compared to; none when
                                    // there is no stored weekly survey or no such answer.
                                    var lastAnswer = LastWeeklySurvey?.Answers.Where(q => q.Question.Type == QuestionType.WeeklyDynamic).FirstOrDefault();
                                    barcodes.ForEach(s =>
                                    {
                                        // Only scans at the same transaction level count. If none
                                        // match, ShouldDisplay keeps the value it had before this
                                        // call.
                                        if (sq.Question.QuestionTransactionLevel == s.Question.QuestionTransactionLevel)
                                        {
                                            if (s.Answer.Text != null)
                                            {
                                                // When last week's answer is missing or was the
                                                // "NOBARCODE" marker, there is nothing to compare, so
                                                // the normal display condition decides.
                                                if (lastAnswer == null || lastAnswer.Text == "NOBARCODE")
                                                {
                                                    CheckIQLCondition(sq);
                                                }
                                                else
                                                {
                                                    // A barcode equal to the stored one hides the
                                                    // question and a different one shows it, without
                                                    // evaluating its DisplayCondition. Example: stored
                                                    // "A1" with scan "A1" hides the question; scan "B2"
                                                    // shows it.
                                                    if (s.Answer.Text == lastAnswer.Text)
                                                    {
                                                        sq.ShouldDisplay = false;
                                                    }
                                                    else
                                                    {
                                                        sq.ShouldDisplay = true;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // This scan has no text yet, so the normal display
                                                // condition applies.
                                                CheckIQLCondition(sq);
                                            }
                                        }
                                    });
                                }
                                else
                                {
                                    CheckIQLCondition(sq);
                                }
                            }
                        }
                    }
                    else
                    {
                        foreach (SurveyQuestion sq in SurveyQuestions)
                        {
                            if (string.IsNullOrEmpty(sq.Question.DisplayCondition))
                            {
                                sq.ShouldDisplay = true;
                            }
                            else
                            {
                                // Handle IQL condition
                                CheckIQLCondition(sq);
                            }
                        }
                    }
                }
                // The FilteredSurveyQuestions getter only rebuilds when read, so this notification
                // is what makes the view pick up the new ShouldDisplay values.
                OnPropertyChanged("FilteredSurveyQuestions");
            }
            catch (Exception e)
            {
                // Questions processed before the error keep their new ShouldDisplay; the list
                // shows them and the user is told.
                System.Diagnostics.Debug.WriteLine(e.Message);
                OnPropertyChanged("FilteredSurveyQuestions");
                // The alert is not awaited, so the method returns while it is still showing.
                Application.Current.MainPage.DisplayAlert(error, e.Message, ok);
            }
        }

        /// <summary>
        /// Sets ShouldDisplay from the question's IQL condition, evaluated with the question itself
        /// passed as context.
        /// </summary>
        public void CheckIQLCondition(SurveyQuestion sq)
        {
            // "MULTIPLE" marks a question whose conditions sit in MultipleDisplayConditions. Their
            // values are handed to the parser together, and its single result decides display.
            if (sq.Question.DisplayCondition == "MULTIPLE")
            {

                sq.ShouldDisplay = IQLParser.EvaluateMultipleQueries(sq.Question.MultipleDisplayConditions.Select(c => c.Value), sq);
            }
            else
            {
                sq.ShouldDisplay = IQLParser.EvaluateQuery(sq.Question.DisplayCondition, sq);
            }
        }

        /// <summary>
        /// Collects answers from every root question in list order, shown or hidden, plus the
        /// children of repeatable ones through GetAnswers. The Project copy carries only Id,
        /// ConsumptionType and IsWeeklySpecialSurvey.
        /// </summary>
        public BrivoRia.Shared.Models.Survey GetSurvey()
        {
            var answers = new List<Answer>();

            foreach (var sq in SurveyQuestions)
            {
                answers.AddRange(GetAnswers(sq));
            }
            return new BrivoRia.Shared.Models.Survey
            {
                Answers = answers,
                Week = Week.Week,
                PersonCode = PersonCode.Key,
                Project = new Project { Id = project.Id, ConsumptionType = project.ConsumptionType,IsWeeklySpecialSurvey = project.IsWeeklySpecialSurvey}
            };
        }

        /// <summary>
        /// Clone current answer
        /// </summary>
        /// <param name="old">Answer to be cloned</param>
        /// <returns>Answer object</returns>
        public Answer CloneAnswerForSummaryView(Answer old, bool convertPhotoToText = false)
        {
            // Copies the answer's fields with two changes. SyncTransactionLevel comes from the
            // question, and for multiple-selection questions Text becomes the selected choice
            // titles from the MultiSelectionAnswer JSON, joined by ", ". Example: Red (selected),
            // Green and Blue (selected) give "Red, Blue". A null MultiSelectionAnswer is read as
            // "[]" and gives an empty Text.
            var clone = new Answer
            {
                Id = old.Id,
                Choice = old.Choice,
                ChoiceCode = old.ChoiceCode,
                ChoiceMultiCodeText = old.ChoiceMultiCodeText,
                DecimalValue = old.DecimalValue,
                Question = old.Question,
                Text = old.Question.Type == QuestionType.MultipleSelection ? string.Join(", ", Newtonsoft.Json.JsonConvert.DeserializeObject<List<LightChoice>>(old.MultiSelectionAnswer ?? "[]").Where(c => c.IsSelected).Select(c => c.Title)) : old.Text,
                MultiSelectionAnswer = old.MultiSelectionAnswer,
                UnitCode = old.UnitCode,
                SyncTransactionLevel = old.Question.QuestionTransactionLevel,
                BasketSurveyText = old.BasketSurveyText,
                Product = old.Product
            };
            // Only when asked: a photo answer's Text is replaced by the localized added label if
            // it had text, or by not_added if it was null or empty.
            if (convertPhotoToText)
            {
                if (old.Question.Type == QuestionType.Photo || old.Question.Type == QuestionType.PhotoShelfMsMondelez)
                {
                    if (!string.IsNullOrEmpty(clone.Text))
                    {
                        clone.Text = added;
                    }
                    else
                    {
                        clone.Text = not_added;
                    }
                }
            }
            return clone;

        }

        /// <summary>
        /// Returns a flat list. Children are walked only under Repeatable and ReplicateFlag
        /// questions, recursively, and their answers come before the parent's own. Example: a
        /// Repeatable R with children X and Y yields X, Y, R.
        /// </summary>
        List<Answer> GetAnswers(SurveyQuestion sq)
        {
            var model = new List<Answer>();

            if (sq.Question.Type == QuestionType.Repeatable || sq.Question.Type == QuestionType.ReplicateFlag)
            {
                foreach (var child in sq.Children)
                {
                    model.AddRange(GetAnswers(child));
                }
            }
            // Handled answer clone in different method
            Answer clone = CloneAnswerForSummaryView(sq.Answer, false);
            // Do not send unnecessary data, for photo, multiSelection, push only type and id
            clone.Question = new Question { Id = clone.Question.Id, Type = clone.Question.Type, IsWeeklyQuestion = clone.Question.IsWeeklyQuestion };
            // The question's own answer is always included, even for Repeatable and ReplicateFlag
            // questions.
            model.Add(clone);
            return model;
        }

        /// <summary>
        /// Check local language for question and choice texts
        /// </summary>
        private void HandleQuestionTexts()
        {
            // Rewrites the project's own Question and Choice objects in place. Each title,
            // description and choice title is used as a lookup key and replaced by the
            // LanguageManager value for it.
            foreach (var question in project.Questions)
            {
                question.Title = LanguageManager.Instance.GetValue(question.Title);
                question.Description = LanguageManager.Instance.GetValue(question.Description);
                foreach (var choice in question.Choices)
                {
                    choice.Title = LanguageManager.Instance.GetValue(choice.Title);
                }
            }
        }

        /// <summary>
        /// convert Survey to weekly Survey
        /// </summary>
        /// <param name="survey">weekly survey</param>
        /// <returns></returns>
        public WeeklySurvey ConverterSurveyToWeeklySurvey(BrivoRia.Shared.Models.Survey survey)
        {
            // Field-by-field copy: Answers go through ConvertAnswer, while Project, Week and the
            // other values are assigned directly.
            WeeklySurvey weeklySurvey = new WeeklySurvey();
            weeklySurvey.Answers = ConvertAnswer(survey.Answers);
            weeklySurvey.CreatedAt = survey.CreatedAt;
            weeklySurvey.DeletedAt = survey.DeletedAt;
            weeklySurvey.Id = survey.Id;
            weeklySurvey.IpAddress = survey.IpAddress;
            weeklySurvey.IsDeleted = survey.IsDeleted;
            weeklySurvey.IsSynchronized = survey.IsSynchronized;
            weeklySurvey.PersonCode = survey.PersonCode;
            weeklySurvey.Project = survey.Project;
            weeklySurvey.Surveyee = survey.Surveyee;
            weeklySurvey.UpdatedAt = survey.UpdatedAt;
            weeklySurvey.Week = survey.Week;
            return weeklySurvey;
        }

        /// <summary>
        /// ConvertAnswer to WeeklyAnswer
        /// </summary>
        /// <param name="answers">Original Answer</param>
        /// <returns></returns>
        public List<WeeklyAnswer> ConvertAnswer(List<Answer> answers)
        {
            // Builds one WeeklyAnswer per answer, in the same order, copying the fields listed
            // below. A null list throws in the foreach.
            List<WeeklyAnswer> weeklyAnswers = new List<WeeklyAnswer>();
            foreach (var answer in answers)
            {
                WeeklyAnswer weeklyAnswer = new WeeklyAnswer();
                weeklyAnswer.Choice = answer.Choice;
                weeklyAnswer.ChoiceCode = answer.ChoiceCode;
                weeklyAnswer.ChoiceMultiCodeText = answer.ChoiceMultiCodeText;
                weeklyAnswer.DecimalValue = answer.DecimalValue;
                weeklyAnswer.Id = answer.Id;
                weeklyAnswer.MultiSelectionAnswer = answer.MultiSelectionAnswer;
                weeklyAnswer.Question = answer.Question;
                weeklyAnswer.Shop = answer.Shop;
                weeklyAnswer.SyncTransactionLevel = answer.SyncTransactionLevel;
                weeklyAnswer.Text = answer.Text;
                weeklyAnswer.UnitCode = answer.UnitCode;
                weeklyAnswers.Add(weeklyAnswer);
            }
            return weeklyAnswers;
        }

        #region Language Properties
        /// <summary>
        /// Each label is looked up again on every read; a null lookup result becomes an empty
        /// string.
        /// </summary>
        public string survey_toolbaritem_signOut { get => LanguageManager.Instance.GetValue("survey_toolbaritem_signOut") ?? ""; }
        public string surveyPageSpecialTitle { get => LanguageManager.Instance.GetValue("surveyPageSpecialTitle") ?? ""; }
        /// <summary>
        /// The person's name from PersonCode.Value replaces {PERSON_NAME} in the looked-up text.
        /// </summary>
        public string survey_label_welcome { get => LanguageManager.Instance.GetValue("survey_label_welcome").Replace("{PERSON_NAME}", PersonCode.Value) ?? ""; }
        /// <summary>
        /// The selected week's name replaces {WEEK} in the looked-up text.
        /// </summary>
        public string survey_label_selectedWeek { get => LanguageManager.Instance.GetValue("survey_label_selectedWeek").Replace("{WEEK}", Week.Week.Name) ?? ""; }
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
        /// <summary>
        /// Uses the project name itself as the lookup key and has no empty-string fallback.
        /// </summary>
        public string survey_contentpage_title { get => LanguageManager.Instance.GetValue(project.Name); }
        public string added { get => LanguageManager.Instance.GetValue("added") ?? ""; }
        public string productPhoto { get => LanguageManager.Instance.GetValue("productPhoto") ?? ""; }
        public string multipleProductPhoto { get => LanguageManager.Instance.GetValue("multipleProductPhoto") ?? ""; }
        public string not_added { get => LanguageManager.Instance.GetValue("not_added") ?? ""; }
        public string questionMustFill { get => LanguageManager.Instance.GetValue("questionMustFill") ?? ""; }
        /// <summary>
        /// Read by LoadProductPicker during construction; the picker keeps the values read then.
        /// </summary>
        public string surveyPageViewModel_productPickerOne { get => LanguageManager.Instance.GetValue("surveyPageViewModel_productPickerOne") ?? "";}
        public string surveyPageViewModel_productPickerTwo { get => LanguageManager.Instance.GetValue("surveyPageViewModel_productPickerTwo") ?? "";}
        public string surveyPageViewModel_productPickerThree { get => LanguageManager.Instance.GetValue("surveyPageViewModel_productPickerThree") ?? "";}



        #endregion


    }

}
