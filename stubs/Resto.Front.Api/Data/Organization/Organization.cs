// Stand-in of iikoFront's API: only the members the plug-in calls.
using System;

namespace Resto.Front.Api.Data.Organization
{
    public enum OrderServiceTypes
    {
        DiningRoom,
        DeliveryByCourier
    }

    public interface ITerminalsGroup
    {
        Guid Id { get; }
    }
}
