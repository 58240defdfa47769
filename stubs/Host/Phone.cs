// The stand-in for the phone (not a real device). It starts the real app from
// MauiProgram.CreateMauiApp(), opens its window, plays the platform's part (UI thread, handlers,
// alerts, Essentials) and takes a user's taps and typing as text commands, one a line; after each
// it waits until the app is idle and gives the screen as text. The console program (Program.cs) and
// the tests drive the app through this class.
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Text;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Hosting;
using Microsoft.Maui.Platform;

namespace SelbeZo.Host;

/// <summary>
/// One phone with the app on it. Create it with <see cref="Start"/>, drive it with
/// <see cref="Do"/>, read <see cref="Log"/> / <see cref="Output"/>, and dispose it to stop the app.
/// Phones may be created one after the other in one process, not two at a time (MAUI keeps
/// statics): starting a phone disposes one still running.
/// </summary>
public sealed partial class Phone : IDisposable
{
    /// <summary>
    /// Names of app methods (async void) that loop for ever by design; they do not count as work
    /// in progress when the host waits for the app to be idle.
    /// </summary>
    public static readonly HashSet<string> PerpetualMethods = new(StringComparer.Ordinal) { "StartImageSlideshow" };

    /// <summary>
    /// Names of app methods (async void) that animate a loading indicator: while one runs the app
    /// counts as busy, unless the screen has not changed for <see cref="StuckMs"/> (the app waits
    /// for something that does not come, e.g. no server).
    /// </summary>
    public static readonly HashSet<string> AnimationMethods = new(StringComparer.Ordinal) { "LoadRun" };

    /// <summary>How long an unchanged screen with only a loading animation running counts as idle.</summary>
    public int StuckMs { get; set; } = 2000;

    /// <summary>How long the screen must stay the same, with nothing in progress, to count as idle.</summary>
    public int QuietMs { get; set; } = 300;

    /// <summary>The longest a command waits for the app to become idle.</summary>
    public int MaxWaitMs { get; set; } = 10000;

    static readonly object s_oneAtATime = new();
    static Phone? s_current;
    static bool s_handlerSet;

    readonly object _logLock = new();
    readonly List<string> _log = new();
    readonly StringBuilder _output = new();
    readonly StringBuilder _unreturned = new();
    readonly object _doLock = new();
    readonly List<OpenAlert> _alerts = new();
    readonly CultureInfo _culture;
    Session? _session;
    bool _disposed;

    Phone(CultureInfo culture) => _culture = culture;

    /// <summary>
    /// Starts the app on a new phone and waits until it is idle. <paramref name="hubUrl"/>, when
    /// given, is set as ORDERHUB_URL (the app's order server address) before the app starts.
    /// The phone's culture is PHONE_CULTURE when set (empty: invariant), else en-IN.
    /// </summary>
    public static Phone Start(string? hubUrl = null)
    {
        if (hubUrl != null)
            Environment.SetEnvironmentVariable("ORDERHUB_URL", hubUrl);
        var phone = new Phone(PhoneCulture());
        PhoneEssentials.Connectivity.Online = true;                 // a new phone starts on the network
        Phone? previous;
        lock (s_oneAtATime)
        {
            previous = s_current;
            // An exception that escapes the app on another thread (e.g. an async void still running when
            // the app stops) is printed like one on the UI thread; the phone goes on.
            if (!s_handlerSet)
                System.Runtime.ExceptionServices.ExceptionHandling.SetUnhandledExceptionHandler(e =>
                {
                    Phone? current;
                    lock (s_oneAtATime)
                        current = s_current;
                    if (current != null)
                        current.OnUnhandled(e);
                    else
                        Console.Error.WriteLine(Unhandled(e) + " (after the app stopped)");
                    return true;
                });
            s_handlerSet = true;
        }
        // One phone at a time in a process (MAUI's statics): one left running is put away first.
        previous?.Dispose();
        lock (s_oneAtATime)
            s_current = phone;
        try
        {
            phone.StartApp();
            phone.Settle();
            var text = phone.TakeUnreturned() + phone.Screen();
            phone.AppendOutput(text);
        }
        catch
        {
            phone.Dispose();
            throw;
        }
        return phone;
    }

