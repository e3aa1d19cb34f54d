/*
 * Moves a delivery order from New to CookingStarted through Front's operation service and logs the
 * change. An order in any other status is left untouched, so a repeated call for an order already
 * moved does nothing.
 */
using Plugin.App.Interfaces;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Serilog;

namespace Plugin.App.Services
{
    public sealed class CookingService : ICookingService
    {
        private readonly ILogger _logger;

        public CookingService(ILogger logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Puts a delivery order that is still new into cooking; others are left alone.
        /// </summary>
        public void StartOrderCooking(IDeliveryOrder order, IOperationService operationService)
        {
            if (order.Status != DeliveryStatus.New)
            {
                return;
            }

            operationService.ChangeDeliveryOrderStatus(order, DeliveryStatus.CookingStarted);
            _logger.Information("Order {Number}:{Id} is put into cooking", order.Number, order.Id);
        }
    }
}
