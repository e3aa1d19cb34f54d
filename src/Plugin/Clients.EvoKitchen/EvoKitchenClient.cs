/*
 * Wraps the EvoKitchen server's REST API. Each interface method maps to one resource path. The
 * status and settings calls are GETs whose replies are deserialized into models; every other call
 * goes through Post, which sends its body, if any, as JSON. One RestClient, made in the
 * constructor, carries the base address and the Token header for all calls, so a changed
 * configuration takes effect only in a new instance.
 */
using System.Collections.Generic;
using Clients.EvoKitchen.Interfaces;
using Clients.EvoKitchen.Models;
using RestSharp;

namespace Clients.EvoKitchen
{
    /// <summary>
    /// The EvoKitchen server's HTTP client: <see cref="EvoKitchenConfig.Server"/> is its base address,
    /// <see cref="EvoKitchenConfig.Token"/> goes in the header of every request.
    /// </summary>
    public class EvoKitchenClient : IControlClient, ISettingsClient, IPingClient, IOrderClient, INomenclatureClient
    {
        private readonly RestClient _client;

        public EvoKitchenClient(EvoKitchenConfig evoKitchenConfig)
        {
            _client = new RestClient(evoKitchenConfig.Server);
            // A null Token is passed as an empty string.
            _client.AddDefaultHeader("Token", evoKitchenConfig.Token ?? string.Empty);
        }

        /// <summary>
        /// A RestRequest without a method is a GET.
        /// </summary>
        public RestResponse<StatusData> GetStatus() => _client.Execute<StatusData>(new RestRequest("status"));

        public RestResponse Pause(int minutes) => Post("pause", new { minutes });

        public RestResponse Resume() => Post("resume");

        public RestResponse Boost(int minutes, float ratio) => Post("boost", new { minutes, ratio });

        public RestResponse UnBoost() => Post("unboost");

        public RestResponse<SettingsData> GetSettings() => _client.Execute<SettingsData>(new RestRequest("settings"));

        public RestResponse SendPing() => Post("ping");

        public RestResponse SendOrders(List<OrderData> orders) => Post("orders", orders);

        public RestResponse SendCategories(List<CategoryData> categories) => Post("categories", categories);

        public RestResponse SendItems(List<ItemData> items) => Post("items", items);

        /// <summary>
        /// Resume, UnBoost and SendPing pass no body, so their POST goes out with nothing in it.
        /// </summary>
        private RestResponse Post(string resource, object body = null)
        {
            var request = new RestRequest(resource, Method.Post);
            if (body != null)
            {
                request.AddJsonBody(body);
            }

            // Execute returns the response instead of throwing on an HTTP error status, so callers
            // go by its StatusCode.
            return _client.Execute(request);
        }
    }
}
