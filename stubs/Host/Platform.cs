// The phone's stand-in: the platform services Xamarin.Forms asks for and the one UI thread that runs the app.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Host
{
    /// <summary>The UI thread: a queue of work items and timers, run by one thread of its own.</summary>
    public sealed class Pump : SynchronizationContext
    {
        readonly object _lock = new object();
        readonly Queue<Action> _queue = new Queue<Action>();
        readonly List<(DateTime Due, TimeSpan Every, Func<bool> Tick)> _timers = new List<(DateTime, TimeSpan, Func<bool>)>();
        readonly Thread _thread;
        bool _busy, _stopped;
        DateTime _lastWork = DateTime.UtcNow;

        public Action<Exception> OnError;

        public Pump()
        {
            _thread = new Thread(Loop) { IsBackground = true, Name = "phone-ui" };
            _thread.Start();
        }

        public bool IsUiThread => Thread.CurrentThread == _thread;

        /// <summary>How long the queue has been empty with nothing running (zero while work is waiting).</summary>
        public TimeSpan Idle
        {
            get { lock (_lock) return _busy || _queue.Count > 0 ? TimeSpan.Zero : DateTime.UtcNow - _lastWork; }
        }

        /// <summary>
        /// Queues the callback for this pump's own thread, unlike the base SynchronizationContext,
        /// which posts to the thread pool.
        /// </summary>
        public override void Post(SendOrPostCallback d, object state) => Post(() => d(state));

        public void Post(Action action)
        {
            lock (_lock) { if (_stopped) return; _queue.Enqueue(action); Monitor.PulseAll(_lock); }
        }

        /// <summary>
        /// Runs the callback on the UI thread and blocks until it ends, whereas the base Send runs
        /// it on the caller's thread.
        /// </summary>
        public override void Send(SendOrPostCallback d, object state) => Invoke(() => { d(state); return 0; });

        /// <summary>
        /// Returns this same instance, whereas the base CreateCopy makes a new context.
        /// </summary>
        public override SynchronizationContext CreateCopy() => this;

        public void AddTimer(TimeSpan every, Func<bool> tick)
        {
            lock (_lock) { _timers.Add((DateTime.UtcNow + every, every, tick)); Monitor.PulseAll(_lock); }
        }

        /// <summary>Runs f on the UI thread and waits for it (at most `limit`); its exception is thrown here.</summary>
        public T Invoke<T>(Func<T> f, TimeSpan? limit = null)
        {
            if (IsUiThread) return f();
            T result = default;
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(() => { try { result = f(); } catch (Exception e) { error = e; } finally { done.Set(); } });
                if (!done.Wait(limit ?? Timeout.InfiniteTimeSpan)) throw new TimeoutException("the app's thread is busy (blocked?)");
            }
            if (error != null) throw new TargetInvocationException(error.Message, error);
            return result;
        }

        public void Stop()
        {
            lock (_lock) { _stopped = true; _queue.Clear(); _timers.Clear(); Monitor.PulseAll(_lock); }
        }

        void Loop()
        {
            SetSynchronizationContext(this);
            while (true)
            {
                Action work = null;
                lock (_lock)
                {
                    while (work == null)
                    {
                        if (_stopped) return;
                        var now = DateTime.UtcNow;
                        if (_queue.Count > 0) work = _queue.Dequeue();
                        else
                        {
                            int due = _timers.FindIndex(t => t.Due <= now);
                            if (due >= 0)
                            {
                                var t = _timers[due];
                                _timers.RemoveAt(due);
                                work = () => { if (t.Tick()) AddTimer(t.Every, t.Tick); };
                            }
                            else
                            {
                                var wait = _timers.Count == 0 ? Timeout.InfiniteTimeSpan : _timers.Min(x => x.Due) - now;
                                Monitor.Wait(_lock, wait < TimeSpan.Zero ? TimeSpan.Zero : wait);
                            }
                        }
                    }
                    _busy = true;
                }
                try { work(); }
                catch (Exception e) { OnError?.Invoke(e); }
                finally { lock (_lock) { _busy = false; _lastWork = DateTime.UtcNow; } }
            }
        }
    }

    /// <summary>Counts the HTTP requests that are under way (through HttpClient's diagnostic events).</summary>
    sealed class HttpWatch : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>, IDisposable
    {
        int _open;
        long _lastDone = DateTime.UtcNow.Ticks;
        readonly IDisposable _all;
        readonly List<IDisposable> _subscriptions = new List<IDisposable>();

        public HttpWatch() { _all = DiagnosticListener.AllListeners.Subscribe(this); }

        public int Open => Volatile.Read(ref _open);

        /// <summary>How long ago the last request ended.</summary>
        public TimeSpan SinceLast => DateTime.UtcNow - new DateTime(Interlocked.Read(ref _lastDone), DateTimeKind.Utc);

        public void OnNext(DiagnosticListener listener)
        {
            if (listener.Name == "HttpHandlerDiagnosticListener")
                lock (_subscriptions)
                    _subscriptions.Add(listener.Subscribe(this, name => name == "System.Net.Http.Request" || name == "System.Net.Http.Response"));
        }

        public void OnNext(KeyValuePair<string, object> e)
        {
            if (e.Key == "System.Net.Http.Request") Interlocked.Increment(ref _open);
            else if (e.Key == "System.Net.Http.Response")
            {
                Interlocked.Exchange(ref _lastDone, DateTime.UtcNow.Ticks);
                Interlocked.Decrement(ref _open);
            }
        }

        public void OnCompleted() { }
        public void OnError(Exception error) { }

        public void Dispose()
        {
            _all.Dispose();
            lock (_subscriptions) _subscriptions.ForEach(s => s.Dispose());
        }
    }

    /// <summary>Device.PlatformServices: what Xamarin.Forms asks of the phone.</summary>
    sealed class PlatformServices : IPlatformServices
    {
        readonly Pump _pump;
        readonly Action<string> _say;
        readonly string _storage;

        public PlatformServices(string os, Pump pump, Action<string> say, string storage)
        {
            RuntimePlatform = os; _pump = pump; _say = say; _storage = storage;
        }

        public string RuntimePlatform { get; }
        /// <summary>
        /// Fixed at false even when called off the UI thread, where a real platform reports true.
        /// </summary>
        public bool IsInvokeRequired => false;
        /// <summary>
        /// Always Light, whatever the device's theme setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;
        public void BeginInvokeOnMainThread(Action action) => _pump.Post(action);
        public void StartTimer(TimeSpan interval, Func<bool> callback) => _pump.AddTimer(interval, callback);
        public Ticker CreateTicker() => new InstantTicker();
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public string GetHash(string input) => GetMD5Hash(input);
        public string GetMD5Hash(string input) =>
            string.Concat(MD5.HashData(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10, NamedSize.Small => 12, NamedSize.Medium => 16, NamedSize.Large => 20,
            NamedSize.Title => 22, NamedSize.Subtitle => 18, NamedSize.Header => 24, NamedSize.Caption => 12,
            _ => 14,
        };
        /// <summary>
        /// Gives Color.Default for every name, so no named platform color is ever resolved.
        /// </summary>
        public Color GetNamedColor(string name) => Color.Default;
        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            using var client = new HttpClient();
            var bytes = await client.GetByteArrayAsync(uri, cancellationToken);
            return new MemoryStream(bytes);
        }
        public IIsolatedStorageFile GetUserStoreForApplication() => new FolderStorage(_storage);
        /// <summary>
        /// Only prints an OPEN line; nothing is opened.
        /// </summary>
        public void OpenUriAction(Uri uri) => _say("OPEN " + uri);
        /// <summary>
        /// Only prints QUIT; the app is not closed.
        /// </summary>
        public void QuitApplication() => _say("QUIT");
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) =>
            new SizeRequest(new Size(Math.Min(widthConstraint, 100), Math.Min(heightConstraint, 40)));
    }

    /// <summary>No animation frames: an animation ends at once, on the UI thread (of whichever phone runs now:
    /// Xamarin.Forms keeps the first ticker for good).</summary>
    sealed class InstantTicker : Ticker
    {
        /// <summary>
        /// Reports no system animation timer; the next line finishes each animation in one posted
        /// step instead of frame by frame.
        /// </summary>
        public override bool SystemEnabled => false;
        protected override void EnableTimer() => Device.BeginInvokeOnMainThread(SendFinish);
        protected override void DisableTimer() { }
    }

    sealed class PhoneDeviceInfo : DeviceInfo
    {
        /// <summary>
        /// A fixed 1080×1920 pixel screen at scale 3, which gives 360×640 scaled units.
        /// </summary>
        public override Size PixelScreenSize => new Size(1080, 1920);
        public override Size ScaledScreenSize => new Size(360, 640);
        public override double ScalingFactor => 3;
    }

    sealed class SystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            var d = new ResourceDictionary();
            foreach (var key in new[] { Device.Styles.TitleStyleKey, Device.Styles.SubtitleStyleKey, Device.Styles.BodyStyleKey,
                                        Device.Styles.ListItemTextStyleKey, Device.Styles.ListItemDetailTextStyleKey, Device.Styles.CaptionStyleKey })
                d[key] = new Style(typeof(Label));
            return d;
        }
    }

    /// <summary>The app's IAppVersion: the version of the assembly that declares IAppVersion (the app's).</summary>
    sealed class AppVersion : RenneRio.Common.IAppVersion
    {
        readonly string _os;
        readonly Version _version = typeof(RenneRio.Common.IAppVersion).Assembly.GetName().Version ?? new Version(1, 0);
        public AppVersion(string os) { _os = os; }
        public string GetVersion() => string.Format(CultureInfo.InvariantCulture, "{0}.{1}", _version.Major, _version.Minor);
        public int GetBuild() => Math.Max(_version.Build, 0);
        public string GetOs() => _os;
        /// <summary>
        /// True for any sdk number.
        /// </summary>
        public bool IsOsVersionBiggerThan(int sdk) => true;
    }

    /// <summary>Application storage kept in a folder.</summary>
    sealed class FolderStorage : IIsolatedStorageFile
    {
        readonly string _root;
        public FolderStorage(string root) { _root = root; Directory.CreateDirectory(root); }
        string Full(string path) => Path.Combine(_root, path);
        public Task CreateDirectoryAsync(string path) { Directory.CreateDirectory(Full(path)); return Task.CompletedTask; }
        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));
        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));
        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.None);
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) =>
            Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
    }
}
