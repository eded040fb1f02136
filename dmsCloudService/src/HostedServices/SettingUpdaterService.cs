/*
 * Keeps the export settings in line with the configured units. Before its loop starts, it makes
 * sure a settings file exists and loads it into the injected ExportMonitor. Every 30 seconds it
 * then refreshes UnitsCache and passes each distinct unit's connection and base flag to the
 * settings service.
 */
using dmsCloudService.Caches;
using dmsCloudService.DbLayer;
using dmsCloudService.Services.Interfaces;
using dmsCloudService.Services.Monitors;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace dmsCloudService.HostedServices
{
    public class SettingUpdaterService : HostedService
    {
        private readonly ILogger<SettingUpdaterService> log;
        private readonly UnitsCache unitsCache;
        private readonly ISettingsService settingsService;
        private readonly ExportMonitor exportMonitor;
        private readonly TimeSpan refreshDelay = new TimeSpan(0, 0, 30);

        public SettingUpdaterService(
            ILogger<SettingUpdaterService> log, 
            UnitsCache unitsCache,
            ISettingsService settingsService,
            ExportMonitor exportMonitor)
        {
            this.log = log ?? throw new ArgumentNullException(nameof(log));
            this.unitsCache = unitsCache ?? throw new ArgumentNullException(nameof(unitsCache));
            this.settingsService = settingsService ?? throw new ArgumentNullException(nameof(settingsService));
            this.exportMonitor = exportMonitor ?? throw new ArgumentNullException(nameof(exportMonitor));
        }

        protected override Task ExecuteAsync(CancellationToken cancellationToken)
        {
            // These two calls block inside StartAsync, so a failure here throws out of host
            // startup. The settings are also loaded before the host moves on to start the next
            // hosted service.
            settingsService.CreateSettingsFileIfEmpty().Wait();
            exportMonitor.ExportSettings = settingsService.GetSettingsFromFile().Result;
            return Task.Run(async () =>
            {
                cancellationToken.Register(() =>
                        log.LogDebug($"SettingUpdaterService background task is stopping."));

                while (!cancellationToken.IsCancellationRequested)
                {
                    try
                    {
                        await unitsCache.RefreshUnitSettings();
                        var units = unitsCache.GetUnits();
                        // Units are de-duplicated before the projection, so each distinct unit
                        // contributes one (Connection, IsBase) pair per pass.
                        await settingsService.UpdateSettings(units.Distinct().Select(y => (y.Connection, y.IsBase)));

                        Task.Delay(refreshDelay, cancellationToken).Wait(cancellationToken);
                    }
                    catch(Exception ex)
                    {
                        log.LogWarning($"An error has occurred in {nameof(SettingUpdaterService)}: {ex.Message}");
                        // After an error the loop waits errorDelay, one minute, instead of the
                        // 30-second refreshDelay, then retries the whole refresh.
                        Task.Delay(errorDelay, cancellationToken).Wait(cancellationToken);
                    }
                }
            });
        }
    }
}
