/*
 * Shows a family's score totals fetched from a remote endpoint, with the page acting as its own
 * binding source. Every appearance requests the score map for the stored family code, replaces
 * Scores with it, and derives the non-negative list, the overall total and a single negative value
 * from it. Two flags switch the view between the list and an empty-state message, and a failure or
 * empty answer selects the empty state. Labels come from LanguageManager, and two handlers open a
 * phone dialer and the gift-system address.
 */
using RenneRio.Common;
using RenneRio.Helpers;
using RenneRio.Services;
using BrivoRia.Shared.Models;
using Newtonsoft.Json;
using Plugin.Settings;
using Plugin.StoreReview;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneRio.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class FamilyScorePage : ContentPage
	{

		#region Ops Resource
		public string familyInfo_contentpage_title{
			get{
				return LanguageManager.Instance.GetValue("familyInfo_contentpage_title") ?? "";
			}
		}
		public string familyScorePage_negativeScore{
			get{
				return LanguageManager.Instance.GetValue("familyScorePage_negativeScore") ?? "";
			}
		}
		public string familyScorePage_totalPoint{
			get{
				return LanguageManager.Instance.GetValue("familyScorePage_totalPoint") ?? "";
			}
		}
		public string familyInfo_toolbaritem_signOut{
			get{
				return LanguageManager.Instance.GetValue("familyInfo_toolbaritem_signOut") ?? "";
			}
		}
		public string familyInfoPage_giftSystem
		{
			get
			{
				return LanguageManager.Instance.GetValue("familyInfoPage_giftSystem") ?? "";
			}
		}
		public string  familyInfo_label_household{
			get{
				// Puts the current FamilyCode into the {FAMILYCODE} placeholder of the localized
				// text.
				return LanguageManager.Instance.GetValue("familyInfo_label_household").Replace("{FAMILYCODE}", FamilyCode);
			}
		}
		public string  familyInfo_label_warningEmptyList{
			get
			{
				return LanguageManager.Instance.GetValue("familyInfo_label_warningEmptyList");
			}
		}
		public string  familyInfo_listview_household{
			get{
				return LanguageManager.Instance.GetValue("familyInfo_listview_household") ?? "";
			}
		}
		public string familyInfo_listview_point
		{
			get
			{
				return LanguageManager.Instance.GetValue("familyInfo_listview_point") ?? "";
			}
		}
		
		/// <summary>
		/// Layout direction follows the language; right-to-left languages mirror the page.
		/// </summary>
		public FlowDirection rightToLeft{
			get {
				return LanguageManager.Instance.IsRightToLeft() ? FlowDirection.RightToLeft: FlowDirection.LeftToRight;
			}
		}
		#endregion

#region Variable
		private List<Project> _projects;
		private bool _isGiftSystemVisible;
		public bool IsGiftSystemVisible
		{
			get => _isGiftSystemVisible;
			set
			{
				_isGiftSystemVisible = value;
				OnPropertyChanged(nameof(IsGiftSystemVisible));
			}
		}
		public bool IsListVisible
		{
			get => _isListVisible;
			set
			{
				_isListVisible = value;
				OnPropertyChanged(nameof(IsListVisible));
			}
		}
		public bool IsEmptyList
		{
			get => _isEmptyList;
			set
			{
				_isEmptyList = value;
				OnPropertyChanged(nameof(IsEmptyList));
			}
		}
		/// <summary>
		/// Filled from Settings when the page is created; the setter raises a change notice for
		/// bindings.
		/// </summary>
		public Dictionary<string, string> _personCodes = Settings.PersonCodes;
        public Dictionary<string, string> PersonCodes
		{
			get => _personCodes;
			set
			{
				_personCodes = value;
				OnPropertyChanged(nameof(PersonCodes));
			}
		}
		public List<Project> Projects
		{
			get => _projects;
			set
			{
				_projects = value;
				OnPropertyChanged(nameof(Projects));
			}
		}
		private Dictionary<string, int> _scores = new Dictionary<string, int>();
		public Dictionary<string, int> Scores
		{
			get => _scores;
			set
			{
				_scores = value;
				OnPropertyChanged(nameof(Scores));
			}
		}
		private bool _isListVisible = false;
		private bool _isEmptyList = true;
		public int TotalScore
		{
			get => _totalScore;
			set
			{
				_totalScore = value;
				OnPropertyChanged(nameof(TotalScore));
			}
		}
		public int NegativeScore
		{
			get => _negativeScore;
			set
			{
				_negativeScore = value;
				OnPropertyChanged(nameof(NegativeScore));
			}
		}
		/// <summary>
		/// Read once from Settings at construction. It is used in the score request and the
		/// household label, and it raises no change notice.
		/// </summary>
		public string FamilyCode { get; set; } = Settings.FamilyCode;
		public string FamilyName { get; set; }
		private int _totalScore = 0;
		private int _negativeScore = 0;
		private ObservableCollection<KeyValuePair<string, int>> _positiveScores = new ObservableCollection<KeyValuePair<string, int>>();
		public ObservableCollection<KeyValuePair<string, int>> PositiveScores
		{
			get => _positiveScores;
			set
			{
				_positiveScores = value;
				OnPropertyChanged(nameof(PositiveScores));
			}
		}
		#endregion




		public FamilyScorePage()
		{
			IsGiftSystemVisible = Settings.IsGiftSystem;
			FamilyName = Settings.FamilyName;
			// Set before InitializeComponent so the XAML bindings resolve against this page's own
			// properties.
			BindingContext = this;

			InitializeComponent();
		}

		#region Methods

		protected override async void OnAppearing()
		{
			base.OnAppearing();

			// Stops a second load from starting if the page appears again while a request is still
			// pending.
			if (IsBusy)
				return;

			try
			{
				IsBusy = true;

				var result = await ServiceHelper.CmosHttpGet("ScoresForFamily/ScoreTotal?familyCode=" + FamilyCode);
				if (!string.IsNullOrEmpty(result))
				{
					// Replaces the whole map on each load, so keys missing from the new answer
					// disappear from the page.
					Scores = JsonConvert.DeserializeObject<Dictionary<string, int>>(result);

					// Zero counts as non-negative. For {"A":5,"B":0,"C":-3}, the list holds A and
					// B.
					PositiveScores = Scores.Where(s => s.Value >= 0).ToObservableCollection();

					// Reset before summing, so each appearance starts from zero instead of adding
					// to the last load's totals.
					TotalScore = 0;
					NegativeScore = 0;
					IsListVisible = true;
					IsEmptyList = false;

					// Negatives are included in the total. The example above gives 5+0-3 = 2.
					foreach (var score in Scores)
					{
						TotalScore = TotalScore + score.Value;
					}

					// Only the first negative entry is shown. When there is none, NegativeScore
					// stays 0.
					if (Scores.Any(p => p.Value < 0))
					{
						var negativePoint = Scores.FirstOrDefault(p => p.Value < 0);
						// FirstOrDefault returns a default pair with a null key when nothing
						// matches, and that case is mapped to 0. In the example, C gives
						// NegativeScore = -3.
						if (string.IsNullOrEmpty(negativePoint.Key))
						{
							NegativeScore = 0;
						}
						else
						{
							NegativeScore = negativePoint.Value;
						}
						
					}
				}
				else
				{
					// An empty response body counts as no data, so the empty-state message is
					// shown.
					IsListVisible = false;
					IsEmptyList = true;
				}
			}
			catch (Exception)
			{
				// A failed request or an unreadable answer is treated like an empty response; the
				// next appearance loads again.
				IsListVisible = false;
				IsEmptyList = true;
			}
			finally
			{
				// Runs on success and on failure, so the IsBusy guard never blocks later
				// appearances.
				IsBusy = false;
			}
		}

		void CallForHelpClick(object sender, EventArgs e)
		{
			// The tel: scheme hands the number to the platform's dialer.
			Device.OpenUri(new Uri("tel:+905550000000"));
		}

		void OpenGiftSystem_Clicked(object sender, EventArgs e)
		{
			// The address comes from Settings, so this fails at Uri construction if that value is
			// not a valid absolute URI.
			Device.OpenUri(new Uri(Settings.GifySystemURL));
		}


#endregion
	}
}
