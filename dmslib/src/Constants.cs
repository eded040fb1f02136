/*
 * Shared text and number literals for the DMS programs: command-line switches, program and option
 * ids, job type numbers, folder and file names, and the markers that start named-pipe messages.
 * Callers that parse arguments or messages test for these strings at the start of the text. That
 * is why the switches that take a value end in '=' and the pipe markers are wrapped in '#'.
 * Changing any of these strings changes what every program using it writes and expects.
 */
namespace dmslib
{
    public static class Constants
    {
        // Command-line prefixes; each ends with '=' or is a whole word, so none starts another.
        public const string DMSCONFIG = "-dmsconfig=";
        public const string PRIMARYSERVER = "-primaryserver=";
        public const string SECONDARYSERVER = "-secondaryserver=";
        public const string PRIMARYSERVER_IP = "-primaryserverip=";
        public const string SECONDARYSERVER_IP = "-secondaryserverip=";
        public const string CURRENTSETTINGS = "-currentsettings=";
        public const string DESTINATION_PICTUREFILE = "-picturefile=";
        public const string DESTINATION_SETTINGSFILE = "-settingsfile=";
        public const string DESTINATION_TEXTFILE = "-textfile=";
        public const string CONNECTEDSERVER = "-connectedserver=";
        public const string DATAVIEWEROPTION = "-dataviewer=";
        public const string GaugeMode = "-gaugemode";
        public const string SELECTEDJOB = "-selectedjob=";
        public const string LIMITEDACCESS = "-limitedaccess";
        public const string AP_QUICK_JOBREPORT = "-quickjobreport";
        public const string JOB_START = "-jobstart=";
        public const string JOB_END = "-jobend=";
        public const string LOADDATA = "-loaddata=";
        public const string AUTOSTART = "-autostart";
        public const string CONTINUE_JOB = "-continuejob";
        public const string VIEWMODE = "-viewmode=";
        public const string LOCKCREATINGDATA = "-lockcreatingdata";
        public const string IMEXOPTION = "-imex=";
        public const string DMH_MODE = "-dmhmode=";
        public const string WV_MODE = "-wvmode=";
        /// <summary>
        /// Unlike the switches above, these three carry no leading dash and no '='.
        /// </summary>
        public const string WV_BHC = "WellboreViewBHC";
        public const string WV_BHP = "WellboreViewBHP";
        public const string WV_JS = "WellboreViewJS";

        // Program / option ids
        public const string CHARTVIEW = "ChartView";
        public const string DIGITALVIEW = "DigitalView";
        public const string DATATABLEVIEW = "DataTableView";
        public const string DATACREATOR = "DataCreator";
        public const string EVENTLOGGER = "EventLogger";
        public const string IMEX = "Imex";
        public const string IMPORT = "Import";
        public const string EXPORT = "Export";
        public const string PUMPINGSCHEDULE = "PumpingSchedule";
        public const string WIRELINE = "Wireline";
        public const string DATAVIEWER_PROGRAMNAME = "DataViewer.exe";

        /// <summary>
        /// Job type numbers as stored in JobList.JobType. DB.ToJobList reads a NULL there as 0, the
        /// value of JOBTYPE_JOB, and DB.CreateAllTablesImport writes JOBTYPE_JOB for imported jobs.
        /// </summary>
        public const int JOBTYPE_JOB = 0;
        public const int JOBTYPE_UNIT = 1;
        public const int JOBTYPE_LOCATION = 2;

        public enum DMHModes { Tunnel }

        // Folders and files
        public const string DMS_MAIN_FOLDER = @"C:\ProgramData\DMS";
        /// <summary>
        /// The names from here on are single file or folder names, not full paths, and are combined
        /// with a base folder where used.
        /// </summary>
        public const string JOBPROPERTIES_FILE = "JobProperties.txt";
        public const string JOBREPORT_MAINFOLDER = "JobReport";
        public const string JOBREPORT_SETTINGSFOLDER = "Settings";
        public const string JOBREPORT_TEMPLATESFOLDER = "Templates";
        public const string JOBREPORT_REPORTSFOLDER = "Reports";
        public const string JOBREPORT_REPORTSFOLDER_TEMP = "ReportsTemp";
        public const string JOBREPORT_SETTINGSFILE = "JobReport.cfg";
        public const string JOBREPORT_QUICK_JOB_REPORT_TEMPLATE = "QuickJobReport.docx";
        public const string HARDDRIVEWITHDATABSE = @"C:\";
        /// <summary>
        /// An integer in megabytes, as the suffix says.
        /// </summary>
        public const int WARNINGDISCFREESPACE_MB = 1000;
        public const string PUBLIC_CLOUD_BASE_ADDRESS = "http://localhost:7001/";

        // Named-pipe message prefixes; each is enclosed in '#', so none starts another.
        public const string NP_ACTIVATE_WINDOW = "#ActivateWindow#";
        public const string NP_BHC_LOADED = "#BHCLoaded#";
        public const string NP_BHC_TABLE_CREATED = "#BHCTableCreated#";
        public const string NP_CHARTVIEW_LOADED = "#ChartViewLoaded#";
        public const string NP_CLOSEWINDOW = "#CloseWindow#";
        public const string NP_DATACREATOR_LOADED = "#DataCreatorLoaded#";
        public const string NP_DATARECEIVED = "#DataReceived#";
        public const string NP_DATATABLEVIEW_LOADED = "#DataTableViewLoaded#";
        public const string NP_DEBUG_MESSAGE = "#DebugMessage#";
        public const string NP_DIGITALVIEW_LOADED = "#DigitalViewLoaded#";
        public const string NP_EVENTLOGGER_LOADED = "#EventLoggerLoaded#";
        public const string NP_FORCE_CLOSEWINDOW = "#ForceCloseWindow#";
        /// <summary>
        /// Receivers split the payload at 15 characters, the fixed length of the yyyyMMdd_HHmmss
        /// text from DB.GetIdentifier.
        /// </summary>
        public const string NP_IDANDJOBNAME = "#IdAndJobName#";
        public const string NP_JOBIDENTIFIER = "#JobIdentifier#";
        public const string NP_PUMPINGSCHEDULE_LOADED = "#PumpingScheduleLoaded#";
        public const string NP_RELOAD = "#Reload#";
        public const string NP_RESET_TOTAL = "#ResetTotal#";
        public const string NP_SENDJOBSETTINGS = "#SendJobSettings#";
        public const string NP_SET_VALUE = "#SetValue#";
        public const string NP_SHUT_DOWN_DMS = "#ShutDownDMS#";
        public const string NP_START_JOB = "#StartJob#";
        public const string NP_STATUS = "#Status#";
        public const string NP_STATUS_ERROR = "#StatusError#";
        public const string NP_STATUS_OK = "#StatusOk#";
        public const string NP_STATUS_WARNING = "#StatusWarning#";
        public const string NP_STOP_JOB = "#StopJob#";
        public const string NP_TRANSLATION_CHANGED = "#TranslationChanged#";
        public const string NP_UNITLIST = "#UnitList#";
    }
}
