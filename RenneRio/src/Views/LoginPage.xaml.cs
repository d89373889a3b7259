/*
 * Serves as the login screen, binding to itself for credential fields, terms state and localized
 * labels, each raising change notification for the XAML. On appearing it sets the title from the
 * localized app name with the version filled in. If the device is offline and offline use is
 * allowed, it replaces the app's main page with a MainPage navigation stack; otherwise it prefills
 * the stored family code. The register button pushes an in-app registration page in iOS demo mode,
 * or else opens an external signup page.
 */
using System;
using System.Diagnostics;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RenneRio.Helpers;
using Plugin.Connectivity;
using System.Runtime;
using RenneRio.Services;
using System.ComponentModel.DataAnnotations;
using RenneRio.ViewModels;
using Plugin.LocalNotifications.Abstractions;
using Plugin.LocalNotifications;

namespace RenneRio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        /// <summary>
        /// Setters raise PropertyChanged by name so bindings refresh, since the page is its own
        /// BindingContext.
        /// </summary>
        public string FamilyCode { get => _familyCode; set { _familyCode = value; OnPropertyChanged("FamilyCode"); } }
        public string Password { get => _password; set { _password = value; OnPropertyChanged("Password"); } }

        bool _acceptedTerms = false;
        public bool AcceptedTerms { get => _acceptedTerms; set { _acceptedTerms = value; OnPropertyChanged("AcceptedTerms"); } }

        string _termsText = "";
        public string TermsText { get => _termsText; set { _termsText = value; OnPropertyChanged("TermsText"); } }

        bool _usersShouldAcceptTerms = false;
        public bool UsersShouldAcceptTerms { get => _usersShouldAcceptTerms; set { _usersShouldAcceptTerms = value; OnPropertyChanged("UsersShouldAcceptTerms"); } }
        /// <summary>
        /// Null lookups fall back to an empty string, so the Replace in OnAppearing never runs on
        /// null.
        /// </summary>
        public string app_Name { get => LanguageManager.Instance.GetValue("app_Name") ?? ""; }
        public string login_label_household { get => LanguageManager.Instance.GetValue("login_label_household") ?? ""; }
        public string login_label_password { get => LanguageManager.Instance.GetValue("login_label_password") ?? ""; }
        /// <summary>
        /// A missing key leaves only the six padding spaces, because concatenating null adds
        /// nothing.
        /// </summary>
        public string login_button_signin { get => "   " + LanguageManager.Instance.GetValue("login_button_signin") + "   "; }
        public string login_button_signup { get => "   " + LanguageManager.Instance.GetValue("login_button_signup") + "   "; }

        public FlowDirection rightToLeft { get => LanguageManager.Instance.IsRightToLeft() ? FlowDirection.RightToLeft : FlowDirection.LeftToRight; }

        public string _familyCode = "";
        public string _password = "";

        public bool IsDemo { get; set; } = false;

        public LoginPage()
        {
            // Both the "demo" live status and iOS are needed; any other combination uses the
            // external signup.
            IsDemo = Settings.LiveAppStatus == "demo" && Device.RuntimePlatform == "iOS";

            NavigationPage.SetHasNavigationBar(this, false);
            // Set before InitializeComponent so the XAML bindings resolve against this page.
            BindingContext = this;

            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            NavigationPage.SetHasNavigationBar(this, false);

            string version = DependencyService.Get<Common.IAppVersion>().GetVersion();
            // For example, "Renne {VERSION}" with version "2.1" gives the title "Renne 2.1".
            Title = app_Name.Replace("{VERSION}", version);

            if (!CrossConnectivity.Current.IsConnected && Settings.WorksOffline)
            {
                // The return skips the family-code prefill, since this page is no longer shown.
                Application.Current.MainPage = new NavigationPage(new MainPage());
                return;
            }
            // An empty stored code leaves whatever the field already holds.
            if (!string.IsNullOrEmpty(Settings.FamilyCode))
            {
                FamilyCode = Settings.FamilyCode;
            }
        }

        void TextComplete(object sender, EventArgs e) { }

        async void RegisterButton_Clicked(object sender, EventArgs e)
        {
            //Register Process is completely different platform to platform
            if (IsDemo)
            {
                await Navigation.PushAsync(new RegisterPage());
            }
            else
            {
                Device.OpenUri(new Uri("http://www.panel-signup.example/Survey.aspx"));
            }
        }
    }
}
