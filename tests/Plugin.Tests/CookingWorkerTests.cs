/*
 * Tests of the automatic cooking rules. Each case fills an InMemoryFront with one delivery order,
 * saves a config, builds and disposes a CookingWorker, then reads the order's Status, or its
 * Revision when the status could not show a change. Each row moves one input away from a default
 * order that is cooked, so one rule decides each case: source, sum, time to delivery, the current
 * status, the enabled flag and DiningRoom's local duration.
 */
using System;
using System.IO;
using Clients.EvoKitchen.Models;
using Plugin.App.Services;
using Plugin.App.Workers;
using Plugin.Sdk.Services;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.InMemory;
using Serilog.Core;
using Xunit;

namespace Plugin.Tests
{
    public class CookingWorkerTests
    {
        /// <summary>
        /// Starts the worker, which runs at its start, and stops it.
        /// </summary>
        private static void RunWorker(InMemoryFront front, EvoKitchenConfig config)
        {
            // A new temporary folder for each run means no config file left by another test, or by
            // Kitchen in AppContext.BaseDirectory, is read. Save writes the file and also sets the
            // current config, so the worker sees exactly this one.
            var configurationService = new BaseConfigurationService<EvoKitchenConfig>(Directory.CreateTempSubdirectory().FullName);
            configurationService.Save(config);
            // Dispose follows construction at once, so the only run the assertions can see is the
            // one at start. Logger.None drops all log output.
            new CookingWorker(Logger.None, front, new CookingService(Logger.None), configurationService).Dispose();
        }

        /// <summary>
        /// The defaults give an order that is cooked: it is from "Site", has a sum of 100, and is
        /// due in 10 minutes with a 30-minute Duration. The rows below expect the same order due in
        /// 40 minutes to stay New, so an order counts as due once its time to delivery is under its
        /// Duration.
        /// </summary>
        private static DeliveryOrder AddOrder(InMemoryFront front, string source = "Site", decimal sum = 100, int dueInMinutes = 10,
            int durationMinutes = 30, OrderServiceTypes type = OrderServiceTypes.DeliveryByCourier)
        {
            var order = new DeliveryOrder
            {
                OriginName = source,
                ResultSum = sum,
                ExpectedDeliverTime = DateTime.Now.AddMinutes(dueInMinutes),
                Duration = TimeSpan.FromMinutes(durationMinutes),
                OrderType = new OrderType { OrderServiceType = type }
            };
            // Status keeps its default, New, the enum's first value, because its setter is
            // internal and nothing here sets it.
            front.AddOrder(order);
            return order;
        }

        [Fact]
        public void DueOrderFromAConfiguredSourceIsPutIntoCooking()
        {
            var front = new InMemoryFront();
            // "SITE" is tested against the configured "site", so the test expects sources to match
            // without regard to case. AutomaticCookingEnabled stays null here and the order is
            // still cooked.
            var order = AddOrder(front, source: "SITE");

            RunWorker(front, new EvoKitchenConfig { SourcesForCooking = { "site" } });

            Assert.Equal(DeliveryStatus.CookingStarted, order.Status);
        }

        /// <summary>
        /// Sum comes in as an int and widens to decimal in AddOrder. Each row changes one value
        /// from the defaults, and each expects the order to stay New.
        /// </summary>
        [Theory]
        [InlineData("App", 100, 10, 30, false)] // another source
        [InlineData("Site", 0, 10, 30, false)] // zero sum
        [InlineData("Site", 100, 40, 30, false)] // not yet due
        public void OnlyDueOrdersWithASumFromTheSourcesAreCooked(string source, int sum, int dueInMinutes, int durationMinutes, bool cooked)
        {
            var front = new InMemoryFront();
            var order = AddOrder(front, source, sum, dueInMinutes, durationMinutes);

            RunWorker(front, new EvoKitchenConfig { SourcesForCooking = { "Site" } });

            Assert.Equal(cooked ? DeliveryStatus.CookingStarted : DeliveryStatus.New, order.Status);
        }

        [Fact]
        public void OrderAlreadyCookingIsLeftAlone()
        {
            var front = new InMemoryFront();
            var order = AddOrder(front);
            // ChangeDeliveryOrderStatus raises the revision, so it is read after that call.
            // Setting CookingStarted again would leave Status the same but raise Revision, so only
            // Revision shows whether the worker touched the order.
            front.ChangeDeliveryOrderStatus(order, DeliveryStatus.CookingStarted);
            var revision = order.Revision;

            RunWorker(front, new EvoKitchenConfig { SourcesForCooking = { "Site" } });

            Assert.Equal(revision, order.Revision);
        }

        [Theory]
        [InlineData(false, "Site")]
        [InlineData(null, null)]
        public void NothingIsCookedWhenAutomaticCookingIsOffOrHasNoSources(bool? enabled, string source)
        {
            var front = new InMemoryFront();
            var order = AddOrder(front);
            // Row one turns cooking off even though a source is set. Row two leaves the flag null
            // and sets no source. Together with the case at 629, where null with a source still
            // cooks, these show that null counts as off only when there are no sources.
            var config = new EvoKitchenConfig { AutomaticCookingEnabled = enabled };
            if (source != null)
            {
                config.SourcesForCooking.Add(source);
            }

            RunWorker(front, config);

            Assert.Equal(DeliveryStatus.New, order.Status);
        }

        [Theory]
        [InlineData(false, 20, 30, true)] // without local duration, its own Duration
        [InlineData(true, 20, 10, false)] // local duration: not yet due, whatever its Duration
        [InlineData(true, 20, 30, true)] // local duration: due
        public void DiningRoomOrdersAreDueLocalDurationBeforeTheirTime(bool localDurationEnabled, int dueInMinutes, int localDuration, bool cooked)
        {
            var front = new InMemoryFront();
            // With local duration on, Duration is 60, so by its own Duration the order would be
            // due (20 < 60). Row two still expects it to stay New, because LocalDuration 10 is
            // used instead and 20 > 10. Row three is due because 20 < 30. In row one,
            // LocalDuration 30 is ignored, and Duration 30 makes it due (20 < 30).
            var order = AddOrder(front, dueInMinutes: dueInMinutes, durationMinutes: localDurationEnabled ? 60 : 30, type: OrderServiceTypes.DiningRoom);
            var config = new EvoKitchenConfig { SourcesForCooking = { "Site" }, LocalDurationEnabled = localDurationEnabled, LocalDuration = localDuration };

            RunWorker(front, config);

            Assert.Equal(cooked ? DeliveryStatus.CookingStarted : DeliveryStatus.New, order.Status);
        }
    }
}
