// Stand-in for the Android main thread (the host's part): one loop thread that runs what is
// dispatched to it, its timers and the continuations of awaits started on it.
using System.Collections.Concurrent;
using Microsoft.Maui.Dispatching;

namespace StandIn;

sealed class MainLoop : IDispatcher, IDispatcherProvider
{
    private readonly BlockingCollection<Action> _queue = new();
    private readonly Thread _thread;
    private int _pending;

    public MainLoop()
    {
        _thread = new Thread(Run) { IsBackground = true, Name = "main" };
        _thread.Start();
    }

    /// <summary>True while nothing waits to run on the loop.</summary>
    public bool IsIdle => Volatile.Read(ref _pending) == 0;

    public bool IsDispatchRequired => Thread.CurrentThread != _thread;

    public bool Dispatch(Action action)
    {
        Interlocked.Increment(ref _pending);
        _queue.Add(action);
        return true;
    }

    public bool DispatchDelayed(TimeSpan delay, Action action)
    {
        Task.Delay(delay).ContinueWith(_ => Dispatch(action));
        return true;
    }

    public IDispatcherTimer CreateTimer() => new LoopTimer(this);

    /// <summary>
    /// Gives this loop on every thread, unlike MAUI's Android provider, which gives null on a
    /// thread without a looper.
    /// </summary>
    public IDispatcher GetForCurrentThread() => this;

    private void Run()
    {
        SynchronizationContext.SetSynchronizationContext(new LoopContext(this));
        foreach (var action in _queue.GetConsumingEnumerable())
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Host.Errors.Add(e);
                Console.Error.WriteLine(e);
            }
            Interlocked.Decrement(ref _pending);
        }
    }

    private sealed class LoopContext(MainLoop loop) : SynchronizationContext
    {
        public override void Post(SendOrPostCallback d, object? state) => loop.Dispatch(() => d(state));

        public override SynchronizationContext CreateCopy() => this;
    }

    private sealed class LoopTimer(MainLoop loop) : IDispatcherTimer
    {
        private Timer? _timer;

        public TimeSpan Interval { get; set; }

        public bool IsRepeating { get; set; } = true;

        public bool IsRunning => _timer != null;

        public event EventHandler? Tick;

        public void Start()
        {
            Stop();
            var timer = new Timer(_ => loop.Dispatch(OnTick));
            _timer = timer;
            timer.Change(Interval, IsRepeating ? Interval : Timeout.InfiniteTimeSpan);
        }

        public void Stop()
        {
            _timer?.Dispose();
            _timer = null;
        }

        private void OnTick()
        {
            if (!IsRunning)
                return;
            if (!IsRepeating)
                Stop();
            Tick?.Invoke(this, EventArgs.Empty);
        }
    }
}
