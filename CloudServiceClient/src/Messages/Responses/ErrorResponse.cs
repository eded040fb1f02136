using System.Collections.Generic;

namespace CloudServiceClient.Messages.Responses
{
    /// <summary>
    /// An error response.
    /// </summary>
    public class ErrorResponse
    {
        /// <summary>
        /// Gets or sets the type of error.
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// Gets or sets the error header.
        /// </summary>
        public string Header { get; set; }

        /// <summary>
        /// Gets or sets the error message.
        /// </summary>
        public IEnumerable<string> Messages { get; set; }

        /// <summary>
        /// Gets the composed error message.
        /// </summary>
        public string ErrorMessage => string.Join("\n", Messages);
    }
}
