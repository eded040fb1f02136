/*
 * Turns calls to the export service into ShortResponse results that carry an export state, one-job
 * password data, progress, warnings and errors. Each public method catches exceptions, logs them
 * and returns Error or null instead of throwing. StartExportAsync asks CheckIfExporting first, so
 * a job that is already in the active export is not started twice. GetExportState reads the active
 * export's status. When the job is not in it, GetExportState falls back to the job's own record to
 * tell a finished job from a failed one. Progress and stall warnings are computed only when the
 * caller passes the reference timestamps from its earlier polls.
 */
using CloudServiceClient.Enums;
using CloudServiceClient.Messages.Responses;
using NLog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

namespace CloudServiceClient
{
    public class CloudExport
    {
        /// <summary>
        /// Current log target
        /// </summary>
        private static readonly NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Set once by the constructor and used by every method. A null client makes each call fail
        /// into that method's catch block.
        /// </summary>
        private readonly DorveRix apiClient = null;

        public CloudExport(DorveRix apiClient)
        {
            this.apiClient = apiClient;
        }

        public async Task<DatabaseInfoResponse> GetDatabaseInfo()
        {
            try
            {
                var response = await apiClient.GetDatabaseInfo();
                return response;
            }
            catch (Exception ex)
            {
                // Network or parse failures are logged and reported as null, the same value the
                // client gives for a non-success status.
                logger.Error(ex, "GetDatabaseInfo");
                return null;
            }
        }

        public async Task<List<JobResponse>> GetJobsWithStatuses()
        {
            try
            {
                var jobsInfo = await apiClient.GetJobsWithStatuses();

                // The client returns null on a non-success status, and that null is passed on
                // rather than turned into an empty list.
                if (jobsInfo == null)
                {
                    return null;
                }

                return jobsInfo.ToList();
            }
            catch (Exception ex)
            {
                logger.Error(ex, "GetJobsWithStatuses");
                return null;
            }
        }

        /// <summary>
        /// Checks is export is running for jobIdentifier
        /// </summary>
        public async Task<ShortResponse> CheckIfExporting(string jobIdentifier)
        {
            var response = new ShortResponse();

            try
            {
                var exportInfo = await apiClient.GetExportInfo();

                // The job counts as exporting only when an export id is present and the job's
                // identifier is a key in that export's Jobs map.
                if (exportInfo != null && exportInfo.ExportId.HasValue && exportInfo.Jobs?.ContainsKey(jobIdentifier) == true)
                {
                    response.OneJobPassword = exportInfo?.Jobs[jobIdentifier].OneJobPassword;
                    response.OneJobPasswordLink = exportInfo?.Jobs[jobIdentifier].OneJobPasswordLink;
                    response.ExportState = ExportStates.Exporting;
                    logger.Info("Job with id: " + jobIdentifier + " is already exporting");
                    Debug.WriteLine("Job with id: " + jobIdentifier + " is already exporting");
                    return response;
                }

                // Every other case, including no running export, is reported as Error.
                // StartExportAsync reacts only to Exporting, so for it Error just lets the start
                // go ahead.
                response.ExportState = ExportStates.Error;
                return response;
            }
            catch (Exception ex)
            {
                Debug.WriteLine("CheckIfExporting error: " + ex.Message);
                logger.Error(ex, "CheckIfExporting error");
                response.Errors.Add(ex.Message);
                response.ExportState = ExportStates.Error;
                return response;
            }
        }

