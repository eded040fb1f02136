/*
 * Checks two services without the host. LicenseService is walked through its refusals as licence
 * files appear one by one in a temp folder. A repository runs over a SQL connection that nothing
 * answers, and the table-name quoting is checked.
 */
using System.Data.SqlClient;
using System.IO;
using System.Threading.Tasks;
using dmsCloudService.DbLayer;
using dmsCloudService.DbLayer.Repositories;
using dmsCloudService.Services;
using Xunit;

namespace dmsCloudService.Tests
{
    public class LicenseAndDatabaseTests
    {
        // Each stage refuses with the service's own error; no valid licence can be made here.
        [Fact]
        public async Task Licence_check_refuses_at_each_stage()
        {
            var dir = Directory.CreateTempSubdirectory("dmslicence").FullName;
            var service = new LicenseService(new Fakes()) { LicenseFilePath = Path.Combine(dir, "license.json"), LicenseIdFilePath = Path.Combine(dir, "licenseId.txt") };
            // Every refusal carries the same header; the messages are joined so one string can be
            // compared.
            async Task<string> Refusal()
            {
                var response = await service.ValidateLicense();
                Assert.False(response.IsSuccessful);
                Assert.Equal("Export can not be started", response.Error.Header);
                return string.Join("", response.Error.Messages);
            }
            Assert.Equal("License file is missing", await Refusal());
            File.WriteAllText(service.LicenseFilePath, "{\"Client\":{},\"Licenses\":[]}");
            Assert.Equal("LicenseId file is missing", await Refusal());
            // Only whitespace and a newline, which counts as empty rather than missing.
            File.WriteAllText(service.LicenseIdFilePath, "  \n");
            Assert.Equal("LicenseId is empty", await Refusal());
            File.WriteAllText(service.LicenseIdFilePath, "L1");
            // The id is present but the licence file lists no licences, so the CloudExport check
            // fails.
            Assert.Equal("CloudExport license is missing or not valid", await Refusal());
            Directory.Delete(dir, true);
        }

        [Fact]
        public async Task Repository_without_a_server_throws_sql_error()
        {
            var jobs = new JobRepository(new SqlDatabase("Server=127.0.0.1,1;Connect Timeout=1"));
            await Assert.ThrowsAsync<SqlException>(() => jobs.GetAllJobsDescendingOrder());
            // Brackets quote the name and an inner closing bracket is doubled, so J]1 and U1
            // joined by an underscore give [J]]1_U1].
            Assert.Equal("[J]]1_U1]", SqlDatabase.DataTableName("J]1", "U1"));
        }
    }
}
