/*
 * Pushes setting-related notifications to SignalR clients in one group: a settings-updated call
 * when Notify is invoked or the export monitor raises LanguageChanged, and a cloud-API connection
 * flag from a background polling loop. Clients join or leave the group by connection id. The
 * constructor subscribes to LanguageChanged and starts the polling loop at once, and Dispose
 * cancels the loop and waits for it to end.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using dmsCloudService.Services.Interfaces;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.Logging;
using dmsCloudService.Services.Hubs;
using dmsCloudService.Services.Monitors;
using dmsCloudService.ApiClient;

namespace dmsCloudService.Services
{
    public class SettingNotificationsService : ISettingNotificationsService, IDisposable
    {
        /// <summary>
        /// Pause after each ping, so a new ping starts about every ten seconds plus however long
        /// the ping itself takes.
        /// </summary>
        private const int UpdatesMonitorIntervalMs = 10000;

        private const string SettingNotificationsGroupName = "SettingNotifications";

        private readonly ILogger<SettingNotificationsService> log;

        private readonly IHubContext<SettingsHub, ISettingNotificationsHubClient> hubContext;

        private readonly IDmsCloudApiClient dmsCloudApiClient;

        private readonly ExportMonitor exportMonitor;

        /// <summary>
        /// The polling loop started in the constructor; Dispose waits on it.
        /// </summary>
        private readonly Task notificationsTask;

        private readonly CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();

        public SettingNotificationsService(
            ILogger<SettingNotificationsService> log,
            IHubContext<SettingsHub, ISettingNotificationsHubClient> hubContext,
            IDmsCloudApiClient dmsCloudApiClient,
            ExportMonitor exportMonitor)
        {
            this.log = log ?? throw new ArgumentNullException(nameof(log));
            this.hubContext = hubContext ?? throw new ArgumentNullException(nameof(hubContext));
            this.dmsCloudApiClient = dmsCloudApiClient ?? throw new ArgumentNullException(nameof(dmsCloudApiClient));
            this.exportMonitor = exportMonitor ?? throw new ArgumentNullException(nameof(exportMonitor));
            // Notify about settings update when export monitor language changes
            this.exportMonitor.LanguageChanged += async (sender, language) => await this.SetLanguageHandler(sender, language);
            // The loop starts on the thread pool as soon as the service is constructed, before any
            // client has joined the group.
            this.notificationsTask = Task.Run(() => this.StartMonitorUpdates(this.cancellationTokenSource.Token));
        }

        /// <summary>
        /// sender and language are unused; any language change leads to the same SettingsUpdated
        /// call that Notify makes.
        /// </summary>
        private async Task SetLanguageHandler(object sender, Enums.Language language)
        {
            // Report about SettingsUpdated
            await this.hubContext.Clients.Group(SettingNotificationsGroupName).SettingsUpdated();
        }

        /// <summary>
        /// Subscribes the client to receive settings updates when it changes.
        /// </summary>
        public async Task SubscribeToSettingUpdates(string connectionId)
        {
            // Group membership is keyed by the SignalR connection id that the caller passes in.
            await this.hubContext.Groups.AddToGroupAsync(connectionId, SettingNotificationsGroupName);
        }

        /// <summary>
        /// Unsubscribes the client to receive settings updates when it changes.
        /// </summary>
        public async Task UnsubscribeFromSettingUpdates(string connectionId)
        {
            await this.hubContext.Groups.RemoveFromGroupAsync(connectionId, SettingNotificationsGroupName);
        }
        public async Task Notify()
        {
            await this.hubContext.Clients.Group(SettingNotificationsGroupName).SettingsUpdated();
        }

        /// <summary>
        /// Uses a loop to check if cloud api is available or not.
        /// </summary>
        /// <param name="cancellationToken"></param>
        private async Task StartMonitorUpdates(CancellationToken cancellationToken)
        {
            // Cancellation is checked only here, once per pass.
            while (!cancellationToken.IsCancellationRequested)
            {
                // Ping only once for ~ UpdatesMonitorIntervalMs milliseconds
                var isConnected = await this.dmsCloudApiClient.PingCloudApi();
                // The flag is sent on every pass, not only when connectivity changes.
                if (isConnected)
                {
                    await this.hubContext.Clients.Group(SettingNotificationsGroupName)
                        .HasCloudApiConnection(true);
                }
                else
                {
                    await this.hubContext.Clients.Group(SettingNotificationsGroupName)
                        .HasCloudApiConnection(false);
                }

                // The delay is not given the token, so a cancel that arrives during it is seen
                // only after the full interval ends.
                await Task.Delay(UpdatesMonitorIntervalMs);
            }
        }

        public void Dispose()
        {
            this.cancellationTokenSource?.Cancel();
            // Wait blocks until the loop next checks the token, which can take up to a ping plus
            // the full delay; an exception thrown inside the loop comes out here wrapped in an
            // AggregateException.
            this.notificationsTask?.Wait();
        }
    }
}
