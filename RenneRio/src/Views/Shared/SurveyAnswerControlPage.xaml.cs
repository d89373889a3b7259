/*
 * Displays a modal page that asks the user to confirm a selected survey choice, showing the
 * choice's image and a localized message that includes the choice title. Both handlers write the
 * question id and a "1" or "0" flag into Settings.IsAnswerCorrect, then close the modal.
 */
using RenneRio.Helpers;
using RenneRio.Services;
using BrivoRia.Shared.Models;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneRio.Views.Shared
{ 
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SurveyAnswerControlPage : ContentPage
    {
        /// <summary>
        /// Each localized text is looked up again on every read and becomes an empty string when
        /// the key has no value.
        /// </summary>
        public string yes { get => LanguageManager.Instance.GetValue("yes") ?? ""; }
        public string no { get => LanguageManager.Instance.GetValue("no") ?? ""; }
        public string warning { get => LanguageManager.Instance.GetValue("warning") ?? ""; }
        public string ok { get => LanguageManager.Instance.GetValue("ok") ?? ""; }
        public string selectQuestionPage_mlWarning { get => LanguageManager.Instance.GetValue("selectQuestionPage_mlWarning") ?? ""; }
        public string selectQuestionPage_brand { get => LanguageManager.Instance.GetValue("selectQuestionPage_brand") ?? ""; }
        public string MessageContent { get; set; }

        public string ImageUrl { get; set; }

        public FlowDirection rightToLeft { 
            get => LanguageManager.Instance.IsRightToLeft() ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
        } 

        public Choice SelectedChoice { get; set; } = new Choice();
        public Question SelectedQuestion { get; set; } = new Question();
        public SurveyAnswerControlPage(Choice selectedChoice, Question selectedQuestion)
        {
            SelectedChoice = selectedChoice;
            SelectedQuestion = selectedQuestion;
            // The message is the localized warning, the choice title and the localized brand text,
            // joined by single spaces. A null Title adds nothing between the two spaces.
            MessageContent = selectQuestionPage_mlWarning + " " + selectedChoice.Title + " " + selectQuestionPage_brand;
            ImageUrl = selectedChoice.ImageUrl;
            InitializeComponent();
            // MessageContent and ImageUrl raise no change notification, so they are set before the
            // page becomes its own binding context.
            BindingContext = this;
        }

        void AnswerCorrect(System.Object sender, System.EventArgs e)
        {
            try
            {
                // For question Id 7 this stores "7|1". AnswerWrong stores "7|0".
                Settings.IsAnswerCorrect = SelectedQuestion.Id + "|" + "1";
                Navigation.PopModalAsync();
            }
            catch (Exception ex)
            {
                // Any exception thrown here is shown as an alert on the application's main page.
                Application.Current.MainPage.DisplayAlert(warning, ex.Message, ok);
            }
        }

        void AnswerWrong(System.Object sender, System.EventArgs e)
        {
            try
            {
                Settings.IsAnswerCorrect = SelectedQuestion.Id + "|" + "0" ;
                Navigation.PopModalAsync();
            }
            catch (Exception ex)
            {
                Application.Current.MainPage.DisplayAlert(warning, ex.Message, ok);
            }
        }
    }
}
