/*
 * Implements the DMS repositories, the cloud and login API clients and the unit service on one
 * object, all answered from public fields that each test sets before it starts the export.
 * Database reads build jobs, units, channels and rows from Job, Job2, Units and RowCount. Cloud
 * calls answer from CloudJob, the jobs that CreateJob stored, CloudCursor and the event and
 * property lists. Calls that matter for ordering append a short text to Log, and accepted data
 * posts append their row ids to Sent. The failure counters and PostStatus let a test make chosen
 * calls fail; counters use Interlocked and the logs are concurrent queues because the export may
 * call in from several tasks.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using dmsCloudService.ApiClient;
using dmsCloudService.ApiClient.Responses;
using dmsCloudService.Common.Enums;
using dmsCloudService.DbLayer.Entities;
using dmsCloudService.DbLayer.Repositories.Interfaces;
using dmsCloudService.Services.Interfaces;
using dmsCloudService.Services.Requests;
using dmsCloudService.Services.Settings;

namespace dmsCloudService.Tests
{
    // The DMS database and the outside cloud and login APIs, in memory; every call is logged in order.
    public class Fakes : IJobRepository, IUnitRepository, IChannelRepository, IChannelDataRepository, IEventRepository,
        IJobPropertyRepository, IDmsCloudApiClient, IAuthApiClient, IUnitService
    {
        /// <summary>
        /// Fixed base time: the row with id n carries T0 plus n seconds.
        /// </summary>
        public static readonly DateTime T0 = new DateTime(2026, 1, 1);
        /// <summary>
        /// Job has a stop time, so it is not live until a test sets StopDateTime to null.
        /// </summary>
        public Job Job = new Job { Identifier = "J1", Name = "Job 1", StartDateTime = T0, StopDateTime = T0.AddDays(1) };
        public Job Job2;
        /// <summary>
        /// Maps each unit connection to its channel names. Every job reads the same map, so a
        /// channel added here appears in all jobs.
        /// </summary>
        public Dictionary<string, string[]> Units = new Dictionary<string, string[]> { ["U1"] = new[] { "A", "B" }, ["U2"] = new[] { "C" } };
        /// <summary>
        /// Row count per unit; the rows have ids 1 to n.
        /// </summary>
        public Dictionary<string, int> RowCount = new Dictionary<string, int> { ["U1"] = 3, ["U2"] = 2 };
        /// <summary>
        /// When set, it is returned for every cloud job lookup and takes precedence over the jobs
        /// that CreateJob stored.
        /// </summary>
        public CloudJobResponse CloudJob;
        public EventWithDateTimeFormatApiResponse CloudEvents;
        public JobPropertiesWithDateTimeFormatApiResponse CloudProperties;
        public List<Event> Events = new List<Event>();
        public List<JobProperty> Properties = new List<JobProperty>();
        /// <summary>
        /// Countdown of calls that should fail. Each call decrements first and throws while the
        /// result is still 0 or more, so 1 fails the first call and lets every later one through.
        /// </summary>
        public int FailingAddChannels, FailingEventPosts;
        /// <summary>
        /// Cloud jobs made by CreateJob, keyed by job identifier, so a later cloud lookup finds
        /// them.
        /// </summary>
        private readonly ConcurrentDictionary<string, CloudJobResponse> created = new ConcurrentDictionary<string, CloudJobResponse>();
        /// <summary>
        /// Returned as the unit's LastProcessed by the cursor lookup.
        /// </summary>
        public string CloudCursor;
        /// <summary>
        /// Maps the 1-based number of the data post to the status it gets; for example, n =&gt; n
        /// == 2 ? 413 : 200 fails only the second post.
        /// </summary>
        public Func<int, HttpStatusCode> PostStatus = n => HttpStatusCode.OK;
        public ConcurrentQueue<string> Log = new ConcurrentQueue<string>();
        public ConcurrentQueue<int> Sent = new ConcurrentQueue<int>();
        private int posts;

        /// <summary>
        /// The cursor text used for rows and cloud cursors: T0 plus id seconds, to the millisecond.
        /// Cursor(3) is the time of row 3.
        /// </summary>
        public static string Cursor(int id) => T0.AddSeconds(id).ToString("yyyy-MM-dd HH:mm:ss.fff");

        private static Task<T> R<T>(T value) => Task.FromResult(value);

        /// <summary>
        /// Returns Job or Job2 by identifier, and null for any other identifier.
        /// </summary>
        Task<Job> IJobRepository.GetJobByIdentifier(string identifier) => R(identifier == Job.Identifier ? Job : identifier == Job2?.Identifier ? Job2 : null);
        public Task<IEnumerable<Job>> GetNewerJobsByIdentifier(string identifier) => R(Enumerable.Empty<Job>());
        /// <summary>
        /// Live jobs are those with no stop time.
        /// </summary>
        public Task<IEnumerable<Job>> GetLiveJobs() => R(new[] { Job, Job2 }.Where(j => j != null && j.StopDateTime == null));
        /// <summary>
        /// Only Job is listed, even when Job2 is set.
        /// </summary>
        public Task<IEnumerable<Job>> GetAllJobsDescendingOrder() => R<IEnumerable<Job>>(new[] { Job });
        public Task<IEnumerable<Job>> GetJobsByIdentifiersDescendingOrder(IEnumerable<string> identifiers) => GetAllJobsDescendingOrder();

        /// <summary>
        /// Units carry only a connection and a name taken from the Units keys.
        /// </summary>
        public Task<IEnumerable<Unit>> GetUnitsByJobIdentifier(string jobIdentifier) => R(Units.Keys.Select(u => new Unit { Connection = u, Name = u }));
        public Task<Unit> GetUnitByJobIdentifierAndConnection(string jobIdentifier, string connection) => R(new Unit { Connection = connection, Name = connection });
        /// <summary>
        /// Reads Units on every call, so a channel a test adds later shows up at the next call.
        /// </summary>
        public Task<IEnumerable<Channel>> GetUnitChannels(string jobIdentifier, string unitConnection) =>
            R<IEnumerable<Channel>>(Units[unitConnection].Select(c => new Channel { Name = c, NameUser = c }).ToList());
        public Task<Channel> GetUnitChannelByName(string jobIdentifier, string unitConnection, string name) => R(new Channel { Name = name, NameUser = name });

        public Task<IEnumerable<dynamic>> GetDataByChannelNames(string jobIdentifier, string unitConnection, IEnumerable<string> channelNames, string lastProcessed)
        {
            // A null cursor is logged as nothing after the space, giving "query U1 ".
            Log.Enqueue($"query {unitConnection} {lastProcessed}");
            // Every channel of the unit gets the same rows. Only rows strictly after the cursor
            // are returned: with 5 rows and Cursor(3), ids 4 and 5.
            var rows = Enumerable.Range(1, RowCount[unitConnection])
                .Select(id => new Dictionary<string, object> { ["ID"] = id, ["DateTime"] = T0.AddSeconds(id) })
                .Where(r => lastProcessed == null || (DateTime)r["DateTime"] > DateTime.Parse(lastProcessed));
            return R<IEnumerable<dynamic>>(rows.ToList());
        }

        /// <summary>
        /// Matches the event type by its enum name and keeps only events modified strictly after
        /// since.
        /// </summary>
        public Task<IEnumerable<Event>> GetNewerEventsByJobIdentifierAndType(string jobIdentifier, EventType eventType, DateTime since) =>
            R<IEnumerable<Event>>(Events.Where(e => e.EventType == eventType.ToString() && e.ModificationDateTimeUTC > since).ToList());
        public Task<IEnumerable<JobProperty>> GetNewerByJobIdentifier(string jobIdentifier, DateTime since) => R<IEnumerable<JobProperty>>(Properties.Where(p => p.ModificationDateTimeUTC > since).ToList());

        public string BaseUrl => "http://127.0.0.1:1/";
        /// <summary>
        /// The cloud always reports itself unreachable to a ping.
        /// </summary>
        public Task<bool> PingCloudApi() => R(false);
        /// <summary>
        /// Null for a job not yet created lets the engine create it, which is why "create J1 ..."
        /// is logged first.
        /// </summary>
        public Task<CloudJobResponse> GetJobByIdentifier(string identifier, string accessToken, IDictionary<string, string> headers) => R(CloudJob ?? (created.TryGetValue(identifier, out var job) ? job : null));
        public Task<CloudJobShortResponse> GetJobByIdentifierShort(string identifier, string accessToken, IDictionary<string, string> headers) => R<CloudJobShortResponse>(null);

        public Task<CloudJobResponse> CreateJob(Job job, IEnumerable<Unit> units, string licenseId, Guid companyId, string accessToken, IDictionary<string, string> headers)
        {
            Log.Enqueue($"create {job.Identifier} {string.Join(",", units.Select(u => u.Connection))}");
            // The job id is always 1, and unit ids follow the given order as 10, 20, 30 and so on,
            // so U1 gets 10 and U2 gets 20.
            return R(created[job.Identifier] = new CloudJobResponse { Id = 1, Identifier = job.Identifier, Name = job.Name, StartTime = job.StartDateTime, StopTime = job.StopDateTime,
                Units = units.Select((u, i) => new CloudUnitResponse { Id = 10 * (i + 1), Connection = u.Connection }).ToList() });
        }

        /// <summary>
        /// Every added unit gets id 90.
        /// </summary>
        public Task<CloudUnitResponse> AddJobUnit(int jobId, Unit unit, string accessToken, IDictionary<string, string> headers) => R(new CloudUnitResponse { Id = 90, Connection = unit.Connection });

        public Task<IList<CloudChannelResponse>> AddChannels(int unitId, IEnumerable<Channel> channels, string accessToken, IDictionary<string, string> headers)
        {
            Log.Enqueue($"channels {unitId} {string.Join(",", channels.Select(c => c.Name))}");
            // Channel ids are the unit id plus the 1-based position: unit 10 with A,B gives 11 and
            // 12, and unit 20 with C gives 21.
            return R<IList<CloudChannelResponse>>(channels.Select((c, i) => new CloudChannelResponse { Id = unitId + i + 1, Name = c.Name }).ToList());
        }

        public Task<CloudChannelResponse> AddChannel(int unitId, Channel channel, string accessToken, IDictionary<string, string> headers)
        {
            // Only this single-channel call uses FailingAddChannels; on success the new channel id
            // is the unit id plus 9.
            if (Interlocked.Decrement(ref FailingAddChannels) >= 0) throw new HttpRequestException("cloud unreachable");
            return R(new CloudChannelResponse { Id = unitId + 9, Name = channel.Name });
        }

        public Task UpdateChannel(int channelId, Channel channel, string accessToken, IDictionary<string, string> headers) => Task.CompletedTask;
        public Task UpdateJobById(int jobId, DateTime? startTime, DateTime? stopTime, string name, string accessToken, IDictionary<string, string> headers, bool requiresSpecialPrivileges) => Task.CompletedTask;

        public Task<CloudUnitResponse> GetUnitByJobUnitAndChannelIds(int unitId, int channelId, string accessToken, IDictionary<string, string> headers)
        {
            // Logs the unit and channel ids so tests can check which channel's cursor was read.
            Log.Enqueue($"cursor {unitId} {channelId}");
            return R(new CloudUnitResponse { Id = unitId, LastProcessed = CloudCursor });
        }

        public Task<(HttpStatusCode, ApiResponseItem<string>)> PostDynamicChannelData(Job job, IEnumerable<ExportChannelRequestApi> channels, IEnumerable<dynamic> rows, string accessToken, IDictionary<string, string> headers)
        {
            // Each row is a dictionary from GetDataByChannelNames, and ID gives its row number.
            var ids = rows.Cast<IDictionary<string, object>>().Select(r => (int)r["ID"]).ToList();
            // The post number rises before PostStatus sees it, so the first post is number 1,
            // refused posts included.
            var status = PostStatus(Interlocked.Increment(ref posts));
            Log.Enqueue($"post {string.Join(",", channels.Select(c => c.Name))} {ids.First()}-{ids.Last()} {(int)status}");
            // A refused post returns no item and adds nothing to Sent.
            if (status != HttpStatusCode.OK) return R<(HttpStatusCode, ApiResponseItem<string>)>((status, null));
            foreach (var id in ids) Sent.Enqueue(id);
            // The returned item is the cursor of the last row sent: posting rows 1-3 returns
            // Cursor(3).
            return R((status, new ApiResponseItem<string> { IsSuccessful = true, Item = Cursor(ids.Last()) }));
        }

        public Task DropChannelDataByChannelIds(IEnumerable<int> channelIds, string accessToken, IDictionary<string, string> headers) => Task.CompletedTask;
        /// <summary>
        /// Only this drop call is logged; DropChannelDataByChannelIds above records nothing.
        /// </summary>
        public Task DropDataByChannelIds(List<int> channelIds, string accessToken, IDictionary<string, string> headers)
        {
            Log.Enqueue($"drop {string.Join(",", channelIds)}");
            return Task.CompletedTask;
        }

        public Task NotifyRefreshItemsByJobIdentifier(string jobIdentifier, string accessToken, IDictionary<string, string> headers) => Task.CompletedTask;
        public Task<EventWithDateTimeFormatApiResponse> GetEventsByJobIdAndType(int jobId, EventType eventType, string accessToken, IDictionary<string, string> headers) => R(CloudEvents);
        public Task PostEvents(int jobId, Job job, IEnumerable<Event> events, bool requiresSpecialPrivileges, string accessToken, IDictionary<string, string> headers)
        {
            // The entry is logged before the failure check, so a failed post still appears in Log.
            Log.Enqueue($"events {string.Join(",", events.Select(e => e.Text))}");
            if (Interlocked.Decrement(ref FailingEventPosts) >= 0) throw new HttpRequestException("cloud unreachable");
            return Task.CompletedTask;
        }

        public Task<JobPropertiesWithDateTimeFormatApiResponse> GetJobPropertiesByJobId(int jobId, string accessToken, IDictionary<string, string> headers) => R(CloudProperties);
        public Task PostJobProperties(int jobId, Job job, IEnumerable<JobProperty> jobProperties, bool requiresSpecialPrivileges, string accessToken, IDictionary<string, string> headers)
        {
            Log.Enqueue($"properties {string.Join(",", jobProperties.Select(p => p.Name))}");
            return Task.CompletedTask;
        }

        public Task<DatabaseInfoResponse> GetDatabaseInfo(string accessToken, IDictionary<string, string> headers) =>
            R(new DatabaseInfoResponse { SizeMb = 512, SizeGb = 0.5, LimitGb = 10, LimitUsedPct = 5 });

        public Task UploadLicenseFile(string email, byte[] licenseFile) => Task.CompletedTask;
        public Task<ApiResponseItem<Guid>> GetCompanyIdIfRootUserActivated(string email) => R(new ApiResponseItem<Guid> { IsSuccessful = true, Item = Guid.NewGuid() });
        public Task<ApiResponseItem<string>> GetAccessTokenByClientCredentials() => R(new ApiResponseItem<string> { IsSuccessful = true, Item = "token" });
        public Task<ApiResponseItem<OneJobPasswordResponse>> CreateOneJobPassword(int cloudJobId, Guid companyId) =>
            R(new ApiResponseItem<OneJobPasswordResponse> { IsSuccessful = true, Item = new OneJobPasswordResponse { Password = "pw" } });
        public Task<string> GetOneJobPasswordByJobId(int cloudJobId, IDictionary<string, string> headers) => R("");

        public Task<IEnumerable<UnitSetting>> GetDmsUnitSettings() => R(Enumerable.Empty<UnitSetting>());

        /// <summary>
        /// Every interface this class implements, found by reflection.
        /// </summary>
        public static readonly Type[] Interfaces = typeof(Fakes).GetInterfaces();
    }
}
