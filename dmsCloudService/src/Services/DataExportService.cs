/*
 * Moves data of local jobs to the cloud service. It validates export settings, creates or extends
 * the matching cloud job, units and channels, and then runs background loops that page channel
 * data, events and job properties up to the cloud. ExportJobChannelData builds one request per job
 * through BuildExportApiRequestNonExistingJob or BuildExportApiRequestExistingJob. StartExport
 * then launches an ExportBlock task for each unit's group of channels that share a resume point,
 * plus the event, job-property and new-item loops. All loops share the ExportMonitor, which holds
 * the access token, request headers, the global pause flag, per-block status and the list of
 * exporting channels; each loop stops on the cancellation token the monitor's GenerateToken gives
 * for its job.
 */
using AutoMapper;
using dmsCloudService.ApiClient;
using dmsCloudService.ApiClient.Responses;
using dmsCloudService.Common.Enums;
using dmsCloudService.Common.Providers;
using dmsCloudService.DbLayer.Entities;
using dmsCloudService.DbLayer.Repositories.Interfaces;
using dmsCloudService.Caches;
using dmsCloudService.Services.Extensions;
using dmsCloudService.Services.Interfaces;
using dmsCloudService.Services.Monitors;
using dmsCloudService.Services.Requests;
using dmsCloudService.Services.Settings;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Event = dmsCloudService.DbLayer.Entities.Event;

namespace dmsCloudService.Services
{
    /// <summary>
    /// Each public entry point reads the monitor's current settings and token at call time. The
    /// background loops started here keep running after the calling method returns.
    /// </summary>
    public class DataExportService : IDataExportService
    {
        private readonly ILogger<DataExportService> log;
        private readonly IJobRepository jobRepository;
        private readonly IUnitRepository unitRepository;
        private readonly IChannelRepository channelRepository;
        private readonly IChannelDataRepository channelDataRepository;
        private readonly IEventRepository eventRepository;
        private readonly IJobPropertyRepository jobPropertyRepository;
        private readonly IAuthApiClient authApiClient;
        private readonly IDmsCloudApiClient dmsCloudApiClient;
        /// <summary>
        /// Export state read and written by every loop here: the access token and headers passed to
        /// each cloud call, the global IsPaused flag, block status keyed by job identifier, unit
        /// connection and starting lastProcessed, the ExportChannels list, and the per-job entries
        /// in Jobs.
        /// </summary>
        private readonly ExportMonitor exportMonitor;
        /// <summary>
        /// Used here only to look up a unit's user-facing name for validation warnings.
        /// </summary>
        private readonly UnitsCache unitsCache;
        private readonly IChannelService channelService;
        private readonly IJobNotificationsService jobNotificationsService;
        private readonly IMapper mapper;

        /// <summary>
        /// Milliseconds ExportBlock waits after each posted page and after each outer pass;
        /// GetDelay also takes it as its base value.
        /// </summary>
        private const int ExportIntervalMs = 1000;

        public DataExportService(
            ILogger<DataExportService> log,
            IJobRepository jobRepository,
            IUnitRepository unitRepository,
            IChannelRepository channelRepository,
            IChannelDataRepository channelDataRepository,
            IEventRepository eventRepository,
            IJobPropertyRepository jobPropertyRepository,
            IAuthApiClient authApiClient,
            IDmsCloudApiClient dmsCloudApiClient,
            ExportMonitor exportMonitor,
            UnitsCache unitsCache,
            IChannelService channelService,
            IJobNotificationsService jobNotificationsService,
            IMapper mapper
        )
        {
            this.log = log;
            this.jobRepository = jobRepository;
            this.unitRepository = unitRepository;
            this.channelRepository = channelRepository;
            this.channelDataRepository = channelDataRepository;
            this.eventRepository = eventRepository;
            this.jobPropertyRepository = jobPropertyRepository;
            this.authApiClient = authApiClient;
            this.dmsCloudApiClient = dmsCloudApiClient;
            this.exportMonitor = exportMonitor;
            this.unitsCache = unitsCache;
            this.channelService = channelService;
            this.jobNotificationsService = jobNotificationsService;
            this.mapper = mapper;
            // The job-data-cleared event asks the cloud to refresh that job's items. The handler
            // is async void, so NotifyRefreshItemsByJobIdentifier logs its own failures.
            this.exportMonitor.JobDataCleared += async (s, jobIdentifier) => await NotifyRefreshItemsByJobIdentifier(s, jobIdentifier);
        }

        /// <summary>
        /// Checks every unit of every requested job, plus the fixed pseudo-units, against the
        /// current export settings. It collects a warning for each entry set to export selected
        /// channels while none are selected. Returns true with an empty list when nothing is wrong,
        /// which includes an empty JobIdentifiers list; otherwise it returns false with the
        /// distinct messages.
        /// </summary>
        public async Task<Tuple<bool, List<string>>> ValidateExportRequest(ExportJobDataRequest request)
        {
            // Setting entries are keyed by these names instead of a unit connection. They are
            // checked once per job, but duplicate messages are dropped, so each warning appears at
            // most once.
            var hardcodedSettings = new[] { "DC", "WV", "BHC", "BHP", "Events", "Job Properties" };

            var warningMessages = new List<string>();
            foreach (var jobIdentifier in request.JobIdentifiers)
            {
                var units = await unitRepository.GetUnitsByJobIdentifier(jobIdentifier);
                    var settings = exportMonitor.GetCurrentExportSetting();
                foreach (var unit in units) {
                    // A unit with no matching setting entry raises no warning, and neither does
                    // one marked None or one with all channels selected.
                    var setting = settings.Units.FirstOrDefault(c => c.Connection == unit.Connection);

                    if (setting != null && !setting.None && !setting.AllChannels.Selected) {
                        if (setting.Channels.Count == 0) {
                            var cachedUnit = unitsCache.GetUnitByConnection(unit.Connection);
                            // The message uses the unit's name from the units cache, not the unit
                            // read from the repository.
                            var warningMessage = $"Missing settings for unit [{cachedUnit.NameUser}]";

                            if (!warningMessages.Contains(warningMessage)) {
                                warningMessages.Add(warningMessage);
                            }
                        }
                    }
                }

                foreach (var hardcodedSetting in hardcodedSettings) {
                    var setting = settings.Units.FirstOrDefault(c => c.Connection == hardcodedSetting);

                    if (setting != null && !setting.None && !setting.AllChannels.Selected) {
                        if (setting.Channels.Count == 0) {
                            var warningMessage = $"Missing settings for [{hardcodedSetting}]";

                            if (!warningMessages.Contains(warningMessage)) {
                                warningMessages.Add(warningMessage);
                            }
                        }
                    }
                }
            }

            return Tuple.Create(warningMessages.Count == 0, warningMessages);
        }

