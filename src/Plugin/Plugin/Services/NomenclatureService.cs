/*
 * Sends Front's menu to the EvoKitchen server in two separate calls: categories as Id and name,
 * and products as Id, name and their category's Id. Both go through TrySend, which logs the
 * reply's status and turns any exception, whether from reading Front or from the request, into
 * false. A caller gets true only for HTTP 200 OK.
 */
using System;
using System.Linq;
using System.Net;
using Clients.EvoKitchen.Interfaces;
using Clients.EvoKitchen.Models;
using Plugin.App.Interfaces;
using RestSharp;
using Resto.Front.Api;
using Serilog;

namespace Plugin.App.Services
{
    public sealed class NomenclatureService : INomenclatureService
    {
        private readonly INomenclatureClient _nomenclatureClient;
        private readonly IOperationService _operationService;
        private readonly ILogger _logger;

        public NomenclatureService(INomenclatureClient nomenclatureClient, IOperationService operationService, ILogger logger)
        {
            _nomenclatureClient = nomenclatureClient;
            _operationService = operationService;
            _logger = logger;
        }

        public bool TrySendCategories() => TrySend("categories", () => _nomenclatureClient.SendCategories(
            _operationService.GetProductCategories().Select(c => new CategoryData { Id = c.Id, Name = c.Name }).ToList()));

        public bool TrySendItems() => TrySend("items", () => _nomenclatureClient.SendItems(
            _operationService.GetProducts().Select(p => new ItemData { Id = p.Id, Name = p.Name, CategoryId = p.Category?.Id }).ToList()));

        private bool TrySend(string what, Func<RestResponse> send)
        {
            try
            {
                var response = send();
                _logger.Information("Menu {What} sent: {StatusCode}", what, response.StatusCode);
                // Any other status, even another success code such as 204, counts as a failure.
                return response.StatusCode == HttpStatusCode.OK;
            }
            catch (Exception e)
            {
                _logger.Error(e, "Failed to send menu {What}: {ErrorMessage}", what, e.Message);
                return false;
            }
        }
    }
}
