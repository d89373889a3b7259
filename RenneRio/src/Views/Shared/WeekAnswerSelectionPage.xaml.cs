/*
 * Shows a popup asking whether consumption happened in one project week and reports the user's yes
 * or no answer to whoever subscribes. The constructor picks one of three question modes from the
 * project's consumption type and binds the page to itself, so the XAML reads the mode flags and
 * localized strings from this class. Each of the two answer handlers raises ConsumptionResult with
 * the answer and the week, then closes the open popups.
 */
using BrivoRia.Shared.Models;
using RenneRio.Models;
using RenneRio.Services;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using System;
using System.ComponentModel.DataAnnotations;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneRio.Views.Shared
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WeekAnswerSelectionPage : PopupPage
    {
        /// <summary>
        /// Raised before the popup closes, so subscribers get the answer while this page is still
        /// on the popup stack.
        /// </summary>
        public event EventHandler<WeekAnswerSelectionResult> ConsumptionResult;
        /// <summary>
        /// The whole ProjectWeek is kept so the result can carry it back, while Week only exposes
        /// its inner week.
        /// </summary>
        private ProjectWeek _projectWeek;

        /// <summary>
        /// At most one mode flag ends up true; for any other consumption type, all three flags keep
        /// their default of false.
        /// </summary>
        public WeekAnswerSelectionPage(Project project,ProjectWeek week)
        {
            Project = project;
            _projectWeek = week;
            Week = week.Week;
            if(Project.ConsumptionType == ConsumptionType.Diary)
            {
                FromDiary = true;
                FromSurvey = false;
                FromCigaret = false;
            }
            if (Project.ConsumptionType == ConsumptionType.Process)
            {
                FromSurvey = true;
                FromCigaret = false;
                FromDiary = false;
            }
            if (Project.ConsumptionType == ConsumptionType.Cigaret)
            {
                FromCigaret = true;
                FromDiary = false;
                FromSurvey = false;
            }
            // BindingContext is set before InitializeComponent, and these are auto-properties
            // without change notification, so the flags must hold their values before the XAML
            // bindings first read them.
            BindingContext = this;
            InitializeComponent();
        }

        /// <summary>
        /// Each lifecycle and animation override in this block only forwards to the PopupPage base
        /// implementation.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        protected override void OnAppearingAnimationBegin()
        {
            base.OnAppearingAnimationBegin();
        }

        protected override void OnAppearingAnimationEnd()
        {
            base.OnAppearingAnimationEnd();
        }

        protected override void OnDisappearingAnimationBegin()
        {
            base.OnDisappearingAnimationBegin();
        }

        protected override void OnDisappearingAnimationEnd()
        {
            base.OnDisappearingAnimationEnd();
        }

        protected override System.Threading.Tasks.Task OnAppearingAnimationBeginAsync()
        {
            return base.OnAppearingAnimationBeginAsync();
        }

        protected override System.Threading.Tasks.Task OnAppearingAnimationEndAsync()
        {
            return base.OnAppearingAnimationEndAsync();
        }

        protected override System.Threading.Tasks.Task OnDisappearingAnimationBeginAsync()
        {
            return base.OnDisappearingAnimationBeginAsync();
        }

        protected override System.Threading.Tasks.Task OnDisappearingAnimationEndAsync()
        {
            return base.OnDisappearingAnimationEndAsync();
        }

        /// <summary>
        /// Returns the base result, leaving back-button handling to PopupPage.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return base.OnBackButtonPressed();
        }

        protected override bool OnBackgroundClicked()
        {
            return base.OnBackgroundClicked();
        }

        /// <summary>
        /// Handler for the positive answer: sends Answer true with the stored week, then
        /// PopAllPopupAsync closes every open popup, not only this one.
        /// </summary>
        private async void PositiveConsumption(object sender ,EventArgs e)
        {
            ConsumptionResult?.Invoke(this, new WeekAnswerSelectionResult { Answer = true, ProjectWeek = _projectWeek });
            await Navigation.PopAllPopupAsync();
        }

        private async void NoConsumption(object sender , EventArgs e)
        {
            // Same flow as the positive handler, but with Answer false.
            ConsumptionResult?.Invoke(this, new WeekAnswerSelectionResult {Answer = false ,ProjectWeek = _projectWeek});
            await Navigation.PopAllPopupAsync();
        }
        

        public Project Project { get; set; }
        public Week Week { get; set; }
        
        public bool FromDiary { get; set; }

        public bool FromSurvey { get; set; }

        public bool FromCigaret { get; set; }

        /// <summary>
        /// Each label asks LanguageManager for its key and falls back to an empty string when the
        /// lookup returns null, so the bound text is never null.
        /// </summary>
        public string purchased { get { return LanguageManager.Instance.GetValue("purchased") ?? ""; } }
        public string notPurchased { get { return LanguageManager.Instance.GetValue("notPurchased") ?? ""; } }
        public string weekAnswerSelection_label_question { get { return LanguageManager.Instance.GetValue("weekAnswerSelection_label_question") ?? ""; } }
        public string weekAnswerSelection_label_diaryquestion { get { return LanguageManager.Instance.GetValue("weekAnswerSelection_label_diaryquestion") ?? ""; } }
        public string weekAnswerSelection_label_cigaretQuestion { get { return LanguageManager.Instance.GetValue("weekAnswerSelection_label_cigaretQuestion") ?? ""; } }
        public string weekAnswerSelection_button_diaryconsumptionOk { get { return LanguageManager.Instance.GetValue("weekAnswerSelection_button_diaryconsumptionOk") ?? ""; } }
        public string weekAnswerSelection_button_diaryconsumptionNo { get { return LanguageManager.Instance.GetValue("weekAnswerSelection_button_diaryconsumptionNo") ?? ""; } }
        public string weekAnswerSelection_button_consumptionOk { get { return LanguageManager.Instance.GetValue("weekAnswerSelection_button_consumptionOk") ?? ""; } }
        public string weekAnswerSelection_button_consumptionNo { get { return LanguageManager.Instance.GetValue("weekAnswerSelection_button_consumptionNo") ?? ""; } }
        /// <summary>
        /// Read on each binding evaluation; it maps the current language's right-to-left setting to
        /// a FlowDirection for the layout.
        /// </summary>
        public FlowDirection rightToLeft { get { return (LanguageManager.Instance.IsRightToLeft() ? FlowDirection.RightToLeft : FlowDirection.LeftToRight); } }
    }
}
