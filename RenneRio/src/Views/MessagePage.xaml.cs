/*
 * A page for sending a short text message to a family member chosen from the first entry of
 * Settings.PersonProjects. The page is its own BindingContext, so the XAML binds to its localized
 * string properties and to PersonCodes. The handlers keep MessageContent and PersonCodeSelected up
 * to date as the user types and picks. Sending checks the input, then calls MessageService, and
 * replaces the app's main page with a fresh MainPage when the send succeeds.
 */
using BrivoRia.Shared.Models;
using RenneRio.Helpers;
using RenneRio.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using static RenneRio.Services.LanguageManager;
using static RenneRio.Helpers.Settings;

namespace RenneRio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MessagePage : ContentPage
    {
        #region STRING
        /// <summary>
        /// Each string is looked up by key on the language manager every time it is read, with an
        /// empty string when the lookup returns null.
        /// </summary>
        public string messagePage_Title => Instance.GetValue("messagePage_Title") ?? "";
        public string messagePage_goBack => Instance.GetValue("messagePage_goBack") ?? "";
        public string messagePage_selectMemberPicker => Instance.GetValue("messagePage_selectMemberPicker") ?? "";
        public string messagePage_send => Instance.GetValue("messagePage_send") ?? "";
        public string messagePage_editorPlaceHolder => Instance.GetValue("messagePage_editorPlaceHolder") ?? "";
        public string messagePage_warningMessage => Instance.GetValue("messagePage_warningMessage") ?? "";
        public string messagePage_messageErrorLength => Instance.GetValue("messagePage_messageErrorLength") ?? "";
        public string messagePage_messageSuccess => Instance.GetValue("messagePage_messageSuccess") ?? "";
        /// <summary>
        /// The send-failure alert reuses a key from the survey summary page.
        /// </summary>
        public string surveySummaryPage_consumptionFail => Instance.GetValue("surveySummaryPage_consumptionFail") ?? "";
        public string ok => Instance.GetValue("ok") ?? "";
        public string warning => Instance.GetValue("warning") ?? "";
        public string information => Instance.GetValue("information") ?? "";
        public string messagePage_editorPlaceholder => Instance.GetValue("messagePage_editorPlaceholder") ?? "";
        #endregion
        /// <summary>
        /// Editor_TextChanged keeps this in step with the editor, and it is the text that gets
        /// sent.
        /// </summary>
        public String MessageContent { get; set; }
        /// <summary>
        /// Holds the display values shown in the picker, in the dictionary's enumeration order.
        /// </summary>
        public List<String> PersonCodes { get; set; }
        
        /// <summary>
        /// Maps person codes (keys) to display values, taken from FamInfos of the first
        /// PersonProjects entry.
        /// </summary>
        private Dictionary<string, string> _personCodes;
        /// <summary>
        /// Only the picker handler sets this; while it is null or empty, sending stops at the first
        /// check.
        /// </summary>
        public String PersonCodeSelected;
        public MessagePage()
        {
            FamProjects personProjects = Settings.PersonProjects.FirstOrDefault();
            _personCodes = personProjects.FamInfos;
            PersonCodes = _personCodes.Select(kvp => kvp.Value).ToList();
            // Setting the BindingContext before InitializeComponent lets the XAML bindings resolve
            // against this page's properties.
            BindingContext = this;
            InitializeComponent();
        }

        private void Editor_TextChanged(object sender, TextChangedEventArgs e)
        {
            var editorText = (Editor)sender;
            int strLength = editorText.Text.Length;
            // The counter shows the length out of a fixed 250, for example 12 characters gives
            // "12/250"; the send check uses editor.MaxLength instead.
            lblCheckLength.Text = $"{strLength}/250";
            MessageContent = editor.Text;
        }
        private void PersonSelector_SelectedIndexChanged(object sender, EventArgs e)
        {
            var selector = (Picker)sender;
            // First throws if no entry has the selected value; with duplicate values the first
            // key wins.
            var selected = _personCodes.First(kvp => kvp.Value == selector.SelectedItem.ToString());
            PersonCodeSelected = selected.Key;
        }
        private async void SendMessage_Clicked(object sender, EventArgs e)
        {
            // Both platform buttons are disabled so repeated taps can't start a second send; every
            // exit that stays on the page enables them again.
            sendMessageiOS.IsEnabled = false;
            sendMessageAndroid.IsEnabled = false;
            // The checks run in order (member, then empty text, then length), and only the first
            // one that fails shows its alert.
            if (string.IsNullOrEmpty(PersonCodeSelected))
            {
                await DisplayAlert(warning, messagePage_selectMemberPicker, ok);
                sendMessageiOS.IsEnabled = true;
                sendMessageAndroid.IsEnabled = true;
                return;
            }
            if (string.IsNullOrEmpty(editor.Text))
            {
                await DisplayAlert(warning, messagePage_warningMessage, ok);
                sendMessageiOS.IsEnabled = true;
                sendMessageAndroid.IsEnabled = true;
                return;
            }
            if (editor.Text.Length > editor.MaxLength)
            {
                await DisplayAlert(warning, messagePage_messageErrorLength, ok);
                sendMessageiOS.IsEnabled = true;
                sendMessageAndroid.IsEnabled = true;
                return;
            }
            try
            {
                this.IsBusy = true;
                var service = new MessageService();

                // Sends the selected key, not the display name, together with MessageContent.
                var isSent = await service.MessageAsync(PersonCodeSelected, MessageContent);

                if (isSent)
                {
                    await DisplayAlert(information, messagePage_messageSuccess, ok);
                    // The page is left only when isSent is true; on false the buttons are
                    // enabled again and the user stays here.
                    App.Current.MainPage = new NavigationPage(new MainPage());
                }
                else
                {
                    await DisplayAlert(warning, surveySummaryPage_consumptionFail, ok);
                    sendMessageiOS.IsEnabled = true;
                    sendMessageAndroid.IsEnabled = true;
                }
                // Reached after either outcome of the send.
                this.IsBusy = false;
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Going back builds a new NavigationPage around a new MainPage, as a successful send does,
        /// so the typed text is dropped.
        /// </summary>
        void GoBack_Clicked(System.Object sender, System.EventArgs e)
        {
            App.Current.MainPage = new NavigationPage(new MainPage());
        }
        private void Editor_Completed(object sender, EventArgs e)
        {
            // Only removes focus from the editor; nothing is sent.
            editor.Unfocus();
        }
    }
}
