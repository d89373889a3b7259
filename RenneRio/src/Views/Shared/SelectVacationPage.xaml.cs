/*
 * A popup that lets the user change their stored vacation state. The page binds to itself so the
 * XAML can read the localized text properties, and it enables one of its two buttons based on the
 * saved Settings.OnVacation flag. Each button handler sends the new state through
 * LoginServices.OnVacationAsync and shows a success alert only when that call returns true. It
 * then closes every open popup and replaces the application's main page with a new MainPage,
 * whether or not the call succeeded.
 */
using RenneRio.Helpers;
using RenneRio.Services;
using RenneRio.Views.Shared;
using Plugin.Connectivity;
using Plugin.Settings;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneRio.Views.Shared
{
    public partial class SelectVacationPage : PopupPage
    {
        /// <summary>
        /// Each text property looks up its key through LanguageManager.Instance on every read and
        /// returns an empty string when the lookup gives null, so a binding never receives null.
        /// </summary>
        public string mainPage_selectLanguage { get => LanguageManager.Instance.GetValue("mainPage_selectLanguage")?? ""; }
        public string mainPage_suggestHouseholds { get => LanguageManager.Instance.GetValue("mainPage_suggestHouseholds") ?? "";}
        public string mainPage_OnVacation { get => LanguageManager.Instance.GetValue("mainPage_OnVacation")?? ""; }
        public string mainPage_sendComplaint { get => LanguageManager.Instance.GetValue("mainPage_sendComplaint") ?? "";}


        public string selectVacationPage_active { get => LanguageManager.Instance.GetValue("selectVacationPage_active") ?? ""; }
        public string selectVacationPage_vacation { get => LanguageManager.Instance.GetValue("selectVacationPage_vacation")?? ""; }
        public string selectVacationPage_desc {get => LanguageManager.Instance.GetValue("selectVacationPage_desc") ?? "";}


        public string mainPage_opeationSuccess { get => LanguageManager.Instance.GetValue("mainPage_opeationSuccess")?? ""; }
        public string information { get => LanguageManager.Instance.GetValue("information")?? ""; }

        public string ok { get => LanguageManager.Instance.GetValue("ok")?? ""; }
        public SelectVacationPage()
        {
            // The binding context is set before InitializeComponent, so the XAML bindings to these
            // properties resolve against this page instance as they are created.
            BindingContext= this;

            InitializeComponent();
            // Exactly one of the two buttons is enabled, chosen from the stored
            // Settings.OnVacation flag as it stands when the popup is built.
            if (Settings.OnVacation)
            {
                Active.IsEnabled = false;
                Vacation.IsEnabled = true;
            }
            else
            {
                Active.IsEnabled = true;
                Vacation.IsEnabled = false;
            }
        }
        #region Override
        /// <summary>
        /// These overrides only forward to the PopupPage base members and add no behavior.
        /// </summary>
        protected override void OnAppearing() { base.OnAppearing(); }
        protected override void OnDisappearing() { base.OnDisappearing(); }
        protected override void OnAppearingAnimationBegin() { base.OnAppearingAnimationBegin(); }
        protected override void OnAppearingAnimationEnd() { base.OnAppearingAnimationEnd(); }
        protected override void OnDisappearingAnimationBegin() { base.OnDisappearingAnimationBegin(); }
        protected override void OnDisappearingAnimationEnd() {  base.OnDisappearingAnimationEnd(); }
        protected override Task OnAppearingAnimationBeginAsync() { return base.OnAppearingAnimationBeginAsync(); }
        protected override Task OnAppearingAnimationEndAsync() { return base.OnAppearingAnimationEndAsync(); }
        protected override Task OnDisappearingAnimationBeginAsync() { return base.OnDisappearingAnimationBeginAsync(); }
        protected override Task OnDisappearingAnimationEndAsync() { return base.OnDisappearingAnimationEndAsync(); }
        protected override bool OnBackButtonPressed() { return base.OnBackButtonPressed(); }
        protected override bool OnBackgroundClicked() { return base.OnBackgroundClicked(); }
        #endregion
        /// <summary>
        /// Passes true to OnVacationAsync. If the call returns false, no message is shown, and the
        /// popups still close and the main page is still replaced.
        /// </summary>
        private async void PositiveConsumption(object sender, EventArgs e)
        {
            LoginServices ls=new LoginServices();
            if(await ls.OnVacationAsync(true))
            {
                await DisplayAlert(information, mainPage_opeationSuccess, ok);
            }
            await Navigation.PopAllPopupAsync();
            // Assigning a new NavigationPage as the application's main page discards the previous
            // navigation stack and starts from a new MainPage instance.
            Application.Current.MainPage = new NavigationPage(new MainPage());

        }
        /// <summary>
        /// Mirrors PositiveConsumption but passes false, with the same alert, popup-closing and
        /// main-page reset steps.
        /// </summary>
        private async void NoConsumption(object sender, EventArgs e)
        {

            LoginServices ls = new LoginServices();
            if (await ls.OnVacationAsync(false))
            {
                await DisplayAlert(information, mainPage_opeationSuccess, ok);
            }
            await Navigation.PopAllPopupAsync();
            Application.Current.MainPage = new NavigationPage(new MainPage());


        }
    }
}
