using System;
using System.Collections.Generic;

namespace CloudServiceClient.Messages.Responses
{
    /// <summary>
    /// A response about the export job.
    /// </summary>
    public class ExportResponse
    {
        /// <summary>
        /// Gets or sets the id of the export job.
        /// </summary>
        public Guid? ExportId { get; set; }

        /// <summary>
        /// Gets or sets the export information for the jobs.
        /// </summary>
        public IDictionary<string, ExportJobResponse> Jobs { get; set; }
    } // class
} // namespace
