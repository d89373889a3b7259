// Stand-in for the Plugin.Share package: hands the shared message to the phone as a "SHARE title | text | url" line.
using System.Threading.Tasks;
using Plugin.Share.Abstractions;
using StandIns;

namespace Plugin.Share.Abstractions
{
    public class ShareMessage
    {
        public string Title { get; set; }
        public string Text { get; set; }
        public string Url { get; set; }
    }

    public interface IShare
    {
        Task<bool> Share(ShareMessage message);
    }
}

namespace Plugin.Share
{
    public static class CrossShare
    {
        public static IShare Current { get; } = new PhoneShare();

        private sealed class PhoneShare : IShare
        {
            public Task<bool> Share(ShareMessage message)
            {
                if (message == null)
                    throw new System.ArgumentNullException(nameof(message));
                Phone.Say($"SHARE {message.Title} | {message.Text} | {message.Url}");
                return Task.FromResult(true);
            }
        }
    }
}
