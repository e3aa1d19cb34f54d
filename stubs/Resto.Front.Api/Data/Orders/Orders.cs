// Stand-in of iikoFront's API: only the members the plug-in calls.
using System;
using Resto.Front.Api.Data.Organization;

namespace Resto.Front.Api.Data.Orders
{
    public interface IOrder
    {
        Guid Id { get; }
        int Number { get; }
        /// <summary>Grows each time Front changes the order.</summary>
        int Revision { get; }
    }

    public interface IDeliveryOrder : IOrder
    {
        decimal ResultSum { get; }
        string OriginName { get; }
        IOrderType OrderType { get; }
        DateTime ExpectedDeliverTime { get; }
        TimeSpan? Duration { get; }
        DeliveryStatus Status { get; }
    }

    public interface IOrderType
    {
        OrderServiceTypes OrderServiceType { get; }
    }

    public enum DeliveryStatus
    {
        New,
        CookingStarted
    }
}
