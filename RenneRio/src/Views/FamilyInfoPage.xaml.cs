/*
 * Code-behind for a page that binds to itself and shows the signed-in family's household, people
 * and scores. Display text comes from LanguageManager, family values come from Settings, and
 * layout direction follows the current language. Each time the page appears it fetches the
 * family's scores and replaces Scores, which raises change notification so bound views refresh.
 * Two click handlers hand a URI to the device: one places a call, the other opens the gift system
 * address from Settings.
 */
using System;
using System.Collections.Generic;
using RenneRio.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BrivoRia.Shared.Models;
using RenneRio.Services;
using Newtonsoft.Json;

namespace RenneRio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FamilyInfoPage : ContentPage
    {
        /// <summary>
        /// Each text getter looks up LanguageManager on every read and falls back to an empty
        /// string when the lookup returns null.
        /// </summary>
        public string familyInfo_contentpage_title
        {
            get { return LanguageManager.Instance.GetValue("familyInfo_contentpage_title") ?? ""; }
        }

        public string familyInfo_toolbaritem_signOut
        {
            get { return LanguageManager.Instance.GetValue("familyInfo_toolbaritem_signOut") ?? ""; }
        }

        public string familyInfoPage_giftSystem
        {
            get { return LanguageManager.Instance.GetValue("familyInfoPage_giftSystem") ?? ""; }
        }
        public string familyInfo_label_household
        {
            // Puts the family code into the {FAMILYCODE} placeholder, e.g. "Household
            // {FAMILYCODE}" with FamilyCode "A12" gives "Household A12".
            get { return LanguageManager.Instance.GetValue("familyInfo_label_household").Replace("{FAMILYCODE}", FamilyCode); }
        }
        public string familyInfo_listview_household
        {
            get { return LanguageManager.Instance.GetValue("familyInfo_listview_household") ?? ""; }
        }
        public string familyInfo_listview_point
        {
            get { return LanguageManager.Instance.GetValue("familyInfo_listview_point") ?? ""; }
        }

        private List<Project> _projects;
        public FlowDirection rightToLeft
        {
            get { return LanguageManager.Instance.IsRightToLeft() ? FlowDirection.RightToLeft : FlowDirection.LeftToRight; }
        }
        public bool IsGiftSystemVisible
        {
            get
            {
                return _isGiftSystemVisible;
            }
            set
            {
                _isGiftSystemVisible = value;
                // Raising change notification here lets XAML bindings on this page pick up values
                // assigned after the page is built.
                OnPropertyChanged(nameof(IsGiftSystemVisible));
            }
        }
        public Dictionary<string, string> PersonCodes
        {
            get => _personCodes;
            set
            {
                _personCodes = value;
                OnPropertyChanged(nameof(PersonCodes));
            }
        }
        public List<Project> Projects
        {
            get => _projects;
            set
            {
                _projects = value;
                OnPropertyChanged(nameof(Projects));
            }
        }
        public Dictionary<string, int> Scores
        {
            get => _scores;
            set
            {
                _scores = value;
                OnPropertyChanged(nameof(Scores));
            }
        }
        public string FamilyName { get; set; }
        /// <summary>
        /// Field initializers run before the constructor body, so these read Settings at the moment
        /// the page is constructed.
        /// </summary>
        public Dictionary<string, string> _personCodes = Settings.PersonCodes;
        private Dictionary<string, int> _scores = new Dictionary<string, int>();
        public string FamilyCode { get; set; } = Settings.FamilyCode;
        private bool _isGiftSystemVisible;

        public FamilyInfoPage()
        {
            IsGiftSystemVisible = Settings.IsGiftSystem;
            FamilyName = Settings.FamilyName;
            // The page is its own binding context, so bindings declared in XAML resolve against
            // these properties.
            BindingContext = this;
            InitializeComponent();

        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Skips a second fetch while one is still pending; the finally block clears the flag
            // even when the request throws.
            if (IsBusy)
                return;
            try
            {
                IsBusy = true;
                string result = await ServiceHelper.CmosHttpGet("ScoresForFamily?familyCode=" + FamilyCode);
                // A null response leaves the scores already shown unchanged.
                if (result != null)
                {
                    // Assigning a new dictionary goes through the setter and notifies bindings,
                    // which changing the old dictionary in place would not.
                    Scores = JsonConvert.DeserializeObject<Dictionary<string, int>>(result);
                }
            }
            catch (Exception)
            {
                // A failed request or an unreadable answer leaves the previous Scores in place.
            }
            finally
            {
                IsBusy = false;
            }


        }

        private void CallForHelpClick(object sender, EventArgs e)
        {
            Device.OpenUri(new Uri("tel:+905550000000"));
        }

        private void OpenGiftSystem_Clicked(object sender, EventArgs e)
        {
            // The target address is read from Settings at click time.
            Device.OpenUri(new Uri(Settings.GifySystemURL));
        }
    }
}
