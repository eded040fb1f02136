/*
 * Wires the export service into dependency injection and holds two conversions used by the
 * services. ConfigureServices registers every repository, API client and service as a singleton.
 * The SQL connection string and both API addresses come from the caller, while further settings
 * are read from IConfiguration when each service is first resolved. ToApiRequest turns a cloud job
 * into the export request shape, and ToDateTimeOffset labels a DateTime as UTC.
 */
using System;
using System.IO;
using System.Linq;
using dmsCloudService.ApiClient;
using dmsCloudService.ApiClient.Responses;
using dmsCloudService.DbLayer;
using dmsCloudService.DbLayer.Repositories;
using dmsCloudService.DbLayer.Repositories.Interfaces;
using dmsCloudService.Services.Interfaces;
using dmsCloudService.Services.Monitors;
using dmsCloudService.Services.Requests;
using dmsCloudService.Services.Settings;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace dmsCloudService.Services.Extensions
{
    public static class ServiceCollectionExtensions
    {
        // Every service of src/Services. Singletons: the hosted services and UnitsCache hold them, and JobService's
        // event must reach the one JobNotificationsService.
        public static void ConfigureServices(this IServiceCollection services, string connectionString, Uri cloudUrl, Uri authUrl)
        {
            services.AddSingleton<ExportMonitor>();
            // One SqlDatabase built from the connection string is shared by all repositories.
            services.AddSingleton(new SqlDatabase(connectionString));
            services.AddSingleton<IJobRepository, JobRepository>();
            services.AddSingleton<IUnitRepository, UnitRepository>();
            services.AddSingleton<IChannelRepository, ChannelRepository>();
            services.AddSingleton<IChannelDataRepository, ChannelDataRepository>();
            services.AddSingleton<IEventRepository, EventRepository>();
            services.AddSingleton<IJobPropertyRepository, JobPropertyRepository>();
            services.AddSingleton<IAggregationRepository, AggregationRepository>();
            // Built at registration time, unlike the factories below, which run on first use.
            services.AddSingleton<IDmsCloudApiClient>(new DmsCloudApiClient(cloudUrl));
            services.AddSingleton<IAuthApiClient>(sp =>
            {
                var config = sp.GetRequiredService<IConfiguration>();
                // The client id and secret come from configuration, which is why
                // GetAccessTokenByClientCredentials needs no arguments.
                return new AuthApiClient(authUrl, config["DmsAuthApi:ClientId"], config["DmsAuthApi:ClientSecret"]);
            });
            services.AddSingleton<ILicenseService>(sp =>
            {
                var config = sp.GetRequiredService<IConfiguration>();
                var service = new LicenseService(sp.GetRequiredService<IAuthApiClient>());
                // A missing setting keeps LicenseService's own default path instead of setting it
                // to null.
                service.LicenseFilePath = config["License:LicenseFilePath"] ?? service.LicenseFilePath;
                service.LicenseIdFilePath = config["License:LicenseIdFilePath"] ?? service.LicenseIdFilePath;
                return service;
            });
            services.AddSingleton<ISettingsService>(sp => new SettingsService(
                Path.Combine(AppContext.BaseDirectory, sp.GetRequiredService<IConfiguration>()["ExportSettings:FilePath"] ?? "exportSettings.json"),
                sp.GetRequiredService<ExportMonitor>()));
            services.AddSingleton<IUnitService, UnitService>();
            services.AddSingleton<IAuthService, AuthService>();
            services.AddSingleton<IJobService, JobService>();
            services.AddSingleton<IJobNotificationsService, JobNotificationsService>();
            services.AddSingleton<IChannelService, ChannelService>();
            services.AddSingleton<IDataExportService, DataExportService>();
            services.AddSingleton<ISettingNotificationsService, SettingNotificationsService>();
        }

        /// <summary>
        /// Copies ids, names, times and each channel's LastProcessed. Other channel fields, such as
        /// RequiresSpecialPrivileges, are not carried over.
        /// </summary>
        public static ExportJobDataRequestApi ToApiRequest(this CloudJobResponse cloudJob) => new ExportJobDataRequestApi
        {
            Id = cloudJob.Id,
            Identifier = cloudJob.Identifier,
            Name = cloudJob.Name,
            StartTime = cloudJob.StartTime,
            StopTime = cloudJob.StopTime,
            Units = cloudJob.Units.Select(u => new ExportUnitRequestApi
            {
                Id = u.Id,
                Connection = u.Connection,
                Channels = u.Channels.Select(c => new ExportChannelRequestApi { Id = c.Id, Name = c.Name, LastProcessed = c.LastProcessed }).ToList()
            }).ToList()
        };

        /// <summary>
        /// SpecifyKind relabels the value without converting it. So a local 10:00 becomes 10:00
        /// +00:00, not shifted by the machine's offset.
        /// </summary>
        public static DateTimeOffset ToDateTimeOffset(this DateTime dateTime) => new DateTimeOffset(DateTime.SpecifyKind(dateTime, DateTimeKind.Utc));
    }
}
