// Stand-in of iikoFront: an in-memory Front over lists that its callers fill, for the example and the tests.
using System;
using System.Collections.Generic;
using System.Linq;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.UI;

namespace Resto.Front.Api.InMemory
{
    public class InMemoryFront : IOperationService
    {
        private readonly List<Order> _orders = new List<Order>();
        private int _revision;

        public List<IProductCategory> ProductCategories { get; } = new List<IProductCategory>();
        public List<IProduct> Products { get; } = new List<IProduct>();
        public List<string> Warnings { get; } = new List<string>();
        public Dictionary<string, Action<IViewManager>> PluginsMenu { get; } = new Dictionary<string, Action<IViewManager>>();
        public ITerminalsGroup TerminalsGroup { get; } = new TerminalsGroup { Id = Guid.NewGuid() };

        /// <summary>
        /// Takes an order as a cashier would: it gets Front's next revision.
        /// </summary>
        public void AddOrder(Order order)
        {
            lock (_orders)
            {
                order.Revision = ++_revision;
                _orders.Add(order);
            }
        }

        public IReadOnlyList<IOrder> GetOrders(bool includeDeleted, bool includeClosed)
        {
            lock (_orders)
            {
                return _orders.ToList<IOrder>();
            }
        }

        public IReadOnlyList<IDeliveryOrder> GetDeliveryOrders(bool includeDeleted)
        {
            lock (_orders)
            {
                return _orders.OfType<IDeliveryOrder>().ToList();
            }
        }

        public void ChangeDeliveryOrderStatus(IDeliveryOrder order, DeliveryStatus status)
        {
            lock (_orders)
            {
                var deliveryOrder = (DeliveryOrder)order;
                deliveryOrder.Status = status;
                deliveryOrder.Revision = ++_revision;
            }
        }

        public string TryGetOrderExternalDataByKey(IOrder order, string key) =>
            ((Order)order).ExternalData.TryGetValue(key, out var value) ? value : null;

        public IReadOnlyList<IProductCategory> GetProductCategories() => ProductCategories;

        public IReadOnlyList<IProduct> GetProducts() => Products;

        public ITerminalsGroup GetHostTerminalsGroup() => TerminalsGroup;

        public void AddWarningMessage(string message, string header, TimeSpan timeout)
        {
            lock (Warnings)
            {
                Warnings.Add(message);
            }

            Console.WriteLine($"[Front] {header}: {message}");
        }

        public void AddButtonToPluginsMenu(string caption, Action<IViewManager> onClick) => PluginsMenu[caption] = onClick;
    }

    public class Order : IOrder
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public int Number { get; set; }
        public int Revision { get; internal set; }
        public Dictionary<string, string> ExternalData { get; } = new Dictionary<string, string>();
    }

    public class DeliveryOrder : Order, IDeliveryOrder
    {
        public decimal ResultSum { get; set; }
        public string OriginName { get; set; }
        public IOrderType OrderType { get; set; } = new OrderType { OrderServiceType = OrderServiceTypes.DeliveryByCourier };
        public DateTime ExpectedDeliverTime { get; set; }
        public TimeSpan? Duration { get; set; }
        public DeliveryStatus Status { get; internal set; }
    }

    public class OrderType : IOrderType
    {
        public OrderServiceTypes OrderServiceType { get; set; }
    }

    public class TerminalsGroup : ITerminalsGroup
    {
        public Guid Id { get; set; }
    }

    public class ProductCategory : IProductCategory
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public string Name { get; set; }
    }

    public class Product : IProduct
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public string Name { get; set; }
        public IProductCategory Category { get; set; }
    }
}
