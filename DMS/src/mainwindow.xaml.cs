/*
 * Runs the main launcher window. At load it reads the window settings and the main config, makes
 * sure the local SQL Server instance is running, prepares the database, builds a button grid and a
 * matching context menu from a saved button list, and starts background work for license checks,
 * offline job export and old-job cleanup. Each button opens a dialog or starts a companion
 * executable; most of these processes are added to runningApps, the shared list that decides
 * button states, named-pipe targets and the shutdown order. Child programs report back over the
 * "DMS" pipe, and NamedPipe_PipeMessage turns those reports into dataReaderStatus, the current job
 * identifier and status-box updates. EnableDisableButtons then recomputes every button's IsEnabled
 * from that state, both after actions and on a one-second timer. Loading a saved layout starts the
 * programs in a fixed order and waits, up to a timeout, for each one's 'loaded' pipe message
 * before going on.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using WindowResizeBar;
using dmslib;
using dct;
using System.Data;
using System.Reflection;
using static dmslib.UnitConverter;
using System.Data.Sql;
using System.Data.SqlClient;
using System.ServiceProcess;
using CloudServiceClient;
using CloudServiceClient.Messages.Responses;
using PLCComm;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Net.Http;
using System.Windows.Media;

namespace DMS {
    public partial class MainWindow : Window {
        /// <summary>
        /// Log writer. It is created in Window_Loaded once mainData is known and stays null until
        /// then, which is why the unhandled-exception handler and the timer test it before writing.
        /// </summary>
        public dmslib.MyLog myLog;
        private const int ANSWERTIMEOUT = 3;

        /// <summary>
        /// Names of every launcher button. Each member's ToString is compared with
        /// DMSButtonsSettings.Name, with the DMSButton control Name and with the MenuItem Name.
        /// Renaming a member therefore drops its saved settings, because CheckOrCreateButtonList
        /// removes entries whose names are not defined here.
        /// </summary>
        public enum DMSButtons {
            DMSButtonNewJobOrStart, DMSButtonStop, DMSButtonAddEvent, DMSButtonQuickJobReport,
            DMSButtonDataReader, DMSButtonDataCreator, DMSButtonDataSender, DMSButtonDigitalDisplayView,
            DMSButtonChartView, DMSButtonGaugeView, DMSButtonDataTableView, DMSButtonWellboreView,
            DMSButtonLoad, DMSButtonSave, DMSButtonCloseWindows,
            DMSButtonImport, DMSButtonExport, DMSButtonEventLogger,
            DMSButtonJobReport, DMSButtonCT, DMSButtonDMSSettings, DMSButtonDMHSettings, DMSButtonCloseProgram,
            DMSButtonJobProperties, DMSButtonDMHQuickSettings, DMSButtonBHC, DMSButtonBHP, DMSButtonJobSimulation, DMSButtonWireline, DMSButtonPumpingSchedule
        };

        /// <summary>
        /// Taken from tokenSource in the constructor and passed to the sample-job import task.
        /// Window_Closing cancels the source, so a task that has not started yet will not run.
        /// </summary>
        private CancellationToken token;
        /// <summary>
        /// Result of the last full license check made in DownloadAndCheckLicense.
        /// </summary>
        private bool licenseIsValid = false;

        /// <summary>
        /// Set in the constructor. Code in this class reaches mainData and serverIPList through it,
        /// for example when the database manager is opened at startup.
        /// </summary>
        public static MainWindow Instance;

        /// <summary>
        /// Translator built over the application resources. Button texts, menu headers and message
        /// boxes all go through Translate, and SetLanguage swaps the resource set for the chosen
        /// language.
        /// </summary>
        public LngDictionary dictionary = new LngDictionary(System.Windows.Application.Current.Resources);

        /// <summary>
        /// Path of the main config file, set in Window_Loaded. On closing it is written back only
        /// if the file still exists.
        /// </summary>
        private string DMSConfigFilepath = "";
        private string mainDirectory = "";
        private string appDirectory = "";
        /// <summary>
        /// Tracks the child programs started from this window by name and process ID. Entries are
        /// added before Start, and are removed by runningApp_Exited or by the Close* methods. Names
        /// are compared with constants to enforce single instances, to route pipe messages and to
        /// pick which buttons are enabled.
        /// </summary>
        private List<ProcessType> runningApps = new List<ProcessType>();
        /// <summary>
        /// One-second timer started near the end of Window_Loaded. Each tick flushes Data Reader
        /// debug messages to the log, refreshes the license banner, enables gdAll once the database
        /// is ready and re-evaluates all buttons. RunSystemConfig stops it while the settings
        /// dialog is open.
        /// </summary>
        private DispatcherTimer systemWatcher = new DispatcherTimer();
        /// <summary>
        /// Set to this machine's name in Window_Loaded. Passed to child programs as the
        /// primary-server argument whenever it is not blank.
        /// </summary>
        private string primaryServer = "";
        /// <summary>
        /// Appended to child-program arguments only when it is not empty.
        /// </summary>
        public string secondaryServer = "";
        private string primaryServerIP = "";
        private string secondaryServerIP = "";
        /// <summary>
        /// Hosts found by SearchSqlInstances, which replaces the whole list. Each entry becomes one
        /// connected-server argument for child programs, and the startup database manager gets one
        /// entry per host.
        /// </summary>
        public List<string> serverIPList = new List<string>();
        /// <summary>
        /// Main configuration loaded from DMSConfigFilepath. It supplies folder names, SQL
        /// settings, the role in the system and the thresholds for deleting old jobs. It is
        /// replaced by a fresh object if loading returns null.
        /// </summary>
        public MainData mainData = new MainData();
        /// <summary>
        /// True while RunLoad's background task runs. During that time a job-identifier pipe
        /// message only clears actualJobIdentifier and does not call ReloadWindows. RunLoad then
        /// sets the identifier itself from the message it waited for.
        /// </summary>
        private bool loadingTemplate = false;
        /// <summary>
        /// Together with jobListExists, set only at the end of CheckDatabase. Both must be true
        /// before the sample job is imported, stop times are updated, a startup folder is loaded or
        /// gdAll is enabled by the timer.
        /// </summary>
        public bool databaseExists = false;
        private bool jobListExists = false;
        public string licensePath = "";
        /// <summary>
        /// True when no config file existed, or when it failed to load and default settings were
        /// written. In that case the disk-space and database-size checks are skipped on this start.
        /// </summary>
        private bool firstRun = false;

        private DateTime lastServerListCheckTime = DateTime.Now.AddHours(-1);
        /// <summary>
        /// Recomputed by every EnableDisableButtons call: true only when no child program is
        /// tracked. RunSystemConfig passes its negation to the SystemConfig dialog.
        /// </summary>
        private bool systemConfigEnable = true;
        /// <summary>
        /// Window geometry, theme, frame style and button settings. Loaded at startup, replaced
        /// when a 'dmss' file is loaded in RunLoad, and serialized by SaveSettings.
        /// </summary>
        private LDData ldData = null;
        private CancellationTokenSource tokenSource = new CancellationTokenSource();
        /// <summary>
        /// Set from the command line. It hides the menu and disables resizing and the close button,
        /// decides whether HideInLimitedAccess or HideInFullAccess applies to buttons, and is
        /// forwarded to most child programs.
        /// </summary>
        private bool limitedAccess = false;
        private int dmsVersion = 0;
        /// <summary>
        /// Folder given with the load-data argument, kept only if it exists and contains files. Its
        /// settings file overrides the saved one, its files are loaded once the database is ready,
        /// and it is then cleared.
        /// </summary>
        private string loadData = "";
        /// <summary>
        /// Time of the last debug message from the pipe. The timer flushes the collected messages
        /// to the log only after two seconds pass without a new one.
        /// </summary>
        private DateTime lastDataReaderDebugMessageTime;
        /// <summary>
        /// Last WorkStates name reported by the Data Reader over the pipe. It is kept as text and
        /// compared with WorkStates.ToString values in EnableDisableButtons, the timer and
        /// Window_Closing.
        /// </summary>
        private string dataReaderStatus = "";
        /// <summary>
        /// Status panel inserted as the first child of spMain on every PrepareWindow. Pipe messages
        /// set its unit list and the state of each unit.
        /// </summary>
        private ucStatusBox statusBox = new ucStatusBox();
        /// <summary>
        /// Identifier of the job the Data Reader reports; empty means there is no current job. Add
        /// Event is enabled only when it is set, and RunLoad uses it to build the selected-job
        /// argument for the windows it starts.
        /// </summary>
        public string actualJobIdentifier = "";
        /// <summary>
        /// Pipe endpoint that listens on "DMS". Its Messages queue is also polled during the
        /// startup handshake, by RunLoad and by ReloadWindows while they wait for replies.
        /// </summary>
        private NamedPipes npDMS = new NamedPipes();
        /// <summary>
        /// When true, Window_Loaded stops before the database checks and Window_Closing does not
        /// write the config file.
        /// </summary>
        private bool DateAndTimeIsIncorrect = false;
        /// <summary>
        /// Timestamped debug lines from the Data Reader. When a new line pushes the count past 200,
        /// the oldest line is dropped.
        /// </summary>
        private List<string> dataReaderDebugMessages = new List<string>();
        /// <summary>
        /// Result of the full license check. The timer reads valid, warning1, warning2 and expDate
        /// from it to draw the banner.
        /// </summary>
        public Checker.Statuses licStatus = null;
        /// <summary>
        /// Result of the cloud license check. Automatic offline job export runs only while this is
        /// non-null and valid.
        /// </summary>
        public Checker.Statuses cloudLicStatus = null;
        /// <summary>
        /// Set when the database is within 100 MB of its size limit. It blocks RunServer and
        /// disables the Data Reader, Data Sender and Data Creator buttons.
        /// </summary>
        public bool lockDataReader = false;
        /// <summary>
        /// One-time flag from the command line. It is appended to the next Data Reader launch and
        /// then cleared, so a second launch does not autostart.
        /// </summary>
        bool dataReaderAutostart = false;
        /// <summary>
        /// One-time flag, handled like dataReaderAutostart: passed once as the continue-job
        /// argument, then cleared.
        /// </summary>
        private bool dataReaderContinueLastJob = false;
        /// <summary>
        /// Refreshed by the background loops. DownloadAndCheckLicense downloads a new license file
        /// only while it is true.
        /// </summary>
        private bool internetConnection = false;
        /// <summary>
        /// Set by the shut-down pipe message. Window_Closing then skips its confirmation prompts
        /// and the check that blocks closing while the Data Reader works.
        /// </summary>
        private bool shutDownDMS = false;
        #region Constructors
        /// <summary>
        /// Reads the command line before InitializeComponent. Each argument is matched by prefix
        /// against the constants. Only the load-data argument uses the text after its prefix: it is
        /// kept as a folder path if the folder exists and has at least one file.
        /// </summary>
        public MainWindow() {

            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            if (System.Environment.GetCommandLineArgs().Length > 0) {
                foreach (string argument in System.Environment.GetCommandLineArgs()) {
                    if (argument.StartsWith(dmslib.Constants.LIMITEDACCESS))
                        this.limitedAccess = true;
                    else if (argument.StartsWith(dmslib.Constants.LOADDATA)) {
                        if (argument.Length > dmslib.Constants.LOADDATA.Length) {
                            string lfolder = argument.Remove(0, dmslib.Constants.LOADDATA.Length);
                            if (Directory.Exists(lfolder)) {
                                if (Directory.GetFiles(lfolder).Length > 0) {
                                    loadData = lfolder;
                                }
                            }
                        }
                    }
                    else if (argument.StartsWith(dmslib.Constants.AUTOSTART))
                        this.dataReaderAutostart = true;
                    else if (argument.StartsWith(dmslib.Constants.CONTINUE_JOB))
                        this.dataReaderContinueLastJob = true;
                }
            }
            // Centres the window only for a normal start. With a folder to load,
            // LoadWindowParameters restores the saved position instead.
            if (string.IsNullOrWhiteSpace(loadData))
                this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;

            // The token is copied from the source before any task is created, so cancelling
            // tokenSource later reaches the sample-job task built with it.
            token = tokenSource.Token;
            this.InitializeComponent();

            // Instance has to be set before any code reads MainWindow.Instance, which
            // Window_Loaded does when it opens the database manager.
            MainWindow.Instance = this;
            // Limited access removes the context menu, resizing and the custom close button.
            // Closing still runs through Window_Closing.
            if (limitedAccess) {
                cmMenu.IsEnabled = false;
                cmMenu.Visibility = Visibility.Collapsed;
                ucResizeBar.IsEnabled = false;
                ucCloseButton.IsEnabled = false;
            }
        }
        #endregion
        /// <summary>
        /// Acts only on exceptions that end the process. It shows the exception text, logs it if
        /// the log exists and exits with code 0. Non-fatal ones pass through unchanged.
        /// </summary>
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e) {
            if (e.IsTerminating) {
                System.Windows.MessageBox.Show(e.ExceptionObject.ToString());
                if(myLog != null)
                    myLog.Save("CurrentDomain_UnhandledException: " + e.ExceptionObject.ToString());
                System.Environment.Exit(0);
            }

        }

        #region Form_Function
        #region Loaded
        /// <summary>
        /// Startup sequence; the window stays disabled until the last line. The order matters.
        /// Settings and config load before the language, directories and button layout. The log
        /// needs mainData, and CheckDatabase needs the log. The pipe listener starts before a
        /// running Data Reader is queried. Templates load only after the database and job list are
        /// confirmed. Any exception in the config block closes the window, and several later checks
        /// call Close and return early.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e) {
            var version = ReadInstalledProgramInfo.ReadVersionOLMFormat("DMS");
            IsEnabled = false;
            appDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string iconPath = Path.Combine(appDirectory, "images", "icon.ico");
            if (File.Exists(iconPath)) {
                ImageSourceConverter isc = new ImageSourceConverter();
                this.Icon = (ImageSource)isc.ConvertFromString(iconPath);
            }

            // Counts processes named after this assembly, this one included. The second match
            // means another copy is already running, so this window warns and closes. Example: one
            // other instance plus this one gives a count of 2.
            int numOfInstances = 0;
            string appName = Assembly.GetExecutingAssembly().GetName().Name;
            foreach (var process in Process.GetProcesses()) {
                if (process.ProcessName == appName) {
                    numOfInstances++;
                    if (numOfInstances < 2) continue;
                    System.Windows.MessageBox.Show(dictionary.Translate("DMSIsAlreadyRunning!"), dictionary.Translate("Warning"));
                    Close();
                    return;
                }
            }

            // Main folder from the library constant. All later folders and files are resolved
            // under it or under mainData.mainDirectoryPath.
            mainDirectory = Constants.DMS_MAIN_FOLDER;
            var iniInfo = "";
            try {
                // Runs only when the main folder is first created. It grants the built-in Users
                // group full control, first as a rule on the folder itself (Set), then as an
                // inherit-only rule (Add) so files and subfolders created later inherit it. The
                // ACL is written only if both changes succeed; a failure is only noted in iniInfo.
                if (!Directory.Exists(mainDirectory)) {
                    Directory.CreateDirectory(mainDirectory);
                    FileSystemAccessRule fileSystemAccessRule =
                    new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null),
                                            FileSystemRights.FullControl, InheritanceFlags.None,
                                            PropagationFlags.NoPropagateInherit, AccessControlType.Allow);
                    var dir = new DirectoryInfo(mainDirectory);
                    var dirAC = dir.GetAccessControl(AccessControlSections.Access);
                    bool modified;
                    dirAC.ModifyAccessRule(AccessControlModification.Set, fileSystemAccessRule, out modified);
                    if (modified) {
                        fileSystemAccessRule =
                        new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null),
                                                FileSystemRights.FullControl, InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit,
                                                PropagationFlags.InheritOnly, AccessControlType.Allow);
                        modified = false;
                        dirAC.ModifyAccessRule(AccessControlModification.Add, fileSystemAccessRule, out modified);
                        if (modified) dir.SetAccessControl(dirAC);
                        else iniInfo += "Modify access rule error #2";
                    } else iniInfo += "Modify access rule error #1";
                }
                // Paths inside the config folder: the current config file, the older config file
                // name, and the saved window and button settings.
                DMSConfigFilepath = Path.Combine(mainDirectory, Globals.configFolder, Globals.dmsConfigFileName);
                string DMSConfig_Old = Path.Combine(mainDirectory, Globals.configFolder, Globals.dmsConfigFileNameOld);
                string savedSettings = Path.Combine(mainDirectory, Globals.configFolder, Globals.dmsSettingsFileName);

                // A settings file inside the load-data folder takes precedence over the saved one.
                if (!string.IsNullOrEmpty(loadData)) {
                    string lSettings = Path.Combine(loadData, Globals.dmsSettingsFileName);
                    if (File.Exists(lSettings)) {
                        savedSettings = lSettings;
                    }
                }

                // iniInfo collects a progress trace. It is shown if setup throws and is written to
                // the log once the log exists.
                iniInfo += "Read settings file: ";
                // Settings without dmsSettings or without a button list are discarded by setting
                // them to null, so the defaults below are rebuilt. A null from deserialization is
                // handled the same way.
                if (File.Exists(savedSettings)) {
                    ldData = Serialization.DeserializeObject<LDData>(savedSettings);
                    if (ldData == null) iniInfo += "null";
                    else if (ldData.dmsSettings == null) ldData = null;
                    else if (ldData.dmsSettings.ButtonsSettings == null) ldData = null;
                    else iniInfo += "OK";
                } else
                    iniInfo += "doesn't exist.";
                iniInfo += System.Environment.NewLine;

                // Defaults take the window geometry from the XAML and use the dark theme (0), the
                // standard frame (0), a visible status panel and button size 2, the largest of the
                // sizes PrepareWindow handles.
                if (ldData == null) {
                    ldData = new LDData();
                    ldData.WindowHeight = this.Height;
                    ldData.WindowWidth = this.Width;
                    ldData.WindowX = this.Left;
                    ldData.WindowY = this.Top;
                    if (dmsVersion != 0)
                        ldData.DMSVersion = dmsVersion;
                    ldData.WindowFrameStyle = 0;
                    ldData.dmsSettings = new DMSSettings();
                    ldData.colorTheme = 0;
                    ldData.dmsSettings.ShowStatusPanel = true;
                    ldData.dmsSettings.ButtonSize = 2;
                }
                iniInfo += "Read config file: ";
                // Default settings are written only when neither the current nor the old config
                // file exists. firstRun then skips the size warnings on this start.
                if (!File.Exists(DMSConfigFilepath) && !File.Exists(DMSConfig_Old)) {
                    firstRun = true;
                    iniInfo += "doesn't exists. ";
                    iniInfo += "Save default settings.";
                    SystemConfig.SaveDefaultSettings(mainDirectory);
                }
                bool errorLoadConfigFile = false;
                {//Load config file             
                    // Loads the config. If it comes back null, the file is deleted, defaults are
                    // written, firstRun is set, loading is repeated and the trace is shown as an
                    // error.
                    SaveLoadMainData sm = new SaveLoadMainData();
                    mainData = sm.Load(DMSConfigFilepath);
                    if (mainData == null) mainData = new MainData();
                    iniInfo += Environment.NewLine;
                    mainData = sm.Load(DMSConfigFilepath);
                    iniInfo += "Read config file: ";
                    if (mainData == null) {
                        iniInfo += "error. ";
                        if (File.Exists(DMSConfigFilepath)) {
                            File.Delete(DMSConfigFilepath);
                            iniInfo += "Delete config file.";
                            iniInfo += Environment.NewLine;
                        }
                        iniInfo += "Save default settings.";
                        iniInfo += Environment.NewLine;
                        SystemConfig.SaveDefaultSettings(mainDirectory);
                        firstRun = true;
                        mainData = sm.Load(DMSConfigFilepath);
                        System.Windows.MessageBox.Show("DMS Load: " + iniInfo, "Error!");
                    }
                }

                iniInfo += "done.";
                if (errorLoadConfigFile) {
                    System.Windows.MessageBox.Show("DMS Load: " + iniInfo, "Warning!");
                }
                iniInfo += Environment.NewLine;


                iniInfo += Environment.NewLine;

                // The language must be set before the button list is built, because button texts
                // come from dictionary.Translate.
                iniInfo += "Set language." + Environment.NewLine;
                SetLanguage(mainData.language);

                iniInfo += "Create directories." + Environment.NewLine;
                // Makes sure the working folders exist before the timer and EnableDisableButtons
                // list the layouts and temp folders.
                CreateDirectories();

                iniInfo += "Create button list." + Environment.NewLine;
                // The button list is refreshed first, because the context menu and PrepareWindow
                // are both built from it and do nothing while it is empty.
                CheckOrCreateButtonList();

                iniInfo += "Prepare context menu." + Environment.NewLine;
                CreateContextMenu();

                iniInfo += "Prepare window." + Environment.NewLine;
                // Builds the button grid, then applies panel visibility, theme colours and frame
                // style to what was built.
                PrepareWindow();

                iniInfo += "Prepare status panel." + Environment.NewLine;
                ShowHideStatusPanel();

                iniInfo += "Set background." + Environment.NewLine;
                SetBackgroundStyle();

                iniInfo += "Change window style." + Environment.NewLine;
                ChangeWindowStyle();

                iniInfo += "Load window parameters." + Environment.NewLine;
                // The saved window position is restored here only for a load-data start; otherwise
                // the window keeps its centred startup location.
                if (!string.IsNullOrEmpty(loadData))
                    LoadWindowParameters();

                iniInfo += "Done." + Environment.NewLine;

                // License file path inside the config folder, used when no license ID is stored.
                licensePath = Path.Combine(mainDirectory, Globals.configFolder, mainData.licenseFilename);
            } catch (Exception ex) {
                System.Windows.MessageBox.Show("DMS Load: " + iniInfo + ex.Message);
                Close();
                return;
            }
            // Connection string for the master database on this machine's named SQL instance.
            // CheckDatabase uses it to test the server and to create the DMS database.
            dmslib.Models.SQLData.connectionParameters = string.Format("Server={0}\\{1};Initial Catalog={2};User={3};Password={4};Integrated Security=False;", System.Environment.MachineName, dmslib.Models.SQLData.defaultServerName, "master", dmslib.Models.SQLData.defaultAdminName, dmslib.Models.SQLData.defaultAdminPassword);
            // From here on the log writes to the folder named in mainData, with UDP output turned
            // off.
            if (myLog == null)
                myLog = new MyLog(mainData.myIp, mainData.mainDirectoryPath, mainData.logFolder, Assembly.GetExecutingAssembly().GetName().Name);
            myLog.UdpEnabled = false;
            myLog.CreateFolder();
            myLog.RemoveOldLogs(50);
            myLog.Save("Program Start");
            myLog.Save(iniInfo);

            // Shows the installed version in the window and logs it and the cloud service version
            // when they can be read.
            string dmsVer = "";
            if (ReadInstalledProgramInfo.ReadVersion("DMS", ref dmsVer)) {
                myLog.Save("Software version: " + dmsVer);
                lblDMSVersion.Content = dmsVer;
            }
            string cloudVer = "";
            if (ReadInstalledProgramInfo.ReadVersion("Dms Cloud Service x64", ref cloudVer)) {
                myLog.Save("Dms Cloud Service version: " + cloudVer);
            }
            // Stops startup before any database work when the date-and-time flag is set.
            if (DateAndTimeIsIncorrect) {
                myLog.Save("Error: #02. Close program.");
                Close();
                return;
            }

            // CheckDatabase may close the window if the SQL service is missing or does not start.
            // It sets databaseExists and jobListExists, and an empty job list then receives the
            // sample job.
            CheckDatabase();
            if (databaseExists && jobListExists) {
                DB db = new DB(mainData);
                if (db.ReadJobList(false).Count == 0)
                    InitDatabaseWithSampleJob();
            }

            if (!string.IsNullOrEmpty(mainData.language)) myLog.Save("Set language: " + mainData.language);
            else myLog.Save("Set language: default");

            // Empties the temp folder left by the last session, clearing attributes first so
            // read-only files can be deleted. Files in this folder decide whether the Save button
            // is enabled.
            foreach (string file in Directory.GetFiles(Path.Combine(mainDirectory, Globals.LSTempFolder))) {
                File.SetAttributes(file, System.IO.FileAttributes.Normal);
                File.Delete(file);
            }


            // The primary server is this machine. It is passed to every child program started from
            // here.
            primaryServer = Environment.MachineName;
            // The timer starts before the size checks, so its ticks keep running while message
            // boxes are open.
            systemWatcher.Tick += systemWatcher_Tick;
            systemWatcher.Interval = TimeSpan.FromSeconds(1);
            systemWatcher.Start();
            bool spaceFree = false;
            int freeSpace = 0, remainedSpace = 0;
            // Skipped on a first run. Warns when free space on the database drive drops below the
            // configured number of megabytes, counting a megabyte as 1,000,000 bytes.
            if (!firstRun) {
                if (GetDiscDriveInfo(Constants.HARDDRIVEWITHDATABSE, out DriveInfo driveInfo)) {
                    if (driveInfo.AvailableFreeSpace < Constants.WARNINGDISCFREESPACE_MB * 1000L * 1000L) {
                        System.Windows.MessageBox.Show(dictionary.Translate("ThereIsNotEnoughFreeSpaceOnHardDisc") + " (" + Constants.HARDDRIVEWITHDATABSE + ")" + Environment.NewLine, dictionary.Translate("Warning!"));
                    }
                }
                // Reads the database size in MB. The second value is the one compared with the
                // limit, and GetDbUsageInPercent treats it as used space.
                DB.GetDatabaseSizeinMB(DB.GetConnectionString(mainData), out freeSpace, out remainedSpace);

                // The limit is SQLMaxDatabaseSize times 1000 MB, minus 100 MB. Example: a limit of
                // 10 gives 10000 MB; a size of 9920 MB is above 9900, so the box shows 99% (9.9
                // GB) and the Data Reader is locked.
                if (remainedSpace > mainData.SQLMaxDatabaseSize * 1000 - 100) {
                    System.Windows.MessageBox.Show(this, dictionary.Translate("ActualDatabaseSize") + " > " + ((double)remainedSpace / (mainData.SQLMaxDatabaseSize * 1000)).ToString("0%") + " (" + ((double)remainedSpace / 1000).ToString("0.0") + " GB)" + Environment.NewLine + dictionary.Translate("ArchiveOldJobsToReleaseDatabaseSpace"), dictionary.Translate("Warning"));
                    spaceFree = true;
                    lockDataReader = true;
                }

            }
            // Near the limit, opens the database manager so the user can archive or remove jobs.
            // The size is then measured again, and the Data Reader stays locked unless the size is
            // now 100 MB or more below the limit.
            if (spaceFree) {
                List<DatabaseType> dbList = new List<DatabaseType>();
                List<ServerIpAndPortType> serverIpList = new List<ServerIpAndPortType>();
                lock (serverIpList) {
                    foreach (string ip in Instance.serverIPList) {
                        serverIpList.Add(new ServerIpAndPortType() { ip = ip, port = Instance.mainData.SQLServerName });
                    }
                }
                // The manager gets an empty database list and one server entry per known host,
                // each using the configured SQL instance name as its port field.
                var dm = new DatabaseManager(this, dbList, serverIpList, Instance.mainData, dictionary, ReadDatabases.DatabaseManagementMode.OpenWindow, Instance.mainData.SQLBackupFolder, "", actualJobIdentifier);
                dm.ManageDatabase();
                DB.GetDatabaseSizeinMB(DB.GetConnectionString(mainData), out freeSpace, out remainedSpace);

                if (remainedSpace > mainData.SQLMaxDatabaseSize * 1000 - 100) lockDataReader = true;
                else lockDataReader = false;
            }

            // Listens on the "DMS" pipe with one server instance. All child programs report to it,
            // and NamedPipe_PipeMessage handles their messages.
            NamedPipe_StartListen(this.npDMS, "DMS", 1);


            // First button pass, followed by writing the current window settings to the temp
            // folder.
            EnableDisableButtons();
            SaveSettings();
            // Reconnects to a Data Reader left running from an earlier session. Each process with
            // that name is sent a job-settings request and gets 100 ms to answer with a status.
            // Only processes that answer are added to runningApps, and the reply is read from the
            // message queue.
            foreach (var process in Process.GetProcesses()) {
                if (process.ProcessName == dmslib.Globals.serverProcessName) {
                    ProcessType pt = new ProcessType();
                    pt.app = process;
                    pt.name = dmslib.Globals.serverProcessName;
                    pt.id = process.Id;
                    DateTime dataReaderCheckStart = DateTime.Now;
                    if (npDMS.SendAndWaitForMessage(pt.id.ToString(), dmslib.Constants.NP_SENDJOBSETTINGS, 100, dmslib.Constants.NP_STATUS, 100)) {
                        NamedPipe_GetMessage(npDMS, dmslib.Constants.NP_STATUS);
                        runningApps.Add(pt);
                    }
                }
            }
            // Asks the database to update stop times for job, unit and location records, then logs
            // each job it returns with its new stop time.
            if (databaseExists && jobListExists) {
                var db = new dmslib.DB(mainData);
                var updatedJobList = db.UpdateStopTimes(new int[] { dmslib.Constants.JOBTYPE_JOB, dmslib.Constants.JOBTYPE_UNIT, dmslib.Constants.JOBTYPE_LOCATION });
                foreach (var job in updatedJobList)
                    myLog.Save("Update stop time. Job: " + job.identifier + "/" + job.name + ", new stop time = " + job.stopJob.ToString());
                // Loads the startup folder's files only after the database and job list are
                // confirmed. loadData is cleared afterwards so the folder is used only once.
                if (!string.IsNullOrEmpty(loadData)) {
                    List<string> fileList = Directory.GetFiles(loadData).ToList();
                    RunLoad(fileList, "");
                    loadData = "";
                }
            }
            // Writes the settings file into the config folder only when none exists there.
            // SaveSettings itself writes to the temp folder.
            string ccFile = Path.Combine(this.mainDirectory, dmslib.Globals.configFolder, dmslib.Globals.dmsSettingsFileName);
            if (!File.Exists(ccFile)) Serialization.SerializeObject(ccFile, ldData);
            // First connectivity check. The background loops below refresh it.
            internetConnection = InternetConnection.IsAvaillable();
            myLog.Save(string.Format("Internet connection: {0}", internetConnection));
            // Background loop. It checks the license and starts the offline-export task once.
            // After that, while online, it sleeps one day and checks the license again; while
            // offline it checks the connection once a minute. The loop never ends and holds its
            // worker thread in the Delay waits.
            Task t = new Task(() => {

                DownloadAndCheckLicense();

                SendOfflineJobs();

                while (true) {
                    internetConnection = InternetConnection.IsAvaillable();
                    if (!internetConnection) {
                        Task.Delay(TimeSpan.FromMinutes(1)).Wait();
                        continue;
                    }
                    Task.Delay(TimeSpan.FromDays(1)).Wait();
                    DownloadAndCheckLicense();
                }
            });
            t.Start();
            // Starts the hourly old-job cleanup only when automatic deletion is on in the config.
            if (mainData.AutoDeleteOldJobs)
                DeleteOldJobs();

            // Blocks system sleep and the screen saver while the window is open. Window_Closing
            // releases the block.
            if (NoSleep.PreventSleepAndScreenSaver(true))
                myLog.Save("Sleep mode deactivated");
            else
                myLog.Save("Deactivating sleep mode error!");
            // Re-enables the window only after every startup step has finished.
            IsEnabled = true;
        }
        #endregion
        /// <summary>
        /// Starts an endless background loop that runs once an hour. When database usage is above
        /// DeleteOldJobsThreshold percent, it walks the job list backwards and removes jobs whose
        /// stopJob is set. If archiving is on, each job is first archived through a BackupDatabase
        /// dialog on the UI thread, and a job whose backup is not confirmed is kept. An empty job
        /// list ends the loop for good.
        /// </summary>
        public void DeleteOldJobs() {
            Task t = new Task(() => {
                while (true) {
                    // The threshold is read again on every pass, so changes to mainData apply at
                    // the next hourly check.
                    double limitInPerc = mainData.DeleteOldJobsThreshold;
                    // -1 from GetDbUsageInPercent never exceeds a non-negative threshold, so an
                    // unreadable size only leads to the one-hour wait.
                    double dbUsageInPerc = GetDbUsageInPercent();
                    Debug.WriteLine(string.Format("DB usage:  {0}", dbUsageInPerc));
                    if (dbUsageInPerc > limitInPerc) {//archive and delete old jobs
                        DB db = new DB(mainData);
                        var jobList = db.ReadJobList();
                        Debug.WriteLine(string.Format("DB usage above deleting threshold. DB usage: {0}%, threshold: {1}%", dbUsageInPerc, mainData.DeleteOldJobsThreshold));
                        myLog.Save("DB usage above deleting threshold.");
                        // At most three jobs are removed per pass; counter drops only when a job
                        // is actually removed.
                        int counter = 3;
                        if (jobList.Count > 0) {
                            try {
                                for (int i = jobList.Count - 1; i >= 0; i--) {
                                    // A default stopJob marks a job that has not finished, and
                                    // such a job is skipped.
                                    if (jobList[i].stopJob != default(DateTime)) {
                                        var jobsToDelete = new List<JobType>() { jobList[i] };
                                        // Archiving is optional; when it is on, the job is removed
                                        // only after the backup window reports success.
                                        if (mainData.ArchiveJobsBeforeDeleting) {
                                            Debug.WriteLine("Archiving job: " + jobsToDelete[0].name + ".");
                                            myLog.Save("Archiving job: " + jobsToDelete[0].name + ".");
                                            bool backupIsDone = false;
                                            // Invoke blocks this worker until the backup window
                                            // returns, because the window must be created on the
                                            // UI thread.
                                            this.Dispatcher.Invoke(() => {
                                                var bd = new BackupDatabase(mainData.SQLBackupFolder, "", DB.GetConnectionString(mainData), mainData, jobsToDelete, dictionary, true);
                                                backupIsDone = bd.ShowWindow();
                                            });
                                            if (backupIsDone) {
                                                Debug.WriteLine("Deleting job: " + jobsToDelete[0].name + ".");
                                                myLog.Save("Deleting job: " + jobsToDelete[0].name + ".");
                                                dmslib.ReadDatabases.RemoveJob(mainData, jobsToDelete[0]);
                                                counter--;
                                            }
                                        } else {
                                            Debug.WriteLine("Deleting job: " + jobsToDelete[0].name + ".");
                                            myLog.Save("Deleting job: " + jobsToDelete[0].name + ".");
                                            dmslib.ReadDatabases.RemoveJob(mainData, jobsToDelete[0]);
                                            counter--;
                                        }

                                        // A one-second pause between removals before the size is
                                        // measured again.
                                        Task.Delay(TimeSpan.FromSeconds(1)).Wait();
                                    }
                                    // Usage is measured again after every job, including skipped
                                    // ones. The pass ends once usage is below the threshold or
                                    // three jobs are gone. Example: threshold 80, usage 83 drops
                                    // to 79 after the first removal, so the loop stops there.
                                    dbUsageInPerc = GetDbUsageInPercent();
                                    if (dbUsageInPerc < limitInPerc || counter == 0) break;
                                }
                            } catch (Exception ex) {
                                Debug.WriteLine("Archiving or deleting job error: " + ex.Message + ".");
                                myLog.Save("Archiving or deleting job error: " + ex.Message + ".");
                            }
                        } else return;
                    }
                    Debug.WriteLine(string.Format("DB usage: {0}%, threshold: {1}%. Waiting 1 hour", dbUsageInPerc, mainData.DeleteOldJobsThreshold)); 
                    Task.Delay(TimeSpan.FromHours(1)).Wait();
                }
            });
            t.Start();
        }
        /// <summary>
        /// Returns the second size value as a percentage of SQLMaxDatabaseSize times 1000 MB, or -1
        /// when the size cannot be read. Example: 4500 MB with a limit of 10 gives 4500 / 10000 *
        /// 100 = 45.
        /// </summary>
        public double GetDbUsageInPercent() {
            if (DB.GetDatabaseSizeinMB(DB.GetConnectionString(mainData), out int free, out int used)) {
                double dbUsageInPerc = ((double)used / (mainData.SQLMaxDatabaseSize * 1000)) * 100;
                return dbUsageInPerc;
            }
            return -1;

        }

        /// <summary>
        /// Runs the export check on its own task so the long polling loop never blocks the caller.
        /// </summary>
        public void SendOfflineJobs() {
            Task t = new Task(() => {
                // The loop starts only when the cloud license and cloud settings allow automatic
                // export; maxDays comes from those settings.
                if (CheckIfSendOfflineJobs(out var maxDays)) {
                    SendOfflineJobsToPublicServerTask(maxDays);
                }
            });
            t.Start();
        }
        /// <summary>
        /// Polls every 10 seconds until online, then asks the public cloud for job statuses. If
        /// jobs remain after FilterJobList, it opens the export window on the UI thread and leaves
        /// the loop; Eoj_Closed schedules the next run. Otherwise it waits one day and asks again.
        /// </summary>
        private void SendOfflineJobsToPublicServerTask(int maxDays) { //this thread also start export offline jobs windows when needed
            while (true) {
                bool finish = false; //if true then exit thread
                internetConnection = InternetConnection.IsAvaillable();
                // The connection is checked again on every pass, and the shared flag is updated
                // for the license task as well.
                if (internetConnection) {
                    List<JobResponse> jobsToExport = null;
                    CloudExport cloudExport = new CloudExport(new DorveRix(Constants.PUBLIC_CLOUD_BASE_ADDRESS));
                    // Blocks this worker thread on the cloud call. A null result counts as nothing
                    // to export.
                    jobsToExport = cloudExport.GetJobsWithStatuses().Result;
                    if (jobsToExport != null) {
                        if (jobsToExport.Count > 0) {
                            // Filtering happens in place and can empty the list, in which case the
                            // one-day wait follows.
                            FilterJobList(maxDays, ref jobsToExport); //job within time to export and not started or completed and not live
                            if (jobsToExport.Count > 0) { //start exporting
                                // BeginInvoke queues the window for the UI thread and returns at
                                // once, so this loop ends without waiting for the export to
                                // finish.
                                this.Dispatcher.BeginInvoke(new Action(() => {
                                    var eoj = new ExportOfflineJobs(cloudExport, mainData, jobsToExport, dictionary);
                                    eoj.Closed += Eoj_Closed;
                                    eoj.Show();
                                }));
                                finish = true;
                            }
                        }
                    }
                    // finish is set only after the window is queued, so the loop ends exactly when
                    // an export was started.
                    if (!finish)
                        Task.Delay(TimeSpan.FromDays(1)).Wait();

                    else
                        break;
                } else
                    Task.Delay(new TimeSpan(0, 0, 10)).Wait(); //check internet connection

            }
            Debug.WriteLine("Send offline jobs task exited");
        }

        /// <summary>
        /// Keeps only jobs that started within the last maxDays days, have a StopTime, and are
        /// neither started, completed nor live. Every other job is removed from the list in place.
        /// The loop runs backwards so removals do not skip entries. Example: with maxDays 7, a job
        /// that started ten days ago is removed whatever its flags are.
        /// </summary>
        private void FilterJobList(int maxDays, ref List<JobResponse> jobsToExport) {
            DateTime sometimeAgo = DateTime.Now;
            sometimeAgo = sometimeAgo.AddDays(-1 * maxDays);
            for (int i = jobsToExport.Count - 1; i >= 0; i--) {
                // Removed when StartTime is older than the cut-off, or when the combined condition
                // (StopTime present, not started, not completed, not live) does not hold.
                if (jobsToExport[i].StartTime < sometimeAgo || !(jobsToExport[i].StopTime != null && !jobsToExport[i].IsStarted && !jobsToExport[i].IsCompleted && !jobsToExport[i].IsLive)) {
                    jobsToExport.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// When the export window closes, the cloud settings are checked again. If export is still
        /// enabled, a new task waits 24 hours and then runs the polling loop again.
        /// </summary>
        private void Eoj_Closed(object sender, EventArgs e) {
            if (CheckIfSendOfflineJobs(out int maxDays)) { //start asynchronously
                Task t = new Task(() => {
                    // The wait runs on the new task, so closing the export window does not block
                    // the UI.
                    Task.Delay(TimeSpan.FromDays(1)).Wait(); //wait 24h
                    SendOfflineJobsToPublicServerTask(maxDays);
                });
                t.Start();
            }
        }

        /// <summary>
        /// Returns true only if the cloud license is valid, the cloud settings file exists and
        /// deserializes, PublicServerEnabled is on and PublicServerAutoExportOfflineJobs is on. Any
        /// exception gives false.
        /// </summary>
        private bool CheckIfSendOfflineJobs(out int maxDays) {
            maxDays = 0;
            try {
                if (cloudLicStatus == null) return false;
                if (!cloudLicStatus.valid) return false;

                string dmsCloudConfigPath = Path.Combine(mainDirectory, Globals.configFolder, Globals.dmsCloudSettings);
                LDData config = null;
                if (File.Exists(dmsCloudConfigPath))
                    config = Serialization.DeserializeObject<LDData>(dmsCloudConfigPath);
                if (config == null) return false;
                if (config.dmsCloudSettings == null) return false;
                // maxDays is copied before the enabled flags are checked, so it may be set even
                // when the method returns false.
                maxDays = config.dmsCloudSettings.PublicServerExportOfflineJobsMaxDays;
                if (!config.dmsCloudSettings.PublicServerEnabled) return false;
                if (!config.dmsCloudSettings.PublicServerAutoExportOfflineJobs) return false;
                return true;
            } catch {
                return false;
            }


        }



        /// <summary>
        /// Checks the license and, when a license ID exists, first tries to refresh the license
        /// file from the server. Without an ID, the license at licensePath is checked directly.
        /// With an ID, an existing file is checked, then a hardware code must be generated before
        /// the download and the full and cloud checks run again. If the returned validity and
        /// licStatus.valid disagree, a message is logged and shown and the window closes.
        /// Exceptions are only logged.
        /// </summary>
        private void DownloadAndCheckLicense() {
            string licenseId = "";
            string licenseIdFilepath = Globals.GetLicenseIdFilepath(this.mainData);
            try {
                // Reads the stored license ID. A value of "-1" shows a message box, but checking
                // continues with that value.
                licenseId = DMSL.LicenseLibrary.ReadLicenseIdFromFile(licenseIdFilepath);
                if (licenseId == "-1")
                    System.Windows.MessageBox.Show("Cannot read license ID");
                bool licenseIsValidBeforeDownloading = false;
                bool licenseIsValidAfterDownloading = false;

                int warningDays = Globals.ReadLicenseWarningDays(mainData);

                // A blank ID means there is no downloadable license, so the file at licensePath is
                // checked on its own.
                if (string.IsNullOrWhiteSpace(licenseId)) {
                    string licFilepath = licensePath;
                    licenseIsValid = Checker.Access(mainData, licFilepath, Checker.Options.full, ref licStatus);
                } else {
                    // Receives the hardware code that, together with the license ID, identifies
                    // this machine to the download.
                    string printedNumber = string.Empty;
                    string licenseFilepath = Globals.GetLicenseFilepath(this.mainData);
                    if (File.Exists(licenseFilepath)) {
                        // The existing license file is checked before any download; both
                        // comparison flags take their values from this one check.
                        licenseIsValid = Checker.Access(mainData, "", Checker.Options.full, ref licStatus);
                        licenseIsValidBeforeDownloading = licenseIsValid;
                        licenseIsValidAfterDownloading = licStatus.valid;
                    }
                    DMSL.LicenseLibrary.Statuses licLibStatus = DMSL.LicenseLibrary.Statuses.NoProblem;
                    // Without a hardware code, nothing is downloaded and the cloud license status
                    // stays as it was.
                    if (DMSL.LicenseLibrary.GenerateHardwareCode(out printedNumber, out licLibStatus)) {
                        DMSL.LicenseLibrary licenseLibrary = new DMSL.LicenseLibrary(licenseId, printedNumber, licenseFilepath);
                        // Downloads only when online; offline, the existing file is checked again.
                        if (internetConnection)
                            licenseLibrary.DownloadLicenseFile(out licLibStatus, Globals.VersionNumberOLMFormat);
                        // Checks again after the download attempt, then runs the separate cloud
                        // check that decides whether offline export may run.
                        licenseIsValid = Checker.Access(mainData, "", Checker.Options.full, ref licStatus);
                        licenseIsValidBeforeDownloading = licenseIsValid;
                        licenseIsValidAfterDownloading = licStatus.valid;
                        Checker.Access(mainData, "", Checker.Options.cloud, ref cloudLicStatus);
                    }
                }

                // The close path runs only when the boolean returned by Checker.Access and
                // licStatus.valid differ after the same check.
                if (licenseIsValidBeforeDownloading != licenseIsValidAfterDownloading) {
                    int[] ascii1 = { 76, 105, 99, 101, 110, 115, 101, 32, 108, 105, 98, 114, 144, 97, 114, 121, 32, 101, 114, 114, 111, 114, 33 };
                    int[] ascii2 = { 69, 114, 114, 111, 114, 33 };

                    // Both texts are assembled from the integer arrays one character per element;
                    // msg1 is written to the log and used as the box text, msg2 as its caption.
                    string msg1 = "";
                    string msg2 = "";
                    foreach (int a in ascii1) {
                        msg1 += Convert.ToChar(a);
                    }
                    foreach (int a in ascii2) {
                        msg2 += Convert.ToChar(a);
                    }
                    MyLog.Write(this.mainData, msg1);
                    // Shown and closed through the dispatcher because this method runs on the
                    // background license task.
                    this.Dispatcher.BeginInvoke(new Action(() => {
                        System.Windows.MessageBox.Show(msg1, msg2);
                        Close();
                    }));
                }

            } catch (Exception ex) {
                MyLog.Write(this.mainData, "Check license error: " + ex.Message);
            }
        }

        /// <summary>
        /// Deletes every subfolder of the saved-layouts folder, clearing file attributes first so
        /// read-only files can be deleted. It returns false at the first failure, leaving the
        /// remaining folders in place.
        /// </summary>
        private bool RemoveLSFolder() {
            try {
                string[] folders = Directory.GetDirectories(Path.Combine(mainDirectory, Globals.LSFolder));
                foreach (string folder in folders) {
                    string[] files = Directory.GetFiles(folder);
                    foreach (string file in files) {
                        System.IO.File.SetAttributes(file, System.IO.FileAttributes.Normal);
                        File.Delete(file);
                    }
                    Directory.Delete(folder, true);
                }
                return true;
            } catch {
                return false;
            }
        }

        #region Closing
        /// <summary>
        /// The Close Program button takes the normal closing path with all of Window_Closing's
        /// checks.
        /// </summary>
        private void CloseProgram() {
            this.Close();
        }

        /// <summary>
        /// Saves the config (if the file still exists) and the window settings, cancels the token
        /// source, then decides whether closing may go on. Outside limited access a working Data
        /// Reader blocks closing, and any tracked child asks for confirmation; a shut-down pipe
        /// request skips both. Children are then told to close and the sleep block is released.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
            // The config is not written when the date-and-time flag is set, the same flag that
            // stops startup.
            if (!DateAndTimeIsIncorrect) {
                if (File.Exists(DMSConfigFilepath) && mainData != null) {
                    var sm = new SaveLoadMainData();
                    sm.Save(DMSConfigFilepath, mainData);
                }
            }
            // ldData is null only if setup failed before the settings were loaded.
            if (ldData != null)
                SaveSettings();

            // The cancel happens before any prompt, so it stays in effect even when the user then
            // cancels the close.
            tokenSource.Cancel();
            // Only Data Readers tracked in runningApps count here, not other processes with the
            // same name.
            bool dataReaderIsRunning = false;
            foreach (ProcessType process in runningApps) {
                if (process.name == dmslib.Globals.serverProcessName) dataReaderIsRunning = true;
            }


            // A shut-down pipe request skips all prompts and the working-Data-Reader check.
            if (!this.shutDownDMS) {
                // Full access refuses to close while the Data Reader works. Limited access only
                // asks for confirmation when any child is tracked.
                if (!limitedAccess) {
                    if (dataReaderIsRunning && this.dataReaderStatus == WorkStates.Working.ToString()) {
                        System.Windows.MessageBox.Show(this.dictionary.Translate("CannotCloseDMSWhenDataReaderIsWorkingCloseDataReaderFirst!"), this.dictionary.Translate("Warning!"));
                        e.Cancel = true;
                        return;
                    }
                    // A confirmation is asked only when children are tracked; with none the window
                    // closes without asking.
                    if (runningApps.Count > 0) {
                        if (!MyMessageBox.ShowWindow(this, this.dictionary.Translate("AreYouSureYouWantCloseProgram?"), this.dictionary.Translate("Warning!"))) {
                            e.Cancel = true;
                            return;
                        }
                    }
                } else {
                    if (runningApps.Count > 0) {
                        if (!MyMessageBox.ShowWindow(this, this.dictionary.Translate("AreYouSureYouWantCloseProgram?"), this.dictionary.Translate("Warning!"))) {
                            e.Cancel = true;
                            return;
                        }
                    }
                }
            }

            // Viewers, wellbore views and the wireline window close before the Data Reader.
            // CloseDataReader(false) returns without waiting for the process to exit.
            if (runningApps.Count > 0) {
                CloseWireline();
                CloseDataViewers();
                CloseWellboreView(true);
                CloseDataReader(false);
                CloseDataCreator();
                CloseEventLogger();
                ClosePumpingSchedule();
            }

            // Deletes the 'dmss.cfg' file from the temp folder, clearing its attributes first,
            // when both folder settings are present.
            if (!string.IsNullOrEmpty(mainData.mainDirectoryPath) && !string.IsNullOrEmpty(mainData.LSTempFolder)) {
                string tfilepath = Path.Combine(mainData.mainDirectoryPath, mainData.LSTempFolder, "dmss.cfg");
                if (File.Exists(tfilepath)) {
                    File.SetAttributes(tfilepath, System.IO.FileAttributes.Normal);
                    System.IO.File.Delete(tfilepath);
                }
            }

            // Releases the sleep and screen-saver block taken at startup.
            NoSleep.PreventSleepAndScreenSaver(false);

        }
        #endregion

        /// <summary>
        /// Same closing path as the Close Program button.
        /// </summary>
        private void btnClose_MouseUp(object sender, MouseButtonEventArgs e) {
            this.Close();
        }
        #endregion
        #region Themes
        /// <summary>
        /// Theme numbers 0 to 3 mean dark, gray, sky blue and print view; each handler stores the
        /// number and re-applies the style.
        /// </summary>
        private void cmColorThemeDark_Click(object sender, RoutedEventArgs e) {
            ldData.colorTheme = 0;
            SetBackgroundStyle();
        }

        private void cmColorThemeGray_Click(object sender, RoutedEventArgs e) {
            ldData.colorTheme = 1;
            SetBackgroundStyle();
        }

        private void cmColorThemeSkyBlue_Click(object sender, RoutedEventArgs e) {
            ldData.colorTheme = 2;
            SetBackgroundStyle();
        }

        private void cmColorThemePrintView_Click(object sender, RoutedEventArgs e) {
            ldData.colorTheme = 3;
            SetBackgroundStyle();
        }

        /// <summary>
        /// Recolours the buttons first, then sets the grid's background style from resources and
        /// the version label colour: white on the dark theme (0), black on the others. A theme
        /// number outside 0 to 3 changes only the buttons.
        /// </summary>
        public void SetBackgroundStyle() {
            SetButtonStyle();
            if (ldData.colorTheme == 0) {
                this.gdAll.Style = this.FindResource(@"DarkBackgroundStyle") as Style;
                lblDMSVersion.Foreground = System.Windows.Media.Brushes.White;
            } else if (ldData.colorTheme == 1) {
                this.gdAll.Style = this.FindResource(@"GrayBackgroundStyle") as Style;
                lblDMSVersion.Foreground = System.Windows.Media.Brushes.Black;
            } else if (ldData.colorTheme == 2) {
                this.gdAll.Style = this.FindResource(@"BlueBackgroundStyle") as Style;
                lblDMSVersion.Foreground = System.Windows.Media.Brushes.Black;
            } else if (ldData.colorTheme == 3) {
                this.gdAll.Style = this.FindResource(@"PrintViewBackgroundStyle") as Style;
                lblDMSVersion.Foreground = System.Windows.Media.Brushes.Black;
            }
        }

        /// <summary>
        /// Walks each row StackPanel in spMain and recolours every DMSButton from the settings
        /// entry with the same name. A button without an entry keeps its colour. It returns early
        /// while the layout or settings are not ready.
        /// </summary>
        private void SetButtonStyle() {
            if (spMain == null) return;
            if (ldData == null) return;
            if (ldData.dmsSettings == null) return;
            if (ldData.dmsSettings.ButtonsSettings == null) return;
            foreach (UIElement ui in spMain.Children) {
                if (ui is StackPanel) {
                    StackPanel sp = ui as StackPanel;
                    foreach (UIElement ui2 in sp.Children) {
                        if (ui2 is DMSButton) {
                            DMSButton dmsButton = ui2 as DMSButton;
                            // Buttons are matched to settings by Name, the DMSButtons member name
                            // given to the control in PrepareWindow.
                            int index = ldData.dmsSettings.ButtonsSettings.FindIndex((x => x.Name == dmsButton.Name));
                            if (index == -1) continue;
                            dmsButton.ButtonColor(ldData.colorTheme, ldData.dmsSettings.ButtonsSettings[index].ButtonColor);
                        }
                    }
                }
            }
        }
        #endregion

        #region NamedPipe
        /// <summary>
        /// Subscribes the shared handler before listening starts, so early messages are not missed.
        /// A null endpoint is replaced by a new local one that the caller does not get back.
        /// </summary>
        private void NamedPipe_StartListen(NamedPipes np, string namedPipe, int maxNumberOfServerInstances) {
            if (np == null) np = new NamedPipes();
            np.PipeMessage += NamedPipe_PipeMessage;
            np.Listen(namedPipe, maxNumberOfServerInstances);
        }
        /// <summary>
        /// Creates its own endpoint. Its messages reach the shared handler but not npDMS's queue,
        /// which the waiting code polls.
        /// </summary>
        private void NamedPipe_StartListen(string namedPipe, int maxNumberOfServerInstances) {
            NamedPipes np = new NamedPipes();
            np.PipeMessage += NamedPipe_PipeMessage;
            np.Listen(namedPipe, maxNumberOfServerInstances);
        }

        /// <summary>
        /// Handles one pipe message according to its prefix constant. The first matching test in
        /// this chain wins, so the order of tests matters whenever one constant starts with
        /// another. The handler posts UI work through the dispatcher but sets plain fields
        /// directly, so those fields change before the posted UI work runs.
        /// </summary>
        private void NamedPipe_PipeMessage(string message) {
            // Debug messages: any text after the prefix is recorded, except text starting with
            // "Ping". A stored line has the form "//time: message", and the list is trimmed once
            // it passes 200 entries.
            if (message.StartsWith(dmslib.Constants.NP_DEBUG_MESSAGE)) {
                if (message.Length > dmslib.Constants.NP_DEBUG_MESSAGE.Length) {
                    string msg = message.Remove(0, dmslib.Constants.NP_DEBUG_MESSAGE.Length);
                    // Every debug message, pings included, restarts the two-second quiet period
                    // the timer waits for before flushing.
                    lastDataReaderDebugMessageTime = DateTime.Now;
                    if (!string.IsNullOrWhiteSpace(message)) {
                        // Ping messages only keep the quiet period alive and are never stored.
                        if (!msg.StartsWith("Ping")) {
                            string lastMessage = "";
                            if (dataReaderDebugMessages.Count > 0) lastMessage = dataReaderDebugMessages.Last();
                            if (message != lastMessage) {
                                dataReaderDebugMessages.Add("//" + DateTime.Now.ToLongTimeString() + ": " + message);
                            }
                            if (dataReaderDebugMessages.Count > 200) dataReaderDebugMessages.RemoveAt(0);
                        }
                    }
                }
            } else if (message.StartsWith(dmslib.Constants.NP_JOBIDENTIFIER)) {
                // Every job-identifier message first clears the current identifier. An empty
                // payload, the text "Error" or a running template load leaves it empty.
                actualJobIdentifier = "";
                if (message.Length > dmslib.Constants.NP_JOBIDENTIFIER.Length) {
                    // During RunLoad the load task takes the identifier from its own wait, so here
                    // it is neither stored nor sent to the other windows.
                    if (!loadingTemplate) {
                        string identifier = message.Remove(0, dmslib.Constants.NP_JOBIDENTIFIER.Length);
                        if (identifier != "Error") {
                            actualJobIdentifier = identifier;
                            ReloadWindows(identifier);
                        }
                    }
                }
            } else if (message.StartsWith(dmslib.Constants.NP_STATUS)) {
                if (message.Length > dmslib.Constants.NP_STATUS.Length) {
                    string status = message.Remove(0, dmslib.Constants.NP_STATUS.Length);
                    // Stored at once so that EnableDisableButtons and Window_Closing see the new
                    // status; the UI part runs later on the dispatcher.
                    dataReaderStatus = status;
                    this.Dispatcher.BeginInvoke(new Action(() => {
                        // CleanHighRate clears the status box's unit list and the current job;
                        // PumpTest clears only the job. The button pass then applies the new
                        // status.
                        if (dataReaderStatus == WorkStates.CleanHighRate.ToString()) {
                            ClearStatusBox();
                            actualJobIdentifier = "";
                        }

                        if (dataReaderStatus == WorkStates.CleanLowRate.ToString()) {

                        }
                        if (dataReaderStatus == WorkStates.PumpTest.ToString()) {
                            actualJobIdentifier = "";
                        }
                        EnableDisableButtons();
                        // Only text that equals a WorkStates name updates the status box. Unknown
                        // text still ends up in dataReaderStatus.
                        foreach (WorkStates ws in Enum.GetValues(typeof(WorkStates))) {
                            if (ws.ToString() == status) {
                                statusBox.BoxSetDataReaderStatus(ws);
                                break;
                            }
                        }
                    }));
                }
            } else if (message.StartsWith(dmslib.Constants.NP_UNITLIST)) {
                // The payload is a semicolon-separated unit list. PrepareStatusPanel turns it into
                // the status box's unit IDs, and the buttons are re-evaluated.
                if (message.Length > dmslib.Constants.NP_UNITLIST.Length) {
                    string unitList = message.Remove(0, dmslib.Constants.NP_UNITLIST.Length);
                    this.Dispatcher.BeginInvoke(new Action(() => {
                        PrepareStatusPanel(unitList);
                        EnableDisableButtons();
                    }));
                }
            } else if (message.StartsWith(dmslib.Constants.NP_DATARECEIVED)) {
                if (message.Length > dmslib.Constants.NP_DATARECEIVED.Length) {
                    // Per-unit notices (data received, OK, warning, error) go to the status box on
                    // its own dispatcher; the payload is the unit ID.
                    string unitId = message.Remove(0, dmslib.Constants.NP_DATARECEIVED.Length);
                    statusBox.Dispatcher.BeginInvoke(new Action(() => {
                        statusBox.DataReceived(unitId);
                    }));
                }
            } else if (message.StartsWith(dmslib.Constants.NP_STATUS_OK)) {
                if (message.Length > dmslib.Constants.NP_STATUS_OK.Length) {
                    string unitId = message.Remove(0, dmslib.Constants.NP_STATUS_OK.Length);
                    statusBox.Dispatcher.BeginInvoke(new Action(() => {
                        statusBox.SetStatusOK(unitId);
                    }));
                }
            } else if (message.StartsWith(dmslib.Constants.NP_STATUS_WARNING)) {
                if (message.Length > dmslib.Constants.NP_STATUS_WARNING.Length) {
                    string unitId = message.Remove(0, dmslib.Constants.NP_STATUS_WARNING.Length);
                    statusBox.Dispatcher.BeginInvoke(new Action(() => {
                        statusBox.SetStatusWarning(unitId);
                    }));
                }
            } else if (message.StartsWith(dmslib.Constants.NP_STATUS_ERROR)) {
                if (message.Length > dmslib.Constants.NP_STATUS_ERROR.Length) {
                    string unitId = message.Remove(0, dmslib.Constants.NP_STATUS_ERROR.Length);
                    statusBox.Dispatcher.BeginInvoke(new Action(() => {
                        statusBox.SetStatusError(unitId);
                    }));
                }
            } else if (message.StartsWith(dmslib.Constants.NP_IDANDJOBNAME)) {
                // A non-blank job ID and name payload is rebroadcast with the same prefix to every
                // tracked child, including the sender if it is tracked.
                if (message.Length > dmslib.Constants.NP_IDANDJOBNAME.Length) {
                    string idAndjobName = message.Remove(0, dmslib.Constants.NP_IDANDJOBNAME.Length);
                    if (!(string.IsNullOrWhiteSpace(idAndjobName))) {
                        NamedPipe_SendToAll(dmslib.Constants.NP_IDANDJOBNAME + idAndjobName);
                    }
                }
            } else if (message.StartsWith(dmslib.Constants.NP_TRANSLATION_CHANGED)) {
                // Translation changes are relayed unchanged to all tracked children.
                NamedPipe_SendToAll(message);
            } else if (message.Equals(dmslib.Constants.NP_SHUT_DOWN_DMS)) {
                // The only exact-match test. shutDownDMS is set before Close so Window_Closing
                // skips its prompts. Invoke holds the pipe thread until the close has run.
                this.shutDownDMS = true;
                this.Dispatcher.Invoke(() => {
                    Close();
                });
            }
        }
        /// <summary>
        /// Each child listens on a pipe named after its process ID. The message goes to every
        /// tracked child in list order, with 1000 passed as the send timeout for each.
        /// </summary>
        public void NamedPipe_SendToAll(string message) {
            NamedPipes np = new NamedPipes();
            foreach (ProcessType pr in runningApps) {
                np.Send(message, pr.id.ToString(), 1000);
            }
        }

        /// <summary>
        /// Sends only to the first tracked Data Reader.
        /// </summary>
        public void NamedPipe_SendToDataReader(string message) {
            NamedPipes np = new NamedPipes();
            foreach (ProcessType pr in runningApps) {
                if (pr.name == dmslib.Globals.serverProcessName) {
                    np.Send(message, pr.id.ToString(), 1000);
                    break;
                }
            }
        }

        /// <summary>
        /// Sends to a tracked child by its stored process ID.
        /// </summary>
        public void NamedPipe_SendTo(ProcessType proc, string message) {
            NamedPipe_SendTo(proc.id, message);
        }

        /// <summary>
        /// Uses a 100 timeout, shorter than the broadcasts; used for close and activate requests.
        /// </summary>
        public void NamedPipe_SendTo(int procId, string message) {
            NamedPipes np = new NamedPipes();
            np.Send(message, procId.ToString(), 100);
        }

        /// <summary>
        /// Blocks the caller until a message matching the text arrives or the timeout in
        /// milliseconds passes; RunLoad and ReloadWindows call it only from background tasks.
        /// </summary>
        private bool NamedPipe_WaitForMessage(NamedPipes np, string message, int timeout) {
            return np.WaitForMessage(message, timeout);
        }
        /// <summary>
        /// Returns the first entry of the endpoint's message queue, or the default MessageType when
        /// the endpoint or queue is missing or empty.
        /// </summary>
        private NamedPipes.MessageType NamedPipe_GetMessage(NamedPipes np, string message) {
            if (np == null) return default(NamedPipes.MessageType);
            if (np.Messages == null) return default(NamedPipes.MessageType);
            if (np.Messages.Count == 0) return default(NamedPipes.MessageType);
            return np.Messages[0];
        }
        #endregion

        /// <summary>
        /// Restores position and size through the resize bar, re-applies the frame style and syncs
        /// the status-panel menu check. The last line reads ldData.dmsSettings without a null
        /// check, which Window_Loaded has already ensured.
        /// </summary>
        private void LoadWindowParameters() {
            if (ldData != null) {
                ucResizeBar.LoadWindowParameters(this, ldData.WindowX, ldData.WindowY, ldData.WindowWidth, ldData.WindowHeight);
            }
            ChangeWindowStyle();
            cmShowStatusPanel.IsChecked = ldData.dmsSettings.ShowStatusPanel;
        }

        /// <summary>
        /// Copies the current position and size from the resize bar into ldData so the next save
        /// includes them.
        /// </summary>
        public void SaveWindowParameters() {
            if (ldData != null) {
                double x, y, width, height;
                ucResizeBar.GetWindowParameters(this, out x, out y, out width, out height);
                ldData.WindowHeight = height;
                ldData.WindowWidth = width;
                ldData.WindowX = x;
                ldData.WindowY = y;
            }
        }

        /// <summary>
        /// Captures the geometry and serializes ldData into the temp folder under the settings file
        /// name.
        /// </summary>
        private void SaveSettings() {
            SaveWindowParameters();
            string filePath = Path.Combine(mainDirectory, Globals.LSTempFolder, Globals.dmsSettingsFileName);
            Serialization.SerializeObject(filePath, ldData);
        }



        /// <summary>
        /// Makes sure the local SQL Server named instance runs and holds the DMS database with its
        /// JobList and UnitConverter tables. If the service is missing it closes; if stopped, it
        /// starts the service through DMSSQLStarter.exe and polls. It then connects up to four
        /// times, creates the database if it is absent, and creates or updates both tables. The
        /// fields are updated only at the end, so an early Close leaves both false.
        /// </summary>
        private void CheckDatabase() {
            bool SQLServiceIsRunning = false;
            bool SQLExists = false;
            // Local flags hide the fields of the same name and are copied to them at the end.
            bool databaseExists = false;
            bool jobListExists = false;

            myLog.Save("Check database");
            // Windows service names of named SQL Server instances are "MSSQL$" followed by the
            // instance name.
            string serviceName = "MSSQL$" + dmslib.Models.SQLData.defaultServerName;
            if (ServiceController.GetServices().Any(s => s.ServiceName == serviceName)) {
                ServiceController sc = new ServiceController(serviceName);
                // A stopped service is started through the helper executable, and failure to
                // launch it only shows an error; the polling below decides whether startup goes
                // on.
                if (sc.Status != ServiceControllerStatus.Running) {
                    try {
                        myLog.Save("Starting 'SQL Server (DMSSERVER)' service");
                        System.Diagnostics.Process process = new System.Diagnostics.Process();
                        string filepath = System.IO.Path.Combine(appDirectory, "DMSSQLStarter.exe");
                        process.StartInfo.FileName = filepath;
                        if (!process.Start()) {
                            myLog.Save("DMS could not Start SQL Server Starter! Start 'SQL Server(DMSSERVER)' service!");
                            System.Windows.MessageBox.Show("DMS could not Start SQL Server Starter! Start 'SQL Server(DMSSERVER)' service!", "Error!");
                        }
                    } catch (Exception ex) {
                        myLog.Save("DMS could not start 'SQL Server (DMSSERVER)' service!" + Environment.NewLine + ex.Message);
                        System.Windows.MessageBox.Show("DMS could not start 'SQL Server (DMSSERVER)' service!" + Environment.NewLine + ex.Message, "Error!");
                    }

                    // Polls the service up to 200 times, 100 ms apart, which is about 20 seconds,
                    // logging each check.
                    int secs = 200;
                    while (secs > 0) {
                        myLog.Save("Check if service is running");
                        sc = new ServiceController("MSSQL$DMSSERVER");
                        if (sc.Status == ServiceControllerStatus.Running) {
                            break;
                        }
                        Thread.Sleep(100);
                        secs--;
                    }
                    // A service that is still not running after the polling closes the window.
                    if (sc.Status != ServiceControllerStatus.Running) {
                        myLog.Save("DMS could not start 'SQL Server (DMSSERVER)' service! Close DMS");
                        System.Windows.MessageBox.Show("DMS could not start 'SQL Server (DMSSERVER)' service!", "Error!");
                        Close();
                        return;
                    }
                    myLog.Save("SQL service started");
                    SQLServiceIsRunning = true;
                } else {
                    myLog.Save("SQL service is running");
                    SQLServiceIsRunning = true;
                }
            } else {
                myLog.Save("SQL Service 'SQL Server (DMSSERVER)' is not installed!");
                System.Windows.MessageBox.Show("SQL Service 'SQL Server (DMSSERVER)' is not installed!", "Error!");
                Close();
                return;
            }
            // Four attempts (i from 0 to 3). Each failure logs the error and shows a message box
            // before a 50 ms pause.
            if (SQLServiceIsRunning) {
                for (int i = 0; i <= 3; i++) {
                    try {
                        SqlConnection connection = new SqlConnection(dmslib.Models.SQLData.connectionParameters);
                        connection.Open();
                        connection.Close();
                        SQLExists = true;
                        myLog.Save("SQL server exists");
                        break;
                    } catch (Exception ex) {
                        myLog.Save("SQLConnectionOpen Error: " + ex.Message);
                        MessageBox.Show("Cannot connect to SQL Server!" + Environment.NewLine + "Exception: " + Environment.NewLine + ex.Message);
                    }
                    Thread.Sleep(50);
                }
            }
            // Lists all databases on the instance and looks for the default database name.
            if (SQLExists) {//SQL exist
                try {
                    using (SqlConnection conn = new SqlConnection(dmslib.Models.SQLData.connectionParameters)) {
                        conn.Open();
                        string commandText = "SELECT name FROM master.sys.databases";
                        using (SqlCommand command = new SqlCommand(commandText, conn)) {
                            using (SqlDataReader reader = command.ExecuteReader()) {
                                if (reader.HasRows) {
                                    while (reader.Read()) {
                                        var val = (string)reader[0];
                                        if ((string)reader[0] == dmslib.Models.SQLData.defaultDatabaseName) {
                                            databaseExists = true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    myLog.Save("Check if database exist: " + databaseExists.ToString());
                } catch (Exception ex) {
                    myLog.Save("Check if database exist: " + ex.Message);
                    System.Windows.MessageBox.Show("#2. Check if database exists error!" + Environment.NewLine + "Exception: " + Environment.NewLine + ex.Message);
                }

                // Creates the database when it is absent; a failure leaves databaseExists false
                // and shows the error.
                if (!databaseExists) {//Create database
                    if (Environment.Is64BitOperatingSystem) myLog.Save("OS 64b");
                    else myLog.Save("OS 32b");
                    try {
                        string commandText = "";
                        myLog.Save("Create database");

                        // CREATE DATABASE statement built from the SQLData defaults: a primary
                        // data file and a log file, each with its own path, initial size and
                        // growth step.
                        commandText = " CREATE DATABASE [" + dmslib.Models.SQLData.defaultDatabaseName + "] ON PRIMARY " +
                     " (NAME = N'" + dmslib.Models.SQLData.defaultDatabaseName + "', " +
                     " FILENAME = N'" + dmslib.Models.SQLData.defaultDBFilepath + "', " +
                     " SIZE = " + dmslib.Models.SQLData.defaultDBSize + ", FILEGROWTH =" + dmslib.Models.SQLData.defaultDBFilegrowth + ") " +
                     " LOG ON (NAME = N'" + dmslib.Models.SQLData.defaultDatabaseName + "_log', " +
                     " FILENAME = '" + dmslib.Models.SQLData.defaultDBLogFilepath + "', " +
                     " SIZE = " + dmslib.Models.SQLData.defaultDBLogSize + ", " +
                     " FILEGROWTH =" + dmslib.Models.SQLData.defaultDBLogFilegrowth + ") ";

                        using (SqlConnection conn = new SqlConnection(dmslib.Models.SQLData.connectionParameters)) {
                            conn.Open();
                            using (SqlCommand command = new SqlCommand(commandText, conn)) {
                                // Creating the files can take a while, so the command gets a
                                // 60-second timeout.
                                command.CommandTimeout = 60;
                                command.ExecuteNonQuery();
                            }
                        }
                        myLog.Save("Database '" + dmslib.Models.SQLData.defaultDatabaseName + "' created.");
                        databaseExists = true;
                    } catch (Exception ex) {
                        myLog.Save("CreateDatabase: " + ex.Message);
                        System.Windows.MessageBox.Show("#3. Cannot create database!" + Environment.NewLine + "Exception: " + Environment.NewLine + ex.Message);
                    }
                }
                // Tables are checked only when the database exists, either found above or just
                // created.
                if (databaseExists) {//Create tables JobList and UnitConverter
                    try {
                        DB db = new DB(mainData);
                        bool exist = false;
                        // CheckIfTableExists returns whether the check itself worked; the ref
                        // argument says whether the table is there. An existing JobList goes
                        // through UpdateJobListTable, which reports whether it changed anything. A
                        // missing one is created.
                        if (db.CheckIfTableExists("JobList", ref exist)) {
                            if (exist) {
                                jobListExists = true;
                                myLog.Save("JobList table exists");
                                bool updated = false;
                                if (db.UpdateJobListTable(ref updated)) {
                                    if (updated) myLog.Save("JobList updated");
                                } else myLog.Save("Update JobList error");
                            } else {
                                if (db.CreateTableJobList()) {
                                    jobListExists = true;
                                    myLog.Save("Create JobList table.. true");
                                } else myLog.Save("Create JobList table.. false");
                            }
                        }

                        // Unit definitions come from three sources: the bundled file in the
                        // program's 'uf' folder, the user copy in the units folder and the SQL
                        // table. The user copy must exist and pass CheckUnitConverterFile before
                        // anything else happens.
                        bool unitConvertTableExists = false;
                        if (db.CheckIfTableExists("UnitConverter", ref unitConvertTableExists)) {
                            // This local hides the field of the same name; both hold the program
                            // folder.
                            string appDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                            string unitConverterFilepath_ProgramFiles = Path.Combine(appDirectory, "uf", "UnitConverter.txt");
                            string unitConverterFilepath = Path.Combine(this.mainData.mainDirectoryPath, this.mainData.unitsFolder, "UnitConverter.txt");
                            // A missing or failing user file is reported, and the UnitConverter
                            // table is left untouched.
                            if (!File.Exists(unitConverterFilepath)) {
                                myLog.Save(unitConverterFilepath + " does not exist!");
                                System.Windows.MessageBox.Show(unitConverterFilepath + " does not exist!");
                            } else {
                                if (!UnitConverter.CheckUnitConverterFile(unitConverterFilepath)) {
                                    myLog.Save("Unit converter file is corrupted!");
                                    System.Windows.MessageBox.Show("Unit converter file is corrupted!");
                                } else {
                                    UnitConverter uc = new UnitConverter(unitConverterFilepath);
                                    // A missing table is created from the user file.
                                    if (!unitConvertTableExists) {
                                        if (uc.CreateTableInSQL(db.ConnectionString, db.DatabaseName, "UnitConverter")) {
                                            unitConvertTableExists = true;
                                            myLog.Save("Create UnitConverter table.. true ");
                                        } else myLog.Save("Create UnitConverter table.. false ");
                                    } else myLog.Save("UnitConverter table exists");

                                    if (unitConvertTableExists) {
                                        // The three lists are compared by unit name. The user list
                                        // becomes the converter's working list, so
                                        // SetAsDefaultUnit and SetDefaultUnits below change its
                                        // entries.
                                        List<unitType> unitListInSQL = uc.GetUnitListFromSQL(db.ConnectionString, db.DatabaseName, "UnitConverter");
                                        List<unitType> unitListInProgramFiles = uc.GetUnitListFromFile(unitConverterFilepath_ProgramFiles);
                                        List<unitType> unitListInDMS = uc.GetUnitListFromFile(unitConverterFilepath);
                                        uc.unitList = unitListInDMS;

                                        // A user list without any default unit is treated as not
                                        // set up yet. Existing names then take their flags from
                                        // the bundle, and the user picks a unit system.
                                        bool hasdefaults = unitListInDMS.Exists(x => x.isDefault == true);

                                        bool wasChanged = false;
                                        int count = unitListInProgramFiles.Count;
                                        // Bundled units missing from the user list by name are
                                        // appended. When no defaults exist, matching names also
                                        // take the bundled read-only flag and default-metric or
                                        // default-oilfield mark.
                                        if (count > 0) {
                                            for (int i = 0; i < count; i++) {
                                                int idx = unitListInDMS.FindIndex(x => x.name == unitListInProgramFiles[i].name);
                                                if (idx == -1) {
                                                    unitListInDMS.Add(unitListInProgramFiles[i]);
                                                    wasChanged = true;
                                                } else {
                                                    // When defaults already exist, matching units are
                                                    // left as the user set them.
                                                    if (!hasdefaults) {
                                                        unitListInDMS[idx].readOnly = unitListInProgramFiles[i].readOnly;
                                                        if (unitListInProgramFiles[i].isDefaultMetric) uc.SetAsDefaultUnit(UnitSystem.met, unitListInProgramFiles[i].name);
                                                        if (unitListInProgramFiles[i].isDefaultOilfield) uc.SetAsDefaultUnit(UnitSystem.oil, unitListInProgramFiles[i].name);
                                                        wasChanged = true;
                                                    }
                                                }
                                            }
                                        }
                                        // Asks for the preferred system only when no default
                                        // exists yet.
                                        if (!hasdefaults) {
                                            var choises = new List<string>();

                                            choises.Add(dictionary.Translate("metricSystem_Measurement"));
                                            choises.Add(dictionary.Translate("oilfieldSystem_Measurement"));
                                            // Index of the chosen entry: 0 sets metric defaults, 1
                                            // oilfield; any other result leaves defaults unset.
                                            int id = MyMessageBox.ShowWindow(this, dictionary.Translate("ChoosePreferredUnitSystem"), dictionary.Translate("UnitSystem"), choises);
                                            if (id == 0) uc.SetDefaultUnits(UnitSystem.met);
                                            else if (id == 1) uc.SetDefaultUnits(UnitSystem.oil);
                                        }
                                        // The user file is rewritten only when a bundled unit was
                                        // added or updated.
                                        if (wasChanged) uc.WriteUnitListToFile(unitListInDMS, unitConverterFilepath);
                                        // The SQL table is updated only when its list differs from
                                        // the merged user list.
                                        if (uc.CheckIfDifferent(unitListInSQL, unitListInDMS)) {
                                            uc.UpdateTableInSQL(db.ConnectionString, db.DatabaseName, "UnitConverter", unitListInDMS);
                                            myLog.Save("Updating UnitConverter table");
                                        }
                                    }
                                }
                            }
                        }

                    } catch (Exception ex) {
                        myLog.Save("Create JobList and UnitConverter: " + ex.Message);
                        System.Windows.MessageBox.Show("#4. Cannot connect to SQL Server!" + Environment.NewLine + "Exception: " + Environment.NewLine + ex.Message);
                    }
                }
            }
            // Copies the local results into the fields that gate job loading and gdAll.
            this.databaseExists = databaseExists;
            this.jobListExists = jobListExists;
        }
        #region DBInit
        /// <summary>
        /// Imports the bundled sample job archive into an empty database on a background task and
        /// shows a progress overlay that dba_status updates. Errors are logged and shown but do not
        /// stop startup.
        /// </summary>
        private void InitDatabaseWithSampleJob() {
            myLog.Save("Init database with sample job");
            DB db = new DB(this.mainData);
            var dba = new DBArchive(db);
            dba.status += dba_status;
            // The task is created with the window's token, so a close before it starts prevents it
            // from running.
            Task t = new Task(() => {
                string appDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                string archiveFilepath = Path.Combine(appDirectory, "uf", "SampleFracJob.txt");
                // BeginInvoke shows the overlay at 0% without blocking the import that follows.
                this.Dispatcher.BeginInvoke(new Action(() => {
                    pbInit.Minimum = 0;
                    pbInit.Maximum = 100;
                    pbInit.Value = 0;
                    gdInit.Visibility = Visibility.Visible;
                    lblInitStatus.Content = "(0%)";
                }));
                try {
                    var ae = "";
                    // RetrieveJob reports failure by its return value and a text in ae, which is
                    // logged and shown.
                    if (!dba.RetrieveJob(archiveFilepath, ref ae, token)) {
                        myLog.Save("RetrieveJob(SampleData): " + ae);
                        System.Windows.MessageBox.Show("RetrieveJob(SampleData): " + ae);
                    }
                } catch (Exception ex) {
                    myLog.Save("CreateDataTacleFromFile: " + ex.Message);
                    System.Windows.MessageBox.Show(ex.Message);
                }
                // Invoke hides the overlay whether the import worked or not.
                this.Dispatcher.Invoke(() => {
                    gdInit.Visibility = Visibility.Collapsed;
                });
            }, token
            );
            t.Start();
        }
        #endregion

        /// <summary>
        /// Progress callback from the archive import. Invoke moves the update to the UI thread and
        /// blocks the import until it has been applied.
        /// </summary>
        private void dba_status(string tableName, double percentDone) {
            this.Dispatcher.Invoke(() => {
                pbInit.Value = percentDone;
                lblInitStatus.Content = "(" + percentDone.ToString() + "%)";
            });

        }

        #region System
        /// <summary>
        /// Matches DriveInfo.Name exactly, which for a root drive includes the trailing separator,
        /// as in "C:\". Returns false with a null driveInfo when no drive matches.
        /// </summary>
        public bool GetDiscDriveInfo(string discName, out DriveInfo driveInfo) {
            driveInfo = null;
            foreach (DriveInfo drive in DriveInfo.GetDrives()) {
                if (drive.Name == discName) {
                    driveInfo = drive;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Free space as a whole percentage, truncated, or -1 when the drive is not found. Example:
        /// 30 GB free of 120 GB gives 25.
        /// </summary>
        private int CheckDiskSpaceInPercent(string diskName) {
            foreach (DriveInfo drive in DriveInfo.GetDrives()) {
                if (drive.Name == diskName) {
                    return (int)(((double)drive.TotalFreeSpace / (double)drive.TotalSize) * 100);
                }
            }
            return -1;
        }
        #endregion

        /// <summary>
        /// Creates the layouts, temp, log and units folders under mainDirectoryPath. An empty units
        /// folder is filled with every file from the program's 'uf' folder. If the backup folder
        /// cannot be created, a 'Backup' folder under the main path is used and stored in mainData.
        /// </summary>
        private void CreateDirectories() {
            string defDirectory = "";
            defDirectory = Path.Combine(mainData.mainDirectoryPath, mainData.LSFolder);
            if (!Directory.Exists(defDirectory)) Directory.CreateDirectory(defDirectory);

            defDirectory = Path.Combine(mainData.mainDirectoryPath, mainData.LSTempFolder);
            if (!Directory.Exists(defDirectory))
                Directory.CreateDirectory(defDirectory);

            defDirectory = Path.Combine(mainData.mainDirectoryPath, mainData.logFolder);
            if (!Directory.Exists(defDirectory))
                Directory.CreateDirectory(defDirectory);

            defDirectory = Path.Combine(mainData.mainDirectoryPath, mainData.unitsFolder);
            if (!Directory.Exists(defDirectory))
                Directory.CreateDirectory(defDirectory);

            defDirectory = Path.Combine(mainData.mainDirectoryPath, mainData.unitsFolder);
            // The copy runs only when the units folder holds no files, so user edits are never
            // overwritten.
            if (Directory.GetFiles(defDirectory).Count() == 0) {//no unit converter file found. Copy from Program Files to DMS directory
                string uf = Path.Combine(appDirectory, "uf");
                foreach (string file in Directory.GetFiles(uf)) {
                    var f = Path.GetFileName(file);
                    File.Copy(file, Path.Combine(defDirectory, f));
                }
            }

            // A failure to create the configured backup folder switches mainData to the fallback
            // path, which is saved with the config on closing.
            defDirectory = Path.Combine(mainData.mainDirectoryPath, mainData.SQLBackupFolder);
            if (!TryCreateDirectory(defDirectory)) {
                defDirectory = Path.Combine(mainData.mainDirectoryPath, "Backup");
                if (!Directory.Exists(defDirectory)) Directory.CreateDirectory(defDirectory);
                mainData.SQLBackupFolder = defDirectory;
            }


        }

        /// <summary>
        /// Returns false instead of throwing when the folder cannot be created.
        /// </summary>
        private bool TryCreateDirectory(string directory) {
            try {
                Directory.CreateDirectory(directory);
                return true;
            } catch {
                return false;
            }
        }


        /// <summary>
        /// Raised when a tracked child exits. It removes the entry by process ID under the
        /// runningApps lock and re-evaluates the buttons.
        /// </summary>
        private void runningApp_Exited(object sender, EventArgs e) {
            lock (runningApps) {
                Process app = sender as Process;
                int index = runningApps.FindIndex(pr => pr.id == app.Id);
                if (index != -1) runningApps.RemoveAt(index);
                // The job identifier is cleared only when no process with the Data Reader name is
                // left on the machine.
                if (!CheckIfDataReaderWorks()) actualJobIdentifier = "";
                EnableDisableButtons();
            }
        }
        #region EnableDisableButtons
        /// <summary>
        /// Runs every second on the UI thread. It flushes Data Reader debug messages, updates the
        /// license banner, enables gdAll once the database is ready and re-evaluates the buttons.
        /// </summary>
        private void systemWatcher_Tick(object sender, EventArgs e) {
            // Debug messages are written as one log entry after two quiet seconds, except while
            // the status is CleanHighRate.
            if (dataReaderStatus != WorkStates.CleanHighRate.ToString()) {
                if (DateTime.Now > lastDataReaderDebugMessageTime.AddSeconds(2)) {
                    if (dataReaderDebugMessages.Count > 0) {
                        string debugmessages = "Data Reader debug messages:" + Environment.NewLine;
                        foreach (string message in dataReaderDebugMessages) {
                            debugmessages += message + Environment.NewLine;
                        }
                        if (!string.IsNullOrWhiteSpace(debugmessages)) {
                            if (myLog != null) myLog.Save(debugmessages);
                        }
                        dataReaderDebugMessages.Clear();
                    }
                }
            }
            // The banner is refreshed only on ticks whose clock second is divisible by 3. A valid
            // license with warning2 shows a red "buy new license" prompt; with warning1 only, an
            // orange "download license" prompt; with no warning it is hidden. An invalid license
            // shows the red demo text.
            if (DateTime.Now.Second % 3 == 0) {
                if (licStatus != null) {
                    if (licStatus.valid) {
                        if (licStatus.warning1 || licStatus.warning2) {
                            if (licStatus.warning2) {
                                this.lblDemo.Foreground = System.Windows.Media.Brushes.Red;
                                this.lblRefreshLicense.Foreground = System.Windows.Media.Brushes.Red;
                                this.lblRefreshLicense.Visibility = Visibility.Visible;
                                this.lblRefreshLicense.Content = dictionary.Translate("BuyNewLicense");
                            } else {
                                this.lblDemo.Foreground = System.Windows.Media.Brushes.Orange;
                                this.lblRefreshLicense.Foreground = System.Windows.Media.Brushes.Orange;
                                this.lblRefreshLicense.Visibility = Visibility.Visible;
                                this.lblRefreshLicense.Content = dictionary.Translate("DownloadLicense");
                            }
                            lblDemo.Content = dictionary.Translate("LicenseExpirationDate") + ": " + licStatus.expDate.ToShortDateString();
                            gdDemo.Visibility = Visibility.Visible;
                        } else {
                            gdDemo.Visibility = Visibility.Collapsed;
                        }
                    } else {
                        this.lblDemo.Foreground = System.Windows.Media.Brushes.Red;
                        lblDemo.Content = dictionary.Translate("DemoMode");
                        gdDemo.Visibility = Visibility.Visible;
                        lblRefreshLicense.Visibility = Visibility.Collapsed;
                    }
                }
            }
            // gdAll is enabled here once both database flags are true.
            if (databaseExists && jobListExists) gdAll.IsEnabled = true;
            EnableDisableButtons();
        }

        /// <summary>
        /// True when the folder exists and has at least one subfolder.
        /// </summary>
        private bool SavedDataExist(string directory) {
            if (!Directory.Exists(directory)) return false;
            else if (Directory.GetDirectories(directory).Length > 0) return true;
            return false;
        }
        #endregion
        /// <summary>
        /// Creates the folder if needed and writes its path as the whole content of the given file.
        /// </summary>
        public void ChangeMainDirectory(string newDirectory, string confFilePath) {
            if (!Directory.Exists(newDirectory)) Directory.CreateDirectory(newDirectory);
            File.WriteAllText(confFilePath, newDirectory);
        }

        /// <summary>
        /// Reads the path back from that file. Returns empty text when the file or the folder it
        /// names is missing.
        /// </summary>
        public string GetMainDirectory(string confFilePath) {
            string directory = "";
            if (File.Exists(confFilePath)) {
                directory = File.ReadAllText(confFilePath);
                if (Directory.Exists(directory)) return directory;
            }
            return "";
        }
        #region Language
        /// <summary>
        /// Replaces the application resources with the dictionary's set for the five-character
        /// language code, so all DynamicResource texts switch at once.
        /// </summary>
        public void SetLanguage(string inFiveCharLang) {
            System.Windows.Application.Current.Resources = this.dictionary.SetLanguage(inFiveCharLang);
        }
        #endregion

        /// <summary>
        /// Builds a connection string for the given server using mainData's instance name and
        /// credentials, and reads the latest job through it.
        /// </summary>
        public dmslib.JobType ReadLastJob(string server) {
            dmslib.JobType lastJob;
            string connPar = string.Format("Server={0}\\{1};User={2};Password={3};Integrated Security=False", server, MainWindow.Instance.mainData.SQLServerName, MainWindow.Instance.mainData.SQLAdminName, MainWindow.Instance.mainData.SQLAdminPassword);
            dmslib.DB db = new dmslib.DB(connPar, MainWindow.Instance.mainData);
            lastJob = db.ReadLastJob();
            return lastJob;
        }

        /// <summary>
        /// Lists SQL Server instances visible on the network on a background thread, since the
        /// enumeration blocks while the network is queried. It keeps the ServerName of every
        /// instance whose name equals the default one.
        /// </summary>
        public void SearchSqlInstances() {
            Thread thread1 = new Thread(new ThreadStart(() => {
                List<string> addrs = new List<string>();
                using (DataTable dataTable = SqlDataSourceEnumerator.Instance.GetDataSources()) {
                    foreach (DataRow row in dataTable.Rows) {
                        string serverName = row["InstanceName"].ToString();
                        string ip = row["ServerName"].ToString();
                        if (string.IsNullOrEmpty(serverName)) continue;
                        if (serverName != dmslib.Models.SQLData.defaultServerName) continue;
                        Debug.WriteLine(serverName + "/" + ip);
                        addrs.Add(ip);
                    }
                }

                // Replaces the list reference instead of changing the old list, so code that holds
                // the old list keeps its old contents.
                if (serverIPList != null) serverIPList = addrs;
            }));
            thread1.IsBackground = true;
            thread1.Start();
        }

        #region Context_Menu&User_Interface

        /// <summary>
        /// Drops saved entries whose names are no longer DMSButtons members, then adds or refreshes
        /// each built-in button with its translated text and fixed cell (X column, Y row). Existing
        /// entries keep their size, visibility, enabled state and type; only text and position are
        /// refreshed. Finally colours are reset by type.
        /// </summary>
        public void CheckOrCreateButtonList() {
            if (ldData == null) return;
            if (ldData.dmsSettings == null) return;
            if (ldData.dmsSettings.ButtonsSettings == null) 
                ldData.dmsSettings.ButtonsSettings = new List<DMSButtonsSettings>();
            // The loop runs backwards so removing an entry does not skip the next one.
            if (ldData.dmsSettings.ButtonsSettings.Count > 0) {
                for (int i = ldData.dmsSettings.ButtonsSettings.Count - 1; i >= 0; i--) {
                    if (!Enum.IsDefined(typeof(DMSButtons), ldData.dmsSettings.ButtonsSettings[i].Name)) {
                        ldData.dmsSettings.ButtonsSettings.RemoveAt(i);
                    }
                }
            }

            // Row 0 holds the shortcut buttons. New entries take the current global ButtonSize.
            ButtonListAddorRefresh(new DMSButtonsSettings() { Name = DMSButtons.DMSButtonNewJobOrStart.ToString(), Text = dictionary.Translate("DMSButtonNewJob"), IsEnabled = true, Size = ldData.dmsSettings.ButtonSize, ButtonType = DMSButtonsSettings.ButtonTypes.Shortcut, Visible = true, X = 0, Y = 0 });
            ButtonListAddorRefresh(new DMSButtonsSettings() { Name = DMSButtons.DMSButtonStop.ToString(), Text = dictionary.Translate("DMSButtonStop"), IsEnabled = true, Size = ldData.dmsSettings.ButtonSize, ButtonType = DMSButtonsSettings.ButtonTypes.Shortcut, Visible = true, X = 1, Y = 0 });
            ButtonListAddorRefresh(new DMSButtonsSettings() { Name = DMSButtons.DMSButtonAddEvent.ToString(), Text = dictionary.Translate("DMSButtonAddEvent"), IsEnabled = true, Size = ldData.dmsSettings.ButtonSize, ButtonType = DMSButtonsSettings.ButtonTypes.Shortcut, Visible = true, X = 2, Y = 0 });
            ButtonListAddorRefresh(new DMSButtonsSettings() { Name = DMSButtons.DMSButtonQuickJobReport.ToString(), Text = dictionary.Translate("DMSButtonQuickJobReport"), IsEnabled = true, Size = ldData.dmsSettings.ButtonSize, ButtonType = DMSButtonsSettings.ButtonTypes.Shortcut, Visible = true, X = 3, Y = 0 });
            ButtonListAddorRefresh(new DMSButtonsSettings() { Name = DMSButtons.DMSButtonDMHQuickSettings.ToString(), Text = dictionary.Translate("DMSButtonDMHQuickSettings"), IsEnabled = true, Size = ldData.dmsSettings.ButtonSize, ButtonType = DMSButtonsSettings.ButtonTypes.Shortcut, Visible = true, X = 4, Y = 0 });

            // Rows 1 to 4 hold programs, functions and settings. Row 2 runs to column 7, which
            // sets the widest row in PrepareWindow.
            ButtonListAddorRefresh(new DMSButtonsSettings() { Name = DMSButtons.DMSButtonDataReader.ToString(), Text = dictionary.Translate("DMSButtonDataReader"), IsEnabled = true, Size = ldData.dmsSettings.ButtonSize, HideInLimitedAccess = false, ButtonType = DMSButtonsSettings.ButtonTypes.Program, Visible = true, X = 0, Y = 1 });
            ButtonListAddorRefresh(new DMSButtonsSettings() { Name = DMSButtons.DMSButtonDataCreator.ToString(), Text = dictionary.Translate("DMSButtonDataCreator"), IsEnabled = true, Size = ldData.dmsSettings.ButtonSize, HideInLimitedAccess = false, ButtonType = DMSButtonsSettings.ButtonTypes.Program, Visible = true, X = 1, Y = 1 });
            ButtonListAddorRefresh(new DMSButtonsSettings() { Name = DMSButtons.DMSButtonDataSender.ToString(), Text = dictionary.Translate("DMSButtonDataSender"), IsEnabled = true, Size = ldData.dmsSettings.ButtonSize, HideInLimitedAccess = false, ButtonType = DMSButtonsSettings.ButtonTypes.Program, Visible = true, X = 2, Y = 1 });
            ButtonListAddorRefresh(new DMSButtonsSettings() { Name = DMSButtons.DMSButtonCT.ToString(), Text = dictionary.Translate("DMSButtonCT"), IsEnabled = true, Size = ldData.dmsSettings.ButtonSize, HideInLimitedAccess = false, ButtonType = DMSButtonsSettings.ButtonTypes.Program, Visible = true, X = 3, Y = 1 });
            ButtonListAddorRefresh(new DMSButtonsSettings() { Name = DMSButtons.DMSButtonImport.ToString(), Text = dictionary.Translate("DMSButtonImport"), IsEnabled = true, Size = ldData.dmsSettings.ButtonSize, HideInLimitedAccess = false, ButtonType = DMSButtonsSettings.ButtonTypes.Program, Visible = true, X = 4, Y = 1 });

            ButtonListAddorRefresh(new DMSButtonsSettings() { Name = DMSButtons.DMSButtonDigitalDisplayView.ToString(), Text = dictionary.Translate("DMSButtonDigitalDisplayView"), IsEnabled = true, Size = ldData.dmsSettings.ButtonSize, HideInLimitedAccess = false, ButtonType = DMSButtonsSettings.ButtonTypes.Program, Visible = true, X = 0, Y = 2 });
            ButtonListAddorRefresh(new DMSButtonsSettings() { Name = DMSButtons.DMSButtonChartView.ToString(), Text = dictionary.Translate("DMSButtonChartView"), IsEnabled = true, Size = ldData.dmsSettings.ButtonSize, HideInLimitedAccess = false, ButtonType = DMSButtonsSettings.ButtonTypes.Program, Visible = true, X = 1, Y = 2 });
            ButtonListAddorRefresh(new DMSButtonsSettings() { Name = DMSButtons.DMSButtonGaugeView.ToString(), Text = dictionary.Translate("DMSButtonGaugeView"), IsEnabled = true, Size = ldData.dmsSettings.ButtonSize, HideInLimitedAccess = false, ButtonType = DMSButtonsSettings.ButtonTypes.Program, Visible = true, X = 2, Y = 2 });
            ButtonListAddorRefresh(new DMSButtonsSettings() { Name = DMSButtons.DMSButtonDataTableView.ToString(), Text = dictionary.Translate("DMSButtonDataTableViewView"), IsEnabled = true, Size = ldData.dmsSettings.ButtonSize, HideInLimitedAccess = false, ButtonType = DMSButtonsSettings.ButtonTypes.Program, Visible = true, X = 3, Y = 2 });
            ButtonListAddorRefresh(new DMSButtonsSettings() { Name = DMSButtons.DMSButtonWellboreView.ToString(), Text = dictionary.Translate("DMSButtonWellboreView"), IsEnabled = true, Size = ldData.dmsSettings.ButtonSize, HideInLimitedAccess = false, ButtonType = DMSButtonsSettings.ButtonTypes.Program, Visible = true, X = 4, Y = 2 });
            ButtonListAddorRefresh(new DMSButtonsSettings() { Name = DMSButtons.DMSButtonWireline.ToString(), Text = dictionary.Translate("DMSButtonWireline"), IsEnabled = true, Size = ldData.dmsSettings.ButtonSize, HideInLimitedAccess = false, ButtonType = DMSButtonsSettings.ButtonTypes.Program, Visible = true, X = 5, Y = 2 });
            ButtonListAddorRefresh(new DMSButtonsSettings() { Name = DMSButtons.DMSButtonPumpingSchedule.ToString(), Text = dictionary.Translate("DMSButtonPumpingSchedule"), IsEnabled = true, Size = ldData.dmsSettings.ButtonSize, HideInLimitedAccess = false, ButtonType = DMSButtonsSettings.ButtonTypes.Program, Visible = true, X = 6, Y = 2 });
            
            ButtonListAddorRefresh(new DMSButtonsSettings() { Name = DMSButtons.DMSButtonCloseWindows.ToString(), Text = dictionary.Translate("DMSButtonCloseWindows"), IsEnabled = true, Size = ldData.dmsSettings.ButtonSize, HideInLimitedAccess = false, ButtonType = DMSButtonsSettings.ButtonTypes.Function, Visible = true, X = 7, Y = 2 });
            
            ButtonListAddorRefresh(new DMSButtonsSettings() { Name = DMSButtons.DMSButtonEventLogger.ToString(), Text = dictionary.Translate("DMSButtonEventLogger"), IsEnabled = true, Size = ldData.dmsSettings.ButtonSize, HideInLimitedAccess = false, ButtonType = DMSButtonsSettings.ButtonTypes.Program, Visible = true, X = 0, Y = 3 });
            ButtonListAddorRefresh(new DMSButtonsSettings() { Name = DMSButtons.DMSButtonJobProperties.ToString(), Text = dictionary.Translate("DMSButtonJobProperties"), IsEnabled = true, Size = ldData.dmsSettings.ButtonSize, ButtonType = DMSButtonsSettings.ButtonTypes.Program, Visible = true, X = 1, Y = 3 });
            ButtonListAddorRefresh(new DMSButtonsSettings() { Name = DMSButtons.DMSButtonExport.ToString(), Text = dictionary.Translate("DMSButtonExport"), IsEnabled = true, Size = ldData.dmsSettings.ButtonSize, HideInLimitedAccess = false, ButtonType = DMSButtonsSettings.ButtonTypes.Program, Visible = true, X = 2, Y = 3 });
            ButtonListAddorRefresh(new DMSButtonsSettings() { Name = DMSButtons.DMSButtonJobReport.ToString(), Text = dictionary.Translate("DMSButtonJobReport"), IsEnabled = true, Size = ldData.dmsSettings.ButtonSize, HideInLimitedAccess = false, ButtonType = DMSButtonsSettings.ButtonTypes.Program, Visible = true, X = 3, Y = 3 });
            ButtonListAddorRefresh(new DMSButtonsSettings() { Name = DMSButtons.DMSButtonBHC.ToString(), Text = dictionary.Translate("DMSButtonBHC"), IsEnabled = true, Size = ldData.dmsSettings.ButtonSize, HideInLimitedAccess = false, ButtonType = DMSButtonsSettings.ButtonTypes.Program, Visible = true, X = 4, Y = 3 });
            ButtonListAddorRefresh(new DMSButtonsSettings() { Name = DMSButtons.DMSButtonBHP.ToString(), Text = dictionary.Translate("DMSButtonBHP"), IsEnabled = true, Size = ldData.dmsSettings.ButtonSize, HideInLimitedAccess = false, ButtonType = DMSButtonsSettings.ButtonTypes.Program, Visible = true, X = 5, Y = 3 });
            ButtonListAddorRefresh(new DMSButtonsSettings() { Name = DMSButtons.DMSButtonJobSimulation.ToString(), Text = dictionary.Translate("DMSButtonJobSimulation"), IsEnabled = true, Size = ldData.dmsSettings.ButtonSize, HideInLimitedAccess = false, ButtonType = DMSButtonsSettings.ButtonTypes.Program, Visible = true, X = 6, Y = 3 });

            ButtonListAddorRefresh(new DMSButtonsSettings() { Name = DMSButtons.DMSButtonLoad.ToString(), Text = dictionary.Translate("DMSButtonLoad"), IsEnabled = true, Size = ldData.dmsSettings.ButtonSize, HideInLimitedAccess = false, ButtonType = DMSButtonsSettings.ButtonTypes.Function, Visible = true, X = 0, Y = 4 });
            ButtonListAddorRefresh(new DMSButtonsSettings() { Name = DMSButtons.DMSButtonSave.ToString(), Text = dictionary.Translate("DMSButtonSave"), IsEnabled = true, Size = ldData.dmsSettings.ButtonSize, HideInLimitedAccess = false, ButtonType = DMSButtonsSettings.ButtonTypes.Function, Visible = true, X = 1, Y = 4 });
            ButtonListAddorRefresh(new DMSButtonsSettings() { Name = DMSButtons.DMSButtonDMSSettings.ToString(), Text = dictionary.Translate("DMSButtonDMSSettings"), IsEnabled = true, Size = ldData.dmsSettings.ButtonSize, HideInLimitedAccess = false, ButtonType = DMSButtonsSettings.ButtonTypes.Settings, Visible = true, X = 2, Y = 4 });
            ButtonListAddorRefresh(new DMSButtonsSettings() { Name = DMSButtons.DMSButtonDMHSettings.ToString(), Text = dictionary.Translate("DMSButtonDMHSettings"), IsEnabled = true, Size = ldData.dmsSettings.ButtonSize, HideInLimitedAccess = false, ButtonType = DMSButtonsSettings.ButtonTypes.Settings, Visible = true, X = 3, Y = 4 });
            ButtonListAddorRefresh(new DMSButtonsSettings() { Name = DMSButtons.DMSButtonCloseProgram.ToString(), Text = dictionary.Translate("DMSButtonCloseProgram"), IsEnabled = true, Size = ldData.dmsSettings.ButtonSize, HideInLimitedAccess = false, ButtonType = DMSButtonsSettings.ButtonTypes.Function, Visible = true, X = 4, Y = 4 });

            // Colour index 0 for Program, Function and Settings buttons, 1 for Shortcut buttons.
            // The reset runs on every call, so saved colours are overwritten.
            foreach (DMSButtonsSettings dbs in ldData.dmsSettings.ButtonsSettings) {
                if (dbs.ButtonType == DMSButtonsSettings.ButtonTypes.Program || dbs.ButtonType == DMSButtonsSettings.ButtonTypes.Function || dbs.ButtonType == DMSButtonsSettings.ButtonTypes.Settings) dbs.ButtonColor = 0;
                if (dbs.ButtonType == DMSButtonsSettings.ButtonTypes.Shortcut) dbs.ButtonColor = 1;
            }
        }

        /// <summary>
        /// Adds the entry when its name is new. For an existing entry only Text, X and Y are
        /// copied, so user changes to visibility and size survive.
        /// </summary>
        private void ButtonListAddorRefresh(DMSButtonsSettings dmsButton) {
            int index = -1;
            index = ldData.dmsSettings.ButtonsSettings.FindIndex(x => x.Name == dmsButton.Name);
            if (index != -1) {
                ldData.dmsSettings.ButtonsSettings[index].Text = dmsButton.Text;
                ldData.dmsSettings.ButtonsSettings[index].X = dmsButton.X;
                ldData.dmsSettings.ButtonsSettings[index].Y = dmsButton.Y;
            } else {
                ldData.dmsSettings.ButtonsSettings.Add(dmsButton);
            }
        }

        /// <summary>
        /// Rebuilds the four submenus from the button list. Each item carries the button name so
        /// ContextMenu_Click can route it.
        /// </summary>
        public void CreateContextMenu() {
            if (spMain == null) return;
            if (ldData == null) return;
            if (ldData.dmsSettings == null) return;
            if (ldData.dmsSettings.ButtonsSettings == null) return;
            cmShowStatusPanel.IsChecked = ldData.dmsSettings.ShowStatusPanel;
            cmShortcuts.Items.Clear();
            cmPrograms.Items.Clear();
            cmFunctions.Items.Clear();
            cmSettings.Items.Clear();
            foreach (DMSButtonsSettings dbs in ldData.dmsSettings.ButtonsSettings) {
                MenuItem mi = new MenuItem() { Name = dbs.Name, Header = dbs.Text, IsEnabled = dbs.IsEnabled };
                // Items are collapsed according to the Hide flag for the current access mode. The
                // Visible flag is not checked here.
                if ((limitedAccess && dbs.HideInLimitedAccess) || (!limitedAccess && dbs.HideInFullAccess)) mi.Visibility = Visibility.Collapsed;
                else mi.Visibility = Visibility.Visible;
                mi.Click += ContextMenu_Click;
                if (dbs.ButtonType == DMSButtonsSettings.ButtonTypes.Shortcut) cmShortcuts.Items.Add(mi);
                else if (dbs.ButtonType == DMSButtonsSettings.ButtonTypes.Program) cmPrograms.Items.Add(mi);
                else if (dbs.ButtonType == DMSButtonsSettings.ButtonTypes.Function) cmFunctions.Items.Add(mi);
                else if (dbs.ButtonType == DMSButtonsSettings.ButtonTypes.Settings) cmSettings.Items.Add(mi);
            }
        }

        /// <summary>
        /// Rebuilds spMain: the status box first, then one StackPanel per row from 0 to the largest
        /// Y, with buttons placed by X. Visible buttons are counted to size the window for the
        /// chosen alignment.
        /// </summary>
        public void PrepareWindow() {
            if (spMain == null) return;
            if (ldData == null) return;
            if (ldData.dmsSettings == null) return;
            if (ldData.dmsSettings.ButtonsSettings == null) return;
            if (ldData.dmsSettings.ButtonsSettings.Count == 0) return;
            // Old buttons and rows are removed, so their Click handlers go with them.
            spMain.Children.Clear();
            spMain.Children.Add(statusBox);
            statusBox.ButtonsAlignment = ldData.dmsSettings.ButtonsAlignment;
            statusBox.ButtonSize = ldData.dmsSettings.ButtonSize;
            statusBox.LabelText = dictionary.Translate("Status");

            statusBox.BoxRefreshField();
            // Counts only buttons that are visible and not hidden for the current access mode.
            int countVBtns = 0;
            foreach (DMSButtonsSettings dmsButton in ldData.dmsSettings.ButtonsSettings) {
                if (!dmsButton.Visible) continue;
                if (limitedAccess && dmsButton.HideInLimitedAccess) continue;
                if (!limitedAccess && dmsButton.HideInFullAccess) continue;
                countVBtns++;
            }
            // Minimum sizes grow with each visible button, and the step depends on ButtonSize.
            // Example: size 2 with 25 visible buttons gives minWidth 25 * 100 + 20 = 2520 and
            // minHei 25 * 126 + 20 = 3170. Other sizes leave all four values at 120.
            double minWidth = 120, maxWidth = 120, minHei = 120, maxHei = 120;
            switch (ldData.dmsSettings.ButtonSize) {
                case 0:
                    maxWidth = 76;
                    maxHei = 114;
                    minWidth = countVBtns * 56 + 20;
                    minHei = countVBtns * 94 + 20;
                    break;
                case 1:
                    maxWidth = 104;
                    maxHei = 126;
                    minWidth = countVBtns * 84 + 20;
                    minHei = countVBtns * 106 + 20;
                    break;
                case 2:
                    maxWidth = 140;
                    maxHei = 146;
                    minWidth = countVBtns * 100 + 20;
                    minHei = countVBtns * 126 + 20;
                    break;
            }
            // Defaults used when ButtonsAlignment is outside 0 to 4: horizontal rows at the top
            // left with automatic scroll bars.
            Orientation buttonOrientation = Orientation.Horizontal, spOrientation = Orientation.Horizontal;
            HorizontalAlignment ha = HorizontalAlignment.Left;
            VerticalAlignment va = VerticalAlignment.Top;

            this.svMain.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            this.svMain.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            // Alignment 0 stacks the rows vertically in the centre with scrolling off. 1 and 2
            // dock to the top, on the left or centred, with the header hidden. 3 and 4 dock to the
            // right with everything vertical.
            switch (ldData.dmsSettings.ButtonsAlignment) {
                case 0:
                    buttonOrientation = Orientation.Vertical;
                    spOrientation = Orientation.Horizontal;
                    va = VerticalAlignment.Center;
                    ha = HorizontalAlignment.Center;
                    this.svMain.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
                    this.svMain.VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;
                    gdHeader.Visibility = Visibility.Visible;
                    // With alignment 0 the window is resized and centred only when it is under 250
                    // pixels in either direction.
                    if (ActualHeight < 250 || ActualWidth < 250) ucResizeBar.ResizeToCenter(this, minWidth, minHei);
                    break;
                case 1:
                    buttonOrientation = Orientation.Horizontal;
                    spOrientation = Orientation.Horizontal;
                    va = VerticalAlignment.Top;
                    ha = HorizontalAlignment.Left;
                    gdHeader.Visibility = Visibility.Collapsed;
                    ucResizeBar.ResizeToTop(this, maxWidth, minHei);
                    break;
                case 2:
                    buttonOrientation = Orientation.Horizontal;
                    spOrientation = Orientation.Horizontal;
                    va = VerticalAlignment.Top;
                    ha = HorizontalAlignment.Center;
                    gdHeader.Visibility = Visibility.Collapsed;
                    ucResizeBar.ResizeToTop(this, maxWidth, minHei);
                    break;
                case 3:
                    buttonOrientation = Orientation.Vertical;
                    spOrientation = Orientation.Vertical;
                    va = VerticalAlignment.Top;
                    ha = HorizontalAlignment.Right;
                    ucResizeBar.ResizeToRight(this, minWidth, maxHei);
                    gdHeader.Visibility = Visibility.Visible;
                    break;
                case 4:
                    buttonOrientation = Orientation.Vertical;
                    spOrientation = Orientation.Vertical;
                    va = VerticalAlignment.Center;
                    ha = HorizontalAlignment.Right;
                    gdHeader.Visibility = Visibility.Visible;
                    ucResizeBar.ResizeToRight(this, minWidth, maxHei);
                    break;
            }
            // spMain's orientation stacks the row panels; spOrientation set below lays out the
            // buttons inside each row.
            spMain.Orientation = buttonOrientation;
            this.svMain.VerticalAlignment = va;
            this.svMain.HorizontalAlignment = ha;
            ha = HorizontalAlignment.Center;

            // The grid extent includes hidden entries, so a row can end up empty.
            int maxX = 0, maxY = 0;
            foreach (DMSButtonsSettings dbs in ldData.dmsSettings.ButtonsSettings) {
                if (dbs.X > maxX) maxX = dbs.X;
                if (dbs.Y > maxY) maxY = dbs.Y;
            }
            // Rows are centred in both directions inside spMain.
            for (int row = 0; row <= maxY; row++) {
                StackPanel sp = new StackPanel() { Orientation = spOrientation, VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Center };
                for (int col = 0; col <= maxX; col++) {
                    // Only the first entry at each cell (X, Y) becomes a button.
                    var index = ldData.dmsSettings.ButtonsSettings.FindIndex(dmss => dmss.X == col && dmss.Y == row);
                    if (index == -1) continue;
                    DMSButtonsSettings dmss = ldData.dmsSettings.ButtonsSettings[index];
                    var dmsButton = new DMSButton() { Name = dmss.Name, Text = dmss.Text, Size = ldData.dmsSettings.ButtonSize, IsEnabled = dmss.IsEnabled };
                    dmsButton.ButtonColor(ldData.colorTheme, dmss.ButtonColor);
                    // Hidden buttons are still created but collapsed, so
                    // RefreshButtonsAndContextMenu can show them later without a rebuild.
                    if (!dmss.Visible || (limitedAccess && dmss.HideInLimitedAccess) || (!limitedAccess && dmss.HideInFullAccess)) {
                        dmsButton.Visibility = Visibility.Collapsed;
                    } else dmsButton.Visibility = Visibility.Visible;
                    dmsButton.Click += DMSButton_Click;
                    sp.Children.Add(dmsButton);
                }
                spMain.Children.Add(sp);
            }
        }

        /// <summary>
        /// Shows the status panel according to the menu check, which Window_Loaded and
        /// CreateContextMenu set from the saved settings.
        /// </summary>
        private void ShowHideStatusPanel() {
            if (statusBox == null) return;
            if (cmShowStatusPanel.IsChecked) statusBox.BoxVisibility = System.Windows.Visibility.Visible;
            else statusBox.BoxVisibility = System.Windows.Visibility.Collapsed;
        }
        /// <summary>
        /// Status box initialisation
        /// </summary>
        /// <param name="unitIdListString">Unit ID with semicolon</param>
        private void PrepareStatusPanel(string unitIdListString) {
            // Input without any semicolon, such as a single ID or empty text, clears the box.
            // Example: "U1;U2;" loses its trailing separator and becomes {"U1", "U2"}.
            if (statusBox == null) return;
            if (unitIdListString.Contains(";")) {
                if (unitIdListString.EndsWith(";")) unitIdListString = unitIdListString.Remove(unitIdListString.Length - 1, 1);
                string[] stringArray = unitIdListString.Split(";".ToArray());
                if (stringArray.Length > 0) statusBox.BoxUnitIdList = stringArray;
                else statusBox.BoxUnitIdList = null;
            } else statusBox.BoxUnitIdList = null;

        }

        private void ClearStatusBox() {
            statusBox.BoxUnitIdList = null;
        }
        /// <summary>
        /// Menu items and buttons share one router, keyed by the DMSButtons name stored in Name.
        /// </summary>
        private void ContextMenu_Click(object sender, RoutedEventArgs e) {
            MenuItem menuItem = sender as MenuItem;
            DMSButtonOrContextMenu_Click(menuItem.Name);
        }
        private void DMSButton_Click(DMSButton sender) {
            DMSButtonOrContextMenu_Click(sender.Name);
        }
        /// <summary>
        /// Names that are not DMSButtons members are ignored. Each member maps to one action, and
        /// the Quick Job Report and Job Report buttons share JobReport_Click with a different flag.
        /// </summary>
        private void DMSButtonOrContextMenu_Click(string name) {
            if (Enum.IsDefined(typeof(DMSButtons), name.ToString())) {
                DMSButtons dmsButton = (DMSButtons)Enum.Parse(typeof(DMSButtons), name.ToString());
                switch (dmsButton) {
                    case DMSButtons.DMSButtonNewJobOrStart:
                        BtnStart_Click(); break;
                    case DMSButtons.DMSButtonStop:
                        BtnStop_Click(); break;
                    case DMSButtons.DMSButtonAddEvent:
                        BtnAddEvent_Click(); break;
                    case DMSButtons.DMSButtonQuickJobReport:
                        JobReport_Click(true); break;
                    case DMSButtons.DMSButtonDataReader:
                        RunServer_Click(); break;
                    case DMSButtons.DMSButtonDataCreator:
                        RunDataCreator_Click(); break;
                    case DMSButtons.DMSButtonDataSender:
                        RunDataSender_Click(); break;
                    case DMSButtons.DMSButtonDigitalDisplayView:
                        RunDigitalView_Click(); break;
                    case DMSButtons.DMSButtonChartView:
                        RunChartTool_Click(); break;
                    case DMSButtons.DMSButtonWellboreView:
                        RunWellboreView_Click(); break;
                    case DMSButtons.DMSButtonLoad:
                        RunLoad_Click(); break;
                    case DMSButtons.DMSButtonSave:
                        RunSave_Click(); break;
                    case DMSButtons.DMSButtonImport:
                        ImportData_Click(); break;
                    case DMSButtons.DMSButtonDataTableView:
                        RunDataTableView_MouseUp(); break;
                    case DMSButtons.DMSButtonCloseWindows:
                        CloseWindows(); break;
                    case DMSButtons.DMSButtonExport:
                        ExportData_Click(); break;
                    case DMSButtons.DMSButtonEventLogger:
                        EventLogger_Click(); break;
                    case DMSButtons.DMSButtonJobReport:
                        JobReport_Click(false); break;
                    case DMSButtons.DMSButtonCT:
                        CT_Click(); break;
                    case DMSButtons.DMSButtonDMSSettings:
                        RunSystemConfig_Click(); break;
                    case DMSButtons.DMSButtonDMHSettings:
                        RunDMHConfig_Click(); break;
                    case DMSButtons.DMSButtonDMHQuickSettings:
                        RunDMHQuickConfig_Click(); break;
                    case DMSButtons.DMSButtonCloseProgram:
                        CloseProgram(); break;
                    case DMSButtons.DMSButtonJobProperties:
                        JobProperties_Click(); break;
                    case DMSButtons.DMSButtonBHC:
                        RunBHC_Click(); break;
                    case DMSButtons.DMSButtonBHP:
                        RunBHP_Click(); break;
                    case DMSButtons.DMSButtonJobSimulation:
                        RunJobSim_Click(); break;
                    case DMSButtons.DMSButtonWireline:
                        Wireline_Click(); break;
                    case DMSButtons.DMSButtonGaugeView:
                        RunGaugeView_Click(); break;
                    case DMSButtons.DMSButtonPumpingSchedule:
                        RunPumpingSchedule_Click(); break;
                }
            }
        }

        /// <summary>
        /// Pushes the enabled state, size, visibility and colour from settings onto the existing
        /// buttons without rebuilding them, then copies IsEnabled onto the submenu items. Every
        /// top-level item of cmMenu is cast to MenuItem, and so are their children.
        /// </summary>
        public void RefreshButtonsAndContextMenu() {
            if (spMain == null) return;
            if (ldData == null) return;
            if (ldData.dmsSettings == null) return;
            if (ldData.dmsSettings.ButtonsSettings == null) return;
            foreach (UIElement ui in spMain.Children) {
                if (ui is StackPanel) {
                    StackPanel sp = ui as StackPanel;
                    foreach (UIElement ui2 in sp.Children) {
                        if (ui2 is DMSButton) {
                            DMSButton dmsB = ui2 as DMSButton;
                            int index = ldData.dmsSettings.ButtonsSettings.FindIndex(x => x.Name == dmsB.Name);
                            if (index == -1) continue;
                            dmsB.IsEnabled = ldData.dmsSettings.ButtonsSettings[index].IsEnabled;
                            dmsB.Size = ldData.dmsSettings.ButtonsSettings[index].Size;
                            // Collapsed when hidden or hidden for the current access mode,
                            // matching the rule in PrepareWindow.
                            if (!ldData.dmsSettings.ButtonsSettings[index].Visible || (limitedAccess && ldData.dmsSettings.ButtonsSettings[index].HideInLimitedAccess) || (!limitedAccess && ldData.dmsSettings.ButtonsSettings[index].HideInFullAccess)) {
                                dmsB.Visibility = Visibility.Collapsed;
                            } else dmsB.Visibility = Visibility.Visible;
                            dmsB.ButtonColor(ldData.colorTheme, ldData.dmsSettings.ButtonsSettings[index].ButtonColor);
                        }
                    }
                }
            }

            // The menu gets only the enabled state; visibility stays as CreateContextMenu set it.
            foreach (MenuItem mi1 in cmMenu.Items) {
                foreach (MenuItem mi in mi1.Items) {
                    int index = ldData.dmsSettings.ButtonsSettings.FindIndex(x => x.Name == mi.Name);
                    if (index == -1) continue;
                    mi.IsEnabled = ldData.dmsSettings.ButtonsSettings[index].IsEnabled;
                }
            }
        }

        /// <summary>
        /// Recomputes every button's enabled flag and writes each one through EnableDisableButton.
        /// The timer calls it every second, so each pass lists two folders and looks up two COM
        /// ProgIDs.
        /// </summary>
        public void EnableDisableButtons() {
            bool enablingDisablingNewButtonText_Start = false;
            bool enablingDisablingNewStopButton = false;
            bool enablingDisablingAddEventButton = false;
            bool enablingDisablingQuickJobReport = false;
            bool enablingDisablingDataReaderButton = false;
            bool enablingDisablingDataViewerButton = false;
            bool enablingDisablingLoadButton = false;
            bool enablingDisablingSaveButton = false;
            bool enablingDisablingImportButton = false;
            bool enablingDisablingOtherWindowButton = false;
            systemConfigEnable = false;
            bool enablingDisablingSystemConfigButton = false;
            bool enablingDisablingDataSenderButton = false;
            bool enablingDisablingDataCreatorButton = false;
            bool enablingDisablingDataTableViewButton = false;
            bool enablingDisablingJobReport = false;
            bool enablingDisablingWellboreViewButton = false;
            bool enablingDisablingDMHConfigButton = false;
            bool enablingDisablingCloseProgramButton = true;
            bool enablingDisablingEventLoggerButton = false;
            bool enablingDisablingGaugeViewButton = false;
            // DMH Settings is enabled only when this machine's role is primary server.
            if (this.mainData.roleInSystem == dmslib.RoleInSystem.PrimaryServer) enablingDisablingDMHConfigButton = true;

            // Import needs the database. The Data Reader, Data Sender and Data Creator also need
            // lockDataReader to be off.
            if (databaseExists) {
                enablingDisablingImportButton = true;
                if (!lockDataReader) {
                    enablingDisablingDataReaderButton = true;
                    enablingDisablingDataSenderButton = true;
                    enablingDisablingDataCreatorButton = true;
                }
            }
            enablingDisablingDataViewerButton = true;
            enablingDisablingOtherWindowButton = true;
            enablingDisablingDataTableViewButton = true;
            enablingDisablingJobReport = true;
            enablingDisablingWellboreViewButton = true;
            enablingDisablingQuickJobReport = true;
            enablingDisablingEventLoggerButton = true;
            enablingDisablingGaugeViewButton = true;
            // Load is enabled when the layouts folder has at least one saved-layout subfolder.
            string folderPath = Path.Combine(this.mainData.mainDirectoryPath, this.mainData.LSFolder);
            if (Directory.GetDirectories(folderPath).Length > 0) {
                enablingDisablingLoadButton = true;
            }

            // Save is enabled when the temp folder holds a .cfg file whose name does not start
            // with "dmss".
            string tempFolderPath = Path.Combine(this.mainData.mainDirectoryPath, this.mainData.LSTempFolder);
            var files = Directory.GetFiles(tempFolderPath);
            foreach (string file in files) {
                var filename = Path.GetFileName(file);
                if (Path.GetExtension(filename) == ".cfg") {
                    if (!filename.StartsWith("dmss")) {
                        enablingDisablingSaveButton = true;
                        break;
                    }
                }
            }

            // With no children tracked, systemConfigEnable becomes true and Start, Stop and Add
            // Event stay disabled.
            if (runningApps.Count == 0) systemConfigEnable = true;
            else {
                // Close Windows needs, for each listed name, at least one tracked child with a
                // different name. Example: with only the Data Reader tracked, the first test fails
                // and the button stays off; with one chart viewer tracked, all tests pass.
                if ((runningApps.Exists(x => x.name != Globals.serverProcessName)) &&
                   (runningApps.Exists(x => x.name != "dmss")) &&
                   (runningApps.Exists(x => x.name != dmslib.Constants.WV_BHC)) &&
                   (runningApps.Exists(x => x.name != dmslib.Constants.WV_BHP)) &&
                   (runningApps.Exists(x => x.name != dmslib.Constants.WV_JS))) {
                    enablingDisablingSystemConfigButton = true;
                }
                // Start, Stop and Add Event are evaluated only when a Data Reader is tracked.
                if (runningApps.FindIndex(x => x.name == Globals.serverProcessName) == -1) {
                } else {
                    // None or PumpTest labels the first button New Job; Real_time_test, Replay or
                    // Pause label it Start; Working enables Stop and disables Close Program.
                    if (dataReaderStatus == WorkStates.None.ToString() ||
                        dataReaderStatus == WorkStates.PumpTest.ToString()) {
                        enablingDisablingNewButtonText_Start = true;
                        ChangeTextInDMSButton(DMSButtons.DMSButtonNewJobOrStart, dictionary.Translate("DMSButtonNewJob"));
                    }
                    if (dataReaderStatus == WorkStates.Real_time_test.ToString() ||
                        dataReaderStatus == WorkStates.Replay.ToString() ||
                        dataReaderStatus == WorkStates.Pause.ToString()) {
                        enablingDisablingNewButtonText_Start = true;
                        ChangeTextInDMSButton(DMSButtons.DMSButtonNewJobOrStart, dictionary.Translate("DMSButtonStart"));
                    }
                    if (dataReaderStatus == WorkStates.Working.ToString()) {
                        enablingDisablingNewStopButton = true;
                        enablingDisablingCloseProgramButton = false;
                    }
                    // Add Event needs a current job identifier from the Data Reader.
                    if (actualJobIdentifier != "") enablingDisablingAddEventButton = true;
                }
            }
            EnableDisableButton(DMSButtons.DMSButtonNewJobOrStart, enablingDisablingNewButtonText_Start);
            EnableDisableButton(DMSButtons.DMSButtonStop, enablingDisablingNewStopButton);
            EnableDisableButton(DMSButtons.DMSButtonAddEvent, enablingDisablingAddEventButton);
            EnableDisableButton(DMSButtons.DMSButtonDataReader, enablingDisablingDataReaderButton);
            EnableDisableButton(DMSButtons.DMSButtonDigitalDisplayView, enablingDisablingDataViewerButton);
            EnableDisableButton(DMSButtons.DMSButtonChartView, enablingDisablingDataViewerButton);
            EnableDisableButton(DMSButtons.DMSButtonLoad, enablingDisablingLoadButton);
            EnableDisableButton(DMSButtons.DMSButtonSave, enablingDisablingSaveButton);
            EnableDisableButton(DMSButtons.DMSButtonImport, enablingDisablingImportButton);
            EnableDisableButton(DMSButtons.DMSButtonExport, enablingDisablingOtherWindowButton);
            EnableDisableButton(DMSButtons.DMSButtonEventLogger, enablingDisablingEventLoggerButton);
            EnableDisableButton(DMSButtons.DMSButtonDMSSettings, true);
            EnableDisableButton(DMSButtons.DMSButtonCloseWindows, enablingDisablingSystemConfigButton);
            EnableDisableButton(DMSButtons.DMSButtonDataSender, enablingDisablingDataSenderButton);
            EnableDisableButton(DMSButtons.DMSButtonDataTableView, enablingDisablingDataTableViewButton);
            EnableDisableButton(DMSButtons.DMSButtonDataCreator, enablingDisablingDataCreatorButton);
            EnableDisableButton(DMSButtons.DMSButtonWellboreView, enablingDisablingWellboreViewButton);
            EnableDisableButton(DMSButtons.DMSButtonCT, enablingDisablingOtherWindowButton);
            EnableDisableButton(DMSButtons.DMSButtonDMHSettings, enablingDisablingDMHConfigButton);
            EnableDisableButton(DMSButtons.DMSButtonCloseProgram, enablingDisablingCloseProgramButton);
            EnableDisableButton(DMSButtons.DMSButtonJobProperties, true);
            EnableDisableButton(DMSButtons.DMSButtonGaugeView, enablingDisablingGaugeViewButton);

            // Both report buttons are enabled only when the Word.Application and
            // Outlook.Application COM ProgIDs are registered.
            var wordApp = Type.GetTypeFromProgID("Word.Application");
            var outlookApp = Type.GetTypeFromProgID("Outlook.Application");
            if (wordApp != null && outlookApp != null) {
                EnableDisableButton(DMSButtons.DMSButtonQuickJobReport, enablingDisablingQuickJobReport);
                EnableDisableButton(DMSButtons.DMSButtonJobReport, enablingDisablingJobReport);
            } else {
                EnableDisableButton(DMSButtons.DMSButtonQuickJobReport, false);
                EnableDisableButton(DMSButtons.DMSButtonJobReport, false);
            }
        }

        /// <summary>
        /// Stores the flag in the matching settings entry, then refreshes all buttons and menu
        /// items. Every call refreshes everything, so one EnableDisableButtons pass triggers about
        /// two dozen full refreshes.
        /// </summary>
        private void EnableDisableButton(DMSButtons button, bool enabled) {
            if (ldData == null) return;
            if (ldData.dmsSettings == null) return;
            if (ldData.dmsSettings.ButtonsSettings == null) return;
            int index = ldData.dmsSettings.ButtonsSettings.FindIndex(x => x.Name == button.ToString());
            if (index != -1) {
                ldData.dmsSettings.ButtonsSettings[index].IsEnabled = enabled;
            }



            // Refreshes at once on the UI thread and is posted from other threads, such as the
            // Close* tasks and the Exited handler.
            if (this.Dispatcher.CheckAccess()) {
                RefreshButtonsAndContextMenu();
            } else {
                this.Dispatcher.BeginInvoke(new Action(() => {
                    RefreshButtonsAndContextMenu();
                }));
            }
        }

        #endregion
        /// <summary>
        /// Both menu commands only re-run the button evaluation.
        /// </summary>
        private void cmShowAll_Click(object sender, RoutedEventArgs e) {
            EnableDisableButtons();
        }

        private void cmShowOnlySelected_Click(object sender, RoutedEventArgs e) {
            EnableDisableButtons();
        }

        #region Window_Style
        /// <summary>
        /// Frame style 1 is the small standard frame and 2 is ClearStyle with no frame; any other
        /// value gives the standard frame. The custom close button is shown only for 1 and 2.
        /// </summary>
        public void ChangeWindowStyle() {
            if (ldData == null) return;
            if (ldData.WindowFrameStyle == 1) {
                ucResizeBar.ChangeWindowsFrameStyle(this, ResizeBar.WindowFrameStyle.StandardSmall);
                ucCloseButton.Visibility = Visibility.Visible;
                ucCloseButton.ShowCloseButton();
                ucCloseButton.HideCloseButton(true);
            } else if (ldData.WindowFrameStyle == 2) {
                ucResizeBar.ChangeWindowsFrameStyle(this, ResizeBar.WindowFrameStyle.ClearStyle);
                ucCloseButton.Visibility = Visibility.Visible;
                ucCloseButton.ShowCloseButton();
                ucCloseButton.HideCloseButton(true);
            } else {
                ucResizeBar.ChangeWindowsFrameStyle(this, ResizeBar.WindowFrameStyle.Standard);
                ucCloseButton.Visibility = Visibility.Collapsed;
                ucCloseButton.HideCloseButton(false);
            }
        }

        /// <summary>
        /// Stores the menu check in the settings so it is saved, then applies it.
        /// </summary>
        private void cmShowStatusPanel_Click(object sender, RoutedEventArgs e) {
            ldData.dmsSettings.ShowStatusPanel = cmShowStatusPanel.IsChecked;
            ShowHideStatusPanel();
        }
        #endregion

        #region ButtonActions
        /// <summary>
        /// Asks the tracked Data Reader to start the job. Without one, the click only re-evaluates
        /// the buttons.
        /// </summary>
        private void BtnStart_Click() {
            int index = runningApps.FindIndex(x => x.name == dmslib.Globals.serverProcessName);
            if (index == -1) {
            } else NamedPipe_SendToDataReader(Constants.NP_START_JOB);

            EnableDisableButtons();
        }

        /// <summary>
        /// Asks for confirmation, then sends the stop request to the tracked Data Reader if there
        /// is one.
        /// </summary>
        private void BtnStop_Click() {
            if (MyMessageBox.ShowWindow(this, dictionary.Translate("AreYouSureYouWantToStopCurrentSession"), dictionary.Translate("Stop"))) {
                int index = runningApps.FindIndex(x => x.name == dmslib.Globals.serverProcessName);
                if (index == -1) {
                } else NamedPipe_SendToDataReader(Constants.NP_STOP_JOB);
            }
            EnableDisableButtons();
        }

        /// <summary>
        /// Changes the button text directly on the UI thread and posts the change from any other
        /// thread.
        /// </summary>
        private void ChangeTextInDMSButton(DMSButtons button, string newText) {
            if (this.Dispatcher.CheckAccess()) {
                _ChangeTextInDMSButton(button, newText);
            } else {
                this.Dispatcher.BeginInvoke(new Action(() => {
                    _ChangeTextInDMSButton(button, newText);
                }));
            }
        }

        /// <summary>
        /// The break only leaves the current row, so later rows are still searched.
        /// </summary>
        private void _ChangeTextInDMSButton(DMSButtons button, string newText) {
            if (spMain == null) return;
            foreach (UIElement ui in spMain.Children) {
                if (ui is StackPanel) {
                    StackPanel sp = ui as StackPanel;
                    foreach (UIElement ui2 in sp.Children) {
                        if (ui2 is DMSButton) {
                            DMSButton dmsB = ui2 as DMSButton;
                            if (dmsB.Name == button.ToString()) {
                                dmsB.Text = newText;
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Opens the modal add-event dialog for the current job on this machine.
        /// </summary>
        private void BtnAddEvent_Click() {
            var el = new dmslib.EventLogger_AddEvent(this.dictionary, this.mainData, actualJobIdentifier, primaryServer);
            el.Owner = this;
            el.ShowDialog();
        }

        private void RunServer_Click() {
            RunServer(true, "");
        }

        /// <summary>
        /// Starts the Data Reader unless the database lock is set; an instance already tracked is
        /// only brought to the front. Only primary and secondary server roles may start it.
        /// Arguments carry server names and IPs, the config path, an optional settings file,
        /// limited access and the one-time autostart and continue flags.
        /// </summary>
        private void RunServer(bool runSecondaryServer, string settingsFilepath) {
            if (lockDataReader) return;
            int index = runningApps.FindIndex(x => x.name == dmslib.Globals.serverProcessName);
            if (index == -1) {
            } else {
                NamedPipe_SendTo(runningApps[index], Constants.NP_ACTIVATE_WINDOW);
                return;
            }
            // Any other role returns without starting anything.
            if (this.mainData.roleInSystem != RoleInSystem.PrimaryServer && this.mainData.roleInSystem != RoleInSystem.SecondaryServer) return;
            if (this.mainData.roleInSystem == RoleInSystem.SecondaryServer) {
                if (primaryServer == "") {
                    System.Windows.MessageBox.Show(dictionary.Translate("PrimaryServerHasNotBeenDetected"), dictionary.Translate("warning!"));
                }
            }
            // The primary-server part is added only when known, so the argument may begin with a
            // space.
            string argument = "";
            if (primaryServer != "") argument = argument + Constants.PRIMARYSERVER + primaryServer + " " + Constants.PRIMARYSERVER_IP + primaryServerIP;
            argument = argument + " " + dmslib.Constants.DMSCONFIG + System.IO.Path.Combine(mainDirectory, dmslib.Globals.configFolder, dmslib.Globals.dmsConfigFileName);
            if (secondaryServer != "") argument = argument + " " + Constants.SECONDARYSERVER + secondaryServer + " " + Constants.SECONDARYSERVER_IP + secondaryServerIP;
            // File.Exists is false for an empty path, so a normal click passes no settings file.
            if (File.Exists(settingsFilepath)) {
                argument = argument + " \"" + dmslib.Constants.CURRENTSETTINGS + settingsFilepath + "\"";
            }
            // Limited access is passed as the literal word "LimitedAccess" here, while the other
            // launches use Constants.LIMITEDACCESS.
            if (limitedAccess) argument += " LimitedAccess";
            // The one-time flags are cleared after use, so a restarted Data Reader does not
            // autostart again.
            if (dataReaderAutostart) {
                argument = argument + " " + Constants.AUTOSTART;
                dataReaderAutostart = false;
            }
            if (dataReaderContinueLastJob) {
                argument = argument + " " + Constants.CONTINUE_JOB;
                dataReaderContinueLastJob = false;
            }
            // The entry is added before Start so the name is tracked at once; Exited is hooked
            // before Start so an early exit is still seen.
            runningApps.Add(new ProcessType() { app = new Process(), name = dmslib.Globals.serverProcessName });
            string filepath = Path.Combine(appDirectory,dmslib.Globals.serverProgramName);
            runningApps.Last().app.StartInfo.FileName = filepath;
            runningApps.Last().app.StartInfo.Arguments = argument;
            runningApps.Last().app.EnableRaisingEvents = true;
            runningApps.Last().app.Exited += new EventHandler(runningApp_Exited);
            runningApps.Last().app.Start();
            // The process ID becomes the pipe name for later messages to this child.
            runningApps.Last().id = runningApps[runningApps.Count - 1].app.Id;
            EnableDisableButtons();
        }

        private void RunDataCreator_Click() {
            RunDataCreator("", "");
        }

        /// <summary>
        /// Single instance: an already tracked Data Creator is only brought to the front. Otherwise
        /// it starts with the config, server names, every connected server and, when loading a
        /// layout, the settings file and job.
        /// </summary>
        private void RunDataCreator(string settingsFile, string selectedJob) {
            {
                int index2 = -1;
                // The check uses the name the Data Creator is tracked under.
                index2 = runningApps.FindIndex(x => x.name == dmslib.Constants.DATACREATOR);
                if (index2 == -1) {
                    {
                        string argument = "";
                        argument = Constants.DMSCONFIG + System.IO.Path.Combine(mainDirectory, dmslib.Globals.configFolder, dmslib.Globals.dmsConfigFileName);
                        if (!string.IsNullOrWhiteSpace(primaryServer)) argument = argument + " " + Constants.PRIMARYSERVER + primaryServer;
                        if (!string.IsNullOrWhiteSpace(secondaryServer)) argument = argument + " " + Constants.SECONDARYSERVER + secondaryServer;
                        // One connected-server argument per host found by SearchSqlInstances.
                        foreach (string ip in serverIPList) {
                            argument = argument + " " + Constants.CONNECTEDSERVER + ip;
                        }
                        runningApps.Add(new ProcessType() { app = new Process(), name = dmslib.Constants.DATACREATOR });
                        if (!string.IsNullOrEmpty(settingsFile)) argument = argument + " " + Constants.CURRENTSETTINGS + "\"" + settingsFile + "\"";
                        if (!string.IsNullOrEmpty(selectedJob)) argument = argument + " " + Constants.SELECTEDJOB + "\"" + selectedJob + "\"";

                        string filepath = Path.Combine(appDirectory, dmslib.Globals.dataCreatorName);
                        runningApps.Last().app.StartInfo.FileName = filepath;
                        runningApps.Last().app.StartInfo.Arguments = argument;
                        runningApps.Last().app.EnableRaisingEvents = true;
                        runningApps.Last().app.Exited += new EventHandler(runningApp_Exited);
                        runningApps.Last().app.Start();
                        runningApps.Last().id = runningApps[runningApps.Count - 1].app.Id;
                    }
                } else {
                    NamedPipe_SendTo(runningApps[index2], Constants.NP_ACTIVATE_WINDOW);
                }
            }
            EnableDisableButtons();
        }

        private void RunDataSender_Click() {
            RunDataSender("", "");
        }

        /// <summary>
        /// Unlike the Data Creator, a new Data Sender starts on every call, with the config,
        /// primary server and connected-server arguments.
        /// </summary>
        private void RunDataSender(string settingsFile, string selectedJob) {
            string argument = "";
            argument = Constants.DMSCONFIG + System.IO.Path.Combine(mainDirectory, dmslib.Globals.configFolder, dmslib.Globals.dmsConfigFileName);
            if (!string.IsNullOrWhiteSpace(primaryServer)) argument = argument + " " + Constants.PRIMARYSERVER + primaryServer;
            foreach (string ip in serverIPList) {
                argument = argument + " " + Constants.CONNECTEDSERVER + ip;
            }

            runningApps.Add(new ProcessType() { app = new Process(), name = dmslib.Globals.dataSenderName });
            if (!string.IsNullOrEmpty(settingsFile)) argument = argument + " " + Constants.CURRENTSETTINGS + "\"" + settingsFile + "\"";
            if (!string.IsNullOrEmpty(selectedJob)) argument = argument + " " + Constants.SELECTEDJOB + "\"" + selectedJob + "\"";
            string filepath = Path.Combine(appDirectory, dmslib.Globals.dataCreatorName);
            string filepath2 = Path.Combine(appDirectory, dmslib.Globals.dataSenderName);
            runningApps.Last().app.StartInfo.FileName = filepath2;
            runningApps.Last().app.StartInfo.Arguments = argument;
            runningApps.Last().app.EnableRaisingEvents = true;
            runningApps.Last().app.Exited += new EventHandler(runningApp_Exited);
            runningApps.Last().app.Start();
            runningApps.Last().id = runningApps[runningApps.Count - 1].app.Id;
            EnableDisableButtons();
        }

        /// <summary>
        /// Digital and chart views run the same viewer program, chosen by the mode argument.
        /// </summary>
        private void RunDigitalView_Click() {
            RunDataViewer(Constants.DIGITALVIEW, null, null, false);
        }

        private void RunChartTool_Click() {
            RunDataViewer(Constants.CHARTVIEW, null, null, false);
        }

        /// <summary>
        /// Gauge view is the digital view with the gauge flag, so it is tracked and closed under
        /// the digital view name.
        /// </summary>
        private void RunGaugeView_Click() {
            RunDataViewer(Constants.DIGITALVIEW, null, null, true);
        }
        private void RunDataTableView_MouseUp() {
            RunDataViewer(dmslib.Constants.DATATABLEVIEW, null, null, false);
        }

        /// <summary>
        /// Starts a new viewer on every call, so several may run at once, and tracks it under the
        /// mode name.
        /// </summary>
        private int RunDataViewer(string mode, string settingsFile, string selectedJob, bool gaugeMode) {
            string argument = "";
            argument = Constants.DMSCONFIG + System.IO.Path.Combine(mainDirectory, dmslib.Globals.configFolder, dmslib.Globals.dmsConfigFileName);
            if (!string.IsNullOrWhiteSpace(primaryServer)) argument = argument + " " + Constants.PRIMARYSERVER + primaryServer;
            if (!string.IsNullOrWhiteSpace(secondaryServer)) argument = argument + " " + Constants.SECONDARYSERVER + secondaryServer;
            // The mode is also the tracking name, which the Close* methods and ReloadWindows match
            // on.
            argument = argument + " " + Constants.DATAVIEWEROPTION + mode;
            runningApps.Add(new ProcessType() { app = new Process(), name = mode });
            if (!string.IsNullOrEmpty(settingsFile)) argument = argument + " " + Constants.CURRENTSETTINGS + "\"" + settingsFile + "\"";
            if (!string.IsNullOrEmpty(selectedJob)) argument = argument + " " + Constants.SELECTEDJOB + "\"" + selectedJob + "\"";
            foreach (string ip in serverIPList) {
                argument = argument + " " + Constants.CONNECTEDSERVER + ip;
            }
            if (limitedAccess) argument = argument + " " + Constants.LIMITEDACCESS;
            if (gaugeMode) argument = argument + " " + Constants.GaugeMode;
            string filepath = Path.Combine(appDirectory, dmslib.Globals.dataViewerProgramName);
            runningApps.Last().app.StartInfo.FileName = filepath;
            runningApps.Last().app.StartInfo.Arguments = argument;
            runningApps.Last().app.EnableRaisingEvents = true;
            runningApps.Last().app.Exited += new EventHandler(runningApp_Exited);
            runningApps.Last().app.Start();
            runningApps.Last().id = runningApps[runningApps.Count - 1].app.Id;
            EnableDisableButtons();
            // Returns the process ID so RunLoad can wait for the 'loaded' message that carries
            // that ID.
            return runningApps.Last().id;
        }

        private void EventLogger_Click() {
            RunEventLogger(null, null);
        }

        /// <summary>
        /// Starts a new event logger on every call and returns its process ID for RunLoad's wait.
        /// </summary>
        private int RunEventLogger(string settingsFile, string selectedJob) {
            string argument = "";
            argument = Constants.DMSCONFIG + System.IO.Path.Combine(mainDirectory, dmslib.Globals.configFolder, dmslib.Globals.dmsConfigFileName);
            if (!string.IsNullOrWhiteSpace(primaryServer)) argument = argument + " " + Constants.PRIMARYSERVER + primaryServer;
            if (!string.IsNullOrWhiteSpace(secondaryServer)) argument = argument + " " + Constants.SECONDARYSERVER + secondaryServer;
            runningApps.Add(new ProcessType() { app = new Process(), name = dmslib.Constants.EVENTLOGGER });
            if (!string.IsNullOrEmpty(settingsFile)) argument = argument + " " + Constants.CURRENTSETTINGS + "\"" + settingsFile + "\"";
            if (!string.IsNullOrEmpty(selectedJob)) argument = argument + " " + Constants.SELECTEDJOB + "\"" + selectedJob + "\"";
            foreach (string ip in serverIPList) {
                argument = argument + " " + Constants.CONNECTEDSERVER + ip;
            }
            if (limitedAccess) argument = argument + " " + Constants.LIMITEDACCESS;
            string filepath = Path.Combine(appDirectory, dmslib.Globals.EventLoggerName);
            runningApps.Last().app.StartInfo.FileName = filepath;
            runningApps.Last().app.StartInfo.Arguments = argument;
            runningApps.Last().app.EnableRaisingEvents = true;
            runningApps.Last().app.Exited += new EventHandler(runningApp_Exited);
            runningApps.Last().app.Start();
            runningApps.Last().id = runningApps[runningApps.Count - 1].app.Id;
            EnableDisableButtons();
            return runningApps.Last().id;
        }

        private void RunWellboreView_Click() {
            RunWellboreView(BottomHoleSettings.Mode.Chart, "", "", true);
        }
        /// <summary>
        /// From a button click createData is false, so in Chart mode only the check against running
        /// views decides the lock.
        /// </summary>
        private int RunWellboreView(BottomHoleSettings.Mode mode, string settingsFile, string selectedJob, bool checkIfCanCreateData) {
            return RunWellboreView(mode, settingsFile, selectedJob, checkIfCanCreateData, false);
        }
        /// <summary>
        /// Starts a wellbore view in the given mode, tracked under the mode name, and returns its
        /// process ID.
        /// </summary>
        private int RunWellboreView(BottomHoleSettings.Mode mode, string settingsFile, string selectedJob, bool checkIfCanCreateData, bool createData) {
            string argument = "";
            argument = Constants.DMSCONFIG + System.IO.Path.Combine(mainDirectory, dmslib.Globals.configFolder, dmslib.Globals.dmsConfigFileName);
            if (!string.IsNullOrWhiteSpace(primaryServer)) argument = argument + " " + Constants.PRIMARYSERVER + primaryServer;
            if (!string.IsNullOrWhiteSpace(secondaryServer)) argument = argument + " " + Constants.SECONDARYSERVER + secondaryServer;
            // The mode is passed both as the view-mode argument and as the tracking name, which
            // ProcessIsWellboreView matches against every mode name.
            argument = argument + " " + Constants.VIEWMODE + mode.ToString();
            // In Chart mode LOCKCREATINGDATA stops the new view from creating data. From a click
            // it is added when a Chart view is already tracked, so only the first one creates
            // data; from a layout it follows the saved flag, and createData false adds it.
            if (mode == BottomHoleSettings.Mode.Chart) {
                if (checkIfCanCreateData) {
                    if (runningApps.Exists(x => x.name == mode.ToString())) argument = argument + " " + Constants.LOCKCREATINGDATA;
                } else {
                    if (!createData) argument = argument + " " + Constants.LOCKCREATINGDATA;
                }
            }
            // Added after the lock check so the check sees only views started earlier.
            runningApps.Add(new ProcessType() { app = new Process(), name = mode.ToString() });
            if (!string.IsNullOrEmpty(settingsFile)) argument = argument + " " + Constants.CURRENTSETTINGS + "\"" + settingsFile + "\"";
            if (!string.IsNullOrEmpty(selectedJob)) argument = argument + " " + Constants.SELECTEDJOB + "\"" + selectedJob + "\"";
            foreach (string ip in serverIPList) {
                argument = argument + " " + Constants.CONNECTEDSERVER + ip;
            }
            if (limitedAccess) argument = argument + " " + Constants.LIMITEDACCESS;
            string filepath = Path.Combine(appDirectory, dmslib.Globals.bottomHoleName);
            runningApps.Last().app.StartInfo.FileName = filepath;
            runningApps.Last().app.StartInfo.Arguments = argument;
            runningApps.Last().app.EnableRaisingEvents = true;
            runningApps.Last().app.Exited += new EventHandler(runningApp_Exited);
            runningApps.Last().app.Start();
            runningApps.Last().id = runningApps[runningApps.Count - 1].app.Id;
            EnableDisableButtons();
            int id = runningApps.Last().id;
            return id;
        }

        /// <summary>
        /// Starts a new Job Properties program on each click with the config, server and
        /// connected-server arguments, plus limited access.
        /// </summary>
        private void JobProperties_Click() {
            string argument = "";
            argument = Constants.DMSCONFIG + System.IO.Path.Combine(mainDirectory, dmslib.Globals.configFolder, dmslib.Globals.dmsConfigFileName);
            if (!string.IsNullOrWhiteSpace(primaryServer)) argument = argument + " " + Constants.PRIMARYSERVER + primaryServer;
            if (!string.IsNullOrWhiteSpace(secondaryServer)) argument = argument + " " + Constants.SECONDARYSERVER + secondaryServer;
            foreach (string ip in serverIPList) {
                argument = argument + " " + Constants.CONNECTEDSERVER + ip;
            }
            if (limitedAccess) argument = argument + " " + Constants.LIMITEDACCESS;
            string filepath = Path.Combine(appDirectory, dmslib.Globals.JobProperties);
            var wc = new Process();
            runningApps.Add(new ProcessType() { app = new Process(), name = dmslib.Globals.JobProperties });
            runningApps.Last().app.StartInfo.FileName = filepath;
            runningApps.Last().app.StartInfo.Arguments = argument;
            runningApps.Last().app.EnableRaisingEvents = true;
            runningApps.Last().app.Exited += new EventHandler(runningApp_Exited);
            runningApps.Last().app.Start();
            runningApps.Last().id = runningApps[runningApps.Count - 1].app.Id;
            EnableDisableButtons();
        }

        /// <summary>
        /// Lets the user pick saved layout files; an empty pick does nothing. If no Data Reader is
        /// tracked and no 'srv' file was picked, the user must also choose a job from a database
        /// list. Cancelling that choice aborts.
        /// </summary>
        private void RunLoad_Click() {
            List<string> fileList = new List<string>();
            dmslib.LoadSaveWindow lsw = new dmslib.LoadSaveWindow(this.mainData, this.dictionary);
            lsw.Owner = this;
            fileList = lsw.ShowWindow();
            if (fileList.Count == 0) return;
            // With a Data Reader running, its current job is used later and no job list is shown.
            bool serverIsRunning = runningApps.Exists(x => x.name == dmslib.Globals.serverProcessName);
            bool thereIsServerFile = false;
            if (!serverIsRunning) {
                foreach (string filePath in fileList) {
                    if (Path.GetFileName(filePath).StartsWith("srv")) {
                        thereIsServerFile = true;
                    }
                }
            }
            string selectedJob = "";
            // Only without a Data Reader and without a Data Reader layout does the user choose the
            // job.
            if (!serverIsRunning && !thereIsServerFile) {
                // The centre of this window, used to position the selection window.
                double LeftCoord = this.Left + this.ActualWidth / 2, TopCoord = this.Top + this.ActualHeight / 2;
                List<DatabaseType> dbList = new List<DatabaseType>();
                int ipIndex = -1;
                int dbIndex = -1;

                List<ServerIpAndPortType> servers = new List<ServerIpAndPortType>();
                // Servers to search: this machine, the primary and secondary servers and the hosts
                // found on the network, with the configured instance name.
                servers = DB.GetServerList(Environment.MachineName, primaryServer, secondaryServer, serverIPList, mainData.SQLServerName);

                dmslib.ReadDatabases db = new dmslib.ReadDatabases(dbList, servers, mainData, dictionary, LeftCoord, TopCoord);
                dbList = db.ShowWindow(this, ref ipIndex, ref dbIndex);
                if (ipIndex == -1 || dbIndex == -1) return;
                // The selected job is passed as "host;identifier", the same form RunLoad builds
                // for this machine.
                selectedJob = dbList[ipIndex].ip + ";" + dbList[ipIndex].jobList[dbIndex].identifier;
            }
            RunLoad(fileList, selectedJob);
        }

        /// <summary>
        /// Applies a 'dmss' layout at once on the calling thread, then starts the other programs on
        /// a background task in a fixed order: Data Reader ('srv'), Data Creator ('dcr'), every
        /// Data Sender ('dsr'), one wireline window ('wir'), wellbore views ('bhc'), then viewers
        /// ('chv', 'dgv', 'gsv', 'dtv', 'elv', 'psc'). Each wait ends at its timeout, and loading
        /// then goes on.
        /// </summary>
        private void RunLoad(List<string> fileList, string selectedJob) {
            bool serverIsRunning = runningApps.Exists(x => x.name == dmslib.Globals.serverProcessName);
            // A 'dmss' file replaces ldData and redraws the frame and buttons; a file that fails
            // to read is skipped.
            foreach (string file in fileList) {
                string shortFileName = Path.GetFileName(file);
                if (shortFileName.StartsWith("dmss")) {
                    try {
                        ldData = Serialization.DeserializeObject<LDData>(file);
                        Instance.ChangeWindowStyle();
                        Instance.PrepareWindow();
                    } catch {
                    }
                }
            }
            // loadingTemplate stays true until the finally block, so job-identifier messages do
            // not call ReloadWindows during the load.
            Task loadTask = new Task(() => {
                loadingTemplate = true;
                try {
                string[] orderedFilepathList;
                // A running Data Reader supplies its current job. Otherwise the 'srv' file is used
                // only on a primary server, and on other roles the job chosen in RunLoad_Click
                // stays.
                if (!serverIsRunning) {
                    if (this.mainData.roleInSystem == dmslib.RoleInSystem.PrimaryServer) {
                        // 600 * 60 * 1000 ms is 36,000,000 ms, or 10 hours, so the load can wait
                        // that long for the new Data Reader's job identifier.
                        int waitingForMessage = 600 * 60 * 1000;
                        foreach (string file in fileList) {
                            string shortFileName = Path.GetFileName(file);
                            if (shortFileName.StartsWith("srv")) {
                                RunServer(true, file);
                                string identifier = "";
                                // The queued message text still carries the prefix, which is
                                // removed to get the identifier.
                                if (NamedPipe_WaitForMessage(npDMS, dmslib.Constants.NP_JOBIDENTIFIER, waitingForMessage)) {
                                    string id = NamedPipe_GetMessage(npDMS, dmslib.Constants.NP_JOBIDENTIFIER.ToString()).text;
                                    if (id.Length > dmslib.Constants.NP_JOBIDENTIFIER.Length)
                                        identifier = id.Remove(0, dmslib.Constants.NP_JOBIDENTIFIER.Length);
                                }
                                // Without an identifier, selectedJob keeps its earlier value.
                                if (!string.IsNullOrEmpty(identifier)) {
                                    actualJobIdentifier = identifier;
                                    selectedJob = Environment.MachineName + ";" + actualJobIdentifier;
                                }
                                break;
                            }
                        }
                    }
                } else selectedJob = Environment.MachineName + ";" + actualJobIdentifier;

                // Without a Data Reader job and without a job chosen by the user there is nothing
                // to attach viewers to, so the load stops here. An early return still clears
                // loadingTemplate.
                if (string.IsNullOrEmpty(selectedJob) && string.IsNullOrWhiteSpace(actualJobIdentifier)) return;

                // Only the first 'dcr' file is used; the next step starts after its 'loaded'
                // message or 3 seconds.
                foreach (string file in fileList) {
                    int waitingForMessage = 3000;
                    string shortFileName = Path.GetFileName(file);
                    if (shortFileName.StartsWith("dcr")) {
                        RunDataCreator(file, selectedJob);
                        if (NamedPipe_WaitForMessage(npDMS, dmslib.Constants.NP_DATACREATOR_LOADED, waitingForMessage)) {
                            NamedPipe_GetMessage(npDMS, dmslib.Constants.NP_DATACREATOR_LOADED);
                        }
                        break;
                    }
                }

                // Every 'dsr' file starts its own Data Sender, without waiting.
                foreach (string file in fileList) {
                    string shortFileName = Path.GetFileName(file);
                    if (shortFileName.StartsWith("dsr")) {
                        RunDataSender(file, selectedJob);
                    }
                }
                // Only the first 'wir' file is used, and RunWireline starts nothing if a wireline
                // window is already tracked.
                foreach (string file in fileList) {
                    string shortFileName = Path.GetFileName(file);
                    if (shortFileName.StartsWith("wir")) {
                        RunWireline(file, selectedJob);
                        break;
                    }
                }

                // Wellbore and viewer files come from GetFilesOrderById on the folder of the first
                // file, not from fileList. fileList is non-empty on both call paths.
                orderedFilepathList = Serialization.GetFilesOrderById(Path.GetDirectoryName(fileList[0]));

                foreach (string file in orderedFilepathList) {
                    int waitingForMessage = 60000;
                    string shortFileName = Path.GetFileName(file);
                    int viewerId = -1;
                    if (shortFileName.StartsWith("bhc")) {
                        bool lockCreat = false;
                        try {
                            // Reads the saved lock flag; if that fails, lockCreat stays false and
                            // the view may create data.
                            LDData ldData = Serialization.DeserializeObject<LDData>(file);
                            lockCreat = ldData.bottomHoleSettings.lockCreatingData;
                        } catch (Exception ex) {
                            myLog.Save("RunLoadClick: " + ex.Message);
                        }
                        // createData is the reverse of the saved lock, so RunWellboreView adds
                        // LOCKCREATINGDATA only for locked views.
                        viewerId = RunWellboreView(BottomHoleSettings.Mode.Chart, file, selectedJob, false, !lockCreat);
                        // Waits up to 60 seconds for the 'loaded' message keyed by this view's
                        // process ID before starting the next file.
                        if (NamedPipe_WaitForMessage(npDMS, dmslib.Constants.NP_BHC_LOADED + viewerId.ToString(), waitingForMessage)) {
                            NamedPipe_GetMessage(npDMS, dmslib.Constants.NP_BHC_LOADED + viewerId.ToString());
                        }
                    }
                }
                // Each viewer gets up to 3 seconds to report 'loaded' under its own process ID. A
                // 'gsv' file opens the digital view in gauge mode and waits for the digital view's
                // message.
                foreach (string file in orderedFilepathList) {
                    int waitingForMessage = 3000;
                    string shortFileName = Path.GetFileName(file);
                    int viewerId = -1;
                    if (shortFileName.StartsWith("chv")) {
                        viewerId = RunDataViewer(Constants.CHARTVIEW, file, selectedJob, false);
                        if (NamedPipe_WaitForMessage(npDMS, dmslib.Constants.NP_CHARTVIEW_LOADED + viewerId.ToString(), waitingForMessage)) {
                            NamedPipe_GetMessage(npDMS, dmslib.Constants.NP_CHARTVIEW_LOADED + viewerId.ToString());
                        }
                    } else if (shortFileName.StartsWith("dgv")) {
                        viewerId = RunDataViewer(Constants.DIGITALVIEW, file, selectedJob, false);
                        if (NamedPipe_WaitForMessage(npDMS, dmslib.Constants.NP_DIGITALVIEW_LOADED + viewerId.ToString(), waitingForMessage)) {
                            NamedPipe_GetMessage(npDMS, dmslib.Constants.NP_DIGITALVIEW_LOADED + viewerId.ToString());
                        }
                    } else if (shortFileName.StartsWith("gsv")) {
                        viewerId = RunDataViewer(Constants.DIGITALVIEW, file, selectedJob, true);
                        if (NamedPipe_WaitForMessage(npDMS, dmslib.Constants.NP_DIGITALVIEW_LOADED + viewerId.ToString(), waitingForMessage)) {
                            NamedPipe_GetMessage(npDMS, dmslib.Constants.NP_DIGITALVIEW_LOADED + viewerId.ToString());
                        }
                    } else if (shortFileName.StartsWith("dtv")) {
                        viewerId = RunDataViewer(Constants.DATATABLEVIEW, file, selectedJob, false);
                        if (NamedPipe_WaitForMessage(npDMS, dmslib.Constants.NP_DATATABLEVIEW_LOADED + viewerId.ToString(), waitingForMessage)) {
                            NamedPipe_GetMessage(npDMS, dmslib.Constants.NP_DATATABLEVIEW_LOADED + viewerId.ToString());
                        }
                    } else if (shortFileName.StartsWith("elv")) {
                        viewerId = RunEventLogger(file, selectedJob);
                        if (NamedPipe_WaitForMessage(npDMS, dmslib.Constants.NP_EVENTLOGGER_LOADED + viewerId.ToString(), waitingForMessage)) {
                            NamedPipe_GetMessage(npDMS, dmslib.Constants.NP_EVENTLOGGER_LOADED + viewerId.ToString());
                        }
                    } else if (shortFileName.StartsWith("psc")) {
                        viewerId = RunPumpingSchedule(file, selectedJob);
                        if (NamedPipe_WaitForMessage(npDMS, dmslib.Constants.NP_PUMPINGSCHEDULE_LOADED + viewerId.ToString(), waitingForMessage)) {
                            NamedPipe_GetMessage(npDMS, dmslib.Constants.NP_PUMPINGSCHEDULE_LOADED + viewerId.ToString());
                        }
                    }
                    // A short pause between files.
                    System.Threading.Thread.Sleep(10);
                }

                } finally {
                    // Cleared on every exit from the task, including the early return and
                    // exceptions.
                    loadingTemplate = false;
                }
            });
            loadTask.Start();

        }

        /// <summary>
        /// Tells the children about a new job on a background task, in dependency order. First each
        /// Data Creator, then each wellbore view, each followed by up to 5 seconds of waiting for
        /// its reply and a 50 ms pause. Then the chart, digital and table views and the event
        /// loggers, without waiting.
        /// </summary>
        public void ReloadWindows(string newJobIdentifier) {
            try {
                Task task1 = new Task(() => {
                    dmslib.NamedPipes np = new NamedPipes();
                    // Data Creators are told first and given time to load before the wellbore
                    // views are told.
                    foreach (ProcessType pr in runningApps) {
                        if (ProcessIsDataCreator(pr)) {
                            np.Send(dmslib.Constants.NP_JOBIDENTIFIER + newJobIdentifier, pr.id.ToString(), 1000);
                            if (NamedPipe_WaitForMessage(npDMS, dmslib.Constants.NP_DATACREATOR_LOADED, 5000)) {
                                NamedPipes.MessageType response = NamedPipe_GetMessage(npDMS, dmslib.Constants.NP_DATACREATOR_LOADED);
                            }
                            System.Threading.Thread.Sleep(50);
                        }
                    }
                    // Each wellbore view gets up to 5 seconds to report that its table was
                    // created.
                    foreach (ProcessType pr in runningApps) {
                        if (ProcessIsWellboreView(pr)) {
                            np.Send(dmslib.Constants.NP_JOBIDENTIFIER + newJobIdentifier, pr.id.ToString(), 1000);
                            if (NamedPipe_WaitForMessage(npDMS, dmslib.Constants.NP_BHC_TABLE_CREATED, 5000)) {
                                NamedPipes.MessageType response = NamedPipe_GetMessage(npDMS, dmslib.Constants.NP_BHC_TABLE_CREATED);
                            }
                            System.Threading.Thread.Sleep(50);
                        }
                    }
                    // The remaining viewers only need the new identifier and get no wait.
                    foreach (ProcessType pr in runningApps) {
                        if (ProcessIsChartView(pr) ||
                            ProcessIsDigitalView(pr) ||
                            ProcessIsDataTableView(pr) ||
                            ProcessIsEventLogger(pr)) {
                            System.Diagnostics.Debug.WriteLine("reload window " + pr.name);
                            np.Send(dmslib.Constants.NP_JOBIDENTIFIER + newJobIdentifier, pr.id.ToString(), 1000);
                        }
                    }
                });
                task1.Start();
            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Writes the current settings to the temp folder, then opens the modal save dialog.
        /// </summary>
        private void RunSave_Click() {
            SaveSettings();

            dmslib.LoadSaveWindow lsw = new dmslib.LoadSaveWindow(this.mainData, dictionary);
            lsw.Owner = this;
            lsw.ShowDialog();
        }

        /// <summary>
        /// Closes the viewer-type windows, deletes temp files except those starting with "srv",
        /// then re-evaluates the buttons.
        /// </summary>
        private void btnCloseWindows_Click(DMSButton sender) {
            CloseWindows();

            // Attributes are cleared first so read-only files can be deleted.
            foreach (var file in Directory.GetFiles(Path.Combine(mainDirectory, dmslib.Globals.LSTempFolder))) {
                string fileName = Path.GetFileName(file);
                if (!fileName.StartsWith("srv")) {
                    if (File.Exists(file)) {
                        System.IO.File.SetAttributes(file, System.IO.FileAttributes.Normal);
                        File.Delete(file);
                    }
                }
            }
            EnableDisableButtons();
        }
        #region CloseWindows
        /// <summary>
        /// On a worker task: unhooks the exit handler, sends close to each tracked Data Reader and
        /// drops it from the list. It then checks the process list up to 50 times, 100 ms apart
        /// (about 5 seconds), until no process of that name remains. The caller waits only when
        /// waitForClosing is true.
        /// </summary>
        private void CloseDataReader(bool waitForClosing) {
            var t1 = Task.Factory.StartNew(() => {
                int counter;
                bool serverIsRemaining;
                lock (runningApps) {
                    if (runningApps.Count > 0) {
                        for (int i = runningApps.Count - 1; i >= 0; i--) {
                            if (runningApps[i].name == dmslib.Globals.serverProcessName) {
                                if (!runningApps[i].app.HasExited) {
                                    // Unhooking Exited keeps runningApp_Exited from running for
                                    // this planned exit; the entry is removed here instead.
                                    runningApps[i].app.Exited -= runningApp_Exited;
                                    NamedPipe_SendTo(runningApps[i], Constants.NP_CLOSEWINDOW);
                                }
                                // Entries whose process already exited are removed as well.
                                runningApps.RemoveAt(i);
                            }
                        }
                    }
                }
                counter = 0;
                serverIsRemaining = true;
                // The loop stops as soon as no Data Reader process is found on the machine.
                while (counter < 50 & serverIsRemaining) {
                    counter++;
                    serverIsRemaining = CheckIfDataReaderWorks();
                    Thread.Sleep(100);
                }
            });
            // Window_Closing passes false, so the window can close while the Data Reader is still
            // shutting down.
            if (waitForClosing) t1.Wait();
        }

        /// <summary>
        /// Same pattern as the other Close* methods: under the runningApps lock, send close to each
        /// live entry, remove every matching entry, then re-evaluate the buttons. The caller waits
        /// for the task.
        /// </summary>
        private void CloseDataCreator() {
            var t1 = Task.Factory.StartNew(() => {
                lock (runningApps) {
                    if (runningApps.Count > 0) {
                        for (int i = runningApps.Count - 1; i >= 0; i--) {
                            if (runningApps[i].name == dmslib.Constants.DATACREATOR) {
                                if (!runningApps[i].app.HasExited) {
                                    NamedPipe_SendTo(runningApps[i], Constants.NP_CLOSEWINDOW);
                                }
                                runningApps.RemoveAt(i);
                            }
                        }
                    }
                }
                EnableDisableButtons();
            });
            t1.Wait();
        }

        /// <summary>
        /// Looks at every local process by name, so a Data Reader started outside this window also
        /// counts. On an exception it shows the message and returns false.
        /// </summary>
        private bool CheckIfDataReaderWorks() {
            bool serverIsRemaining = true;
            try {
                serverIsRemaining = false;
                foreach (var process in Process.GetProcesses()) {
                    if (process.ProcessName == dmslib.Globals.serverProcessName) {
                        serverIsRemaining = true;
                        break;
                    }
                }
                return serverIsRemaining;
            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
                return serverIsRemaining;
            }
        }

        /// <summary>
        /// Sends the forced close when forceClosing is true, as Window_Closing does, and the normal
        /// close otherwise, as CloseWindows does.
        /// </summary>
        private void CloseWellboreView(bool forceClosing) {
            var t1 = Task.Factory.StartNew(() => {
                lock (runningApps) {
                    if (runningApps.Count > 0) {
                        for (int i = runningApps.Count - 1; i >= 0; i--) {
                            if (ProcessIsWellboreView(runningApps[i])) {
                                if (!runningApps[i].app.HasExited) {
                                    if (forceClosing) NamedPipe_SendTo(runningApps[i], Constants.NP_FORCE_CLOSEWINDOW);
                                    else NamedPipe_SendTo(runningApps[i], Constants.NP_CLOSEWINDOW);
                                }
                                runningApps.RemoveAt(i);
                            }
                        }
                    }
                }
                EnableDisableButtons();
            });
            t1.Wait();
        }

        /// <summary>
        /// Closes every child type except the Data Reader and the Data Creator. Wellbore views get
        /// the normal close request, not the forced one.
        /// </summary>
        private void CloseWindows() {
            CloseDataViewers();
            CloseWellboreView(false);
            CloseEventLogger();
            CloseWireline();
            ClosePumpingSchedule();
        }

        /// <summary>
        /// Closes every tracked wireline window and waits for the task.
        /// </summary>
        private void CloseWireline() {
            var t1 = Task.Factory.StartNew(() => {
                lock (runningApps) {
                    if (runningApps.Count > 0) {
                        for (int i = runningApps.Count - 1; i >= 0; i--) {
                            if (runningApps[i].name == dmslib.Constants.WIRELINE) {
                                if (!runningApps[i].app.HasExited) {
                                    NamedPipe_SendTo(runningApps[i], dmslib.Constants.NP_CLOSEWINDOW);
                                }
                                runningApps.RemoveAt(i);
                            }
                        }
                    }
                }
                EnableDisableButtons();
            });
            t1.Wait();
        }

        /// <summary>
        /// Closes every tracked event logger and waits for the task.
        /// </summary>
        private void CloseEventLogger() {
            var t1 = Task.Factory.StartNew(() => {
                lock (runningApps) {
                    if (runningApps.Count > 0) {
                        for (int i = runningApps.Count - 1; i >= 0; i--) {
                            if (runningApps[i].name == dmslib.Constants.EVENTLOGGER) {
                                if (!runningApps[i].app.HasExited) {
                                    NamedPipe_SendTo(runningApps[i], Constants.NP_CLOSEWINDOW);
                                }
                                runningApps.RemoveAt(i);
                            }
                        }
                    }
                }
                EnableDisableButtons();
            });
            t1.Wait();
        }

        /// <summary>
        /// Covers digital, chart and table views. Gauge views are tracked under the digital view
        /// name, so they close too.
        /// </summary>
        private void CloseDataViewers() {
            var t1 = Task.Factory.StartNew(() => {
                lock (runningApps) {
                    if (runningApps.Count > 0) {
                        for (int i = runningApps.Count - 1; i >= 0; i--) {
                            if (runningApps[i].name == Constants.DIGITALVIEW || runningApps[i].name == Constants.CHARTVIEW || runningApps[i].name == Constants.DATATABLEVIEW) {
                                if (!runningApps[i].app.HasExited) {
                                    NamedPipe_SendTo(runningApps[i], Constants.NP_CLOSEWINDOW);
                                }
                                runningApps.RemoveAt(i);
                            }
                        }
                    }
                }
                EnableDisableButtons();
            });
            t1.Wait();
        }

        /// <summary>
        /// Closes every tracked pumping schedule window and waits for the task.
        /// </summary>
        private void ClosePumpingSchedule() {
            var t1 = Task.Factory.StartNew(() => {
                lock (runningApps) {
                    if (runningApps.Count > 0) {
                        for (int i = runningApps.Count - 1; i >= 0; i--) {
                            if (runningApps[i].name == Constants.PUMPINGSCHEDULE) {
                                if (!runningApps[i].app.HasExited) {
                                    NamedPipe_SendTo(runningApps[i], Constants.NP_CLOSEWINDOW);
                                }
                                runningApps.RemoveAt(i);
                            }
                        }
                    }
                }
                EnableDisableButtons();
            });
            t1.Wait();
        }


        #endregion
        /// <summary>
        /// These checks compare the name a child was tracked under with a constant.
        /// </summary>
        private bool ProcessIsDigitalView(ProcessType process) {
            if (process.name == Constants.DIGITALVIEW) return true;
            return false;
        }

        private bool ProcessIsDataCreator(ProcessType process) {
            if (process.name == Constants.DATACREATOR) return true;
            return false;
        }

        private bool ProcessIsChartView(ProcessType process) {
            if (process.name == Constants.CHARTVIEW) return true;
            return false;
        }

        /// <summary>
        /// A wellbore view is any child tracked under one of the BottomHoleSettings.Mode names.
        /// </summary>
        private bool ProcessIsWellboreView(ProcessType process) {
            foreach (object o in Enum.GetValues(typeof(BottomHoleSettings.Mode))) {
                if (process.name == o.ToString()) return true;
            }
            return false;
        }
        private bool ProcessIsEventLogger(ProcessType process) {
            if (process.name == Constants.EVENTLOGGER) return true;
            return false;
        }
        private bool ProcessIsDataTableView(ProcessType process) {
            if (process.name == Constants.DATATABLEVIEW) return true;
            return false;
        }

        /// <summary>
        /// Stops the timer while the modal settings dialog is open, so ticks do not refresh the
        /// buttons and banner during editing. Afterwards it saves the settings, restarts the timer
        /// and re-evaluates the buttons.
        /// </summary>
        private void RunSystemConfig() {
            if (systemWatcher.IsEnabled) systemWatcher.Stop();
            // The dialog gets the shared ldData and mainData objects, so edits made in it apply
            // directly to this window's settings.
            SystemConfig sysc = new SystemConfig(ldData, mainDirectory, !systemConfigEnable, mainData, limitedAccess);
            sysc.Owner = this;
            sysc.ShowDialog();
            SaveSettings();
            if (!systemWatcher.IsEnabled) systemWatcher.Start();
            EnableDisableButtons();
        }

        /// <summary>
        /// Starts the import/export program in import mode. It is not tracked in runningApps, so it
        /// does not affect button states or closing.
        /// </summary>
        private void ImportData_Click() {
            System.Diagnostics.Process wc = new System.Diagnostics.Process();
            string argument = "";
            argument = argument + Constants.IMEXOPTION + Constants.IMPORT;
            argument = argument + " " + dmslib.Constants.DMSCONFIG + System.IO.Path.Combine(mainDirectory, dmslib.Globals.configFolder, dmslib.Globals.dmsConfigFileName);
            string filepath = Path.Combine(appDirectory, dmslib.Globals.imexProgramName);
            wc.StartInfo.FileName = filepath;
            wc.StartInfo.Arguments = argument;
            wc.EnableRaisingEvents = true;
            wc.Start();
        }

        /// <summary>
        /// Starts the same program in export mode with the server and connected-server arguments;
        /// it is also not tracked.
        /// </summary>
        private void ExportData_Click() {
            System.Diagnostics.Process wc = new System.Diagnostics.Process();
            string argument = "";
            argument = argument + Constants.IMEXOPTION + Constants.EXPORT;
            argument = argument + " " + dmslib.Constants.DMSCONFIG + System.IO.Path.Combine(mainDirectory, dmslib.Globals.configFolder, dmslib.Globals.dmsConfigFileName);
            if (!string.IsNullOrWhiteSpace(primaryServer)) argument = argument + " " + Constants.PRIMARYSERVER + primaryServer;
            if (!string.IsNullOrWhiteSpace(secondaryServer)) argument = argument + " " + Constants.SECONDARYSERVER + secondaryServer;
            foreach (string ip in serverIPList) {
                argument = argument + " " + Constants.CONNECTEDSERVER + ip;
            }
            string filepath = Path.Combine(appDirectory, dmslib.Globals.imexProgramName);
            wc.StartInfo.FileName = filepath;
            wc.StartInfo.Arguments = argument;
            wc.EnableRaisingEvents = true;
            wc.Start();
        }

        /// <summary>
        /// Brings an existing process named "JobReport" to the front over its pipe. Otherwise it
        /// starts the report program, with the quick-report flag for the quick report. The report
        /// program is not tracked in runningApps.
        /// </summary>
        private void JobReport_Click(bool quickJobReport) {
            Process[] processes = Process.GetProcesses();
            int id = -1;
            foreach (Process process in Process.GetProcesses()) {
                if (process.ProcessName == "JobReport") {
                    id = process.Id;
                    break;
                }

            }
            // -1 means no report process is running, so a new one is started.
            if (id == -1) {
                Process reportCreator = new Process();
                string argument = "";
                argument = argument + " " + Constants.DMSCONFIG + System.IO.Path.Combine(mainDirectory, dmslib.Globals.configFolder, dmslib.Globals.dmsConfigFileName);
                if (!string.IsNullOrWhiteSpace(primaryServer)) argument = argument + " " + Constants.PRIMARYSERVER + primaryServer;
                if (!string.IsNullOrWhiteSpace(secondaryServer)) argument = argument + " " + Constants.SECONDARYSERVER + secondaryServer;
                if (quickJobReport) argument = argument + " " + Constants.AP_QUICK_JOBREPORT;
                foreach (string ip in serverIPList) {
                    argument = argument + " " + Constants.CONNECTEDSERVER + ip;
                }
                string filepath = Path.Combine(appDirectory, dmslib.Globals.jobReportName);
                reportCreator.StartInfo.FileName = filepath;
                reportCreator.StartInfo.Arguments = argument;
                reportCreator.EnableRaisingEvents = true;
                reportCreator.Exited += new EventHandler(jr_Exited);
                reportCreator.Start();

            } else {
                NamedPipe_SendTo(id, Constants.NP_ACTIVATE_WINDOW);
            }
        }

        private void jr_Exited(object sender, EventArgs e) {

        }

        /// <summary>
        /// Reads the unit list and opens the reset dialog for units whose ID starts with "DMH",
        /// each at its Ethernet IP on port 2004. Nothing happens when there are no such units.
        /// </summary>
        private void ResetTotal_Click() {
            if (statusBox == null) return;
            List<dmslib.UnitListType> unitList = new List<UnitListType>();
            var ul = new dmslib.UnitList();
            ul.ReadFromFile(Path.Combine(mainData.mainDirectoryPath, mainData.unitsFolder, "UnitList.txt"), unitList, dictionary);
            if (unitList.Count == 0) return;
            List<PLCComm.PLCUnitType> plcList = new List<PLCComm.PLCUnitType>();
            foreach (dmslib.UnitListType ult in unitList) {
                // The display name comes from ExcludeTranslation over the user name and the
                // default name.
                if (ult.id.StartsWith("DMH")) {
                    plcList.Add(new PLCComm.PLCUnitType() { ID = ult.id, IP = ult.ethIP, Port = 2004, Name = dictionary.ExcludeTranslation(ult.nameUser, ult.name) });
                }
            }
            if (plcList.Count > 0) {
                var rt = new PLCComm.ResetTotal(plcList, dictionary);
                rt.ShowDialog();
            }
        }

        /// <summary>
        /// Starts mdg.exe from the program folder with the config, server and connected-server
        /// arguments; it is not tracked.
        /// </summary>
        private void CT_Click() {
            Process ct = new Process();
            string argument = "";
            argument = argument + Constants.DMSCONFIG + System.IO.Path.Combine(mainDirectory, dmslib.Globals.configFolder, dmslib.Globals.dmsConfigFileName);
            if (!string.IsNullOrWhiteSpace(primaryServer)) argument = argument + " " + Constants.PRIMARYSERVER + primaryServer;
            if (!string.IsNullOrWhiteSpace(secondaryServer)) argument = argument + " " + Constants.SECONDARYSERVER + secondaryServer;
            foreach (string ip in serverIPList) {
                argument = argument + " " + Constants.CONNECTEDSERVER + ip;
            }
            // The executable name is fixed here instead of coming from Globals.
            ct.StartInfo.FileName = Path.Combine(appDirectory, "mdg.exe");
            ct.StartInfo.Arguments = argument;
            ct.EnableRaisingEvents = true;
            ct.Start();
        }

        private void cmProgramSettings_Click(object sender, RoutedEventArgs e) {
            RunSystemConfig();
        }

        private void RunSystemConfig_Click() {
            RunSystemConfig();
        }

        /// <summary>
        /// Starts the DMH config tool in Tunnel mode; RunDMHConfig_Click starts the same tool
        /// without a mode argument.
        /// </summary>
        private void RunDMHQuickConfig_Click() {
            Process sysc = new Process();
            string filepath = Path.Combine(appDirectory, dmslib.Globals.DMHConfigTool);
            sysc.StartInfo.FileName = filepath;
            string argument = "";
            argument = argument + " " + Constants.DMSCONFIG + System.IO.Path.Combine(mainDirectory, dmslib.Globals.configFolder, dmslib.Globals.dmsConfigFileName);
            argument = argument + " " + Constants.DMH_MODE + Constants.DMHModes.Tunnel.ToString();
            sysc.StartInfo.Arguments = argument;
            sysc.EnableRaisingEvents = true;
            sysc.Start();
            EnableDisableButtons();
        }

        /// <summary>
        /// Starts the DMH config tool with only the config path; it is not tracked.
        /// </summary>
        private void RunDMHConfig_Click() {
            Process sysc = new Process();
            string filepath = Path.Combine(appDirectory, dmslib.Globals.DMHConfigTool);
            sysc.StartInfo.FileName = filepath;
            string argument = "";
            argument = argument + " " + Constants.DMSCONFIG + System.IO.Path.Combine(mainDirectory, dmslib.Globals.configFolder, dmslib.Globals.dmsConfigFileName);
            sysc.StartInfo.Arguments = argument;
            sysc.EnableRaisingEvents = true;
            sysc.Start();
            EnableDisableButtons();
        }

        /// <summary>
        /// Single instance tracked under WV_BHC. The same executable serves BHC, BHP and
        /// JobSimulation, selected by the WV_MODE argument.
        /// </summary>
        private void RunBHC_Click() {
            int index = -1;
            index = runningApps.FindIndex(x => x.name == dmslib.Constants.WV_BHC);
            if (index == -1) {
                {
                    string argument = "";
                    argument = Constants.DMSCONFIG + System.IO.Path.Combine(mainDirectory, dmslib.Globals.configFolder, dmslib.Globals.dmsConfigFileName);
                    if (!string.IsNullOrWhiteSpace(primaryServer)) argument = argument + " " + Constants.PRIMARYSERVER + primaryServer;
                    if (!string.IsNullOrWhiteSpace(secondaryServer)) argument = argument + " " + Constants.SECONDARYSERVER + secondaryServer;
                    foreach (string ip in serverIPList) {
                        argument = argument + " " + Constants.CONNECTEDSERVER + ip;
                    }
                    // The mode text chooses what the shared executable shows.
                    argument = argument + " " + Constants.WV_MODE + "BHC";
                    runningApps.Add(new ProcessType() { app = new Process(), name = dmslib.Constants.WV_BHC });
                    string filepath = Path.Combine(appDirectory, dmslib.Globals.BHCProcessName);
                    runningApps.Last().app.StartInfo.FileName = filepath;
                    runningApps.Last().app.StartInfo.Arguments = argument;
                    runningApps.Last().app.EnableRaisingEvents = true;
                    runningApps.Last().app.Exited += new EventHandler(runningApp_Exited);
                    runningApps.Last().app.Start();
                    runningApps.Last().id = runningApps[runningApps.Count - 1].app.Id;
                }
            } else {
                NamedPipe_SendTo(runningApps[index], Constants.NP_ACTIVATE_WINDOW);
            }
            EnableDisableButtons();
        }

        /// <summary>
        /// Same as RunBHC_Click, tracked under WV_BHP and started with mode "BHP".
        /// </summary>
        private void RunBHP_Click() {
            int index = -1;
            index = runningApps.FindIndex(x => x.name == dmslib.Constants.WV_BHP);
            if (index == -1) {
                {
                    string argument = "";
                    argument = Constants.DMSCONFIG + System.IO.Path.Combine(mainDirectory, dmslib.Globals.configFolder, dmslib.Globals.dmsConfigFileName);
                    if (!string.IsNullOrWhiteSpace(primaryServer)) argument = argument + " " + Constants.PRIMARYSERVER + primaryServer;
                    if (!string.IsNullOrWhiteSpace(secondaryServer)) argument = argument + " " + Constants.SECONDARYSERVER + secondaryServer;
                    foreach (string ip in serverIPList) {
                        argument = argument + " " + Constants.CONNECTEDSERVER + ip;
                    }
                    argument = argument + " " + Constants.WV_MODE + "BHP";
                    runningApps.Add(new ProcessType() { app = new Process(), name = dmslib.Constants.WV_BHP });
                    string filepath = Path.Combine(appDirectory, dmslib.Globals.BHCProcessName);
                    runningApps.Last().app.StartInfo.FileName = filepath;
                    runningApps.Last().app.StartInfo.Arguments = argument;
                    runningApps.Last().app.EnableRaisingEvents = true;
                    runningApps.Last().app.Exited += new EventHandler(runningApp_Exited);
                    runningApps.Last().app.Start();
                    runningApps.Last().id = runningApps[runningApps.Count - 1].app.Id;
                }
            } else {
                NamedPipe_SendTo(runningApps[index], Constants.NP_ACTIVATE_WINDOW);
            }
            EnableDisableButtons();
        }

        /// <summary>
        /// Same as RunBHC_Click, tracked under WV_JS and started with mode "JobSimulation".
        /// </summary>
        private void RunJobSim_Click() {
            int index = -1;
            index = runningApps.FindIndex(x => x.name == dmslib.Constants.WV_JS);
            if (index == -1) {
                {
                    string argument = "";
                    argument = Constants.DMSCONFIG + System.IO.Path.Combine(mainDirectory, dmslib.Globals.configFolder, dmslib.Globals.dmsConfigFileName);
                    if (!string.IsNullOrWhiteSpace(primaryServer)) argument = argument + " " + Constants.PRIMARYSERVER + primaryServer;
                    if (!string.IsNullOrWhiteSpace(secondaryServer)) argument = argument + " " + Constants.SECONDARYSERVER + secondaryServer;
                    foreach (string ip in serverIPList) {
                        argument = argument + " " + Constants.CONNECTEDSERVER + ip;
                    }
                    argument = argument + " " + Constants.WV_MODE + "JobSimulation";
                    runningApps.Add(new ProcessType() { app = new Process(), name = dmslib.Constants.WV_JS });
                    string filepath = Path.Combine(appDirectory, dmslib.Globals.BHCProcessName);
                    runningApps.Last().app.StartInfo.FileName = filepath;
                    runningApps.Last().app.StartInfo.Arguments = argument;
                    runningApps.Last().app.EnableRaisingEvents = true;
                    runningApps.Last().app.Exited += new EventHandler(runningApp_Exited);
                    runningApps.Last().app.Start();
                    runningApps.Last().id = runningApps[runningApps.Count - 1].app.Id;
                }
            } else {
                NamedPipe_SendTo(runningApps[index], Constants.NP_ACTIVATE_WINDOW);
            }
            EnableDisableButtons();
        }

        /// <summary>
        /// A click passes no settings file or job, so the wireline window starts without loading a
        /// layout.
        /// </summary>
        private void Wireline_Click() {
            RunWireline(null, null);
        }

        /// <summary>
        /// Single instance: an already tracked wireline window is only brought to the front;
        /// otherwise it starts with the optional settings file and job.
        /// </summary>
        private void RunWireline(string settingsFile, string selectedJob) {
            int index = -1;
            index = runningApps.FindIndex(x => x.name == dmslib.Constants.WIRELINE);
            if (index == -1) {
                {
                    string argument = "";
                    argument = Constants.DMSCONFIG + System.IO.Path.Combine(mainDirectory, dmslib.Globals.configFolder, dmslib.Globals.dmsConfigFileName);
                    if (!string.IsNullOrWhiteSpace(primaryServer)) argument = argument + " " + Constants.PRIMARYSERVER + primaryServer;
                    if (!string.IsNullOrWhiteSpace(secondaryServer)) argument = argument + " " + Constants.SECONDARYSERVER + secondaryServer;
                    runningApps.Add(new ProcessType() { app = new Process(), name = dmslib.Constants.WIRELINE });
                    if (!string.IsNullOrEmpty(settingsFile)) argument = argument + " " + Constants.CURRENTSETTINGS + "\"" + settingsFile + "\"";
                    if (!string.IsNullOrEmpty(selectedJob)) argument = argument + " " + Constants.SELECTEDJOB + "\"" + selectedJob + "\"";

                    foreach (string ip in serverIPList) {
                        argument = argument + " " + Constants.CONNECTEDSERVER + ip;
                    }
                    if (limitedAccess) argument = argument + " " + Constants.LIMITEDACCESS;
                    string filepath = Path.Combine(appDirectory, dmslib.Globals.WirelineProcessName);
                    runningApps.Last().app.StartInfo.FileName = filepath;
                    runningApps.Last().app.StartInfo.Arguments = argument;
                    runningApps.Last().app.EnableRaisingEvents = true;
                    runningApps.Last().app.Exited += new EventHandler(runningApp_Exited);
                    runningApps.Last().app.Start();
                    runningApps.Last().id = runningApps[runningApps.Count - 1].app.Id;
                    EnableDisableButtons();
                }
            } else {
                NamedPipe_SendTo(runningApps[index], Constants.NP_ACTIVATE_WINDOW);
            }
            EnableDisableButtons();
        }

        private int RunPumpingSchedule_Click() {
            return RunPumpingSchedule(null, null);
        }

        /// <summary>
        /// Starts a new pumping schedule window on every call and returns its process ID for
        /// RunLoad's wait.
        /// </summary>
        private int RunPumpingSchedule(string settingsFile, string selectedJob) {
            string argument = "";
            argument = Constants.DMSCONFIG + System.IO.Path.Combine(mainDirectory, dmslib.Globals.configFolder, dmslib.Globals.dmsConfigFileName);
            if (!string.IsNullOrWhiteSpace(primaryServer)) argument = argument + " " + Constants.PRIMARYSERVER + primaryServer;
            runningApps.Add(new ProcessType() { app = new Process(), name = dmslib.Constants.PUMPINGSCHEDULE });
            if (!string.IsNullOrEmpty(settingsFile)) argument = argument + " " + Constants.CURRENTSETTINGS + "\"" + settingsFile + "\"";
            if (!string.IsNullOrEmpty(selectedJob)) argument = argument + " " + Constants.SELECTEDJOB + "\"" + selectedJob + "\"";

            foreach (string ip in serverIPList) {
                argument = argument + " " + Constants.CONNECTEDSERVER + ip;
            }
            if (limitedAccess) argument = argument + " " + Constants.LIMITEDACCESS;
            string filepath = Path.Combine(appDirectory, dmslib.Globals.PumpingScheduleProgramName);
            runningApps.Last().app.StartInfo.FileName = filepath;
            runningApps.Last().app.StartInfo.Arguments = argument;
            runningApps.Last().app.EnableRaisingEvents = true;
            runningApps.Last().app.Exited += new EventHandler(runningApp_Exited);
            runningApps.Last().app.Start();
            runningApps.Last().id = runningApps[runningApps.Count - 1].app.Id;
            EnableDisableButtons();
            return runningApps.Last().id;
        }

        /// <summary>
        /// The close symbol is fully visible while the mouse is over it.
        /// </summary>
        private void btnClose_MouseMove(object sender, MouseEventArgs e) {
            CloseSymbol cs = sender as CloseSymbol;
            cs.Opacity = 1;
        }

        /// <summary>
        /// Fades the close symbol almost to transparent, 0.001 rather than 0.
        /// </summary>
        private void btnClose_MouseLeave(object sender, MouseEventArgs e) {
            CloseSymbol cs = sender as CloseSymbol;
            cs.Opacity = 0.001;
        }

        /// <summary>
        /// Each frame-style choice stores the style, re-applies the frame and rebuilds the buttons,
        /// because PrepareWindow resizes the window for the current alignment.
        /// </summary>
        private void cmWindowFrame_Standard_Click(object sender, RoutedEventArgs e) {
            if (ldData == null) return;
            ldData.WindowFrameStyle = 0;
            ChangeWindowStyle();
            PrepareWindow();
        }

        private void cmWindowFrame_Frame_Click(object sender, RoutedEventArgs e) {
            if (ldData == null) return;
            ldData.WindowFrameStyle = 1;
            ChangeWindowStyle();
            PrepareWindow();
        }

        private void cmWindowFrame_None_Click(object sender, RoutedEventArgs e) {
            if (ldData == null) return;
            ldData.WindowFrameStyle = 2;
            ChangeWindowStyle();
            PrepareWindow();
        }
        #endregion

    }
}
