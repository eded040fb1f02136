/*
 * Each test starts a FakeService on loopback and scripts its answers per "METHOD path". It then
 * calls CloudExport, which wraps a DorveRix client, or calls DorveRix directly, blocking on
 * .Result or .Wait. The checks cover what comes back and, through service.Requests, what was sent.
 * Requests the script does not name get a 404 with an empty body, and the refusal and no-service
 * cases rely on that.
 */
using System;
using System.Linq;
using CloudServiceClient.Enums;
using Xunit;

namespace CloudServiceClient.Tests
{
    /// <summary>CloudServiceClient's calls as DMS makes them (CloudExport over DorveRix), against a service on 127.0.0.1.</summary>
    public class CloudExportTests
    {
        private const string Job = "20240101_120000";
        /// <summary>
        /// A status body in which Job is still exporting, with its password fields and two units
        /// last processed 30 s and 60 s after 12:00. ExportId is a new Guid on each run.
        /// </summary>
        private static readonly string Exporting = "{\"ExportId\":\"" + Guid.NewGuid() + "\",\"Jobs\":{\"" + Job + "\":{\"OneJobPassword\":\"pw\",\"OneJobPasswordLink\":\"link\",\"HasErrors\":false,\"IsCompleted\":false,"
            + "\"Units\":{\"u1\":{\"LastProcessed\":\"2024-01-01T12:00:30\"},\"u2\":{\"LastProcessed\":\"2024-01-01T12:01:00\"}}}}}";

        [Fact]
        public void StartExport_PostsTheJobAndReturnsItsPassword()
        {
            using (var service = new FakeService())
            {
                // An empty status object means no export is running for Job, so StartExportAsync
                // goes on to post the start request.
                service.Answers["GET /api/export/status"] = (200, "{}");
                service.Answers["POST /api/export/start"] = (200, Exporting);
                var response = new CloudExport(new DorveRix(service.BaseAddress)).StartExportAsync(Job).Result;

                Assert.Equal(ExportStates.Exporting, response.ExportState);
                Assert.Equal("pw", response.OneJobPassword);
                Assert.Equal("link", response.OneJobPasswordLink);
                // Each recorded entry holds the method, path and raw body, so this pins the exact
                // JSON sent: one job identifier in a JobIdentifiers array.
                Assert.Contains("POST /api/export/start {\"JobIdentifiers\":[\"" + Job + "\"]}", service.Requests);
            }
        }

        [Fact]
        public void StartExport_RefusedOrAlreadyRunning()
        {
            using (var service = new FakeService())
            {
                service.Answers["GET /api/export/status"] = (200, "{}");
                // A 400 answer in the service's error shape becomes an Error state whose Errors
                // are the Messages list.
                service.Answers["POST /api/export/start"] = (400, "{\"Type\":\"Error\",\"Header\":\"Export can not be started\",\"Messages\":[\"licence\"]}");
                var export = new CloudExport(new DorveRix(service.BaseAddress));
                var refused = export.StartExportAsync(Job).Result;
                Assert.Equal(ExportStates.Error, refused.ExportState);
                Assert.Equal(new[] { "licence" }, refused.Errors);

                // Once status reports Job as exporting, a second start returns Exporting from the
                // status alone. The Assert.Single below proves that no second POST was made.
                service.Answers["GET /api/export/status"] = (200, Exporting);
                var running = export.StartExportAsync(Job).Result;
                Assert.Equal(ExportStates.Exporting, running.ExportState);
                Assert.Single(service.Requests, r => r.StartsWith("POST /api/export/start"));
            }
        }

