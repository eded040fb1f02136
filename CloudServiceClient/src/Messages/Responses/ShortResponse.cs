using CloudServiceClient.Enums;
using System.Collections.Generic;

namespace CloudServiceClient.Messages.Responses
{
    /// <summary>
    /// A short response about the export job.
    /// </summary>
    public class ShortResponse
    {
        /// <summary>
        /// A new response reports Error until a state is set, so an unfilled response never looks
        /// like an export in progress.
        /// </summary>
        public ExportStates ExportState { get; set; } = ExportStates.Error;
        /// <summary>
        /// Percent from 0 upward, matching the value GetExportState produces; it stays 0 unless
        /// exporting.
        /// </summary>
        public double Progress { get; set; }
        /// <summary>
        /// Get export warnings.
        /// </summary>
        public List<string> Warnings { get; set; } = new List<string>();
        /// <summary>
        /// Get export errors.
        /// </summary>
        public List<string> Errors { get; set; } = new List<string>();
        /// <summary>
        /// Gets or sets the export password encrypting the one job.
        /// </summary>
        public string OneJobPassword { get; set; }

        /// <summary>
        /// Gets or sets the url to where  the export password could be downloaded.
        /// </summary>
        public string OneJobPasswordLink { get; set; }
    } // class
} // namespace
