/*
 * Holds the in-memory state of a running export, shared by the services that start, run and report
 * it. StartExport resets the records, completion stamps and blocks of the given jobs and swaps in
 * their channels. Each job gets one cancellation source from GenerateToken, and its blocks, keyed
 * by job, unit and starting lastProcessed, move through Started, Paused and Completed. When the
 * last registered block of a job completes, the job is flagged complete and stamped in
 * CompletedJobs. Cancel drops the job's record, and GetJob recreates records on demand except for
 * cancelled jobs. Concurrent dictionaries hold most state, and the sync lock covers the channel
 * list and the create-or-remove steps on Jobs.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using dmsCloudService.Services.Enums;
using dmsCloudService.Services.Responses;
using dmsCloudService.Services.Settings;

namespace dmsCloudService.Services.Monitors
{
    /// <summary>
    /// One channel picked for export, tied to its job and unit connection; the query methods filter
    /// ExportChannels by these two keys.
    /// </summary>
    public class ExportChannel
    {
        public string JobIdentifier { get; set; }
        public string UnitConnection { get; set; }
        public ExportChannelResponse Channel { get; set; }
    }

    /// <summary>
    /// Shared export state: licence and cloud session, the running export (jobs, units, channels, blocks
    /// keyed by job, unit and starting lastProcessed), cancellation per job, errors and completed jobs.
    /// </summary>
    public class ExportMonitor
    {
        /// <summary>
        /// Guards replacement and snapshots of ExportChannels, record creation in GetJob and
        /// StartExport, and Cancel's cancel-then-remove pair, so GetJob cannot re-add a job in
        /// between.
        /// </summary>
        private readonly object sync = new object();
        /// <summary>
        /// Sources stay here after Cancel, so IsJobStarted and GetJob can still see that the job
        /// was cancelled.
        /// </summary>
        private readonly ConcurrentDictionary<string, CancellationTokenSource> tokens = new ConcurrentDictionary<string, CancellationTokenSource>();
        /// <summary>
        /// A key that is absent reads as Started in GetExportBlockStatus.
        /// </summary>
        private readonly ConcurrentDictionary<(string Job, string Unit, string LastProcessed), ExportStatus> blocks = new ConcurrentDictionary<(string, string, string), ExportStatus>();
        private Language language = Language.English;

        public ResponseItem<LicenseInfo> LicenseResponse { get; set; }
        public bool IsCompanyNotActivated { get; set; }
        public string LicenseId { get; set; }
        public Guid CompanyId { get; set; }
        public string AccessToken { get; set; }
        public IDictionary<string, string> Headers { get; } = new ConcurrentDictionary<string, string>();
        // Job identifier → time the last block completed; JobUpdaterService copies the stop time to the cloud.
        public ConcurrentDictionary<string, DateTime> CompletedJobs { get; } = new ConcurrentDictionary<string, DateTime>();
        public ExportSettings ExportSettings { get; set; }
        public IList<ExportChannel> ExportChannels { get; private set; } = new List<ExportChannel>();
        public IDictionary<string, ExportJobResponse> Jobs { get; } = new ConcurrentDictionary<string, ExportJobResponse>();
        public Guid ExportId { get; set; }
        public bool IsPaused { get; set; }

        public event EventHandler<Language> LanguageChanged;
        public event EventHandler<string> JobDataCleared;

        /// <summary>
        /// A LicenseId of any non-null value counts, but CompanyId must not be Guid.Empty.
        /// </summary>
        public bool IsInitialized() => LicenseId != null && CompanyId != Guid.Empty;

        public void AddHeader(string name, string value) => Headers[name] = value;

        public Language GetCurrentLanguage() => language;

        public ExportSettings GetCurrentExportSetting() => ExportSettings;

        // A new export of these jobs: fresh records, channels and blocks under a new ExportId.
        public void StartExport(Guid exportId, IEnumerable<string> jobIdentifiers, IList<ExportChannel> channels)
        {
            lock (sync)
            {
                ExportId = exportId;
                var jobs = jobIdentifiers.ToList();
                foreach (var job in jobs)
                {
                    // Replaces any earlier record, so old errors, unit progress and IsCompleted
                    // are dropped.
                    Jobs[job] = new ExportJobResponse { Units = new ConcurrentDictionary<string, ExportUnitResponse>() };
                    CompletedJobs.TryRemove(job, out _);
                    // Old blocks would count in CompleteExportBlock's all-completed test; one
                    // leftover Paused block would keep the new export from ever completing. Keys
                    // is a snapshot, so removing while looping is allowed.
                    foreach (var key in blocks.Keys.Where(k => k.Job == job)) blocks.TryRemove(key, out _);
                }
                // Channels of other jobs stay; those of these jobs are replaced. Example: channels
                // for A and B, StartExport of B with two new channels, gives A's channels plus the
                // two new ones.
                ExportChannels = ExportChannels.Where(c => !jobs.Contains(c.JobIdentifier)).Concat(channels).ToList();
            }
        }

        public void AddEmptyUnits(string jobIdentifier, IEnumerable<string> unitConnections)
        {
            var job = GetJob(jobIdentifier);
            // TryAdd keeps a unit that already has an entry, with its LastProcessed.
            foreach (var unit in unitConnections) job.Units.TryAdd(unit, new ExportUnitResponse());
        }

        /// <summary>
        /// Every caller for a job shares one source until it is cancelled; the first call after
        /// Cancel gets a fresh source, so the job can run again.
        /// </summary>
        public CancellationToken GenerateToken(string jobIdentifier) =>
            tokens.AddOrUpdate(jobIdentifier, _ => new CancellationTokenSource(), (_, old) => old.IsCancellationRequested ? new CancellationTokenSource() : old).Token;

        public bool Cancel(string jobIdentifier)
        {
            // A job that never got a token yields false, and Jobs is left as it was.
            if (!tokens.TryGetValue(jobIdentifier, out var source)) return false;
            // A cancelled job leaves the export: status no longer lists it and it may be started again.
            lock (sync)
            {
                source.Cancel();
                Jobs.Remove(jobIdentifier);
            }
            return true;
        }

        public void CancelAll()
        {
            // Keys is a snapshot; jobs already cancelled are cancelled and removed again, with no
            // further effect.
            foreach (var job in tokens.Keys) Cancel(job);
        }

        public bool IsExportStarted() => GetCurrentExportingJobIdentifiers().Any();

        public IEnumerable<string> GetCurrentExportingJobIdentifiers() => Jobs.Keys.Where(IsJobStarted).ToList();

        // The monitor keeps no job name or start time; a renamed job needs nothing here.
        public void UpdateJob(string jobIdentifier)
        {
        }

        public IEnumerable<string> GetCurrentExportingUnitConnectionsByJobIdentifier(string jobIdentifier) =>
            Channels().Where(c => c.JobIdentifier == jobIdentifier).Select(c => c.UnitConnection).Distinct().ToList();

        public List<string> GetCurrentExportingChannelNamesByJobIdentifierndUnitConnection(string jobIdentifier, string unitConnection) =>
            Channels().Where(c => c.JobIdentifier == jobIdentifier && c.UnitConnection == unitConnection).Select(c => c.Channel.Name).ToList();

        public bool IsChannelPaused(string jobIdentifier, string unitConnection, string channelName) =>
            Channels().Any(c => c.JobIdentifier == jobIdentifier && c.UnitConnection == unitConnection && c.Channel.Name == channelName && c.Channel.IsPaused);

        public void StartExportBlock(string job, string unit, string lastProcessed) => blocks[(job, unit, lastProcessed)] = ExportStatus.Started;

        public void PauseExportBlock(string job, string unit, string lastProcessed) => blocks[(job, unit, lastProcessed)] = ExportStatus.Paused;

        // The cloud data of the block was dropped: its progress starts again and the cloud is told to refresh.
        public void ClearExportBlock(string job, string unit, string lastProcessed)
        {
            // Uses TryGetValue rather than GetJob, so no record is created; the event is raised
            // even when nothing was reset, and the block status stays as it was.
            if (Jobs.TryGetValue(job, out var record) && record.Units.TryGetValue(unit, out var unitResponse)) unitResponse.LastProcessed = null;
            JobDataCleared?.Invoke(this, job);
        }

        // When every block of the job is complete, so is the job.
        public void CompleteExportBlock(string job, string unit, string lastProcessed)
        {
            blocks[(job, unit, lastProcessed)] = ExportStatus.Completed;
            // Only registered blocks count. Example: (J,U1,a) Completed and (J,U2,b) Started;
            // completing (J,U2,b) completes J, but a block not yet started does not hold it back.
            if (blocks.Where(b => b.Key.Job == job).All(b => b.Value == ExportStatus.Completed))
            {
                GetJob(job).IsCompleted = true;
                // DateTime.Now, so the stamp is local time.
                CompletedJobs[job] = DateTime.Now;
            }
        }

        public bool IsExportBlockFinished(string job, string unit, string lastProcessed) => GetExportBlockStatus(job, unit, lastProcessed) == ExportStatus.Completed;

        public ExportStatus GetExportBlockStatus(string job, string unit, string lastProcessed) =>
            blocks.TryGetValue((job, unit, lastProcessed), out var status) ? status : ExportStatus.Started;

        public void AddErrorResponse(string jobIdentifier, ErrorResponse error)
        {
            var job = GetJob(jobIdentifier);
            // List<T> is not thread-safe; GetErrors locks the same list when it copies.
            lock (job.Errors) job.Errors.Add(error);
            job.HasErrors = true;
        }

        public Dictionary<string, List<ErrorResponse>> GetErrors() =>
            Jobs.ToDictionary(j => j.Key, j => { lock (j.Value.Errors) return j.Value.Errors.ToList(); });

        public void SetLastProcessedForUnitByIdentifier(string jobIdentifier, string unitConnection, string lastProcessed)
        {
            // Replaces the unit entry; null or unparsable text, parsed with the current culture,
            // gives a null LastProcessed.
            GetJob(jobIdentifier).Units[unitConnection] = new ExportUnitResponse { LastProcessed = DateTime.TryParse(lastProcessed, out var dt) ? dt : (DateTime?)null };
        }

        /// <summary>
        /// Only entries typed Error fail a job; other types do not.
        /// </summary>
        public bool IsJobFailed(string jobIdentifier) =>
            Jobs.TryGetValue(jobIdentifier, out var job) && job.Errors.ToList().Any(e => e.Type == ErrorResponseType.Error);

        public bool IsJobStarted(string jobIdentifier) =>
            tokens.TryGetValue(jobIdentifier, out var source) && !source.IsCancellationRequested
            && Jobs.TryGetValue(jobIdentifier, out var job) && !job.IsCompleted;

        public bool IsJobPaused(string jobIdentifier) => IsPaused && IsJobStarted(jobIdentifier);

        private List<ExportChannel> Channels()
        {
            // A copy, so callers can enumerate while StartExport swaps the list.
            lock (sync) return ExportChannels.ToList();
        }

        private ExportJobResponse GetJob(string jobIdentifier)
        {
            lock (sync)
            {
                if (!Jobs.TryGetValue(jobIdentifier, out var job))
                {
                    job = new ExportJobResponse { Units = new ConcurrentDictionary<string, ExportUnitResponse>() };
                    // The last writes of a cancelled export do not list its job again.
                    if (!(tokens.TryGetValue(jobIdentifier, out var source) && source.IsCancellationRequested)) Jobs[jobIdentifier] = job;
                }
                return job;
            }
        }
    }
}
