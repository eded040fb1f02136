using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using dmsCloudService.ApiClient;
using dmsCloudService.DbLayer.Entities;
using dmsCloudService.DbLayer.Repositories.Interfaces;
using dmsCloudService.Services.Interfaces;
using dmsCloudService.Services.Monitors;
using dmsCloudService.Services.Responses;
using dmsCloudService.Services.Settings;
using Microsoft.Extensions.Logging;

namespace dmsCloudService.Services
{
    /// <summary>
    /// Lists local jobs and adds live export state from ExportMonitor and completion state from the
    /// cloud job. Jobs come from the repository in descending order, and mapped responses keep that
    /// order.
    /// </summary>
    public class JobService : IJobService
    {
        private readonly IJobRepository jobRepository;

        private readonly IUnitRepository unitRepository;

        private readonly IChannelRepository channelRepository;

        private readonly IAggregationRepository aggregationRepository;

        private readonly IDmsCloudApiClient dmsCloudApiClient;

        private readonly IAuthApiClient authApiClient;

        private readonly ExportMonitor exportMonitor;

        private readonly IMapper mapper;

        private readonly ILogger<IJobService> log;

        public JobService(
            IJobRepository jobRepository,
            IUnitRepository unitRepository,
            IChannelRepository channelRepository,
            IAggregationRepository aggregationRepository,
            IDmsCloudApiClient dmsCloudApiClient,
            IAuthApiClient authApiClient,
            ExportMonitor exportMonitor,
            IMapper mapper,
            ILogger<IJobService> log)
        {
            this.jobRepository = jobRepository;
            this.unitRepository = unitRepository;
            this.channelRepository = channelRepository;
            this.aggregationRepository = aggregationRepository;
            this.dmsCloudApiClient = dmsCloudApiClient;
            this.authApiClient = authApiClient;
            this.exportMonitor = exportMonitor;
            this.mapper = mapper;
            this.log = log;
        }

        public event EventHandler<IEnumerable<string>> JobsListStatusesRequested;

        /// <summary>
        /// Gets all jobs from the database WITHOUT statuses (IsFailed, IsStarted, IsPaused).
        /// </summary>
        public async Task<IEnumerable<JobResponse>> GetJobs()
        {
            // Get jobs from database
            var jobsQuery = await this.jobRepository.GetAllJobsDescendingOrder();

            var jobs = jobsQuery;

            // An empty or null result returns at once, so no status request is raised for an empty
            // list.
            if (jobs == null || jobs.Count() == 0)
            {
                return Enumerable.Empty<JobResponse>();
            }

            // The mapped response is returned before the status request runs. Subscribers to
            // JobsListStatusesRequested are invoked on a pool thread and are not awaited, so their
            // exceptions never reach this caller.
            var response = this.mapper.Map<IEnumerable<JobResponse>>(jobs);
            // After completion, request for states
            Task.Run(() =>
            {
                // The identifiers are selected lazily from jobs inside the task, so they are read
                // when the handler enumerates them, not when GetJobs returns.
                this.JobsListStatusesRequested?.Invoke(this, jobs.Select(c => c.Identifier));
            });
            return response;
        }

        /// <summary>
        /// Gets all jobs from the database WITH statuses (IsFailed, IsStarted, IsPaused).
        /// </summary>
        public IEnumerable<JobResponse> GetJobsWithStatuses(IEnumerable<string> jobIdentifiers = null)
        {
            // Get jobs from database
            IEnumerable<Job> jobsQuery;

            // If jobIdentifiers is null, then get all jobs
            if (jobIdentifiers == null)
            {
                // This is an iterator method, so none of this runs until the caller enumerates the
                // result. The blocking .Result calls then run on the enumerating thread.
                jobsQuery = this.jobRepository.GetAllJobsDescendingOrder().Result;
            }
            // If jobIdentifiers is not null, but is empty (not null, but Count() == 0),
            // then use 0 jobs
            else if (jobIdentifiers.Count() == 0)
            {
                // An empty list yields no jobs, while null means all jobs. Callers must keep the
                // two apart.
                jobsQuery = Enumerable.Empty<Job>();
            }
            // jobIdentifiers is not null and has count, then get only those jobs
            else
            {
                jobsQuery = this.jobRepository.GetJobsByIdentifiersDescendingOrder(jobIdentifiers).Result;
            }

            var response = this.mapper.Map<IEnumerable<JobResponse>>(jobsQuery);

            ExportSettings settings = this.exportMonitor.GetCurrentExportSetting();

            // Each yielded job makes its own unit query and cloud request, so one page of N jobs
            // makes N cloud round trips.
            foreach (var job in response)
            {
                yield return this.GetJobWithStatuses(job);
            }
        }

