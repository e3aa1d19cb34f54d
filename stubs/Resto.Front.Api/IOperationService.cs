// Stand-in of iikoFront's API: only the members the plug-in calls.
using System;
using System.Collections.Generic;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.UI;

namespace Resto.Front.Api
{
    /// <summary>
    /// The class that Front loads; Front builds it with its <see cref="IOperationService"/> and disposes it on unload.
    /// </summary>
    public interface IFrontPlugin : IDisposable
    {
    }

    public interface IOperationService
    {
        IReadOnlyList<IOrder> GetOrders(bool includeDeleted, bool includeClosed);
        IReadOnlyList<IDeliveryOrder> GetDeliveryOrders(bool includeDeleted);
        void ChangeDeliveryOrderStatus(IDeliveryOrder order, DeliveryStatus status);
        /// <returns>the value that the order's externalData holds under the key, or null</returns>
        string TryGetOrderExternalDataByKey(IOrder order, string key);
        IReadOnlyList<IProductCategory> GetProductCategories();
        IReadOnlyList<IProduct> GetProducts();
        ITerminalsGroup GetHostTerminalsGroup();
        void AddWarningMessage(string message, string header, TimeSpan timeout);
        void AddButtonToPluginsMenu(string caption, Action<IViewManager> onClick);
    }
}
