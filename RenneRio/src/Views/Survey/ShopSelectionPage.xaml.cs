/*
 * Lets the user pick a shop for a survey question: each time the page appears it downloads the
 * project's shops, fills the bound Shops list and, for Shop-type questions, adds an extra
 * free-text row. The search bar refilters that list from LoadedShops. Tapping a row writes the
 * shop into the question's answer, broadcasts it over MessagingCenter and pops the page.
 */
using Acr.UserDialogs;
using BrivoRia.Models;
using BrivoRia.Shared.Models;
using RenneRio.Helpers;
using RenneRio.Models;
using RenneRio.Services;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneRio.Views.Survey
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ShopSelectionPage : ContentPage
    {
        /// <summary>
        /// These localized texts fall back to an empty string when a key has no value, so bindings
        /// never get null.
        /// </summary>
        public string shops_searchbar_search => LanguageManager.Instance.GetValue("shops_searchbar_search") ?? "";
        public string ok => LanguageManager.Instance.GetValue("ok") ?? "";
        public string warning => LanguageManager.Instance.GetValue("warning") ?? "";
        public string cancel => LanguageManager.Instance.GetValue("cancel") ?? "";
        public string selection_label_market => LanguageManager.Instance.GetValue("selection_label_market") ?? "";
        public ObservableCollection<IndShop> Shops { get; set; }
        public SurveyQuestion SurveyQuestion { get; }
        public Project Project { get; set; }
        public Question Question { get; }
        public List<IndShop> LoadedShops { get; set; } = new List<IndShop>();
        public bool IsImageSelection { get; set; }
        public bool IsNormalSelection => !IsImageSelection;
        private Action<SurveyQuestion> _callback;
        private List<IndShop> _shop = new List<IndShop>();
        private IndShop otherShop { get; set; } = new IndShop();
        IndShop _selectedItem;
        public bool IsMultiSelection { get; set; } = false;
        /// <summary>
        /// The setter also writes the shop into SurveyQuestion.Answer, so Answer must be non-null
        /// before anything sets this.
        /// </summary>
        public IndShop SelectedItem
        {
            get => _selectedItem;
            set
            {
                _selectedItem = value;
                SurveyQuestion.Answer.Shop = value;
                OnPropertyChanged(nameof(SelectedItem));
            }
        }

        public ShopSelectionPage(SurveyQuestion item, Project project, Action<SurveyQuestion> callback = null)
        {
            SurveyQuestion = item;
            _callback = callback;
            Project = project;
            Question = SurveyQuestion.Question.Clone();
            // The title is set before InitializeComponent, and BindingContext is set to the page
            // itself so the XAML binds to these properties.
            Title = selection_label_market;
            Shops = new ObservableCollection<IndShop>();
            InitializeComponent();
            BindingContext = this;
        }

        /// <summary>
        /// This runs on every appearance, including a return from a pushed page, so the list is
        /// reloaded each time.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            await ExecuteLoadItemsCommand();
        }

        async Task ExecuteLoadItemsCommand()
        {
            // The IsBusy guard drops a second load that starts while one is still running; the
            // finally block clears it even when the load fails.
            if (IsBusy) return;

            IsBusy = true;

            try
            {
                Shops.Clear();
                // Project must be set, since its Id builds the request path.
                var json = await ServiceHelper.CmosHttpGet($"Shops/{Project.Id}");

                // A failed request or bad JSON is caught below and shown, which leaves Shops
                // empty and LoadedShops unchanged.
                LoadedShops = JsonConvert.DeserializeObject<List<IndShop>>(json);

                if (SurveyQuestion.Question.Type == QuestionType.Shop)
                {
                    // The custom row's fields are reassigned on each load, which puts back the
                    // default name after a user typed one.
                    otherShop.Code = "9999999";
                    otherShop.PK = "9999999";
                    otherShop.IsActive = true;
                    otherShop.IsCustomEntry = true;
                    otherShop.Project = Project;
                    otherShop.ShopName = "Diğer (Açık uçlu giriniz)";
                }
                foreach (var item in LoadedShops)
                {
                    Shops.Add(item);
                }
                // The custom row is added after the real shops so it always sits last.
                if (SurveyQuestion.Question.Type == QuestionType.Shop)
                {
                    Shops.Add(otherShop);
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex);
                await DisplayAlert(warning, ex.Message, ok);
            }
            finally
            {
                IsBusy = false;
            }
        }

        void SearchItemsCommand(string str)
        {
            try
            {
                Shops.Clear();

                var items = new List<IndShop>();

                // Searching starts only at three characters. One or two characters leave the list
                // empty, and an empty or null text restores all loaded shops and the "other"
                // entry.
                if (str != null && str.Length > 2)
                {
                    // Both sides are lowered and then have Turkish letters folded, so matching
                    // ignores case and these accents: the name "Çiçek" becomes "cicek", which
                    // contains the typed "cic". A shop with a null name throws here; the catch
                    // only logs it, and the list stays cleared.
                    items = LoadedShops.Where(x => ToInvariantCapableString(x.ShopName.ToLowerInvariant()).Contains(ToInvariantCapableString(str.ToLowerInvariant()))).ToList();

                    if (SurveyQuestion.Question.Type == QuestionType.Shop)
                    {
                        items.Add(otherShop);
                    }
                }
                else if (string.IsNullOrEmpty(str))
                {
                    items = LoadedShops.ToList();

                    if (SurveyQuestion.Question.Type == QuestionType.Shop)
                    {
                        items.Add(otherShop);
                    }
                }
                foreach (var item in items)
                {
                    Shops.Add(item);
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex);
            }
        }

        string ToInvariantCapableString(string input)
        {
            // Only lowercase letters are mapped, so input must be lowered first, as the search
            // does.
            return input.Replace('ş', 's').Replace('ç', 'c').Replace('ö', 'o').Replace('ü', 'u').Replace('ı', 'i').Replace('ğ', 'g');
        }



        async void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            var item = args.SelectedItem as IndShop;

            // Setting SelectedItem to null below raises this event again with no item, which
            // returns here.
            if (item == null)
                return;

            var config = new PromptConfig { OkText = ok, CancelText = cancel };

            if (SurveyQuestion.Question.Type == QuestionType.Shop)
            {
                if (item.IsCustomEntry)
                {
                    config.InputType = InputType.Name;
                    var result = await UserDialogs.Instance.PromptAsync(config);
                    if (!result.Ok)
                    {
                        // Clearing the selection on cancel lets the user tap the same row again.
                        var lv = (ListView)sender;
                        lv.SelectedItem = null;
                        return;
                    }
                    else
                    {
                        // This overwrites the name on the shared otherShop instance, so the typed
                        // text stays on that row until the next load resets it.
                        item.ShopName = result.Text;
                    }
                }
                // Subscribers receive the shop before the answer fields are filled in.
                MessagingCenter.Send(this, "SelectShop", item);
                // The answer text joins name and code with a pipe, e.g. "Market|12" with
                // ChoiceCode 12; a code that is not an integer leaves ChoiceCode at 0.
                SurveyQuestion.Answer.Text = item.ShopName + "|" + item.Code;
                int.TryParse(item.Code, out int intCode);
                SurveyQuestion.Answer.ChoiceCode = intCode;
                SurveyQuestion.IsAnswered = true;
                // Clearing the selection before popping keeps the row from staying highlighted if
                // the page is shown again.
                ItemsListView.SelectedItem = null;
                await Navigation.PopAsync();
            }
            else
            {
                MessagingCenter.Send(this, "SelectShop", item);
                SurveyQuestion.Answer.Text = item.ShopName + "|" + item.Code;
                int.TryParse(item.Code, out int intCode);
                SurveyQuestion.Answer.ChoiceCode = intCode;
                SurveyQuestion.IsAnswered = true;
                ItemsListView.SelectedItem = null;
                await Navigation.PopAsync();
            }
        }

        private void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Each keystroke refilters from LoadedShops, so no extra request is made while typing.
            SearchItemsCommand(e.NewTextValue);
        }
    }
}