        /// <summary>
        /// Start export to cloud. ExportState tells about operation result
        /// </summary>
        public async Task<ShortResponse> StartExportAsync(string jobIdentifier)
        {
            var response = new ShortResponse();

            try
            {
                // Returning the running export's data keeps a second start request from being sent
                // for the same job.
                var isExportingResponse = await CheckIfExporting(jobIdentifier);

                if (isExportingResponse.ExportState == ExportStates.Exporting)
                {
                    return isExportingResponse;
                }

                // Only this one job is sent, wrapped in a one-element array.
                var apiResponse = await apiClient.StartExport(new[] { jobIdentifier });

                if (apiResponse != null)
                {
                    if (apiResponse.IsSuccessful)
                    {
                        if (apiResponse.ExportResponse != null)
                        {
                            // A successful start whose reply lacks this job still counts as
                            // Exporting, just without password data.
                            if (apiResponse.ExportResponse.Jobs?.ContainsKey(jobIdentifier) == true)
                            {
                                response.OneJobPassword = apiResponse?.ExportResponse?.Jobs[jobIdentifier].OneJobPassword;
                                response.OneJobPasswordLink = apiResponse?.ExportResponse?.Jobs[jobIdentifier].OneJobPasswordLink;
                            }

                            response.ExportState = ExportStates.Exporting;
                            return response;
                        }
                    }
                    else
                    {
                        if (apiResponse.ErrorResponse != null)
                        {
                            // Messages from the service's error body replace the response's error
                            // list.
                            response.Errors = apiResponse.ErrorResponse.Messages.ToList();
                        }
                    }
                }

                // Reached on a null reply, on a failed reply, or on a successful reply without an
                // export body.
                response.ExportState = ExportStates.Error;
                return response;
            }
            catch (Exception ex)
            {
                logger.Error(ex, "StartExport");
                response.Errors.Add(ex.Message);
                response.ExportState = ExportStates.Error;
                return response;
            }
        }

