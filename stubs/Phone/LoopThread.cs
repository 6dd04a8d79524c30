// Stand-in for a phone message loop (the UI dispatcher, the engine's app thread): one thread that
// runs posted work in order, with its own SynchronizationContext so that awaits started on it and
// TaskScheduler.FromCurrentSynchronizationContext() come back to it.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Stubs.Phone
{
    public sealed class LoopThread : SynchronizationContext
    {
        private readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        private readonly Thread thread;

        public LoopThread(string name)
        {
            thread = new Thread(Run) { IsBackground = true, Name = name };
            thread.Start();
        }

        private bool IsCurrent
        {
            get { return Thread.CurrentThread == thread; }
        }

        public void Post(Action action)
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
                queue.Add(() => { try { callback(state); } finally { done.Set(); } });
                done.Wait();
            }
        }

        public override SynchronizationContext CreateCopy()
        {
            return this;
        }

        /// <summary>For the host: waits until everything posted so far has run.</summary>
        public void Flush()
        {
            Send(_ => { }, null);
        }

        private void Run()
        {
            SetSynchronizationContext(this);
            foreach (Action action in queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    // A phone app's unhandled exception on its message loop: reported, loop kept.
                    Console.Error.WriteLine(thread.Name + ": unhandled " + e);
                }
            }
        }
    }
}
