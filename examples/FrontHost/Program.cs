// The example: does iikoFront's part and nothing more, with the in-memory Front.
// dotnet run --project examples/FrontHost -- http://127.0.0.1:5080 75   (server address, seconds to run)
using Clients.EvoKitchen.Models;
using Plugin.App;
using Plugin.Sdk.Services;
using Resto.Front.Api.InMemory;

// The in-memory Front plays the cashier's side: one Pizza category with two products is the menu
// it reports to the plug-in.
var front = new InMemoryFront();
var pizza = new ProductCategory { Name = "Pizza" };
front.ProductCategories.Add(pizza);
front.Products.Add(new Product { Name = "Margherita", Category = pizza });
front.Products.Add(new Product { Name = "Pepperoni", Category = pizza });

// Every order is due dueInMinutes from now and carries a 30-minute Duration; the four orders below
// differ in source, sum or due time.
DeliveryOrder Order(int number, string source, decimal sum, int dueInMinutes) => new()
{
    Number = number, OriginName = source, ResultSum = sum,
    ExpectedDeliverTime = DateTime.Now.AddMinutes(dueInMinutes), Duration = TimeSpan.FromMinutes(30)
};
// AddOrder gives each order Front's next revision, so orders 1 to 4 get revisions 1 to 4.
front.AddOrder(Order(1, "Site", 900, 10));
front.AddOrder(Order(2, "Site", 700, 90));
front.AddOrder(Order(3, "Site", 0, 10));
front.AddOrder(Order(4, "Phone", 500, 10));

// What a user saves in the configurator.
new BaseConfigurationService<EvoKitchenConfig>(AppContext.BaseDirectory).Save(new EvoKitchenConfig
{
    Server = args[0],
    Token = front.GetHostTerminalsGroup().Id.ToString(),
    AutomaticCookingEnabled = true,
    SourcesForCooking = { "Site" }
});

// The plug-in's configuration service reads its file from the plug-in assembly's folder while the
// plug-in is constructed, so the save above has to come first. Leaving this block disposes the
// container and the workers in it.
using (new EvoKitchenPlugin(front))
{
    // Order 5 comes in after the workers have started.
    front.AddOrder(Order(5, "Phone", 300, 60));
    Console.WriteLine("A cashier took order 5");
    // Only the main thread sleeps here; the workers' timers keep running on other threads.
    Thread.Sleep(TimeSpan.FromSeconds(int.Parse(args[1])));
    // The statuses printed here show what the plug-in did with each order during the wait.
    foreach (var order in front.GetDeliveryOrders(false))
    {
        Console.WriteLine($"Order {order.Number} from {order.OriginName}, sum {order.ResultSum}, due {order.ExpectedDeliverTime:t}: {order.Status}");
    }
}

Console.WriteLine($"The plug-in's log: {Path.Combine(AppContext.BaseDirectory, "EvoKitchen.log")}");
