/*
 * Declares the two outside HTTP services the program talks to. The cloud API stores jobs, units,
 * channels, channel data, events and job properties. The login API handles licences, company
 * activation, access tokens and one-job passwords. Every cloud call takes a bearer token and extra
 * headers from its caller, while most login calls take none, because the login client is given its
 * own client id and secret when it is registered.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using dmsCloudService.ApiClient.Responses;
using dmsCloudService.Common.Enums;
using dmsCloudService.DbLayer.Entities;
using dmsCloudService.Services.Requests;

namespace dmsCloudService.ApiClient
{
    // The outside cloud API (DmsCloudApi:CloudUrl).
    public interface IDmsCloudApiClient
    {
        string BaseUrl { get; }
        Task<bool> PingCloudApi();
        Task<CloudJobResponse> GetJobByIdentifier(string identifier, string accessToken, IDictionary<string, string> headers);
        Task<CloudJobShortResponse> GetJobByIdentifierShort(string identifier, string accessToken, IDictionary<string, string> headers);
        /// <summary>
        /// The response carries the cloud's integer ids for the job, its units and its channels.
        /// The Add, Update and Get methods below take these ids instead of local identifiers or
        /// connections.
        /// </summary>
        Task<CloudJobResponse> CreateJob(Job job, IEnumerable<Unit> units, string licenseId, Guid companyId, string accessToken, IDictionary<string, string> headers);
        Task<CloudUnitResponse> AddJobUnit(int jobId, Unit unit, string accessToken, IDictionary<string, string> headers);
        Task<IList<CloudChannelResponse>> AddChannels(int unitId, IEnumerable<Channel> channels, string accessToken, IDictionary<string, string> headers);
        Task<CloudChannelResponse> AddChannel(int unitId, Channel channel, string accessToken, IDictionary<string, string> headers);
        Task UpdateChannel(int channelId, Channel channel, string accessToken, IDictionary<string, string> headers);
        Task UpdateJobById(int jobId, DateTime? startTime, DateTime? stopTime, string name, string accessToken, IDictionary<string, string> headers, bool requiresSpecialPrivileges);
        Task<CloudUnitResponse> GetUnitByJobUnitAndChannelIds(int unitId, int channelId, string accessToken, IDictionary<string, string> headers);
        /// <summary>
        /// Returns the status code together with the parsed body, so a caller can tell outcomes
        /// apart by status and not only by the body.
        /// </summary>
        Task<(HttpStatusCode, ApiResponseItem<string>)> PostDynamicChannelData(Job job, IEnumerable<ExportChannelRequestApi> channels, IEnumerable<dynamic> rows, string accessToken, IDictionary<string, string> headers);
        Task DropChannelDataByChannelIds(IEnumerable<int> channelIds, string accessToken, IDictionary<string, string> headers);
        Task DropDataByChannelIds(List<int> channelIds, string accessToken, IDictionary<string, string> headers);
        Task NotifyRefreshItemsByJobIdentifier(string jobIdentifier, string accessToken, IDictionary<string, string> headers);
        Task<EventWithDateTimeFormatApiResponse> GetEventsByJobIdAndType(int jobId, EventType eventType, string accessToken, IDictionary<string, string> headers);
        Task PostEvents(int jobId, Job job, IEnumerable<Event> events, bool requiresSpecialPrivileges, string accessToken, IDictionary<string, string> headers);
        Task<JobPropertiesWithDateTimeFormatApiResponse> GetJobPropertiesByJobId(int jobId, string accessToken, IDictionary<string, string> headers);
        Task PostJobProperties(int jobId, Job job, IEnumerable<JobProperty> jobProperties, bool requiresSpecialPrivileges, string accessToken, IDictionary<string, string> headers);
        Task<DatabaseInfoResponse> GetDatabaseInfo(string accessToken, IDictionary<string, string> headers);
    }

    // The outside login API (DmsAuthApi:BaseUrl).
    public interface IAuthApiClient
    {
        Task UploadLicenseFile(string email, byte[] licenseFile);
        Task<ApiResponseItem<Guid>> GetCompanyIdIfRootUserActivated(string email);
        /// <summary>
        /// Takes no arguments, because the client id and secret are given to AuthApiClient when it
        /// is registered.
        /// </summary>
        Task<ApiResponseItem<string>> GetAccessTokenByClientCredentials();
        Task<ApiResponseItem<OneJobPasswordResponse>> CreateOneJobPassword(int cloudJobId, Guid companyId);
        /// <summary>
        /// Unlike the other login calls, this one takes extra headers from its caller.
        /// </summary>
        Task<string> GetOneJobPasswordByJobId(int cloudJobId, IDictionary<string, string> headers);
    }
}
