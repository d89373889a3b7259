/*
 * Lets the user pick a project week for the consumption diary and decides what to open next. The
 * constructor builds a localized date range label for each week, then creates the view model that
 * holds the project and its weeks. WeekSelected runs a chain of checks in order: the stored
 * basket's week, a week that has not started, and earlier unanswered weeks. A week that passes
 * goes either straight to DiaryWelcomePage or, once it has ended, to a popup asking whether
 * anything was consumed.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BrivoRia.Shared.Models.Requests;
using RenneRio.Views.Shared;
using BrivoRia.Shared.Models;
using BrivoRia.Models;
using RenneRio.Services;
using RenneRio.Helpers;
using RenneRio.ViewModels;
using RenneRio.Models;
using Rg.Plugins.Popup.Extensions;
using Plugin.Connectivity;

namespace RenneRio.Views.Diary
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DiaryWeekSelectionPage : ContentPage
    {
        public DiaryWeekSelectionPageModel ViewModel { get; set; } 


        public DiaryWeekSelectionPage(Project project,List<ProjectWeek> projectWeeks)
        {
            foreach (var week in projectWeeks)
            {
                // The label uses the current UI culture, e.g. a week from 3 to 9 March gives "03
                // Mar - 09 Mar" in English.
                week.CultureText = week.Week.StartDay.ToString("dd MMM", CultureInfo.CurrentUICulture) + " - " + week.Week.EndDay.ToString("dd MMM", CultureInfo.CurrentUICulture);
            }

            // The binding context is set before InitializeComponent so the XAML bindings find the
            // view model when the page is built.
            this.BindingContext = ViewModel = new DiaryWeekSelectionPageModel(project, projectWeeks);

            InitializeComponent();
            ViewModel.ProjectTitle = LanguageManager.Instance.GetValue(ViewModel.Project.Name);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        async void WeekSelected(System.Object sender, Xamarin.Forms.SelectedItemChangedEventArgs e)
        {

            ProjectWeek item = (ProjectWeek)e.SelectedItem;
            ListView lstView = (ListView)sender;
            // Clearing SelectedItem later in this handler raises the event again with a null item,
            // which ends here.
            if (item == null)
                return;

            Basket currentBasket = Settings.CurrentBasket;
            if (currentBasket != null)
            {
                if (currentBasket.BillCount > 0)
                {
                    // A basket whose week is not among this project's weeks is discarded, so it
                    // cannot block the selection.
                    if (ViewModel.ProjectWeeks.Select(w => w.Week).All(w => w.Id != currentBasket.WeekDef.Id))
                    {
                        Settings.CurrentBasket = null;
                        currentBasket = null;
                    }
                    // A basket that has bills ties the user to its week; choosing any other week
                    // only shows a warning.
                    if (currentBasket != null && currentBasket.WeekDef.Id != item.Week.Id)
                    {
                        await DisplayAlert(ViewModel.warning, currentBasket.WeekDef.Name + ViewModel.diaryweekSelectionPage_currentbasketWarning, ViewModel.ok);
                        lstView.SelectedItem = null;
                        return;
                    }
                }
            }

            // The selection is cleared so the same row can be tapped again.
            lstView.SelectedItem = null;
            var currDate = DateTime.Now.Date;
            // A week that starts after today is rejected.
            if (currDate < item.Week.StartDay)
            {
                await DisplayAlert(ViewModel.error, ViewModel.surveyWeekSelectionPage_noConsumptionInfo, ViewModel.ok);
                return;
            }

            //Select the weeks before this one.
            var previousWeeks = ViewModel.ProjectWeeks.Where(pw => pw.Week.StartDay < item.Week.StartDay);
            // Weeks must be answered in order; one unanswered earlier week blocks this one.
            if (previousWeeks.Any(pw => !pw.IsAnswered))
            {
                await DisplayAlert(ViewModel.error, ViewModel.surveyWeekSelectionPage_errorWeekEntry, ViewModel.ok);
                return;
            }

            if (item.IsAnswered && item.ConsumedAnyGoods)
            {
                await Navigation.PushAsync(new DiaryWelcomePage(ViewModel.Project, item));
            }
            else
            {
                //After week end day
                if (DateTime.Now.Date >= item.Week.StartDay && DateTime.Now.Date > item.Week.EndDay)
                {
                    // The week has ended before today, e.g. a week from the 1st to the 7th when
                    // today is the 8th; on the 5th the diary opens directly in the else branch.
                    var page = new WeekAnswerSelectionPage(ViewModel.Project, item);
                    page.ConsumptionResult += async (s, r) =>
                    {
                        // A "no" answer is saved online when connected, or offline only if
                        // Settings.WorksOffline is set; the week's flags change only when the save
                        // reports success.
                        if (!r.Answer)
                        {
                            IsBusy = true;
                            BasketServices basketServices = new BasketServices();
                            var addReq = new ProjectFamilyWeekAddAnswerRequest { Answer = r.Answer, WeekId = r.ProjectWeek.Week.Id, AddByFamilyCode = true, FamilyCode = Settings.FamilyCode, PersonCode = null };
                            if (CrossConnectivity.Current.IsConnected)
                            {
                                var result = await basketServices.SaveProjectWeekAnswerAsync(addReq);
                                if (result)
                                {
                                    item.IsAnswered = true;
                                    item.ConsumedAnyGoods = false;
                                }
                            }
                            else
                            {
                                if (Settings.WorksOffline)
                                {
                                    var result = basketServices.SaveProjectWeekAnswerOffline(addReq);
                                    if (result)
                                    {
                                        item.IsAnswered = true;
                                        item.ConsumedAnyGoods = false;
                                    }
                                }

                            }

                            IsBusy = false;
                        }
                        else
                        {
                            // On "yes" the diary is pushed; the popup closes itself after this.
                            await Navigation.PushAsync(new DiaryWelcomePage(ViewModel.Project, item));
                        }

                    };
                    // The popup is pushed only after its handler is attached, so its answer is not
                    // missed.
                    await Navigation.PushPopupAsync(page);
                }
                else
                {
                    // The week is still running, so no yes/no question is asked and the diary
                    // opens.
                    await Navigation.PushAsync(new DiaryWelcomePage(ViewModel.Project, item));
                }
            }
        }
    }
}
