namespace CloudServiceClient.Enums
{
    /// <summary>
    /// Export states
    /// </summary>
    public enum ExportStates
    {
        /// <summary>
        /// Job is being exported.
        /// </summary>
        Exporting,
        /// <summary>
        /// Exporting completed.
        /// </summary>
        Completed,
        /// <summary>
        /// Exporting error, for example: server cannot be reached.
        /// </summary>
        Error
    }
}