    static CultureInfo PhoneCulture()
    {
        var name = Environment.GetEnvironmentVariable("PHONE_CULTURE");
        try
        {
            if (name == null)
                return new CultureInfo("en-IN");
            return name.Length == 0 ? CultureInfo.InvariantCulture : new CultureInfo(name);
        }
        catch (CultureNotFoundException)
        {
            return CultureInfo.InvariantCulture;
        }
    }

    /// <summary>Everything printed so far: the first screen, then each command's output.</summary>
    public string Output
    {
        get { lock (_logLock) return _output.ToString(); }
    }

    /// <summary>
    /// The event lines so far, in order: <c>ALERT Title: message [Ok]</c>, <c>OPEN uri</c>,
    /// <c>BACK ...</c>, <c>LOOK ...</c>, <c>?? error</c> (a command the phone could not carry out),
    /// <c>!! unhandled ...</c> (an exception that escaped the app's code).
    /// </summary>
    public IReadOnlyList<string> Log
    {
        get { lock (_logLock) return _log.ToList(); }
    }

    /// <summary>The two-button alert waiting for <c>yes</c> / <c>no</c>, or null.</summary>
    public string? PendingAlert
    {
        get { lock (_logLock) return _alerts.Count > 0 ? _alerts[0].Text : null; }
    }

    /// <summary>The app's <see cref="Application"/> (for tests that need to look deeper).</summary>
    public Application? App => _session?.App;

    /// <summary>
    /// Runs one command line, waits until the app is idle and returns what the phone prints for it:
    /// the event lines since the last command (alerts, OPEN lines, errors), then the screen.
    /// </summary>
    public string Do(string commandLine)
    {
        lock (_doLock)
        {
            ObjectDisposedException.ThrowIf(_disposed, this);
            var line = (commandLine ?? "").Trim();
            if (line.Length == 0 || line.StartsWith('#'))
                return "";
            Execute(line);
            Settle();
            var text = TakeUnreturned() + Screen();
            AppendOutput(text);
            return text;
        }
    }

    /// <summary>The screen as it is now (no waiting).</summary>
    public string Screen()
    {
        var s = _session;
        if (s == null || s.Ui.Stopped)
            return "== (the app is not running)\n";
        try
        {
            return s.Ui.Invoke(() => BuildScreen(s).Text);
        }
        catch (Exception e) when (e is TimeoutException or ObjectDisposedException)
        {
            return "== (the app does not answer: " + e.Message + ")\n";
        }
        catch (Exception e)
        {
            return "== (the screen could not be read: " + e.GetType().Name + ": " + OneLine(e.Message) + ")\n";
        }
    }

    /// <summary>Waits until the app is idle (see <see cref="QuietMs"/>, <see cref="MaxWaitMs"/>).</summary>
    public void WaitIdle() => Settle();

    /// <summary>
    /// Waits until the screen text satisfies <paramref name="condition"/> (e.g. a live update from
    /// the server), up to <paramref name="timeoutMs"/>, then until idle. Returns whether it did.
    /// </summary>
    public bool WaitFor(Func<string, bool> condition, int timeoutMs = 10000)
    {
        var sw = Stopwatch.StartNew();
        while (true)
        {
            if (condition(Screen()))
            {
                Settle();
                return true;
            }
            if (sw.ElapsedMilliseconds > timeoutMs)
                return false;
            Thread.Sleep(50);
        }
    }

    public void Dispose()
    {
        lock (_doLock)
        {
            if (_disposed)
                return;
            _disposed = true;
            StopApp();
            lock (s_oneAtATime)
            {
                if (s_current == this)
                    s_current = null;
            }
        }
    }

    // ---- printing ----

    internal void Print(string line)
    {
        lock (_logLock)
        {
            _log.Add(line);
            _unreturned.Append(line).Append('\n');
        }
    }

    string TakeUnreturned()
    {
        lock (_logLock)
        {
            var s = _unreturned.ToString();
            _unreturned.Clear();
            return s;
        }
    }

    void AppendOutput(string text)
    {
        lock (_logLock)
            _output.Append(text);
    }

    static string OneLine(string? text, int max = 400)
    {
        if (string.IsNullOrEmpty(text))
            return "";
        var s = text.Replace("\r\n", "\n").Replace('\r', '\n').Replace("\n", "\\n");
        return s.Length > max ? s[..max] + "…" : s;
    }

