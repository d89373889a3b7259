/*
 * Holds one project, its weeks and the selected person for a survey week screen, together with the
 * texts bound on that screen. PersonCode is a key-value pair, and service is a
 * DailyProjectAnswerService available for daily-answer calls. Text properties fall back to "" when
 * the current language lacks the key.
 */
using BrivoRia.Shared.Models;
using RenneRio.Models;
using RenneRio.Services;
using System.Collections.Generic;
using Xamarin.Forms;

namespace RenneRio.ViewModels
{
	/// <summary>
	/// The week list of a survey panel for one person, with its texts.
	/// </summary>
	public class SurveyWeekSelectionPageModel : BaseViewModel
	{
		#region Lang
		public string surveyWeekSelection_label_welcome { get { return LanguageManager.Instance.GetValue("surveyWeekSelection_label_welcome") ?? ""; } }
		public string surveyWeekSelection_label_warning { get { return LanguageManager.Instance.GetValue("surveyWeekSelection_label_warning") ?? ""; } }
		public string surveyWeekSelectionPage_noConsumptionInfo { get { return LanguageManager.Instance.GetValue("surveyWeekSelectionPage_noConsumptionInfo") ?? ""; } }
		public string surveyWeekSelectionPage_errorWeekEntry { get { return LanguageManager.Instance.GetValue("surveyWeekSelectionPage_errorWeekEntry") ?? ""; } }
		public string error { get { return LanguageManager.Instance.GetValue("error") ?? ""; } }
		public string ok { get { return LanguageManager.Instance.GetValue("ok") ?? ""; } }
		public FlowDirection rightToLeft { get { return LanguageManager.Instance.IsRightToLeft() ? FlowDirection.RightToLeft : FlowDirection.LeftToRight; } }
		#endregion

		/// <summary>
		/// Created once per view model and exposed read-only.
		/// </summary>
		public DailyProjectAnswerService service { get; } = new DailyProjectAnswerService();

		public Project Project { get; set; }

		/// <summary>
		/// A KeyValuePair struct, so if it is never assigned it holds null key and value rather
		/// than being null itself.
		/// </summary>
		public KeyValuePair<string, string> PersonCode { get; set; }

		List<ProjectWeek> projectWeeks = new List<ProjectWeek>();
		public List<ProjectWeek> ProjectWeeks { get => projectWeeks; set => SetProperty(ref projectWeeks, value); }

		/// <summary>
		/// Plain property with no change notice, so a binding will not see later changes to it.
		/// </summary>
		public ProjectWeek SelectedWeek { get; set; }

		string projectTitle = "";
		public string ProjectTitle { get => projectTitle; set => SetProperty(ref projectTitle, value); }

		public SurveyWeekSelectionPageModel(Project project, List<ProjectWeek> projectWeeks, KeyValuePair<string, string> personCode)
		{
			Project = project;
			ProjectWeeks = projectWeeks;
			PersonCode = personCode;
			// Uses the project name as a language key: if the current language has a text for it,
			// that text is shown, otherwise the raw name. A null project throws here.
			ProjectTitle = LanguageManager.Instance.GetValue(project.Name) ?? project.Name;
		}
	}
}
