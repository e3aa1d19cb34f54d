/*
 * Checks two SDK pieces. One is BaseWorker's timing: it runs at start, keeps running after an
 * exception, and stops once disposed. The other is BaseConfigurationService's XML round trip and
 * its defaults when there is no file.
 */
using System;
using System.IO;
using System.Threading;
using Awesome.Worker.Base;
using Clients.EvoKitchen.Models;
using Plugin.Sdk.Services;
using Xunit;

namespace Plugin.Tests
{
    public class SdkTests
    {
        private class CountingWorker : BaseWorker
        {
            /// <summary>
            /// A public field, so that Interlocked can take it by ref. The worker's timer thread
            /// increments it while the test thread reads it.
            /// </summary>
            public int Runs;

            /// <summary>
            /// isStarted true with a 50 ms interval: the test expects one run to be done before the
            /// constructor returns.
            /// </summary>
            public CountingWorker() : base(nameof(CountingWorker), TimeSpan.FromMilliseconds(50), isStarted: true, Serilog.Core.Logger.None)
            {
            }

            public override void Elapsed()
            {
                // Increment returns the new count, so only the first run throws. This lets the
                // test check that later runs still happen.
                if (Interlocked.Increment(ref Runs) == 1)
                {
                    throw new InvalidOperationException("first run fails");
                }
            }
        }

        [Fact]
        public void WorkerRunsAtStartAndOnItsIntervalPastAnExceptionUntilDisposed()
        {
            var worker = new CountingWorker();
            Assert.NotEqual(0, worker.Runs);
            // At 50 ms a third run is due after about 150 ms. The 5 s bound only guards a slow
            // machine. Runs 2 and 3 both come after the first run threw.
            Assert.True(SpinWait.SpinUntil(() => worker.Runs >= 3, TimeSpan.FromSeconds(5)));

            worker.Dispose();
            // The pause lets any run already under way finish before the count is taken. The next
            // 200 ms, four intervals, must then add none.
            Thread.Sleep(100);
            var runs = worker.Runs;
            Thread.Sleep(200);
            Assert.Equal(runs, worker.Runs);
        }

        [Fact]
        public void ConfigurationIsSavedAndLoadedBackOrDefaultsWithoutAFile()
        {
            var folder = Directory.CreateTempSubdirectory().FullName;
            var service = new BaseConfigurationService<EvoKitchenConfig>(folder);
            // A fresh folder has no file, so Get returns new T(): an empty SourcesForCooking from
            // its initializer and a null AutomaticCookingEnabled.
            Assert.Empty(service.Get().SourcesForCooking);
            Assert.Null(service.Get().AutomaticCookingEnabled);

            service.Save(new EvoKitchenConfig { Server = "http://kitchen", AutomaticCookingEnabled = false, SourcesForCooking = { "Site", "App" }, LocalDuration = 30 });

            // A second service reads the file in its constructor, so these checks test the written
            // XML and not the first service's cached copy. AutomaticCookingEnabled must come back
            // as false, not null.
            var loaded = new BaseConfigurationService<EvoKitchenConfig>(folder).Get();
            Assert.Equal("http://kitchen", loaded.Server);
            Assert.False(loaded.AutomaticCookingEnabled);
            Assert.Equal(new[] { "Site", "App" }, loaded.SourcesForCooking);
            Assert.Equal(30, loaded.LocalDuration);
        }
    }
}
