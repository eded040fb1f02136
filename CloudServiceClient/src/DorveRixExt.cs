/*
 * Wraps the base client's service calls in blocking methods that hand results back through out
 * parameters, with a bool or an ExportStates value as the return. Each wrapper runs its base call
 * through Task.Run and blocks on Result. Any exception becomes a Debug trace plus a false or
 * ExportStates.Error return. A typical flow is StartExport for one job identifier, then repeated
 * GetExportState polls that estimate progress from unit timestamps. GetExportErrors and
 * GetExportJobInfo fetch details, and CancelExporting stops the job.
 */
using CloudServiceClient.Enums;
using CloudServiceClient.Messages.Responses;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

namespace CloudServiceClient
{
    /// <summary>
    /// Simple client to communicate with cloud export service.
    /// </summary>
    public class DorveRixExt : DorveRix
    {
        public DorveRixExt(string baseAddress) : base(baseAddress)
        {
        }

        /// <summary>
        /// Retrieves the list of jobs.
        /// </summary>
        /// <returns>Returns true if the jobs were retrieved.</returns>
        public bool GetJobsWithStatuses(out List<JobResponse> jobsToExport)
        {
            // The out list is set before the call, so a false return still gives callers an empty,
            // non-null list.
            jobsToExport = new List<JobResponse>();
            try
            {
                // Blocking on Result wraps failures in an AggregateException, so the catch sees
                // that rather than the service's own exception type.
                var jobsToExportTask = Task.Run(() => GetJobsWithStatuses()).Result;
                // A null result is reported as failure, unlike an empty sequence, which returns
                // true.
                if (jobsToExportTask == null)
                {
                    return false;
                }
                jobsToExport = jobsToExportTask.ToList();
                return true;
            }
            catch (Exception e)
            {
                // Debug.WriteLine is compiled out of release builds, so there the false return is
                // the only sign of the failure.
                Debug.WriteLine("GetJobsWithStatuses" + e.Message);
                return false;
            }
        }
        
