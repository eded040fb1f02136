/*
 * Runs DataExportService end to end against one Fakes object that stands in for the database, the
 * cloud API and the login API, and checks the order of the calls it records. The constructor gives
 * ChannelService and the service the same fakes and ExportMonitor. Export resolves the channels
 * through ChannelService, registers them with the monitor, and only then runs
 * ExportJobChannelData. Tests that set StopDateTime to null make the job live, so they wait with
 * Until and stop it through the monitor. Assertions compare positions in f.Log through At, or the
 * row ids collected in f.Sent.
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
using dmsCloudService.DbLayer.Entities;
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
        /// <summary>
        /// The Events and Job Properties exports start switched off (None), so only channel data
        /// runs unless a test turns them on, as the events test does.
        /// </summary>
        private readonly ExportMonitor monitor = new ExportMonitor
        {
            ExportSettings = new ExportSettings { Units = { new ExportUnitSettings { Connection = "Events", None = true }, new ExportUnitSettings { Connection = "Job Properties", None = true } } }
        };

        private readonly ChannelService channelService;
        private readonly DataExportService service;

        public EngineTests()
        {
            // Every repository, API client and unit-service argument is the same Fakes object, so
            // a cloud job stored by one call is what the next lookup returns.
            var mapper = new MapperConfiguration(c => c.AddProfile<MappingProfile>()).CreateMapper();
            channelService = new ChannelService(f, f, monitor, mapper);
            service = new DataExportService(NullLogger<DataExportService>.Instance, f, f, f, f, f, f, f, f, monitor,
                new UnitsCache(f, monitor), channelService, null, mapper);
        }

        // Exports the jobs, J1 when none is named.
        private async Task Export(params string[] jobs)
        {
            jobs = jobs.Length == 0 ? new[] { "J1" } : jobs;
            var channels = await channelService.GetExportChannelsByJobIdentifiers(jobs);
            // The monitor receives the jobs and channels before the export runs, with a fresh Guid
            // on each call.
            monitor.StartExport(Guid.NewGuid(), jobs, channels);
            await service.ExportJobChannelData(channels, "L1", Guid.NewGuid());
        }

        /// <summary>
        /// Polls every 100 ms until the condition holds or the limit passes (25 s by default), then
        /// asserts it, so a timeout fails the test instead of returning quietly.
        /// </summary>
        private static async Task Until(Func<bool> condition, int seconds = 25)
        {
            var watch = Stopwatch.StartNew();
            while (!condition() && watch.Elapsed.TotalSeconds < seconds) await Task.Delay(100);
            Assert.True(condition());
        }

        /// <summary>
        /// Gives the position of the first equal entry in a snapshot of the log, or -1 when it was
        /// never logged.
        /// </summary>
        private int At(string entry) => f.Log.ToList().IndexOf(entry);

        [Fact]
        public async Task Units_channels_and_data_reach_the_cloud_in_order()
        {
            await Export();
            await Until(() => monitor.Jobs["J1"].IsCompleted);
            // The cloud job is created first with both units, and CreateJob gives U1 id 10 and U2
            // id 20, which the channel entries then name.
            Assert.True(At("create J1 U1,U2") == 0);
            Assert.True(At("channels 10 A,B") > 0 && At("channels 20 C") > At("channels 10 A,B"));
            // "query U1 " with nothing after the space is the first query, made with no
            // last-processed value; its three rows go out as one post for A and B together.
            Assert.True(At("post A,B 1-3 200") > At("query U1 "));
            Assert.True(At("post C 1-2 200") > At("channels 20 C"));
            Assert.True(monitor.CompletedJobs.ContainsKey("J1"));
            // The last row posted for U1 has id 3, so the unit's cursor is T0 plus three seconds.
            Assert.Equal(Fakes.T0.AddSeconds(3), monitor.Jobs["J1"].Units["U1"].LastProcessed);
        }

        [Fact]
        public async Task Too_large_halves_the_block_and_keeps_its_place()
        {
            // With 15000 rows the test expects a first block of 1-10000. The second post,
            // 10001-15000, is answered 413 and must go out again from row 10001, here as one block
            // of 5000 rows.
            f.Units = new Dictionary<string, string[]> { ["U1"] = new[] { "A" } };
            f.RowCount["U1"] = 15000;
            f.PostStatus = n => n == 2 ? HttpStatusCode.RequestEntityTooLarge : HttpStatusCode.OK;
            await Export();
            await Until(() => monitor.Jobs["J1"].IsCompleted);
            Assert.True(At("post A 10001-15000 200") > At("post A 10001-15000 413"));
            // Refused posts add nothing to Sent, so this check shows every row arrived once and in
            // order.
            Assert.Equal(Enumerable.Range(1, 15000), f.Sent);
        }

        [Fact]
        public async Task Unprocessable_resumes_from_the_cloud_cursor()
        {
            f.Job.StopDateTime = null;
            // B, first in the unit, is already in the cloud: only A's block meets the 422 and reads A's cursor.
            f.Units = new Dictionary<string, string[]> { ["U1"] = new[] { "B", "A" } };
            f.RowCount["U1"] = 5;
            f.CloudJob = new CloudJobResponse { Id = 1, Identifier = "J1", Units = { new CloudUnitResponse { Id = 10, Connection = "U1", Channels = {
                new CloudChannelResponse { Id = 12, Name = "B", LastProcessed = Fakes.Cursor(5) }, new CloudChannelResponse { Id = 11, Name = "A", LastProcessed = Fakes.Cursor(1) } } } } };
            // The cloud cursor is written shifted back by DateTimeProvider's offset for T0, so
            // once the engine applies that offset it queries from Cursor(3).
            f.CloudCursor = (Fakes.T0.AddSeconds(3) - DateTimeProvider.GetOffset(Fakes.T0)).ToString("yyyy-MM-dd HH:mm:ss.fff");
            f.PostStatus = n => n == 1 ? HttpStatusCode.UnprocessableEntity : HttpStatusCode.OK;
            await Export();
            await Until(() => f.Sent.Count == 2);
            monitor.Cancel("J1");
            // A starts after its cloud cursor 1, so rows 2-5 are posted and refused with 422. The
            // engine then reads unit 10's cursor for channel 11 (A) and posts only rows 4 and 5.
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
            // The five rows are U1's three and U2's two.
            await Until(() => f.Sent.Count == 5);
            Assert.True(monitor.IsJobStarted("J1"));
            monitor.Cancel("J1");
            // The first pause lets calls already in flight finish before the log is counted; the
            // next 2.5 s must add no entries.
            await Task.Delay(1500);
            var calls = f.Log.Count;
            await Task.Delay(2500);
            Assert.Equal(calls, f.Log.Count);
            Assert.False(monitor.IsJobStarted("J1"));
        }

        [Fact]
        public async Task Each_live_job_starts_a_new_channel_once_and_again_after_a_cloud_failure()
        {
            f.Job.StopDateTime = null;
            f.Job2 = new Job { Identifier = "J2", Name = "Job 2", StartDateTime = Fakes.T0 };
            // Both jobs are live and read the same Units, and the first AddChannel call throws.
            f.FailingAddChannels = 1;
            await Export("J1", "J2");
            await Task.Delay(1000);
            // D comes to both jobs after the watchers' first pass: each job's own watcher adds it,
            // one of them again after a failed cloud call.
            f.Units["U1"] = new[] { "A", "B", "D" };
            await Until(() => f.Log.Count(e => e == "post D 1-3 200") >= 2, 35);
            await Task.Delay(3000);
            monitor.CancelAll();
            // Exactly two posts of D, counted after another 3 s, means one per job and no repeat
            // after the failed call was retried.
            Assert.Equal(2, f.Log.Count(e => e == "post D 1-3 200"));
        }

        [Fact]
        public async Task Events_and_properties_start_on_an_empty_cloud_list_and_retry_a_failed_post()
        {
            // Turns the Events and Job Properties exports on with all channels selected.
            foreach (var setting in monitor.ExportSettings.Units) { setting.None = false; setting.AllChannels.Selected = true; }
            f.CloudEvents = new EventWithDateTimeFormatApiResponse { Events = new List<ModificationDateTimeApiResponse>() };
            f.CloudProperties = new JobPropertiesWithDateTimeFormatApiResponse { JobProperties = new List<ModificationDateTimeApiResponse>() };
            f.Events.Add(new Event { EventType = "Alarm", Text = "E1", ModificationDateTimeUTC = Fakes.T0 });
            f.Properties.Add(new JobProperty { Name = "Well", ModificationDateTimeUTC = Fakes.T0 });
            // The fake returns only items modified strictly after the given time, so E1 and Well
            // at T0 are posted only if the empty cloud lists make the engine start before T0. The
            // first PostEvents logs and then throws, so a retry shows as a second "events E1"
            // entry.
            f.FailingEventPosts = 1;
            await Export();
            await Until(() => f.Log.Count(e => e == "events E1") == 2 && f.Log.Contains("properties Well"));
        }

        [Fact]
        public async Task Drop_sends_each_job_only_its_own_channels()
        {
            // Both cloud jobs hold U1's A and B; J1 exports A and J2 exports B.
            f.CloudJob = new CloudJobResponse { Id = 1, Units = { new CloudUnitResponse { Id = 10, Connection = "U1", Channels = {
                new CloudChannelResponse { Id = 11, Name = "A" }, new CloudChannelResponse { Id = 12, Name = "B" } } } } };
            // Keeps only J1's A and J2's B, so each job exports one of U1's two channels.
            var channels = (await channelService.GetExportChannelsByJobIdentifiers(new[] { "J1", "J2" }))
                .Where(c => c.UnitConnection == "U1" && c.Channel.Name == (c.JobIdentifier == "J1" ? "A" : "B")).ToList();
            monitor.StartExport(Guid.NewGuid(), new[] { "J1", "J2" }, channels);
            monitor.GenerateToken("J1");
            monitor.GenerateToken("J2");
            await service.DropExportData();
            // Sorting makes the check independent of which job drops first, and a single drop of
            // 11,12 by either job would not match.
            Assert.Equal(new[] { "drop 11", "drop 12" }, f.Log.OrderBy(e => e));
        }
    }
}
