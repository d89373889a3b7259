/*
 * Code-behind for the start page, which lists the user's panels and routes a tapped panel to the
 * right follow-up screen. The constructor copies visibility flags from Settings into the view
 * model, builds the localized panel list, sets the title and schedules a reminder notification. A
 * tapped row is checked against Settings.UserProjects, and a person code is picked either through
 * a popup or from Settings.PersonProjects. SelectPersonAndContinue then loads the weeks through
 * ProjectWeekServices and opens the diary or survey week page, or a Ramadan question popup first.
 * IsBusy is set to true around each service call and back to false when the call returns.
 */
using RenneRio.Common;
using RenneRio.Helpers;
using RenneRio.Models;
using RenneRio.Services;
using RenneRio.ViewModels;
using RenneRio.Views.Shared;
using RenneRio.Views.Diary;
using BrivoRia.Models.Responses;
using BrivoRia.Shared.Models;
using Plugin.LocalNotifications;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneRio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WelcomePage : ContentPage, INotifyPropertyChanged
    {
        /// <summary>
        /// Also the BindingContext, so XAML bindings read from this instance.
        /// </summary>
        public WelcomePageViewModel ViewModel { get; set; } = new WelcomePageViewModel();
        public event EventHandler LanguageChanged;

        public WelcomePage()
        {
            try
            {
                InitializeComponent();

                BindingContext = ViewModel;

                // These flags only show or hide parts of the page; they are copied once, when the
                // page is built.
                ViewModel.IsHouseInfoVisible = Settings.IsHouseInfo;
                ViewModel.IsEmailHelpVisible = Settings.IsEmailHelp;
                ViewModel.IsPhoneHelpVisible = Settings.IsPhoneHelp;
                ViewModel.IsSuggestHoldVisible = Settings.IsSuggestHolds;
                ViewModel.IsActiveLabelVisible = Settings.IsActiveLabel;

                var allProjects = Settings.AllProjects;
                var userProjects = Settings.UserProjects;
                // Marks every project the user belongs to, matched by Id, and localizes its name,
                // keeping the stored name when no translation is found.
                foreach (Project project in allProjects)
                {
                    project.IsActiveForUser = false;
                    if (userProjects.Select(p => p.Id).Contains(project.Id))
                    {
                        project.IsActiveForUser = true;
                    }

                    //To show shared panel names in user's language
                    project.Name = LanguageManager.Instance.GetValue(project.Name) ?? project.Name;
                }
                // For this family code the list is the user's own projects, all forced active. For
                // any other code it is the matched subset, sorted by Id.
                if (Settings.FamilyCode == "0001")
                {
                    allProjects = userProjects;
                    foreach (var item in allProjects)
                    {
                        item.IsActive = true;
                        item.IsActiveForUser = true;
                    }
                }
                else
                {
                    allProjects = allProjects.Where(p => p.IsActiveForUser).OrderBy(p => p.Id).ToList();
                }
                foreach (Project project in allProjects)
                {
                    project.Name = LanguageManager.Instance.GetValue(project.Name) ?? project.Name;
                }
                ViewModel.Projects = allProjects;

                ViewModel.FamilyName = Settings.FamilyName;
                // Picks which localized vacation text the label shows.
                if (ViewModel.VacationStatus)
                {
                    ViewModel.Vacation = ViewModel.inVacation;
                }
                else
                {
                    ViewModel.Vacation = ViewModel.outVacation;
                }

                //Version and app name details 
                var appVersion = DependencyService.Get<IAppVersion>().GetVersion();
                // The app name text carries a {VERSION} placeholder that is replaced with the
                // installed version string.
                Title = ViewModel.app_Name.Replace("{VERSION}", appVersion);

                LanguageManager.Instance.SetCurrentLanguage(LanguageManager.Instance.CurrentLanguage);

                //Call change interface language
                LanguageChanged?.Invoke(this, new EventArgs());

                // Run on every construction, so each new WelcomePage replaces the pending
                // reminder.
                ScheduleNotification();

            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Looked up on each read, so it follows the current language.
        /// </summary>
        public string welcome_householdDesc => LanguageManager.Instance.GetValue("welcome_householdDesc");

        protected override void OnAppearing()
        {
            // Set on every appearance, after the XAML has built the label.
            lbl_Vacation.FontAttributes = FontAttributes.Bold | FontAttributes.Italic;
            base.OnAppearing();
        }

        /// <summary>
        /// Schedules one reminder for the Thursday 4 to 10 days ahead, at 10:00 local time. Each
        /// weekday offset lands on a Thursday: Wednesday plus 8 days is the Thursday of the
        /// following week, and Sunday plus 4 is the coming Thursday.
        /// </summary>
        private void ScheduleNotification()
        {
            var appVersion = DependencyService.Get<IAppVersion>();
            // On iOS the method returns here when the OS version is not above 10, before the old
            // reminder is cancelled.
            if (appVersion.GetOs() == "iOS" && !appVersion.IsOsVersionBiggerThan(10))
            {
                return;
            }

            var today = DateTime.Now;
            var notifyDate = DateTime.Now;
            // Cancels the last scheduled reminder by its stored id before a new one is shown, so
            // only one of these reminders is pending.
            CrossLocalNotifications.Current.Cancel(Settings.LastLocalNotificationId);

            if (today.DayOfWeek == DayOfWeek.Monday)
            {
                notifyDate = notifyDate.AddDays(7 + 3);
            }

            if (today.DayOfWeek == DayOfWeek.Tuesday)
            {
                notifyDate = notifyDate.AddDays(7 + 2);
            }

            if (today.DayOfWeek == DayOfWeek.Wednesday)
            {
                notifyDate = notifyDate.AddDays(7 + 1);
            }

            if (today.DayOfWeek == DayOfWeek.Thursday)
            {
                notifyDate = notifyDate.AddDays(7);
            }

            if (today.DayOfWeek == DayOfWeek.Friday)
            {
                notifyDate = notifyDate.AddDays(6);
            }

            if (today.DayOfWeek == DayOfWeek.Saturday)
            {
                notifyDate = notifyDate.AddDays(5);
            }

            if (today.DayOfWeek == DayOfWeek.Sunday)
            {
                notifyDate = notifyDate.AddDays(4);
            }

            // Drops the time of day and sets the reminder to 10:00 on the target date.
            notifyDate = notifyDate.Date.Add(TimeSpan.FromHours(10));
            // The id is increased and saved so the next call can cancel this reminder.
            Settings.LastLocalNotificationId += 1;
            CrossLocalNotifications.Current.Show(ViewModel.remember,
                ViewModel.welcomePage_info, Settings.LastLocalNotificationId, notifyDate);
        }

        private void CallForHelpClick(object sender, EventArgs e)
        {
            // A tel: URI hands the stored help number to the phone dialer.
            Device.OpenUri(new Uri($"tel:{Settings.HelpPhoneNumber}"));
        }

        private void CallSuggestHolds(object sender, EventArgs e)
        {
            // Shares the family name followed by the localized household description, with a fixed
            // link.
            var msg = new Plugin.Share.Abstractions.ShareMessage
            {
                Title = "Mega Panel",
                Text = $"{Settings.FamilyName} {welcome_householdDesc}",
                Url = "http://www.survey-panel.example/Survey.aspx"
            };

            Plugin.Share.CrossShare.Current.Share(msg);
        }

        private async void FamilyInfoClick(object sender, EventArgs e)
        {
            // Pushed onto the navigation stack, so the back button returns here.
            await Navigation.PushAsync(new TabFamilyInfoPage());
        }

        private async void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection at the end fires this handler again with a null item; this
            // return ignores that second call.
            if (e.SelectedItem == null) return;
            var item = (Project)e.SelectedItem;

            if (item != null)
            {
                // Only panels the user belongs to can be opened; other rows show an error alert.
                if (!Settings.UserProjects.Any(p => p.Id == item.Id))
                {
                    await DisplayAlert(ViewModel.error, ViewModel.welcomePage_noRecordForPanel, ViewModel.ok);
                }
                else
                {
                    // Swaps the list item for the user's own copy, whose flags decide the route
                    // below.
                    item = Settings.UserProjects.First(p => p.Id == item.Id);

                    if (item.IsPersonalProject)
                    {
                        // Personal panels need a person chosen first; the popup raises
                        // PersonCodeSelected, which continues in
                        // SelectPersonPage_PersonCodeSelected.
                        var selectPersonPage = new SelectPersonCodePage(item);
                        selectPersonPage.PersonCodeSelected += SelectPersonPage_PersonCodeSelected;
                        await Navigation.PushPopupAsync(selectPersonPage);
                    }
                    else
                    {
                        if (item.IsSurveyBasket || !item.IsPersonalProject)
                        {
                            List<FamProjects> personProjects = Settings.PersonProjects;
                            // For a non-personal panel the first person code stored for that panel
                            // in PersonProjects is used. FirstOrDefault gives a default pair when
                            // the dictionary is empty.
                            FamProjects famProject = personProjects.FirstOrDefault(x => x.Project.Id == item.Id);
                            Dictionary<string, string> activePersonCodes = famProject.FamInfos;
                            var firstPerson = activePersonCodes.FirstOrDefault();
                            await SelectPersonAndContinue(item, firstPerson);
                        }
                        else
                            await SelectPersonAndContinue(item, new KeyValuePair<string, string>()); //It's not necessary to select a person to continue
                    }
                }
            }
            //Deselect
            var listView = (ListView)sender;
            // Clearing the selection lets the same row be tapped again.
            listView.SelectedItem = null;
        }

        private async void SelectPersonPage_PersonCodeSelected(object sender, PersonCodeResult e)
        {
            SelectPersonCodePage page = (SelectPersonCodePage)sender;
            // if user double tap to a cell for a panel, person code page opens twice
            // so, unregister event for prevent it
            page.PersonCodeSelected -= SelectPersonPage_PersonCodeSelected;

            // The popup returns both the project and the chosen person code.
            await SelectPersonAndContinue(e.Project, e.PersonCode);
        }

        private async Task SelectPersonAndContinue(Project item, KeyValuePair<string, string> personCode)
        {
            // Shopping diaries are loaded per family through Settings.FamilyCode and open the
            // diary week page; all other panels load weeks per person code key.
            if (item.IsShoppingDiary)
            {
                var projectWeeks = await GetFamilyProjectWeeksAsync(item.Id, Settings.FamilyCode);
                await Navigation.PushAsync(new DiaryWeekSelectionPage(item, projectWeeks));
            }

            else
            {
                var projectWeeks = await GetProjectWeeksAsync(item.Id, personCode);

                //check ramadan answered is today or not.
                if (item.ForRamadan)
                {
                    try
                    {
                        RamadanResponse res = new RamadanResponse();
                        RamadanServices services = new RamadanServices();
                        IsBusy = true;
                        // Fetches the last answered date and the current date for this person,
                        // both from the same service.
                        res = await services.GetDateData(personCode.Key);
                        IsBusy = false;
                        // Compares dates only. When the person has already answered today, the
                        // week selection page opens directly; otherwise the Ramadan question popup
                        // opens first, with the weeks passed along.
                        if (res.LastAnsweredDate.Date == res.Today.Date)
                        {
                            await Navigation.PushAsync(new SurveyWeekSelectionPage(item, personCode, projectWeeks));
                        }
                        else
                        {                          
                            var ramadanQuestion = new RamadanAnswerPage(item, personCode, projectWeeks);

                            await Navigation.PushPopupAsync(ramadanQuestion);                    
                        }

                    }
                    catch (Exception)
                    {

                        throw;
                    }

                }
                else
                {
                    await Navigation.PushAsync(new SurveyWeekSelectionPage(item, personCode, projectWeeks));
                }
            }
        }

        private async Task<List<ProjectWeek>> GetProjectWeeksAsync(int projectId, KeyValuePair<string, string> personCode)
        {
            ProjectWeekServices pws = new ProjectWeekServices();
            // The page's busy state is set while the service call runs.
            IsBusy = true;
            // To show loading page 
            var projectWeeks = await pws.GetProjectWeeksAsync(projectId, personCode.Key);
            IsBusy = false;
            return projectWeeks;
        }
        /// <summary>
        /// Same as GetProjectWeeksAsync, but the weeks are requested by family code instead of a
        /// person code.
        /// </summary>
        private async Task<List<ProjectWeek>> GetFamilyProjectWeeksAsync(int projectId, string FamilyCode)
        {
            ProjectWeekServices pws = new ProjectWeekServices();
            IsBusy = true;
            // To show loading page 
            var projectWeeks = await pws.GetFamilyProjectWeeksAsync(projectId, FamilyCode);
            IsBusy = false;
            return projectWeeks;
        }

        private async void SettingsButtonClick(object sender, EventArgs e)
        {
            var settingsPage = new SettingsPage();
            // The popup raises LanguageChanged when the user switches language.
            settingsPage.LanguageChanged += Settings_LanguageChanged;
            await Navigation.PushPopupAsync(settingsPage);
        }

        private void Settings_LanguageChanged(object sender, EventArgs e)
        {
            {
                var settings = (SettingsPage)sender;
                settings.LanguageChanged -= Settings_LanguageChanged;

                // Replacing the root page with a new MainPage inside a NavigationPage rebuilds the
                // UI in the new language.
                Application.Current.MainPage = new NavigationPage(new MainPage());
            }
        }

        private void EmailForHelpClick(object sender, EventArgs e)
        {
            // Only the help e-mail address is shared, passed as the URL; a null address becomes an
            // empty string.
            var msg = new Plugin.Share.Abstractions.ShareMessage
            {
                Title = "",
                Text = "",
                Url = Settings.HelpEmail != null ? Settings.HelpEmail : ""
            };
            Plugin.Share.CrossShare.Current.Share(msg);
        }

    }
}
