using System.Collections.Generic;
using Resto.Front.Api.Data.Orders;

namespace Plugin.App.Interfaces
{
    /// <summary>
    /// On false, the order worker warns Front and sends them on a later run.
    /// </summary>
    public interface IOrderService
    {
        /// <returns>true when the server has taken the orders</returns>
        bool TrySendOrders(List<IOrder> orders);
    }
}
