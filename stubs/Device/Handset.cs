// Stand-in for the phone itself: its UI (main) thread with the message queue, its data folder and
// what it does outside the app. Tests and the Phone program drive the phone through this class.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Threading;
using Xamarin.Forms;

namespace Stubs
{
    public static partial class Handset
    {
        static string dataDir, appDir;
        static readonly BlockingCollection<(Action Run, bool Counted)> queue = new BlockingCollection<(Action, bool)>();
        static Thread main;
        static int busy; // queued or running work items
        static long done; // work items finished so far
        static readonly List<Timer> timers = new List<Timer>();

        // Touching the phone switches it on: Xamarin.Forms gets its platform services.
        static Handset() => Xamarin.Forms.Forms.Init(null, null);

        /// <summary>The phone's data folder: preferences, secure storage, device token, databases.</summary>
        public static string DataDir
        {
            get
            {
                var dir = dataDir ?? Environment.GetEnvironmentVariable("PRITEDOR_DATA");
                if (string.IsNullOrEmpty(dir)) dir = Path.Combine(Environment.CurrentDirectory, "phone-data");
                Directory.CreateDirectory(dir);
                return dir;
            }
            set => dataDir = value;
        }

        /// <summary>Folder holding the app's AndroidManifest.xml and Assets/.</summary>
        public static string AppDir { get => appDir ?? AppContext.BaseDirectory; set => appDir = value; }

        /// <summary>What the phone did outside the app: "open url", "intent action data", "toast text", "prompt title: text".</summary>
        public static List<string> Outside { get; } = new List<string>();

        /// <summary>Exceptions thrown by work on the main thread or by app code the phone called (the app would crash).</summary>
        public static IList<Exception> Crashes { get; } = new List<Exception>();

        internal static void Record(string line)
        {
            lock (Outside) Outside.Add(line);
            Console.Error.WriteLine("[phone] " + line);
        }

        internal static void Crash(Exception e)
        {
            if (e is AggregateException a && a.InnerExceptions.Count == 1) e = a.InnerException;
            lock (Crashes) Crashes.Add(e);
            Console.Error.WriteLine("[phone] app crashed: " + e);
        }

        internal static bool IsMain => Thread.CurrentThread == main;

        /// <summary>Queues work on the main thread (Android's Looper/Handler.post); quiet work (animation frames) does not keep WaitIdle waiting.</summary>
        internal static void Post(Action action, bool quiet = false)
        {
            StartMain();
            if (!quiet) Interlocked.Increment(ref busy);
            queue.Add((action, !quiet));
        }

        static void StartMain()
        {
            if (main != null) return;
            lock (queue)
            {
                if (main != null) return;
                var t = new Thread(Loop) { IsBackground = true, Name = "main" };
                t.Start();
                main = t;
            }
        }

        static void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new MainContext());
            foreach (var item in queue.GetConsumingEnumerable())
            {
                try { item.Run(); }
                catch (Exception e) { Crash(e); }
                finally { if (item.Counted) { Interlocked.Increment(ref done); Interlocked.Decrement(ref busy); } }
            }
        }

        // Lets awaits that start on the main thread continue there, as on Android's UI thread.
        class MainContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => Handset.Post(() => d(state));
            public override void Send(SendOrPostCallback d, object state) => RunOnMain(() => d(state));
            public override SynchronizationContext CreateCopy() => this;
        }

        internal static void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => Post(() =>
            {
                bool again;
                try { again = callback(); }
                catch { lock (timers) timers.Remove(timer); timer.Dispose(); throw; }
                if (again) timer.Change(interval, Timeout.InfiniteTimeSpan);
                else { lock (timers) timers.Remove(timer); timer.Dispose(); }
            }));
            lock (timers) timers.Add(timer);
            timer.Change(interval, Timeout.InfiniteTimeSpan);
        }

        public static void RunOnMain(Action action) => OnMain(() => { action(); return 0; });

        /// <summary>Runs the function on the main thread, waits for it and rethrows what it threw.</summary>
        public static T OnMain<T>(Func<T> func)
        {
            if (IsMain) return func();
            T result = default;
            ExceptionDispatchInfo error = null;
            using (var finished = new ManualResetEventSlim())
            {
                Post(() =>
                {
                    try { result = func(); }
                    catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); }
                    finally { finished.Set(); }
                });
                finished.Wait();
            }
            error?.Throw();
            return result;
        }

        /// <summary>Polls the condition on the main thread until it holds; false on time-out.</summary>
        public static bool WaitUntil(Func<bool> condition, TimeSpan timeout)
        {
            var end = DateTime.UtcNow + timeout;
            while (true)
            {
                if (OnMain(condition)) return true;
                if (DateTime.UtcNow > end) return false;
                Thread.Sleep(15);
            }
        }

        /// <summary>Waits until the main queue is drained and has stayed quiet for a short while (at most 30 s).</summary>
        public static void WaitIdle()
        {
            if (IsMain) return;
            var end = DateTime.UtcNow.AddSeconds(30);
            long seen = -1;
            while (DateTime.UtcNow < end)
            {
                if (Volatile.Read(ref busy) == 0 && Interlocked.Read(ref done) == seen) return;
                seen = Volatile.Read(ref busy) == 0 ? Interlocked.Read(ref done) : -1;
                Thread.Sleep(60);
            }
        }

        /// <summary>For tests: forgets activities, the app, Outside, Crashes, timers and a pending prompt; keeps the main thread.</summary>
        public static void Reset()
        {
            WaitIdle();
            RunOnMain(() =>
            {
                lock (timers) { timers.ForEach(t => t.Dispose()); timers.Clear(); }
                ResetApps();
                shown.Clear();
                if (Application.Current != null) Application.Current = null;
            });
            lock (Outside) Outside.Clear();
            lock (Crashes) Crashes.Clear();
        }
    }
}
