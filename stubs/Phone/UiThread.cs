// Part of the stand-in phone: the one UI thread of a phone. Taps, alerts, BeginInvokeOnMainThread,
// timers and the continuations of the app's awaits run on it, one at a time.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Phone
{
    public class UiThread : SynchronizationContext
    {
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        readonly Thread thread;

        /// <summary>
        /// Runs after each piece of work, on the UI thread.
        /// </summary>
        public Action AfterEach;

        /// <summary>
        /// An exception that escapes to the UI thread stops the app, as on a phone.
        /// </summary>
        public Action<Exception> Crashed;

        public UiThread()
        {
            thread = new Thread(Run) { Name = "UI", IsBackground = true };
            thread.Start();
        }

        public bool IsCurrent
        {
            get { return Thread.CurrentThread == thread; }
        }

        public void Invoke(Action action)
        {
            queue.Add(action);
        }

        public override void Post(SendOrPostCallback callback, object state)
        {
            queue.Add(() => callback(state));
        }

        public override void Send(SendOrPostCallback callback, object state)
        {
            if (IsCurrent)
            {
                callback(state);
                return;
            }
            using (var done = new ManualResetEventSlim())
            {
                queue.Add(() =>
                {
                    try { callback(state); }
                    finally { done.Set(); }
                });
                done.Wait();
            }
        }

        public override SynchronizationContext CreateCopy()
        {
            return this;
        }

        void Run()
        {
            SetSynchronizationContext(this);
            foreach (var action in queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                    AfterEach?.Invoke();
                }
                catch (Exception ex)
                {
                    Crashed?.Invoke(ex);
                }
            }
        }
    }
}
