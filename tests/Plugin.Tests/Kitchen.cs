using System;
using System.Collections.Generic;
using System.Linq;
using Clients.EvoKitchen.Models;
using EvoKitchen.Server;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Plugin.App;
using Plugin.Sdk.Interfaces;
using Plugin.Sdk.Services;
using Plugin.Sdk.Wpf;
using Autofac;
using Resto.Front.Api.InMemory;
using Xunit;

// The plug-in's start sets the static PluginContext.Container: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Plugin.Tests
{
    /// <summary>
    /// The EvoKitchen server's replacement, started once on 127.0.0.1, and the plug-in started against it.
    /// </summary>
    public static class Kitchen
    {
        /// <summary>
        /// One server serves the whole test run; it starts on first use and is never stopped.
        /// </summary>
        private static readonly Lazy<WebApplication> App = new Lazy<WebApplication>(() =>
        {
            // Port 0 lets the system pick a free port, and Url reads back the one bound.
            var app = EvoKitchenServer.Create(new[] { "--urls", "http://127.0.0.1:0" });
            app.StartAsync().GetAwaiter().GetResult();
            return app;
        });

        public static WebApplication Server => App.Value;

        public static string Url => Server.Urls.First();

        /// <summary>
        /// Saves the settings a user would have saved in the configurator, with the front's terminal group as the token, and starts the plug-in.
        /// </summary>
        public static EvoKitchenPlugin StartPlugin(InMemoryFront front)
        {
            // The token is the front's terminal group id, so each test's front gets its own Point
            // and its own Received list.
            new BaseConfigurationService<EvoKitchenConfig>(AppContext.BaseDirectory).Save(
                new EvoKitchenConfig { Server = Url, Token = front.TerminalsGroup.Id.ToString() });
            return new EvoKitchenPlugin(front);
        }

        /// <summary>
        /// Single throws unless exactly one worker of that type is registered.
        /// </summary>
        public static T Worker<T>() => PluginContext.Container.Resolve<IEnumerable<IWorker>>().OfType<T>().Single();

        /// <summary>
        /// The bodies of the requests to the path that the server got from the front's point.
        /// </summary>
        public static List<string> Received(InMemoryFront front, string path) =>
            Server.Services.GetRequiredService<Points>().GetOrAdd(front.TerminalsGroup.Id.ToString(), _ => new Point())
                .Received.Where(request => request.Path == path).Select(request => request.Body).ToList();
    }
}
