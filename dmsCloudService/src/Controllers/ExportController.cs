/*
 * Exposes HTTP endpoints that start, cancel and report on the export of local jobs' channel data
 * to the cloud. All state lives in the singleton ExportMonitor, so every request sees the same
 * export. Start fills the monitor in, the cancel endpoints change it, and status and errors read
 * it. Start needs the licence, company id and access token on the monitor before it exports, and
 * builds them itself when the monitor is not yet initialized.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using dmsCloudService.Services.Enums;
using dmsCloudService.Services.Interfaces;
using dmsCloudService.Services.Monitors;
using dmsCloudService.Services.Requests;
using dmsCloudService.Services.Responses;
using Microsoft.AspNetCore.Mvc;

namespace dmsCloudService.Controllers
{
    [ApiController]
    [Route("api/export")]
    public class ExportController : ControllerBase
    {
        private readonly ExportMonitor exportMonitor;
        private readonly ILicenseService licenseService;
        private readonly IAuthService authService;
        private readonly IChannelService channelService;
        private readonly IDataExportService dataExportService;
        private readonly IMapper mapper;

        public ExportController(ExportMonitor exportMonitor, ILicenseService licenseService, IAuthService authService,
            IChannelService channelService, IDataExportService dataExportService, IMapper mapper)
        {
            this.exportMonitor = exportMonitor;
            this.licenseService = licenseService;
            this.authService = authService;
            this.channelService = channelService;
            this.dataExportService = dataExportService;
            this.mapper = mapper;
        }

        [HttpPost("start")]
        public async Task<ActionResult<ExportResponse>> Start([FromBody] ExportJobDataRequest request)
        {
            // Licence and company as JobUpdaterService sets them up at start, when that did not succeed.
            if (!exportMonitor.IsInitialized())
            {
                // The licence result is stored on the monitor even when the check fails. Its
                // Item.Email is read only after a success.
                exportMonitor.LicenseResponse = await licenseService.ValidateLicense();
                if (!exportMonitor.LicenseResponse.IsSuccessful)
                {
                    return BadRequest(exportMonitor.LicenseResponse.Error);
                }
                var companyResponse = await authService.GetCompanyIdIfRootUserActivated(exportMonitor.LicenseResponse.Item.Email);
                if (!companyResponse.IsSuccessful)
                {
                    // The flag is set on failure and cleared on success, so it reflects the latest
                    // company check made here.
                    exportMonitor.IsCompanyNotActivated = true;
                    return BadRequest(companyResponse.Error);
                }
                exportMonitor.IsCompanyNotActivated = false;
                exportMonitor.LicenseId = exportMonitor.LicenseResponse.Item.LicenseId;
                exportMonitor.CompanyId = companyResponse.Item;
                exportMonitor.AddHeader("companyid", companyResponse.Item.ToString());
                exportMonitor.AccessToken = await authService.GetAccessToken();
            }

            // Validation runs after initialization and before any channel is fetched. A failure
            // returns the warnings as a Warning-type ErrorResponse without starting an export.
            var (isValid, warnings) = await dataExportService.ValidateExportRequest(request);
            if (!isValid)
            {
                return BadRequest(new ErrorResponse { Type = ErrorResponseType.Warning, Header = "Export can not be started", Messages = warnings });
            }

            var channels = await channelService.GetExportChannelsByJobIdentifiers(request.JobIdentifiers);
            // Every Start creates a new export id and tells the monitor the jobs and channels
            // before exporting begins, so status calls can report them.
            exportMonitor.StartExport(Guid.NewGuid(), request.JobIdentifiers, channels);
            // The licence and company ids come from the monitor, whether they were set just now or
            // by an earlier start.
            await dataExportService.ExportJobChannelData(channels, exportMonitor.LicenseId, exportMonitor.CompanyId);
            return GetExportResponse();
        }

        [HttpPost("cancel")]
        public ActionResult<ExportResponse> Cancel()
        {
            // Cancelling when no export has started gives 404 rather than an empty response.
            if (!exportMonitor.IsExportStarted())
            {
                return NotFound();
            }
            exportMonitor.CancelAll();
            return GetExportResponse();
        }

        [HttpPost("cancel/by-job-identifier/{jobIdentifier}")]
        public IActionResult CancelByJobIdentifier(string jobIdentifier) => exportMonitor.Cancel(jobIdentifier) ? Ok() : NotFound();

        [HttpGet("status")]
        public ActionResult<ExportResponse> Status() => GetExportResponse();

        [HttpGet("errors")]
        public ActionResult<Dictionary<string, List<ErrorResponse>>> Errors() => exportMonitor.GetErrors();

        /// <summary>
        /// An empty export id means no export yet and is reported as null. Each monitored job is
        /// mapped to its short response under the same key.
        /// </summary>
        private ExportResponse GetExportResponse() => new ExportResponse
        {
            ExportId = exportMonitor.ExportId == Guid.Empty ? (Guid?)null : exportMonitor.ExportId,
            Jobs = exportMonitor.Jobs.ToDictionary(j => j.Key, j => mapper.Map<ExportJobResponseShort>(j.Value))
        };
    }
}