    void OnUnhandled(Exception e) => Print(Unhandled(e));

    static string Unhandled(Exception e)
    {
        if (e is TargetInvocationException { InnerException: { } inner })
            e = inner;
        return "!! unhandled " + e.GetType().FullName + ": " + OneLine(e.Message, 300) + " " + OneLine(FirstFrames(e), 300);
    }

    static string FirstFrames(Exception e)
    {
        var lines = (e.StackTrace ?? "").Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        return string.Join(" ", lines.Take(2));
    }

    // ---- alerts ----

    sealed class OpenAlert
    {
        public OpenAlert(string text, TaskCompletionSource<bool> answer, UiThread ui)
        {
            Text = text;
            Answer = answer;
            Ui = ui;
        }

        public string Text { get; }
        public TaskCompletionSource<bool> Answer { get; }
        public UiThread Ui { get; }
    }

    Task<bool> OnAlert(Session session, Page page, AlertArguments args)
    {
        if (!session.Ui.IsCurrent) // as on the phone, where a dialog may only be shown from the main thread
            throw new InvalidOperationException("An alert may only be shown from the main thread.");
        var title = string.IsNullOrEmpty(args.Title) ? "" : args.Title + ": ";
        var buttons = args.Accept == null ? args.Cancel : args.Accept + "/" + args.Cancel;
        var text = title + OneLine(args.Message) + " [" + buttons + "]";
        Print("ALERT " + text);
        if (args.Accept == null)
            return Task.FromResult(false); // one button: the user reads it and taps it at once
        var tcs = new TaskCompletionSource<bool>();
        lock (_logLock)
            _alerts.Add(new OpenAlert(text, tcs, session.Ui));
        return tcs.Task;
    }

    bool AnswerAlert(bool yes)
    {
        OpenAlert? alert;
        lock (_logLock)
        {
            alert = _alerts.Count > 0 ? _alerts[0] : null;
            if (alert != null)
                _alerts.RemoveAt(0);
        }
        if (alert == null)
            return false;
        if (!alert.Ui.Post(() => alert.Answer.TrySetResult(yes)))
            alert.Answer.TrySetResult(yes);
        return true;
    }

    bool HasPendingAlert
    {
        get { lock (_logLock) return _alerts.Count > 0; }
    }

    // ---- the app's life ----

    /// <summary>One run of the app: its UI thread, MauiApp, Application and window.</summary>
    sealed class Session
    {
        public Session(UiThread ui) => Ui = ui;

        public UiThread Ui { get; }
        public MauiApp? MauiApp { get; set; }
        public Application? App { get; set; }
        public Window? Window { get; set; }
        public IMauiContext? Context { get; set; }
        public readonly HashSet<SignalRHub> Hubs = new(ReferenceEqualityComparer.Instance);
        // The pages' own timers (the item search's debounce): while one is counting down, the app is busy.
        public readonly HashSet<System.Timers.Timer> Timers = new(ReferenceEqualityComparer.Instance);
        public readonly System.Runtime.CompilerServices.ConditionalWeakTable<ItemsView, RowCache> Rows = new();
    }

    static readonly MethodInfo? s_mainThreadSetter = typeof(MainThread).GetMethod(
        "SetCustomImplementation", BindingFlags.Static | BindingFlags.NonPublic);

    void StartApp()
    {
        DispatcherProvider.SetCurrent(UiDispatcherProvider.Instance);
        PhoneEssentials.Install(Print);
        var ui = new UiThread(_culture, OnUnhandled);
        var session = new Session(ui);
        _session = session;
        SetMainThread(ui);
        ui.Invoke(() =>
        {
            var mauiApp = MauiProgram.CreateMauiApp();
            session.MauiApp = mauiApp;
            StubHandlers.Register(mauiApp.Services.GetRequiredService<IMauiHandlersFactory>().GetCollection());
            var services = new PhoneServices(mauiApp.Services, (page, args) => OnAlert(session, page, args), ui.Dispatcher);
            var context = new MauiContext(services);
            session.Context = context;
            var app = (Application)mauiApp.Services.GetRequiredService<IApplication>();
            session.App = app;
            var window = (Window)((IApplication)app).CreateWindow(null!);
            session.Window = window;
            window.ToHandler(context);
            ((IWindow)window).Created();
            ((IWindow)window).Activated();
        }, 60000);
        // CreateMauiApp bridges MainThread to the application dispatcher; make sure it is this one.
        SetMainThread(ui);
    }

