/*
 * Serves the local jobs with their export statuses, either all of them or one by identifier,
 * straight from IJobService.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using dmsCloudService.Services.Interfaces;
using dmsCloudService.Services.Responses;
using Microsoft.AspNetCore.Mvc;

namespace dmsCloudService.Controllers
{
    [ApiController]
    [Route("api/jobs")]
    public class JobsController : ControllerBase
    {
        private readonly IJobService jobService;

        public JobsController(IJobService jobService)
        {
            this.jobService = jobService;
        }

        [HttpGet("with-statuses")]
        public ActionResult<List<JobResponse>> GetJobsWithStatuses() => jobService.GetJobsWithStatuses().ToList();

        [HttpGet("{identifier}/with-statuses")]
        public async Task<ActionResult<JobResponse>> GetByIdentifierWithStatuses(string identifier) =>
            await jobService.GetByIdentifierWithStatuses(identifier);
    }
}
