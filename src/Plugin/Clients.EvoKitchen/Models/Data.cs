/*
 * Bodies exchanged with the EvoKitchen server. StatusData and SettingsData are read from its
 * status and settings replies; OrderData, CategoryData and ItemData are built from Front's orders
 * and menu and posted to it. Nullable members stay null where Front has no value: OrderService
 * fills OriginName, ExpectedDeliverTime and DurationMinutes only for delivery orders, and
 * CategoryId is null for a product without a category.
 */
using System;

namespace Clients.EvoKitchen.Models
{
    public class StatusData
    {
        /// <summary>Minutes left of the point's stop.</summary>
        public int PausedFor { get; set; }

        /// <summary>Minutes left of the point's boost.</summary>
        public int BoostedFor { get; set; }

        public float BoostRatio { get; set; }
    }

    public class SettingsData
    {
        public bool UpdateMenuEnabled { get; set; }
    }

    public class OrderData
    {
        public Guid Id { get; set; }
        public int Number { get; set; }
        public int Revision { get; set; }
        public string OriginName { get; set; }
        public DateTime? ExpectedDeliverTime { get; set; }
        public int? DurationMinutes { get; set; }
    }

    public class CategoryData
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }

    public class ItemData
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public Guid? CategoryId { get; set; }
    }
}
