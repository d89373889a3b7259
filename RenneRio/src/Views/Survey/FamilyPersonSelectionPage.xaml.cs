/*
 * Backs a survey page where the respondent picks one or several choices for a question, with
 * family members added as choices for PICK5 questions. The constructor clones the question, fills
 * and orders its choices, restores any saved answer, and Init filters choices by their display
 * conditions and fills in answer tokens. ChoiceSelectedEvent handles each tap: it enforces the
 * multi-select limit, prompts for typed custom entries, and for single answers clears later
 * answers and closes the page. The multi-select Save button closes the page in the same way. Both
 * paths report back through the optional callback, and _choices and _changedChoices carry
 * selection state between taps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RenneRio.Common;
using RenneRio.IQL;
using RenneRio.Models;
using BrivoRia.Shared.Models;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using LanguageManager = RenneRio.Services.LanguageManager;
using Acr.UserDialogs;
using RenneRio.Helpers;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace RenneRio.Views.Survey
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FamilyPersonSelectionPage
    {
        /// <summary>
        /// Optional hook, given the updated survey question after it is answered or saved, before
        /// the page removes itself.
        /// </summary>
        private Action<SurveyQuestion> _callback;

        private Choice _selectedItem;
        /// <summary>
        /// The choice restored from a saved single answer. OnAppearing assigns it to SelectedItem,
        /// and ChoiceSelectedEvent clears it once.
        /// </summary>
        private Choice _answerZero;

        /// <summary>
        /// Each text property looks up a localized string by key and falls back to an empty string
        /// when the key is missing. They are bindable because the page is its own BindingContext.
        /// </summary>
        public string warning { get => LanguageManager.Instance.GetValue("warning") ?? ""; }
        public string ok { get => LanguageManager.Instance.GetValue("ok") ?? ""; }
        public string cancel { get => LanguageManager.Instance.GetValue("cancel") ?? ""; }
        public string familyPersonSelectionPage_maxMessage { get => LanguageManager.Instance.GetValue("familyPersonSelectionPage_maxMessage") ?? "";}
        public string familyPersonSelectionPage_maxMessageContinue { get => LanguageManager.Instance.GetValue("familyPersonSelectionPage_maxMessageContinue") ?? "";}
        public string familyPersonSelectionPage_mlWarning { get => LanguageManager.Instance.GetValue("familyPersonSelectionPage_mlWarning") ?? "";}
        public string selectQuestionPage_noLessThanThree { get => LanguageManager.Instance.GetValue("selectQuestionPage_noLessThanThree") ?? ""; }

        public FlowDirection rightToLeft { get => LanguageManager.Instance.IsRightToLeft() ? FlowDirection.RightToLeft : FlowDirection.LeftToRight; }
        public Project Project { get; set; }
        public SurveyQuestion SurveyQuestion { get; }
        public Question Question { get; }
        public bool IsImageSelection { get; set; }
        public bool IsNormalSelection { get => !IsImageSelection; }
        public bool IsMultiSelection { get; set; } = false;

        /// <summary>
        /// Setting the selection also writes it into the survey answer, so the two never diverge.
        /// </summary>
        public Choice SelectedItem
        {
            get => _selectedItem;
            set
            {
                _selectedItem = value;
                SurveyQuestion.Answer.Choice = value;
                OnPropertyChanged(nameof(SelectedItem));
            }
        }

        /// <summary>
        /// Running list of selected choices in multi-select mode. Its count is checked against
        /// MaxMultipleSelection.
        /// </summary>
        private List<Choice> _choices = new List<Choice>();
        /// <summary>
        /// Clones of custom-entry choices taken before their Title is replaced by typed text, used
        /// to restore the original title when the entry is unselected.
        /// </summary>
        private List<Choice> _changedChoices = new List<Choice>();

        public FamilyPersonSelectionPage(SurveyQuestion item, Project project, Action<SurveyQuestion> callback = null)
        {
            SurveyQuestion = item;
            _callback = callback;
            Project = project;
            // The question is cloned so that the choices added, sorted, filtered and retitled here
            // do not change the shared question.
            Question = SurveyQuestion.Question.Clone();

            if(Question.Type == QuestionType.PICK5)
            {
                Question.Choices = Question.Choices.OrderBy(c=>c.Code).ToList();
                var personProjects = Settings.PersonProjects;

                // The family members come from the stored person project whose Project.Id matches
                // this page's project.
                var personProject = personProjects.FirstOrDefault(x => x.Project.Id == Project.Id);

                Dictionary<string, string> personList = personProject.FamInfos;

                foreach (var person in personList)
                {
                    // The choice code is the last two characters of the key read as a number, so a
                    // key ending in "07" gives code 7. Keys need at least two trailing digits.
                    var code = Convert.ToInt32(person.Key.Substring(person.Key.Length - 2, 2));
                    // Every family-member choice gets Id 1, so these choices are told apart only
                    // by Code.
                    var newChoice = new Choice { Id = 1, Code = code, IsSelected = false, ImageUrl = null, IsCustomEntry = false, IsCustomEntryNumeric = false, Title = person.Value, MultipleDisplayConditions = null };
                    Question.Choices.Add(newChoice);
                }

                Question.Choices = Question.Choices.OrderBy(c=>c.Code).ToList();
            }
            if (Question.Type == QuestionType.ImageSelection || Question.Type == QuestionType.Selection)
            {
                Question.Choices = Question.Choices.OrderBy(c => c.Code).ToList();
            }
            else if(Question.Type == QuestionType.OpenNumeric || Question.Type == QuestionType.CustomNumeric)
            {
                // If any title holds a digit, titles are ordered by length first, so "2", "10",
                // "100" come in numeric order. Otherwise fixed choices come before custom entries,
                // alphabetically.
                if(Question.Choices.Select(c=>c.Title).Any(c=>c.Any(ch=>char.IsDigit(ch))))
                {
                    Question.Choices = Question.Choices.OrderBy(c=>c.Title.Length).ThenBy(c=>c.Title).ThenBy(c=>c.IsCustomEntry).ToList();
                }
                else
                {
                    Question.Choices = Question.Choices.OrderBy(c=>c.IsCustomEntry).ThenBy(c=>c.Title).ToList();
                }
            }
            else if (Question.Type == QuestionType.MultipleSelection)
            {
                IsMultiSelection = true;

                if (SurveyQuestion.IsAnswered && SurveyQuestion.Answer.MultiSelectionAnswer != null)
                {
                    // The saved multi-select answer is JSON of LightChoice items. Only those
                    // flagged IsSelected are carried into _choices.
                    var lightChoices = JsonConvert.DeserializeObject<List<LightChoice>>(SurveyQuestion.Answer.MultiSelectionAnswer);
                    var selected = lightChoices.Where(i => i.IsSelected).ToList();
                    foreach (var savedChoice in selected)
                    {
                        // The saved picks of an answered question are matched on the cloned
                        // question (UpdateChoices flags them below), so the running count used for
                        // the selection limit starts from the saved answer.
                        var oldChoice = Question.Choices.Find(i => i.Id == savedChoice.Id);
                        _choices.Add(oldChoice);
                    }

                }
            }

            // Init runs before the Android check below, so IsImageSelection from the first
            // choice's image can still be turned off there.
            Init();
            InitializeComponent();

            var appVersion = DependencyService.Get<IAppVersion>();
            // On Android, when IsOsVersionBiggerThan(23) is false, the image collection view is
            // removed and the page falls back to the plain list.
            if (appVersion.GetOs() == "Android" && !appVersion.IsOsVersionBiggerThan(23))
            {
                IsImageSelection = false;
                stackLayout.Children.Remove(collectionView);
            }

            if (item.IsAnswered)
            {
                if (IsMultiSelection)
                {
                    var savedChoices = JsonConvert.DeserializeObject<List<LightChoice>>(SurveyQuestion.Answer.MultiSelectionAnswer);
                    // Backups of the custom entries' titles, for unselecting a saved typed entry.
                    _changedChoices.AddRange(Question.Choices.Where(c => c.IsCustomEntry).Select(c => c.Clone()));
                    // Applies the saved LightChoice flags to the cloned choices. The backups above
                    // are taken first, so they still hold the titles from before this update.
                    Question.UpdateChoices(savedChoices);
                }
                else
                {
                    // Matches on both Id and Code because PICK5 family-member choices all share Id
                    // 1.
                    _answerZero = Question.Choices.FirstOrDefault(c => c.Id == item.Answer.Choice.Id && c.Code == item.Answer.Choice.Code);
                }
            }
            else
            {
                // An unanswered question starts with no chosen choice.
                item.Answer.Choice = null;
            }

            
            BindingContext = this;
        }

        /// <summary>
        /// Prepares the cloned question. It replaces answer tokens in the description and every
        /// choice title, then drops choices whose display condition is false. The doomed choices
        /// are collected first and removed afterwards, so the list is not changed while it is being
        /// filtered.
        /// </summary>
        private void Init()
        {
            Question.Description = HandleReplacements(Question.Description);
            foreach (var choice in Question.Choices)
            {
                choice.Title = HandleReplacements(choice.Title);
            }

            List<Choice> deleteChoices = new List<Choice>();
            foreach (Choice choice in Question.Choices.Where(c => !string.IsNullOrEmpty(c.DisplayCondition)))
            {
                if (!ShouldDisplayChoice(choice))
                {
                    deleteChoices.Add(choice);
                }
            }

            foreach (Choice remChoice in deleteChoices)
            {
                Question.Choices.Remove(remChoice);
            }

            // The page shows images only when the first remaining choice has an image URL. An
            // empty choice list keeps the current mode.
            var firstChoice = Question.Choices.FirstOrDefault();
            if (firstChoice != null)
            {
                if (!string.IsNullOrEmpty(firstChoice.ImageUrl))
                {
                    IsImageSelection = true;
                }
            }
        }

        /// <summary>
        /// A "MULTIPLE" condition evaluates all of the choice's condition values together. Any
        /// other non-empty condition is a single IQL query checked against this survey question.
        /// </summary>
        private bool ShouldDisplayChoice(Choice choice)
        {
            if (choice.DisplayCondition == "MULTIPLE")
            {
                return IQLParser.EvaluateMultipleQueries(choice.MultipleDisplayConditions.Select(c=>c.Value), SurveyQuestion);
            }
            else
            {
                return IQLParser.EvaluateQuery(choice.DisplayCondition, SurveyQuestion);
            }
        }

        /// <summary>
        /// Replaces tokens of the form {TYPE:number}. For example, with "Hi {ANSWEROF:3}" and root
        /// question 3 answered "Ana", the result is "Hi Ana". Tokens of any other type are left
        /// untouched.
        /// </summary>
        private string HandleReplacements(string str)
        {
            string replacedString = str;

            IEnumerable<SurveyQuestion> rootSqList = SurveyQuestion.RootSqList;

            for (var matcher = Regex.Match(str, "({(\\w+):(\\d+)})"); matcher.Success; matcher = matcher.NextMatch())
            {
                if (matcher.Groups.Count == 4)
                {
                    var type = matcher.Groups[2].Value;
                    var queryVal = int.Parse(matcher.Groups[3].Value);

                    string replacement;

                    switch (type)
                    {
                        case "ANSWEROF":
                            // If no root question has that Id, the replacement is null, and
                            // String.Replace then removes the token.
                            replacement = rootSqList.FirstOrDefault(sq => sq.Id == queryVal)?.Answer.Text;
                            break;
                        default:
                            continue;
                    }

                    // Matches are found in the unmodified input, so the token text is taken from
                    // str while replacements build up in replacedString.
                    var token = str.Substring(matcher.Index, matcher.Length);

                    replacedString = replacedString.Replace(token, replacement);
                }
            }

            return replacedString;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Restores the saved single answer into the selection and, through the SelectedItem
            // setter, into Answer.Choice.
            SelectedItem = _answerZero;
        }

        /// <summary>
        /// Marks the parent answered and merges the child's answer into it. For example, parent
        /// code 2 and child code 5 give "2|5", and texts "Yes" and "Daily" give "Yes, Daily". It
        /// then repeats upward while ancestors exist.
        /// </summary>
        private void HandleAnswerToTopLevel(SurveyQuestion sq)
        {
            var parent = sq.Parent;
            if (parent == null) return;

            parent.IsAnswered = true;

            string answeredMultiCode = $"{parent.Answer.Choice?.Code}|{sq.Answer.Choice?.Code}";
            string combinedText = $"{parent.Answer.Text}, {sq.Answer.Text}";

            parent.Answer.ChoiceMultiCodeText = answeredMultiCode;
            parent.Answer.Text = combinedText;

            if (parent.Parent != null)
            {
                HandleAnswerToTopLevel(parent);
            }
        }

        /// <summary>
        /// Marks sq unanswered and clears the chosen choice and answered flag of every descendant,
        /// depth first. Its own Answer.Choice is left as it is.
        /// </summary>
        private void ClearAllChildren(SurveyQuestion sq)
        {
            sq.IsAnswered = false;

            foreach (SurveyQuestion child in sq.Children)
            {
                child.Answer.Choice = null;
                child.IsAnswered = false;

                if (child.Children.Count > 0)
                {
                    ClearAllChildren(child);
                }
            }
        }

        private async void ChoiceSelectedEvent(object sender, SelectedItemChangedEventArgs e)
        {

            // Clearing the list's selection raises this event again with null, and that call ends
            // here.
            if (e.SelectedItem == null) return;

            var item = (Choice)e.SelectedItem;

            if (IsImageSelection)
            {
                await Task.Delay(100);
            }

            if(IsMultiSelection)
            {
                if (!item.IsSelected)
                {
                    // A MaxMultipleSelection of 0 means no limit. With a limit of 3 and three
                    // picks, choosing a fourth unselected item shows the alert instead.
                    // Unselecting is always allowed.
                    if ((SurveyQuestion.Question.MaxMultipleSelection !=0)&&(!(_choices.Count() < SurveyQuestion.Question.MaxMultipleSelection)))
                    {
                        await DisplayAlert(warning, familyPersonSelectionPage_maxMessage + " " + $"{SurveyQuestion.Question.MaxMultipleSelection}" + " " +
                            familyPersonSelectionPage_maxMessageContinue, ok);
                        return;
                    }
                }
                
                if(!item.IsCustomEntry)
                {
                    item.IsSelected = !item.IsSelected;

                    if (!item.IsSelected)
                    {
                        _choices.Remove(item);

                    }
                    else
                    {
                        _choices.Add(item);
                    }

                    // Clearing the highlight lets the same row be tapped again to toggle it. The
                    // multi-select page stays open until Save.
                    listView.SelectedItem = null;

                    return;
                }
            }

            // While the answer choice still equals the restored _answerZero, the event is consumed
            // and _answerZero is cleared, so later taps go on to be handled.
            if (SurveyQuestion.Answer.Choice == _answerZero)
            {
                _answerZero = null;

                return;
            };

            if (item.IsCustomEntry)
            {
                if (IsMultiSelection)
                {

                    // Tapping an already selected custom entry in multi-select unselects it and
                    // puts back its original title from the backup.
                    if (item.IsSelected)
                    { // GET 'SUB-CHOICE' OF 'LIGHTCHOICE' [TITLE] TO ITS ORIGINAL STATE
                        var changedChoice = _changedChoices.Find(c => c.Id == item.Id);
                        item.Title = changedChoice.Title; // Title is Customized during Custom Entry but is changed to ORIG title for multiselection overview at the end
                        _changedChoices.Remove(changedChoice);
                        item.IsSelected = false;
                        listView.SelectedItem = null;
                        _choices.Remove(item);
                        return;
                    }
                    
                }
                var config = new PromptConfig()
                {
                    OkText = ok,
                    CancelText = cancel
                };
                // Numeric custom entries get a number keyboard and a titled prompt. Other entries
                // use name input.
                if (item.IsCustomEntryNumeric)
                {
                    config.InputType = Acr.UserDialogs.InputType.Number;
                    config.SetTitle(familyPersonSelectionPage_mlWarning);
                }
                else
                {
                    config.InputType = Acr.UserDialogs.InputType.Name;
                }

                var result = await UserDialogs.Instance.PromptAsync(config);

                // Cancelling the prompt clears the list's selection and leaves the answer
                // unchanged.
                if (!result.Ok)
                {
                    var lv = (ListView)sender;
                    lv.SelectedItem = null;

                    return;
                }

                // Typed entries shorter than three characters are rejected with a warning.
                if (result.Text.Length < 3)
                {
                    await DisplayAlert(warning, selectQuestionPage_noLessThanThree, ok);
                    var lv = (ListView)sender;
                    lv.SelectedItem = null;

                    return;
                }

                SurveyQuestion.Answer.Text = result.Text;
                item.IsSelected = true;

                // In multi-select, the choice's title becomes the typed text after a backup is
                // taken, so unselecting it later can restore the original.
                if (IsMultiSelection)
                {
                    _changedChoices.Add(item.Clone()); // backup as 'item.title = result.Text' will throw a title swap issue during multiSelect
                    item.Title = result.Text; // display as customSelfEntry on 'Multiselection' Page
                    item.IsSelected = true;
                    _choices.Add(item);
                    listView.SelectedItem = null;
                    return;
                }
            }

            // A top-level question with children clears its own subtree and every root question
            // ordered after it. Otherwise ClearNextQuestions clears the questions after this
            // question's top ancestor.
            if (SurveyQuestion.Parent == null && SurveyQuestion.Children.Count > 0)
            {
                ClearAllChildren(SurveyQuestion);

                foreach (SurveyQuestion sq in SurveyQuestion.RootSqList.Where(rsq => rsq.Question.Order > SurveyQuestion.Question.Order))
                {
                    ClearAllChildren(sq);
                }
            }
            else
            {
                ClearNextQuestions();
            }

            // The callback runs after later answers are cleared, and before answered flags are set
            // up the parent chain and the page is removed.
            _callback?.Invoke(SurveyQuestion);

            HandleMultiLevelQuestion();

            Navigation.RemovePage(this);
        }

        /// <summary>
        /// Walks up to the top ancestor, then clears every root question with a higher
        /// Question.Order.
        /// </summary>
        private void ClearNextQuestions()
        {
            var rootSq = SurveyQuestion;
            while(rootSq.Parent != null)
            {
                rootSq = rootSq.Parent;
            }
            foreach (SurveyQuestion sq in SurveyQuestion.RootSqList.Where(rsq => rsq.Question.Order > rootSq.Question.Order))
            {
                ClearAllChildren(sq);
            }
        }

        /// <summary>
        /// A standalone question is simply marked answered, and a child leaf passes its answer up
        /// its parents. A question that still has children is not marked here.
        /// </summary>
        private void HandleMultiLevelQuestion()
        {
            if (SurveyQuestion.Parent == null && SurveyQuestion.Children.Count == 0)
            {
                SurveyQuestion.IsAnswered = true;
            }
            else if (SurveyQuestion.Parent != null && SurveyQuestion.Children.Count == 0)
            {
                HandleAnswerToTopLevel(SurveyQuestion);
            }
        }

        private void MultiChoice_Save_Clicked(object sender, EventArgs e)
        {
            // Saves the selection state of every choice as JSON of LightChoice items, the same
            // form the constructor reads back.
            SurveyQuestion.Answer.MultiSelectionAnswer = JsonConvert.SerializeObject(Question.LightChoices);
            

            // The question counts as answered only while at least one choice is selected, so
            // saving with none selected clears its answered flag.
            if (Question.Choices.Any(c => c.IsSelected))
            {
                SurveyQuestion.IsAnswered = true;
            }
            else
            {
                SurveyQuestion.IsAnswered = false;
            }

            // Unlike the single-select path, the callback runs here before ClearNextQuestions.
            _callback?.Invoke(SurveyQuestion);

            ClearNextQuestions();
            Navigation.RemovePage(this);
        }
    }
}
