/*
 * Bridges IJobService and the SignalR jobs hub: each time the job service raises
 * JobsListStatusesRequested, the statuses of the requested jobs are sent to all connected clients
 * as "JobsStatuses".
 */
using System.Linq;
using dmsCloudService.Services.Hubs;
using dmsCloudService.Services.Interfaces;
using Microsoft.AspNetCore.SignalR;

namespace dmsCloudService.Services
{
    public class JobNotificationsService : IJobNotificationsService
    {
        public JobNotificationsService(IJobService jobService, IHubContext<JobsHub> hubContext)
        {
            jobService.JobsListStatusesRequested += async (s, identifiers) =>
                await hubContext.Clients.All.SendAsync("JobsStatuses", jobService.GetJobsWithStatuses(identifiers.ToList()).ToList());
        }
    }
}
