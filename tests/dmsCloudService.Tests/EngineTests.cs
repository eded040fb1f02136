/*
 * Runs DataExportService directly, without the web host, using one Fakes instance as every
 * repository and cloud client. The ExportMonitor marks the Events and Job Properties units as
 * None. Each test tunes Fakes, calls Export and waits on a condition. It then compares positions
 * of entries in Fakes.Log to check what reached the cloud and in which order. By default, unit U1
 * has channels A and B with three rows, and U2 has channel C with two rows.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using AutoMapper;
using dmsCloudService.ApiClient.Responses;
using dmsCloudService.Caches;
using dmsCloudService.Common.Providers;
using dmsCloudService.Mapping;
using dmsCloudService.Services;
using dmsCloudService.Services.Monitors;
using dmsCloudService.Services.Settings;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace dmsCloudService.Tests
{
    // The export engine behind the licence check: DataExportService with Fakes as database and cloud.
    public class EngineTests
    {
        private readonly Fakes f = new Fakes();
        private readonly ExportMonitor monitor = new ExportMonitor
        {
            ExportSettings = new ExportSettings { Units = { new ExportUnitSettings { Connection = "Events", None = true }, new ExportUnitSettings { Connection = "Job Properties", None = true } } }
        };

        /// <summary>
        /// Wires the channel and export services from the same Fakes and mapper. StartExport
        /// registers J1 with the monitor before ExportJobChannelData runs, so monitor.Jobs["J1"]
        /// exists when the tests' Until conditions read it.
        /// </summary>
        private async Task Export()
        {
            var mapper = new MapperConfiguration(c => c.AddProfile<MappingProfile>()).CreateMapper();
            var channelService = new ChannelService(f, f, monitor, mapper);
            var service = new DataExportService(NullLogger<DataExportService>.Instance, f, f, f, f, f, f, f, f, monitor,
                new UnitsCache(f, monitor), channelService, null, mapper);
            var channels = await channelService.GetExportChannelsByJobIdentifiers(new[] { "J1" });
            monitor.StartExport(Guid.NewGuid(), new[] { "J1" }, channels);
            await service.ExportJobChannelData(channels, "L1", Guid.NewGuid());
        }

        /// <summary>
        /// Polls every 100 ms until the condition holds or the limit passes. It then asserts once
        /// more, so a timeout fails the test rather than returning quietly.
        /// </summary>
        private static async Task Until(Func<bool> condition, int seconds = 25)
        {
            var watch = Stopwatch.StartNew();
            while (!condition() && watch.Elapsed.TotalSeconds < seconds) await Task.Delay(100);
            Assert.True(condition());
        }

        /// <summary>
        /// Index of an exact entry in a snapshot of the log, or -1 when the entry is absent.
        /// </summary>
        private int At(string entry) => f.Log.ToList().IndexOf(entry);

        [Fact]
        public async Task Units_channels_and_data_reach_the_cloud_in_order()
        {
            await Export();
            await Until(() => monitor.Jobs["J1"].IsCompleted);
            // CreateJob logs first and numbers the units 10 and 20, so channels follow for unit 10
            // (A,B) and then unit 20 (C). The first U1 query has a trailing space because its
            // cursor is null.
            Assert.True(At("create J1 U1,U2") == 0);
            Assert.True(At("channels 10 A,B") > 0 && At("channels 20 C") > At("channels 10 A,B"));
            Assert.True(At("post A,B 1-3 200") > At("query U1 "));
            Assert.True(At("post C 1-2 200") > At("channels 20 C"));
            Assert.True(monitor.CompletedJobs.ContainsKey("J1"));
            // Rows 1 to 3 carry T0 plus 1 to 3 seconds. The cloud answered the A,B post with
            // Cursor(3), which became U1's LastProcessed.
            Assert.Equal(Fakes.T0.AddSeconds(3), monitor.Jobs["J1"].Units["U1"].LastProcessed);
        }

        [Fact]
        public async Task Too_large_halves_the_block_and_keeps_its_place()
        {
            f.Units = new Dictionary<string, string[]> { ["U1"] = new[] { "A" } };
            f.RowCount["U1"] = 15000;
            f.PostStatus = n => n == 2 ? HttpStatusCode.RequestEntityTooLarge : HttpStatusCode.OK;
            await Export();
            await Until(() => monitor.Jobs["J1"].IsCompleted);
            // A refused post records nothing in Sent. So Sent being exactly 1 to 15000 in order
            // shows rows 10001 to 15000 were resent once after the 413, with none skipped or
            // doubled.
            Assert.True(At("post A 10001-15000 200") > At("post A 10001-15000 413"));
            Assert.Equal(Enumerable.Range(1, 15000), f.Sent);
        }

        [Fact]
        public async Task Unprocessable_resumes_from_the_cloud_cursor()
        {
            f.Job.StopDateTime = null;
            // B, first in the unit, is already in the cloud: only A's block meets the 422 and reads A's cursor.
            f.Units = new Dictionary<string, string[]> { ["U1"] = new[] { "B", "A" } };
            f.RowCount["U1"] = 5;
            // The cloud already holds unit 10. Channel B is at Cursor(5), with all rows sent;
            // channel A is at Cursor(1). So the first query asks for rows after second 1, and the
            // first post, A 2-5, is answered 422.
            f.CloudJob = new CloudJobResponse { Id = 1, Identifier = "J1", Units = { new CloudUnitResponse { Id = 10, Connection = "U1", Channels = {
                new CloudChannelResponse { Id = 12, Name = "B", LastProcessed = Fakes.Cursor(5) }, new CloudChannelResponse { Id = 11, Name = "A", LastProcessed = Fakes.Cursor(1) } } } } };
            // After the 422 the engine asks for the channel cursor, and the test expects its next
            // query at Cursor(3). So the cloud value is T0 plus 3 seconds less the offset
            // DateTimeProvider reports for T0.
            f.CloudCursor = (Fakes.T0.AddSeconds(3) - DateTimeProvider.GetOffset(Fakes.T0)).ToString("yyyy-MM-dd HH:mm:ss.fff");
            f.PostStatus = n => n == 1 ? HttpStatusCode.UnprocessableEntity : HttpStatusCode.OK;
            await Export();
            await Until(() => f.Sent.Count == 2);
            // The job is live, so without Cancel the engine would keep polling after rows 4 and 5
            // arrive.
            monitor.Cancel("J1");
            Assert.True(At("post A 2-5 422") > At("query U1 " + Fakes.Cursor(1)));
            Assert.True(At("cursor 10 11") > At("post A 2-5 422"));
            Assert.True(At("post A 4-5 200") > At("query U1 " + Fakes.Cursor(3)));
            Assert.Equal(new[] { 4, 5 }, f.Sent);
        }

        [Fact]
        public async Task Cancel_stops_the_export()
        {
            f.Job.StopDateTime = null;
            await Export();
            // Five rows: three from U1 and two from U2.
            await Until(() => f.Sent.Count == 5);
            Assert.True(monitor.IsJobStarted("J1"));
            monitor.Cancel("J1");
            // The first pause lets calls already in flight finish; after that the log must not
            // grow during the next 2.5 seconds.
            await Task.Delay(1500);
            var calls = f.Log.Count;
            await Task.Delay(2500);
            Assert.Equal(calls, f.Log.Count);
            Assert.False(monitor.IsJobStarted("J1"));
        }
    }
}
