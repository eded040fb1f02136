/*
 * Builds the list of channels to export for given jobs by combining channels stored in the
 * database with the selection in the export monitor's current export setting. The job-level method
 * asks the unit repository for each job's units and calls the per-unit method for each,
 * concatenating results in job order and then unit order. The per-unit method filters the unit's
 * stored channels by that unit's setting, maps each to an ExportChannelResponse with AutoMapper,
 * sets its RequiresSpecialPrivileges flag, and wraps it with the job and unit it came from.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using dmsCloudService.DbLayer.Repositories.Interfaces;
using dmsCloudService.Services.Interfaces;
using dmsCloudService.Services.Monitors;
using dmsCloudService.Services.Responses;
using dmsCloudService.Services.Settings;

namespace dmsCloudService.Services
{
    public class ChannelService : IChannelService
    {
        private readonly IUnitRepository unitRepository;
        private readonly IChannelRepository channelRepository;
        private readonly ExportMonitor exportMonitor;
        private readonly IMapper mapper;

        public ChannelService(IUnitRepository unitRepository, IChannelRepository channelRepository,
            ExportMonitor exportMonitor, IMapper mapper)
        {
            this.unitRepository = unitRepository ?? throw new ArgumentNullException(nameof(unitRepository));
            this.channelRepository = channelRepository ?? throw new ArgumentNullException(nameof(channelRepository));
            this.exportMonitor = exportMonitor ?? throw new ArgumentNullException(nameof(exportMonitor));
            this.mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
        }

        public async Task<IList<ExportChannel>> GetExportChannelsByJobIdentifiers(IEnumerable<string> jobIdentifiers)
        {
            var exportChannels = new List<ExportChannel>();

            foreach (var jobIdentifier in jobIdentifiers)
            {
                var units = await unitRepository.GetUnitsByJobIdentifier(jobIdentifier);
                foreach (var unit in units)
                {
                    // The export setting is read again inside each per-unit call, so a setting
                    // change mid-loop affects only later units.
                    var unitChannels = await GetExportChannelsByJobIdentifiersAndUnitConnection(jobIdentifier, unit.Connection);

                    exportChannels.AddRange(unitChannels);
                }
            }

            return exportChannels;
        }

        public async Task<IList<ExportChannel>> GetExportChannelsByJobIdentifiersAndUnitConnection(string jobIdentifier, string unitConnection)
        {
            var exportChannels = new List<ExportChannel>();
            var exportSettings = exportMonitor.GetCurrentExportSetting();

            // With no current export setting or no unit list, nothing is exported for this unit
            // and an empty list is returned.
            if (exportSettings?.Units != null)
            {
                var channels = await channelRepository.GetUnitChannels(jobIdentifier, unitConnection);
                var unitSettings = exportSettings.Units.FirstOrDefault(c => c.Connection == unitConnection);
                // Filter order: a unit absent from the settings exports all channels;
                // AllChannels.Selected exports all; None exports none; otherwise only channels
                // whose name appears in the unit's channel settings. Example: stored channels A
                // and B with settings listing only A gives just A.
                var filteredChannels = unitSettings == null
                    ? channels
                    : unitSettings.AllChannels.Selected
                        ? channels
                        : unitSettings.None
                            ? Enumerable.Empty<DbLayer.Entities.Channel>()
                            : channels.Where(_ => unitSettings.Channels.Any(u => _.Name == u.Name));

                foreach (var channelToExport in filteredChannels)
                {
                    // Maps the first stored channel with this name, so duplicate names map to the
                    // same entity.
                    var channel = mapper.Map<ExportChannelResponse>(channels.First(c => c.Name == channelToExport.Name));

                    if (unitSettings != null)
                    {
                        if (unitSettings.AllChannels.Selected)
                        {
                            // A unit-wide privilege flag overrides per-channel settings; otherwise
                            // per-channel values apply, defaulting to false for channels with no
                            // entry.
                            if (unitSettings.AllChannels.RequiresSpecialPrivileges)
                            {
                                channel.RequiresSpecialPrivileges = true;
                            }
                            else
                            {
                                var channelSetting = unitSettings.Channels.FirstOrDefault(c => c.Name == channelToExport.Name);
                                if (channelSetting != null)
                                {
                                    channel.RequiresSpecialPrivileges = channelSetting.RequiresSpecialPrivileges;
                                }
                                else
                                {
                                    channel.RequiresSpecialPrivileges = false;
                                }
                            }
                        }
                        else
                        {
                            // First cannot fail here, because the filter above kept only channels
                            // with a matching name in unitSettings.Channels.
                            var channelSetting = unitSettings.Channels.First(c => c.Name == channelToExport.Name);
                            channel.RequiresSpecialPrivileges = channelSetting.RequiresSpecialPrivileges;
                        }
                    }
                    else
                    {
                        // Units with no entry in the export setting never require special
                        // privileges.
                        channel.RequiresSpecialPrivileges = false;
                    }

                    var channelToAdd = new ExportChannel
                    {
                        JobIdentifier = jobIdentifier,
                        UnitConnection = unitConnection,
                        Channel = channel
                    };

                    exportChannels.Add(channelToAdd);
                }
            }

            return exportChannels;
        }
    }
}
