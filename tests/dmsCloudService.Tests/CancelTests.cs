/*
 * Drives a cancel end to end over HTTP. The fixture's monitor is given a licence and company
 * directly, and the Fakes job is made live. The client then starts an export and waits for the
 * first row to reach the cloud. It confirms the job is still exporting, cancels it, and sees the
 * state turn to Error.
 */
using System;
using System.Threading.Tasks;
using CloudServiceClient;
using CloudServiceClient.Enums;
using dmsCloudService.Services.Monitors;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace dmsCloudService.Tests
{
    // DMS's client cancels a running export (licence and company taken as set up); the job no longer counts as exporting.
    public class CancelTests : IClassFixture<KestrelFixture>
    {
        private readonly KestrelFixture service;

        public CancelTests(KestrelFixture service) => this.service = service;

        [Fact]
        public async Task Cancelled_job_no_longer_counts_as_exporting()
        {
            var monitor = service.Host.Services.GetRequiredService<ExportMonitor>();
            monitor.LicenseId = "L1";
            monitor.CompanyId = Guid.NewGuid();
            service.Fakes.Job.StopDateTime = null;
            var export = new CloudExport(new DorveRix(service.Address));
            Assert.Equal(ExportStates.Exporting, (await export.StartExportAsync("J1")).ExportState);
            // Polls up to 100 times at 100 ms, about ten seconds, until a row has been posted, so
            // that Cancel hits a running export.
            for (var i = 0; i < 100 && service.Fakes.Sent.IsEmpty; i++) await Task.Delay(100);
            Assert.Equal(ExportStates.Exporting, (await export.CheckIfExporting("J1")).ExportState);
            await export.Cancel("J1");
            Assert.Equal(ExportStates.Error, (await export.CheckIfExporting("J1")).ExportState);
        }
    }
}
