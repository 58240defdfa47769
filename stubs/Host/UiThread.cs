// Part of the stand-in for the phone (not a real device): the UI thread that Android gives the app.
// One dedicated thread pumps a queue of work items; a SynchronizationContext and a MAUI dispatcher
// post to that queue, so awaits, Dispatcher.Dispatch, MainThread calls and dispatcher timers all come
// back to it.
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using Microsoft.Maui.Dispatching;

namespace SelbeZo.Host;

/// <summary>The phone's UI thread: a queue of work items run one after the other.</summary>
internal sealed class UiThread : IDisposable
{
    readonly BlockingCollection<Action> _queue = new();
    readonly Thread _thread;
    readonly UiSynchronizationContext _context;
    int _running;
    int _outstandingAsyncVoid;
    int _perpetualAsyncVoid;
    int _animationAsyncVoid;

    public UiThread(CultureInfo culture, Action<Exception> onUnhandled)
    {
        OnUnhandled = onUnhandled;
        Dispatcher = new UiDispatcher(this);
        _context = new UiSynchronizationContext(this);
        var started = new ManualResetEventSlim();
        _thread = new Thread(() =>
        {
            CultureInfo.CurrentCulture = culture;
            CultureInfo.CurrentUICulture = culture;
            UiDispatcherProvider.ThreadDispatcher = Dispatcher;
            started.Set();
            Pump();
        })
        {
            IsBackground = true,
            Name = "phone UI thread",
        };
        _thread.Start();
        started.Wait();
    }

    public UiDispatcher Dispatcher { get; }

    public Action<Exception> OnUnhandled { get; }

    public Thread Thread => _thread;

    public bool IsCurrent => Thread.CurrentThread == _thread;

    public bool Stopped => _queue.IsAddingCompleted;

    /// <summary>Work items waiting in the queue.</summary>
    public int Queued => _queue.Count;

    /// <summary>A work item is running now.</summary>
    public bool Running => Volatile.Read(ref _running) != 0;

    /// <summary>
    /// async void methods started on this thread that have not finished, less the ones that never
    /// finish by design (see <see cref="Phone.PerpetualMethods"/>).
    /// </summary>
    public int OutstandingAsyncVoid => Math.Max(0, Volatile.Read(ref _outstandingAsyncVoid) - Volatile.Read(ref _perpetualAsyncVoid) - Volatile.Read(ref _animationAsyncVoid));

    /// <summary>Loading animations running (see <see cref="Phone.AnimationMethods"/>).</summary>
    public int Animations => Math.Max(0, Volatile.Read(ref _animationAsyncVoid));

    void Pump()
    {
        foreach (var action in _queue.GetConsumingEnumerable())
        {
            SynchronizationContext.SetSynchronizationContext(_context);
            Volatile.Write(ref _running, 1);
            try
            {
                action();
            }
            catch (Exception e)
            {
                try { OnUnhandled(e); } catch { }
            }
            finally
            {
                Volatile.Write(ref _running, 0);
            }
        }
    }

    public bool Post(Action action)
    {
        try
        {
            _queue.Add(action);
            return true;
        }
        catch (InvalidOperationException)
        {
            return false; // stopped: the app is gone
        }
    }

    /// <summary>Runs <paramref name="func"/> on the UI thread and waits for its result.</summary>
    public T Invoke<T>(Func<T> func, int timeoutMs = 30000)
    {
        if (IsCurrent)
            return func();
        var tcs = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        if (!Post(() =>
        {
            try { tcs.SetResult(func()); }
            catch (Exception e) { tcs.SetException(e); }
        }))
            throw new ObjectDisposedException("the phone's UI thread has stopped");
        if (Task.WaitAny(new Task[] { tcs.Task }, timeoutMs) < 0)
            throw new TimeoutException("the phone's UI thread did not answer within " + timeoutMs + " ms (blocked?)");
        return tcs.Task.GetAwaiter().GetResult();
    }

    public void Invoke(Action action, int timeoutMs = 30000) => Invoke<object?>(() => { action(); return null; }, timeoutMs);

    internal void AsyncVoidStarted()
    {
        Interlocked.Increment(ref _outstandingAsyncVoid);
        // Which method started? Only the ones that loop for ever are told apart (by name), so that
        // they do not keep the phone "busy" for good.
        var frames = new StackTrace(2, false).GetFrames();
        foreach (var frame in frames.Take(6))
        {
            var method = frame.GetMethod();
            if (method == null)
                continue;
            if (Phone.PerpetualMethods.Contains(method.Name))
            {
                Interlocked.Increment(ref _perpetualAsyncVoid);
                break;
            }
            if (Phone.AnimationMethods.Contains(method.Name))
            {
                Interlocked.Increment(ref _animationAsyncVoid);
                break;
            }
        }
    }

