/*
 * Checks an order's Duration against the "duration" value in Front's external data for that order.
 * A missing or empty value passes; otherwise the value must parse as whole minutes equal to
 * Duration. For example, "30" passes with a 30-minute Duration, but fails with 25 minutes or with
 * a null Duration, and "30.5" always fails. Each failure is logged with both values.
 */
using System;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Serilog;

namespace Plugin.App.Helpers
{
    public static class OrderDurationHelper
    {
        /// <returns>true when the order has no externalData duration, or when its Duration is that many minutes</returns>
        public static bool IsActualDurationCorrect(IDeliveryOrder order, IOperationService operationService, ILogger logger)
        {
            var duration = operationService.TryGetOrderExternalDataByKey(order, "duration");
            if (string.IsNullOrEmpty(duration))
            {
                return true;
            }

            var isCorrect = int.TryParse(duration, out var minutes) && order.Duration == TimeSpan.FromMinutes(minutes);
            if (!isCorrect)
            {
                logger.Information("Order {Number}:{Id} has duration {Duration}, its externalData {ExternalDuration} min.",
                    order.Number, order.Id, order.Duration, duration);
            }

            return isCorrect;
        }
    }
}
