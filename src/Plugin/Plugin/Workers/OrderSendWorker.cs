/*
 * Polls every minute for orders whose revision is above the last sent revision and hands them to
 * the order service. The first tick only records the current highest revision, so orders that
 * exist at startup are not sent. Delivery orders whose actual duration is not yet correct are held
 * back in _stackedOrders and merged into the next tick's batch. _revision advances only after a
 * successful send; after a failure a warning is shown, and the same orders are fetched again on
 * the next tick.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Awesome.Worker.Base;
using Plugin.App.Helpers;
using Plugin.App.Interfaces;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Plugin.Sdk.Attributes;
using Plugin.Sdk.Interfaces;
using Autofac;
using DynamicData;
using Plugin.Sdk.Wpf;
using Serilog;

namespace Plugin.App.Workers
{
    [Precreation]
    public class OrderSendWorker : BaseWorker, IWorker
    {
        private readonly IOperationService _operationService;
        /// <summary>
        /// Delivery orders held back between ticks because their duration check failed.
        /// </summary>
        private readonly List<IOrder> _stackedOrders;
        /// <summary>
        /// Highest revision already sent. 0 means not yet initialised.
        /// </summary>
        private int _revision;

        public OrderSendWorker(ILogger logger,
            IOperationService operationService) : base(
            nameof(OrderSendWorker),
            TimeSpan.FromMinutes(1),
            isStarted: false,
            logger: logger)
        {
            _operationService = operationService;
            _stackedOrders = new List<IOrder>();
            _revision = 0;
            Start();
        }

        public override void Elapsed()
        {
            // GetLatestRevision returns 0 when there are no orders or an error occurs, so in that
            // case the next tick tries the initialisation again.
            if (_revision == 0)
            {
                _revision = GetLatestRevision();
                return;
            }

            var orders = GetLatestOrders();
            // Deferred orders from earlier ticks are appended here and the stack is emptied, so
            // they go through the duration check below again.
            AddStackedOrders(ref orders);

            if (!orders.Any())
            {
                return;
            }

            foreach (var order in orders)
            {
                // Only delivery orders are checked. Any other order type is always sent.
                if (order is IDeliveryOrder deliveryOrder)
                {
                    if (!OrderDurationHelper.IsActualDurationCorrect(deliveryOrder, _operationService, Logger))
                    {
                        _stackedOrders.Add(deliveryOrder);
                    }
                }
            }

            if (_stackedOrders.Any())
            {
                Logger.Information("[{WorkerName}] Заказы {Orders} не были отправлены, т.к. для них еще не было установлено корректное duration из externalData заказа.", nameof(OrderSendWorker), _stackedOrders.Select(x => $"{x.Number}:{x.Id}"));
                // Deferred orders are taken out of the batch. If nothing is left, the method
                // returns and _revision is not advanced.
                orders.RemoveMany(_stackedOrders);

                if (!orders.Any())
                {
                    return;
                }
            }

            var orderService = PluginContext.Container.Resolve<IOrderService>();
            if (orderService.TrySendOrders(orders))
            {
                // The revision becomes the highest revision among the sent orders. For example,
                // sending revisions 12 and 15 sets it to 15. Deferred orders don't affect it
                // because they were removed from the list.
                _revision = GetLatestRevision(orders);
                Logger.Information("[{WorkerName}] Last revision updated to: {Revision}", nameof(OrderSendWorker), _revision);
            }
            else
            {
                // Because _revision is unchanged, the next tick fetches the same orders and
                // retries them.
                _operationService.AddWarningMessage(
                    "Не удалось отправить данные на Kitchen Performance Table, проверьте подключение к интернету.",
                    "Braleria Kitchen",
                    TimeSpan.FromSeconds(5));
                Logger.Information("[{WorkerName}] Unable to send orders. Last revision is: {Revision}", nameof(OrderSendWorker), _revision);
            }
        }

        private List<IOrder> GetLatestOrders()
        {
            try
            {
                var latestOrder = new List<IOrder>();
                latestOrder.AddRange(_operationService.GetOrders(false, false)
                    .Where(x => x.Revision > _revision).ToList());
                // A fresh empty list is returned instead of latestOrder, with a log entry naming
                // the revision that was searched above.
                if (latestOrder.Count < 1)
                {
                    Logger.Information("[{WorkerName}] Orders with a revision higher than {Revision} were not found", nameof(OrderSendWorker), _revision);
                    return new List<IOrder>();
                }

                Logger.Information("[{WorkerName}] Get list to send {Count} orders. Order numbers: {OrderNumbers}", nameof(OrderSendWorker), latestOrder.Count(), latestOrder.Select(o => o.Number).ToList());
                return latestOrder;
            }
            catch (ArgumentNullException)
            {
                // Both catch blocks return an empty list, so a failed lookup looks like a tick
                // with no new orders.
                Logger.Information("[{WorkerName}]The list of orders was not updated with new orders", nameof(OrderSendWorker));
                return new List<IOrder>();
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "[{WorkerName}] An unexpected error occurred while looking up orders: {ExMessage}", nameof(OrderSendWorker), ex.Message);
                return new List<IOrder>();
            }
        }

        /// <summary>
        /// Stacked orders whose Id also appears in the fresh list are dropped, so the freshly
        /// fetched instance is used and no order appears twice. For example, stack {A, B} and fresh
        /// {B, C} give orders {B, C, A} and an empty stack.
        /// </summary>
        private void AddStackedOrders(ref List<IOrder> orders)
        {
            if (_stackedOrders.Any())
            {
                foreach (var order in orders)
                {
                    if (_stackedOrders.Any(x => x.Id == order.Id))
                    {
                        _stackedOrders.Remove(_stackedOrders.FirstOrDefault(x => x.Id == order.Id));
                    }
                }

                if (_stackedOrders.Any())
                {
                    orders.AddRange(_stackedOrders);
                    _stackedOrders.Clear();
                }
            }
        }

        /// <summary>
        /// Метод для получения актуальной ревизии
        /// </summary>
        private int GetLatestRevision(List<IOrder> orders = null)
        {
            // With no list, the highest revision is taken from every order the operation service
            // returns. Max on an empty sequence throws InvalidOperationException, which is caught
            // here and leads to a return of 0.
            if (orders is null)
            {
                var revision = 0;
                try
                {
                    var latestOrders = _operationService.GetOrders(false, false);
                    revision = latestOrders.Max(x => x.Revision);
                    Logger.Information("[{WorkerName}] Last revision is {revision}", nameof(OrderSendWorker), revision);
                    return revision;
                }
                catch (InvalidOperationException)
                {
                    Logger.Information("[{WorkerName}] Failed to get the latest revision because the list of orders is unavailable.", nameof(OrderSendWorker));
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "[{WorkerName}] While getting the latest revision, an unexpected error occurred.: {ErrorMessage}", nameof(OrderSendWorker), ex.Message);
                }

                return revision;
            }

            // Max would throw on an empty list, but at the only call that passes a list, both Any
            // checks in Elapsed guarantee it holds at least one order.
            return orders.Max(x => x.Revision);
        }
    }
}
