/*
 * Posts Front's orders to the EvoKitchen server in one request and reports whether the server
 * answered 200 OK. Exceptions from mapping or sending are logged and give false. ToData copies the
 * Id, Number and Revision of every order and adds the delivery fields only for delivery orders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Clients.EvoKitchen.Interfaces;
using Clients.EvoKitchen.Models;
using Plugin.App.Interfaces;
using Resto.Front.Api.Data.Orders;
using Serilog;

namespace Plugin.App.Services
{
    public sealed class OrderService : IOrderService
    {
        private readonly IOrderClient _orderClient;
        private readonly ILogger _logger;

        public OrderService(IOrderClient orderClient, ILogger logger)
        {
            _orderClient = orderClient;
            _logger = logger;
        }

        public bool TrySendOrders(List<IOrder> orders)
        {
            try
            {
                // An empty list is still sent, as an empty JSON array.
                var response = _orderClient.SendOrders(orders.Select(ToData).ToList());
                return response.StatusCode == HttpStatusCode.OK;
            }
            catch (Exception e)
            {
                _logger.Error(e, "Failed to send orders: {ErrorMessage}", e.Message);
                return false;
            }
        }

        private static OrderData ToData(IOrder order)
        {
            var data = new OrderData { Id = order.Id, Number = order.Number, Revision = order.Revision };
            if (order is IDeliveryOrder deliveryOrder)
            {
                data.OriginName = deliveryOrder.OriginName;
                data.ExpectedDeliverTime = deliveryOrder.ExpectedDeliverTime;
                // The cast truncates the minutes, so 30.5 minutes become 30; a null Duration stays
                // null.
                data.DurationMinutes = (int?)deliveryOrder.Duration?.TotalMinutes;
            }

            return data;
        }
    }
}
