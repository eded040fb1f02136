/*
 * Exercises the client library against the fixture's real listener. With no export running, every
 * read comes back empty and both cancels fail. A settings-hub connection receives the
 * cloud-availability push unprompted.
 */
using System.Threading.Tasks;
using CloudServiceClient;
using Microsoft.AspNetCore.SignalR.Client;
using Xunit;

namespace dmsCloudService.Tests
{
    // CloudServiceClient (compiled from its files) against the service listening on 127.0.0.1.
    public class ClientTests : IClassFixture<KestrelFixture>
    {
        private readonly KestrelFixture service;

        public ClientTests(KestrelFixture service) => this.service = service;

        [Fact]
        public async Task Client_reads_status_errors_and_cancel()
        {
            var client = new DorveRix(service.Address);
            var export = await client.GetExportInfo();
            // xUnit builds one KestrelFixture per test class, so no export started by CancelTests
            // is visible here.
            Assert.Null(export.ExportId);
            Assert.Empty(export.Jobs);
            Assert.Empty(await client.GetExportErrors());
            Assert.False((await client.CancelExport()).IsSuccessful);
            Assert.False((await client.CancelExportByIdentifier("J1")).IsSuccessful);
        }

        // The cloud ping reaches a settings-hub client without being asked for (the fake cloud is down).
        [Fact]
        public async Task Settings_hub_receives_the_cloud_ping()
        {
            var received = new TaskCompletionSource<bool>();
            var hub = new HubConnectionBuilder().WithUrl(service.Address + "api/setting-updates").Build();
            hub.On<bool>("HasCloudApiConnection", connected => received.TrySetResult(connected));
            await hub.StartAsync();
            // WhenAny returns the received task only if the push arrived within 15 seconds; on a
            // timeout it returns the delay task and Assert.Same fails.
            Assert.Same(received.Task, await Task.WhenAny(received.Task, Task.Delay(15000)));
            // False because Fakes.PingCloudApi always answers false.
            Assert.False(received.Task.Result);
            await hub.DisposeAsync();
        }
    }
}
