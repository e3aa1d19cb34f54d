/*
 * Runs the plug-in against the EvoKitchen server that Kitchen starts on 127.0.0.1. Each test uses
 * a new InMemoryFront, whose terminal group Id is the token, so Kitchen.Received sees only that
 * front's requests. The plug-in's workers are mostly driven by calling Elapsed directly, so the
 * requests a test checks come from the calls it makes. The tests cover start and ping, stop and
 * boost control, the status with no answer, menu sending under the server's UpdateMenuEnabled, and
 * order sending by revision, by duration and after an outage.
 */
using System;
using System.IO;
using System.Threading;
using Autofac;
using Clients.EvoKitchen;
using Clients.EvoKitchen.Models;
using Plugin.App;
using Plugin.App.Enums;
using Plugin.App.Interfaces;
using Plugin.App.Services;
using Plugin.App.Workers;
using Plugin.Sdk.Services;
using Plugin.Sdk.Wpf;
using Resto.Front.Api.InMemory;
using Serilog.Core;
using Xunit;

namespace Plugin.Tests
{
    public class ServerJobsTests
    {
        [Fact]
        public void PluginStartsItsWorkersAndThePingReachesTheServer()
        {
            var front = new InMemoryFront();
            using (Kitchen.StartPlugin(front))
            {
                // The ping comes from a worker on its own timing, so the test polls for up to 10
                // s.
                Assert.True(SpinWait.SpinUntil(() => Kitchen.Received(front, "/ping").Count > 0, TimeSpan.FromSeconds(10)));
            }

            // Checked after the plug-in is disposed. The test expects the plug-in's log file in
            // the base directory.
            Assert.True(File.Exists(Path.Combine(AppContext.BaseDirectory, "EvoKitchen.log")));
        }

        [Fact]
        public void PointIsStoppedResumedBoostedAndUnboosted()
        {
            using (Kitchen.StartPlugin(new InMemoryFront()))
            {
                // The container is the static one that the plug-in's start set, which is why the
                // tests run one at a time.
                var control = PluginContext.Container.Resolve<IControlService>();
                control.SetPause(120);
                // The tuple is (status, minutes left, ratio). The server rounds minutes up with
                // Math.Ceiling, so 120 minutes less the few milliseconds that have passed still
                // reads 120. The ratio is 0 because the server reports boostRatio only while a
                // boost has time left.
                Assert.Equal((PointStatus.Stopped, 120, 0f), control.GetStatus());
                control.SetResume();
                Assert.Equal((PointStatus.Normal, 0, 0f), control.GetStatus());
                control.SetBoost(60, 1.5f);
                Assert.Equal((PointStatus.Boosted, 60, 1.5f), control.GetStatus());
                control.SetUnBoost();
                // Unboost clears BoostedUntil, so boostedFor is 0 and the ratio reported goes back
                // to 0.
                Assert.Equal((PointStatus.Normal, 0, 0f), control.GetStatus());
            }
        }

        [Theory]
        [InlineData(false, "token")] // no server answers
        [InlineData(true, "")] // the server answers 401
        public void PointIsUnconfiguredWithoutAnAnswer(bool serverUp, string token)
        {
            // Nothing listens on port 1 of the loopback, so there is no answer. The empty token
            // makes the server's middleware answer 401. ControlService is built directly over a
            // client, without the plug-in.
            var config = new EvoKitchenConfig { Server = serverUp ? Kitchen.Url : "http://127.0.0.1:1", Token = token };
            var control = new ControlService(new EvoKitchenClient(config), Logger.None);

            Assert.Equal((PointStatus.Unconfigured, 0, 0f), control.GetStatus());
        }

        [Theory]
        [InlineData("true")]
        [InlineData("false")]
        public void MenuIsSentOnlyWhenTheServerEnablesIt(string updateMenuEnabled)
        {
            var front = new InMemoryFront();
            var pizza = new ProductCategory { Name = "Pizza" };
            front.ProductCategories.Add(pizza);
            front.Products.Add(new Product { Name = "Margherita", Category = pizza });
            // The server reads UpdateMenuEnabled on each /settings request, so this takes effect
            // at once. The finally block restores "true" for the other tests, which share the same
            // server.
            Kitchen.Server.Configuration["UpdateMenuEnabled"] = updateMenuEnabled;
            try
            {
                using (Kitchen.StartPlugin(front))
                {
                    // Called directly inside the using block, while the plug-in's container and
                    // config are still live.
                    Kitchen.Worker<NomenclatureSendWorker>().Elapsed();
                }
            }
            finally
            {
                Kitchen.Server.Configuration["UpdateMenuEnabled"] = "true";
            }

            if (updateMenuEnabled == "true")
            {
                // The body must carry camel-case names, and each item must point to its category's
                // Guid. Index 0 is the first request of this front's point.
                Assert.Contains("\"name\":\"Pizza\"", Kitchen.Received(front, "/categories")[0]);
                Assert.Contains($"\"name\":\"Margherita\",\"categoryId\":\"{pizza.Id}\"", Kitchen.Received(front, "/items")[0]);
            }
            else
            {
                // Received creates an empty point for this front's token if none exists, so an
                // empty list means no request for that path came from this front.
                Assert.Empty(Kitchen.Received(front, "/categories"));
                Assert.Empty(Kitchen.Received(front, "/items"));
            }
        }

