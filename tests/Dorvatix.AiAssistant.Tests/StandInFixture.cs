/*
 * Starts the OpenAI stand-in from stubs/ on 127.0.0.1 once for the job tests, and builds example
 * hosts whose real OpenAiService calls it, with settings laid over appsettings.json.
 */
extern alias StandIn;

using System.Net;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Dorvatix.AiAssistant.Tests;

/// <summary>
/// A single instance is shared by the test class. The constructor starts the server and records its
/// address in BaseUrl, Host builds each test's example host pointed at that address, and Dispose
/// stops the server once the class's tests are done.
/// </summary>
public sealed class StandInFixture : IDisposable
{
    private const string OpenAiOptions = "Dorvatix:AiAssistantOptions:OpenAiOptions:";
    private readonly WebApplicationFactory<StandIn::Program> _standIn;

    public StandInFixture()
    {
        _standIn = new WebApplicationFactory<StandIn::Program>();
        // Port 0 lets the operating system choose a free port. A real Kestrel listener is used so
        // that the example host's own HTTP client can connect to this server.
        _standIn.UseKestrel(options => options.Listen(IPAddress.Loopback, 0));
        _standIn.StartServer();
        BaseUrl = _standIn.Services.GetRequiredService<IServer>().Features
            .Get<IServerAddressesFeature>()!.Addresses.First() + "/";
    }

    public string BaseUrl { get; }

    public WebApplicationFactory<Program> Host(
        Dictionary<string, string?>? openAiSettings = null,
        Action<IServiceCollection>? services = null)
    {
        // BaseUrl is set first, so a test's own ApiBaseUrl setting overwrites it.
        var settings = new Dictionary<string, string?> { [OpenAiOptions + "ApiBaseUrl"] = BaseUrl };
        foreach (var (key, value) in openAiSettings ?? new())
        {
            settings[OpenAiOptions + key] = value;
        }

        return new WebApplicationFactory<Program>().WithWebHostBuilder(builder =>
        {
            builder.ConfigureAppConfiguration(config => config.AddInMemoryCollection(settings));
            builder.ConfigureServices(collection => services?.Invoke(collection));
        });
    }

    public void Dispose() => _standIn.Dispose();
}
