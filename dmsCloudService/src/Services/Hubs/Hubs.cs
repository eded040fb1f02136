/*
 * SignalR hubs for pushing job, export and setting updates to connected clients. SettingsHub
 * registers each connection with ISettingNotificationsService when it opens and removes it when it
 * closes. The typed client interface lists what the server may call on those connections.
 */
using System;
using System.Threading.Tasks;
using dmsCloudService.Services.Interfaces;
using Microsoft.AspNetCore.SignalR;

namespace dmsCloudService.Services.Hubs
{
    // Job statuses after a job list (JobNotificationsService sends "JobsStatuses").
    public class JobsHub : Hub
    {
    }

    // Served at api/export-updates; nothing sends to it.
    public class ExportHub : Hub
    {
    }

    /// <summary>
    /// Typed so the server calls SettingsUpdated and HasCloudApiConnection as methods rather than
    /// by string name.
    /// </summary>
    public interface ISettingNotificationsHubClient
    {
        Task SettingsUpdated();
        Task HasCloudApiConnection(bool isConnected);
    }

    public class SettingsHub : Hub<ISettingNotificationsHubClient>
    {
        private readonly ISettingNotificationsService settingNotificationsService;

        public SettingsHub(ISettingNotificationsService settingNotificationsService)
        {
            this.settingNotificationsService = settingNotificationsService;
        }

        public override async Task OnConnectedAsync()
        {
            await settingNotificationsService.SubscribeToSettingUpdates(Context.ConnectionId);
            await base.OnConnectedAsync();
        }

        public override async Task OnDisconnectedAsync(Exception exception)
        {
            // Runs on every disconnect, with or without an exception, so each connection
            // subscribed on connect is also unsubscribed.
            await settingNotificationsService.UnsubscribeFromSettingUpdates(Context.ConnectionId);
            await base.OnDisconnectedAsync(exception);
        }
    }
}
