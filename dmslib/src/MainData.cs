/*
 * MainData is a plain object with public fields, written to XML and read back by SaveLoadMainData
 * through XmlSerializer. Its fields take their defaults from Globals, RoleInSystem and
 * Models.SQLData. An element missing from a file leaves the field at that default after loading.
 * Save creates the target folder first; Load turns every error into a null result.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace dmslib
{
    // The DMS configuration handed to every program (DMSCONFIG argument).
    public class MainData
    {
        public string mainDirectoryPath = Constants.DMS_MAIN_FOLDER;
        public string configFolder = Globals.configFolder;
        public string unitsFolder = Globals.unitsFolder;
        public string logFolder = Globals.logFolder;
        public string LSFolder = Globals.LSFolder;
        public string LSTempFolder = Globals.LSTempFolder;
        public string dmsConfigFileName = Globals.dmsConfigFileName;
        public string licenseFilename = Globals.licenseFilename;
        public string language = "en-US";
        /// <summary>
        /// One of the RoleInSystem strings.
        /// </summary>
        public string roleInSystem = RoleInSystem.PrimaryServer;
        public string myIp = "127.0.0.1";
        public string ethAdapter = "";
        public string SQLServerName = Models.SQLData.defaultServerName;
        public string SQLDatabaseName = Models.SQLData.defaultDatabaseName;
        public string SQLAdminName = Models.SQLData.defaultAdminName;
        public string SQLAdminPassword = Models.SQLData.defaultAdminPassword;
        public string SQLBackupFolder = Globals.SQLBackupFolder;
        public int SQLMaxDatabaseSize = 10;
        public bool AutoDeleteOldJobs;
        public bool ArchiveJobsBeforeDeleting = true;
        public int DeleteOldJobsThreshold = 90;
        public int ChartRenderOption;
    }

    public class SaveLoadMainData
    {
        // Null when the file is missing or unreadable.
        public MainData Load(string filepath)
        {
            try
            {
                using (FileStream fs = File.OpenRead(filepath))
                    return (MainData)new XmlSerializer(typeof(MainData)).Deserialize(fs);
            }
            catch
            {
                return null;
            }
        }

        public void Save(string filepath, MainData mainData)
        {
            // GetFullPath first, because for a bare name such as "DMSConfig.xml" GetDirectoryName
            // returns an empty string, and CreateDirectory would throw on that.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(filepath)));
            // File.Create truncates an existing file before the new XML is written.
            using (FileStream fs = File.Create(filepath))
                new XmlSerializer(typeof(MainData)).Serialize(fs, mainData);
        }
    }
}
