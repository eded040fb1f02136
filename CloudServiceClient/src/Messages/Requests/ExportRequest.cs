using System.Collections.Generic;

namespace CloudServiceClient.Messages.Requests
{
    /// <summary>
    /// An export request.
    /// </summary>
    public class ExportRequest
    {
        /// <summary>
        /// A collection of job identifiers to export.
        /// </summary>
        public IEnumerable<string> JobIdentifiers { get; set; }
    }
}
