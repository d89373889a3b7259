// Stand-in for Rg.Plugins.Popup: the popup page base class with its animation hooks, which PopupNavigation calls.
using System.Threading.Tasks;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    /// <summary>A page shown over the current page through PopupNavigation.</summary>
    public class PopupPage : ContentPage
    {
        public static readonly BindableProperty AnimationProperty = BindableProperty.Create(
            nameof(Animation), typeof(IPopupAnimation), typeof(PopupPage),
            defaultValueCreator: _ => new ScaleAnimation());

        public IPopupAnimation Animation
        {
            get => (IPopupAnimation)GetValue(AnimationProperty);
            set => SetValue(AnimationProperty, value);
        }

        protected virtual void OnAppearingAnimationBegin() { }
        protected virtual void OnAppearingAnimationEnd() { }
        protected virtual void OnDisappearingAnimationBegin() { }
        protected virtual void OnDisappearingAnimationEnd() { }

        protected virtual Task OnAppearingAnimationBeginAsync() => Task.CompletedTask;
        protected virtual Task OnAppearingAnimationEndAsync() => Task.CompletedTask;
        protected virtual Task OnDisappearingAnimationBeginAsync() => Task.CompletedTask;
        protected virtual Task OnDisappearingAnimationEndAsync() => Task.CompletedTask;

        /// <summary>A tap outside the popup's content; true means the popup closes.</summary>
        protected virtual bool OnBackgroundClicked() => true;

        /// <summary>The back button; false means not handled here, so the popup closes.</summary>
        protected override bool OnBackButtonPressed() => false;

        /// <summary>
        /// For the host: the user taps outside the popup's content. When OnBackgroundClicked
        /// answers true the popup is removed from the popup stack; the answer is returned.
        /// </summary>
        public async Task<bool> SendBackgroundClickedAsync()
        {
            var close = OnBackgroundClicked();
            if (close)
                await PopupNavigation.Instance.RemovePageAsync(this);
            return close;
        }

        internal async Task SendAppearingAnimationBeginAsync()
        {
            OnAppearingAnimationBegin();
            await OnAppearingAnimationBeginAsync();
        }

        internal async Task SendAppearingAnimationEndAsync()
        {
            OnAppearingAnimationEnd();
            await OnAppearingAnimationEndAsync();
        }

        internal async Task SendDisappearingAnimationBeginAsync()
        {
            OnDisappearingAnimationBegin();
            await OnDisappearingAnimationBeginAsync();
        }

        internal async Task SendDisappearingAnimationEndAsync()
        {
            OnDisappearingAnimationEnd();
            await OnDisappearingAnimationEndAsync();
        }
    }
}
