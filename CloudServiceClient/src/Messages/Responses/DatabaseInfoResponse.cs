namespace CloudServiceClient.Messages.Responses
{
    /// <summary>
    /// Response for a database info request.
    /// </summary>
    public class DatabaseInfoResponse
    {
        /// <summary>
        /// Gets or sets the amount of storage space in use by the live one job file database, in MB.
        /// </summary>
        public double SizeMb { get; set; }

        /// <summary>
        /// Gets or sets the amount of storage space in use by the live one job file database, in GB.
        /// </summary>
        public double SizeGb { get; set; }

        /// <summary>
        /// Gets or sets the limit of storage space that the live one job file database is entitled to use, in GB.
        /// </summary>
        public int LimitGb { get; set; }

        /// <summary>
        /// Gets or sets the percentage of the storage space limit that is currently in use by the live one job file database.
        /// </summary>
        public double LimitUsedPct { get; set; }
    }
}
