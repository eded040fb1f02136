using System.Collections.Generic;

namespace CloudServiceClient.Messages.Responses
{
    /// <summary>
    /// A response about one export job.
    /// </summary>
    public class ExportJobResponse
    {
        /// <summary>
        /// Returns true if the export job is completed.
        /// </summary>
        public bool IsCompleted { get; set; }

        /// <summary>
        /// Returs true if the export job contains some errors.
        /// </summary>
        public bool HasErrors { get; set; }
        
        /// <summary>
        /// Gets or sets the export password encrypting the one job.
        /// </summary>
        public string OneJobPassword { get; set; }

        /// <summary>
        /// Gets or sets the url to where  the export password could be downloaded.
        /// </summary>
        public string OneJobPasswordLink { get; set; }

        /// <summary>
        /// Gets or sets the units (statistics groups) of the export job.
        /// </summary>
        public Dictionary<string, ExportUnitResponse> Units { get; set; }
    } // class
} // namespace
