using BrivoRia.Shared.Models;
using Newtonsoft.Json;
using Plugin.Connectivity;
using RenneRio.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace RenneRio.Services
{
	/// <summary>
	/// The texts of the chosen language. The languages come from the household's server and are
	/// kept in Settings.Languages, the choice in Settings.SelectedLanguage.
	/// </summary>
	public class LanguageManager
	{
		private static LanguageManager _instance;
		public static LanguageManager Instance => _instance ?? (_instance = new LanguageManager());

		public Language CurrentLanguage { get; set; }

		/// <summary>
		/// The text of the key in the current language; null when the key has none.
		/// </summary>
		public string GetValue(string key)
		{
			if (key == null || CurrentLanguage == null)
				return null;
			return CurrentLanguage.Dict.TryGetValue(key, out var value) ? value : null;
		}

		public bool IsRightToLeft()
		{
			return CurrentLanguage != null && CurrentLanguage.IsRightToLeft;
		}

		/// <summary>
		/// Refreshes the saved languages from the server when it can be reached, then takes the
		/// chosen language, or the default one, from them.
		/// </summary>
		public async Task LoadFromCache()
		{
			if (CrossConnectivity.Current.IsConnected)
			{
				try
				{
					var json = await ServiceHelper.CmosHttpGet("Languages");
					var languages = JsonConvert.DeserializeObject<List<Language>>(json);
					if (languages != null && languages.Count > 0)
						Settings.Languages = languages;
				}
				catch (Exception)
				{
					// The saved languages stay in use.
				}
			}
			var saved = Settings.Languages;
			var language = saved.FirstOrDefault(l => l.Name == Settings.SelectedLanguage)
				?? saved.FirstOrDefault(l => l.IsDefault)
				?? saved.FirstOrDefault();
			SetCurrentLanguage(language);
		}

		public void SetCurrentLanguage(Language language)
		{
			CurrentLanguage = language;
			Settings.SelectedLanguage = language?.Name ?? "";
		}
	}
}