        public async Task<ShortResponse> GetExportState(string jobIdentifier, DateTime startTime = default,
            DateTime lastRecordTimeStamp = default, DateTime? previousRecordTimeStamp = default, DateTime? dateTimeNow = default, int maxDelaySec = 30)
        {
            var response = new ShortResponse();

            try
            {
                // Checked before any request because the identifier is later used as a dictionary
                // key, and ContainsKey throws on a null key.
                if (jobIdentifier == null)
                {
                    response.ExportState = ExportStates.Error;
                    return response;
                }

                var exportInfo = await apiClient.GetExportInfo();

                if (exportInfo == null || !exportInfo.ExportId.HasValue ||
                    exportInfo.Jobs?.ContainsKey(jobIdentifier) != true)
                {
                    // No active export holds the job, so the job's own record decides. A completed
                    // job gives Completed, and anything else, including a null reply, gives Error.
                    var job = await apiClient.GetJobByIdentifierWithStatuses(jobIdentifier);

                    if (job?.IsCompleted == true)
                    {
                        response.ExportState = ExportStates.Completed;
                        return response;
                    }

                    response.ExportState = ExportStates.Error;
                    return response;
                }

                var jobInfo = exportInfo.Jobs[jobIdentifier];

                response.OneJobPassword = jobInfo.OneJobPassword;
                response.OneJobPasswordLink = jobInfo.OneJobPasswordLink;

                // When the job has errors, the state stays Exporting and only the messages are
                // added. Progress and warnings are skipped.
                if (jobInfo.HasErrors)
                {
                    var exportErrors = await apiClient.GetExportErrors();
                    if (exportErrors != null && exportErrors.ContainsKey(jobIdentifier))
                    {
                        var errors = exportErrors[jobIdentifier];
                        // With three stored errors, the loop adds the messages at indexes 0 and 1
                        // only.
                        if (errors.Count > 0)
                        {
                            // Russian error message can't be read throw API perform
                            for (var i = 0; i < errors.Count - 1; i++)
                            {
                                response.Errors.Add(errors[i].ErrorMessage);
                            }
                        }
                    }
                }
                else
                {
                    if (jobInfo.IsCompleted)
                    {
                        response.ExportState = ExportStates.Completed;
                        return response;
                    }

                    /*Calculate progress of export*/
                    if (startTime != default && lastRecordTimeStamp != default && previousRecordTimeStamp != null)
                    {
                        // lastRecordTimeStamp must come after startTime so that the elapsed span
                        // used as the divisor is positive.
                        if (lastRecordTimeStamp > startTime)
                        {
                            /*Calculate progress*/
                            var maxPages = jobInfo.Units.Count;
                            var diffSec = (lastRecordTimeStamp - startTime).TotalSeconds;
                            if (maxPages > 0 && diffSec > 0)
                            {
                                // Each unit adds the seconds from startTime to its LastProcessed.
                                // Units without a value add nothing but still count in maxPages.
                                double currentPage = 0;

                                foreach (var unit in jobInfo.Units)
                                {
                                    var exportUnit = unit.Value;
                                    if (exportUnit != null && exportUnit.LastProcessed.HasValue)
                                    {
                                        currentPage += (exportUnit.LastProcessed.Value - startTime).TotalSeconds;
                                    }
                                }

                                // Average unit elapsed time as a percentage of the caller's
                                // elapsed time, rounded to one decimal. Example: diffSec 100 and
                                // two units at 60 s and 100 s give 160 / 2 / 100 * 100 = 80.0.
                                response.Progress = Math.Round(currentPage / maxPages / diffSec * 100, 1);
                            }
                        }
                    }

                    /*Export warning*/
                    bool isWarningExport = false;

                    // Warnings need all four reference times. dateTimeNow is the caller's current
                    // time and is not read from the clock here.
                    if (startTime != default && lastRecordTimeStamp != default && previousRecordTimeStamp != null && dateTimeNow != null)
                    {
                        /*Compare LastProcessed with previousRecordTimeStamp and CurrentTime*/
                        foreach (var unit in jobInfo.Units)
                        {
                            var exportUnit = unit.Value;

                            if (exportUnit != null && exportUnit.LastProcessed.HasValue)
                            {
                                /*Compare with previousRecordTimeStamp*/
                                var lastTime = exportUnit.LastProcessed.Value;

                                // A unit stalls if it lags lastRecordTimeStamp by more than 10 ms
                                // and also lags the previous poll's timestamp by more than
                                // maxDelaySec. Example with maxDelaySec 30: previous 11:59:50 and
                                // a unit at 11:59:00 give a 50 s lag, so the flag is set.
                                if ((lastTime.AddMilliseconds(10) < lastRecordTimeStamp) && (((previousRecordTimeStamp - lastTime) > TimeSpan.FromSeconds(maxDelaySec))))
                                {
                                    isWarningExport = true;
                                }
                                else
                                {
                                    /*Compare with CurrentTime*/
                                    if (((dateTimeNow - lastRecordTimeStamp) > TimeSpan.FromSeconds(maxDelaySec))
                                        && ((lastRecordTimeStamp - lastTime).TotalSeconds > maxDelaySec))
                                    {
                                        // Otherwise a unit stalls when no new record has arrived
                                        // for more than maxDelaySec before dateTimeNow and the
                                        // unit is more than maxDelaySec behind the latest record.
                                        isWarningExport = true;
                                    }
                                }
                            }
                        }

                        // Show warnings
                        if (isWarningExport)
                        {
                            // One stalled unit is enough to set the flag. This pass then lists
                            // units judged only against dateTimeNow, so the listed units can
                            // differ from those that set the flag.
                            foreach (var unit in jobInfo.Units)
                            {
                                var exportUnit = unit.Value;

                                if (exportUnit != null && exportUnit.LastProcessed.HasValue)
                                {
                                    var lastTime = exportUnit.LastProcessed.Value;

                                    if ((dateTimeNow - lastTime) > TimeSpan.FromSeconds(maxDelaySec))
                                    {
                                        // Unit increment was too slowly
                                        response.Warnings.Add($"{unit.Key}. LastExportedRecord: {exportUnit.LastProcessed}");
                                    }
                                }
                            }
                        }
                    }
                }

                // Reached for a job with errors or for a job still running. Errors and Warnings
                // carry the details.
                response.ExportState = ExportStates.Exporting;
                return response;
            }
            catch (Exception ex)
            {
                logger.Error(ex, "GetExportState");
                response.ExportState = ExportStates.Error;
                response.Errors.Add(ex.Message);
                return response;
            }
        }

        public async Task Cancel(string jobIdentifier)
        {
            try
            {
                // The returned success flag is ignored. Exceptions are only logged, and none reach
                // the caller.
                await apiClient.CancelExportByIdentifier(jobIdentifier);
            }
            catch (Exception ex)
            {
                logger.Error(ex, "ExportLiveJobStopAsync");
            }
        }
    }
}
