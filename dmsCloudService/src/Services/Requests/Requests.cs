/*
 * Request shapes: the job identifiers to export, one unit's channel choice (None, all or listed
 * channels, as in ExportUnitSettings), and a nested job, unit and channel form in which each
 * channel's LastProcessed travels as text.
 */
using System;
using System.Collections.Generic;
using dmsCloudService.Services.Settings;

namespace dmsCloudService.Services.Requests
{
    public class ExportJobDataRequest
    {
        public IEnumerable<string> JobIdentifiers { get; set; }
    }

    public class SelectChannelsRequest
    {
        public string Connection { get; set; }
        public bool None { get; set; }
        public AllChannelsSetting AllChannels { get; set; }
        public List<ChannelExportSetting> Channels { get; set; }
    }

    // The cloud job as the export blocks send it.
    public class ExportJobDataRequestApi
    {
        public int Id { get; set; }
        public string Identifier { get; set; }
        public string Name { get; set; }
        public DateTime? StartTime { get; set; }
        public DateTime? StopTime { get; set; }
        public List<ExportUnitRequestApi> Units { get; set; }
    }

    public class ExportUnitRequestApi
    {
        public int Id { get; set; }
        public string Connection { get; set; }
        public List<ExportChannelRequestApi> Channels { get; set; }
    }

    public class ExportChannelRequestApi
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string LastProcessed { get; set; }
    }
}
