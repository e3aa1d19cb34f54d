/*
 * Splits the EvoKitchen client into small interfaces, one per concern (point control, settings,
 * ping, orders, menu), all implemented by EvoKitchenClient. A service depends only on the calls it
 * makes, and every call returns RestSharp's response for the caller to check.
 */
using System.Collections.Generic;
using Clients.EvoKitchen.Models;
using RestSharp;

namespace Clients.EvoKitchen.Interfaces
{
    public interface IControlClient
    {
        RestResponse<StatusData> GetStatus();
        RestResponse Pause(int minutes);
        RestResponse Resume();
        RestResponse Boost(int minutes, float ratio);
        RestResponse UnBoost();
    }

    public interface ISettingsClient
    {
        RestResponse<SettingsData> GetSettings();
    }

    public interface IPingClient
    {
        RestResponse SendPing();
    }

    public interface IOrderClient
    {
        RestResponse SendOrders(List<OrderData> orders);
    }

    public interface INomenclatureClient
    {
        RestResponse SendCategories(List<CategoryData> categories);
        RestResponse SendItems(List<ItemData> items);
    }
}
