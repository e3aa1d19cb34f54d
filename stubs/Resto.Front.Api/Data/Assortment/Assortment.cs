// Stand-in of iikoFront's API: only the members the plug-in calls.
using System;

namespace Resto.Front.Api.Data.Assortment
{
    public interface IProductCategory
    {
        Guid Id { get; }
        string Name { get; }
    }

    public interface IProduct
    {
        Guid Id { get; }
        string Name { get; }
        IProductCategory Category { get; }
    }
}
