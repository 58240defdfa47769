extern alias hub;
using hub::OrderHub;
using Microsoft.AspNetCore.Builder;
using SelbeZo.Host;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SelbeZo.Tests;

/// <summary>
/// Each test gets a fresh order server on a loopback port and the app started on the phone
/// stand-in, driven the way a user drives it.
/// </summary>
public abstract class AppTest : IAsyncLifetime
{
    protected WebApplication Server;
    protected Store Store;
    protected Phone Phone;
    protected string Url => Server.Urls.First();

    public async Task InitializeAsync()
    {
        Environment.SetEnvironmentVariable("PHONE_CULTURE", "");
        Server = await OrderHubServer.StartAsync("http://127.0.0.1:0");
        Store = OrderHubServer.StoreOf(Server);
        Phone = Phone.Start(Url + "/chat");
    }

    public async Task DisposeAsync()
    {
        Phone.Dispose();
        await Server.StopAsync();
    }

    /// <summary>Runs the commands in turn; returns what the last one printed.</summary>
    protected string Do(params string[] commands)
    {
        string printed = "";
        foreach (var command in commands)
            printed = Phone.Do(command);
        return printed;
    }

    protected string SignIn() => Do("type txtMob 9876543210", "type txtPw paint123", "tap Log In");

    protected async Task Post(string path)
    {
        using var http = new HttpClient();
        (await http.PostAsync(Url + path, null)).EnsureSuccessStatusCode();
    }
}
