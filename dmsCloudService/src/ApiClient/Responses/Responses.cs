/*
 * Shapes that the JSON from the cloud and login APIs is deserialized into. A cloud job nests its
 * units and each unit nests its channels, each level carrying the cloud's integer Id.
 * ApiResponseItem wraps login API results with a success flag, a payload and a message.
 */
using System;
using System.Collections.Generic;

namespace dmsCloudService.ApiClient.Responses
{
    public class ApiResponseItem<T>
    {
        public bool IsSuccessful { get; set; }
        public T Item { get; set; }
        public string Message { get; set; }
    }

    public class CloudJobResponse
    {
        public int Id { get; set; }
        public string Identifier { get; set; }
        public string Name { get; set; }
        public DateTime? StartTime { get; set; }
        public DateTime? StopTime { get; set; }
        /// <summary>
        /// Starts empty, so a payload without this field gives an empty list rather than null. An
        /// explicit JSON null still replaces it with null.
        /// </summary>
        public IList<CloudUnitResponse> Units { get; set; } = new List<CloudUnitResponse>();
    }

    public class CloudUnitResponse
    {
        public int Id { get; set; }
        public string Connection { get; set; }
        public string LastProcessed { get; set; }
        /// <summary>
        /// Same default as Units: the list stays empty unless the JSON sets it.
        /// </summary>
        public IList<CloudChannelResponse> Channels { get; set; } = new List<CloudChannelResponse>();
    }

    public class CloudChannelResponse
    {
        public int Id { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Kept as text, and ToApiRequest copies it unchanged into ExportChannelRequestApi.
        /// </summary>
        public string LastProcessed { get; set; }
        public bool RequiresSpecialPrivileges { get; set; }
    }

    public class CloudJobShortResponse
    {
        public int Id { get; set; }
        public string Identifier { get; set; }
        public DateTime? StopTime { get; set; }
    }

    public class OneJobPasswordResponse
    {
        public string Password { get; set; }
    }

    public class ModificationDateTimeApiResponse
    {
        public DateTime ModificationDateTimeUtc { get; set; }
    }

    public class EventWithDateTimeFormatApiResponse
    {
        public IEnumerable<ModificationDateTimeApiResponse> Events { get; set; }
    }

    public class JobPropertiesWithDateTimeFormatApiResponse
    {
        public IEnumerable<ModificationDateTimeApiResponse> JobProperties { get; set; }
    }

    public class DatabaseInfoResponse
    {
        public double SizeMb { get; set; }
        public double SizeGb { get; set; }
        public int LimitGb { get; set; }
        public double LimitUsedPct { get; set; }
    }
}
