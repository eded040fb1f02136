using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using dmsCloudService.ApiClient.Responses;
using dmsCloudService.Common.Enums;
using dmsCloudService.DbLayer.Entities;
using dmsCloudService.Services.Requests;
using Newtonsoft.Json;

namespace dmsCloudService.ApiClient
{
    /// <summary>
    /// Client of the cloud API. The paths are chosen here (plain REST; nothing in the code base fixes them):
    /// GET api/home; GET api/jobs/by-identifier/{id}[/short]; POST api/jobs; PUT api/jobs/{id};
    /// POST api/jobs/{id}/units; POST api/units/{id}/channels[/single]; PUT api/channels/{id};
    /// GET api/units/{u}/channels/{c}; POST api/jobs/by-identifier/{id}/data; POST api/channels/drop-data, api/channels/drop;
    /// POST api/jobs/by-identifier/{id}/refresh; GET/POST api/jobs/{id}/events[?type=]; GET/POST api/jobs/{id}/properties;
    /// GET api/system/database.
    /// </summary>
    public class DmsCloudApiClient : HttpApiClient, IDmsCloudApiClient
    {
        public DmsCloudApiClient(Uri cloudUrl) : base(cloudUrl)
        {
        }

        public string BaseUrl => client.BaseAddress?.ToString();

