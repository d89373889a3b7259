/*
 * Lets the user answer one survey question by picking either a shop from a filterable list (choice
 * questions) or a product found through a server search (every other question type). The
 * constructor picks the mode from the question type, OnAppearing loads the shop list, and the
 * search bar handlers fill Products or narrow LoadedChoices. Selection handlers write the pick
 * into SurveyQuestion.Answer, either through the SelectedItem and SelectedShop setters or by
 * storing prompted text for custom entries, then invoke the optional callback and pop the page.
 * Custom product entries on questions with AnswerControl go through a detail page, and the answer
 * is completed in OnAppearing when this page reappears with Settings.IsProductSelected set.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using Acr.UserDialogs;
using BrivoRia.Shared.Models;
using BrivoRia.Shared.Models.Requests;
using RenneRio.Helpers;
using RenneRio.Models;
using RenneRio.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneRio.Views.Survey
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SearchSelectionPage : ContentPage
    {
        #region WarningMessages

        /// <summary>
        /// Each text is looked up afresh on every read, so bindings see the current language, and a
        /// missing key yields an empty string instead of null.
        /// </summary>
        public string warning => LanguageManager.Instance.GetValue("warning") ?? "";
        public string ok => LanguageManager.Instance.GetValue("ok") ?? "";
        public string cancel => LanguageManager.Instance.GetValue("cancel") ?? "";
        public string error => LanguageManager.Instance.GetValue("error") ?? "";
        public string selectQuestionPage_noLessThanThree => LanguageManager.Instance.GetValue("selectQuestionPage_noLessThanThree") ?? "";
        public string newBill_picker_choose => LanguageManager.Instance.GetValue("newBill_picker_choose") ?? "";
        public string productSearch => LanguageManager.Instance.GetValue("productSearch") ?? "";
        public string familyPersonSelectionPage_maxMessage => LanguageManager.Instance.GetValue("familyPersonSelectionPage_maxMessage") ?? "";
        public string familyPersonSelectionPage_maxMessageContinue => LanguageManager.Instance.GetValue("familyPersonSelectionPage_maxMessageContinue") ?? "";
        public string familyPersonSelectionPage_mlWarning => LanguageManager.Instance.GetValue("familyPersonSelectionPage_mlWarning") ?? "";
        public string surveySearchSelectionPage => LanguageManager.Instance.GetValue("surveySearchSelectionPage") ?? "";
        public string surveySearchSelectionPage_EmptyText => LanguageManager.Instance.GetValue("surveySearchSelectionPage_EmptyText") ?? "";
        public string surveySearchSelectionPage_BrandText => LanguageManager.Instance.GetValue("surveySearchSelectionPage_BrandText") ?? "";
        public string surveySearchSelectionPage_ProdText => LanguageManager.Instance.GetValue("surveySearchSelectionPage_ProdText") ?? "";

        /// <summary>
        /// Evaluated on each read, so the page's flow direction follows whatever LanguageManager
        /// reports at that moment.
        /// </summary>
        public FlowDirection rightToLeft
        {
            get { return LanguageManager.Instance.IsRightToLeft() ? FlowDirection.RightToLeft : FlowDirection.LeftToRight; }
        }
        #endregion

        #region Variables
        public Project _project { get; set; }
        public Question Question { get; set; }
        public SurveyQuestion SurveyQuestion { get; set; }
        SearchProduct _selectedItem;
        SearchProduct _answerZero;
        SurveyShops _selectedShop;
        SurveyShops _shopZero;
        private Action<SurveyQuestion> _callback;
        private ObservableCollection<SurveyShops> loadedChoices;
        private int lastIndex;
        /// <summary>
        /// The setter raises change notification because filtering replaces the whole collection
        /// rather than editing it, and the list must rebind to the new instance.
        /// </summary>
        public ObservableCollection<SurveyShops> LoadedChoices
        {
            get { return loadedChoices; }
            set { loadedChoices = value; OnPropertyChanged("LoadedChoices"); }
        }
        #endregion
        /// <summary>
        /// Mode flags set once in the constructor for binding: IsChoice and IsChoiceSearch are true
        /// together for choice questions, IsProduct otherwise.
        /// </summary>
        public bool IsProduct { get; set; }
        public bool IsChoice { get; set; }
        public bool IsChoiceSearch { get; set; }
        public bool ChoiceVisible { get; set; } = true;

        /// <summary>
        /// Writes through to SurveyQuestion.Answer.Product, so any assignment, from a binding or
        /// from the no-result path of the search handler, records the answer at once;
        /// SurveyQuestion must already be set.
        /// </summary>
        public SearchProduct SelectedItem
        {
            get => _selectedItem; set
            {
                _selectedItem = value;
                SurveyQuestion.Answer.Product = value;
                OnPropertyChanged("SelectedItem");
            }
        }
        /// <summary>
        /// Same write-through as SelectedItem, storing the shop in
        /// SurveyQuestion.Answer.SurveyShops.
        /// </summary>
        public SurveyShops SelectedShop
        {
            get => _selectedShop; set
            {
                _selectedShop = value;
                SurveyQuestion.Answer.SurveyShops = value;
                OnPropertyChanged("SelectedShop");
            }
        }

        public SearchProduct SearchProduct { get; set; } = new SearchProduct();
        private SurveyServices Services = new SurveyServices();
        public List<SearchProduct> searchProduct { get; set; } = new List<SearchProduct>();
        public ObservableCollection<SearchProduct> Products { get; set; } = new ObservableCollection<SearchProduct>();
        public ObservableCollection<SurveyShops> SurveyShops { get; set; } = new ObservableCollection<SurveyShops>();
        List<Choice> items { get; set; } = new List<Choice>();




        /// <summary>
        /// The callback receives the same SurveyQuestion instance after an answer is stored, and
        /// may be null.
        /// </summary>
        public SearchSelectionPage(SurveyQuestion surveyQuestion, Project project, Action<SurveyQuestion> callback = null)
        {
            IsProduct = false;
            IsChoiceSearch = false;
            IsChoice = false;

            if (surveyQuestion.Question.Type == QuestionType.Choice)
            {
                IsProduct = false;
                IsChoiceSearch = true;
                IsChoice = true;
                // Stays busy until OnAppearing has loaded the shops.
                IsBusy = true;
            }
            else
            {
                IsProduct = true;
                IsChoiceSearch = false;
                IsChoice = false;
            }

            _project = project;
            // Assigned before InitializeComponent so the write-through setters and bindings find
            // SurveyQuestion already in place.
            SurveyQuestion = surveyQuestion;
            _callback = callback;
            // This cloned copy is the one consulted for AnswerControl, while type checks read
            // SurveyQuestion.Question.
            Question = SurveyQuestion.Question.Clone();
            InitializeComponent();


            // Set after InitializeComponent so XAML bindings resolve against this page's own
            // properties.
            BindingContext = this;
        }

        protected async override void OnAppearing()
        {
            // When the flag is on, the current SelectedItem is marked selected, the flag is reset
            // so it acts only once, the callback runs and the page closes; the method does not
            // return after PopAsync, so the shop loading below still runs.
            if (Settings.IsProductSelected)
            {
                SelectedItem.IsSelected = true;
                Settings.IsProductSelected = false;
                _callback?.Invoke(SurveyQuestion);
                await Navigation.PopAsync();
            }
            // Shops are appended into the existing SurveyShops collection, which then becomes the
            // displayed list, so LoadedChoices and SurveyShops are the same instance until a
            // filter replaces it.
            List<SurveyShops> shops = await Services.GetSurveyShops();
            foreach (var shop in shops)
            {
                SurveyShops.Add(shop);
            }

            IsBusy = false;
            LoadedChoices = SurveyShops;
            base.OnAppearing();
        }
        private async void SearchBar_SearchButtonPressed(object sender, EventArgs e)
        {
            string searchText = " ";
            try
            {
                IsBusy = true;
                // The two boxes are combined: both filled gives "A B", one empty uses the other,
                // and both empty gives an empty string that becomes null. For example "süt" and an
                // empty second box send "sut".
                if (!string.IsNullOrEmpty(searchFilter.Text) && !string.IsNullOrEmpty(searchFilter2.Text))
                {
                    searchText = ToInvariantCapableString(searchFilter.Text + " " + searchFilter2.Text);
                }

                if ((string.IsNullOrEmpty(searchFilter.Text) || string.IsNullOrEmpty(searchFilter2.Text))
                    )
                {
                    if (string.IsNullOrEmpty(searchFilter.Text))
                        searchText = ToInvariantCapableString(searchFilter2.Text ?? "");
                    else if (string.IsNullOrEmpty(searchFilter2.Text))
                        searchText = ToInvariantCapableString(searchFilter.Text ?? "");

                    // Both boxes empty lands here with "", so the request goes out with a null
                    // SearchText.
                    if (string.IsNullOrEmpty(searchText))
                    {
                        searchText = null;
                    }
                }

                Products.Clear();


                var req = new SearchProductRequest() { ProjectId = _project.Id, SearchText = searchText };
                List<SearchProduct> foundProducts = await Services.SearchProduct(req);
                // No results on an AnswerControl question fall back to the service's other
                // product, assigned through SelectedItem so it becomes the answer while the list
                // stays empty.
                if (foundProducts.Count == 0 && Question.AnswerControl)
                {
                    var otherProduct = await Services.GetOtherProduct();
                    SelectedItem = otherProduct;
                }
                else
                {
                    foreach (var product in foundProducts)
                    {
                        Products.Add(product);
                    }
                    IsBusy = false;
                }
            }
            catch (Exception ex)
            {
                IsBusy = false;
                // A null or empty search text means both boxes were empty, so the failure is
                // reported with the empty-search message instead of the exception text.
                if (string.IsNullOrEmpty(searchText))
                {
                    await DisplayAlert(error, surveySearchSelectionPage_EmptyText, ok);
                }
                else
                    await DisplayAlert(error, ex.Message, ok);
            }
        }

        private void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            SearchItemsCommand(e.NewTextValue);
        }

        /// <summary>
        /// Filters shops only for choice questions; product questions ignore typing and search when
        /// the search button is pressed.
        /// </summary>
        public void SearchItemsCommand(string str)
        {
            try
            {
                if (SurveyQuestion.Question.Type == QuestionType.Choice)
                {
                    IsBusy = true;

                    // The custom-entry row is held aside and appended after filtering, so it stays
                    // the last row whatever is typed.
                    var item = SurveyShops.FirstOrDefault(x => x.IsCustomEntry);
                    // One character leaves the current list unchanged, two or more filter it, and
                    // clearing the box restores the full SurveyShops collection.
                    if (str.Length > 1)
                    {
                        // Both sides go through the same lower-casing and character folding before
                        // Contains (the folding maps lowercase letters only). This makes the match
                        // ignore case and these letter variants, so "sok" finds "ŞOK".
                        LoadedChoices = SurveyShops.Where(x => !x.IsCustomEntry && ToInvariantCapableString(x.ShopName.ToLowerInvariant()).Contains(ToInvariantCapableString(str.ToLowerInvariant())))
                            .ToObservableCollection();
                        LoadedChoices.Add(item);
                    }

                    else if (string.IsNullOrEmpty(str))
                        LoadedChoices = SurveyShops;

                    IsBusy = false;

                }

            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex);
            }
        }


        /// <summary>
        /// Recursively marks sq unanswered and, for every descendant, clears the product and the
        /// answered flag; sq's own product is left as is. Leaf children are handled by the loop, so
        /// recursion is needed only for children that have children.
        /// </summary>
        private void ClearAllChildren(SurveyQuestion sq)
        {
            sq.IsAnswered = false;
            foreach (var child in sq.Children)
            {
                child.Answer.Product = null;
                child.IsAnswered = false;
                if (child.Children.Count > 0)
                {
                    ClearAllChildren(child);
                }
            }
        }

        /// <summary>
        /// Climbs Parent links to the top-level question, then clears every top-level question in
        /// RootSqList with a greater Order. For example, from a child of the question with Order 3,
        /// the trees with Orders 4 and 5 are cleared while 1 to 3 stay untouched.
        /// </summary>
        private void ClearNextQuestions()
        {
            var rootSq = SurveyQuestion;
            while (rootSq.Parent != null)
            {
                rootSq = rootSq.Parent;
            }

            foreach (var rsq in SurveyQuestion.RootSqList.Where(rsq => rsq.Question.Order > rootSq.Question.Order))
            {
                ClearAllChildren(rsq);
            }
        }
        /// <summary>
        /// Folds Turkish letters so accented and plain spellings compare equal, e.g. "süt" becomes
        /// "sut". Plain 'i' becomes dotless 'ı', and since both sides of a comparison pass through
        /// here, matches still agree.
        /// </summary>
        private string ToInvariantCapableString(string input)
        {
            return input.Replace('ş', 's').Replace('ç', 'c').Replace('ö', 'o').Replace('ü', 'u').Replace('i', 'ı').Replace('ğ', 'g');
        }

        private async void listViewChoice_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                if (e.SelectedItem != null)
                {
                    SurveyShops item = (SurveyShops)e.SelectedItem;
                    // _shopZero starts null and is only cleared here, so while it is null this
                    // check matches whenever the answer holds no shop, and the event ends without
                    // storing anything.
                    if (SurveyQuestion.Answer.SurveyShops == _shopZero)
                    {
                        _shopZero = null;
                        return;
                    }
                    // The custom row asks for free text; cancelling or entering fewer than 3
                    // characters clears the ListView selection so the same row raises ItemSelected
                    // again on the next tap.
                    if (item.IsCustomEntry)
                    {
                        var config = new PromptConfig()
                        {
                            OkText = ok,
                            CancelText = cancel,
                        };
                        config.InputType = InputType.Name;
                        var result = await UserDialogs.Instance.PromptAsync(config);

                        if (!result.Ok)
                        {
                            var lv = (ListView)sender;
                            lv.SelectedItem = null;
                            return;
                        }
                        if (result.Text.Length < 3)
                        {
                            await DisplayAlert(warning, selectQuestionPage_noLessThanThree, ok);
                            var lv = (ListView)sender;
                            lv.SelectedItem = null;
                            return;
                        }
                        // The typed text is the answer; the row itself is only flagged as
                        // selected.
                        SurveyQuestion.Answer.Text = result.Text;
                        item.IsSelected = true;
                    }

                    // The callback runs before PopAsync so the caller sees the updated answer as
                    // this page closes.
                    _callback?.Invoke(SurveyQuestion);
                    await Navigation.PopAsync();
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert(error, ex.Message, ok);
            }
        }

        private async void ProductSelectedEvent(object sender, SelectedItemChangedEventArgs e)
        {
            try { 
            if (e.SelectedItem != null)
            {
                SearchProduct item = (SearchProduct)e.SelectedItem;
                lastIndex = e.SelectedItemIndex;
                // Same one-shot guard as the shop list, comparing the stored product with
                // _answerZero.
                if (SurveyQuestion.Answer.Product == _answerZero)
                {
                    _answerZero = null;
                    return;
                }

                // On AnswerControl questions a custom product is completed on a detail page
                // instead of a prompt; this page stays open, and when it reappears OnAppearing
                // finishes the answer if Settings.IsProductSelected has been set.
                if (item.IsCustomEntry && Question.AnswerControl)
                {
                    SurveySearchProductDetailPage detailPage = new SurveySearchProductDetailPage(SurveyQuestion, item);
                    await Navigation.PushAsync(detailPage);
                }
                else
                {
                    // Without AnswerControl a custom product gets the same three-character text
                    // prompt as custom shops.
                    if (item.IsCustomEntry)
                    {
                        var config = new PromptConfig()
                        {
                            OkText = ok,
                            CancelText = cancel,
                        };
                        config.InputType = InputType.Name;
                        var result = await UserDialogs.Instance.PromptAsync(config);

                        if (!result.Ok)
                        {
                            var lv = (ListView)sender;
                            lv.SelectedItem = null;
                            return;
                        }
                        if (result.Text.Length < 3)
                        {
                            await DisplayAlert(warning, selectQuestionPage_noLessThanThree, ok);
                            var lv = (ListView)sender;
                            lv.SelectedItem = null;
                            return;
                        }
                        SurveyQuestion.Answer.Text = result.Text;
                        item.IsSelected = true;
                    }

                    // As with shops, the callback runs first and then the page closes.
                    _callback?.Invoke(SurveyQuestion);
                    await Navigation.PopAsync();
                }

            }
            }
            catch (Exception ex)
            {
                await DisplayAlert("asd", ex.Message, "cancel");
            }
        }
    }
}
