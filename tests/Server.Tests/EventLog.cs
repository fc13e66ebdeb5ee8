using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Server;

namespace Server.Tests
{
    /// <summary>
    /// Collects every event Manager publishes while it is alive.
    /// </summary>
    public sealed class EventLog : IDisposable
    {
        private readonly ConcurrentQueue<BaseEventArgs> events = new ConcurrentQueue<BaseEventArgs>();

        public EventLog()
        {
            Publisher.Instance.Event_published += On_event;
        }

        private void On_event(object sender, BaseEventArgs published_event)
        {
            events.Enqueue(published_event);
        }

        public List<T> All<T>() where T : BaseEventArgs
        {
            return events.OfType<T>().ToList();
        }

        /// <summary>
        /// The first event of type T that matches, waiting up to timeout_ms for it; null if none came.
        /// </summary>
        public T Wait<T>(Func<T, bool> match = null, int timeout_ms = 5000) where T : BaseEventArgs
        {
            Stopwatch stopwatch = Stopwatch.StartNew();
            do
            {
                T found = events.OfType<T>().FirstOrDefault(e => match == null || match(e));
                if (found != null) return found;
                Thread.Sleep(20);
            }
            while (stopwatch.ElapsedMilliseconds < timeout_ms);
            return null;
        }

        public void Dispose()
        {
            Publisher.Instance.Event_published -= On_event;
        }
    }
}
