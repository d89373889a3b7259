// The phone's stand-in: starts Xamarin.Forms on the stand-in platform, runs the app, and takes typed commands.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Host
{
    public sealed class PhoneOptions
    {
        /// <summary>"Android" or "iOS": Device.RuntimePlatform and IAppVersion.GetOs().</summary>
        public string Os = "Android";
        /// <summary>Where the phone keeps the app's settings and files (StandIns.Phone.DataFolder); null keeps the current one.</summary>
        public string DataFolder;
        /// <summary>Everything the phone shows is written here, a line at a time (also returned by Start and Run).</summary>
        public TextWriter Output;
        /// <summary>Creates the app; called once, on the UI thread.</summary>
        public Func<Application> App;
        /// <summary>A command has settled when nothing ran for this long and no HTTP request is open.</summary>
        public TimeSpan Quiet = TimeSpan.FromMilliseconds(300);
        /// <summary>A command never waits longer than this for the app to settle.</summary>
        public TimeSpan Limit = TimeSpan.FromSeconds(15);
    }

    /// <summary>
    /// The phone. One at a time per process: Xamarin.Forms keeps its platform in statics.
    /// Start() creates the app; Run(command) does one typed command and returns the lines shown meanwhile.
    /// </summary>
    public sealed partial class Phone : IDisposable
    {
        readonly PhoneOptions _o;
        readonly Pump _pump = new Pump();
        readonly HttpWatch _http = new HttpWatch();
        readonly object _outLock = new object();
        readonly List<string> _lines = new List<string>();
        readonly List<Dialog> _dialogs = new List<Dialog>();
        readonly HashSet<Element> _hooked = new HashSet<Element>();
        List<Page> _shown = new List<Page>();
        bool _refreshing, _dirty;

        public Application App { get; private set; }
        /// <summary>Set by the `quit` command.</summary>
        public bool HasQuit { get; private set; }
        /// <summary>The dialogs waiting for `answer`, oldest first, as printed.</summary>
        public IReadOnlyList<string> PendingDialogs { get { lock (_dialogs) return _dialogs.Select(d => d.Text).ToList(); } }

        public Phone(PhoneOptions options)
        {
            _o = options;
            _o.Output ??= Console.Out;
            // A start is a new process on a phone: no message subscriber and no barcode receiver of an
            // earlier app in this process is left over.
            typeof(MessagingCenter).GetMethod("ClearSubscribers", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            typeof(RenneRio.Helpers.BarcodeConnector).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            StandIns.Phone.Print = Say;
            StandIns.Phone.IsConnected = true;
            StandIns.Phone.NextPhoto = null;
            if (_o.DataFolder != null) StandIns.Phone.DataFolder = _o.DataFolder;
            _pump.OnError = e => Say("CRASH " + Describe(e));
            Device.PlatformServices = new PlatformServices(_o.Os, _pump, Say, Path.Combine(StandIns.Phone.DataFolder, "storage"));
            Device.Info = new PhoneDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(new SystemResources());
            DependencyService.RegisterSingleton<RenneRio.Common.IAppVersion>(new AppVersion(_o.Os));
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (p, a) =>
                Ask(a.Cancel == null || a.Accept == null
                        ? $"ALERT {a.Title}: {a.Message} [{a.Accept ?? a.Cancel}]"
                        : $"ALERT {a.Title}: {a.Message} [{a.Accept}/{a.Cancel}]",
                    a.Accept, a.Cancel, null, t => a.Result.TrySetResult(t == a.Accept && a.Accept != null)));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (p, a) =>
            {
                var buttons = new[] { a.Destruction }.Concat(a.Buttons ?? Enumerable.Empty<string>()).Concat(new[] { a.Cancel }).Where(b => b != null).ToArray();
                Ask($"SHEET {a.Title}: {string.Join(" | ", buttons)}", null, a.Cancel, buttons, t => a.Result.TrySetResult(t));
            });
            MessagingCenter.Subscribe<Page, PromptArguments>(this, Page.PromptSignalName, (p, a) =>
                Ask($"PROMPT {a.Title}: {a.Message}", null, null, null, t => a.Result.TrySetResult(t)));
            PopupNavigation.Instance.Pushed += OnPopupPushed;
            PopupNavigation.Instance.Popped += OnPopupPopped;
            AppDomain.CurrentDomain.ProcessExit += OnExit;
        }

        /// <summary>Creates the app and starts it (OnStart, then the first page appears); returns the lines shown.</summary>
        public IReadOnlyList<string> Start()
        {
            try
            {
                _pump.Invoke(() => { Launch(); return 0; });
            }
            catch (Exception e) { Say("CRASH " + Describe(e.InnerException ?? e)); }
            Settle(TimeSpan.Zero);
            return TakeLines();
        }

        void Launch()
        {
            App = _o.App();
            App.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(Application.MainPage)) { Enable(App.MainPage); Refresh(); } };
            App.ModalPushed += (s, e) => { Enable(e.Modal); Refresh(); };
            App.ModalPopped += (s, e) => Refresh();
            App.DescendantAdded += OnDescendantAdded;
            if (App.MainPage != null) Enable(App.MainPage);
            App.SendStart();
            Refresh();
        }

        /// <summary>Does one command (echoed as "> command") and waits until the app has settled; returns the lines shown.</summary>
        public IReadOnlyList<string> Run(string command)
        {
            Say("> " + command);
            var wait = TimeSpan.Zero;
            try { _pump.Invoke(() => { wait = Do(command.Trim()); return 0; }, _o.Limit); }
            catch (TimeoutException e) { Say("ERROR " + e.Message); }
            catch (Exception e) { Say("CRASH " + Describe(e.InnerException ?? e)); }
            Settle(wait);
            return TakeLines();
        }

        /// <summary>Runs f on the UI thread (for looking at the app's state from a test).</summary>
        public T OnUi<T>(Func<T> f) => _pump.Invoke(f);

        /// <summary>Writes a line to the output (and to the lines the next Start/Run returns).</summary>
        public void Say(string line)
        {
            lock (_outLock) { _o.Output.WriteLine(line); _o.Output.Flush(); _lines.Add(line); }
        }

        public void Dispose()
        {
            try
            {
                _pump.Invoke(() =>
                {
                    if (PopupNavigation.Instance.PopupStack.Count > 0) _ = PopupNavigation.Instance.PopAllAsync(false);
                    return 0;
                }, TimeSpan.FromSeconds(2));
            }
            catch (Exception) { }
            AppDomain.CurrentDomain.ProcessExit -= OnExit;
            PopupNavigation.Instance.Pushed -= OnPopupPushed;
            PopupNavigation.Instance.Popped -= OnPopupPopped;
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName);
            MessagingCenter.Unsubscribe<Page, PromptArguments>(this, Page.PromptSignalName);
            if (StandIns.Phone.Print == (Action<string>)Say) StandIns.Phone.Print = Console.WriteLine;
            _pump.Stop();
            _http.Dispose();
            if (Application.Current == App) Application.Current = null;
        }

        IReadOnlyList<string> TakeLines()
        {
            lock (_outLock) { var l = _lines.ToList(); _lines.Clear(); return l; }
        }

        void Settle(TimeSpan atLeast)
        {
            var start = DateTime.UtcNow;
            if (atLeast > TimeSpan.Zero) Thread.Sleep(atLeast);
            while (DateTime.UtcNow - start < _o.Limit + atLeast && (_pump.Idle < _o.Quiet || _http.Open > 0 || _http.SinceLast < _o.Quiet))
                Thread.Sleep(10);
        }

        void OnExit(object sender, EventArgs e) => Say("EXIT");

        static string Describe(Exception e)
        {
            while (e is AggregateException a && a.InnerExceptions.Count == 1) e = a.InnerException;
            var at = e.StackTrace?.Split('\n').Select(l => l.Trim()).FirstOrDefault(l => l.Length > 0);
            return $"{e.GetType().Name}: {e.Message} {at}".TrimEnd();
        }

        // ---- dialogs -------------------------------------------------------------------------

        sealed class Dialog
        {
            public string Text, Accept, Cancel;
            public string[] Buttons;      // an action sheet's buttons; null for alerts and prompts
            public bool IsPrompt;
            public Action<string> Answer;
        }

        /// <summary>Messages may come from any thread: printing and queueing happen on the UI thread.</summary>
        void Ask(string text, string accept, string cancel, string[] buttons, Action<string> answer)
        {
            var d = new Dialog { Text = text, Accept = accept, Cancel = cancel, Buttons = buttons, Answer = answer, IsPrompt = text.StartsWith("PROMPT") };
            _pump.Post(() => { lock (_dialogs) _dialogs.Add(d); Say(text); });
        }

        void AnswerDialog(string text)
        {
            Dialog d;
            lock (_dialogs) d = _dialogs.FirstOrDefault();
            if (d == null) { Say("ERROR nothing to answer"); return; }
            string result;
            if (d.IsPrompt) result = text.Length == 0 ? null : text;
            else
            {
                var choices = d.Buttons ?? new[] { d.Accept, d.Cancel }.Where(b => b != null).ToArray();
                result = text.Length == 0 && choices.Length == 1 ? choices[0]
                    : choices.FirstOrDefault(b => b == text) ?? choices.FirstOrDefault(b => string.Equals(b, text, StringComparison.OrdinalIgnoreCase));
                if (result == null && !(d.Buttons != null && text.Length == 0))
                {
                    Say($"ERROR answer with one of: {string.Join(" | ", choices)}");
                    return;
                }
            }
            lock (_dialogs) _dialogs.Remove(d);
            d.Answer(result);
        }

        // ---- pages: platform-enabled, appearing and disappearing -----------------------------

        void OnDescendantAdded(object sender, ElementEventArgs e) => Enable(e.Element);

        /// <summary>Marks an element and everything under it as rendered, and watches pages for a change of the shown child.</summary>
        void Enable(Element root)
        {
            if (root == null) return;
            foreach (var el in new[] { root }.Concat(root.Descendants()))
            {
                if (el is VisualElement v) v.IsPlatformEnabled = true;
                if (el is Page p && _hooked.Add(p))
                    p.PropertyChanged += (s, e) =>
                    {
                        if (e.PropertyName is "CurrentPage" or "Detail" or "Flyout" or "Master") Refresh();
                    };
            }
        }

        void OnPopupPushed(object sender, PopupNavigationEventArgs e)
        {
            var popup = e.Page;
            void Show()
            {
                Enable(popup);
                popup.DescendantAdded -= OnDescendantAdded;
                if (!(popup.Parent is Application)) popup.DescendantAdded += OnDescendantAdded;
                Refresh();
            }
            if (_pump.IsUiThread) Show(); else _pump.Post(Show);
        }

        void OnPopupPopped(object sender, PopupNavigationEventArgs e)
        {
            var popup = e.Page;
            popup.DescendantAdded -= OnDescendantAdded;
            if (_pump.IsUiThread) Refresh(); else _pump.Post(Refresh);
        }

        /// <summary>The pages a person sees now, outermost first: the top modal (or the main page) down to
        /// the shown child, a drawer's menu and detail, then every popup (a popup covers nothing: on the
        /// phone the page under it does not disappear).</summary>
        List<Page> Visible()
        {
            var list = new List<Page>();
            void Add(Page p)
            {
                if (p == null || list.Contains(p)) return;
                list.Add(p);
                switch (p)
                {
                    case NavigationPage n: Add(n.CurrentPage); break;
                    case FlyoutPage f: Add(f.Flyout); Add(f.Detail); break;
                    case IPageContainer<Page> c: Add(c.CurrentPage); break;
                }
            }
            var modals = App?.NavigationProxy?.ModalStack;
            Add(modals != null && modals.Count > 0 ? modals[modals.Count - 1] : App?.MainPage);
            foreach (var popup in PopupNavigation.Instance.PopupStack) Add(popup);
            return list;
        }

        /// <summary>Sends Disappearing to the pages no longer seen and Appearing to the ones newly seen.</summary>
        void Refresh()
        {
            if (_refreshing) { _dirty = true; return; }
            _refreshing = true;
            try
            {
                do
                {
                    _dirty = false;
                    var now = Visible();
                    foreach (var gone in _shown.Where(p => !now.Contains(p)).Reverse().ToList())
                    {
                        _shown.Remove(gone);
                        gone.SendDisappearing();
                        if (_dirty) break;
                    }
                    if (_dirty) continue;
                    foreach (var come in now.Where(p => !_shown.Contains(p)).ToList())
                    {
                        _shown.Add(come);
                        come.SendAppearing();
                        if (_dirty) break;
                    }
                } while (_dirty);
            }
            finally { _refreshing = false; }
        }
    }
}
