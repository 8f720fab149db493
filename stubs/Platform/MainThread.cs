// Stand-in for the phone's main (UI) thread: one queue of work, run in order on the thread that drives
// the device. Async void handlers started on it are counted, so the device knows when the app is idle.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;

namespace Stubs
{
    public sealed class MainThread : SynchronizationContext
    {
        public static readonly MainThread Context = new MainThread();
        static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        static Thread thread;
        static int running;

        public static bool IsMain => Thread.CurrentThread == thread;

        // Makes the calling thread the main thread of a newly started app: nothing left from an earlier one.
        public static void Enter()
        {
            thread = Thread.CurrentThread;
            SetSynchronizationContext(Context);
            while (queue.TryTake(out _))
            {
            }
            running = 0;
        }

        public static void BeginInvoke(Action action) => queue.Add(action);

        public override void Post(SendOrPostCallback d, object state) => queue.Add(() => d(state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsMain)
            {
                d(state);
                return;
            }
            using (var done = new ManualResetEventSlim())
            {
                queue.Add(() => { try { d(state); } finally { done.Set(); } });
                done.Wait();
            }
        }

        public override void OperationStarted() => Interlocked.Increment(ref running);

        public override void OperationCompleted() => Interlocked.Decrement(ref running);

        // Runs queued work until none is left and no handler is still running, unless waiting says stop
        // (an alert awaits the user) or the time is up.
        public static void RunUntilIdle(Func<bool> waiting, TimeSpan limit)
        {
            var clock = Stopwatch.StartNew();
            while (true)
            {
                while (queue.TryTake(out var work))
                    work();
                if (Volatile.Read(ref running) <= 0 || waiting() || clock.Elapsed > limit)
                    return;
                if (queue.TryTake(out var next, 50))
                    next();
            }
        }
    }
}