        private static DeliveryOrder AddDeliveryOrder(InMemoryFront front, int number)
        {
            // Number 2 keeps this order apart from order 1, which was added before the plug-in
            // started.
            var order = new DeliveryOrder
            {
                Number = number, OriginName = "Site", ResultSum = 100,
                ExpectedDeliverTime = DateTime.Now.AddHours(1), Duration = TimeSpan.FromMinutes(30)
            };
            front.AddOrder(order);
            return order;
        }

        /// <summary>
        /// Starts the plug-in on a front with one order: the order sending worker's first run has remembered the latest revision.
        /// </summary>
        private static (EvoKitchenPlugin, OrderSendWorker) StartOrderSending(InMemoryFront front)
        {
            front.AddOrder(new Order { Number = 1 });
            return (Kitchen.StartPlugin(front), Kitchen.Worker<OrderSendWorker>());
        }

        [Fact]
        public void OrderWithANewerRevisionIsSentOnTheNextRun()
        {
            var front = new InMemoryFront();
            var (plugin, worker) = StartOrderSending(front);
            using (plugin)
            {
                var order = AddDeliveryOrder(front, 2);
                worker.Elapsed();

                var sent = Kitchen.Received(front, "/orders")[0];
                // Doubled braces in the interpolated string give literal JSON braces.
                Assert.Contains($"{{\"id\":\"{order.Id}\",\"number\":2,\"revision\":2,\"originName\":\"Site\",\"expectedDeliverTime\":", sent);
                Assert.Contains("\"durationMinutes\":30", sent);
                Assert.DoesNotContain("\"number\":1", sent);
            }
        }

        [Fact]
        public void DeliveryOrderIsHeldBackUntilItsDurationIsTheOneInExternalData()
        {
            var front = new InMemoryFront();
            var (plugin, worker) = StartOrderSending(front);
            using (plugin)
            {
                var order = AddDeliveryOrder(front, 2);
                // The externalData says 45 while Duration is 30, and the test expects nothing to
                // be sent. Setting Duration below does not change Revision, since only AddOrder
                // and ChangeDeliveryOrderStatus raise it. So the next run must send an order whose
                // revision is unchanged.
                order.ExternalData["duration"] = "45";
                worker.Elapsed();
                Assert.Empty(Kitchen.Received(front, "/orders"));

                order.Duration = TimeSpan.FromMinutes(45);
                worker.Elapsed();
                Assert.Contains("\"durationMinutes\":45", Kitchen.Received(front, "/orders")[0]);
            }
        }

        [Fact]
        public void WhenTheServerIsDownFrontWarnsAndTheOrderIsSentLater()
        {
            var front = new InMemoryFront();
            var (plugin, worker) = StartOrderSending(front);
            using (plugin)
            {
                AddDeliveryOrder(front, 2);
                // This is the same configuration service the plug-in resolves. Saving a server on
                // port 1 with the same token makes the next run fail, while later sends still land
                // on this front's point.
                var configuration = PluginContext.Container.Resolve<BaseConfigurationService<EvoKitchenConfig>>();
                var config = configuration.Get();
                configuration.Save(new EvoKitchenConfig { Server = "http://127.0.0.1:1", Token = config.Token });
                worker.Elapsed();
                // One failed run gives exactly one warning on Front.
                Assert.Single(front.Warnings);
                Assert.Empty(Kitchen.Received(front, "/orders"));

                // With the original config back, order 2 is sent even though its revision is the
                // same as at the failed run.
                configuration.Save(config);
                worker.Elapsed();
                Assert.Contains("\"number\":2", Kitchen.Received(front, "/orders")[0]);
            }
        }
    }
}
