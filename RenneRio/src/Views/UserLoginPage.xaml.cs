/*
 * Login page that binds to itself and sends the family code and password to LoginServices, then
 * replaces the app's main page with the terms page or MainPage. If an access token and saved
 * credentials exist, the constructor fills both fields and starts a login before
 * InitializeComponent runs. A background request fetches the live app status: "maintenance" shows
 * an alert and ends the process, and "demo" on iOS sets IsDemo, which keeps registration inside
 * the app. On first appearance ServerInfo compares the store version with the installed one, or,
 * when offline, checks how long ago the app was last online.
 */
using RenneRio.Helpers;
using RenneRio.Services;
using Plugin.Connectivity;
using Plugin.StoreReview;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Globalization;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneRio.Views
{

	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class UserLoginPage : ContentPage
	{
		public bool _rememberMe { get; set; } = false;

		public string _familyCode = "";
		public string _password = "";

		/// <summary>
		/// Each setter raises OnPropertyChanged so the XAML bindings, whose context is this page,
		/// refresh.
		/// </summary>
		public bool RememberMe { get => _rememberMe; set { _rememberMe = value; OnPropertyChanged(nameof(RememberMe)); } }

		public string FamilyCode { get => _familyCode; set { _familyCode = value; OnPropertyChanged(nameof(FamilyCode)); } }
		public string Password { get => _password; set { _password = value; OnPropertyChanged(nameof(Password)); } }

		bool _acceptedTerms;
		string _termsText;
		bool _usersShouldAcceptTerms;


		// button Enable visible
		bool _demo = false;
		public TranslateExtension translate { get; set; } = new TranslateExtension();
		public bool IsDemo { get => _demo; set { _demo = value; OnPropertyChanged(nameof(IsDemo)); } }

		public bool AcceptedTerms { get => _acceptedTerms; set { _acceptedTerms = value; OnPropertyChanged(nameof(AcceptedTerms)); } }
		public string TermsText { get => _termsText; set { _termsText = value; OnPropertyChanged(nameof(TermsText)); } }
		public bool UsersShouldAcceptTerms { get => _usersShouldAcceptTerms; set { _usersShouldAcceptTerms = value; OnPropertyChanged(nameof(UsersShouldAcceptTerms)); } }

		public UserLoginPage()
		{
			// This first value uses the status cached from an earlier run. It is recomputed once
			// the fresh status arrives.
			IsDemo = Settings.LiveAppStatus == "demo" && Device.RuntimePlatform == "iOS";
			if (!string.IsNullOrEmpty(Settings.AccessToken))
			{
				if (!string.IsNullOrEmpty(Settings.FamilyCode) && !string.IsNullOrEmpty(Settings.Password))
				{
					FamilyCode = Settings.FamilyCode;
					Password = Settings.Password;

					// The handler is async void, so the constructor does not wait for the login.
					// It goes on building the page while LoginAsync is pending.
					LoginButton_Clicked(this, new EventArgs());
				}

			}

			var currentVersion = DependencyService.Get<Common.IAppVersion>().GetVersion();
			// The {VERSION} placeholder in the AppName resource is replaced by the installed
			// version, so "App {VERSION}" with "1.4" becomes "App 1.4".
			Title = translate.ValueFromAppResource("AppName").Replace("{VERSION}", currentVersion);
			NavigationPage.SetHasNavigationBar(this, false);
			// At this point RememberMe still holds its initial false, so false is written to
			// Settings.
			Settings.RememberMe = RememberMe;
			// InitializeComponent must run before FamilyEntry and PasswordEntry are touched below.
			InitializeComponent();
			BindingContext = this;
			// The status request runs off the UI thread, and the constructor returns without
			// waiting for it.
			Task.Run(async () =>
			{
				string liveAppStatus = await ServiceHelper.CmosMasterHttpGet("GetLiveAppStatus");
				Settings.LiveAppStatus = liveAppStatus;
				// The alert and the bound IsDemo are the UI's, so they run on the main thread.
				await Device.InvokeOnMainThreadAsync(async () =>
				{
					if (liveAppStatus == "maintenance")
					{
						await DisplayAlert(translate.ValueFromAppResource("Warning"), translate.ValueFromAppResource("MessageMaintenance"), translate.ValueFromAppResource("OK"));
						System.Environment.Exit(0);
					}
					IsDemo = Settings.LiveAppStatus == "demo" && Device.RuntimePlatform == "iOS";
				});
			});
			if (Device.RuntimePlatform == "Android")
			{
				FamilyEntry.BackgroundColor = Color.Transparent;
				PasswordEntry.BackgroundColor = Color.Transparent;
			}
			else if (Device.RuntimePlatform == "iOS")
			{
				FamilyEntry.BackgroundColor = Color.White;
				PasswordEntry.BackgroundColor = Color.White;

			}

		}


		bool _serverInfoChecked;

		protected override void OnAppearing()
		{
			base.OnAppearing();
			// The store version and offline checks run once, when the page first shows.
			if (!_serverInfoChecked)
			{
				_serverInfoChecked = true;
				ServerInfo();
			}
		}

		/// <summary>
		/// There are three outcomes: an update prompt when connected, an exit or an offline warning
		/// when offline work is allowed, and nothing otherwise.
		/// </summary>
		public async void ServerInfo()
		{
			string liveVersion = "0";
			if (CrossConnectivity.Current.IsConnected)
			{
				try
				{
					if (Device.RuntimePlatform == "iOS")
					{


						liveVersion = await ServiceHelper.CmosMasterHttpGet("version/iOS");
					}
					if (Device.RuntimePlatform == "Android")
					{

						liveVersion = await ServiceHelper.CmosMasterHttpGet("version/android");

					}
				}
				catch (Exception)
				{
					// The store version could not be read: liveVersion stays "0", so no prompt appears.
				}


				var currentVersion = DependencyService.Get<Common.IAppVersion>().GetVersion();
				// Versions compare as decimal numbers, so "1.10" equals "1.1" and "2.1" is greater
				// than "1.95". A non-numeric string, such as the empty one given while working
				// offline, counts as 0. On other platforms liveVersion stays "0", so no prompt appears.
				decimal.TryParse(liveVersion, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal liveVersionDec);
				// The installed version must read as one invariant decimal, such as "1.4".
				decimal localVersionDec = decimal.Parse(currentVersion, CultureInfo.InvariantCulture);

				// For example, live "1.5" against installed "1.4" shows the update alert, opens
				// the store page and exits.
				if (liveVersionDec > localVersionDec)
				{
					await DisplayAlert(translate.ValueFromAppResource("Warning"), translate.ValueFromAppResource("MessageUpdate"), translate.ValueFromAppResource("OK"));

					if (Device.RuntimePlatform == "iOS")
					{
						// The store page is opened and the process ended only after the alert is
						// dismissed, because the alert is awaited first.
						Device.BeginInvokeOnMainThread(() =>
						{
							CrossStoreReview.Current.OpenStoreListing("YOUR_APP_STORE_ID");
							System.Environment.Exit(0);
						});
					}
					if (Device.RuntimePlatform == "Android")
					{
						Device.BeginInvokeOnMainThread(() =>
						{
							CrossStoreReview.Current.OpenStoreReviewPage("YOUR_ANDROID_PACKAGE_NAME");
							System.Environment.Exit(0);
						});
					}
				}
			}
			else if (Settings.WorksOffline)
			{
				if (!string.IsNullOrEmpty(Settings.FamilyCode))
				{
					// With LastOnline six days ago, the result is earlier than now minus five
					// days, so the user is warned and the app closes.
					if (Settings.LastOnline < DateTime.UtcNow.AddDays(-5))
					{
						await DisplayAlert(translate.ValueFromAppResource("Warning"), translate.ValueFromAppResource("MessageConnection"), translate.ValueFromAppResource("OK"));

						System.Environment.Exit(0);
					}


				}
				// This branch is reached only within the five-day window, and it tells the user
				// the app is working offline.
				if (Settings.WorksOffline && !string.IsNullOrEmpty(Settings.FamilyCode))
				{

					await DisplayAlert(translate.ValueFromAppResource("Warning"), translate.ValueFromAppResource("MessageOffline"), translate.ValueFromAppResource("OK"));
				}




			}
		}

		/// <summary>
		/// Each string falls back to "" when LanguageManager has no value for the key.
		/// </summary>
		public string app_goingOfflineMode => LanguageManager.Instance.GetValue("app_goingOfflineMode") ?? "";
		public string warning => LanguageManager.Instance.GetValue("warning") ?? "";
		public string ok => LanguageManager.Instance.GetValue("ok") ?? "";
		public string cancel => LanguageManager.Instance.GetValue("cancel") ?? "";

		private void PasswordEntryTextChanged(Object sender, Xamarin.Forms.TextChangedEventArgs e)
		{
			ControlEntryLength(sender);
		}

		private async void LoginButton_Clicked(object sender, EventArgs e)
		{
			if (string.IsNullOrEmpty(FamilyCode))
			{
				await this.DisplayAlert(translate.ValueFromAppResource("Warning"), translate.ValueFromAppResource("ErrorHouseHoldCode"), translate.ValueFromAppResource("OK"));
				return;
			}
			if (string.IsNullOrEmpty(Password))
			{
				await this.DisplayAlert(translate.ValueFromAppResource("Warning"), translate.ValueFromAppResource("ErrorPassword"), translate.ValueFromAppResource("OK"));
				return;
			}
			// The checks run in order: household code, then password, then a guard that drops a
			// second login while one is pending.
			if (IsBusy)
				return;

			try
			{
				IsBusy = true;


				LoginServices ls = new LoginServices();
				// When LoginAsync returns false, nothing changes here and the page stays on
				// screen.
				if (await ls.LoginAsync(FamilyCode, Password))
				{
					// Cached translations are loaded before the next page is built.
					await LanguageManager.Instance.LoadFromCache();

					// The terms page appears only when terms are required and not yet accepted.
					if (!Settings.AcceptedTerms && Settings.UsersShouldAcceptTerms)
					{
						Application.Current.MainPage = new NavigationPage(new AcceptTermPage());
					}
					else
					{
						Application.Current.MainPage = new NavigationPage(new MainPage());
					}

				}
			}
			finally
			{
				// The finally block clears IsBusy even when LoginAsync throws, so later logins are
				// not blocked.
				IsBusy = false;
			}

		}

		private async void RegisterButton_Clicked(object sender, EventArgs e)
		{
			// In iOS demo mode the in-app RegisterPage is used; otherwise the registration survey
			// opens in the browser.
			if (IsDemo)
				await this.Navigation.PushAsync(new RegisterPage());
			else
				Device.OpenUri(new Uri("http://www.register.example/Survey.aspx"));

		}
		public void ControlEntryLength(Object sender)
		{
			// The sender is cast to Entry. Text longer than MaxLength loses its last character, so
			// with a MaxLength of 6 a seventh typed character is removed. Setting Text raises
			// TextChanged again, which repeats the trim until the text fits.
			Entry entry = (Entry)sender;
			if (entry.Text.Length > entry.MaxLength)
			{
				string entryVal = entry.Text;

				entryVal = entryVal.Remove(entryVal.Length - 1);
				entry.Text = entryVal;
			}

		}

		async void ForgotPassword_Tapped(object sender, EventArgs e)
		{
			// The forgot-password dialog is shown as a popup over this page.
			await Navigation.PushPopupAsync(new UserForgotPassword());
		}
	}
}
