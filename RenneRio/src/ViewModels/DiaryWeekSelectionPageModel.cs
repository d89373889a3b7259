/*
 * Holds a project and its week list and exposes localized texts for binding. Each text property
 * asks LanguageManager for the current language's value on every get and falls back to "", so a
 * missing key shows blank rather than null. These text properties raise no change notice, so after
 * a language switch the new texts appear only when the bindings are read again.
 */
using BrivoRia.Shared.Models;
using RenneRio.Models;
using RenneRio.Services;
using System.Collections.Generic;
using Xamarin.Forms;

namespace RenneRio.ViewModels
{
	/// <summary>
	/// The week list of a shopping diary panel for the household, with its texts.
	/// </summary>
	public class DiaryWeekSelectionPageModel : BaseViewModel
	{
		#region Lang
		public string surveyWeekSelection_label_welcome { get { return LanguageManager.Instance.GetValue("surveyWeekSelection_label_welcome") ?? ""; } }
		public string surveyWeekSelection_label_warning { get { return LanguageManager.Instance.GetValue("surveyWeekSelection_label_warning") ?? ""; } }
		public string surveyWeekSelectionPage_noConsumptionInfo { get { return LanguageManager.Instance.GetValue("surveyWeekSelectionPage_noConsumptionInfo") ?? ""; } }
		public string surveyWeekSelectionPage_errorWeekEntry { get { return LanguageManager.Instance.GetValue("surveyWeekSelectionPage_errorWeekEntry") ?? ""; } }
		public string diaryweekSelectionPage_currentbasketWarning { get { return LanguageManager.Instance.GetValue("diaryweekSelectionPage_currentbasketWarning") ?? ""; } }
		public string warning { get { return LanguageManager.Instance.GetValue("warning") ?? ""; } }
		public string error { get { return LanguageManager.Instance.GetValue("error") ?? ""; } }
		public string ok { get { return LanguageManager.Instance.GetValue("ok") ?? ""; } }
		/// <summary>
		/// This is recomputed on each get from the current language's right-to-left flag.
		/// </summary>
		public FlowDirection rightToLeft { get { return LanguageManager.Instance.IsRightToLeft() ? FlowDirection.RightToLeft : FlowDirection.LeftToRight; } }
		#endregion

		/// <summary>
		/// Plain auto-property, so assigning it later raises no PropertyChanged.
		/// </summary>
		public Project Project { get; set; }

		List<ProjectWeek> projectWeeks = new List<ProjectWeek>();
		public List<ProjectWeek> ProjectWeeks { get => projectWeeks; set => SetProperty(ref projectWeeks, value); }

		string projectTitle = "";
		public string ProjectTitle { get => projectTitle; set => SetProperty(ref projectTitle, value); }

		/// <summary>
		/// ProjectTitle is not set here and stays "". SurveyWeekSelectionPageModel fills it from
		/// the project name instead.
		/// </summary>
		public DiaryWeekSelectionPageModel(Project project, List<ProjectWeek> projectWeeks)
		{
			Project = project;
			// Goes through SetProperty, so the list is stored as given, including null, and
			// PropertyChanged is raised only if the reference differs.
			ProjectWeeks = projectWeeks;
		}
	}
}