        public async Task<bool> PingCloudApi()
        {
            try
            {
                return (await Send(HttpMethod.Get, "api/home")).IsSuccessStatusCode;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public Task<CloudJobResponse> GetJobByIdentifier(string identifier, string accessToken, IDictionary<string, string> headers) =>
            Call<CloudJobResponse>(HttpMethod.Get, $"api/jobs/by-identifier/{Uri.EscapeDataString(identifier)}", null, accessToken, headers);

        // An unreachable cloud gives null, as an unknown job (404) does.
        public async Task<CloudJobShortResponse> GetJobByIdentifierShort(string identifier, string accessToken, IDictionary<string, string> headers)
        {
            try
            {
                return await Call<CloudJobShortResponse>(HttpMethod.Get, $"api/jobs/by-identifier/{Uri.EscapeDataString(identifier)}/short", null, accessToken, headers);
            }
            catch (Exception ex) when (ex is HttpRequestException { StatusCode: null } || ex is TaskCanceledException)
            {
                return null;
            }
        }

        public Task<CloudJobResponse> CreateJob(Job job, IEnumerable<Unit> units, string licenseId, Guid companyId, string accessToken, IDictionary<string, string> headers) =>
            Call<CloudJobResponse>(HttpMethod.Post, "api/jobs", new { job.Identifier, job.Name, StartTime = job.StartDateTime, StopTime = job.StopDateTime, job.IsLive, Units = units, LicenseId = licenseId, CompanyId = companyId }, accessToken, headers);

        public Task<CloudUnitResponse> AddJobUnit(int jobId, Unit unit, string accessToken, IDictionary<string, string> headers) =>
            Call<CloudUnitResponse>(HttpMethod.Post, $"api/jobs/{jobId}/units", unit, accessToken, headers);

        public Task<IList<CloudChannelResponse>> AddChannels(int unitId, IEnumerable<Channel> channels, string accessToken, IDictionary<string, string> headers) =>
            Call<IList<CloudChannelResponse>>(HttpMethod.Post, $"api/units/{unitId}/channels", channels, accessToken, headers);

        public Task<CloudChannelResponse> AddChannel(int unitId, Channel channel, string accessToken, IDictionary<string, string> headers) =>
            Call<CloudChannelResponse>(HttpMethod.Post, $"api/units/{unitId}/channels/single", channel, accessToken, headers);

        public Task UpdateChannel(int channelId, Channel channel, string accessToken, IDictionary<string, string> headers) =>
            Call(HttpMethod.Put, $"api/channels/{channelId}", channel, accessToken, headers);

        public Task UpdateJobById(int jobId, DateTime? startTime, DateTime? stopTime, string name, string accessToken, IDictionary<string, string> headers, bool requiresSpecialPrivileges) =>
            Call(HttpMethod.Put, $"api/jobs/{jobId}", new { StartTime = startTime, StopTime = stopTime, Name = name, RequiresSpecialPrivileges = requiresSpecialPrivileges }, accessToken, headers);

        public Task<CloudUnitResponse> GetUnitByJobUnitAndChannelIds(int unitId, int channelId, string accessToken, IDictionary<string, string> headers) =>
            Call<CloudUnitResponse>(HttpMethod.Get, $"api/units/{unitId}/channels/{channelId}", null, accessToken, headers);

        // The status goes back to the caller; the body ({isSuccessful, message, item = new cursor}) when it is JSON.
        public async Task<(HttpStatusCode, ApiResponseItem<string>)> PostDynamicChannelData(Job job, IEnumerable<ExportChannelRequestApi> channels, IEnumerable<dynamic> rows, string accessToken, IDictionary<string, string> headers)
        {
            var response = await Send(HttpMethod.Post, $"api/jobs/by-identifier/{Uri.EscapeDataString(job.Identifier)}/data",
                new { Channels = channels, Rows = rows.ToList() }, accessToken, headers);
            ApiResponseItem<string> item = null;
            try
            {
                item = JsonConvert.DeserializeObject<ApiResponseItem<string>>(await response.Content.ReadAsStringAsync());
            }
            catch (JsonException)
            {
            }
            return (response.StatusCode, item);
        }

        public Task DropChannelDataByChannelIds(IEnumerable<int> channelIds, string accessToken, IDictionary<string, string> headers) =>
            Call(HttpMethod.Post, "api/channels/drop-data", channelIds, accessToken, headers);

        public Task DropDataByChannelIds(List<int> channelIds, string accessToken, IDictionary<string, string> headers) =>
            Call(HttpMethod.Post, "api/channels/drop", channelIds, accessToken, headers);

        public Task NotifyRefreshItemsByJobIdentifier(string jobIdentifier, string accessToken, IDictionary<string, string> headers) =>
            Call(HttpMethod.Post, $"api/jobs/by-identifier/{Uri.EscapeDataString(jobIdentifier)}/refresh", null, accessToken, headers);

        // An empty list reads as null: the caller then starts from the beginning.
        public async Task<EventWithDateTimeFormatApiResponse> GetEventsByJobIdAndType(int jobId, EventType eventType, string accessToken, IDictionary<string, string> headers)
        {
            var response = await Call<EventWithDateTimeFormatApiResponse>(HttpMethod.Get, $"api/jobs/{jobId}/events?type={eventType}", null, accessToken, headers);
            return response?.Events?.Any() == true ? response : null;
        }

        public Task PostEvents(int jobId, Job job, IEnumerable<Event> events, bool requiresSpecialPrivileges, string accessToken, IDictionary<string, string> headers) =>
            Call(HttpMethod.Post, $"api/jobs/{jobId}/events", new { job.Identifier, Events = events, RequiresSpecialPrivileges = requiresSpecialPrivileges }, accessToken, headers);

        public async Task<JobPropertiesWithDateTimeFormatApiResponse> GetJobPropertiesByJobId(int jobId, string accessToken, IDictionary<string, string> headers)
        {
            var response = await Call<JobPropertiesWithDateTimeFormatApiResponse>(HttpMethod.Get, $"api/jobs/{jobId}/properties", null, accessToken, headers);
            return response?.JobProperties?.Any() == true ? response : null;
        }

        public Task PostJobProperties(int jobId, Job job, IEnumerable<JobProperty> jobProperties, bool requiresSpecialPrivileges, string accessToken, IDictionary<string, string> headers) =>
            Call(HttpMethod.Post, $"api/jobs/{jobId}/properties", new { job.Identifier, JobProperties = jobProperties, RequiresSpecialPrivileges = requiresSpecialPrivileges }, accessToken, headers);

        public Task<DatabaseInfoResponse> GetDatabaseInfo(string accessToken, IDictionary<string, string> headers) =>
            Call<DatabaseInfoResponse>(HttpMethod.Get, "api/system/database", null, accessToken, headers);
    }
}
