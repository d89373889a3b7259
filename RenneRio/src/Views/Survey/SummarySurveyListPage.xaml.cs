/*
 * A Xamarin.Forms page that binds to itself and exposes a project, its questions sorted by their
 * Order value, the answers already given, and localized text for the view. The constructor stores
 * the data and picks a title from the project's consumption type before the XAML is loaded, so
 * bindings find filled values when InitializeComponent runs. The collection setters raise change
 * notices, so replacing a whole collection later also refreshes the view.
 */
using RenneRio.Common;
using RenneRio.Helpers;
using RenneRio.Services;
using RenneRio.Views;
using BrivoRia.Shared.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneRio.Views.Survey
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SummarySurveyListPage : ContentPage
    {
        #region Property
        /// <summary>
        /// A plain auto-property with no change notice, so setting it after construction does not
        /// update a bound view.
        /// </summary>
        public string PageTitle { get; set; }
        public INavigation _Navigation { get; set; }
        public ObservableCollection<Answer> answeredSurvey
        {
            get
            {
                return _answeredSurvey;
            }
            set
            {
                _answeredSurvey = value;
                // The name is passed as a literal string and must match the property name exactly,
                // or bound views will not refresh.
                OnPropertyChanged("answeredSurvey");
            }
        }
        ObservableCollection<Answer> _answeredSurvey;
        public Project project { get; set; }

        /// <summary>
        /// Each text property looks up its own name as the key on every read and falls back to an
        /// empty string when the lookup gives null.
        /// </summary>
        public string
              summary_survey_contentpage_title_av => LanguageManager.Instance.GetValue("summary_survey_contentpage_title_av") ?? "";
              public string
              summary_survey_contentpage_title_cons => LanguageManager.Instance.GetValue("summary_survey_contentpage_title_cons") ?? "";
        public string summary_label_choosenWeek => LanguageManager.Instance.GetValue("summary_label_choosenWeek") ?? "";
        public string summary_label_total => LanguageManager.Instance.GetValue("summary_label_total") ?? "";
        public string summary_button_confirmCart => LanguageManager.Instance.GetValue("summary_button_confirmCart") ?? "";
        public string added => LanguageManager.Instance.GetValue("added") ?? "";
        public string warning => LanguageManager.Instance.GetValue("warning") ?? "";
        public string error => LanguageManager.Instance.GetValue("error") ?? "";
        public string yes => LanguageManager.Instance.GetValue("yes") ?? "";
        public string no => LanguageManager.Instance.GetValue("no") ?? "";
        public string ok => LanguageManager.Instance.GetValue("ok") ?? "";

        ObservableCollection<Question> _questions;
        public ObservableCollection<Question> questions
        {
            get { return _questions; }
            set
            {
                _questions = value;
                OnPropertyChanged("questions");
            }

        }
        #endregion
        #region Ctor
        public SummarySurveyListPage(Project Project, List<Question> Questions, ObservableCollection<Answer> AnsweredSurvey)
        {
            project = Project;
            answeredSurvey = AnsweredSurvey;
            // OrderBy builds a new sorted sequence, so the caller's list keeps its order; a null
            // list throws.
            questions = Questions.OrderBy(q => q.Order).ToObservableCollection();

            BindingContext = this;

            // Any other consumption type leaves PageTitle null, and a null project throws here.
            if (project.ConsumptionType == ConsumptionType.ProofOfPurchase)
            {
                PageTitle = summary_survey_contentpage_title_av;
            }
            else if (project.ConsumptionType == ConsumptionType.ConsumptionJournal)
            {
                PageTitle = summary_survey_contentpage_title_cons;
            }

            InitializeComponent();
        }
        #endregion
        #region FunctionEvent

        void Go_WellcomePage(object sender, EventArgs e)
        {
        }
        #endregion
    }
}