        /// <summary>
        /// Starts export, sending commencement request to the cloud service.
        /// </summary>
        /// <param name="jobIdentifier">Identifier of the export job to be started.</param>
        public bool StartExport(string jobIdentifier, out ExportJobResponse exportJobResponse, out List<string> errorMessages)
        {
            // Both outs are preset, so every return path leaves errorMessages non-null and
            // exportJobResponse null unless the job is found.
            exportJobResponse = null;
            errorMessages = new List<string>();
            try
            {
                // Perform the request
                var exportResponse = Task.Run(() => this.StartExport(new string[] { jobIdentifier })).Result;
                // The single identifier is sent as a one-element array, and a null reply counts as
                // failure with no error messages.
                if (exportResponse == null) return false;
                if (exportResponse.IsSuccessful)
                {
                    if (exportResponse.ExportResponse != null)
                    {
                        // Success with the job absent from Jobs still returns true and leaves
                        // exportJobResponse null, so callers must null-check it.
                        if (exportResponse.ExportResponse.Jobs.ContainsKey(jobIdentifier)) exportJobResponse = exportResponse?.ExportResponse?.Jobs[jobIdentifier];
                        return true;
                    }
                    // A successful reply with no ExportResponse body is treated as failure with an
                    // empty error list.
                    return false;
                }
                else
                {
                    if (exportResponse.ErrorResponse != null)
                    {
                        // Service messages replace the preset list; if ErrorResponse is null, the
                        // list stays empty.
                        errorMessages = exportResponse.ErrorResponse.Messages.ToList();
                    }
                    return false;
                }
            }
            catch (Exception e)
            {
                // The exception text is appended so callers see a reason alongside the false
                // return.
                errorMessages.Add(e.Message);
                Debug.WriteLine("StartExport" + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Get export progress of the given job
        /// </summary>
        /// <param name="job">Job instance to retrieve export progress</param>
        /// <returns>Exporting, Completed or Error</returns>
        public ExportStates GetExportState(JobResponse job, out double progress)
        {
            // Progress stays 0 on every non-Exporting return and whenever the estimate cannot be
            // computed.
            progress = 0;
            try
            {
                // A job already marked completed returns without a service call; a null job throws
                // here and ends as Error.
                if (job.IsCompleted) return ExportStates.Completed;
                var exportInfo = Task.Run(() => this.GetExportInfo()).Result;
                // A reply without an ExportId goes to the else branch, which looks up the job
                // itself to tell a finished job from a failure.
                if (exportInfo?.ExportId!=null)
                {
                    // If an export exists but does not list this job, control falls through to
                    // Error.
                    if (exportInfo.Jobs?.ContainsKey(job.Identifier)==true)
                    {
                        var exportJobInfo = exportInfo.Jobs[job.Identifier];
                        if (exportJobInfo.IsCompleted) return ExportStates.Completed;
                        // The estimate needs a StopTime later than StartTime; a missing or
                        // non-positive window falls through to Error even though the job is
                        // listed.
                        if (job.StartTime!=null && job.StopTime!=null && job.StopTime>job.StartTime)
                        {
                            double unitsCount = (double)exportJobInfo.Units.Count;
                            // Subtracting nullable DateTimes gives a TimeSpan?, and the pattern
                            // match takes its seconds, or 0 when it is null.
                            double totalSeconds = 
                                job.StopTime - job.StartTime is TimeSpan ts
                                ? ts.TotalSeconds
                                : 0d;
                            // Guards both divisions below against zero.
                            if (unitsCount>0 && totalSeconds>0)
                            {
                                double processed = 0;
                                foreach (var unit in exportJobInfo.Units)
                                {
                                    var unitValue = unit.Value;
                                    if (unitValue != null)
                                    {
                                        if (unitValue.LastProcessed != null)
                                            processed += unitValue.LastProcessed - job.StartTime is TimeSpan ts1
                                                ? ts1.TotalSeconds
                                                : 0d;
                                    }
                                }
                                // Progress is the average number of seconds each unit has advanced
                                // past StartTime, as a percentage of the job window, rounded to
                                // one decimal. Example: a 100 s window with units last processed
                                // 30 s and 50 s after start gives (30+50)/2/100*100 = 40.0. Units
                                // with no value or no LastProcessed add 0 but still count in the
                                // divisor.
                                progress = Math.Round(processed / unitsCount / totalSeconds * 100, 1);
                            }
                            // Exporting is returned even when the guard above left progress at 0.
                            return ExportStates.Exporting;
                        }
                    }
                }
                else // lets retrieve job from the service: job can be already completed.
                {
                    var serviceJobInfo = Task.Run(() => this.GetJobByIdentifierWithStatuses(job.Identifier)).Result;
                    // Only a completed flag from the service turns this path into Completed; a
                    // null or unfinished job ends as Error.
                    if (serviceJobInfo != null?serviceJobInfo.IsCompleted:false) return ExportStates.Completed;
                }
                return ExportStates.Error;
            }
            catch (Exception e)
            {
                Debug.WriteLine("GetExportState" + e.Message);
                return ExportStates.Error;
            }
        }
        
        public bool GetExportJobInfo(string jobId, out ExportJobResponse exportJobInfo)
        {
            exportJobInfo = null;
            try
            {
                var exportInfo = Task.Run(() => this.GetExportInfo()).Result;
                if (exportInfo!=null)
                {
                    if (exportInfo.ExportId != null)
                    {
                        if (exportInfo.Jobs.ContainsKey(jobId))
                        {
                            exportJobInfo = exportInfo.Jobs[jobId];
                        }
                    }
                }
                // True means only that no exception occurred: it is returned when there is no
                // export, no ExportId or no matching job, each time with exportJobInfo left null.
                return true;
            }
            catch (Exception e)
            {
                Debug.WriteLine("GetExportJobInfo: " + e.Message);
                return false;
            }
        }
        
        /// <summary>
        /// Get some limit information on the one job database
        /// </summary>
        /// <returns>Returns true if the database information, which can be used to estimate the consumed and remaining storage capacity, was retrieved.</returns>
        public bool GetDatabaseInfo(out DatabaseInfoResponse dbInfo)
        {
            dbInfo = null;
            try
            {
                // Returns true whenever the call completes, even if it yields null, so dbInfo
                // still needs a null check.
                dbInfo = Task.Run(() => GetDatabaseInfo()).Result;
                return true;
            }
            catch (Exception e)
            {
                Debug.WriteLine("GetDatabaseInfo" + e.Message);
                return false;
            }
        }
        
        /// <summary>
        /// Get errors received from the service during the export.
        /// </summary>
        /// <returns>Returns true if export errors were found for the job.</returns>
        public bool GetExportErrors(string jobId, out string errorMessage)
        {
            errorMessage = "";
            // Blank identifiers return false before any service call.
            if (string.IsNullOrWhiteSpace(jobId)) return false;
            try
            {
                var errors = Task.Run(() => this.GetExportErrors()).Result;
                // False covers both "no errors for this job" and a failed lookup, and callers
                // cannot tell the two apart.
                if (errors == null ) return false;
                if (!errors.ContainsKey(jobId))
                {
                    return false;
                }
                else
                {
                    var jobErrors = errors[jobId];
                    if (jobErrors.Count>0)
                    {
                        errorMessage = "Export errors: " + Environment.NewLine;
                        // The loop stops before the last entry so that entry is appended without a
                        // trailing newline. For example, errors A and B give the header line, then
                        // A, a newline, and B.
                        for (int i=0; i<jobErrors.Count-1; i++)
                        {
                            errorMessage += jobErrors[i].ErrorMessage + Environment.NewLine;
                        }
                        errorMessage += jobErrors[jobErrors.Count-1].ErrorMessage;
                        return true;
                    } 
                    else
                    {
                        return false;
                    }
                }
            }
            catch (Exception e)
            {
                Debug.WriteLine("GetExportErrors: " + e.Message);
                return false;
            }
        }
        
        /// <summary>
        /// Cancels export job
        /// </summary>
        /// <param name="jobIdentifier">Export job identifier.</param>
        public void CancelExporting(string jobIdentifier)
        {
            try
            {
                // Waits at most one second. A fault within that second arrives as an exception and
                // is only logged, while a slower cancel task keeps running unobserved after
                // return.
                CancelExportByIdentifier(jobIdentifier).Wait(1000);
            }
            catch (Exception e)
            {
                Debug.WriteLine("CancelExportToCloud error: " + e.Message);
            }
        } // method
    } // class
} // namespace