    static void SetMainThread(UiThread ui)
    {
        s_mainThreadSetter?.Invoke(null, new object[]
        {
            (Func<bool>)(() => ui.IsCurrent),
            (Action<Action>)(action => ui.Post(action)),
        });
    }

    void StopApp()
    {
        var s = _session;
        _session = null;
        lock (_logLock)
            _alerts.Clear();
        if (s == null)
            return;
        if (!s.Ui.Stopped)
        {
            try
            {
                s.Ui.Invoke(() =>
                {
                    CollectHubs(s);
                    if (s.Window != null)
                    {
                        try { ((IWindow)s.Window).Deactivated(); } catch { }
                        try { ((IWindow)s.Window).Destroying(); } catch { }
                    }
                }, 5000);
            }
            catch { }
        }
        // The phone closes the app's connections with it.
        foreach (var hub in s.Hubs)
        {
            try { hub._hubConnection?.DisposeAsync().AsTask().Wait(3000); } catch { }
        }
        s.Ui.Dispose();
        try { s.MauiApp?.Dispose(); } catch { }
        if (Application.Current == s.App)
            Application.Current = null;
    }

    void Restart()
    {
        StopApp();
        StartApp();
    }

    // ---- waiting until idle ----

    void Settle()
    {
        var sw = Stopwatch.StartNew();
        string? last = null;
        long changedAt = sw.ElapsedMilliseconds, quietSince = changedAt;
        while (true)
        {
            Thread.Sleep(40);
            var s = _session;
            if (s == null || s.Ui.Stopped)
                return;
            (string Screen, bool Busy, bool Animating) snap;
            try
            {
                snap = s.Ui.Invoke(() => (BuildScreen(s).Text, IsBusy(s), s.Ui.Animations > 0), MaxWaitMs);
            }
            catch (Exception e) when (e is TimeoutException or ObjectDisposedException)
            {
                return;
            }
            catch (Exception e)
            {
                Print("!! host: the screen could not be read: " + e.GetType().Name + ": " + OneLine(e.Message));
                return;
            }
            long now = sw.ElapsedMilliseconds;
            bool alert = HasPendingAlert;
            if (snap.Screen != last)
            {
                last = snap.Screen;
                changedAt = now;
            }
            if (snap.Busy && !alert)
                quietSince = now;
            long unchanged = now - changedAt, quiet = now - quietSince;
            bool animating = snap.Animating && !alert;
            if (unchanged >= QuietMs && quiet >= QuietMs && (!animating || unchanged >= StuckMs))
                return;
            if (now >= MaxWaitMs)
                return;
        }
    }

    /// <summary>Runs on the UI thread: is the app still working on something?</summary>
    bool IsBusy(Session s)
    {
        if (s.Ui.Queued > 0 || s.Ui.OutstandingAsyncVoid > 0)
            return true;
        CollectHubs(s);
        foreach (var hub in s.Hubs)
            if (HubBusy(hub))
                return true;
        foreach (var timer in s.Timers)
            if (timer.Enabled)
                return true;
        return false;
    }

    static readonly Dictionary<Type, FieldInfo[]> s_watchedFields = new();

    void CollectHubs(Session s)
    {
        if (s.Window?.Page is not { } root)
            return;
        var stack = new Stack<Element>();
        stack.Push(root);
        while (stack.Count > 0)
        {
            var e = stack.Pop();
            foreach (var f in WatchedFields(e.GetType()))
                switch (f.GetValue(e))
                {
                    case SignalRHub hub: s.Hubs.Add(hub); break;
                    case System.Timers.Timer timer: s.Timers.Add(timer); break;
                }
            switch (e)
            {
                case FlyoutPage fp:
                    if (fp.Flyout != null) stack.Push(fp.Flyout);
                    if (fp.Detail != null) stack.Push(fp.Detail);
                    break;
                case NavigationPage np:
                    foreach (var p in np.Navigation.NavigationStack)
                        stack.Push(p);
                    break;
                case ContentPage cp when cp.Content != null:
                    stack.Push(cp.Content);
                    break;
                case Layout layout:
                    foreach (var child in layout.Children.OfType<Element>())
                        if (child is Layout or ContentView or ScrollView or Border)
                            stack.Push(child);
                    break;
                case ContentView cv when cv.Content != null:
                    stack.Push(cv.Content);
                    break;
                case ScrollView sv when sv.Content != null:
                    stack.Push(sv.Content);
                    break;
                case Border b when b.Content is Element be:
                    stack.Push(be);
                    break;
            }
        }
    }