        /// <summary>
        /// Gets job by identifier from the database WITHOUT statuses (IsFailed, IsStarted, IsPaused).
        /// </summary>
        public async Task<JobResponse> GetByIdentifier(string jobIdentifier)
        {
            var job = await this.jobRepository.GetJobByIdentifier(jobIdentifier);
            return this.mapper.Map<JobResponse>(job);
        }

        /// <summary>
        /// Gets job by identifier from the database WITH statuses (IsFailed, IsStarted, IsPaused).
        /// </summary>
        public async Task<JobResponse> GetByIdentifierWithStatuses(string jobIdentifier)
        {
            var job = await this.jobRepository.GetJobByIdentifier(jobIdentifier);
            if (job == null)
            {
                return null;
            }
            return this.GetJobWithStatuses(this.mapper.Map<JobResponse>(job));
        }

        /// <summary>
        /// Mutates and returns the same JobResponse. A null job fails on the first property read.
        /// </summary>
        private JobResponse GetJobWithStatuses(JobResponse job)
        {
            job.IsFailed = this.exportMonitor.IsJobFailed(job.Identifier);
            job.IsStarted = this.exportMonitor.IsJobStarted(job.Identifier);
            job.IsPaused = this.exportMonitor.IsJobPaused(job.Identifier);

            // Check if settings for the job are set (if export monitor is working for the job)
            var unitsForJob = this.unitRepository.GetUnitsByJobIdentifier(job.Identifier).Result;

            // noneIsSelected stays true only if every unit has a current setting with None set. A
            // job with no units keeps both flags true.
            bool allAreSelected = true;
            bool noneIsSelected = true;

            ExportSettings settings = this.exportMonitor.GetCurrentExportSetting();

            // If export monitor is working (user selected the job)
            foreach (var unit in unitsForJob)
            {
                // Find settings for this unit
                var unitSetting = settings?.Units.FirstOrDefault(c => c.Connection == unit.Connection);

                // If export monitor working for this unit
                if (unitSetting != null)
                {
                    // If one of the channels/aggregations for this unit is selected, then set noneIsSelected to false
                    if (unitSetting.None == false)
                    {
                        noneIsSelected = false;
                        // A unit counts as fully selected when AllChannels is selected or it lists
                        // at least one channel. Units whose setting is None do not affect
                        // allAreSelected.
                        if (!(unitSetting.AllChannels.Selected) && unitSetting.Channels.Count == 0)
                        {
                            allAreSelected = false;
                        }
                    }
                }
                // If export monitor is not working, set flag to false
                else 
                {
                    // A unit with no setting, including when there are no settings at all, counts
                    // as not None. It still leaves allAreSelected untouched.
                    noneIsSelected = false;
                }
            }

            // The cloud request blocks synchronously with the monitor's current token and headers.
            // A null result makes the job not completed.
            var cloudJob = this.dmsCloudApiClient.GetJobByIdentifierShort(job.Identifier, exportMonitor.AccessToken, exportMonitor.Headers).Result;

            job.AllSettingsNone = noneIsSelected;
            // Completed means every selected unit has channels, the cloud job has a stop time, and
            // the export is not running. For example, a started export is never completed even
            // after the cloud stop time is set.
            job.IsCompleted = allAreSelected && cloudJob != null && cloudJob.StopTime != null && job.IsStarted == false;
            job.IsDisabled = false;
            return job;
        }

        public async Task<IEnumerable<JobResponse>> GetJobsByIdentifiers(IEnumerable<string> jobIdentifiers)
        {
            var jobsQuery = await this.jobRepository.GetJobsByIdentifiersDescendingOrder(jobIdentifiers);
            return this.mapper.Map<IEnumerable<JobResponse>>(jobsQuery);
        }
        public async Task<bool> UpdateCloudJobStopTimeOnCompletion(string identifier, string accessToken)
        {
            var cloudJob = await this.dmsCloudApiClient.GetJobByIdentifierShort(identifier, accessToken, this.exportMonitor.Headers);

            var job = await this.jobRepository.GetJobByIdentifier(identifier);

            // The cloud job is updated only when the cloud still lacks a stop time and the local
            // job has one. In every other case, including a missing cloud job, the method returns
            // true. A null local job throws here unless cloudJob is null first.
            if (cloudJob != null && cloudJob.StopTime == null && job.StopDateTime != null)
            {
                await this.dmsCloudApiClient.UpdateJobById(cloudJob.Id, job.StartDateTime, job.StopDateTime, job.Name, accessToken, this.exportMonitor.Headers, true);
                // The job is read back after the update and success is judged from the stored
                // StopTime, not from the update call.
                var updatedCloudJob = await this.dmsCloudApiClient.GetJobByIdentifierShort(identifier, accessToken, this.exportMonitor.Headers);
                return updatedCloudJob != null && updatedCloudJob.StopTime != null;
            }
            return true;
        }
    }
}
