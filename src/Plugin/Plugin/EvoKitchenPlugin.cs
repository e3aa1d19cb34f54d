/*
 * Starts the plug-in when Front constructs it. It finds the types in this assembly marked with
 * PrecreationAttribute and builds an Autofac container. The container holds a file logger, Front's
 * operation service, the configuration service and its current configuration, the EvoKitchen
 * client under all its interfaces, the services in CookingService's namespace, and the marked
 * types as single IWorker instances; a derived class then adds its own. The container is published
 * in PluginContext, and the workers are resolved at once. Disposing the container disposes them.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Autofac;
using Clients.EvoKitchen;
using Clients.EvoKitchen.Models;
using Plugin.App.Services;
using Plugin.Sdk.Attributes;
using Plugin.Sdk.Interfaces;
using Plugin.Sdk.Services;
using Plugin.Sdk.Wpf;
using Resto.Front.Api;
using Serilog;

namespace Plugin.App
{
    /// <summary>
    /// The plug-in's start: builds the container, sets <see cref="PluginContext.Container"/> and creates the workers.
    /// </summary>
    public class EvoKitchenPlugin : IFrontPlugin
    {
        private readonly IContainer _container;

        public EvoKitchenPlugin(IOperationService operationService)
        {
            var folder = Path.GetDirectoryName(typeof(EvoKitchenPlugin).Assembly.Location);
            var workerTypes = typeof(EvoKitchenPlugin).Assembly.GetTypes()
                .Where(type => type.GetCustomAttribute<PrecreationAttribute>() != null).ToArray();

            var builder = new ContainerBuilder();
            // The log file lies in the plug-in assembly's folder, beside the configuration file.
            builder.RegisterInstance(new LoggerConfiguration().WriteTo.File(Path.Combine(folder, "EvoKitchen.log")).CreateLogger()).As<ILogger>();
            // ExternallyOwned keeps the container's disposal away from Front's operation service.
            builder.RegisterInstance(operationService).ExternallyOwned();
            builder.RegisterInstance(new BaseConfigurationService<EvoKitchenConfig>(folder));
            // Each resolve asks the service for its current object, so a component resolved after
            // a Save gets the saved configuration.
            builder.Register(context => context.Resolve<BaseConfigurationService<EvoKitchenConfig>>().Get());
            builder.RegisterType<EvoKitchenClient>().AsImplementedInterfaces();
            builder.RegisterAssemblyTypes(typeof(EvoKitchenPlugin).Assembly).InNamespaceOf<CookingService>().AsImplementedInterfaces();
            // SingleInstance keeps one worker per type for the container's lifetime, and the
            // container disposes the workers along with itself.
            builder.RegisterTypes(workerTypes).As<IWorker>().SingleInstance();
            Register(builder);
            _container = builder.Build();

            // Set before the workers are resolved, so code they reach during construction already
            // finds the container here.
            PluginContext.Container = _container;
            // Resolving the enumerable constructs each registered worker now, rather than on first
            // use.
            _container.Resolve<IEnumerable<IWorker>>();
        }

        /// <summary>
        /// Registers what a derived plug-in adds to the container.
        /// </summary>
        protected virtual void Register(ContainerBuilder builder)
        {
        }

        /// <summary>
        /// Stops the workers and closes the log.
        /// </summary>
        public virtual void Dispose() => _container.Dispose();
    }
}