        [Fact]
        public void ExportState_ProgressCompletionAndErrors()
        {
            using (var service = new FakeService())
            {
                var export = new CloudExport(new DorveRix(service.BaseAddress));
                var start = new DateTime(2024, 1, 1, 12, 0, 0);
                service.Answers["GET /api/export/status"] = (200, Exporting);
                // The window runs 60 s from start. u1's last time (30 s in) is 50% of it and u2's
                // (60 s in) is 100%, and the asserted 75 is the mean of the two.
                var state = export.GetExportState(Job, start, start.AddSeconds(60), start.AddSeconds(60), start.AddSeconds(61)).Result;
                Assert.Equal(ExportStates.Exporting, state.ExportState);
                Assert.Equal(75.0, state.Progress);

                // Setting HasErrors makes GetExportState also fetch /api/export/errors. Only the
                // first entry's messages, joined by a newline, are expected as the single error;
                // the second entry's "c" does not appear.
                service.Answers["GET /api/export/status"] = (200, Exporting.Replace("\"HasErrors\":false", "\"HasErrors\":true"));
                service.Answers["GET /api/export/errors"] = (200, "{\"" + Job + "\":[{\"Messages\":[\"a\",\"b\"]},{\"Messages\":[\"c\"]}]}");
                Assert.Equal("a\nb", export.GetExportState(Job).Result.Errors.Single());

                // With no status for Job, the state comes from the job's own with-statuses record,
                // and IsCompleted true there gives Completed.
                service.Answers["GET /api/export/status"] = (200, "{}");
                service.Answers["GET /api/jobs/" + Job + "/with-statuses"] = (200, "{\"Identifier\":\"" + Job + "\",\"IsCompleted\":true}");
                Assert.Equal(ExportStates.Completed, export.GetExportState(Job).Result.ExportState);
            }
        }

        [Fact]
        public void JobsDatabaseInfoAndCancel()
        {
            using (var service = new FakeService())
            {
                service.Answers["GET /api/jobs/with-statuses"] = (200, "[{\"Identifier\":\"" + Job + "\",\"Name\":\"Frac\",\"IsLive\":true}]");
                service.Answers["GET /api/system/database"] = (200, "{\"SizeMb\":512,\"SizeGb\":0.5,\"LimitGb\":10,\"LimitUsedPct\":5}");
                // An empty 200 body is enough for Cancel; the test checks only that the
                // job-specific cancel path was posted.
                service.Answers["POST /api/export/cancel/by-job-identifier/" + Job] = (200, "");
                var export = new CloudExport(new DorveRix(service.BaseAddress));

                var job = export.GetJobsWithStatuses().Result.Single();
                Assert.Equal("Frac", job.Name);
                Assert.True(job.IsLive);
                Assert.Equal(10, export.GetDatabaseInfo().Result.LimitGb);
                export.Cancel(Job).Wait();
                Assert.Contains("POST /api/export/cancel/by-job-identifier/" + Job, service.Requests);
            }
        }

        [Fact]
        public void CancelExport_ReadsSuccessAndBuildsItsOwnError()
        {
            using (var service = new FakeService())
            {
                var client = new DorveRix(service.BaseAddress);
                // A 200 whose ExportId is null still counts as success. The 404 that follows has
                // an empty body, so the asserted message is one the client builds itself.
                service.Answers["POST /api/export/cancel"] = (200, "{\"ExportId\":null}");
                Assert.True(client.CancelExport().Result.IsSuccessful);
                service.Answers["POST /api/export/cancel"] = (404, "");
                var refused = client.CancelExport().Result;
                Assert.False(refused.IsSuccessful);
                Assert.Equal("There is no active exports", refused.ErrorResponse.ErrorMessage);
            }
        }

        [Fact]
        public void NoService_CallersGetNull()
        {
            string address;
            // Disposing at once closes the listener, so nothing answers at this address. The
            // client then yields null for the queries and an Error state for the start, instead of
            // throwing.
            using (var service = new FakeService()) address = service.BaseAddress;
            var export = new CloudExport(new DorveRix(address));
            Assert.Null(export.GetJobsWithStatuses().Result);
            Assert.Null(export.GetDatabaseInfo().Result);
            Assert.Equal(ExportStates.Error, export.StartExportAsync(Job).Result.ExportState);
        }
    }
}