        /// <summary>
        /// Groups the requested channels by job. For each job it makes sure the cloud holds the
        /// job, units and channels, then starts the background export. A failure in one job is
        /// logged, and the remaining jobs still run.
        /// </summary>
        public async Task ExportJobChannelData
            (
                IEnumerable<ExportChannel> exportChannels,
                string licenseId,
                Guid companyId
            )
        {
            foreach (var jobIdentifier in exportChannels.Select(c => c.JobIdentifier).Distinct())
            {
                Job job = null;
                try
                {
                    // Runs before the repository and cloud lookups, so the units are registered
                    // with the monitor even when a later step throws.
                    exportMonitor.AddEmptyUnits(jobIdentifier, exportChannels.Where(c => c.JobIdentifier == jobIdentifier).Select(c => c.UnitConnection));

                    job = await jobRepository.GetJobByIdentifier(jobIdentifier);
                    var cloudJob = await dmsCloudApiClient.GetJobByIdentifier(job.Identifier, exportMonitor.AccessToken, exportMonitor.Headers);

                    ExportJobDataRequestApi request;
                    // With no cloud job yet, the job is created together with the requested units
                    // and channels. Otherwise only what is missing is added, and each existing
                    // channel's LastProcessed is reused as its resume point.
                    if (cloudJob == null)
                    {
                        request = await BuildExportApiRequestNonExistingJob(exportChannels.Where(c => c.JobIdentifier == jobIdentifier), job, licenseId, companyId);
                    }
                    else
                    {
                        request = await BuildExportApiRequestExistingJob(exportChannels.Where(c => c.JobIdentifier == jobIdentifier), cloudJob);
                    }

                    if (request != null)
                    {
                        // StartExport only launches tasks and returns at once; the token from
                        // GenerateToken for this job is what stops them.
                        StartExport(request, exportMonitor.GenerateToken(jobIdentifier));
                    }
                }
                catch (Exception ex)
                {
                    log.LogError($"Error occured on trying to export {job?.Identifier}\n{ex.Message}\n{ex.StackTrace}");
                }
                job = null;
            }
        }

        /// <summary>
        /// While an export is running, deletes in the cloud the data of every channel the monitor
        /// is exporting, with one drop call per exporting job. If the cloud job is not found, the
        /// ID list stays empty and the drop call is still made with it.
        /// </summary>
        public async Task DropExportData()
        {
            if (exportMonitor.IsExportStarted())
            {
                var jobIdentifiers = exportMonitor.GetCurrentExportingJobIdentifiers();
                foreach (var jobIdentifier in jobIdentifiers)
                {
                    var cloudJob = await dmsCloudApiClient.GetJobByIdentifier(jobIdentifier, exportMonitor.AccessToken, exportMonitor.Headers);

                    var cloudJobChannelIds = new List<int>();
                    foreach (var progressChannel in exportMonitor.ExportChannels.Where(c => c.JobIdentifier == jobIdentifier)) {
                        // Only this job's export channels are matched, and only channels present
                        // under this cloud job produce IDs.
                        var cloudChannelId = cloudJob?.Units?.FirstOrDefault(c => c.Connection == progressChannel.UnitConnection)?.Channels?.FirstOrDefault(c => c.Name == progressChannel.Channel.Name)?.Id;

                        if (cloudChannelId != null) {
                            cloudJobChannelIds.Add(cloudChannelId.Value);
                        }
                    }

                    await dmsCloudApiClient.DropDataByChannelIds(cloudJobChannelIds, exportMonitor.AccessToken, exportMonitor.Headers);
                }
            }
        }

        /// <summary>
        /// Creates the cloud job with only the local units whose connection was requested;
        /// duplicate and unknown connections are skipped. It stores a one-job password for a live
        /// job, then adds the requested channels under each cloud unit and turns the result into an
        /// export request.
        /// </summary>
        private async Task<ExportJobDataRequestApi> BuildExportApiRequestNonExistingJob(IEnumerable<ExportChannel> exportChannels, Job job, string licenseId, Guid companyId)
        {
            var units = await unitRepository.GetUnitsByJobIdentifier(job.Identifier);
            var unitsToExport = new List<Unit>();
            foreach (var requestUnitConnection in exportChannels.Select(c => c.UnitConnection).Distinct())
            {
                var requestUnit = units?.FirstOrDefault(c => c.Connection == requestUnitConnection);
                if (requestUnit != null)
                {
                    unitsToExport.Add(requestUnit);
                }
            }

            var cloudJob = await dmsCloudApiClient.CreateJob(job, unitsToExport, licenseId, companyId, exportMonitor.AccessToken, exportMonitor.Headers);
            // For a live job an existing one-job password is reused, and one is created only when
            // none comes back; a failed creation leaves the password empty. The password and a
            // sign-in link built from the cloud base URL are stored on the monitor's entry for the
            // job, if there is one.
            if (await IsJobLive(job.Identifier))
            {
                var oneJobPassword = await GetOneJobPasswordByJobIdentifier(job.Identifier);
                if (string.IsNullOrEmpty(oneJobPassword))
                {
                    var respItem = await authApiClient.CreateOneJobPassword(cloudJob.Id, companyId);
                    if (respItem.IsSuccessful)
                    {
                        oneJobPassword = respItem.Item.Password;
                    }
                }
                if (exportMonitor.Jobs.ContainsKey(job.Identifier))
                {
                    exportMonitor.Jobs[job.Identifier].OneJobPassword = oneJobPassword;
                    exportMonitor.Jobs[job.Identifier].OneJobPasswordLink = $"{dmsCloudApiClient.BaseUrl}signin?oneJobPassword={oneJobPassword}";
                }
            }

            // Channels are matched by unit connection and name, and a requested channel missing
            // locally is skipped. Each local channel takes its privilege flag from the request
            // before upload. The channels returned by AddChannels replace the unit's list, so
            // ToApiRequest sees their cloud IDs.
            foreach (var unit in cloudJob.Units)
            {
                var channelsToExport = new List<Channel>();
                foreach (var progressChannel in exportChannels.Where(c => c.UnitConnection == unit.Connection))
                {
                    var channel = await channelRepository.GetUnitChannelByName(job.Identifier, unit.Connection, progressChannel.Channel.Name);
                    if (channel != null)
                    {
                        channel.RequiresSpecialPrivileges = progressChannel.Channel.RequiresSpecialPrivileges;
                        channelsToExport.Add(channel);
                    }
                }

                unit.Channels = await dmsCloudApiClient.AddChannels(unit.Id, channelsToExport, exportMonitor.AccessToken, exportMonitor.Headers);
            }

            return cloudJob.ToApiRequest();
        }

