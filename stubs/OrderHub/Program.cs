// Stand-in for the app's order server (not the real one): starts the hub; `--urls` sets the address (default http://127.0.0.1:5080).
using Microsoft.AspNetCore.SignalR;
using OrderHub;

string url = OrderHubServer.DefaultUrl;
for (int i = 0; i < args.Length; i++)
{
    if (args[i] == "--urls" && i + 1 < args.Length) url = args[i + 1];
    else if (args[i].StartsWith("--urls=")) url = args[i]["--urls=".Length..];
}
var app = await OrderHubServer.StartAsync(url.Split(';')[0]);
Console.WriteLine($"OrderHub (stand-in) listening on {string.Join(", ", app.Urls)} - hub at /chat. Ctrl+C stops it.");
await app.WaitForShutdownAsync();

namespace OrderHub
{
    public static class OrderHubServer
    {
        public const string DefaultUrl = "http://127.0.0.1:5080";

        /// <summary>Builds and starts the server on <paramref name="url"/> (e.g. http://127.0.0.1:0 for a free port; read it
        /// back from app.Urls) with a fresh copy of the seed. Stop it with StopAsync; the Store is app.Services' singleton.</summary>
        public static async Task<WebApplication> StartAsync(string url = DefaultUrl, string? seedPath = null)
        {
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = [], ContentRootPath = AppContext.BaseDirectory });
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.Services.AddSingleton(Store.Load(seedPath));
            builder.Services.AddSignalR(o => { o.EnableDetailedErrors = true; o.MaximumReceiveMessageSize = 1024 * 1024; });
            var app = builder.Build();
            app.Urls.Clear();
            app.Urls.Add(url);
            app.MapHub<ChatHub>("/chat");

            // The back office's part: move an order through its stages, tell every client.
            app.MapPost("/orders/{id:int}/status/{n:int}", async (int id, int n, Store store, IHubContext<ChatHub> hub) =>
            {
                if (n < 0 || n > 3) return Results.BadRequest("Status must be 0..3.");
                var ol = store.SetStatus(id, n);
                if (ol == null) return Results.NotFound("Order " + id + " not found.");
                await hub.Clients.All.SendAsync("Updateorder", ol);
                return Results.Ok(ol);
            });
            app.MapPost("/shutdown", async (IHubContext<ChatHub> hub, string? msg) =>
            {
                msg = string.IsNullOrEmpty(msg) ? "Server is going down for maintenance." : msg;
                await hub.Clients.All.SendAsync("Shutdown", msg);
                return Results.Ok(msg);
            });
            // What the server holds for one order, its lines as received.
            app.MapGet("/orders/{id:int}", (int id, Store store) =>
            {
                lock (store.Sync) return store.Orders.FirstOrDefault(o => o.Id == id) is { } o ? Results.Ok(o) : Results.NotFound();
            });

            await app.StartAsync();
            return app;
        }

        public static WebApplication Start(string url = DefaultUrl, string? seedPath = null) => StartAsync(url, seedPath).GetAwaiter().GetResult();

        /// <summary>The in-memory data of a started server.</summary>
        public static Store StoreOf(WebApplication app) => app.Services.GetRequiredService<Store>();
    }
}
