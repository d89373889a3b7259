/*
 * Tabbed page whose tab titles are localized strings looked up through LanguageManager. The page
 * binds to itself. Each time it appears, it copies the current lookups into tabHouse and tabScore
 * and raises change notifications so the bound titles refresh.
 */
using RenneRio.Services;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Xaml;
using Application = Xamarin.Forms.Application;

namespace RenneRio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TabFamilyInfoPage : Xamarin.Forms.TabbedPage
    {
        /// <summary>
        /// Each read performs a fresh lookup and returns an empty string when the lookup gives
        /// null.
        /// </summary>
        public string welcome_button_household => LanguageManager.Instance.GetValue("welcome_button_household") ?? "";
        public string tabFamilyScorePage_scorePart => LanguageManager.Instance.GetValue("tabFamilyScorePage_scorePart") ?? "";
        public string tabFamilyScorePage_familyPart => LanguageManager.Instance.GetValue("tabFamilyScorePage_familyPart") ?? "";
        public string tabScore { get; set; }
        public string tabHouse { get; set; }
        public TabFamilyInfoPage()
        {
            On<Android>().SetToolbarPlacement(ToolbarPlacement.Bottom);
            InitializeComponent();
            // XAML bindings resolve against this page's own properties.
            BindingContext = this;
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Because this runs on every appearance, a changed language shows when the page is
            // shown again.
            tabHouse = tabFamilyScorePage_familyPart;
            tabScore = tabFamilyScorePage_scorePart;
            // The tab properties are plain auto-properties that never notify, so without these
            // calls the titles keep their old values.
            OnPropertyChanged(nameof(tabHouse));
            OnPropertyChanged(nameof(tabScore));
        }
    }
}