        /// <summary>
        /// Builds an export request for a job already in the cloud and adds any requested unit or
        /// channel it lacks. Unlike the creating path, a live job here only reuses an existing
        /// one-job password and never creates one.
        /// </summary>
        private async Task<ExportJobDataRequestApi> BuildExportApiRequestExistingJob(IEnumerable<ExportChannel> exportChannels, CloudJobResponse cloudJob)
        {
            var request = new ExportJobDataRequestApi
            {
                Id = cloudJob.Id,
                Identifier = cloudJob.Identifier,
                Name = cloudJob.Name,
                StopTime = cloudJob.StopTime,
                Units = new List<ExportUnitRequestApi>()
            };
            if (await IsJobLive(cloudJob.Identifier)) {
                var oneJobPassword = await GetOneJobPasswordByJobIdentifier(cloudJob.Identifier);
                if (!string.IsNullOrEmpty(oneJobPassword) && exportMonitor.Jobs.ContainsKey(cloudJob.Identifier)) {
                    exportMonitor.Jobs[cloudJob.Identifier].OneJobPassword = oneJobPassword;
                    exportMonitor.Jobs[cloudJob.Identifier].OneJobPasswordLink = $"{dmsCloudApiClient.BaseUrl}signin?oneJobPassword={oneJobPassword}";
                }
            }

            foreach (var requestUnitConnection in exportChannels.Select(c => c.UnitConnection).Distinct())
            {
                var exportUnit = new ExportUnitRequestApi
                {
                    Channels = new List<ExportChannelRequestApi>()
                };

                // A unit missing from the cloud is read from the local database and added; the
                // result of AddJobUnit supplies the ID and connection for the request.
                var cloudUnit = cloudJob.Units.FirstOrDefault(c => c.Connection == requestUnitConnection);
                if (cloudUnit == null)
                {
                    var unit = await unitRepository.GetUnitByJobIdentifierAndConnection(cloudJob.Identifier, requestUnitConnection);
                    cloudUnit = await dmsCloudApiClient.AddJobUnit(cloudJob.Id, unit, exportMonitor.AccessToken, exportMonitor.Headers);
                }

                exportUnit.Id = cloudUnit.Id;
                exportUnit.Connection = cloudUnit.Connection;
                foreach (var exportChannel in exportChannels.Where(c => c.UnitConnection == requestUnitConnection))
                {
                    var exportChannelApi = new ExportChannelRequestApi();
                    var cloudChannel = cloudUnit.Channels.FirstOrDefault(c => c.Name == exportChannel.Channel.Name);
                    // A newly added cloud channel leaves LastProcessed at its default, so
                    // StartExport groups it with the other new channels of the unit.
                    if (cloudChannel == null)
                    {
                        var channel = await channelRepository.GetUnitChannelByName(cloudJob.Identifier, cloudUnit.Connection, exportChannel.Channel.Name);
                        channel.RequiresSpecialPrivileges = exportChannel.Channel.RequiresSpecialPrivileges;
                        cloudChannel = await dmsCloudApiClient.AddChannel(cloudUnit.Id, channel, exportMonitor.AccessToken, exportMonitor.Headers);
                        exportChannelApi.Id = cloudChannel.Id;
                    }
                    else
                    {
                        // An existing channel whose privilege flag differs from the request is
                        // first updated in the cloud. Its LastProcessed is then carried over, so
                        // ExportBlock resumes after the data already exported.
                        if (cloudChannel.RequiresSpecialPrivileges != exportChannel.Channel.RequiresSpecialPrivileges) {
                            cloudChannel.RequiresSpecialPrivileges = exportChannel.Channel.RequiresSpecialPrivileges;

                            await dmsCloudApiClient.UpdateChannel(cloudChannel.Id, mapper.Map<Channel>(cloudChannel), exportMonitor.AccessToken, exportMonitor.Headers);
                        }

                        exportChannelApi.Id = cloudChannel.Id;
                        exportChannelApi.LastProcessed = cloudChannel.LastProcessed;
                    } 
                    exportChannelApi.Name = cloudChannel.Name;

                    exportUnit.Channels.Add(exportChannelApi);
                }
                request.Units.Add(exportUnit);
            }

            return request;
        }

