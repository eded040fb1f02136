/*
 * Reports the cloud's storage use through a single GET endpoint that hands the whole request to
 * IDataExportService and returns its result unchanged.
 */
using System.Threading.Tasks;
using dmsCloudService.ApiClient.Responses;
using dmsCloudService.Services.Interfaces;
using Microsoft.AspNetCore.Mvc;

namespace dmsCloudService.Controllers
{
    [ApiController]
    [Route("api/system")]
    public class SystemController : ControllerBase
    {
        private readonly IDataExportService dataExportService;

        public SystemController(IDataExportService dataExportService)
        {
            this.dataExportService = dataExportService;
        }

        // The cloud's storage use.
        [HttpGet("database")]
        public async Task<ActionResult<DatabaseInfoResponse>> GetDatabase() => await dataExportService.GetDatabaseInfo();
    }
}
