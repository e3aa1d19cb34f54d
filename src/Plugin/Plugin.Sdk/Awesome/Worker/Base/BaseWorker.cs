/*
 * Base of periodic workers. Start runs Elapsed once on the calling thread, then a
 * System.Threading.Timer runs it again every interval on pool threads. Run lets only one Elapsed
 * go at a time: a tick that arrives while another run holds the lock is skipped, not queued. An
 * exception from Elapsed is logged, and the next tick runs as usual.
 */
using System;
using System.Threading;
using Serilog;

namespace Awesome.Worker.Base
{
    /// <summary>
    /// Runs <see cref="Elapsed"/> at <see cref="Start"/> and then every interval, one run at a time.
    /// </summary>
    public abstract class BaseWorker : IDisposable
    {
        private readonly string _name;
        private readonly TimeSpan _interval;
        private readonly object _runLock = new object();
        private Timer _timer;

        protected BaseWorker(string name, TimeSpan interval, bool isStarted, ILogger logger)
        {
            _name = name;
            _interval = interval;
            Logger = logger;
            // With isStarted true, the first Elapsed runs inside this constructor, before the
            // derived constructor body has set any of its fields.
            if (isStarted)
            {
                Start();
            }
        }

        protected ILogger Logger { get; }

        public abstract void Elapsed();

        public void Start()
        {
            Logger.Information("[{WorkerName}] Started, interval {Interval}", _name, _interval);
            Run();
            // The first timer tick comes one interval later, because the first run has already
            // happened; with 30 seconds, runs come at about 0, 30 and 60 seconds.
            _timer = new Timer(_ => Run(), null, _interval, _interval);
        }

        private void Run()
        {
            // TryEnter doesn't wait, so an overlapping tick returns at once.
            if (!Monitor.TryEnter(_runLock))
            {
                return;
            }

            try
            {
                Elapsed();
            }
            catch (Exception e)
            {
                Logger.Error(e, "[{WorkerName}] Run failed: {ErrorMessage}", _name, e.Message);
            }
            finally
            {
                Monitor.Exit(_runLock);
            }
        }

        public void Dispose()
        {
            // Disposing the timer stops new ticks; a run already in progress is not waited for.
            _timer?.Dispose();
            Logger.Information("[{WorkerName}] Stopped", _name);
        }
    }
}
