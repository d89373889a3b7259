/*
 * Backs the main screen: panel list, family greeting, vacation text and visibility flags for the
 * header items. Each flag and list notifies bindings through SetProperty, and the texts are read
 * from the current language on every get. VacationStatus is not stored here; it reads
 * Settings.OnVacation each time it is accessed.
 */
using BrivoRia.Shared.Models;
using RenneRio.Helpers;
using RenneRio.Services;
using System.Collections.Generic;
using Xamarin.Forms;

namespace RenneRio.ViewModels
{
	/// <summary>
	/// The main screen's panel list, header switches and texts.
	/// </summary>
	public class WelcomePageViewModel : BaseViewModel
	{
		#region Lang
		public string app_Name { get { return LanguageManager.Instance.GetValue("app_Name") ?? ""; } }
		/// <summary>
		/// Replaces every {FAMILY_NAME} with FamilyName. For example, "Hello {FAMILY_NAME}" with
		/// FamilyName "Oak" gives "Hello Oak", and a null FamilyName simply removes the
		/// placeholder.
		/// </summary>
		public string welcome_label_welcome { get { return (LanguageManager.Instance.GetValue("welcome_label_welcome") ?? "").Replace("{FAMILY_NAME}", FamilyName); } }
		public string inVacation { get { return LanguageManager.Instance.GetValue("inVacation") ?? ""; } }
		public string outVacation { get { return LanguageManager.Instance.GetValue("outVacation") ?? ""; } }
		public string remember { get { return LanguageManager.Instance.GetValue("remember") ?? ""; } }
		public string welcomePage_info { get { return LanguageManager.Instance.GetValue("welcomePage_info") ?? ""; } }
		public string welcomePage_noRecordForPanel { get { return LanguageManager.Instance.GetValue("welcomePage_noRecordForPanel") ?? ""; } }
		public string error { get { return LanguageManager.Instance.GetValue("error") ?? ""; } }
		public string ok { get { return LanguageManager.Instance.GetValue("ok") ?? ""; } }
		public FlowDirection rightToLeft { get { return LanguageManager.Instance.IsRightToLeft() ? FlowDirection.RightToLeft : FlowDirection.LeftToRight; } }
		#endregion

		/// <summary>
		/// These flags are only stored and notified here; nothing in this class sets them from
		/// Settings.
		/// </summary>
		bool isHouseInfoVisible;
		public bool IsHouseInfoVisible { get => isHouseInfoVisible; set => SetProperty(ref isHouseInfoVisible, value); }
		bool isEmailHelpVisible;
		public bool IsEmailHelpVisible { get => isEmailHelpVisible; set => SetProperty(ref isEmailHelpVisible, value); }
		bool isPhoneHelpVisible;
		public bool IsPhoneHelpVisible { get => isPhoneHelpVisible; set => SetProperty(ref isPhoneHelpVisible, value); }
		bool isSuggestHoldVisible;
		public bool IsSuggestHoldVisible { get => isSuggestHoldVisible; set => SetProperty(ref isSuggestHoldVisible, value); }
		bool isActiveLabelVisible;
		public bool IsActiveLabelVisible { get => isActiveLabelVisible; set => SetProperty(ref isActiveLabelVisible, value); }

		List<Project> projects = new List<Project>();
		public List<Project> Projects { get => projects; set => SetProperty(ref projects, value); }

		string familyName = "";
		public string FamilyName
		{
			get => familyName;
			// Also notifies welcome_label_welcome, because that text is built from FamilyName and
			// the greeting would otherwise keep the old name. That notice is raised even when
			// SetProperty found no change.
			set { SetProperty(ref familyName, value); OnPropertyChanged(nameof(welcome_label_welcome)); }
		}

		/// <summary>
		/// Whether the household is on vacation, as the server last reported it.
		/// </summary>
		public bool VacationStatus => Settings.OnVacation;

		string vacation = "";
		public string Vacation { get => vacation; set => SetProperty(ref vacation, value); }
	}
}
