/*
 * Extension methods that read a LicenseFile: the client's company name, the license ids, and one
 * module's license count. The count walks from license to module and returns 0 when either is
 * missing, so a missing entry reads the same as a zero count.
 */
using LicenseLibrary;
using System.Collections.Generic;
using System.Linq;

namespace DMSL.Extensions
{
    public static class LicenseFileExtensions
    {
        public static string GetCompanyName(this LicenseFile licenseFile)
        {
            return licenseFile.Client.CompanyName;
        }
        /// <summary>
        /// Returns the license ids contained in LicenseFile
        /// </summary>
        public static IEnumerable<string> GetLicenseIds(this LicenseFile licenseFile)
        {
            // Select is deferred, so the ids are re-read from Licenses each time the result is
            // enumerated.
            return licenseFile.Licenses.Select(i => i.LicenseId);
        }
        public static int GetNumberOfLicensesByModuleName(this LicenseFile licenseFile, string licenseId, string moduleName)
        {
            // With duplicate ids, only the first matching license is used.
            var license = licenseFile.Licenses.FirstOrDefault(i => i.LicenseId == licenseId);
            if (license == null)
            {
                return 0;
            };
            // Module names are compared exactly and case-sensitively.
            var licenseModule = license.Modules.FirstOrDefault(i => i.Name == moduleName);
            if(licenseModule == null)
            {
                return 0;
            };
            return licenseModule.NumberOfLicenses;
        }
    }
}
