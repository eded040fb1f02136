/*
 * Declares the service contracts the cloud export service is built from: jobs, authentication,
 * licence, DMS units, the settings file, export channels, data export and the two notification
 * services. Several of the contracts are tied together by the shown implementations.
 * JobNotificationsService subscribes to IJobService.JobsListStatusesRequested and answers each
 * raise with GetJobsWithStatuses. SettingsService implements ISettingsService over a JSON file and
 * hands what it reads to the ExportMonitor. UnitService implements IUnitService from the DMS
 * database plus the settings pseudo-units.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using dmsCloudService.ApiClient.Responses;
using dmsCloudService.Services.Monitors;
using dmsCloudService.Services.Requests;
using dmsCloudService.Services.Responses;
using dmsCloudService.Services.Settings;

namespace dmsCloudService.Services.Interfaces
{
    public interface IJobService
    {
        /// <summary>
        /// Raised with the identifiers of the jobs whose statuses a job list wants;
        /// JobNotificationsService pushes the answer to every hub client.
        /// </summary>
        event EventHandler<IEnumerable<string>> JobsListStatusesRequested;
        Task<IEnumerable<JobResponse>> GetJobs();
        /// <summary>
        /// Synchronous, so JobNotificationsService calls it directly inside its event handler
        /// without awaiting.
        /// </summary>
        IEnumerable<JobResponse> GetJobsWithStatuses(IEnumerable<string> jobIdentifiers = null);
        Task<JobResponse> GetByIdentifier(string jobIdentifier);
        Task<JobResponse> GetByIdentifierWithStatuses(string jobIdentifier);
        Task<IEnumerable<JobResponse>> GetJobsByIdentifiers(IEnumerable<string> jobIdentifiers);
        Task<bool> UpdateCloudJobStopTimeOnCompletion(string identifier, string accessToken);
    }

    public interface IAuthService
    {
        Task<ResponseItem<Guid>> GetCompanyIdIfRootUserActivated(string email);
        Task<string> GetAccessToken();
    }

    public interface ILicenseService
    {
        Task<ResponseItem<LicenseInfo>> ValidateLicense();
    }

    public interface IUnitService
    {
        Task<IEnumerable<UnitSetting>> GetDmsUnitSettings();
    }

    public interface ISettingsService
    {
        /// <summary>
        /// SettingsService writes a default file only when the file is missing or zero length, so
        /// it belongs before GetSettingsFromFile.
        /// </summary>
        Task CreateSettingsFileIfEmpty();
        Task<ExportSettings> GetSettingsFromFile();
        /// <summary>
        /// SettingsService reads only Connection from each tuple; IsBase does not reach the file.
        /// </summary>
        Task UpdateSettings(IEnumerable<(string Connection, bool IsBase)> units);
    }

    public interface IChannelService
    {
        Task<IList<ExportChannel>> GetExportChannelsByJobIdentifiers(IEnumerable<string> jobIdentifiers);
        Task<IList<ExportChannel>> GetExportChannelsByJobIdentifiersAndUnitConnection(string jobIdentifier, string unitConnection);
    }

    public interface IDataExportService
    {
        Task<Tuple<bool, List<string>>> ValidateExportRequest(ExportJobDataRequest request);
        Task ExportJobChannelData(IEnumerable<ExportChannel> exportChannels, string licenseId, Guid companyId);
        Task DropExportData();
        Task ExportEvents(string jobIdentifier, int jobId, CancellationToken token);
        Task ExportJobProperties(string jobIdentifier, int jobId, CancellationToken token);
        Task<DatabaseInfoResponse> GetDatabaseInfo();
    }

    // Pushes job statuses to the jobs hub when a job list asks for them.
    public interface IJobNotificationsService
    {
    }

    public interface ISettingNotificationsService
    {
        Task SubscribeToSettingUpdates(string connectionId);
        Task UnsubscribeFromSettingUpdates(string connectionId);
        Task Notify();
    }
}
