/*
 * Holds the DMS unit settings loaded from IUnitService and turns them into UnitResponse objects
 * whose user-facing names follow the export monitor's current language. RefreshUnitSettings must
 * complete before GetUnits or GetUnitByConnection, because both read UnitSettings, which stays
 * null until the first refresh. Channel lists are built with a deferred Select, so channel names
 * are localised when the caller enumerates them, using the language current at that moment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using dmsCloudService.Services.Interfaces;
using dmsCloudService.Services.Monitors;
using dmsCloudService.Services.Responses;
using dmsCloudService.Services.Settings;

namespace dmsCloudService.Caches
{
    public class UnitsCache
    {
        private readonly IUnitService unitService;
        private readonly ExportMonitor exportMonitor;

        public UnitsCache(IUnitService unitService, ExportMonitor exportMonitor)
        {
            this.unitService = unitService ?? throw new ArgumentNullException(nameof(unitService));
            this.exportMonitor = exportMonitor ?? throw new ArgumentNullException(nameof(exportMonitor));
        }

        /// <summary>
        /// Replaced as a whole on each refresh; null until RefreshUnitSettings has run once.
        /// </summary>
        public IEnumerable<UnitSetting> UnitSettings { get; private set; }

        public async Task RefreshUnitSettings()
        {
            UnitSettings = await unitService.GetDmsUnitSettings();
        }

        public IEnumerable<UnitResponse> GetUnits()
        {
            var response = new List<UnitResponse>();

            foreach (var setting in UnitSettings)
            {
                var unit = new UnitResponse
                {
                    Name = setting.Name,
                    Connection = setting.Connection,
                    NameUser = setting.GetNameUserByLanguage(exportMonitor.GetCurrentLanguage()),
                    Channels = setting.Channels.Select(Convert),
                    IsBase = setting.IsBase
                };
                response.Add(unit);
            }

            return response;
        }

        public UnitResponse GetUnitByConnection(string connection)
        {
            // If several settings share a connection string, the first matching one is used.
            var unitSetting = UnitSettings.FirstOrDefault(c => c.Connection == connection);
            if (unitSetting != null)
            {
                return new UnitResponse
                {
                    Name = unitSetting.Name,
                    Connection = unitSetting.Connection,
                    NameUser = unitSetting.GetNameUserByLanguage(
                        exportMonitor.GetCurrentLanguage()),
                    Channels = unitSetting.Channels.Select(Convert)
                };
            }

            // An unmatched connection yields an empty UnitResponse rather than null, so callers
            // must check its fields.
            return new UnitResponse();
        }

        private ChannelResponse Convert(ChannelSetting setting) => new ChannelResponse
        {
            Name = setting.Name,
            NameUser = setting.GetNameUserByLanguage(exportMonitor.GetCurrentLanguage()),
            Unit = setting.Unit
        };
    }
}
