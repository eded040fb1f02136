namespace CloudServiceClient.Messages.Responses
{
    /// <summary>
    /// A response, a response about export or an error response.
    /// </summary>
    public class Response
    {
        /// <summary>
        /// Gets or sets a value indicating whether the response was successful.
        /// </summary>
        public bool IsSuccessful { get; set; }

        /// <summary>
        /// Gets or sets the response about the export.
        /// </summary>
        public ExportResponse ExportResponse { get; set; }

        /// <summary>
        /// Gets or sets the error response.
        /// </summary>
        public ErrorResponse ErrorResponse { get; set; }
    } // class
} // namespace