    static FieldInfo[] WatchedFields(Type t)
    {
        lock (s_watchedFields)
        {
            if (!s_watchedFields.TryGetValue(t, out var fields))
            {
                var list = new List<FieldInfo>();
                for (var type = t; type != null && type.Assembly == typeof(SignalRHub).Assembly; type = type.BaseType)
                    list.AddRange(type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(f => f.FieldType == typeof(SignalRHub) || f.FieldType == typeof(System.Timers.Timer)));
                s_watchedFields[t] = fields = list.ToArray();
            }
            return fields;
        }
    }

    static bool HubBusy(SignalRHub hub)
    {
        var connection = hub._hubConnection;
        if (connection == null)
            return false;
        var state = connection.State;
        if (state is Microsoft.AspNetCore.SignalR.Client.HubConnectionState.Connecting or Microsoft.AspNetCore.SignalR.Client.HubConnectionState.Reconnecting)
            return true;
        return PendingCalls(connection) > 0;
    }

    // HubConnection._state.CurrentConnectionStateUnsynchronized._pendingCalls: the invocations still
    // waiting for the server's answer.
    static FieldInfo? s_stateField;
    static PropertyInfo? s_currentProp;
    static FieldInfo? s_pendingField;

    static int PendingCalls(Microsoft.AspNetCore.SignalR.Client.HubConnection connection)
    {
        try
        {
            s_stateField ??= typeof(Microsoft.AspNetCore.SignalR.Client.HubConnection).GetField("_state", BindingFlags.Instance | BindingFlags.NonPublic);
            var state = s_stateField?.GetValue(connection);
            if (state == null)
                return 0;
            s_currentProp ??= state.GetType().GetProperty("CurrentConnectionStateUnsynchronized", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            var current = s_currentProp?.GetValue(state);
            if (current == null)
                return 0;
            s_pendingField ??= current.GetType().GetField("_pendingCalls", BindingFlags.Instance | BindingFlags.NonPublic);
            return s_pendingField?.GetValue(current) is System.Collections.ICollection c ? c.Count : 0;
        }
        catch
        {
            return 0;
        }
    }
}

/// <summary>
/// The services the phone's MauiContext answers with: the app's, plus the platform's alert dialog
/// and the UI thread's dispatcher.
/// </summary>
internal sealed class PhoneServices : IServiceProvider, IKeyedServiceProvider
{
    const string DisplayAlertKey = "Microsoft.Maui.Controls.DisplayAlert";
    readonly IServiceProvider _inner;
    readonly Func<Page, AlertArguments, Task<bool>> _alert;
    readonly IDispatcher _dispatcher;

    public PhoneServices(IServiceProvider inner, Func<Page, AlertArguments, Task<bool>> alert, IDispatcher dispatcher)
    {
        _inner = inner;
        _alert = alert;
        _dispatcher = dispatcher;
    }

    public object? GetService(Type serviceType) =>
        serviceType == typeof(IDispatcher) ? _dispatcher : _inner.GetService(serviceType);

    public object? GetKeyedService(Type serviceType, object? serviceKey)
    {
        if (serviceType == typeof(Func<Page, AlertArguments, Task<bool>>) && DisplayAlertKey.Equals(serviceKey))
            return _alert;
        return _inner is IKeyedServiceProvider keyed ? keyed.GetKeyedService(serviceType, serviceKey) : null;
    }

    public object GetRequiredKeyedService(Type serviceType, object? serviceKey) =>
        GetKeyedService(serviceType, serviceKey)
        ?? throw new InvalidOperationException($"No keyed service {serviceType} for key {serviceKey}.");
}
