/*
 * Every five minutes, resolves the ping client from the plugin container and sends a ping on a
 * thread-pool task. Elapsed does not wait for that task and does not observe its outcome.
 */
using System;
using System.Threading.Tasks;
using Autofac;
using Awesome.Worker.Base;
using Clients.EvoKitchen.Interfaces;
using Plugin.Sdk.Attributes;
using Plugin.Sdk.Interfaces;
using Plugin.Sdk.Wpf;
using Serilog;

namespace Plugin.App.Workers
{
    [Precreation]
    public class PingWorker : BaseWorker, IWorker
    {
        public PingWorker(ILogger logger) : base(
            nameof(PingWorker),
            interval: TimeSpan.FromMinutes(5),
            isStarted: false,
            logger: logger)
        {
            Start();
        }

        public override void Elapsed()
        {
            Task.Run(() =>
            {
                PluginContext.Container.Resolve<IPingClient>()
                    .SendPing();
            });
        }
    }
}
