/*
 * Stores each setting in the CrossSettings.Current key-value store under its own property's name,
 * taken with nameof, so renaming a property leaves its old saved value unread. Strings, bools,
 * ints and the DateTime go straight to the store with fixed defaults: "", false, 0 and
 * DateTime.MinValue. Lists, dictionaries and the basket pass through GetJson and SetJson, which
 * keep each one as JSON text in a single string entry. Nothing is cached here: every get reads the
 * store and every set writes it at once.
 */
using BrivoRia.Models;
using BrivoRia.Shared.Models;
using BrivoRia.Shared.Models.Requests;
using Newtonsoft.Json;
using Plugin.Settings;
using Plugin.Settings.Abstractions;
using RenneRio.Models;
using System;
using System.Collections.Generic;

namespace RenneRio.Helpers
{
	/// <summary>
	/// The app's saved values, kept through Plugin.Settings so that they survive a restart.
	/// Values that are not primitive are stored as JSON; a list or dictionary is never read as
	/// null, and each read gives a fresh copy that the caller may change and assign back.
	/// </summary>
	public static class Settings
	{
		/// <summary>
		/// This is evaluated on every access rather than held in a field, so each property call
		/// uses CrossSettings.Current as it is at that moment.
		/// </summary>
		private static ISettings AppSettings => CrossSettings.Current;

		/// <summary>
		/// Returns defaultValue when the entry is missing or empty, and also when the text
		/// deserializes to null, as the stored text "null" does. Malformed text is not caught here,
		/// so the JsonConvert exception reaches the caller of the property.
		/// </summary>
		private static T GetJson<T>(string key, T defaultValue)
		{
			var json = AppSettings.GetValueOrDefault(key, "");
			return string.IsNullOrEmpty(json) ? defaultValue : JsonConvert.DeserializeObject<T>(json) ?? defaultValue;
		}

		/// <summary>
		/// Null is written as "" rather than as "null", so GetJson later sees an empty entry and
		/// returns its default. For example, after CurrentBasket = null it reads back null, while
		/// after PersonCodes = null it reads back an empty dictionary.
		/// </summary>
		private static void SetJson<T>(string key, T value)
		{
			AppSettings.AddOrUpdateValue(key, value == null ? "" : JsonConvert.SerializeObject(value));
		}

