using System;

namespace CloudServiceClient.Messages.Responses
{
    /// <summary>
    /// An unit (statistics group) response.
    /// </summary>
    public class ExportUnitResponse
    {
        /// <summary>
        /// Gets or sets the last processed date of the unit.
        /// </summary>
        public DateTime? LastProcessed { get; set; }
    }
}
