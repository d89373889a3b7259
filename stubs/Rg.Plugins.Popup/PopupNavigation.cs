// Stand-in for Rg.Plugins.Popup: the popup stack; Pushed/Popped events let the host show and hide the popups.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Rg.Plugins.Popup.Services
{
    public class PopupNavigationEventArgs : EventArgs
    {
        public PopupNavigationEventArgs(PopupPage page, bool isAnimated)
        {
            Page = page;
            IsAnimated = isAnimated;
        }

        public PopupPage Page { get; }
        public bool IsAnimated { get; }
    }

    public interface IPopupNavigation
    {
        /// <summary>Raised once a popup is on the stack, between its appearing-animation begin and end hooks.</summary>
        event EventHandler<PopupNavigationEventArgs> Pushed;

        /// <summary>Raised once a popup has left the stack, between its disappearing-animation begin and end hooks.</summary>
        event EventHandler<PopupNavigationEventArgs> Popped;

        /// <summary>The popups shown, bottom first.</summary>
        IReadOnlyList<PopupPage> PopupStack { get; }

        Task PushAsync(PopupPage page, bool animate = true);
        Task PopAsync(bool animate = true);
        Task PopAllAsync(bool animate = true);
        Task RemovePageAsync(PopupPage page, bool animate = true);
    }

    public static class PopupNavigation
    {
        public static IPopupNavigation Instance { get; } = new PopupStackNavigation();

        private sealed class PopupStackNavigation : IPopupNavigation
        {
            private readonly object _gate = new object();
            private readonly List<PopupPage> _stack = new List<PopupPage>();
            // Pages whose removal has started; a second pop does not pick them again.
            private readonly HashSet<PopupPage> _closing = new HashSet<PopupPage>();
            // The navigation each shown popup's own Navigation was pointed at.
            private readonly Dictionary<PopupPage, INavigation> _routed = new Dictionary<PopupPage, INavigation>();

            public event EventHandler<PopupNavigationEventArgs> Pushed;
            public event EventHandler<PopupNavigationEventArgs> Popped;

            public IReadOnlyList<PopupPage> PopupStack
            {
                get
                {
                    lock (_gate)
                        return _stack.ToArray();
                }
            }

            public async Task PushAsync(PopupPage page, bool animate = true)
            {
                if (page == null)
                    throw new ArgumentNullException(nameof(page));
                lock (_gate)
                {
                    if (_stack.Contains(page))
                        throw new InvalidOperationException("The popup page is already on the popup stack.");
                    _stack.Add(page);
                }

                // Under the application, so application resources resolve in the popup.
                page.Parent = Application.Current;
                // A popup is not inside the app's navigation, so its own Navigation (modal pushes
                // from a popup, for instance) is passed on to the main page's navigation.
                var main = Application.Current?.MainPage?.Navigation;
                if (main != null && page.Navigation is NavigationProxy proxy && proxy.Inner == null)
                {
                    proxy.Inner = main;
                    lock (_gate)
                        _routed[page] = main;
                }
                // Unlike Rg.Plugins.Popup, which runs the page's Animation when animate is true,
                // this stub runs no animation: animate only reaches the Pushed and Popped event
                // args, and the hooks are called either way.
                await page.SendAppearingAnimationBeginAsync();
                Pushed?.Invoke(this, new PopupNavigationEventArgs(page, animate));
                await page.SendAppearingAnimationEndAsync();
            }

            public Task PopAsync(bool animate = true)
            {
                PopupPage page;
                lock (_gate)
                {
                    // Rg.Plugins.Popup throws IndexOutOfRangeException on an empty stack; this
                    // stub throws InvalidOperationException, also when every page on the stack is
                    // already closing.
                    page = _stack.LastOrDefault(p => !_closing.Contains(p))
                        ?? throw new InvalidOperationException("The popup stack is empty.");
                    _closing.Add(page);
                }
                return CloseAsync(page, animate);
            }

            public async Task PopAllAsync(bool animate = true)
            {
                List<PopupPage> pages;
                lock (_gate)
                {
                    pages = _stack.Where(p => !_closing.Contains(p)).Reverse().ToList();
                    // This is also InvalidOperationException here, where Rg.Plugins.Popup throws
                    // IndexOutOfRangeException for an empty stack.
                    if (pages.Count == 0)
                        throw new InvalidOperationException("The popup stack is empty.");
                    _closing.UnionWith(pages);
                }
                foreach (var page in pages)
                    await CloseAsync(page, animate);
            }

            public Task RemovePageAsync(PopupPage page, bool animate = true)
            {
                if (page == null)
                    throw new ArgumentNullException(nameof(page));
                lock (_gate)
                {
                    if (!_stack.Contains(page) || _closing.Contains(page))
                        throw new InvalidOperationException("The page is not on the popup stack.");
                    _closing.Add(page);
                }
                return CloseAsync(page, animate);
            }

            private async Task CloseAsync(PopupPage page, bool animate)
            {
                try
                {
                    await page.SendDisappearingAnimationBeginAsync();
                    lock (_gate)
                        _stack.Remove(page);
                    Popped?.Invoke(this, new PopupNavigationEventArgs(page, animate));
                    await page.SendDisappearingAnimationEndAsync();
                }
                finally
                {
                    INavigation routed;
                    lock (_gate)
                    {
                        _stack.Remove(page);
                        _closing.Remove(page);
                        if (_routed.TryGetValue(page, out routed))
                            _routed.Remove(page);
                    }
                    if (routed != null && page.Navigation is NavigationProxy proxy && proxy.Inner == routed)
                        proxy.Inner = null;
                    page.Parent = null;
                }
            }
        }
    }
}