        /// <summary>
        /// Launches, without awaiting, one ExportBlock per unit and distinct LastProcessed value,
        /// then the event and job-property loops. Example: channels A and B share resume point T1
        /// and channel C has none, which gives two blocks, {A, B} and {C}.
        /// </summary>
        private void StartExport(ExportJobDataRequestApi request, CancellationToken token)
        {
            foreach (var requestUnit in request.Units)
            {
                foreach (var lastProcessed in requestUnit.Channels.Select(c => c.LastProcessed).Distinct())
                {
                    // Channels the monitor reports as paused are left out of the block; if every
                    // channel in a group is paused, no task starts for that group.
                    var channelsToExport = requestUnit.Channels.Where(c => c.LastProcessed == lastProcessed && !exportMonitor.IsChannelPaused(request.Identifier, requestUnit.Connection, c.Name)).ToList();
                    if (channelsToExport.Any())
                    {
                        Task.Factory.StartNew(async () => {
                            await ExportBlock(
                                request,
                                requestUnit,
                                channelsToExport,
                                lastProcessed,
                                token
                            );
                        });
                    }
                }
            }

            // Clears the paused flag on every monitored export channel, after the filter above has
            // already used it for this run.
            foreach (var exportChannel in exportMonitor.ExportChannels) {
                exportChannel.Channel.IsPaused = false;
            }

            Task.Factory.StartNew(async () => {
                await ExportEvents(
                    request.Identifier,
                    request.Id,
                    token
                );
            });

            Task.Factory.StartNew(async () => {
                await ExportJobProperties(
                    request.Identifier,
                    request.Id,
                    token
                );
            });

            // Only jobs with no stop time can gain new units or channels, so only those are
            // watched, each by its own watcher.
            if (!request.StopTime.HasValue)
            {
                Task.Factory.StartNew(async () => {
                    await CheckAndAddNewItemsToExport(exportMonitor.ExportId, request.Identifier, token);
                });
            }
        }

