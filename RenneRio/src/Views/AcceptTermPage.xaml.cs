/*
 * Shows the stored terms text and lets the user confirm them with a switch before tapping a
 * button. The switch handler records the choice in a field. The button handler checks that field,
 * sends the family code from Settings to AcceptTerms and, on success, replaces the app's root page
 * with the main page; without the switch on, it shows a localized warning instead.
 */
using RenneRio.Helpers;
using RenneRio.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneRio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AcceptTermPage : ContentPage
    {
        #region language variables
        /// <summary>
        /// Each getter looks the key up again on every read, and a null lookup becomes an empty
        /// string.
        /// </summary>
        public string acceptTermPage_Title => LanguageManager.Instance.GetValue("acceptTermPage_Title") ?? "";
        public string acceptTermPage_Label => LanguageManager.Instance.GetValue("acceptTermPage_Label") ?? "";
        public string acceptTermPage_Button => LanguageManager.Instance.GetValue("acceptTermPage_Button") ?? "";
        public string acceptTermPage_Warning => LanguageManager.Instance.GetValue("acceptTermPage_Warning") ?? "";
        public string warning => LanguageManager.Instance.GetValue("warning") ?? "";
        public string ok => LanguageManager.Instance.GetValue("ok") ?? "";
        #endregion
        private bool _acceptedTerms;
        public bool AcceptedTerms { get { return _acceptedTerms; } set { _acceptedTerms = value; OnPropertyChanged(nameof(AcceptedTerms)); } }

        private string _termsText;
        public string TermsText { get { return _termsText; } set { _termsText = value; OnPropertyChanged(nameof(TermsText)); } }

        private string _familyCode;
        public string FamilyCode { get { return _familyCode; } set { _familyCode = value; OnPropertyChanged(nameof(FamilyCode)); } }

        private bool _usersShouldAcceptTerms;
        public bool UsersShouldAcceptTerms { get { return _usersShouldAcceptTerms; } set { _usersShouldAcceptTerms = value; OnPropertyChanged(nameof(UsersShouldAcceptTerms)); } }

        public AcceptTermPage()
        {
            InitializeComponent();
            // The label gets the text directly from Settings; TermsText is not used for it.
            lbl_termText.Text = Settings.TermsText;
            // The page binds to itself, so XAML bindings resolve against these properties.
            BindingContext = this;
        }

        private void Sw_acceptedTerms_Toggled(object sender, ToggledEventArgs e)
        {
            bool isToggled = e.Value;
            sw_acceptedTerms.IsToggled = isToggled;
            // Writes the backing field, so no change notification is raised for AcceptedTerms.
            _acceptedTerms = isToggled;
        }

        private async void Btn_Accept_Clicked(object sender, EventArgs e)
        {
            // A tap while one is in flight leaves before the finally, so the busy flag stays set.
            if (IsBusy)
                return;
            try
            {
                if (!IsBusy)
                {
                    if (_acceptedTerms)
                    {
                        // Set before the await so further taps return early until the finally
                        // clears it.
                        IsBusy = true;
                        FamilyCode = Settings.FamilyCode;
                        AcceptTerms at = new AcceptTerms();
                        bool result = await at.AcceptTermsAsync(FamilyCode);
                        if (result)
                        {
                            // Replacing the root page leaves no back stack that leads to this
                            // page; a false result leaves the user here.
                            Application.Current.MainPage = new NavigationPage(new MainPage());
                        }
                    }
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert(warning ?? "", acceptTermPage_Warning?? "", ok ?? "");
                    }
                }
            }
            finally
            {
                // Runs even if AcceptTermsAsync throws, so the button becomes usable again.
                IsBusy = false;
            }
        }
    }
}
