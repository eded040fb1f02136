/*
 * Runs a background loop that reports finished export jobs to the cloud. At start, if the injected
 * ExportMonitor is not yet initialized, it validates the license and checks that the company's
 * root user is activated. It then stores the license id, company id, a companyid header and an
 * access token on the monitor. After that, once a minute, it sends a stop-time update for each job
 * in the monitor's CompletedJobs and removes the job once the update succeeds. This service only
 * reads and removes entries in that list; it never adds them.
 */
using dmsCloudService.Services.Interfaces;
using dmsCloudService.Services.Monitors;
using Microsoft.Extensions.Logging;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace dmsCloudService.HostedServices
{
    public class JobUpdaterService : HostedService
    {
        private readonly ILogger<JobUpdaterService> log;
        private readonly IJobService jobService;
        private readonly IAuthService authService;
        private readonly ILicenseService licenseService;
        private readonly ExportMonitor exportMonitor;
        private readonly TimeSpan refreshDelay = new TimeSpan(0, 1, 0);

        public JobUpdaterService(
            ILogger<JobUpdaterService> log, 
            IJobService jobService, 
            IAuthService authService,
            ILicenseService licenseService,
            ExportMonitor exportMonitor)
        {
            this.log = log;
            this.jobService = jobService;
            this.authService = authService;
            this.licenseService = licenseService;
            this.exportMonitor = exportMonitor;
        }

        protected override Task ExecuteAsync(CancellationToken cancellationToken)
        {

            // Task.Run hands back a running task at once, so the base StartAsync returns without
            // waiting for the license checks or the loop.
            return Task.Run(async () =>
            {

                if (!exportMonitor.IsInitialized())
                {
                    exportMonitor.LicenseResponse = await licenseService.ValidateLicense();
                    if (!exportMonitor.LicenseResponse.IsSuccessful)
                    {
                        log.LogWarning($"{exportMonitor.LicenseResponse.Error?.Header}: {string.Join(" ", exportMonitor.LicenseResponse.Error?.Messages ?? new string[0])}");
                        // Returning here ends the background task for good. With an invalid
                        // license, no job updates are sent until the service starts again.
                        return;
                    }

                    var companyResponse = await authService.GetCompanyIdIfRootUserActivated(exportMonitor.LicenseResponse.Item.Email);
                    if (!companyResponse.IsSuccessful)
                    {
                        // The flag records the failed activation on the monitor, and the task then
                        // ends without entering the loop.
                        exportMonitor.IsCompanyNotActivated = true;
                        return;
                    }
                    exportMonitor.LicenseId = exportMonitor.LicenseResponse.Item.LicenseId;
                    exportMonitor.CompanyId = companyResponse.Item;
                    exportMonitor.AddHeader("companyid", companyResponse.Item.ToString());
                    exportMonitor.AccessToken = await authService.GetAccessToken();
                }

                cancellationToken.Register(() =>
                        log.LogWarning($"JobUpdaterService background task is stopping."));

                while (!cancellationToken.IsCancellationRequested)
                {
                    if (exportMonitor.CompletedJobs.Any())
                    {
                        try
                        {
                            foreach(var completedJob in exportMonitor.CompletedJobs)
                            {
                                bool updatedSuccessfully = false;
                                // Attempts repeat without limit until the call returns true, so a
                                // job that keeps failing holds back every job after it in the
                                // list.
                                do
                                {
                                    updatedSuccessfully = await jobService.UpdateCloudJobStopTimeOnCompletion(completedJob.Key, exportMonitor.AccessToken);
                                    // Each attempt is followed by a one-second pause, whether or
                                    // not it succeeded, so a failed attempt is retried one second
                                    // later.
                                    await Task.Delay(new TimeSpan(0, 0, 1), cancellationToken);
                                } while (updatedSuccessfully == false);
                                // The job whose stop time the cloud now has leaves the list.
                                exportMonitor.CompletedJobs.TryRemove(completedJob.Key, out _);
                            }
                        }
                        catch(Exception ex)
                        {
                            log.LogError($"An error has occurred in InMemoryStorageUpdaterService. Message: {ex.Message} \n Stack: {ex.StackTrace}");
                            // A failing pass waits errorDelay (one minute) and then the normal
                            // refreshDelay below, so the next pass comes about two minutes later.
                            Task.Delay(errorDelay, cancellationToken).Wait(cancellationToken);
                        }
                    }

                    await Task.Delay(refreshDelay, cancellationToken);
                }
                
            });
        }
    }
}
