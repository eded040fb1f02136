/*
 * Decides whether licence modules may be used on this machine, and records the outcome and dates
 * in Statuses objects. Both Access overloads first call Open, which builds a LicenseLibrary from
 * the licence id file, a generated hardware code and the licence file path. Check then validates
 * one module name against the file's text. It copies the result, the three dates and two warning
 * flags into a Statuses. The flag overload stops at the first valid module; the list overload
 * checks every module that the parsed licence names.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
namespace dmslib
{
    using LicenseLibrary = DMSL.LicenseLibrary;

    /// <summary>Licence check per module on top of DMSL.LicenseLibrary.</summary>
    public class Checker
    {
        /// <summary>Modules; a name is the module name in the licence file.</summary>
        [Flags]
        public enum Options
        {
            /// <summary>
            /// Each value is a single bit, so several modules can be asked for at once with |.
            /// ToString of each bit gives the module name that is looked up.
            /// </summary>
            run_DV = 1, run_CV = 1 << 1, edit_EL = 1 << 2, full = 1 << 3, cloud = 1 << 4, PublicServerEnabledFeature = 1 << 5,
            DataSource = 1 << 6, ImexExport = 1 << 7, ImexImport = 1 << 8, quickJobReport = 1 << 9, extendedJobReport = 1 << 10,
            JOBREPORT_LICENSE_SENTEMAIL = 1 << 11, JOBREPORT_LICENSE_EXTENDED = 1 << 12, AdminJob = 1 << 13, External = 1 << 14
        }

        public class Statuses
        {
            /// <summary>
            /// True only when the library result is Statuses.Ok.
            /// </summary>
            public bool valid;
            public bool warning1; // the file's validity ends within the warning days (download a new one)
            public bool warning2; // the licence expires within the warning days (buy a new one)
            /// <summary>
            /// The three dates stay at default(DateTime) when the module is not in the parsed
            /// licence.
            /// </summary>
            public DateTime expDate;
            public DateTime subDate;
            public DateTime valDate;
            public string moduleName;
            public LicenseLibrary.Statuses status;
        }

        /// <summary>
        /// Checks the module(s) of option; with several (|), the first valid one counts. licensePath "" = the DMSL licence file.
        /// Returns status.valid.
        /// </summary>
        public static bool Access(MainData mainData, string licensePath, Options option, ref Statuses status)
        {
            // A caller may pass null and get a new record. An existing record is overwritten by
            // each module checked.
            if (status == null)
                status = new Statuses();
            LicenseLibrary library = Open(mainData, ref licensePath);
            // Enum.GetValues yields the flags in ascending order, so with run_DV | run_CV, run_DV
            // is tried first. status ends up holding the valid module, or else the last one asked
            // for. With no bit set nothing is checked, and status keeps its previous values.
            foreach (Options o in Enum.GetValues(typeof(Options)))
                if (option.HasFlag(o) && Check(mainData, library, licensePath, o.ToString(), status))
                    break;
            return status.valid;
        }

        /// <summary>One entry per module of this machine's licence (none when the file holds no licence for it).</summary>
        public static bool Access(MainData mainData, string licensePath, ref List<Statuses> statuses)
        {
            if (statuses == null)
                statuses = new List<Statuses>();
            LicenseLibrary library = Open(mainData, ref licensePath);
            // Parsing once here fills CheckedLicense, so its module list is known before each
            // module is checked.
            library.ParseAndValidateLicenseFile(Globals.VersionReleaseDate, out LicenseLibrary.Statuses fileStatus, false);
            // A file that parsed to no licence gives an empty list and a false result.
            foreach (var module in library.CheckedLicense?.Modules ?? new List<global::LicenseLibrary.Module>())
            {
                var status = new Statuses();
                Check(mainData, library, licensePath, module.Name, status);
                statuses.Add(status);
            }
            return statuses.Any(s => s.valid);
        }

        private static LicenseLibrary Open(MainData mainData, ref string licensePath)
        {
            // An empty path means the default licence file. Because the path is passed by ref, the
            // resolved path is what Check later reads.
            if (string.IsNullOrEmpty(licensePath))
                licensePath = Globals.GetLicenseFilepath(mainData);
            string licenseId = LicenseLibrary.ReadLicenseIdFromFile(Globals.GetLicenseIdFilepath(mainData));
            LicenseLibrary.GenerateHardwareCode(out string hardwareCode, out LicenseLibrary.Statuses codeStatus);
            return new LicenseLibrary(licenseId, hardwareCode, licensePath);
        }

        private static bool Check(MainData mainData, LicenseLibrary library, string licensePath, string moduleName, Statuses status)
        {
            // Starts as fileNotFound, so a missing file keeps that result without calling the
            // library.
            LicenseLibrary.Statuses result = LicenseLibrary.Statuses.fileNotFound;
            try
            {
                if (File.Exists(licensePath))
                    library.ParseAndValidateLicenseFile_CheckModule(Globals.VersionReleaseDate, File.ReadAllText(licensePath), moduleName, ref result);
            }
            catch
            {
                // Any read or parse exception is reported as readError instead of being thrown.
                result = LicenseLibrary.Statuses.readError;
            }
            // The dates come from the licence the library parsed last, matched by module name.
            var module = library.CheckedLicense?.Modules?.FirstOrDefault(m => m.Name == moduleName);
            int warningDays = Globals.ReadLicenseWarningDays(mainData);
            status.moduleName = moduleName;
            status.status = result;
            status.valid = result == LicenseLibrary.Statuses.Ok;
            status.subDate = module?.SubscriptionDate ?? default(DateTime);
            status.valDate = module?.ValidityDate ?? default(DateTime);
            status.expDate = module?.ExpirationDate ?? default(DateTime);
            // Warnings apply only to a valid module. With 30 warning days and a validity date 10
            // days ahead, now plus 30 days is past that date, so warning1 is set. warning2
            // compares the same way against the expiry date.
            status.warning1 = status.valid && DateTime.UtcNow.AddDays(warningDays) > status.valDate;
            status.warning2 = status.valid && DateTime.UtcNow.AddDays(warningDays) > status.expDate;
            return status.valid;
        }
    }
}
