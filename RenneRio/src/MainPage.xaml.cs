/*
 * Builds the app's side drawer menu and turns each selection into an action. The constructor fills
 * menuList from localized titles and per-feature settings flags, drops hidden entries, binds the
 * list to the drawer and shows WelcomePage as the detail page. OnMenuItemSelected clears the list
 * selection, dispatches on MenuType and then closes the drawer. The chosen entry opens a popup,
 * opens the share sheet, shows a new detail page or resets the app. Changing language and logging
 * out both replace Application.Current.MainPage, so this page is thrown away rather than updated
 * in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RenneRio.Helpers;
using RenneRio.Models;
using RenneRio.Services;
using RenneRio.Views;
using RenneRio.Views.Shared;
using Plugin.Share;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneRio
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : MasterDetailPage
    {

        #region Lang
        /// <summary>
        /// The localized template's {FAMILY_NAME} placeholder is replaced by the first and last
        /// name joined with one space.
        /// </summary>
        public string welcome_label_welcome { get { return LanguageManager.Instance.GetValue("welcome_label_welcome").Replace("{FAMILY_NAME}", Settings.FirstName + " " + Settings.LastName); } }
        /// <summary>
        /// The ?? "" fallback gives menu titles and dialog text an empty string instead of null
        /// when the key has no value.
        /// </summary>
        public string mainPage_selectLanguage { get { return LanguageManager.Instance.GetValue("mainPage_selectLanguage") ?? ""; } }
        public string mainPage_suggestHouseholds { get { return LanguageManager.Instance.GetValue("mainPage_suggestHouseholds") ?? ""; } }
        public string mainPage_OnVacation { get { return LanguageManager.Instance.GetValue("mainPage_OnVacation") ?? ""; } }
        public string mainPage_sendComplaint { get { return LanguageManager.Instance.GetValue("mainPage_sendComplaint") ?? ""; } }
        public string mainPage_logOut { get { return LanguageManager.Instance.GetValue("mainPage_logOut") ?? ""; } }
        public string mainPage_goVacationQuestion { get { return LanguageManager.Instance.GetValue("mainPage_goVacationQuestion") ?? ""; } }
        public string mainPage_goBackVacationQuestion { get { return LanguageManager.Instance.GetValue("mainPage_goBackVacationQuestion") ?? ""; } }
        public string mainPage_opeationSuccess { get { return LanguageManager.Instance.GetValue("mainPage_opeationSuccess") ?? ""; } }
        public string information { get { return LanguageManager.Instance.GetValue("information") ?? ""; } }
        public string yes { get { return LanguageManager.Instance.GetValue("yes") ?? ""; } }
        public string no { get { return LanguageManager.Instance.GetValue("no") ?? ""; } }
        public string ok { get { return LanguageManager.Instance.GetValue("ok") ?? ""; } }
        public string welcome_householdDesc { get { return LanguageManager.Instance.GetValue("welcome_householdDesc"); } }

        #endregion

        /// <summary>
        /// After the constructor runs, this holds only the entries whose IsVisible was true.
        /// </summary>
        public List<MasterPageItem> menuList { get; set; }
        public MainPage()
        {
            InitializeComponent();
            menuList = new List<MasterPageItem>();
            // This is read once at construction, so a later name or language change shows only
            // when a new MainPage is built.
            lbl_userInfo.Text = welcome_label_welcome;
            // Visibility comes from per-feature settings flags; the log-out entry sets none and
            // keeps the default of true.
            menuList.Add(new MasterPageItem() { Title = mainPage_selectLanguage, Icon = "ayar.png" , MenuType = MenuType.SelectLanguage,IsVisible=Settings.IsLanguage });
            menuList.Add(new MasterPageItem() { Title = mainPage_suggestHouseholds, Icon = "ayar.png", MenuType = MenuType.SuggestHouseholds, IsVisible = Settings.IsSuggestHolds });
            menuList.Add(new MasterPageItem() {Title=mainPage_OnVacation,Icon="ayar.png",MenuType = MenuType.OnVacation, IsVisible = Settings.IsVacation });
            menuList.Add(new MasterPageItem() { Title=mainPage_sendComplaint,Icon="ayar.png",MenuType=MenuType.SendComplaint, TargetType = typeof(MessagePage),IsVisible = Settings.IsSendComplaint});
            menuList.Add(new MasterPageItem() { Title=mainPage_logOut,Icon="ayar.png",MenuType=MenuType.LogOut, TargetType = typeof(UserLoginPage) });


            // Hidden entries are first copied to a separate list because removing from menuList
            // while enumerating it would throw. If only IsVacation is false, one entry is removed
            // and four remain.
            if (menuList.Any(m => !m.IsVisible))
            {
                List<MasterPageItem> removed = menuList.Where(ml => !ml.IsVisible).ToList();

                foreach (MasterPageItem remove in removed)
                {
                    menuList.Remove(remove);
                }
            }

            // The source is assigned after filtering, so hidden entries never reach the ListView.
            navigationDrawerList.ItemsSource = menuList;
            Detail = new NavigationPage((Page)Activator.CreateInstance(typeof(WelcomePage)));
            // Binding to itself lets XAML bindings resolve against the localized properties above.
            BindingContext = this;
        }




        protected override void OnAppearing()
        {
            base.OnAppearing();
        }
        async void OnMenuItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // A null item arrives when the selection is cleared below, which raises the event
            // again; the else branch returns before any dispatch.
            MasterPageItem item = (MasterPageItem)e.SelectedItem;
            if (item != null)
            {
                page = item.TargetType;
                ((ListView)sender).SelectedItem = null;
                lastSelectedItem = item;
            }
            else
                return;
            // Only SendComplaint builds a page from TargetType; LogOut also has a TargetType but
            // goes through LogOut() instead.
            switch (item.MenuType)
            {
                case MenuType.SelectLanguage:
                    SelectLanguage();
                    break;
                case MenuType.SuggestHouseholds:
                    SuggestHolds();
                    break;
                case MenuType.OnVacation:
                    OnVacation();
                    break;
                case MenuType.SendComplaint:
                    page = item.TargetType;
                    // Activator.CreateInstance needs the target type to have a public
                    // parameterless constructor.
                    Detail = new NavigationPage((Page)Activator.CreateInstance(page));
                    break;
                case MenuType.LogOut:
                    LogOut();
                    break;
            }
            // The drawer closes after every non-null selection, whatever its type.
            IsPresented = false;
        }

        public async void SelectLanguage()
        {
            var settingsPopup = new SettingsPage();
            // The handler is attached before the popup is shown so a language choice made in it
            // reaches this page.
            settingsPopup.LanguageChanged += Settings_LanguageChanged;
            await Navigation.PushPopupAsync(settingsPopup);
        }

        void Settings_LanguageChanged(object sender, EventArgs e)
        {
            var settingsModal = (SettingsPage)sender;
            // Detaching here stops the popup from keeping a reference to this page, which is about
            // to be replaced.
            settingsModal.LanguageChanged -= Settings_LanguageChanged; //unsubscribe from the event


            // A new MainPage rebuilds every menu title and label from the newly selected language.
            Application.Current.MainPage = new NavigationPage(new MainPage());
        }

        /// <summary>
        /// Tatile gitme
        /// </summary>
        public void OnVacation()
        {
            var selectVacationModal = new SelectVacationPage();
             // The popup is pushed without awaiting, so the method returns at once.
             Navigation.PushPopupAsync(selectVacationModal);
        }

        public event EventHandler VacationStatusChanged;
        

        /// <summary>
        /// Hand Hold Ekle
        /// </summary>
        public void SuggestHolds()
        {
            // The shared text is the family name followed by the localized household description,
            // sent with a fixed survey URL.
            CrossShare.Current.Share(new Plugin.Share.Abstractions.ShareMessage
            {
                Title = "Mega Panel",
                Text = Settings.FamilyName + " " + welcome_householdDesc,
                Url = "http://www.household-survey.example/Survey.aspx"
            });
        }


        /// <summary>
        /// Log Out
        /// </summary>
        public void LogOut()
        {
            // Session, account and language values are reset to empty strings or empty
            // collections, so nothing from the previous user stays in Settings.
            Settings.FamilyCode = string.Empty;
            Settings.IndividualCode = string.Empty;
            Settings.Password = string.Empty;
            Settings.FirstName = string.Empty;
            Settings.ServerUrl = string.Empty;
            Settings.LastName = string.Empty;
            Settings.AccessToken = string.Empty;
            Settings.IndividualCode = string.Empty;
            Settings.Password = string.Empty;
            Settings.PersonCodes = new Dictionary<string, string>();
            Settings.AllProjects = new List<BrivoRia.Shared.Models.Project>();
            Settings.UserProjects = new List<BrivoRia.Shared.Models.Project> { };
            Settings.SelectedLanguage = string.Empty;
            Settings.Languages = new List<BrivoRia.Shared.Models.Language> { };
            // Clearing the current language drops any loaded translations along with the stored
            // selection.
            LanguageManager.Instance.CurrentLanguage = null;


            // Replacing the root page throws away the current navigation stack, so back navigation
            // cannot return to this menu.
            Application.Current.MainPage = new NavigationPage(new UserLoginPage());
        }



        /// <summary>
        /// This holds the TargetType of the most recent non-null selection and is null for entries
        /// that set none.
        /// </summary>
        public Type page { get; set; }

        public MasterPageItem lastSelectedItem { get; set; }
    }
}
