// Stand-in for the Plugin.StoreReview package: opening the store page prints "STORE appId" on the phone.
using StandIns;

namespace Plugin.StoreReview.Abstractions
{
    public interface IStoreReview
    {
        void OpenStoreListing(string appId);
        void OpenStoreReviewPage(string appId);
    }
}

namespace Plugin.StoreReview
{
    using Plugin.StoreReview.Abstractions;

    public static class CrossStoreReview
    {
        public static IStoreReview Current { get; } = new PhoneStoreReview();

        private sealed class PhoneStoreReview : IStoreReview
        {
            public void OpenStoreListing(string appId) => Phone.Say($"STORE {appId}");
            public void OpenStoreReviewPage(string appId) => Phone.Say($"STORE {appId}");
        }
    }
}
