/*
 * Keeps the export settings JSON file and mirrors it into the ExportMonitor. Start with
 * CreateSettingsFileIfEmpty, because GetSettingsFromFile reads the file directly. UpdateSettings
 * reads the file, appends any unit connections it lacks, saves, and always publishes the result to
 * the monitor.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using dmsCloudService.Services.Interfaces;
using dmsCloudService.Services.Monitors;
using Newtonsoft.Json;

namespace dmsCloudService.Services.Settings
{
    // The export settings file (JSON); a new file holds the pseudo-units, each with all channels selected.
    public class SettingsService : ISettingsService
    {
        /// <summary>
        /// UnitService lists the same pseudo-units alongside the DMS units.
        /// </summary>
        public static readonly string[] PseudoUnits = { "DC", "WV", "BHC", "BHP", "Events", "Job Properties" };
        private readonly string filePath;
        private readonly ExportMonitor exportMonitor;
        /// <summary>
        /// Serialises file reads and writes made through this instance only.
        /// </summary>
        private readonly object sync = new object();

        public SettingsService(string filePath, ExportMonitor exportMonitor)
        {
            this.filePath = filePath;
            this.exportMonitor = exportMonitor;
        }

        public Task CreateSettingsFileIfEmpty()
        {
            lock (sync)
            {
                // Only a missing or zero-length file is replaced; any other content is left
                // untouched.
                if (!File.Exists(filePath) || new FileInfo(filePath).Length == 0)
                {
                    Save(new ExportSettings { Units = PseudoUnits.Select(NewUnit).ToList() });
                }
            }
            return Task.CompletedTask;
        }

        public Task<ExportSettings> GetSettingsFromFile()
        {
            lock (sync)
            {
                // File.ReadAllText throws when the file is missing.
                return Task.FromResult(JsonConvert.DeserializeObject<ExportSettings>(File.ReadAllText(filePath)));
            }
        }

        // Units new to DMS get an entry; the monitor then works from the updated settings.
        public async Task UpdateSettings(IEnumerable<(string Connection, bool IsBase)> units)
        {
            var settings = await GetSettingsFromFile();
            // Example: file has DC and Events; input ("U1",true), ("U1",false), ("DC",false) gives
            // added = [U1]. Distinct keeps a connection listed twice from being added twice.
            var added = units.Select(c => c.Connection).Distinct().Where(c => settings.Units.All(u => u.Connection != c)).ToList();
            if (added.Count > 0)
            {
                settings.Units.AddRange(added.Select(NewUnit));
                lock (sync) Save(settings);
            }
            // Set even when nothing was added, so the monitor always holds what the file now says.
            exportMonitor.ExportSettings = settings;
        }

        /// <summary>
        /// New units start with all channels selected and None false.
        /// </summary>
        private static ExportUnitSettings NewUnit(string connection) =>
            new ExportUnitSettings { Connection = connection, AllChannels = new AllChannelsSetting { Selected = true } };

        private void Save(ExportSettings settings) => File.WriteAllText(filePath, JsonConvert.SerializeObject(settings, Formatting.Indented));
    }
}
