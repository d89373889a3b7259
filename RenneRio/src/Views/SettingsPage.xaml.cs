/*
 * Builds display titles from a snapshot of Settings.Languages, marking the current language with a
 * check mark. A tap maps the tapped title back to that snapshot by position, makes that language
 * current, closes the popup and then raises LanguageChanged.
 */
using BrivoRia.Shared.Models;
using RenneRio.Helpers;
using RenneRio.Services;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneRio.Views
{
	/// <summary>
	/// Lists the saved languages with the current one marked; a choice becomes the current
	/// language and raises LanguageChanged.
	/// </summary>
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SettingsPage : PopupPage
	{
		public event EventHandler LanguageChanged;

		public string mainPage_selectLanguage { get => LanguageManager.Instance.GetValue("mainPage_selectLanguage") ?? ""; }
		public FlowDirection rightToLeft { get => LanguageManager.Instance.IsRightToLeft() ? FlowDirection.RightToLeft : FlowDirection.LeftToRight; }

		/// <summary>
		/// Read once when the page is created. LanguageTitles is built from this same list, so
		/// their indexes match.
		/// </summary>
		readonly List<Language> languages = Settings.Languages;
		public List<string> LanguageTitles { get; }

		public SettingsPage()
		{
			var current = LanguageManager.Instance.CurrentLanguage?.Name;
			// With languages English and Türkçe and English current, the titles are "✓ English"
			// and "Türkçe".
			LanguageTitles = languages.Select(l => (l.Name == current ? "✓ " : "") + l.Name).ToList();
			BindingContext = this;
			InitializeComponent();
		}

		private async void LanguageList_ItemTapped(object sender, ItemTappedEventArgs e)
		{
			// IndexOf returns the first matching title, so if two languages share a name, the
			// first one is chosen.
			var language = languages[LanguageTitles.IndexOf((string)e.Item)];
			LanguageManager.Instance.SetCurrentLanguage(language);
			await Navigation.PopPopupAsync();
			// Raised after the popup has closed, so handlers run with the popup already removed.
			LanguageChanged?.Invoke(this, EventArgs.Empty);
		}
	}
}
