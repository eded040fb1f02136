/*
 * Calls the in-memory host's routes through one helper and checks how a fresh service answers with
 * Fakes behind it and no licence files. Swagger and the three SignalR hubs are up, and the
 * settings file was written. Export start is refused and export routes answer empty. Jobs come
 * from Fakes and database figures from the fake cloud client.
 */
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace dmsCloudService.Tests
{
    public class ServiceTests : IClassFixture<ServiceFixture>
    {
        private readonly ServiceFixture service;

        public ServiceTests(ServiceFixture service) => this.service = service;

        /// <summary>
        /// Sends an optional JSON body and parses the reply. An empty body, as with 204, comes back
        /// as a null token, so callers of such routes read only the status.
        /// </summary>
        private async Task<(HttpStatusCode, JToken)> Call(HttpMethod method, string path, string body = null)
        {
            var request = new HttpRequestMessage(method, path) { Content = body == null ? null : new StringContent(body, Encoding.UTF8, "application/json") };
            var response = await service.Client.SendAsync(request);
            var text = await response.Content.ReadAsStringAsync();
            return (response.StatusCode, text == "" ? null : JToken.Parse(text));
        }

        [Fact]
        public async Task Starts_with_swagger_hubs_and_settings_file()
        {
            var (status, swagger) = await Call(HttpMethod.Get, "swagger/v1/swagger.json");
            Assert.Equal(HttpStatusCode.OK, status);
            Assert.NotNull(swagger["paths"]["/api/export/start"]);
            foreach (var hub in new[] { "job-updates", "export-updates", "setting-updates" })
            {
                // A successful negotiate carrying a connectionId shows the hub is mapped at that
                // path.
                var (hubStatus, negotiate) = await Call(HttpMethod.Post, $"api/{hub}/negotiate?negotiateVersion=1");
                Assert.Equal(HttpStatusCode.OK, hubStatus);
                Assert.NotNull(negotiate["connectionId"]);
            }
            // The service writes the export settings file into the fixture's folder on start-up,
            // and its units include Job Properties.
            Assert.Contains("\"Job Properties\"", File.ReadAllText(Path.Combine(service.Dir, "exportSettings.json")));
        }

        [Fact]
        public async Task Export_start_is_refused_by_the_licence()
        {
            var (status, error) = await Call(HttpMethod.Post, "api/export/start", "{\"JobIdentifiers\":[\"J1\"]}");
            // The fixture writes no licence files, so the licence check refuses and the route
            // answers 400 with the service's error shape.
            Assert.Equal(HttpStatusCode.BadRequest, status);
            Assert.Equal("Error", (string)error["type"]);
            Assert.Equal("Export can not be started", (string)error["header"]);
        }

        [Fact]
        public async Task Export_routes_answer_without_an_export()
        {
            var (status, export) = await Call(HttpMethod.Get, "api/export/status");
            Assert.Equal(HttpStatusCode.OK, status);
            Assert.Empty(export["jobs"]);
            Assert.Equal(JTokenType.Null, export["exportId"].Type);
            Assert.Empty((await Call(HttpMethod.Get, "api/export/errors")).Item2);
            Assert.Equal(HttpStatusCode.NotFound, (await Call(HttpMethod.Post, "api/export/cancel")).Item1);
            Assert.Equal(HttpStatusCode.NotFound, (await Call(HttpMethod.Post, "api/export/cancel/by-job-identifier/J1")).Item1);
        }

        [Fact]
        public async Task Job_routes_give_jobs_with_statuses()
        {
            var (status, jobs) = await Call(HttpMethod.Get, "api/jobs/with-statuses");
            Assert.Equal(HttpStatusCode.OK, status);
            // J1 comes from Fakes.GetAllJobsDescendingOrder and is not started because no export
            // runs.
            Assert.Equal("J1", (string)jobs[0]["identifier"]);
            Assert.False((bool)jobs[0]["isStarted"]);
            var (jobStatus, job) = await Call(HttpMethod.Get, "api/jobs/J1/with-statuses");
            Assert.Equal(HttpStatusCode.OK, jobStatus);
            Assert.Equal("Job 1", (string)job["name"]);
            // Fakes knows no job but J1, and the route answers an unknown identifier with 204 No
            // Content.
            Assert.Equal(HttpStatusCode.NoContent, (await Call(HttpMethod.Get, "api/jobs/J9/with-statuses")).Item1);
        }

        [Fact]
        public async Task System_database_comes_from_the_cloud()
        {
            var (status, info) = await Call(HttpMethod.Get, "api/system/database");
            Assert.Equal(HttpStatusCode.OK, status);
            // Matches LimitGb in Fakes.GetDatabaseInfo.
            Assert.Equal(10, (int)info["limitGb"]);
        }
    }
}
