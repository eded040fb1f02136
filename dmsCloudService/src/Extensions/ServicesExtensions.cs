/*
 * Registers Serilog as the logging provider at a level the caller picks, and an AutoMapper mapper
 * built from MappingProfile.
 */
using dmsCloudService.Mapping;
using Microsoft.Extensions.DependencyInjection;
using Serilog;
using Serilog.Events;


using AutoMapper;

namespace dmsCloudService.Extensions
{
    public static class ServicesExtensions
    {
        public static void ConfigureLogging(
            this IServiceCollection services, 
            LogEventLevel minimumLevel)
        {
            Log.Logger = new LoggerConfiguration()
                .MinimumLevel.Is(minimumLevel)
                .Enrich.FromLogContext()
                .CreateLogger();

            services.AddLogging(loggingBuilder =>
            {
                // A null logger makes the provider write through the static Log.Logger set above,
                // and dispose: true disposes that logger along with the provider.
                loggingBuilder.AddSerilog(logger: null, dispose: true);
            });
        }
        
        public static void ConfigureMapping(this IServiceCollection services)
        {
            var config = new MapperConfiguration(y => y.AddProfile<MappingProfile>());
            var mapper = config.CreateMapper();
            // Although registered as transient, every resolution returns the one mapper built
            // above.
            services.AddTransient(ctx => mapper);
        }
    }
}