    internal void AsyncVoidCompleted()
    {
        if (Volatile.Read(ref _animationAsyncVoid) > 0)
        {
            // The method that completes is the state machine's MoveNext: <Name>d__N.MoveNext.
            foreach (var frame in new StackTrace(2, false).GetFrames().Take(8))
            {
                var type = frame.GetMethod()?.DeclaringType;
                if (type == null || !type.Name.StartsWith('<'))
                    continue;
                var end = type.Name.IndexOf('>');
                if (end > 1 && Phone.AnimationMethods.Contains(type.Name[1..end]))
                {
                    Interlocked.Decrement(ref _animationAsyncVoid);
                    break;
                }
            }
        }
        Interlocked.Decrement(ref _outstandingAsyncVoid);
    }

    public void Dispose()
    {
        _queue.CompleteAdding();
        if (!IsCurrent)
            _thread.Join(5000);
    }
}

/// <summary>Posts continuations to the phone's UI thread and counts async void operations.</summary>
internal sealed class UiSynchronizationContext : SynchronizationContext
{
    readonly UiThread _ui;

    public UiSynchronizationContext(UiThread ui) => _ui = ui;

    public override void Post(SendOrPostCallback d, object? state) => _ui.Post(() => d(state));

    public override void Send(SendOrPostCallback d, object? state)
    {
        if (_ui.IsCurrent)
            d(state);
        else
            _ui.Invoke(() => d(state));
    }

    public override SynchronizationContext CreateCopy() => this;

    public override void OperationStarted() => _ui.AsyncVoidStarted();

    public override void OperationCompleted() => _ui.AsyncVoidCompleted();
}

/// <summary>MAUI's dispatcher for the phone's UI thread.</summary>
internal sealed class UiDispatcher : IDispatcher
{
    readonly UiThread _ui;

    public UiDispatcher(UiThread ui) => _ui = ui;

    public UiThread Ui => _ui;

    public bool IsDispatchRequired => !_ui.IsCurrent;

    public bool Dispatch(Action action) => _ui.Post(action);

    public bool DispatchDelayed(TimeSpan delay, Action action)
    {
        if (_ui.Stopped)
            return false;
        Timer? timer = null;
        timer = new Timer(_ =>
        {
            timer?.Dispose();
            _ui.Post(action);
        });
        timer.Change(delay, Timeout.InfiniteTimeSpan);
        return true;
    }

    public IDispatcherTimer CreateTimer() => new UiDispatcherTimer(this);
}

/// <summary>A dispatcher timer whose ticks run on the phone's UI thread.</summary>
internal sealed class UiDispatcherTimer : IDispatcherTimer
{
    readonly UiDispatcher _dispatcher;
    Timer? _timer;

    public UiDispatcherTimer(UiDispatcher dispatcher) => _dispatcher = dispatcher;

    public TimeSpan Interval { get; set; } = TimeSpan.FromMilliseconds(16);

    public bool IsRepeating { get; set; } = true;

    public bool IsRunning => _timer != null;

    public event EventHandler? Tick;

    public void Start()
    {
        if (_timer != null)
            return;
        var interval = Interval <= TimeSpan.Zero ? TimeSpan.FromMilliseconds(1) : Interval;
        _timer = new Timer(_ => _dispatcher.Dispatch(OnTick), null, interval, IsRepeating ? interval : Timeout.InfiniteTimeSpan);
    }

    void OnTick()
    {
        if (_timer == null)
            return;
        if (!IsRepeating)
            Stop();
        Tick?.Invoke(this, EventArgs.Empty);
    }

    public void Stop()
    {
        _timer?.Dispose();
        _timer = null;
    }
}

/// <summary>
/// The process-wide dispatcher provider: each phone's UI thread answers with its own dispatcher,
/// other threads have none (as on a device).
/// </summary>
internal sealed class UiDispatcherProvider : IDispatcherProvider
{
    [ThreadStatic]
    internal static UiDispatcher? ThreadDispatcher;

    public static readonly UiDispatcherProvider Instance = new();

    public IDispatcher? GetForCurrentThread() => ThreadDispatcher;
}