		/// <summary>
		/// A null assignment is stored as "", so this and every other string setting below reads
		/// back "" and never null.
		/// </summary>
		public static string AccessToken
		{
			get => AppSettings.GetValueOrDefault(nameof(AccessToken), "");
			set => AppSettings.AddOrUpdateValue(nameof(AccessToken), value ?? "");
		}
		public static string FamilyCode
		{
			get => AppSettings.GetValueOrDefault(nameof(FamilyCode), "");
			set => AppSettings.AddOrUpdateValue(nameof(FamilyCode), value ?? "");
		}
		public static string IndividualCode
		{
			get => AppSettings.GetValueOrDefault(nameof(IndividualCode), "");
			set => AppSettings.AddOrUpdateValue(nameof(IndividualCode), value ?? "");
		}
		public static string FirstName
		{
			get => AppSettings.GetValueOrDefault(nameof(FirstName), "");
			set => AppSettings.AddOrUpdateValue(nameof(FirstName), value ?? "");
		}
		public static string LastName
		{
			get => AppSettings.GetValueOrDefault(nameof(LastName), "");
			set => AppSettings.AddOrUpdateValue(nameof(LastName), value ?? "");
		}
		public static string ServerUrl
		{
			get => AppSettings.GetValueOrDefault(nameof(ServerUrl), "");
			set => AppSettings.AddOrUpdateValue(nameof(ServerUrl), value ?? "");
		}
		public static string Password
		{
			get => AppSettings.GetValueOrDefault(nameof(Password), "");
			set => AppSettings.AddOrUpdateValue(nameof(Password), value ?? "");
		}
		public static string FamilyName
		{
			get => AppSettings.GetValueOrDefault(nameof(FamilyName), "");
			set => AppSettings.AddOrUpdateValue(nameof(FamilyName), value ?? "");
		}
		public static string HelpEmail
		{
			get => AppSettings.GetValueOrDefault(nameof(HelpEmail), "");
			set => AppSettings.AddOrUpdateValue(nameof(HelpEmail), value ?? "");
		}
		public static string HelpPhoneNumber
		{
			get => AppSettings.GetValueOrDefault(nameof(HelpPhoneNumber), "");
			set => AppSettings.AddOrUpdateValue(nameof(HelpPhoneNumber), value ?? "");
		}
		public static string GifySystemURL
		{
			get => AppSettings.GetValueOrDefault(nameof(GifySystemURL), "");
			set => AppSettings.AddOrUpdateValue(nameof(GifySystemURL), value ?? "");
		}
		public static string TermsText
		{
			get => AppSettings.GetValueOrDefault(nameof(TermsText), "");
			set => AppSettings.AddOrUpdateValue(nameof(TermsText), value ?? "");
		}
		public static string LiveAppStatus
		{
			get => AppSettings.GetValueOrDefault(nameof(LiveAppStatus), "");
			set => AppSettings.AddOrUpdateValue(nameof(LiveAppStatus), value ?? "");
		}
		public static string SelectedLanguage
		{
			get => AppSettings.GetValueOrDefault(nameof(SelectedLanguage), "");
			set => AppSettings.AddOrUpdateValue(nameof(SelectedLanguage), value ?? "");
		}
		public static string DiarySelectedPerson
		{
			get => AppSettings.GetValueOrDefault(nameof(DiarySelectedPerson), "");
			set => AppSettings.AddOrUpdateValue(nameof(DiarySelectedPerson), value ?? "");
		}
		public static string IsAnswerCorrect
		{
			get => AppSettings.GetValueOrDefault(nameof(IsAnswerCorrect), "");
			set => AppSettings.AddOrUpdateValue(nameof(IsAnswerCorrect), value ?? "");
		}
		public static string RedirectToSurveyPage
		{
			get => AppSettings.GetValueOrDefault(nameof(RedirectToSurveyPage), "");
			set => AppSettings.AddOrUpdateValue(nameof(RedirectToSurveyPage), value ?? "");
		}
		/// <summary>
		/// Bool settings read false until first written, so on a fresh install each of these
		/// switches starts off.
		/// </summary>
		public static bool IsLanguage
		{
			get => AppSettings.GetValueOrDefault(nameof(IsLanguage), false);
			set => AppSettings.AddOrUpdateValue(nameof(IsLanguage), value);
		}
		public static bool IsSuggestHolds
		{
			get => AppSettings.GetValueOrDefault(nameof(IsSuggestHolds), false);
			set => AppSettings.AddOrUpdateValue(nameof(IsSuggestHolds), value);
		}
		public static bool IsSendComplaint
		{
			get => AppSettings.GetValueOrDefault(nameof(IsSendComplaint), false);
			set => AppSettings.AddOrUpdateValue(nameof(IsSendComplaint), value);
		}
		public static bool IsVacation
		{
			get => AppSettings.GetValueOrDefault(nameof(IsVacation), false);
			set => AppSettings.AddOrUpdateValue(nameof(IsVacation), value);
		}
		public static bool IsEmailHelp
		{
			get => AppSettings.GetValueOrDefault(nameof(IsEmailHelp), false);
			set => AppSettings.AddOrUpdateValue(nameof(IsEmailHelp), value);
		}
		public static bool IsPhoneHelp
		{
			get => AppSettings.GetValueOrDefault(nameof(IsPhoneHelp), false);
			set => AppSettings.AddOrUpdateValue(nameof(IsPhoneHelp), value);
		}
		public static bool IsHouseInfo
		{
			get => AppSettings.GetValueOrDefault(nameof(IsHouseInfo), false);
			set => AppSettings.AddOrUpdateValue(nameof(IsHouseInfo), value);
		}
		public static bool IsActiveLabel
		{
			get => AppSettings.GetValueOrDefault(nameof(IsActiveLabel), false);
			set => AppSettings.AddOrUpdateValue(nameof(IsActiveLabel), value);
		}
		public static bool IsGiftSystem
		{
			get => AppSettings.GetValueOrDefault(nameof(IsGiftSystem), false);
			set => AppSettings.AddOrUpdateValue(nameof(IsGiftSystem), value);
		}
		public static bool WorksOffline
		{
			get => AppSettings.GetValueOrDefault(nameof(WorksOffline), false);
			set => AppSettings.AddOrUpdateValue(nameof(WorksOffline), value);
		}
		public static bool UsersShouldAcceptTerms
		{
			get => AppSettings.GetValueOrDefault(nameof(UsersShouldAcceptTerms), false);
			set => AppSettings.AddOrUpdateValue(nameof(UsersShouldAcceptTerms), value);
		}
		public static bool AcceptedTerms
		{
			get => AppSettings.GetValueOrDefault(nameof(AcceptedTerms), false);
			set => AppSettings.AddOrUpdateValue(nameof(AcceptedTerms), value);
		}
		public static bool OnVacation
		{
			get => AppSettings.GetValueOrDefault(nameof(OnVacation), false);
			set => AppSettings.AddOrUpdateValue(nameof(OnVacation), value);
		}
		public static bool RememberMe
		{
			get => AppSettings.GetValueOrDefault(nameof(RememberMe), false);
			set => AppSettings.AddOrUpdateValue(nameof(RememberMe), value);
		}
		public static bool DailyPageControl
		{
			get => AppSettings.GetValueOrDefault(nameof(DailyPageControl), false);
			set => AppSettings.AddOrUpdateValue(nameof(DailyPageControl), value);
		}
		public static bool DisplayOnlyDate
		{
			get => AppSettings.GetValueOrDefault(nameof(DisplayOnlyDate), false);
			set => AppSettings.AddOrUpdateValue(nameof(DisplayOnlyDate), value);
		}
		public static bool IsBaskentSend
		{
			get => AppSettings.GetValueOrDefault(nameof(IsBaskentSend), false);
			set => AppSettings.AddOrUpdateValue(nameof(IsBaskentSend), value);
		}
		public static bool IsProductSelected
		{
			get => AppSettings.GetValueOrDefault(nameof(IsProductSelected), false);
			set => AppSettings.AddOrUpdateValue(nameof(IsProductSelected), value);
		}
		/// <summary>
		/// Int settings read 0 until first written. LastLocalNotificationId returns whatever number
		/// was last stored; nothing here increments it.
		/// </summary>
		public static int LastLocalNotificationId
		{
			get => AppSettings.GetValueOrDefault(nameof(LastLocalNotificationId), 0);
			set => AppSettings.AddOrUpdateValue(nameof(LastLocalNotificationId), value);
		}
		public static int BasketSurveyLevelControl
		{
			get => AppSettings.GetValueOrDefault(nameof(BasketSurveyLevelControl), 0);
			set => AppSettings.AddOrUpdateValue(nameof(BasketSurveyLevelControl), value);
		}
		/// <summary>
		/// Reads DateTime.MinValue until first written. The value goes through the plugin's
		/// DateTime overload, not through JSON.
		/// </summary>
		public static DateTime LastOnline
		{
			get => AppSettings.GetValueOrDefault(nameof(LastOnline), DateTime.MinValue);
			set => AppSettings.AddOrUpdateValue(nameof(LastOnline), value);
		}
		/// <summary>
		/// Each get deserializes a new list, so Settings.PersonProjects.Add(p) changes a copy that
		/// is then discarded. To keep p, read the list into a variable, add p, then assign the list
		/// back to Settings.PersonProjects.
		/// </summary>
		public static List<FamProjects> PersonProjects
		{
			get => GetJson(nameof(PersonProjects), new List<FamProjects>());
			set => SetJson(nameof(PersonProjects), value);
		}
		/// <summary>
		/// Saved as one JSON object of string keys and values. While the entry is missing, each
		/// read builds a new empty dictionary.
		/// </summary>
		public static Dictionary<string, string> PersonCodes
		{
			get => GetJson(nameof(PersonCodes), new Dictionary<string, string>());
			set => SetJson(nameof(PersonCodes), value);
		}
		public static List<Project> UserProjects
		{
			get => GetJson(nameof(UserProjects), new List<Project>());
			set => SetJson(nameof(UserProjects), value);
		}
		/// <summary>
		/// AllProjects and UserProjects hold the same Project type under separate keys, so writing
		/// one leaves the other unchanged.
		/// </summary>
		public static List<Project> AllProjects
		{
			get => GetJson(nameof(AllProjects), new List<Project>());
			set => SetJson(nameof(AllProjects), value);
		}
		public static List<Language> Languages
		{
			get => GetJson(nameof(Languages), new List<Language>());
			set => SetJson(nameof(Languages), value);
		}
		/// <summary>
		/// The whole queue is a single JSON string. Adding one unsent request therefore means
		/// reading, deserializing, re-serializing and rewriting every queued item.
		/// </summary>
		public static List<ProjectUserWeekAddAnswerRequest> NonsentPwas
		{
			get => GetJson(nameof(NonsentPwas), new List<ProjectUserWeekAddAnswerRequest>());
			set => SetJson(nameof(NonsentPwas), value);
		}
		public static List<BrivoRia.Shared.Models.Survey> NonsentSurveys
		{
			get => GetJson(nameof(NonsentSurveys), new List<BrivoRia.Shared.Models.Survey>());
			set => SetJson(nameof(NonsentSurveys), value);
		}
		public static List<WeeklySurvey> NonsentWeeklySurveys
		{
			get => GetJson(nameof(NonsentWeeklySurveys), new List<WeeklySurvey>());
			set => SetJson(nameof(NonsentWeeklySurveys), value);
		}
		/// <summary>
		/// The map and all its week lists share one entry. Changing one key's list requires reading
		/// the map, replacing that list and assigning the whole map back.
		/// </summary>
		public static Dictionary<string, List<ProjectWeek>> ProjectWeeks
		{
			get => GetJson(nameof(ProjectWeeks), new Dictionary<string, List<ProjectWeek>>());
			set => SetJson(nameof(ProjectWeeks), value);
		}
		public static Basket CurrentBasket
		{
			// Unlike the collections, its default is null, so a missing basket reads as null and
			// callers must check for it. Assigning null clears the entry.
			get => GetJson<Basket>(nameof(CurrentBasket), null);
			set => SetJson(nameof(CurrentBasket), value);
		}
	}
}
