// Small working replacement of the EvoKitchen server. Start it on this machine only:
// dotnet run --project stubs/EvoKitchen.Server -- --urls http://127.0.0.1:5080 [--UpdateMenuEnabled false]
EvoKitchen.Server.EvoKitchenServer.Create(args).Run();
