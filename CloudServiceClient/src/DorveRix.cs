/*
 * Typed client for the export service's REST endpoints, built on ApiClient with paths relative to
 * the base address. Status queries return null when the service answers with a non-success status.
 * Start and cancel calls wrap the HTTP result in a Response with a success flag and a parsed body.
 * Network exceptions are not caught here and pass up to CloudExport.
 */
using System.Text;
using System.Threading.Tasks;

using Newtonsoft.Json;

using CloudServiceClient.Messages.Requests;
using CloudServiceClient.Messages.Responses;
using System.Net.Http;
using System.Collections.Generic;

namespace CloudServiceClient
{
    public class DorveRix : ApiClient
    {
        private const string StartExportUrl = "api/export/start";
        private const string CancelExportUrl = "api/export/cancel";
        /// <summary>
        /// The {0} placeholders here and in the job-status path are filled by string.Format with
        /// the identifier exactly as given.
        /// </summary>
        private const string CancelExportByIdentifierUrl = "api/export/cancel/by-job-identifier/{0}";
        private const string GetExportUrl = "api/export/status";
        private const string GetExportErrorsUrl = "api/export/errors";
        private const string GetDatabaseInfoUrl = "api/system/database";
        private const string GetJobsWithStatusesUrl = "api/jobs/with-statuses";
        private const string GetJobByIdentifierWithStatusesUrl = "api/jobs/{0}/with-statuses";

        public DorveRix(string baseAddress) : base(baseAddress)
        {

        }

        public async Task<Response> StartExport(IEnumerable<string> jobIdentifiers)
        {
            var exportRequest = new ExportRequest { JobIdentifiers = jobIdentifiers };
            // The request body is ExportRequest serialized as UTF-8 JSON.
            var requestContent = new StringContent(JsonConvert.SerializeObject(exportRequest), Encoding.UTF8, "application/json");
            var startExportResponse = await Post(StartExportUrl, requestContent);

            var response = new Response { IsSuccessful = startExportResponse.IsSuccessStatusCode };
            // The body is read for both outcomes. A success parses it as ExportResponse, a failure
            // parses it as ErrorResponse, and the other field stays null.
            var startExportResponseContent = await startExportResponse.Content.ReadAsStringAsync();
            response.ExportResponse = startExportResponse.IsSuccessStatusCode ? JsonConvert.DeserializeObject<ExportResponse>(startExportResponseContent) : null;
            response.ErrorResponse = !startExportResponse.IsSuccessStatusCode ? JsonConvert.DeserializeObject<ErrorResponse>(startExportResponseContent) : null;

            return response;
        }

        public async Task<Response> CancelExport()
        {
            // Sent with no request body.
            var cancelExportResponse = await Post(CancelExportUrl, null);

            var response = new Response { IsSuccessful = cancelExportResponse.IsSuccessStatusCode };
            if (cancelExportResponse.IsSuccessStatusCode)
            {
                var cancelExportResponseContent = await cancelExportResponse.Content.ReadAsStringAsync();
                response.ExportResponse = cancelExportResponse.IsSuccessStatusCode ? JsonConvert.DeserializeObject<ExportResponse>(cancelExportResponseContent) : null;
            }
            else
            {
                // A failed cancel does not read the reply. It gets this fixed error saying that no
                // export is active.
                response.ErrorResponse = new ErrorResponse
                {
                    Type = "Error",
                    Header = "Export can not be canceled",
                    Messages = new List<string> { "There is no active exports" }
                };
            }

            return response;
        }

        public async Task<ExportResponse> GetExportInfo()
        {
            // Null on a non-success status, which CloudExport reads as no export running.
            return await Get<ExportResponse>(GetExportUrl);
        }

        public async Task<Dictionary<string, List<ErrorResponse>>> GetExportErrors()
        {
            // Keyed by job identifier, as CloudExport looks the errors up.
            return await Get<Dictionary<string, List<ErrorResponse>>>(GetExportErrorsUrl);
        }

        public async Task<DatabaseInfoResponse> GetDatabaseInfo()
        {
            return await Get<DatabaseInfoResponse>(GetDatabaseInfoUrl);
        }

        public async Task<IEnumerable<JobResponse>> GetJobsWithStatuses()
        {
            return await Get<IEnumerable<JobResponse>>(GetJobsWithStatusesUrl);
        }

        public async Task<JobResponse> GetJobByIdentifierWithStatuses(string identifier)
        {
            return await Get<JobResponse>(string.Format(GetJobByIdentifierWithStatusesUrl, identifier));
        }

        public async Task<Response> CancelExportByIdentifier(string jobIdentifier)
        {
            var cancelExportResponse = await Post(string.Format(CancelExportByIdentifierUrl, jobIdentifier), null);

            // Only the status is kept, and the reply body is not read.
            return new Response { IsSuccessful = cancelExportResponse.IsSuccessStatusCode };
        }
    }
}
