/*
 * Response shapes returned by the export service. They cover generic success-or-error results, job
 * status flags, unit and channel listings, and per-job export progress. ExportJobResponse adds the
 * error list to ExportJobResponseShort. ExportResponse therefore reports progress without errors,
 * and errors come from their own query.
 */
using System;
using System.Collections.Generic;
using dmsCloudService.Services.Enums;
using dmsCloudService.Services.Settings;

namespace dmsCloudService.Services.Responses
{
    /// <summary>
    /// On success Item carries the value; otherwise Error describes the failure.
    /// ExportMonitor.LicenseResponse holds one.
    /// </summary>
    public class ResponseItem<T>
    {
        public bool IsSuccessful { get; set; }
        public T Item { get; set; }
        public ErrorResponse Error { get; set; }
    }

    public class ErrorResponse
    {
        /// <summary>
        /// ExportMonitor.IsJobFailed treats only the Error type as failure.
        /// </summary>
        public ErrorResponseType Type { get; set; }
        public string Header { get; set; }
        public IEnumerable<string> Messages { get; set; }
    }

    /// <summary>
    /// The shape sent to hub clients in the "JobsStatuses" message.
    /// </summary>
    public class JobResponse
    {
        public string Identifier { get; set; }
        public string Name { get; set; }
        public DateTime? StartTime { get; set; }
        public DateTime? StopTime { get; set; }
        public bool IsLive { get; set; }
        public bool IsStarted { get; set; }
        public bool IsPaused { get; set; }
        public bool IsFailed { get; set; }
        public bool IsCompleted { get; set; }
        public bool CanBeReexported { get; set; }
        public bool IsDisabled { get; set; }
        public bool AllSettingsNone { get; set; }
    }

    public class UnitResponse
    {
        public string Name { get; set; }
        public string Connection { get; set; }
        public string NameUser { get; set; }
        public IEnumerable<ChannelResponse> Channels { get; set; }
        public bool IsBase { get; set; }
    }

    public class ChannelResponse
    {
        public string Name { get; set; }
        public string NameUser { get; set; }
        public string Unit { get; set; }
    }

    public class ExportChannelResponse
    {
        public string Name { get; set; }
        public bool RequiresSpecialPrivileges { get; set; }
        public bool IsPaused { get; set; }
    }

    public class ExportUnitResponse
    {
        /// <summary>
        /// Null after ClearExportBlock, or when SetLastProcessedForUnitByIdentifier could not parse
        /// the text.
        /// </summary>
        public DateTime? LastProcessed { get; set; }
    }

    // The monitor's record of one exported job; Errors stay in the service (api/export/errors).
    public class ExportJobResponse : ExportJobResponseShort
    {
        public List<ErrorResponse> Errors { get; set; } = new List<ErrorResponse>();
    }

    public class ExportJobResponseShort
    {
        public bool IsCompleted { get; set; }
        public bool HasErrors { get; set; }
        public string OneJobPassword { get; set; }
        public string OneJobPasswordLink { get; set; }
        /// <summary>
        /// Keyed by unit connection; ExportMonitor fills it with a ConcurrentDictionary.
        /// </summary>
        public IDictionary<string, ExportUnitResponse> Units { get; set; }
    }

    public class ExportResponse
    {
        /// <summary>
        /// Nullable, so a response can carry no export id.
        /// </summary>
        public Guid? ExportId { get; set; }
        public IDictionary<string, ExportJobResponseShort> Jobs { get; set; }
    }

    public class SelectChannelsResponse
    {
        public string Connection { get; set; }
        public bool None { get; set; }
        public AllChannelsSetting AllChannels { get; set; }
        public List<ChannelExportSetting> Channels { get; set; }
    }
}
