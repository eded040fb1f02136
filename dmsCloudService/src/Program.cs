/*
 * Entry point that records the start time, builds a host serving the web app on local port 7001,
 * and runs it as a Windows service when launched that way.
 */
using dmsCloudService.Helpers;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using System;
using System.Diagnostics;
using System.IO;

namespace dmsCloudService
{
    public class Program
    {
        public static void Main(string[] args)
        {
            StartupHelper.StartupTime = DateTime.UtcNow;
            IHostBuilder hostBuilder = CreateHostBuilder(args);
            ProcessModule module = Process.GetCurrentProcess().MainModule;
            if (module != null)
            {
                string filePath = module.FileName;
                string folder = Path.GetDirectoryName(filePath);
                // The content root becomes the executable's folder, so configuration files and
                // ClientApp/build are found there rather than in the current working directory.
                hostBuilder.UseContentRoot(folder);
            }
            
            hostBuilder
                .UseWindowsService()
                .Build()
                .Run();
        }

        public static IHostBuilder CreateHostBuilder(string[] args) =>
            Host.CreateDefaultBuilder(args)
                .ConfigureWebHostDefaults(webBuilder =>
                {
                    // Binding to localhost keeps the server reachable only from this machine.
                    webBuilder
                        .ConfigureKestrel(serverOptions =>
                        {
                        })
                        .UseStartup<Startup>()
                        .UseUrls("http://localhost:7001/");
                        
                });
    }
}
