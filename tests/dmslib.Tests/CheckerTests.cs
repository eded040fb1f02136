/*
 * Builds a licence file in a temp main directory with this machine's hardware code and two
 * modules, run_DV and full, under a signature that does not verify. It then asks Checker first for
 * one module and then for all. Both calls refuse, yet the module data is still read: the expiry
 * year comes back, and the list keeps the file's module order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using dmslib;
using Xunit;

public class CheckerTests
{
    [Fact]
    public void AccessRefusesAnUnsignedFileAndListsItsModules()
    {
        string dir = Path.Combine(Path.GetTempPath(), "checker_" + Guid.NewGuid().ToString("N"));
        var mainData = new MainData { mainDirectoryPath = dir };
        Directory.CreateDirectory(Path.Combine(dir, mainData.configFolder));
        DMSL.LicenseLibrary.GenerateHardwareCode(out string code, out DMSL.LicenseLibrary.Statuses s);
        // Module template; each use below replaces {0} with a module name.
        string module = "{\"Name\":\"{0}\",\"NumberOfLicenses\":1,\"SubscriptionDate\":\"2100-01-01T00:00:00Z\",\"ValidityDate\":\"2100-01-01T00:00:00Z\",\"ExpirationDate\":\"2100-01-01T00:00:00Z\"}";
        File.WriteAllText(Globals.GetLicenseFilepath(mainData), "{\"Client\":{\"CompanyName\":\"ACME\"},\"Licenses\":[{\"LicenseId\":\"L1\",\"HardwareCode\":\"" + code +
            "\",\"Modules\":[" + module.Replace("{0}", "run_DV") + "," + module.Replace("{0}", "full") + "]}],\"Signature\":\"" + Convert.ToBase64String(new byte[256]) + "\"}");
        try
        {
            Checker.Statuses status = null;
            // status starts null and is filled through ref even though access is refused.
            Assert.False(Checker.Access(mainData, "", Checker.Options.run_DV, ref status));
            Assert.False(status.valid);
            Assert.Equal(DMSL.LicenseLibrary.Statuses.signatureError, status.status);
            Assert.Equal(2100, status.expDate.Year);

            List<Checker.Statuses> statuses = null;
            Checker.Access(mainData, "", ref statuses);
            Assert.Equal(new[] { "run_DV", "full" }, statuses.Select(x => x.moduleName).ToArray());
            Assert.All(statuses, x => Assert.False(x.valid));
        }
        finally { Directory.Delete(dir, true); }
    }
}
