/*
 * Shared names and defaults for all DMS programs: executable and process names, folder and file
 * names under the main folder, the role names, and the SQL Server defaults. The fields are static
 * and settable, and MainData copies many of them as its field defaults. The helpers build the
 * licence file paths from a MainData's main folder and config folder, and they read the
 * warning-day count with a fallback value.
 */
using System;
using System.IO;

namespace dmslib
{
    public static class Globals
    {
        // Programs (exe names = assembly names of the parts; the Data Reader and its helpers are outside programs)
        public static string serverProcessName = "DataReader";
        public static string serverProgramName = "DataReader.exe";
        public static string dataCreatorName = "DataCreator.exe";
        public static string dataSenderName = "DataSender.exe";
        public static string dataViewerProgramName = "DataViewer.exe";
        public static string EventLoggerName = "EventLogger.exe";
        public static string bottomHoleName = "WellboreView.exe";
        /// <summary>
        /// The process name of the same program as bottomHoleName, without ".exe".
        /// </summary>
        public static string BHCProcessName = "WellboreView";
        public static string DMHConfigTool = "DMHConfig.exe";
        public static string JobProperties = "RENBEFEN.exe";
        public static string PumpingScheduleProgramName = "PumpingSchedule.exe";
        public static string WirelineProcessName = "Wireline.exe";
        public static string imexProgramName = "Imex.exe";
        public static string jobReportName = "JobReport.exe";

        // Folders and files under the DMS main folder
        public static string configFolder = "cfg";
        public static string logFolder = "log";
        public static string unitsFolder = "units";
        public static string LSFolder = "LS";
        public static string LSTempFolder = "LSTemp";
        /// <summary>
        /// An absolute path, unlike the other folder names here, which are relative to the main
        /// folder.
        /// </summary>
        public static string SQLBackupFolder = @"C:\ProgramData\DMS\Backup";
        public static string dmsConfigFileName = "DMSConfig.xml";
        /// <summary>
        /// The older config file name, kept next to dmsConfigFileName.
        /// </summary>
        public static string dmsConfigFileNameOld = "DMSConfig.cfg";
        public static string dmsSettingsFileName = "dmss.cfg";
        public static string dmsCloudSettings = "DMSCloudSettings.xml";
        public static string dmhSettings = "DMHSettings.xml";
        public static string licenseFilename = "license.json";
        public static string licenseIdFilename = "licenseId.txt";
        public static string licenseWarningDaysFilename = "licenseWarningDays.txt";

        public static DateTime VersionReleaseDate = new DateTime(2026, 1, 1);
        public static string VersionNumberOLMFormat = "1.0.0";

        public static string GetLicenseFilepath(MainData mainData)
        {
            // The file name comes from the MainData, so a loaded configuration can override it.
            // The licence id path below uses the static licenseIdFilename instead.
            return Path.Combine(mainData.mainDirectoryPath, mainData.configFolder, mainData.licenseFilename);
        }

        public static string GetLicenseIdFilepath(MainData mainData)
        {
            return Path.Combine(mainData.mainDirectoryPath, mainData.configFolder, licenseIdFilename);
        }

        // Days before the licence end from which DMS warns; 30 unless the config folder holds another number.
        public static int ReadLicenseWarningDays(MainData mainData)
        {
            int days;
            try
            {
                // The text is trimmed before parsing, so a file holding "14" and a line break
                // gives 14. Text that does not parse, a missing file or a read error all fall
                // through to 30. Any integer is accepted, including zero or a negative number.
                if (int.TryParse(File.ReadAllText(Path.Combine(mainData.mainDirectoryPath, mainData.configFolder, licenseWarningDaysFilename)).Trim(), out days))
                    return days;
            }
            catch { }
            return 30;
        }
    }

    /// <summary>
    /// Values for MainData.roleInSystem, whose default is PrimaryServer.
    /// </summary>
    public static class RoleInSystem
    {
        public const string PrimaryServer = "PrimaryServer";
        public const string SecondaryServer = "SecondaryServer";
        public const string Client = "Client";
    }

    public static class Models
    {
        public static class SQLData
        {
            public static string connectionParameters = "";
            public static string defaultServerName = "DMSSERVER";
            public static string defaultDatabaseName = "DMS";
            public static string defaultAdminName = "sa";
            public static string defaultAdminPassword = "";
            public static string defaultDBFilepath = Constants.DMS_MAIN_FOLDER + @"\DMS.mdf"; // the main folder exists by then; SQL Server creates no folders
            /// <summary>
            /// Sizes are kept as text that carries its unit suffix, not as numbers.
            /// </summary>
            public static string defaultDBSize = "100MB";
            public static string defaultDBFilegrowth = "100MB";
            public static string defaultDBLogFilepath = Constants.DMS_MAIN_FOLDER + @"\DMS_log.ldf";
            public static string defaultDBLogSize = "50MB";
            public static string defaultDBLogFilegrowth = "50MB";
        }
    }
}
