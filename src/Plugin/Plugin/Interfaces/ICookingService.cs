/*
 * The cooking step as a service; Front's operation service is passed on each call.
 */
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;

namespace Plugin.App.Interfaces
{
    public interface ICookingService
    {
        void StartOrderCooking(IDeliveryOrder order, IOperationService operationService);
    }
}
