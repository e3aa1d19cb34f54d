/*
 * Every 12 hours this worker sends the menu categories and then the items through the nomenclature
 * service. It does this only when the settings fetched on that tick have UpdateMenuEnabled set.
 */
using System;
using Autofac;
using Awesome.Worker.Base;
using Clients.EvoKitchen.Interfaces;
using Plugin.App.Interfaces;
using Plugin.Sdk.Attributes;
using Plugin.Sdk.Interfaces;
using Plugin.Sdk.Wpf;
using Serilog;

namespace Plugin.App.Workers
{
    [Precreation]
    public class NomenclatureSendWorker : BaseWorker, IWorker
    {
        private readonly INomenclatureService _nomenclatureService;

        public NomenclatureSendWorker(
            INomenclatureService nomenclatureService,
            ILogger logger) : base(
            nameof(NomenclatureSendWorker),
            TimeSpan.FromHours(12),
            logger: logger,
            isStarted: false)
        {
            _nomenclatureService = nomenclatureService;
            // The worker is built with isStarted false and started only after the service field is
            // assigned, so the timer starts with the field already set.
            Start();
        }

        public override void Elapsed()
        {
            // The settings client is resolved from the plugin container on each tick. Null Data
            // skips the whole run.
            var result = PluginContext.Container.Resolve<ISettingsClient>().GetSettings();
            if (result.Data == null)
            {
                return;
            }

            if (!result.Data.UpdateMenuEnabled)
            {
                return;
            }

            // Categories are sent before items.
            _nomenclatureService.TrySendCategories();
            _nomenclatureService.TrySendItems();
        }
    }
}
