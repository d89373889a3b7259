// Stand-in for the Acr.UserDialogs package: PromptAsync goes through Xamarin.Forms' own prompt signal, so the host answers it like DisplayPromptAsync.
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Acr.UserDialogs
{
    public enum InputType
    {
        Default,
        Name,
        Number
    }

    public class PromptConfig
    {
        public string Title { get; set; }
        public string OkText { get; set; } = "Ok";
        public string CancelText { get; set; } = "Cancel";
        public InputType InputType { get; set; } = InputType.Default;

        public PromptConfig SetTitle(string title)
        {
            Title = title;
            return this;
        }
    }

    public class PromptResult
    {
        public PromptResult(bool ok, string text)
        {
            Ok = ok;
            Text = text;
        }

        public bool Ok { get; }
        public string Text { get; }
    }

    public interface IUserDialogs
    {
        Task<PromptResult> PromptAsync(PromptConfig config);
    }

    public static class UserDialogs
    {
        public static IUserDialogs Instance { get; } = new FormsPromptDialogs();

        private sealed class FormsPromptDialogs : IUserDialogs
        {
            public async Task<PromptResult> PromptAsync(PromptConfig config)
            {
                if (config == null)
                    throw new ArgumentNullException(nameof(config));
                // Acr.UserDialogs shows a native dialog on its own; this stub instead needs
                // Application.Current.MainPage, throws InvalidOperationException without it, and
                // sends the Xamarin.Forms prompt message for the host to answer.
                var page = Application.Current?.MainPage
                    ?? throw new InvalidOperationException("A prompt needs Application.Current.MainPage to be set.");

                var args = new PromptArguments(config.Title, null, config.OkText, config.CancelText,
                    placeholder: null, maxLength: -1, keyboard: KeyboardOf(config.InputType), initialValue: "");
                MessagingCenter.Send(page, Page.PromptSignalName, args);
                var text = await args.Result.Task;

                // A null text is the cancel button.
                return text == null ? new PromptResult(false, string.Empty) : new PromptResult(true, text);
            }

            private static Keyboard KeyboardOf(InputType inputType)
            {
                switch (inputType)
                {
                    case InputType.Name: return Keyboard.Text;
                    case InputType.Number: return Keyboard.Numeric;
                    default: return Keyboard.Default;
                }
            }
        }
    }
}
