/*
 * Wires up the web host. It reads four configuration values and registers logging, mapping, the
 * application's services, SignalR, MVC, Swagger and two background updaters. It then builds the
 * request pipeline: static files, CORS, three SignalR hubs, MVC routes, OpenAPI and the React
 * single-page app. The settings updater is registered before the job updater, so the host starts
 * it first.
 */
using System;
using System.Reflection;
using dmsCloudService.Caches;
using dmsCloudService.Extensions;
using dmsCloudService.HostedServices;
using dmsCloudService.Services.Extensions;
using dmsCloudService.Services.Hubs;
using dmsCloudService.Services.Interfaces;
using dmsCloudService.Services.Monitors;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.SpaServices.ReactDevelopmentServer;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Converters;
using Serilog.Events;

namespace dmsCloudService
{
    public class Startup
    {
        private readonly LogEventLevel minimumLevel;
        private readonly string dmsDatabaseConnectionString;
        private readonly Uri dmsCloudApiCloudUrl;
        private readonly Uri dmsAuthApiUrl;

        public Startup(IConfiguration configuration)
        {
            // GetValue returns the type's default when a key is missing. That means the Verbose
            // level here, and null for the connection string and both URLs.
            minimumLevel = configuration.GetSection("Logging").GetValue<LogEventLevel>("MinimumLevel");
            dmsDatabaseConnectionString = configuration.GetSection("DmsDatabase").GetValue<string>("ConnectionString");
            dmsCloudApiCloudUrl = configuration.GetSection("DmsCloudApi").GetValue<Uri>("CloudUrl");
            dmsAuthApiUrl = configuration.GetSection("DmsAuthApi").GetValue<Uri>("BaseUrl");
        }

        // This method gets called by the runtime. Use this method to add services to the container.
        public void ConfigureServices(IServiceCollection services)
        {
            services.AddSignalR(options =>
                {
                    options.EnableDetailedErrors = true;
                    options.KeepAliveInterval = TimeSpan.FromSeconds(10);
                })
                .AddNewtonsoftJsonProtocol();

            services.ConfigureLogging(minimumLevel);
            services.ConfigureMapping();
            services.ConfigureServices(dmsDatabaseConnectionString, dmsCloudApiCloudUrl, dmsAuthApiUrl);

            services.AddSingleton<UnitsCache>();
            // Hosted services start in registration order, so SettingUpdaterService finishes its
            // blocking settings load before JobUpdaterService starts.
            services.AddHostedService<SettingUpdaterService>();
            services.AddHostedService<JobUpdaterService>();

            services.AddSpaStaticFiles(configuration => { configuration.RootPath = "ClientApp/build"; });
            services.AddMvc().SetCompatibilityVersion(CompatibilityVersion.Latest);

            // The assembly must carry an informational version attribute. Without one,
            // GetCustomAttribute returns null and this line throws.
            string version = typeof(Startup).Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>().InformationalVersion;
            services.AddSwaggerDocument(settings =>
            {
                settings.Title = "Dms Cloud Service";
                settings.Description = "API for managing exports and unit/channel settings";
                settings.Version = version;
            });

            services.AddCors();
            // This second AddMvc call adds Newtonsoft.Json, with enums written as their names
            // instead of numbers.
            services.AddMvc()
                .AddNewtonsoftJson(options => { options.SerializerSettings.Converters.Add(new StringEnumConverter()); });
        }

        // This method gets called by the runtime. Use this method to configure the HTTP request pipeline.
        public void Configure(IApplicationBuilder app, IWebHostEnvironment env)
        {
            app.UseStaticFiles();
            app.UseSpaStaticFiles();
            app.UseRouting();
            // CORS sits between UseRouting and UseEndpoints so the policy applies to the routed
            // endpoints, the hubs included.
            app.UseCors(builder =>
            {
                builder.AllowAnyHeader();
                builder.AllowAnyMethod();
                builder.AllowAnyOrigin();
            });
            app.UseEndpoints(endpoints =>
            {
                endpoints.MapHub<JobsHub>("/api/job-updates");
                endpoints.MapHub<ExportHub>("/api/export-updates");
                endpoints.MapHub<SettingsHub>("/api/setting-updates");
                // Requests matching these hubs and routes end here. Anything unmatched continues
                // to the OpenAPI middleware and then to UseSpa.
                endpoints.MapControllerRoute("default", "{controller=Home}/{action=Index}/{id?}");
            });
            app.UseOpenApi(settings =>
            {
                settings.Path = "/swagger/v1/swagger.json";
            }).UseSwaggerUi();

            // Added last, the SPA middleware answers every remaining request by serving the built
            // index.html, so client-side routes load. In Development it proxies instead to the
            // React dev server started through npm start.
            app.UseSpa(spa =>
            {
                spa.Options.SourcePath = "ClientApp";

                if (env.EnvironmentName == "Development")
                {
                    spa.UseReactDevelopmentServer(npmScript: "start");
                }
            });

            // The scope only serves to resolve a logger for the startup messages and is disposed
            // right after.
            using (var scope = app.ApplicationServices.GetRequiredService<IServiceScopeFactory>().CreateScope())
            {
                var logger = scope.ServiceProvider.GetService<ILogger<Startup>>();
                logger.LogInformation($"{DateTime.Now} service started with {env.EnvironmentName} environment config...");
                // Checks the same ClientApp/build folder given to AddSpaStaticFiles, resolved
                // against the content root that Program sets.
                if (!System.IO.File.Exists(System.IO.Path.Combine(env.ContentRootPath, "ClientApp/build/index.html")))
                {
                    logger.LogWarning("ClientApp/build is missing: the browser front end is not served, only the API, swagger and hubs.");
                }
            }
            // The cloud ping to the settings hub runs from start, whether or not a client asks.
            app.ApplicationServices.GetRequiredService<ISettingNotificationsService>();
        }
    }
}
