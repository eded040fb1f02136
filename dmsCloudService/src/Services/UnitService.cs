/*
 * Builds the unit list offered for export settings. It takes every distinct unit connection in the
 * DMS database with its channels, then appends the settings pseudo-units. Events gets one channel
 * per EventType name, and the other pseudo-units get none.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using dmsCloudService.Common.Enums;
using dmsCloudService.DbLayer;
using dmsCloudService.Services.Interfaces;
using dmsCloudService.Services.Settings;

namespace dmsCloudService.Services
{
    // The units DMS knows (every unit and channel of the DMS database's jobs) and the pseudo-units of the
    // export settings; the "Events" pseudo-unit has one channel per event type.
    public class UnitService : IUnitService
    {
        private readonly SqlDatabase db;

        public UnitService(SqlDatabase db) => this.db = db;

        public async Task<IEnumerable<UnitSetting>> GetDmsUnitSettings()
        {
            var units = await db.Query("SELECT DISTINCT [Connection], [Name] FROM [JobUnits]");
            var channels = await db.Query("SELECT DISTINCT [UnitConnection], [Name], [Unit] FROM [JobChannels]");
            // DISTINCT over Connection and Name can give several rows per connection. Example:
            // (C1,"A") and (C1,"B") become one unit C1 named from whichever row comes first.
            return units.GroupBy(u => (string)u["Connection"]).Select(u => new UnitSetting
            {
                Connection = u.Key,
                Name = (string)u.First()["Name"],
                Channels = channels.Where(c => (string)c["UnitConnection"] == u.Key)
                    .Select(c => new ChannelSetting { Name = (string)c["Name"], Unit = (string)c["Unit"] }).ToList()
            }).Concat(SettingsService.PseudoUnits.Select(p => new UnitSetting
            {
                Connection = p,
                Name = p,
                Channels = p == "Events" ? Enum.GetNames(typeof(EventType)).Select(n => new ChannelSetting { Name = n }).ToList() : new List<ChannelSetting>()
            })).ToList();
        }
    }
}