        /// <summary>
        /// Does the same block launching as the first part of StartExport and is used by the
        /// watcher for newly found channels. It starts no event, property or watcher loop and
        /// leaves the paused flags unchanged.
        /// </summary>
        private void StartExportNewUnits(ExportJobDataRequestApi request, CancellationToken token)
        {
            foreach (var requestUnit in request.Units)
            {
                foreach (var lastProcessed in requestUnit.Channels.Select(c => c.LastProcessed).Distinct())
                {
                    var channelsToExport = requestUnit.Channels.Where(c => c.LastProcessed == lastProcessed && !exportMonitor.IsChannelPaused(request.Identifier, requestUnit.Connection, c.Name)).ToList();
                    if (channelsToExport.Any())
                    {
                        Task.Factory.StartNew(async () => {
                            await ExportBlock(
                                request,
                                requestUnit,
                                channelsToExport,
                                lastProcessed,
                                token
                            );
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Exports one group of a unit's channels that share a starting LastProcessed, keyed in the
        /// monitor by job identifier, unit connection and that starting value. Each outer pass
        /// reads all local rows newer than lastExported and posts them page by page. The loop ends
        /// on cancellation or when the monitor marks the block finished, which this method does
        /// once the local job has both a start time and a stop time.
        /// </summary>
        private async Task ExportBlock(
            ExportJobDataRequestApi job,
            ExportUnitRequestApi unit,
            IEnumerable<ExportChannelRequestApi> channels,
            string lastProcessed,
            CancellationToken token
        )
        {
            // Counts 422 answers for the current page. The continue paths in the switch keep the
            // count, and the normal end of each inner step resets it.
            var unprocessibleCounter = 0;
            // Highest row ID posted so far; 0 means nothing has been posted since the start or
            // since the last clear.
            int lastProcessedId = 0;
            // Moving resume point passed to the repository and advanced from each cloud answer,
            // while lastProcessed stays the block's fixed key.
            var lastExported = lastProcessed;

            // Rows per page shrink as the channel count grows, so a page carries about 10000
            // values: 3 channels give 10000 / 3 = 3333 rows.
            var blockSize = this.GetBlockSizeByChannelsCount(channels.Count());
            await jobRepository.GetNewerJobsByIdentifier(job.Identifier);
            exportMonitor.StartExportBlock(job.Identifier, unit.Connection, lastProcessed);
            while (!token.IsCancellationRequested && !exportMonitor.IsExportBlockFinished(job.Identifier, unit.Connection, lastProcessed))
            {
                try
                {
                    // Mirrors the global pause flag onto this block, then waits 5 s per check
                    // while the block is paused.
                    CheckAndPause(job.Identifier, unit.Connection, lastProcessed);
                    if (exportMonitor.GetExportBlockStatus(job.Identifier, unit.Connection, lastProcessed) == Enums.ExportStatus.Paused) {
                            await Task.Delay(5000);
                        continue;
                    }

                    var dmsJob = await jobRepository.GetJobByIdentifier(job.Identifier);
                    // Rows are dynamic objects, read as dictionaries, and their "ID" column is
                    // what the rewrite check below compares.
                    var channelData = await channelDataRepository.GetDataByChannelNames(job.Identifier, unit.Connection, channels.Select(c => c.Name), lastExported);
                    if (channelData != null && channelData.Count() != 0)
                    {
                        var minLogIdData = channelData.Min(c => (int)((IDictionary<string, object>)c)["ID"]);

                        // A smallest ID below the last posted one means the local rows were
                        // rewritten under lower IDs. Example: pages up to ID 900 were posted and
                        // the next read starts at ID 12, so the cloud data of these channels is
                        // dropped, the block's monitor state is cleared and ID tracking restarts,
                        // while lastExported keeps its value.
                        if (lastProcessedId != 0 && minLogIdData < lastProcessedId)
                        {
                            log.LogInformation($"Clearing channel data for job: {job.Id}, unit: {unit.Connection}, lastId: {minLogIdData}, lastProcessedId: {lastProcessedId}, lastExported: {lastExported}, channelDataCount: {channelData.Count()}");
                            await dmsCloudApiClient.DropChannelDataByChannelIds(channels.Select(c => c.Id), exportMonitor.AccessToken, exportMonitor.Headers);
                            exportMonitor.ClearExportBlock(job.Identifier, unit.Connection, lastProcessed);
                            lastProcessedId = 0;
                        }

                        // Pages are numbered from 1 and picked with Skip and Take over this pass's
                        // rows. An empty page ends the pass, and the outer loop then reads again
                        // from lastExported.
                        var blockNumber = 1;
                        while (!token.IsCancellationRequested && !exportMonitor.IsExportBlockFinished(job.Identifier, unit.Connection, lastProcessed))
                        {
                            CheckAndPause(job.Identifier, unit.Connection, lastProcessed);
                            if (exportMonitor.GetExportBlockStatus(job.Identifier, unit.Connection, lastProcessed) == Enums.ExportStatus.Paused) {
                                    await Task.Delay(5000);
                                continue;
                        }

                            // After a 422 answer, the cloud's LastProcessed for the unit and the
                            // first channel is compared with lastExported. If it has moved,
                            // lastExported is set to it, shifted by the offset
                            // DateTimeProvider.GetOffset gives for the job start, and the pass
                            // restarts so rows are read again from there.
                            if (unprocessibleCounter > 0)
                            {
                                var cloudBlock = await dmsCloudApiClient.GetUnitByJobUnitAndChannelIds(unit.Id, channels.First().Id, exportMonitor.AccessToken, exportMonitor.Headers);
                                if (cloudBlock != null && lastExported != cloudBlock.LastProcessed)
                                {
                                    var dateTime = Convert.ToDateTime(cloudBlock.LastProcessed);
                                    dateTime = dateTime.Add(DateTimeProvider.GetOffset(dmsJob.StartDateTime));
                                    lastExported = dateTime.ToString("yyyy-MM-dd HH:mm:ss.fff");
                                    unprocessibleCounter = 0;

                                    break;
                                }
                            }

                            // Example: with 3333 rows per page, page 2 skips 3333 rows and takes
                            // up to 3333 more.
                            var data = channelData.Skip((blockNumber - 1) * blockSize).Take(blockSize);
                            if (!data.Any())
                            {
                                break;
                            }

                            try
                            {
                                var (statusCode, postDataResponse) = await dmsCloudApiClient.PostDynamicChannelData(dmsJob, channels, data, exportMonitor.AccessToken, exportMonitor.Headers);
                                // An unsuccessful answer with a non-OK status goes to the switch.
                                // Each continue there retries the same page, because blockNumber
                                // only advances after a success, and it skips the counter reset
                                // and the interval wait below.
                                if (postDataResponse == null || !postDataResponse.IsSuccessful)
                                {
                                    if (statusCode != HttpStatusCode.OK)
                                    {
                                        switch (statusCode)
                                        {
                                            // Service unavailable, bad gateway and 422 all wait 10
                                            // s before the retry; only 422 counts toward the
                                            // LastProcessed check above.
                                            case HttpStatusCode.ServiceUnavailable:
                                            case HttpStatusCode.BadGateway:
                                            case HttpStatusCode.UnprocessableEntity:
                                                {
                                                    if (statusCode == HttpStatusCode.UnprocessableEntity)
                                                        unprocessibleCounter++;

                                                    await Task.Delay(10000);
                                                    continue;
                                                }
                                            // A new token obtained from client credentials goes to
                                            // the monitor, so every loop uses it from its next
                                            // call; the page is retried without delay.
                                            case HttpStatusCode.Unauthorized:
                                                {
                                                    var accessToken = await authApiClient.GetAccessTokenByClientCredentials();

                                                    exportMonitor.AccessToken = accessToken.Item;
                                                    continue;
                                                }
                                            case HttpStatusCode.BadRequest:
                                            case HttpStatusCode.GatewayTimeout:
                                                {
                                                    await Task.Delay(10000);
                                                    continue;
                                                }
                                            case HttpStatusCode.RequestEntityTooLarge:
                                                {
                                                    // The block size is halved and the page number
                                                    // set to 2n - 1, so the next page starts at the
                                                    // same row: 2500 rows at block 3 and 1250 rows at
                                                    // block 5 both skip 5000. Repeated halving can reach
                                                    // zero, and then the next page is empty and the
                                                    // inner loop ends.
                                                    blockNumber = blockNumber * 2 - 1;
                                                    blockSize /= 2;
                                                    continue;
                                                }
                                        }

                                        // Any other status ends this pass with a logged error and
                                        // an error entry on the monitor; the outer loop later
                                        // reads again from lastExported.
                                        log.LogError($"Breaking the export for block {blockNumber} job: " + job.Name + ", unit: " + unit.Connection + ", lastProcessed: " + lastProcessed + ". \n" +
                                            $"Status code: {statusCode}");

                                        exportMonitor.AddErrorResponse(job.Identifier, new Services.Responses.ErrorResponse() {
                                            Header = "Export broke for job: " + job.Name + ", unit: " + unit.Connection,
                                            Messages = new[] { $"Status Code: {statusCode} Message: {postDataResponse?.Message}" },
                                            Type = Enums.ErrorResponseType.Error
                                        });
                                        break;
                                    }
                                }

                                // The cloud answers with the new resume point, which is also
                                // stored on the monitor. The page's highest ID is kept to detect
                                // rewritten rows on the next read.
                                lastExported = postDataResponse.Item;
                                exportMonitor.SetLastProcessedForUnitByIdentifier(job.Identifier, unit.Connection, lastExported);
                                lastProcessedId = data.Max(c => (int)((IDictionary<string, object>)c)["ID"]);
                                blockNumber++;
                                unprocessibleCounter = 0;
                            }
                            catch (Exception ex)
                            {
                                // Any exception while posting is reported as a lost connection.
                                // After 10 s the same page is tried again, because blockNumber did
                                // not advance.
                                exportMonitor.AddErrorResponse(dmsJob.Identifier, new Services.Responses.ErrorResponse() {
                                    Header = DateTimeProvider.Format(DateTime.Now) + " No connection to cloud for unit: " + unit?.Connection,
                                    Messages = new[] { "Export will be resumed once connection is established. " + ex.Message },
                                    Type = Enums.ErrorResponseType.Warning
                                });
                                log.LogWarning(DateTimeProvider.Format(DateTime.Now) + " No connection to cloud for job: " + job.Identifier + ", unit: " + unit.Connection + "\n" + ex.Message + "\n" + ex.StackTrace);
                                await Task.Delay(10000);
                            }

                            // Cancellation ends the pass right after a page, before the interval
                            // wait.
                            if (token.IsCancellationRequested) {
                                break;
                            }

                            unprocessibleCounter = 0;
                            await Task.Delay(ExportIntervalMs);
                        }
                    }

                    if (token.IsCancellationRequested) {
                        break;
                    }

                    // Changes to the local job's name or start time are pushed to the cloud. The
                    // in-memory copy and the monitor entry are updated even if that call fails, so
                    // a failing update is not resent on every pass.
                    if (job.Name != dmsJob.Name || job.StartTime != dmsJob.StartDateTime) {
                        try
                        {
                            await dmsCloudApiClient.UpdateJobById(job.Id, dmsJob.StartDateTime, null, dmsJob.Name, exportMonitor.AccessToken, exportMonitor.Headers, true);
                        }
                        catch (Exception ex)
                        {
                            log.LogWarning($"Error while sending UpdateJobById for job {job.Identifier}: {ex.Message}\n{ex.StackTrace}");
                        }
                        finally
                        {
                            job.StartTime = dmsJob.StartDateTime;
                            job.Name = dmsJob.Name;
                            exportMonitor.UpdateJob(job.Identifier);
                        }
                    }

                    // Once the local job has both start and stop times, the block is marked
                    // complete after this pass, which also ends the outer loop. A job still
                    // running keeps being polled every ExportIntervalMs.
                    if (dmsJob.StopDateTime != null && dmsJob.StartDateTime != null)
                    {
                        log.LogInformation($"Completed block for job: {job.Name}, unit: {unit.Connection}, lastProcessed: {lastProcessed} cause of stop time updated");
                        exportMonitor.CompleteExportBlock(job.Identifier, unit.Connection, lastProcessed);
                    }

                    await Task.Delay(ExportIntervalMs);
                }
                catch (Exception ex)
                {
                    log.LogError($"Error occured while processing block: job: {job.Name}, unit: {unit.Connection}, lastProcessed: {lastExported} \n" +
                        $"Message: {ex.Message}, Stack: {ex.StackTrace}");

                    exportMonitor.AddErrorResponse(job.Identifier, new Services.Responses.ErrorResponse() {
                        Header = "Error occured while exporting job: " + job.Name + ", unit: " + unit.Connection,
                        Messages = new[] { $"Message: {ex.Message}, Stack: {ex.StackTrace}" },
                        Type = Enums.ErrorResponseType.Warning
                    });
                    await Task.Delay(10000);
                }
            }

            log.LogInformation($"Export completed for job: { job.Name }, unit: { unit.Connection }, lastProcessed: { lastProcessed }");
        }

        /// <summary>
        /// Maps a record count to a wait in ms on top of exportInterval. Up to 5 records adds
        /// nothing, 6 to 50 add 100 ms each, 51 to 250 add 10 ms each, and more gives three times
        /// the interval. With 1000: 20 records give 3000, 100 give 2000 and 300 give 3000.
        /// </summary>
        private int GetDelay(int exportInterval, int amountOfRecords)
        {
            if (amountOfRecords <= 5)
            {
                return exportInterval;
            }

            if (amountOfRecords > 5 && amountOfRecords <= 50)
            {
                return exportInterval + amountOfRecords * 100;
            }

            if (amountOfRecords > 50 && amountOfRecords <= 250)
            {
                return exportInterval + amountOfRecords * 10;
            }

            return exportInterval * 3;
        }

        /// <summary>
        /// Keeps the block's status in step with the monitor's global IsPaused flag. When the flag
        /// is set the block is paused. When the flag is clear the block is started again only if it
        /// was paused, so a block in any other state is left as it is.
        /// </summary>
        private void CheckAndPause(string jobIdentifier, string unitConnection, string lastProcessed)
        {
            if (exportMonitor.IsPaused) {
                if (exportMonitor.GetExportBlockStatus(jobIdentifier, unitConnection, lastProcessed) != Enums.ExportStatus.Paused) {
                    exportMonitor.PauseExportBlock(jobIdentifier, unitConnection, lastProcessed);
                }
            } else {
                if (exportMonitor.GetExportBlockStatus(jobIdentifier, unitConnection, lastProcessed) == Enums.ExportStatus.Paused) {
                    exportMonitor.StartExportBlock(jobIdentifier, unitConnection, lastProcessed);
                }
            }
        }

        /// <summary>
        /// Snapshot of the watched job → unit → channel names already exporting. It grows as new
        /// items are found, so each channel starts only once.
        /// </summary>
        private async Task CheckAndAddNewItemsToExport(Guid exportId, string watchedJobIdentifier, CancellationToken token)
        {
            // Only the watched job is included, with each exporting unit connection mapped to its
            // exporting channel names.
            var jobUnitDictionary = new Dictionary<string, Dictionary<string, List<string>>>();
            foreach (var jobIdentifier in exportMonitor.GetCurrentExportingJobIdentifiers().Where(c => c == watchedJobIdentifier)) {
                jobUnitDictionary.Add(jobIdentifier, new Dictionary<string, List<string>>());
                foreach (var unitConnection in exportMonitor.GetCurrentExportingUnitConnectionsByJobIdentifier(jobIdentifier)) {
                    jobUnitDictionary[jobIdentifier].Add(unitConnection, exportMonitor.GetCurrentExportingChannelNamesByJobIdentifierndUnitConnection(jobIdentifier, unitConnection));
                }
            }

            // Runs until cancelled or until the monitor's ExportId no longer equals the one passed
            // in. Each pass that is not paused ends with a 10 s wait.
            while (!token.IsCancellationRequested && exportMonitor.ExportId == exportId)
            {
                List<ExportChannel> exportChannels;
                if (exportMonitor.IsPaused) {
                        await Task.Delay(10000);
                } else {
                    foreach (var jobIdentifier in jobUnitDictionary.Keys) {
                    exportChannels = new List<ExportChannel>();
                    try {
                        foreach (var unit in jobUnitDictionary[jobIdentifier].Keys) {
                            // Channels of a known unit whose names are not yet in the snapshot
                            // count as new; they are queued and added to the snapshot.
                            var currentExportChannels = (await channelService.GetExportChannelsByJobIdentifiersAndUnitConnection(jobIdentifier, unit)).Where(_ => jobUnitDictionary[jobIdentifier][unit].FirstOrDefault(c => _.Channel.Name == c) == null);

                            if (currentExportChannels.Any()) {
                                exportChannels.AddRange(currentExportChannels);
                                jobUnitDictionary[jobIdentifier][unit].AddRange(currentExportChannels.Select(c => c.Channel.Name));
                            }
                        }

                        var units = await unitRepository.GetUnitsByJobIdentifier(jobIdentifier);
                        // New units are looked for only when the local unit count differs from the
                        // snapshot's. A unit is added to the snapshot only if it has export
                        // channels, so a unit without channels is looked at again on every pass.
                        if (units.Count() != jobUnitDictionary[jobIdentifier].Count()) {
                            var newUnits = units.Where(c => !jobUnitDictionary[jobIdentifier].ContainsKey(c.Connection)).Select(c => c.Connection);
                            foreach (var newUnit in newUnits) {
                                var currentExportChannels = await channelService.GetExportChannelsByJobIdentifiersAndUnitConnection(jobIdentifier, newUnit);

                                if (currentExportChannels.Any()) {
                                    exportChannels.AddRange(currentExportChannels);
                                    jobUnitDictionary[jobIdentifier].Add(newUnit, currentExportChannels.Select(c => c.Channel.Name).ToList());
                                }
                            }
                        }

                        // New channels go into the monitor's ExportChannels unless the same job,
                        // unit and channel name is already there. They are then set up in the
                        // cloud and launched through StartExportNewUnits with the same token.
                        if (exportChannels != null && exportChannels.Count != 0) {
                            foreach (var channelToExport in exportChannels) {
                                if (!exportMonitor.ExportChannels.Any(c => c.JobIdentifier == channelToExport.JobIdentifier && c.UnitConnection == channelToExport.UnitConnection && c.Channel.Name == channelToExport.Channel.Name)) {
                                    exportMonitor.ExportChannels.Add(channelToExport);
                                }
                            }

                            var cloudJob = await dmsCloudApiClient.GetJobByIdentifier(jobIdentifier, exportMonitor.AccessToken, exportMonitor.Headers);
                            var request = await BuildExportApiRequestExistingJob(exportChannels, cloudJob);
                            if (request != null)
                            {
                                StartExportNewUnits(request, token);
                            }
                        }
                    } catch (Exception ex) {
                        // The channels found in this pass are forgotten again, so the next pass
                        // finds and starts them.
                        foreach (var exportChannel in exportChannels) {
                            jobUnitDictionary[jobIdentifier][exportChannel.UnitConnection].Remove(exportChannel.Channel.Name);
                        }
                        log.LogWarning($"Error while checking new items to export for job {jobIdentifier}: {ex.Message}\n{ex.StackTrace}");
                    }
                    }

                    await Task.Delay(10000);
                }
            }
        }

        /// <summary>
        /// Called from the JobDataCleared event handler; the sender is not used.
        /// </summary>
        private async Task NotifyRefreshItemsByJobIdentifier(object sender, string jobIdentifier)
        {
            try
            {
                await dmsCloudApiClient.NotifyRefreshItemsByJobIdentifier(jobIdentifier, exportMonitor.AccessToken, exportMonitor.Headers);
            }
            catch (Exception ex)
            {
                log.LogWarning($"Error while sending NotifyRefreshItemsByJobIdentifier for job {jobIdentifier}: {ex.Message}\n{ex.StackTrace}");
            }
        }

        private int GetBlockSizeByChannelsCount(int channelsCount)
        {
            return 10000 / channelsCount;
        }

        /// <summary>
        /// Loads the full list of live jobs on every call and checks whether it contains the
        /// identifier.
        /// </summary>
        private async Task<bool> IsJobLive(string identifier)
        {
            var liveJobs = await jobRepository.GetLiveJobs();
            return liveJobs.Any(c => c.Identifier == identifier);
        }

        /// <summary>
        /// Returns an empty string when the short cloud lookup finds no job. The creating path
        /// treats an empty result as a cue to create a password; the existing-job path stores
        /// nothing.
        /// </summary>
        private async Task<string> GetOneJobPasswordByJobIdentifier(string jobIdentifier)
        {
            var cloudJob = await dmsCloudApiClient.GetJobByIdentifierShort(jobIdentifier, exportMonitor.AccessToken, exportMonitor.Headers);
            if (cloudJob != null)
            {
                return await authApiClient.GetOneJobPasswordByJobId(cloudJob.Id, exportMonitor.Headers);
            }
            return string.Empty;
        }

        /// <summary>
        /// Reads the "Events" setting entry: nothing runs when it is None, or when it selects
        /// specific types but lists none. Otherwise one ExportEventByType loop starts per EventType
        /// value. These calls are not awaited, so each loop runs on its own after its first await.
        /// </summary>
        public async Task ExportEvents(string jobIdentifier, int jobId, CancellationToken token) {
            var eventSettings = exportMonitor.GetCurrentExportSetting().Units.FirstOrDefault(c => c.Connection == "Events");
            if ((!eventSettings.None && !eventSettings.AllChannels.Selected && eventSettings.Channels.Count == 0) || eventSettings.None) {
                return;
            }

            foreach (EventType eventType in Enum.GetValues(typeof(EventType))) {
                ExportEventByType(jobIdentifier, jobId, eventType, eventSettings, token);
            }
        }

        /// <summary>
        /// Polls local events of one type and posts the newer ones. It starts after the newest
        /// modification time the cloud already holds for that type, or after an early fixed date
        /// when the cloud has none.
        /// </summary>
        private async Task ExportEventByType(string jobIdentifier, int jobId, EventType eventType, ExportUnitSettings eventSettings, CancellationToken token) {
            var eventTypeSetting = eventSettings.Channels.FirstOrDefault(c => c.Name == eventType.ToString());
            if (!eventSettings.AllChannels.Selected && eventTypeSetting == null) {
                return;
            }

            var dmsJob = await jobRepository.GetJobByIdentifier(jobIdentifier);
            // With all types selected, a listed type's own flag wins over the all-channels flag.
            // With specific types selected the type must be listed, so its own flag is used.
            var requiresSpecialPrivileges = eventSettings.AllChannels.Selected ? (eventTypeSetting != null ? eventTypeSetting.RequiresSpecialPrivileges : eventSettings.AllChannels.RequiresSpecialPrivileges) : eventTypeSetting.RequiresSpecialPrivileges;
            var eventWithDateTimeFormatApiResponse = await dmsCloudApiClient.GetEventsByJobIdAndType(jobId, eventType, exportMonitor.AccessToken, exportMonitor.Headers);
            DateTime lastModificationDateTime = eventWithDateTimeFormatApiResponse != null && eventWithDateTimeFormatApiResponse.Events != null && eventWithDateTimeFormatApiResponse.Events.Any() ? eventWithDateTimeFormatApiResponse.Events.Max(c => c.ModificationDateTimeUtc).ToDateTimeOffset().DateTime : new DateTime(1900, 1, 1);
            // While paused, the loop only sleeps 10 s per check and reads nothing.
            while (!token.IsCancellationRequested) {
                if (exportMonitor.IsPaused) {
                            await Task.Delay(10000);
                } else {
                    try {
                    var events = await eventRepository.GetNewerEventsByJobIdentifierAndType(jobIdentifier, eventType, lastModificationDateTime);

                    if (events.Any()) {
                        await dmsCloudApiClient.PostEvents(jobId, dmsJob, events, requiresSpecialPrivileges, exportMonitor.AccessToken, exportMonitor.Headers);
                        // Moves the start point to the newest posted modification time, so the
                        // next read returns only later changes.
                        lastModificationDateTime = events.Max(c => c.ModificationDateTimeUTC);
                    }

                    dmsJob = await jobRepository.GetJobByIdentifier(jobIdentifier);
                    // The loop ends once the local job has a start time and is either stopped or
                    // no longer live; otherwise it polls again in 5 s.
                    if (dmsJob.StopDateTime.HasValue || !dmsJob.IsLive) {
                        if (dmsJob.StartDateTime.HasValue)
                        break;
                    }

                    await Task.Delay(5000);
                    } catch (Exception ex) {
                        // A failed pass is retried after 10 s from the same modification time.
                        log.LogWarning($"Error while exporting events of type {eventType} for job {jobIdentifier}: {ex.Message}\n{ex.StackTrace}");
                        await Task.Delay(10000);
                    }
                }
            }
        }

        /// <summary>
        /// Runs only when the "Job Properties" entry is not None and has all channels selected, and
        /// the properties then use the all-channels privilege flag. Like the event loop, it starts
        /// after the newest modification time the cloud holds or an early fixed date, and it stops
        /// once the started job is stopped or no longer live.
        /// </summary>
        public async Task ExportJobProperties(string jobIdentifier, int jobId, CancellationToken token) {
            var exportSetting = exportMonitor.GetCurrentExportSetting();
            var jobPropertySettings = exportSetting.Units.FirstOrDefault(c => c.Connection == "Job Properties");
            if ((!jobPropertySettings.None && !jobPropertySettings.AllChannels.Selected) || jobPropertySettings.None) {
                return;
            }

            var jobPropertiesWithDateTimeFormatApiResponse = await dmsCloudApiClient.GetJobPropertiesByJobId(jobId, exportMonitor.AccessToken, exportMonitor.Headers);
            DateTime lastModificationDateTime = jobPropertiesWithDateTimeFormatApiResponse != null && jobPropertiesWithDateTimeFormatApiResponse.JobProperties != null && jobPropertiesWithDateTimeFormatApiResponse.JobProperties.Any() ? jobPropertiesWithDateTimeFormatApiResponse.JobProperties.Max(c => c.ModificationDateTimeUtc).ToDateTimeOffset().DateTime : new DateTime(1900, 1, 1);
            // Loaded before the loop and reloaded after each pass, so each post carries the job as
            // it was read on the previous pass.
            var dmsJob = await jobRepository.GetJobByIdentifier(jobIdentifier);
            while (!token.IsCancellationRequested) {
                if (exportMonitor.IsPaused) {
                    await Task.Delay(10000);
                } else {
                    try {
                    var jobProperties = await jobPropertyRepository.GetNewerByJobIdentifier(jobIdentifier, lastModificationDateTime);

                    if (jobProperties.Any()) {
                        await dmsCloudApiClient.PostJobProperties(jobId, dmsJob, jobProperties, jobPropertySettings.AllChannels.RequiresSpecialPrivileges, exportMonitor.AccessToken, exportMonitor.Headers);
                        lastModificationDateTime = jobProperties.Max(c => c.ModificationDateTimeUTC);
                    }

                    dmsJob = await jobRepository.GetJobByIdentifier(jobIdentifier);
                    if (dmsJob.StopDateTime.HasValue || !dmsJob.IsLive) {
                        if (dmsJob.StartDateTime.HasValue)
                        break;
                    }

                    await Task.Delay(5000);
                    } catch (Exception ex) {
                        // A failed pass is retried after 10 s from the same modification time.
                        log.LogWarning($"Error while exporting job properties for job {jobIdentifier}: {ex.Message}\n{ex.StackTrace}");
                        await Task.Delay(10000);
                    }
                }
            }
        }

        /// <summary>
        /// Passes the monitor's current token and headers to the cloud call and returns its answer
        /// unchanged.
        /// </summary>
        public async Task<DatabaseInfoResponse> GetDatabaseInfo() {
            return await dmsCloudApiClient.GetDatabaseInfo(exportMonitor.AccessToken, exportMonitor.Headers);
        }
    }
}
