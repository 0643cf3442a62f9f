using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Velbelix.RemoteDsk.ClientService;

namespace Velbelix.PortMapping.UserClient.Tests;

/// <summary>
/// One class, so that no two hosts share the pipe at once.
/// </summary>
public sealed class LocalServiceTests
{
    [Fact]
    public async Task RunningServiceAnswersStatusAndPreparesConnections()
    {
        // The same registrations as Program.RunServiceAsync, which Program.Main reaches only on Windows.
        var builder = Host.CreateApplicationBuilder();
        // This registration only takes effect when the process runs as a Windows service, so the
        // test host starts on any OS.
        builder.Services.AddWindowsService(options => options.ServiceName = UnifiedClientServiceInstaller.ServiceName);
        // ValidateOnStart makes StartAsync throw on invalid ClientService options instead of
        // failing at the first request.
        builder.Services.AddOptions<ClientServiceOptions>().Bind(builder.Configuration.GetSection("ClientService")).ValidateOnStart();
        builder.Services.AddHostedService<ClientBackgroundWorker>();
        using var host = builder.Build();
        await host.StartAsync();
        try
        {
            // The service must be running here, so the status answer comes from the host started
            // above.
            var status = await ClientServiceConnection.GetStatusAsync(CancellationToken.None);
            Assert.False(string.IsNullOrEmpty(status?.State));

            var accepted = await ClientServiceConnection.PrepareConnectionAsync(new RemoteConnectionRequest("123456789", RemoteAccessMode.LocalApproval, false), CancellationToken.None);
            Assert.True(accepted.Accepted);
            Assert.Contains("123456789", accepted.Message);

            // Even with a running service, an ID like "12-34" is refused.
            var refused = await ClientServiceConnection.PrepareConnectionAsync(new RemoteConnectionRequest("12-34", RemoteAccessMode.Password, true), CancellationToken.None);
            Assert.False(refused.Accepted);
        }
        finally
        {
            // Stopping in finally releases the pipe even when an assertion fails, so the other
            // test does not find a server.
            await host.StopAsync();
        }
    }

    [Fact]
    public async Task WithoutServiceStatusIsNullAndConnectionIsRefused()
    {
        // This only passes while no host holds the pipe.
        Assert.Null(await ClientServiceConnection.GetStatusAsync(CancellationToken.None));
        Assert.False((await ClientServiceConnection.PrepareConnectionAsync(new RemoteConnectionRequest("123456789", RemoteAccessMode.Password, true), CancellationToken.None)).Accepted);
    }
}
