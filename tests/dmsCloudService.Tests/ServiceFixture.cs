/*
 * Starts the whole host from Program.CreateHostBuilder with configuration that puts every file
 * into a fresh temp folder. The repositories and outside clients are replaced with one Fakes
 * instance. ServiceFixture serves through the in-memory test server, while KestrelFixture listens
 * on a real socket for clients that need a network address, such as the SignalR hub connection.
 * Dispose stops and disposes the host before deleting the folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace dmsCloudService.Tests
{
    // The service as Program builds it, in this process, with the database and outside APIs played by Fakes
    // and every file in a temp folder. The licence files are absent, so the licence refuses.
    public class ServiceFixture : IDisposable
    {
        public readonly string Dir = Directory.CreateTempSubdirectory("dmscloud").FullName;
        public readonly Fakes Fakes = new Fakes();
        public readonly IHost Host;
        public readonly HttpClient Client;
        public readonly string Address;

        public ServiceFixture() : this(false)
        {
        }

        protected ServiceFixture(bool kestrel)
        {
            Host = Program.CreateHostBuilder(new string[0])
                .ConfigureAppConfiguration(c => c.AddInMemoryCollection(new Dictionary<string, string>
                {
                    ["DmsDatabase:ConnectionString"] = "Server=127.0.0.1,1;Connect Timeout=1",
                    ["DmsCloudApi:CloudUrl"] = "http://127.0.0.1:1/",
                    ["DmsAuthApi:BaseUrl"] = "http://127.0.0.1:1/",
                    ["ExportSettings:FilePath"] = Path.Combine(Dir, "exportSettings.json"),
                    ["License:LicenseFilePath"] = Path.Combine(Dir, "license.json"),
                    ["License:LicenseIdFilePath"] = Path.Combine(Dir, "licenseId.txt")
                }))
                .ConfigureWebHost(w => { if (kestrel) w.UseUrls("http://127.0.0.1:0"); else w.UseTestServer(); })
                .ConfigureServices(s =>
                {
                    // Added after Program's own registrations, so resolving any of these
                    // interfaces yields the shared Fakes.
                    foreach (var i in Fakes.Interfaces) s.AddSingleton(i, Fakes);
                    // Keeps data protection keys in the temp folder, which Dispose removes.
                    s.AddDataProtection().PersistKeysToFileSystem(new DirectoryInfo(Dir));
                })
                .Start();
            if (kestrel)
            {
                // Port 0 lets the operating system pick a free port, and the bound address is read
                // back after Start. The trailing slash lets relative paths such as api/... be
                // appended to it.
                Address = Host.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First() + "/";
                Client = new HttpClient { BaseAddress = new Uri(Address) };
            }
            else
            {
                Client = Host.GetTestClient();
            }
        }

        public void Dispose()
        {
            Host.StopAsync().Wait();
            Host.Dispose();
            Directory.Delete(Dir, true);
        }
    }

    public class KestrelFixture : ServiceFixture
    {
        public KestrelFixture() : base(true)
        {
        }
    }
}
