// Stand-in for Xamarin.Forms' Android platform on the phone: the platform services Forms calls and the phone's UI thread.
using System.Collections.Concurrent;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Host;

// The UI thread's message queue, run by the phone on the caller's thread; counts the async void handlers still running.
sealed class UiThread : SynchronizationContext
{
    readonly BlockingCollection<(SendOrPostCallback, object)> queue = new();
    int running;
    public int Running => Volatile.Read(ref running);
    public bool Empty => queue.Count == 0;
    public override void Post(SendOrPostCallback d, object state) => queue.Add((d, state));
    public override void OperationStarted() => Interlocked.Increment(ref running);
    public override void OperationCompleted() => Interlocked.Decrement(ref running);
    /// <summary>
    /// Returns this context itself, unlike the base class, which returns a new one, so copies share
    /// the queue and the running count.
    /// </summary>
    public override SynchronizationContext CreateCopy() => this;

    public bool RunOne(TimeSpan wait)
    {
        if (!queue.TryTake(out var work, wait)) return false;
        work.Item1(work.Item2);
        return true;
    }
}

sealed class Platform : IPlatformServices
{
    public static UiThread Ui;
    static readonly HttpClient http = new();

    /// <summary>
    /// Always false here, unlike Android, where it is true off the main thread.
    /// </summary>
    public bool IsInvokeRequired => false;
    public string RuntimePlatform => Device.Android;
    /// <summary>
    /// Always Light, whatever the phone's setting.
    /// </summary>
    public OSAppTheme RequestedTheme => OSAppTheme.Light;
    public void BeginInvokeOnMainThread(Action action) => Ui.Post(_ => action(), null);
    public Ticker CreateTicker() => new NoTicker();
    public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
    public string GetHash(string input) => GetMD5Hash(input);
    public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input)));
    public Color GetNamedColor(string name) => Color.Default;
    public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => http.GetStreamAsync(uri, cancellationToken);
    public IIsolatedStorageFile GetUserStoreForApplication() => new AppStorage();
    public void OpenUriAction(Uri uri) => Xamarin.Essentials.Launcher.OpenAsync(uri);
    public void QuitApplication() { }
    /// <summary>
    /// Every view measures as zero size here, unlike Android, which measures the native view.
    /// </summary>
    public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new();

    // Android's default text sizes (sp).
    public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
    {
        NamedSize.Micro => 10, NamedSize.Small => 14, NamedSize.Medium => 17, NamedSize.Large => 22, NamedSize.Body => 16,
        NamedSize.Caption => 12, NamedSize.Header => 96, NamedSize.Title => 24, NamedSize.Subtitle => 16, _ => 14,
    };

    public void StartTimer(TimeSpan interval, Func<bool> callback)
    {
        var ui = Ui;
        Task.Run(async () =>
        {
            for (var again = true; again;)
            {
                await Task.Delay(interval);
                var tick = new TaskCompletionSource<bool>();
                ui.Post(_ => tick.SetResult(callback()), null);
                again = await tick.Task;
            }
        });
    }

    // No frames are drawn: animations jump to their end.
    sealed class NoTicker : Ticker
    {
        public override bool SystemEnabled => false;
        protected override void EnableTimer() { }
        protected override void DisableTimer() { }
    }
}

// The app's private storage (UriImageSource keeps its image cache there): a folder in the temp directory.
sealed class AppStorage : IIsolatedStorageFile
{
    static readonly string root = Path.Combine(Path.GetTempPath(), "ralvoria-host");
    static string P(string path) => Path.Combine(root, path);
    public Task CreateDirectoryAsync(string path) { Directory.CreateDirectory(P(path)); return Task.CompletedTask; }
    public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(P(path)));
    public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(P(path)));
    public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTime(P(path))));
    public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);
    public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(new FileStream(P(path), mode, access, share));
}

sealed class SystemResources : ISystemResourcesProvider
{
    public IResourceDictionary GetSystemResources() => new ResourceDictionary();
}
