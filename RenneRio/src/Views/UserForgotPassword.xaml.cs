/*
 * Runs a two-step password reset inside a popup that binds to itself. The user enters an email and
 * asks the user service to send a code. When the service returns true, the EMailScreen and
 * FormScreen flags flip to the form step. The form step re-checks the email, then checks the code
 * and the new password before the reset request is sent. Every failed check shows a translated
 * alert and returns early.
 */
using System;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using BrivoRia.Shared.Models.Requests;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RenneRio.Services;
using Acr.UserDialogs;
using System.Text.RegularExpressions;
using Xamarin.Forms.Internals;
using RenneRio.Helpers;

namespace RenneRio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserForgotPassword : PopupPage
    {
        /// <summary>
        /// Backing fields for the bound properties; each setter below stores the value and raises a
        /// change notification so the bound view refreshes.
        /// </summary>
        private string _email;
        private string _validationCode;
        private string _newPassword;
        private string _newPasswordAgain;
        /// <summary>
        /// The two flags mark which step is active; the handlers set them in opposite states.
        /// </summary>
        private bool _eMailScreen;
        private bool _formScreen;
        public string Email
        {
            get { return _email; }
            set { _email = value; OnPropertyChanged("Email"); }
        }
        public string ValidationCode
        {
            get { return _validationCode; }
            set { _validationCode = value; OnPropertyChanged("ValidationCode"); }
        }
        public string NewPassword
        {
            get { return _newPassword; }
            set { _newPassword = value; OnPropertyChanged("NewPassword"); }
        }
        public string NewPasswordAgain
        {
            get { return _newPasswordAgain; }
            set { _newPasswordAgain = value; OnPropertyChanged("NewPasswordAgain"); }
        }
        public bool EMailScreen
        {
            get { return _eMailScreen; }
            set { _eMailScreen = value; OnPropertyChanged("EMailScreen"); }
        }
        public bool FormScreen
        {
            get { return _formScreen; }
            set { _formScreen = value; OnPropertyChanged("FormScreen"); }
        }
        /// <summary>
        /// Looks up translated strings by resource key for every alert title, message and button.
        /// </summary>
        public TranslateExtension translate { get; set; } = new TranslateExtension();
        public UserForgotPassword()
        {
            // The flags are set before InitializeComponent and BindingContext, so the popup opens
            // on the email step.
            EMailScreen = true;
            FormScreen = false;
            InitializeComponent();
            // Binding to the page itself lets the XAML bind straight to Email, ValidationCode and
            // the other properties above.
            BindingContext = this;
        }
        /// <summary>
        /// Checks the email, asks the service for a code, and moves to the form step only on a true
        /// result.
        /// </summary>
        private async void SendEMail_Clicked(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(Email))
            {
                // The empty-email alert is shown on the application's main page, not on this
                // popup.
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(translate.ValueFromAppResource("Warning"), translate.ValueFromAppResource("MailAddressCannotBeEmpty"), translate.ValueFromAppResource("OK"));
                return;
            }
            Regex regex = new Regex(@"^([\w\.\-]+)@([\w\-]+)((\.(\w){2,})+)$");
            Match match = regex.Match(Email);
            if (!match.Success)
            {
                await DisplayAlert(translate.ValueFromAppResource("Warning"), translate.ValueFromAppResource("IncorrectFormatMail"), translate.ValueFromAppResource("OK"));
                return;
            }
            try
            {
                IsBusy = true;
                UserService userService = new UserService();
                var result = await userService.SendCodeAsync(Email);
                // A false result leaves the email step showing with no alert; only an exception
                // produces a message.
                if (result == true)
                {
                    EMailScreen = false;
                    FormScreen = true;
                }
                IsBusy = false;
            }
            catch (Exception)
            {
                IsBusy = false;
                await DisplayAlert(translate.ValueFromAppResource("Warning"), translate.ValueFromAppResource("ProblemPleaseTryAgain"), translate.ValueFromAppResource("OK"));
                return;
            }
        }
        private async void Cancel_Clicked(object sender, EventArgs e)
        {
            await Navigation.RemovePopupPageAsync(this);
        }
        /// <summary>
        /// Moves to the form step without sending a code, for a user who already has one.
        /// </summary>
        private void FormScreenRequest_Clicked(object sender, EventArgs e)
        {
            EMailScreen = false;
            FormScreen = true;
        }
        private async void ResetPassword_Clicked(object sender, EventArgs e)
        {
            // The email is checked again because the form step can be reached through
            // FormScreenRequest_Clicked without SendEMail_Clicked ever running.
            if (string.IsNullOrEmpty(Email))
            {
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(translate.ValueFromAppResource("Warning"), translate.ValueFromAppResource("MailAddressCannotBeEmpty"), translate.ValueFromAppResource("OK"));
                return;
            }
            Regex regex = new Regex(@"^([\w\.\-]+)@([\w\-]+)((\.(\w){2,})+)$");
            Match match = regex.Match(Email);
            if (!match.Success)
            {
                await DisplayAlert(translate.ValueFromAppResource("Warning"), translate.ValueFromAppResource("IncorrectFormatMail"), translate.ValueFromAppResource("OK"));
                return;
            }
            if (string.IsNullOrEmpty(ValidationCode))
            {
                await DisplayAlert(translate.ValueFromAppResource("Warning"), translate.ValueFromAppResource("WarningValidationCode"), translate.ValueFromAppResource("OK"));
                return;
            }
            else if (string.IsNullOrEmpty(NewPassword) || NewPassword.Length < 4)
            {
                await DisplayAlert(translate.ValueFromAppResource("Warning"), translate.ValueFromAppResource("PasswordHaveMinCharacter"), translate.ValueFromAppResource("OK"));
                return;
            }
            else if (NewPassword != NewPasswordAgain)
            {
                await DisplayAlert(translate.ValueFromAppResource("Warning"), translate.ValueFromAppResource("PasswordMismatch"), translate.ValueFromAppResource("OK"));
                return;
            }
            else
            {
                try
                {
                    IsBusy = true;
                    UserService userService = new UserService();
                    // Both password entries are sent, along with the code and the email.
                    ResetPassRequest resetPassRequest = new ResetPassRequest()
                    {
                        Code = ValidationCode,
                        Email = Email,
                        NewPassword = NewPassword,
                        NewPasswordAgain = NewPasswordAgain
                    };
                    var result = await userService.ResetPasswordAsync(resetPassRequest);
                    if (result == true)
                    {
                        await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(translate.ValueFromAppResource("Congratulations"), translate.ValueFromAppResource("PasswordChangedSuccessfully"), translate.ValueFromAppResource("OK"));
                        // IsBusy is cleared after the success alert is dismissed and before the
                        // popup closes.
                        IsBusy = false;
                        await Navigation.RemovePopupPageAsync(this);
                    }
                    else
                    {
                        // A false result clears the busy state and keeps the popup open with no
                        // alert, so the user can try again.
                        IsBusy = false;
                        return;
                    }
                }
                catch (Exception err)
                {
                    // Unlike SendEMail_Clicked, this shows the exception's own message instead of
                    // a translated text.
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(translate.ValueFromAppResource("Warning"), err.Message, translate.ValueFromAppResource("OK"));
                    IsBusy = false;
                    return;
                }
            }
        }
    }
}
