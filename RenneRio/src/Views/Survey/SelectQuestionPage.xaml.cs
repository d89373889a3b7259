/*
 * Shows one survey question as a list of choices, lets the member pick one or several, and writes
 * the result back into the shared SurveyQuestion tree. The constructor works on a clone of the
 * question, orders its choices by question type and restores any saved answer. Init then
 * substitutes {ANSWEROF:n} tokens and drops choices whose IQL display condition fails. A single
 * pick goes through ChoiceSelectedEvent, which records the answer, clears answers of later
 * questions, runs the callback, rolls leaf answers up into parent questions and closes the page or
 * opens the answer control page. Multiple picks are toggled in place and only committed to the
 * answer as JSON when the save button is clicked.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Acr.UserDialogs;
using BrivoRia.Shared.Models;
using RenneRio.Common;
using RenneRio.Helpers;
using RenneRio.IQL;
using RenneRio.Models;
using RenneRio.Services;
using RenneRio.ViewModels;
using RenneRio.Views.Shared;
using Newtonsoft.Json;
using Plugin.Settings;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneRio.Views.Survey
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectQuestionPage : ContentPage
    {
        /// <summary>
        /// Called with the question each time an answer is committed; it may be null.
        /// </summary>
        private readonly Action<SurveyQuestion> _callback;
        private Choice _selectedItem;
        /// <summary>
        /// Choice restored from a saved single answer; OnAppearing selects it, and
        /// ChoiceSelectedEvent clears it the first time the answer still points at it.
        /// </summary>
        private Choice _answerZero;

        /// <summary>
        /// Each text property looks its key up in LanguageManager on every read and falls back to
        /// an empty string when the key is missing.
        /// </summary>
        public string warning => LanguageManager.Instance.GetValue("warning") ?? "";
        public string ok => LanguageManager.Instance.GetValue("ok") ?? "";
        public string cancel => LanguageManager.Instance.GetValue("cancel") ?? "";
        public string selectQuestionPage_noLessThanThree { get { return LanguageManager.Instance.GetValue("selectQuestionPage_noLessThanThree") ?? ""; } }
        public string newBill_picker_choose { get { return LanguageManager.Instance.GetValue("newBill_picker_choose") ?? ""; } }
        public string productSearch { get { return LanguageManager.Instance.GetValue("productSearch") ?? ""; } }
        public string familyPersonSelectionPage_maxMessage { get { return LanguageManager.Instance.GetValue("familyPersonSelectionPage_maxMessage") ?? ""; } }
        public string familyPersonSelectionPage_maxMessageContinue { get { return LanguageManager.Instance.GetValue("familyPersonSelectionPage_maxMessageContinue") ?? ""; } }
        public string familyPersonSelectionPage_mlWarning { get { return LanguageManager.Instance.GetValue("familyPersonSelectionPage_mlWarning") ?? ""; } }
        /// <summary>
        /// Bound layout direction, taken from the current language.
        /// </summary>
        public FlowDirection rightToLeft { get { return LanguageManager.Instance.IsRightToLeft() ? FlowDirection.RightToLeft : FlowDirection.LeftToRight; } }
        public SurveyQuestion SurveyQuestion { get; }
        public Question Question { get; }

        public List<Choice> LoadedChoices { get; set; }
        public Project Project { get; set; }

        public bool IsImageSelection { get; set; }
        /// <summary>
        /// Inverse of IsImageSelection, for bindings that show the plain list.
        /// </summary>
        public bool IsNormalSelection
        {
            get => !IsImageSelection;
        }
        /// <summary>
        /// True only for single-choice questions; recomputed once the type is known to be
        /// multi-select.
        /// </summary>
        public bool ChoiceVisible { get; set; }

        /// <summary>
        /// Choices currently selected in multi-select mode; its count is checked against
        /// MaxMultipleSelection.
        /// </summary>
        private List<Choice> _choices = new List<Choice>();
        /// <summary>
        /// Clones of custom-entry choices holding the title they had before the member typed over
        /// it, so unselecting can put that title back.
        /// </summary>
        private List<Choice> _changedChoices = new List<Choice>();

        /// <summary>
        /// Setting this also writes the choice into SurveyQuestion.Answer.Choice, so assigning it
        /// records the answer, and null clears it.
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
        /// List the view binds to; SearchItemsCommand refills it from LoadedChoices.
        /// </summary>
        public ObservableCollection<Choice> Choices { get; set; } = new ObservableCollection<Choice>();

        public bool IsMultiSelection { get; set; } = false;

        /// <summary>
        /// Any exception during setup is shown as an alert on the main page instead of propagating,
        /// and leaves the page partly built.
        /// </summary>
        public SelectQuestionPage(SurveyQuestion item, Project project, Action<SurveyQuestion> callback = null)
        {
            try
            {

                Project = project;
                SurveyQuestion = item;
                _callback = callback;

                ChoiceVisible = !IsMultiSelection;

                // Titles, the description and selection flags are changed on this clone, not on
                // the question held by SurveyQuestion.
                Question = SurveyQuestion.Question.Clone();

                // With IsOrderChoices the plain ViewOrder order wins over every type-specific rule
                // below.
                if (Question.IsOrderChoices == true)
                {
                    LoadedChoices = Question.Choices
                        .OrderBy(c => c.ViewOrder)
                        .ToList();
                }
                else
                {
                    if (Question.Type == QuestionType.SingleSelect)
                    {
                        // Ties in ViewOrder put non-custom entries first, then non-numeric ones,
                        // then lower codes.
                        LoadedChoices = Question.Choices.OrderBy(c => c.ViewOrder).ThenBy(c => c.IsCustomEntry).ThenBy(c => c.IsCustomEntryNumeric).ThenBy(c => c.Code).ToList();
                    }
                    else if (Question.Type == QuestionType.SingleSelectImageRandom)
                    {
                        // Sorting by fresh GUIDs shuffles the choices into a new random order on
                        // each page open.
                        LoadedChoices = Question.Choices.OrderBy(a => Guid.NewGuid()).ToList();
                        // Choices with ViewOrder 99 are pulled out of the shuffle and appended,
                        // ordered by custom flag, then title length, then title.
                        if (LoadedChoices.Any(lc => lc.ViewOrder == 99))
                        {
                            //"DIĞER" seçeneği en son geliyor
                            List<Choice> lastChoices = LoadedChoices.Where(lc => lc.ViewOrder == 99).OrderBy(c => c.IsCustomEntry).ThenBy(c => c.Title.Length).ThenBy(c => c.Title).ToList();
                            foreach (Choice choice in lastChoices)
                            {
                                LoadedChoices.Remove(choice);
                            }

                            LoadedChoices.AddRange(lastChoices);
                        }
                    }
                    else if (Question.Type == QuestionType.CriteriaShuffle)
                    {
                        // ShuffleCriteria lists group numbers to shuffle, e.g. "2|5" gives [2, 5];
                        // a non-numeric part makes int.Parse throw into the constructor's catch.
                        var shuffledCriterias = Question.ShuffleCriteria.Split('|');
                        var randomAssignments = Array.ConvertAll(shuffledCriterias, s => int.Parse(s));

                        // Sorted by group first, so each group's members are contiguous and groups
                        // come in ascending CriteriaShuffle order.
                        var orderedChoices = Question.Choices.OrderBy(c => c.CriteriaShuffle).ThenBy(c => c.ViewOrder).ThenBy(c => c.IsCustomEntry).ThenBy(c => c.IsCustomEntryNumeric).ThenBy(c => c.Title).ToList();

                        LoadedChoices = new List<Choice>();

                        foreach (Choice criteria in orderedChoices)
                        {
                            var similarChoices = orderedChoices.Where(s => s.CriteriaShuffle == criteria.CriteriaShuffle);

                            // Example: with [2, 5], the members of groups 2 and 5 are added in
                            // random order and group 3 in ViewOrder order, each group at the point
                            // its first member is reached.
                            if (randomAssignments.Any(a => a == criteria.CriteriaShuffle))
                            {
                                if (!LoadedChoices.Contains(criteria))
                                {
                                    LoadedChoices.AddRange(similarChoices.OrderBy(a => Guid.NewGuid()).ToList());
                                }
                            }
                            else
                            {
                                // Groups not listed in ShuffleCriteria keep their order and are
                                // likewise added once, at their first member.
                                if (!LoadedChoices.Contains(criteria))
                                {
                                    LoadedChoices.AddRange(similarChoices.OrderBy(o => o.ViewOrder).ToList());
                                }
                            }
                        }
                    }
                    else if (Question.Type == QuestionType.FamilyPersonSelect)
                    {
                        LoadedChoices = Question.Choices.OrderBy(c => c.ViewOrder).ThenBy(c => c.IsCustomEntry).ThenBy(c => c.IsCustomEntryNumeric).ThenBy(c => c.Code).ToList();

                        // Family members stored in settings for the current project are appended
                        // as extra choices.
                        List<FamProjects> personProjects = Settings.PersonProjects;
                        FamProjects famProject = personProjects.FirstOrDefault(x => x.Project.Id == Project.Id);
                        Dictionary<string, string> famInfos = famProject.FamInfos;
                        foreach (KeyValuePair<string, string> famInfo in famInfos)
                        {
                            // The last two characters of the key are the person code, e.g. a key
                            // ending in "07" gives Code 7.
                            int personCode = Convert.ToInt32(famInfo.Key.Substring(famInfo.Key.Length - 2, 2));
                            // Every person choice gets Id 1, so they are told apart by Code and
                            // Title only.
                            Choice personChoice = new Choice
                            {
                                Id = 1,
                                Code = personCode,
                                IsSelected = false,
                                ImageUrl = null,
                                IsCustomEntry = false,
                                IsCustomEntryNumeric = false,
                                Title = famInfo.Value,
                                MultipleDisplayConditions = null
                            };
                            LoadedChoices.Add(personChoice);
                        }

                        // Sorted again so the added people fall into place among the question's
                        // own choices by the same keys.
                        LoadedChoices = LoadedChoices.OrderBy(c => c.ViewOrder).ThenBy(c => c.IsCustomEntry).ThenBy(c => c.IsCustomEntryNumeric).ThenBy(c => c.Code).ToList();
                    }
                    else if (Question.Type == QuestionType.SearchableSelect || Question.Type == QuestionType.ProductSelect || Question.Type == QuestionType.TitleOrderedSelect)
                    {
                        // These types break ViewOrder ties alphabetically by title instead of by
                        // code.
                        LoadedChoices = Question.Choices.OrderBy(c => c.ViewOrder).ThenBy(c => c.IsCustomEntry).ThenBy(c => c.Title).ToList();
                    }
                    else if (Question.Type == QuestionType.PriceRangeSelect || Question.Type == QuestionType.AmountRangeSelect)
                    {
                        // If any title contains a digit, shorter titles come first, so "5-10"
                        // sorts before "10-20" even though it is later alphabetically.
                        if (Question.Choices.Select(c => c.Title).Any(c => c.Any(ch => char.IsDigit(ch))))
                        {
                            LoadedChoices = Question.Choices.OrderBy(c => c.ViewOrder).ThenBy(c => c.IsCustomEntry).ThenBy(c => c.Title.Length).ThenBy(c => c.Title).ToList();
                        }
                        else
                        {
                            LoadedChoices = Question.Choices.OrderBy(c => c.ViewOrder).ThenBy(c => c.IsCustomEntry).ThenBy(c => c.Title).ToList();
                        }
                    }
                    else if (Question.Type == QuestionType.MultiSelectImage || Question.Type == QuestionType.SingleSelectImage || Question.Type == QuestionType.MultiSelect)
                    {
                        if (Question.Type == QuestionType.MultiSelectImage)
                        {
                            LoadedChoices = Question.Choices.OrderBy(a => Guid.NewGuid()).ToList();
                            if (LoadedChoices.Any(lc => lc.ViewOrder == 99))
                            {
                                //"DIĞER" seçeneği en son geliyor
                                List<Choice> lastChoices = LoadedChoices.Where(lc => lc.ViewOrder == 99).OrderBy(c => c.IsCustomEntry).ThenBy(c => c.Title.Length).ThenBy(c => c.Title).ToList();
                                foreach (Choice choice in lastChoices)
                                {
                                    LoadedChoices.Remove(choice);
                                }

                                LoadedChoices.AddRange(lastChoices);
                            }
                        }
                        else
                        {
                            LoadedChoices = Question.Choices.OrderBy(c => c.ViewOrder).ThenBy(c => c.IsCustomEntry).ThenBy(c => c.IsCustomEntryNumeric).ThenBy(c => c.Code).ToList();
                        }

                        // Both image types and the multiple choice select several answers, and
                        // this also hides the single-choice marker.
                        IsMultiSelection = true;
                        ChoiceVisible = !IsMultiSelection;
                        // MultiSelectionAnswer is the JSON written by MultiChoice_Save_Clicked.
                        if (SurveyQuestion.IsAnswered && SurveyQuestion.Answer.MultiSelectionAnswer != null)
                        {
                            // Previously saved selections of an answered question (restored below)
                            // are loaded into _choices so the maximum-selection count starts from
                            // what the member already picked.
                            List<LightChoice> lightChoices = JsonConvert.DeserializeObject<List<LightChoice>>(SurveyQuestion.Answer.MultiSelectionAnswer);

                            List<LightChoice> selectedChoices = lightChoices.Where(i => i.IsSelected).ToList();

                            foreach (LightChoice choiceAnswer in selectedChoices)
                            {
                                // Saved entries are matched to the cloned question's choices by
                                // Id.
                                Choice savedChoice = Question.Choices.Find(i => i.Id == choiceAnswer.Id);
                                _choices.Add(savedChoice);
                            }

                        }
                    }
                }

                // With no choices left the constructor stops here, before the XAML is loaded and
                // the binding context is set.
                if (LoadedChoices.Count == 0 || LoadedChoices == null)
                {
                    Console.WriteLine(LoadedChoices.Count);
                    return;
                }

                foreach (var choice in LoadedChoices)
                {
                    Choices.Add(choice);
                }

                // Init runs before InitializeComponent, so replaced titles and the removal of
                // hidden choices are in place when the view is built.
                Init();
                InitializeComponent();

                // The search bar shows only for searchable and product lists; SearchItemsCommand
                // filters them by title.
                if (Question.Type == QuestionType.SearchableSelect || Question.Type == QuestionType.ProductSelect)
                {
                    searchFilter.IsVisible = true;
                }

                var appversion = DependencyService.Get<IAppVersion>();

                // On Android at or below version 18 as reported by IAppVersion, the image grid is
                // removed and the plain list is used.
                if (appversion.GetOs() == "Android" && !appversion.IsOsVersionBiggerThan(18))
                {
                    IsImageSelection = false;
                    stackLayout.Children.Remove(collectionView);
                }

                if (item.IsAnswered)
                {
                    if (IsMultiSelection)
                    {
                        // Reads the same saved JSON that filled _choices above.
                        List<LightChoice> lightChoices = JsonConvert.DeserializeObject<List<LightChoice>>(SurveyQuestion.Answer.MultiSelectionAnswer);

                        // Backups of the custom entries' titles, for unselecting a saved typed entry.
                        _changedChoices.AddRange(Question.Choices.Where(c => c.IsCustomEntry).Select(c => c.Clone()));
                        Question.UpdateChoices(lightChoices);
                    }
                    else
                    {
                        // Person choices all share Id 1 and are rebuilt on each open, so the
                        // stored Choice itself is used rather than a lookup by Id.
                        if (Question.Type == QuestionType.FamilyPersonSelect)
                        {
                            _answerZero = item.Answer.Choice;
                        }
                        else
                            _answerZero = Question.Choices.FirstOrDefault(c => c.Id == item.Answer.Choice.Id);

                        // If no choice with the saved Id remains, _answerZero is null here and the
                        // resulting exception lands in the constructor's catch.
                        _answerZero.IsSelected = true;
                        Question.UpdateNormalChoices(_answerZero);

                        if (_answerZero.IsCustomEntry)
                        {
                            // A custom entry shows the member's typed text, which was saved as the
                            // answer text.
                            _answerZero.Title = item.Answer.Text;
                        }
                    }
                }
                else
                {
                    // An unanswered question starts with no chosen choice, so the SelectedItem
                    // assignment in OnAppearing stays null.
                    item.Answer.Choice = null;
                }



                // Bindings on this page read the properties above, so the context is set only
                // after they are final.
                BindingContext = this;

                // Placeholder text differs for product lists.
                if (Question.Type == QuestionType.ProductSelect)
                {
                    searchFilter.Placeholder = productSearch;
                }
                else
                {
                    searchFilter.Placeholder = newBill_picker_choose;
                }


            }
            catch (Exception ex)
            {
                Application.Current.MainPage.DisplayAlert(warning, ex.Message, ok);
            }
        }

        private void Init()
        {
            // The description and choice titles get their {ANSWEROF:n} tokens replaced with
            // answers given earlier.
            Question.Description = HandleReplacements(Question.Description);

            foreach (var choice in Choices)
            {
                choice.Title = HandleReplacements(choice.Title);
            }

            List<Choice> removableChoices = new List<Choice>();
            // Only choices with a DisplayCondition are evaluated; the rest stay.
            foreach (Choice choice in Choices.Where(c => !string.IsNullOrEmpty(c.DisplayCondition)))
            {
                if (!ShouldDisplayChoice(choice))
                {
                    removableChoices.Add(choice);
                }


            }
            // Removed from both lists so a later search cannot bring a hidden choice back.
            foreach (var remCh in removableChoices)
            {
                Choices.Remove(remCh);
                LoadedChoices.Remove(remCh);
            }

            // The first visible choice decides the layout: an image URL turns on image mode, but
            // AnswerControl questions always use the plain list.
            Choice firstChoice = Choices.FirstOrDefault();
            if (firstChoice != null)
            {
                if (!string.IsNullOrEmpty(firstChoice.ImageUrl))
                {
                    IsImageSelection = true;
                }

                if (SurveyQuestion.Question.AnswerControl)
                {
                    IsImageSelection = false;
                }


            }

        }

        private bool ShouldDisplayChoice(Choice choice)
        {
            // "MULTIPLE" means the conditions are in MultipleDisplayConditions and evaluated
            // together; any other value is a single IQL query evaluated against this question.
            if (choice.DisplayCondition == "MULTIPLE")
            {
                return IQLParser.EvaluateMultipleQueries(choice.MultipleDisplayConditions
                    .Select(c => c.Value), SurveyQuestion);
            }
            else
            {
                return IQLParser.EvaluateQuery(choice.DisplayCondition, SurveyQuestion);
            }
        }


        /// <summary>
        /// Replaces tokens like {ANSWEROF:12} with the answer text of the question with Id 12 in
        /// RootSqList, e.g. "Why {ANSWEROF:12}?" becomes "Why Tea?" if that answer is Tea.
        /// </summary>
        private string HandleReplacements(string str)
        {
            string retVal = str;
            IEnumerable<SurveyQuestion> listOfSQ = SurveyQuestion.RootSqList;
            // Check for replacement string {(\w+):(\d+)}
            for (Match m = Regex.Match(str, @"({(\w+):(\d+)})"); m.Success; m = m.NextMatch())
            {
                // The pattern has three groups plus the whole match, so a match has four groups:
                // the braced token, the type word and the number.
                if (m.Groups.Count == 4)
                {
                    string replaceType = m.Groups[2].Value;
                    int queryVal = int.Parse(m.Groups[3].Value);

                    string replacement = null;
                    switch (replaceType)
                    {
                        case "ANSWEROF":
                            // An unknown Id gives null, and Replace with null deletes the token
                            // from the text.
                            replacement = listOfSQ.FirstOrDefault(sq => sq.Id == queryVal)?.Answer.Text;

                            break;
                        // Other token types are left in the text; continue moves the for loop on
                        // to the next match.
                        default:
                            continue;
                    }
                    // Replacement happens in retVal while matching runs on the original str, so
                    // the match positions stay valid.
                    string token = str.Substring(m.Index, m.Length);
                    retVal = retVal.Replace(token, replacement);
                }

            }

            return retVal;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // AnswerControl questions check the result left in Settings.IsAnswerCorrect: when its
            // last pipe-separated field is "1" this page is removed. Other questions reselect the
            // restored choice, which also writes it back into the answer.
            if (Question.AnswerControl)
            {
                if (!string.IsNullOrEmpty(Settings.IsAnswerCorrect))
                {
                    List<string> columns = Settings.IsAnswerCorrect.Split('|').ToList();
                    if (columns.LastOrDefault() == "1")
                    {
                        Navigation.RemovePage(this);
                    }

                    // The flag is reset so the same result is not acted on the next time the page
                    // appears.
                    Settings.IsAnswerCorrect = "";
                }
            }
            else
                SelectedItem = _answerZero;

        }

        /// <summary>
        /// Rolls a leaf answer up its ancestors: each parent is marked answered and gets
        /// "parentCode|childCode" as ChoiceMultiCodeText and "parent text, child text" as Text.
        /// Example: parent code 4 text "Fruit", child code 12 text "Apple" gives "4|12" and "Fruit,
        /// Apple".
        /// </summary>
        private void HandleAnswerToTopLevel(SurveyQuestion sq)
        {
            var parentSq = sq.Parent;
            if (parentSq == null)
            {
                return;
            }

            parentSq.IsAnswered = true;
            string codeCombined = $"{parentSq.Answer.Choice?.Code}|{sq.Answer.Choice?.Code}";
            string titleCombined = $"{parentSq.Answer.Text}, {sq.Answer.Text}";
            parentSq.Answer.ChoiceMultiCodeText = codeCombined;
            parentSq.Answer.Text = titleCombined;
            // One level up, the grandparent combines its own code with the parent's choice code,
            // while its text takes the parent's already combined text, e.g. "Food, Fruit, Apple".
            if (parentSq.Parent != null)
            {
                HandleAnswerToTopLevel(parentSq);
            }
        }


        /// <summary>
        /// Marks sq unanswered and, for every descendant, drops the chosen choice and the answered
        /// flag; answer texts are kept.
        /// </summary>
        private void ClearAllChildren(SurveyQuestion sq)
        {
            sq.IsAnswered = false;
            foreach (var child in sq.Children)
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

            // Setting the ListView selection back to null below raises this event again; this
            // return ends that second call.
            if (e.SelectedItem == null)
                return;

            Choice item = (Choice)e.SelectedItem;
            if (IsImageSelection)
            {
                // Image mode waits 100 ms before handling the tap.
                await Task.Delay(100);
            }
            if (IsMultiSelection)
            {
                if (!item.IsSelected)
                {
                    // A limit of 0 means no limit; e.g. with a limit of 3 and three picks, a
                    // fourth is refused, while deselecting still works because the check only runs
                    // for unselected items.
                    if (SurveyQuestion.Question.MaxMultipleSelection != 0 &&
                        _choices.Count() >= SurveyQuestion.Question.MaxMultipleSelection)
                    {
                        await DisplayAlert(warning,
                            familyPersonSelectionPage_maxMessage + " " +
                            $"{SurveyQuestion.Question.MaxMultipleSelection}" + " " +
                            familyPersonSelectionPage_maxMessageContinue, ok);
                        return;
                    }
                }

                // Plain choices just toggle; clearing the list selection lets the same row be
                // tapped again.
                if (!item.IsCustomEntry)
                {
                    item.IsSelected = !item.IsSelected;
                    if (item.IsSelected == false)
                    {
                        _choices.Remove(item);
                    }
                    else
                    {
                        _choices.Add(item);
                    }
                    ((ListView)sender).SelectedItem = null;
                    return;
                }
            }

            // While the answer still points at the restored _answerZero, this event is ignored
            // once and _answerZero is cleared, so the following tap is handled normally.
            if (SurveyQuestion.Answer.Choice == _answerZero)
            {
                _answerZero = null;
                return;
            }

            // Custom entries ask for typed text; in multi mode tapping an already selected one
            // undoes it instead.
            if (item.IsCustomEntry)
            {
                var promptConfig = new PromptConfig
                {
                    OkText = ok,
                    CancelText = cancel
                };

                // DÜZENLE - işaretini kaldır 
                if (IsMultiSelection)
                {
                    if (item.IsSelected == true)
                    {
                        // The backup made when the text was typed, or when a saved answer was
                        // restored, gives the old title back.
                        Choice changedChoice =
                            _changedChoices.Find(c => c.Id == item.Id);
                        item.Title = changedChoice.Title;
                        _changedChoices.Remove(changedChoice);

                        item.IsSelected = false;
                        ((ListView)sender).SelectedItem = null;
                        _choices.Remove(item);
                        return;
                    }
                }

                // Numeric entries get a number keyboard and a prompt title; others use name input.
                if (item.IsCustomEntryNumeric)
                {
                    promptConfig.InputType = InputType.Number;
                    promptConfig.SetTitle(familyPersonSelectionPage_mlWarning);
                }
                else
                {
                    promptConfig.InputType = InputType.Name;
                }

                var result = await UserDialogs.Instance.PromptAsync(promptConfig);

                if (!result.Ok)
                {
                    ListView lv = (ListView)sender;
                    lv.SelectedItem = null;
                    return;
                }

                // Typed text shorter than three characters is refused and the selection cleared.
                if (result.Text.Length < 3)
                {
                    await DisplayAlert(warning, selectQuestionPage_noLessThanThree, ok);
                    ListView lv = (ListView)sender;
                    lv.SelectedItem = null;
                    return;
                }

                // In single mode the typed text is the answer text; in multi mode it also becomes
                // the choice title, after a backup of the old title is kept.
                SurveyQuestion.Answer.Text = result.Text;
                item.IsSelected = true;
                if (IsMultiSelection)
                {
                    _changedChoices.Add(item.Clone());
                    item.Title = result.Text;
                    item.IsSelected = true;
                    _choices.Add(item);
                    ((ListView)sender).SelectedItem = null;
                    return;
                }
            }
            else
            {
                // A plain pick answers with the choice's title, which the summary, the parents'
                // combined text and {ANSWEROF:n} read.
                SurveyQuestion.Answer.Text = item.Title;
            }

            // A top-level question with sub-questions drops the answers of its own subtree and of
            // every later top-level question; any other question only clears later top-level
            // questions.
            if (SurveyQuestion.Parent == null
                && SurveyQuestion.Children.Count > 0)
            {
                ClearAllChildren(SurveyQuestion);
                foreach (var sq in SurveyQuestion.RootSqList.Where(rsq => rsq.Question.Order > SurveyQuestion.Question.Order))
                {
                    ClearAllChildren(sq);
                }
            }
            else
            {
                ClearNextQuestions();
            }

            // The callback sees the answer after the clearing.
            _callback?.Invoke(SurveyQuestion);

            // Leaf questions are marked answered or rolled up; a top-level question with children
            // stays unanswered, since ClearAllChildren just reset it.
            HandleMultiLevelQuestion();

            // AnswerControl questions open SurveyAnswerControlPage modally and keep this page on
            // the stack; OnAppearing then decides whether to remove it.
            if (SurveyQuestion.Question.AnswerControl)
            {
                //KATEGORİ SECIMI SONRASI IMAGE DOĞRULA
                await Navigation.PushModalAsync(new SurveyAnswerControlPage(item, SurveyQuestion.Question));
            }
            else
                Navigation.RemovePage(this);
        }

        /// <summary>
        /// Climbs to the top-level ancestor and clears every top-level question with a higher
        /// Question.Order, so all questions after this branch lose their answers.
        /// </summary>
        private void ClearNextQuestions()
        {
            //choose root sq to clear next questions
            SurveyQuestion rootSq = SurveyQuestion;
            while (rootSq.Parent != null)
            {
                rootSq = rootSq.Parent;
            }
            foreach (var sq in SurveyQuestion.RootSqList.Where(rsq => rsq.Question.Order > rootSq.Question.Order))
            {
                ClearAllChildren(sq);
            }
        }

        /// <summary>
        /// Only leaves change here: a top-level leaf is marked answered, a nested leaf rolls its
        /// answer up, and a question with children is left as is.
        /// </summary>
        private void HandleMultiLevelQuestion()
        {
            // Handle Multi Level Question
            if (SurveyQuestion.Parent == null && SurveyQuestion.Children.Count == 0)
            {
                SurveyQuestion.IsAnswered = true;
            }
            else if (SurveyQuestion.Parent != null && SurveyQuestion.Children.Count == 0)
            {
                HandleAnswerToTopLevel(SurveyQuestion);
            }
        }

        /// <summary>
        /// Stores every choice's state as JSON, the format the constructor reads back, and marks
        /// the question answered only if at least one choice is selected.
        /// </summary>
        private void MultiChoice_Save_Clicked(object sender, EventArgs e)
        {
            SurveyQuestion.Answer.MultiSelectionAnswer = JsonConvert.SerializeObject(Question.LightChoices);
            if (Question.Choices.Any(c => c.IsSelected) == false)
            {
                SurveyQuestion.IsAnswered = false;
            }
            else
            {
                SurveyQuestion.IsAnswered = true;
            }

            _callback?.Invoke(SurveyQuestion);

            // Later questions are cleared after the callback runs.
            ClearNextQuestions();

            Navigation.RemovePage(this);
        }

        private void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            SearchItemsCommand(e.NewTextValue);
        }

        /// <summary>
        /// Input of one or two characters leaves the current list unchanged; an empty string
        /// restores the full list.
        /// </summary>
        public void SearchItemsCommand(string str)
        {
            try
            {
                IsBusy = true;

                List<Choice> newChoices = new List<Choice>();
                if (str.Length > 2)
                {
                    Choices.Clear();

                    // Matching is case-insensitive and folds Turkish letters, e.g. the title "Çay"
                    // matches the search "cay".
                    newChoices = LoadedChoices
                        .Where(x => ToInvariantCapableString(x.Title.ToLowerInvariant()).Contains(ToInvariantCapableString(str.ToLowerInvariant()))).ToList();
                }
                else if (string.IsNullOrEmpty(str))
                {
                    Choices.Clear();
                    newChoices = LoadedChoices.ToList();
                }

                foreach (var choice in newChoices)
                {
                    Choices.Add(choice);
                }
                IsBusy = false;
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex);
            }
        }

        /// <summary>
        /// Maps ş, ç, ö, ü, ı and ğ to s, c, o, u, i and g; callers lower the text first, so only
        /// lowercase forms need mapping.
        /// </summary>
        private string ToInvariantCapableString(string input)
        {
            return input.Replace('ş', 's').Replace('ç', 'c').Replace('ö', 'o').Replace('ü', 'u').Replace('ı', 'i').Replace('ğ', 'g');
        }
    }
}
