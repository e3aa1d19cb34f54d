/*
 * Every 15 seconds, checks the configured delivery orders and starts cooking each one whose start
 * time has come. Each tick reads the configuration afresh. It keeps orders with a positive
 * ResultSum whose OriginName matches a configured source, ignoring case. It then finds each
 * order's start time by subtracting a lead time from ExpectedDeliverTime. Each chosen order is
 * passed to the cooking service.
 */
using System;
using System.Linq;
using Awesome.Worker.Base;
using Plugin.App.Interfaces;
using Plugin.App.Services;
using Resto.Front.Api;
using Plugin.Sdk.Attributes;
using Plugin.Sdk.Interfaces;
using Plugin.Sdk.Services;
using Serilog;
using Clients.EvoKitchen.Models;
using Resto.Front.Api.Data.Organization;

namespace Plugin.App.Workers
{
    [Precreation]
    public class CookingWorker : BaseWorker, IWorker
    {
        private readonly IOperationService _operationService;
        private readonly ICookingService _cookingService;
        private readonly BaseConfigurationService<EvoKitchenConfig> _configurationService;

        /// <summary>
        /// The base gets the worker name and a 15-second interval with isStarted false, and Start
        /// is called only after the services are assigned.
        /// </summary>
        public CookingWorker(
            ILogger logger,
            IOperationService operationService,
            ICookingService cookingService,
            BaseConfigurationService<EvoKitchenConfig> configurationService) : base(
            nameof(CookingWorker),
            TimeSpan.FromSeconds(15),
            isStarted: false,
            logger: logger)
        {
            _operationService = operationService;
            _cookingService = cookingService;
            _configurationService = configurationService;

            Start();
        }

        public override void Elapsed()
        {
            var config = _configurationService.Get();
            // A null or empty source list means no order can match, so the tick does nothing.
            if (config.SourcesForCooking?.Any() != true)
            {
                return;
            }

            // Comparing with false means a null setting counts as enabled.
            if (config.AutomaticCookingEnabled != false)
            {
                // The query is lazy, so it runs and reads DateTime.Now only when the loop below
                // enumerates it.
                var ordersForCooking = _operationService.GetDeliveryOrders(false)
                    .Where(item => item.ResultSum > 0)
                    .Where(item =>
                        config.SourcesForCooking.Any(source => source.Equals(item.OriginName, StringComparison.OrdinalIgnoreCase))
                    )
                    .Where(item =>
                    {
                        if (item.OrderType.OrderServiceType != OrderServiceTypes.DiningRoom)
                        {
                            // Example: with ExpectedDeliverTime 12:30 and Duration 20 minutes, the
                            // order qualifies after 12:10. A null Duration gives no lead time.
                            return item.ExpectedDeliverTime.AddSeconds(-1 * (item.Duration?.TotalSeconds ?? 0)) < DateTime.Now;
                        }

                        return true;
                    });

                // For DiningRoom orders, LocalDuration in minutes replaces the order's own
                // Duration as the lead time.
                if (config.LocalDurationEnabled)
                {
                    ordersForCooking = ordersForCooking.Where(item => item.OrderType.OrderServiceType != OrderServiceTypes.DiningRoom
                                                                      || item.ExpectedDeliverTime.AddMinutes(-1 * config.LocalDuration) < DateTime.Now);
                }
                else
                {
                    ordersForCooking = ordersForCooking.Where(item =>
                    {
                        if (item.OrderType.OrderServiceType == OrderServiceTypes.DiningRoom)
                        {
                            return item.ExpectedDeliverTime.AddSeconds(-1 * (item.Duration?.TotalSeconds ?? 0)) < DateTime.Now;
                        }

                        return true;
                    });
                }

                foreach (var item in ordersForCooking)
                {
                    // Failures are logged per order, so one order's exception does not stop the
                    // rest of the loop.
                    try
                    {
                        _cookingService.StartOrderCooking(item, _operationService);
                    }
                    catch (Exception e)
                    {
                        Logger.Error(e, e.Message);
                    }
                }
            }
        }
    }
}
