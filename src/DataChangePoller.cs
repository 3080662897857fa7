/*
 * Runs the overridable runPolls on a thread-pool timer. The timer is one-shot: it waits Interval
 * milliseconds before the first round and is re-armed only after a round ends, so the next round
 * is scheduled only once the previous one has finished. An exception thrown by a round is
 * swallowed. Dispose and the re-arming step share a lock, so once Dispose has set the disposed
 * flag the timer is not re-armed.
 */
using System;
using System.Threading;

namespace SolviTec
{
    /// <summary>
    /// Calls runPolls every Interval milliseconds from startPolling until disposed. A round that
    /// throws does not stop the next one.
    /// </summary>
    public abstract class DataChangePoller : IDisposable
    {
        private readonly object sync = new object();
        private Timer timer;
        private bool disposed = false;
        public int Interval { get; set; }
        protected int cycle_count = 0;

        protected DataChangePoller(int interval)
        {
            Interval = interval;
        }

        public virtual void startPolling()
        {
            timer = new Timer(poll, null, Interval, Timeout.Infinite);
        }

        private void poll(object state)
        {
            try
            {
                runPolls();
            }
            catch (Exception)
            {
            }
            lock (sync)
            {
                if (!disposed) timer.Change(Interval, Timeout.Infinite);
            }
        }

        protected virtual void runPolls()
        {
            cycle_count++;
        }

        public virtual void Dispose()
        {
            lock (sync)
            {
                disposed = true;
                timer?.Dispose();
            }
        }
    }
}
