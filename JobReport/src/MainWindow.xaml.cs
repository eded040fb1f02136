/*
 * Builds a Word job report from a template for one job chosen from one or more job servers, either
 * in one automatic pass (quick) or window by window (extended). The constructor only parses
 * command-line prefixes into fields. Window_Loaded then loads MainData, checks licenses, seeds
 * folders and settings, picks a job and starts a worker that turns each template bookmark into a
 * ucPropertyField. btnNext_Click copies the template to the report path, fills its bookmarks and
 * runs the external viewers whose pictures and tables are inserted. Worker threads share wordDok,
 * Execute, viewerExited, loadData and the two selection indexes, and touch controls only through
 * Dispatcher.Invoke.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Word;
using dmslib;
using dct;

using System.Reflection;

using static dmslib.Constants;

namespace JobReport
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Loaded in Window_Loaded from dmsConfigFilepath. Nearly every folder, settings path and
        /// database credential below is combined from its members, so nothing can run before it is
        /// set.
        /// </summary>
        MainData mainData;
        /// <summary>
        /// Combined from MainData in Window_Loaded and passed to both Checker.Access calls, one for
        /// each license option.
        /// </summary>
        string licensePath = "";

        /// <summary>
        /// Set only when a DMSCONFIG argument names a file that exists. While it stays empty,
        /// Window_Loaded closes the window before anything else is done.
        /// </summary>
        string dmsConfigFilepath = "";
        /// <summary>
        /// Both server addresses are taken from the command line as given and are forwarded
        /// unchanged, when not blank, to every child program. They also feed the server list shown
        /// when the job is changed.
        /// </summary>
        public string primaryServer = "";
        public string secondaryServer = "";
        /// <summary>
        /// Filled from CONNECTEDSERVER arguments without duplicates. ucChartViewJobName_MouseDown
        /// passes it to DB.GetServerList together with the local machine and the two named servers.
        /// </summary>
        List<string> serverIpList = new List<string>();

        /// <summary>
        /// Translates every user-facing text. Window_Loaded replaces the application resources with
        /// the set returned for the configured language before any text is translated.
        /// </summary>
        public LngDictionary dictionary = new LngDictionary(Application.Current.Resources);

        /// <summary>
        /// One entry per server, each with its own jobList. selectedDbIndex and selectedJobIndex
        /// index into it, and -1 in either means no job is selected.
        /// </summary>
        List<DatabaseType> dbList = new List<DatabaseType>();

        public static Window instance;
        /// <summary>
        /// Holds the most recent background worker. Each long task creates a new thread here,
        /// replacing the reference, and btnAbort_Click and Window_Closing abort whichever thread it
        /// holds.
        /// </summary>
        Thread Execute; //Thread.Abort()

        /// <summary>
        /// The open Word document. It is null while no document is open; OpenOrAdd and AddNew
        /// reopen the report when they find it null, and Window_Closing saves and closes it when it
        /// is not.
        /// </summary>
        WordDok wordDok = null;

        /// <summary>
        /// Set by btnImportCustomer_Click, replaced by ObtainCustomer in btnNext2_Click, and handed
        /// to PrepareReportFiles.
        /// </summary>
        Customer customer;

        /// <summary>
        /// Child programs started by the Run methods. runningApp_Exited removes each one as it
        /// ends, and KillProcesses ends whatever is left when the window closes.
        /// </summary>
        List<Process> processes = new List<Process>();

        /// <summary>
        /// Path of the report copy inside the current report directory, from GetReportFilepath. The
        /// template itself is never written; every bookmark, picture and table goes into this copy.
        /// </summary>
        string curentReportFilepath = "";

        /// <summary>
        /// Starts from the AP_QUICK_JOBREPORT switch. Window_Loaded may turn it off when the
        /// template is missing, and LoadSettingsOrNew may set it either way.
        /// </summary>
        bool quickReport = false;

        /// <summary>
        /// Folder whose window files are turned into report content: either LSTempFolder for the
        /// current windows or a saved set under LSFolder. Empty means no source, which
        /// QuickJobReportCheckData refuses.
        /// </summary>
        string loadData = "";

        /// <summary>
        /// Choices offered in cbScale. The default of 1.2 set in Window_Loaded is one of them, so a
        /// fresh settings file gets a selected scale.
        /// </summary>
        static double[] SCALES = new double[] { 0.7, 0.8, 0.9, 1.0, 1.1, 1.2, 1.3, 1.4, 1.5, 1.6, 1.7, 1.8, 1.9, 2.0 };

        /// <summary>
        /// Set by any argument starting with LIMITEDACCESS. Of the child programs it is forwarded
        /// only to the wellbore viewer.
        /// </summary>
        bool limitedAccess = false;
        /// <summary>
        /// Raw "ip;identifier" from the command line. Window_Loaded clears it when the identifier
        /// is not found on that server.
        /// </summary>
        string selectedJob = "";
        /// <summary>
        /// Both indexes start at -1. Methods that read the job through
        /// dbList[selectedDbIndex].jobList[selectedJobIndex] are reached only after a job was
        /// chosen, or return early when either is -1.
        /// </summary>
        int selectedDbIndex = -1;
        int selectedJobIndex = -1;

        /// <summary>
        /// Signal between runningApp_Exited and the worker loops that wait for a viewer. Each
        /// caller clears it just before starting a viewer and then polls it every 10 ms.
        /// </summary>
        bool viewerExited = false;

        /// <summary>
        /// Persisted settings read in Window_Loaded and written by SaveSettings to the same file.
        /// Its jobReportSettings member carries the template path, report directory, mode, window
        /// source, rotation and scale.
        /// </summary>
        LDData lddata = null;

        /// <summary>
        /// Wiped at every start by RemoveTemporaryFolder and then recreated. It is the base folder
        /// passed to CreateReportDirectories.
        /// </summary>
        string reportsDirectoryTemp = "";
        string reportsDirectory = "";

        /// <summary>
        /// Connection for the selected server. It is replaced whenever the job or server changes,
        /// and UpdateSpecialBookmarksAndJobProperties reads units, channels and values through it.
        /// </summary>
        DB db = null;

        /// <summary>
        /// Kept so that ActivateWindow can bring this dialog forward while the main window is
        /// collapsed behind it.
        /// </summary>
        LoadSettingsOrNew loadSettingsOrNew = null;

        // License
        Checker.Statuses qjrlicStatus = new Checker.Statuses();
        /// <summary>
        /// Extended-license status. OpenOrAdd and AddNew require it to be valid, while
        /// CreateQuickJobReport accepts either this or the quick-license status.
        /// </summary>
        public Checker.Statuses ejrlicStatus = new Checker.Statuses();

        /// <summary>
        /// Only fields are set here; no file, database or window work happens until Window_Loaded.
        /// The first matching prefix wins for each argument, and an argument matching none, such as
        /// the executable path that GetCommandLineArgs lists first, is skipped.
        /// </summary>
        public MainWindow()
        {
            // Each argument is "PREFIX" + value. A bare prefix with no value is ignored, except
            // for the flag switches.
            if (Environment.GetCommandLineArgs().Length != 0)
            {
                foreach (string arg in Environment.GetCommandLineArgs())
                {
                    if (arg.StartsWith(DMSCONFIG))
                    {
                        if (arg.Length > DMSCONFIG.Length)
                        {
                            // Remove(0, n) strips the prefix and keeps the rest as the value, so a
                            // prefix followed by a folder path leaves just that path.
                            string myPathDmsConfig = arg.Remove(0, DMSCONFIG.Length);
                            // A path that does not exist leaves dmsConfigFilepath empty, which
                            // makes Window_Loaded close the window.
                            if (File.Exists(myPathDmsConfig)) { dmsConfigFilepath = myPathDmsConfig; }
                        }
                    }
                    else if (arg.StartsWith(PRIMARYSERVER))
                    {
                        if (arg.Length > PRIMARYSERVER.Length)
                        {
                            try
                            {
                                string ip = arg.Remove(0, PRIMARYSERVER.Length);
                                // The address is stored as given; no format check is made before
                                // it is forwarded to child programs.
                                primaryServer = ip;
                            }
                            catch { }
                        }
                    }
                    else if (arg.StartsWith(SECONDARYSERVER))
                    {
                        if (arg.Length > SECONDARYSERVER.Length)
                        {
                            try
                            {
                                string ip = arg.Remove(0, SECONDARYSERVER.Length);
                                secondaryServer = ip;
                            }
                            catch { }
                        }
                    }
                    else if (arg.StartsWith(CONNECTEDSERVER))
                    {
                        if (arg.Length > CONNECTEDSERVER.Length)
                        {
                            string ip = arg.Remove(0, CONNECTEDSERVER.Length);
                            // Connected servers are collected without duplicates.
                            if (serverIpList.FindIndex(x => x == ip) == -1) serverIpList.Add(ip);
                        }
                    }
                    else if (arg.StartsWith(LOADDATA))
                    {
                        if (arg.Length > LOADDATA.Length)
                        {
                            string text = arg.Remove(0, LOADDATA.Length);
                            // Load data is accepted only for an existing folder that holds at
                            // least one file.
                            if (Directory.Exists(text))
                            {
                                // Only files directly inside the folder are counted, so a folder
                                // holding only subfolders is rejected.
                                if (Directory.GetFiles(text).Length != 0)
                                {
                                    // This value survives only if Window_Loaded takes the
                                    // current-windows branch. The saved-set branch, and both combo
                                    // handlers, replace it.
                                    loadData = text;
                                }
                            }
                        }
                    }
                    else if (arg.StartsWith(LIMITEDACCESS)) { limitedAccess = true; }
                    else if (arg.StartsWith(SELECTEDJOB))
                    {
                        if (arg.Length > SELECTEDJOB.Length)
                        {
                            // Kept raw here and split on ';' in Window_Loaded.
                            selectedJob = arg.Remove(0, SELECTEDJOB.Length);
                        }
                    }
                    else if (arg.StartsWith(AP_QUICK_JOBREPORT)) { quickReport = true; }
                }
            }
            // Controls exist only after this call, which is why the argument parsing above touches
            // fields only.
            InitializeComponent();
        }

        /// <summary>
        /// Steps run in a fixed order: MainData, licenses, temp-folder wipe, folder seeding,
        /// settings, job choice, pipe listener, mode dialog, window-source combos and finally the
        /// bookmark worker. Each step uses fields set by the earlier ones, and a failure in the
        /// first, third or mode-dialog step closes the window.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Without a dms config path there is no MainData to work with, so the window closes.
            if (!String.IsNullOrEmpty(dmsConfigFilepath))
            {
                SaveLoadMainData s = new SaveLoadMainData();
                // MyLog.Write and every later step use mainData straight away.
                mainData = s.Load(dmsConfigFilepath);

                MyLog.Write(mainData, "Program Start");

                //language
                Application.Current.Resources = dictionary.SetLanguage(mainData.language);

                // The license file sits in the configured config folder under the main directory.
                licensePath = Path.Combine(mainData.mainDirectoryPath, mainData.configFolder, mainData.licenseFilename);

            }
            else
            {
                Close();
                return;
            }

            // LICENSE STATUS
            bool qjrValid = false;
            // Either license enables the program. The extended-license warning takes precedence in
            // the banner, and red means warning2, orange warning1.
            qjrValid = Checker.Access(mainData, licensePath, Checker.Options.quickJobReport, ref qjrlicStatus);
            //
            bool ejrValid = false;
            // Both checks always run, so both status fields are filled for the later checks in
            // CreateQuickJobReport, OpenOrAdd and AddNew.
            ejrValid = Checker.Access(mainData, licensePath, Checker.Options.extendedJobReport, ref ejrlicStatus);

            if (qjrValid || ejrValid)
            {
                // For example, an extended license valid with only warning1 shows an orange banner
                // with its own expiry date. With the extended license valid and silent but a quick
                // license carrying warning2, the banner turns red with the quick license's date.
                if (ejrValid && (ejrlicStatus.warning1 || ejrlicStatus.warning2))
                {
                    if (ejrlicStatus.warning2) lblDemo.Foreground = Brushes.Red;
                    else lblDemo.Foreground = Brushes.Orange;
                    lblDemo.Content = dictionary.Translate("LicenseExpirationDate") + ": " + ejrlicStatus.expDate.ToShortDateString();
                    gdDemo.Visibility = Visibility.Visible;
                }
                else if (qjrValid && (qjrlicStatus.warning1 || qjrlicStatus.warning2))
                {
                    if (qjrlicStatus.warning2) lblDemo.Foreground = Brushes.Red;
                    else lblDemo.Foreground = Brushes.Orange;
                    lblDemo.Content = dictionary.Translate("LicenseExpirationDate") + ": " + qjrlicStatus.expDate.ToShortDateString();
                    gdDemo.Visibility = Visibility.Visible;
                }
                else gdDemo.Visibility = Visibility.Collapsed;
            }
            else
            {
                // With neither license valid the banner reads DemoMode, and CreateQuickJobReport,
                // OpenOrAdd and AddNew later refuse to build content.
                lblDemo.Foreground = Brushes.Red;
                lblDemo.Content = dictionary.Translate("DemoMode");
                gdDemo.Visibility = Visibility.Visible;
            }

            // The temp reports folder is wiped at every start. If it cannot be deleted, the window
            // closes.
            if (!RemoveTemporaryFolder())
            {
                Close();
                return;
            }

            //###########################################################################################

            string reportSettingsDirectory = Path.Combine(mainData.mainDirectoryPath, JOBREPORT_MAINFOLDER, JOBREPORT_SETTINGSFOLDER);
            string reportTemplatesDirectory = Path.Combine(mainData.mainDirectoryPath, JOBREPORT_MAINFOLDER, JOBREPORT_TEMPLATESFOLDER);
            //
            string programDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            //
            string reportTemplateFilepath = Path.Combine(reportTemplatesDirectory, JOBREPORT_QUICK_JOB_REPORT_TEMPLATE);
            //
            reportsDirectoryTemp = Path.Combine(mainData.mainDirectoryPath, JOBREPORT_MAINFOLDER, JOBREPORT_REPORTSFOLDER_TEMP);
            reportsDirectory = Path.Combine(mainData.mainDirectoryPath, JOBREPORT_MAINFOLDER, JOBREPORT_REPORTSFOLDER);
            //
            string subfolder = "JobReportTemplateExample";
            // Destination of the bundled example window set, inside the saved-sets folder so that
            // it can be picked like any saved set.
            string dataFolderNewLoadData = Path.Combine(mainData.mainDirectoryPath, mainData.LSFolder, subfolder);
            // These are created after the wipe, so the temp folder starts empty.
            if (!Directory.Exists(reportsDirectoryTemp)) Directory.CreateDirectory(reportsDirectoryTemp);
            if (!Directory.Exists(reportsDirectory)) Directory.CreateDirectory(reportsDirectory);
            //
            if (!Directory.Exists(reportSettingsDirectory))
            {
                // Seeding happens only when the settings folder is created now, so an existing
                // installation never gets the example set copied again. Files in the bundled
                // folder overwrite same-named files in the destination.
                Directory.CreateDirectory(reportSettingsDirectory);
                //
                string copiedDataFolder = Path.Combine(programDir, subfolder);
                if (Directory.Exists(copiedDataFolder))
                {
                    string newLoadDataFolder = dataFolderNewLoadData;
                    Directory.CreateDirectory(newLoadDataFolder);
                    string[] files = Directory.GetFiles(copiedDataFolder);
                    if (files != null)
                    {
                        foreach (string file in files)
                        {
                            File.Copy(file, Path.Combine(newLoadDataFolder, Path.GetFileName(file)), true);
                        }
                    }
                }
            }
            //
            if (!Directory.Exists(reportTemplatesDirectory))
            {
                // Templates are seeded only when the templates folder is created now. The
                // extension test is an exact ".docx" match.
                Directory.CreateDirectory(reportTemplatesDirectory);
                //
                string dataFold = Path.Combine(programDir, "data");
                string[] files = Directory.GetFiles(dataFold);
                if (files != null)
                {
                    foreach (string file in files)
                    {
                        if (Path.GetExtension(file) == ".docx")
                        {
                            string dest = Path.Combine(reportTemplatesDirectory, Path.GetFileName(file));
                            // Templates already present keep their content.
                            if (!File.Exists(dest)) File.Copy(file, dest, true);
                        }
                    }
                }
            }

            //###########################################################################################

            // load
            string path = Path.Combine(mainData.mainDirectoryPath, mainData.configFolder, JOBREPORT_SETTINGSFILE);
            // A settings file that cannot be read is treated as absent, and fresh settings are
            // used.
            try { if (File.Exists(path)) lddata = Serialization.DeserializeObject<LDData>(path); }
            catch { lddata = null; }
            // After this line lddata is never null, so the rest of Window_Loaded can use it
            // directly.
            if (lddata == null) lddata = new LDData();

            // in case user updated program - we have to check all values in JobReportSettings
            if (lddata.jobReportSettings == null)
            {
                lddata.jobReportSettings = new JobReportSettings();
            }

            //
            lddata.jobReportSettings.ExtendedReport = true;
            // The empty-path default is applied once with ExtendedReport true and once with it
            // false, so a template path that reads differently under each mode is filled in both.
            // The final false leaves quick mode set until ExtendedReport is assigned again further
            // down.
            if (String.IsNullOrEmpty(lddata.jobReportSettings.TemplateFilePath)) lddata.jobReportSettings.TemplateFilePath = reportTemplateFilepath;
            //
            lddata.jobReportSettings.ExtendedReport = false;
            if (String.IsNullOrEmpty(lddata.jobReportSettings.TemplateFilePath)) lddata.jobReportSettings.TemplateFilePath = reportTemplateFilepath;

            // choose job
            if (!string.IsNullOrEmpty(selectedJob))
            {
                string ip = "";
                string identifier = "";
                char[] charSeparators = new char[] { ';' };
                // SELECTEDJOB must be "ip;identifier". Any other number of parts is ignored and
                // the local server's first job is used.
                string[] ipIdentif = selectedJob.Split(charSeparators);
                if (ipIdentif.Length == 2)
                {
                    ip = ipIdentif[0];
                    identifier = ipIdentif[1];
                    // The connection uses the named server with the SQL name and admin credentials
                    // from MainData.
                    string connectionString1 = DB.CreateConnectionString(ip, mainData.SQLServerName, mainData.SQLAdminName, mainData.SQLAdminPassword);

                    // The port member of DatabaseType carries the SQL server name, both here and
                    // in the local fallback.
                    DatabaseType dbInfo = new DatabaseType() { ip = ip, port = mainData.SQLServerName };
                    dbList.Add(dbInfo);
                    db = new DB(connectionString1, mainData);

                    // Only this one database is on the list when a job comes from the command
                    // line.
                    selectedDbIndex = 0; //only one item on the list
                    dbList[selectedDbIndex].jobList = db.ReadJobList();

                    selectedJobIndex = -1;
                    // An exact identifier match is required. An empty job list skips the search
                    // and keeps -1.
                    if (dbList[selectedDbIndex].jobList.Count > 0) selectedJobIndex = dbList[selectedDbIndex].jobList.FindIndex(x => x.identifier == identifier);
                    // An identifier not found on that server clears the selection, so the local
                    // fallback below takes over.
                    if (selectedJobIndex == -1)
                    {
                        selectedDbIndex = -1;
                        selectedJob = "";
                    }
                    else
                    {
                        // The job name box is filled only when the command-line job was found.
                        ucChartViewJobName.tbBox.Text = dbList[selectedDbIndex].jobList[selectedJobIndex].name;
                    }
                }
            }
            // Fallback: reads jobs from the local machine's server and selects the first one. With
            // no jobs, both indexes stay -1.
            if (selectedDbIndex == -1 || selectedJobIndex == -1)
            {
                // The local fallback rebuilds dbList from scratch, discarding the command-line
                // server entry added above.
                db = new DB(mainData);
                // Choose first job
                dbList.Clear();
                // The local entry is keyed by the machine name, and RunDataViewer later passes
                // that name as the ip part of SELECTEDJOB.
                DatabaseType dbInfo = new DatabaseType() { ip = Environment.MachineName, port = mainData.SQLServerName };
                dbList.Add(dbInfo);
                dbList[0].jobList = db.ReadJobList();
                if (dbList[0].jobList.Count > 0)
                {
                    selectedDbIndex = 0;
                    selectedJobIndex = 0;
                    ucChartViewJobName.tbBox.Text = dbList[selectedDbIndex].jobList[selectedJobIndex].name;
                }
            }

            // pipe
            NamedPipe_StartListen(Process.GetCurrentProcess().Id.ToString(), 1);

            // quick report
            if (quickReport)
            {
                // Quick mode needs the template file at once because no dialog runs before the
                // report is built.
                lddata.jobReportSettings.ExtendedReport = false;
                // A quick report without an existing template falls back to the extended mode.
                if (!File.Exists(lddata.jobReportSettings.TemplateFilePath))
                {
                    MessageBox.Show(dictionary.Translate("TemplateFileDoesNotExist!"), dictionary.Translate("Error!"));
                    quickReport = false;
                    lddata.jobReportSettings.ExtendedReport = true;
                }
            }

            // The main window stays hidden while LoadSettingsOrNew is shown. Cancelling there ends
            // the program.
            if (!quickReport)
            {
                // start with fast loading; only if this screen is visible - display MainWindow 'LoadSettingsOrNew'
                this.Visibility = Visibility.Collapsed;

                // The dialog receives the selected server's job list, or null when no job was
                // found.
                loadSettingsOrNew = new LoadSettingsOrNew(lddata.jobReportSettings, reportSettingsDirectory, reportTemplatesDirectory, mainData, dictionary, selectedDbIndex != -1 ? dbList[selectedDbIndex].jobList : null);
                loadSettingsOrNew.Owner = this;

                // The dialog decides the mode through its out argument, overwriting whatever the
                // command line asked for.
                if (!loadSettingsOrNew.ShowWindow(out quickReport))
                {
                    Close();
                    return;
                }

                // lddata is saved right after the dialog, before the main window becomes visible.
                SaveSettings();

                this.Visibility = Visibility.Visible;
            }

            // From here on ExtendedReport mirrors the mode chosen in LoadSettingsOrNew or from the
            // command line.
            lddata.jobReportSettings.ExtendedReport = !quickReport;

            // scale
            if (lddata.jobReportSettings.scale == 0.0) lddata.jobReportSettings.scale = 1.2; // better image resolution!!

            // Saved window files are recognised by the first three letters of the name. Any such
            // file in the temp folder makes the current-windows option available.
            string lstPath = Path.Combine(mainData.mainDirectoryPath, mainData.LSTempFolder);
            // Only the file names are checked; the files are not opened here.
            string[] temporary = Directory.GetFiles(lstPath);
            bool check = false;
            foreach (string path1 in temporary)
            {
                string filename = Path.GetFileName(path1);
                // The same six prefixes identify window files everywhere in this class; any other
                // file in a window folder is skipped.
                if (filename.StartsWith("chv") || filename.StartsWith("dgv") || filename.StartsWith("dtv") || filename.StartsWith("elv") || filename.StartsWith("bhc") || filename.StartsWith("psc"))
                {
                    check = true;
                    break;
                }
            }

            // Current windows are used only if they were last chosen and such files exist.
            // Otherwise a saved window set is used.
            if (lddata.jobReportSettings.CurrentWindows & check)
            {
                // Index 0 of both combos means current windows and index 1 a saved set.
                cbCurrentWindowsOrTemplate.SelectedIndex = 0;
                cbCurrentWindowsOrTemplate2.SelectedIndex = 0;

                ucWindowTemplate.tbBox.Text = "-";
                ucWindowTemplate2.tbBox.Text = "-";
            }
            else
            {
                cbCurrentWindowsOrTemplate.SelectedIndex = 1;
                cbCurrentWindowsOrTemplate2.SelectedIndex = 1;

                // LoadData stores a folder under LSFolder. If it is missing or empty, the first
                // folder that holds a usable window file is taken.
                string path2 = Path.Combine(mainData.mainDirectoryPath, mainData.LSFolder, lddata.jobReportSettings.LoadData);
                if (Directory.Exists(path2) && !String.IsNullOrWhiteSpace(lddata.jobReportSettings.LoadData))
                {
                    loadData = path2;
                }
                else
                {
                    loadData = ChooseFirstSaveFolder();
                }

                if (!String.IsNullOrWhiteSpace(loadData))
                {
                    // DirectoryInfo.Name is the last path segment, so a folder ending in "\MySet"
                    // shows as "MySet".
                    ucWindowTemplate.tbBox.Text = new DirectoryInfo(loadData).Name;
                    ucWindowTemplate2.tbBox.Text = new DirectoryInfo(loadData).Name;
                }
            }

            // Without current window files the first combo entry cannot be chosen.
            if (!check)
            {
                // Both the combo and its current-windows item are disabled, so the saved-set
                // choice made above cannot be changed back.
                cbCurrentWindowsOrTemplate.IsEnabled = false;
                cbiCurrentWindows.IsEnabled = false;
            }

            // quick report
            if (quickReport)
            {
                // Both modes open tab 1. Quick mode also shows the content group and resizes the
                // window: it is moved up 50 units and set to a height of 600.
                tcMainTab.SelectedIndex = 1;

                Title = dictionary.Translate("QuickJobReport");
                btnNext.Content = dictionary.Translate("CreateReport");
                gbContent.Visibility = Visibility.Visible;
                Top -= 50.0;
                this.Height = 600.0;
            }
            else
            {
                Title = dictionary.Translate("ExtendedJobReport");
                btnNext.Content = dictionary.Translate("Next");
                tcMainTab.SelectedIndex = 1;
            }

            // Bookmark fields are built on a background thread so that the template can be read in
            // Word while the window stays responsive; IsBackground keeps this thread from holding
            // the process open.
            Execute = new Thread(new ThreadStart(LoadTemplateBookmarks));
            Execute.IsBackground = true;
            Execute.Start();
        }

        /// <summary>
        /// Runs on a worker thread. Every control access goes through Dispatcher.Invoke, while the
        /// Word calls stay on this thread.
        /// </summary>
        private void LoadTemplateBookmarks()
        {
            // The template is opened on this worker thread, which is also where it is closed again
            // below.
            wordDok = new WordDok();
            string error = "";
            if (!wordDok.OpenFile(lddata.jobReportSettings.TemplateFilePath, false, ref error))
            {
                MyLog.Write(mainData, "Cannot open template! " + Environment.NewLine);
                // The message box is shown from the worker thread, before the window close is sent
                // to the UI thread.
                MessageBox.Show(error, dictionary.Translate("Error"));
                this.Dispatcher.Invoke(new Action(() =>
                {
                    Close();
                }));
            }
            else
            {
                int cnt = 0;
                this.Dispatcher.Invoke(new Action(() =>
                {
                    spProgress.Background = Brushes.White;
                    tcMainTab.IsEnabled = false;
                    pbProgress.Maximum = 100.0;
                    pbProgress.Value = 50.0;
                    spProgress.Visibility = Visibility.Visible;
                    btnAbort.Visibility = Visibility.Visible;
                    lblProgress.Content = dictionary.Translate("ReadingATemplateFile");
                }));

                // The names come in template order here, while the report passes later ask for the
                // sorted list.
                List<string> bookmarkList = wordDok.GetBookmarkNamesList();
                // One ucPropertyField is created per template bookmark, in template order. Later
                // code finds fields by PropertyName.
                for (int i = 0; i < bookmarkList.Count; i++)
                {
                    // Dispatcher.Invoke is synchronous, so each lambda reads bookmarkList[i]
                    // before the loop moves i on.
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        lblProgress.Content = dictionary.Translate("Bookmark") + " '" + bookmarkList[i] + "'";
                        pbProgress.Value = cnt;
                        ucPropertyField field = new ucPropertyField(dictionary, bookmarkList[i], -1);
                        // Every field gets the date handler, and bf_dateTimeChanged then clamps
                        // whichever date field was edited.
                        field.dateTimeChanged += new ucPropertyField.DateTimeChanged(bf_dateTimeChanged);
                        spBookmarks.Children.Add(field);
                    }));
                }

                // The template is only read here. It is closed so btnNext_Click can copy it to the
                // report path.
                wordDok.Close();
                // Setting wordDok to null keeps Window_Closing from saving the template, and lets
                // OpenOrAdd and AddNew open the report copy instead.
                wordDok = null;

                this.Dispatcher.Invoke(new Action(() =>
                {
                    pbProgress.Maximum = 100.0;
                    pbProgress.Value = 100.0;
                }));
                // The short pause lets the full bar be seen before the progress panel is hidden.
                Thread.Sleep(50);
                this.Dispatcher.Invoke(new Action(() =>
                {
                    tcMainTab.IsEnabled = true;
                    pbProgress.Maximum = 100.0;
                    pbProgress.Value = 100.0;
                    spProgress.Visibility = Visibility.Collapsed;
                    // Job values are filled only after all fields exist, because the update walks
                    // spBookmarks.Children.
                    UpdateSpecialBookmarksAndJobProperties(true);
                    // btnNext stays disabled until every field exists and holds its job values,
                    // because btnNext_Click reads all of them.
                    btnNext.IsEnabled = true;
                }));
            }
        }

        /// <summary>
        /// Clamps an edited date into the job's span. With no stopJob only the lower bound applies.
        /// </summary>
        private void bf_dateTimeChanged(ucPropertyField sender)
        {
            // An exception here, for example with no job selected, is shown as a message instead
            // of ending the program.
            try
            {
                // Recomputes the SQL-based bookmarks with the new range before the clamp.
                UpdateSpecialBookmarksAndJobProperties(false);
                // For example, with a job from 08:00 to 16:00, an edit to 07:30 is set back to
                // 08:00 and an edit to 17:00 is set back to 16:00.
                JobType job = dbList[selectedDbIndex].jobList[selectedJobIndex];
                DateTime? value = sender.DtpDateTime.Value;
                // A null value compares false with both bounds, so a cleared picker is left as it
                // is.
                if (value < job.startJob) sender.DtpDateTime.Value = job.startJob;
                if (job.stopJob != default(DateTime))
                {
                    value = sender.DtpDateTime.Value;
                    if (value > job.stopJob) sender.DtpDateTime.Value = job.stopJob;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Viewers started by this window are closed along with it. An open report document is
            // saved before it is closed.
            KillProcesses();
            // Any running worker is aborted before the document it may be using is saved and
            // closed.
            if (Execute != null) Execute.Abort();
            if (wordDok != null)
            {
                wordDok.SaveFile();
                wordDok.Close();
            }
        }

        /// <summary>
        /// Kill failures, for example for a process that has already ended, are ignored so that
        /// every remaining process is still tried.
        /// </summary>
        private void KillProcesses()
        {
            foreach (Process process in processes)
            {
                try
                {
                    process.Kill();
                }
                catch { }
            }
        }

        /// <summary>
        /// The whole temp report tree is deleted recursively. A failure is logged and shown, and
        /// false makes Window_Loaded close the window.
        /// </summary>
        private bool RemoveTemporaryFolder()
        {
            try
            {
                string tempFolder = Path.Combine(mainData.mainDirectoryPath, JOBREPORT_MAINFOLDER, JOBREPORT_REPORTSFOLDER_TEMP);
                if (Directory.Exists(tempFolder)) Directory.Delete(tempFolder, true);
                return true;
            }
            catch (Exception ex)
            {
                MyLog.Write(mainData, "RemoveTemporaryFolder: " + ex.Message);
                MessageBox.Show(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Listens for other processes, for example a second start, asking this window to come to
        /// the front.
        /// </summary>
        private void NamedPipe_StartListen(string namedPipe, int maxNumberOfServerInstances)
        {
            NamedPipes pipe = new NamedPipes();
            pipe.PipeMessage += new NamedPipes.NamedPipeMessage(NamedPipe_PipeMessage);
            pipe.Listen(namedPipe, maxNumberOfServerInstances);
        }

        /// <summary>
        /// The pipe message arrives off the UI thread, so activation is sent through the
        /// dispatcher. Any message other than NP_ACTIVATE_WINDOW is ignored.
        /// </summary>
        private void NamedPipe_PipeMessage(string message)
        {
            if (message == NP_ACTIVATE_WINDOW)
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    ActivateWindow();
                }));
            }
        }

        /// <summary>
        /// While the main window is hidden during LoadSettingsOrNew, that dialog is the one brought
        /// forward.
        /// </summary>
        private void ActivateWindow()
        {
            if (this.Visibility == Visibility.Visible)
            {
                // A minimized window is restored first, because Activate alone leaves it
                // minimized.
                if (WindowState == WindowState.Minimized) WindowState = WindowState.Normal;
                Activate();
            }
            else
            {
                if (loadSettingsOrNew != null)
                {
                    if (loadSettingsOrNew.WindowState == WindowState.Minimized) loadSettingsOrNew.WindowState = WindowState.Normal;
                    loadSettingsOrNew.Activate();
                }
            }
        }

        /// <summary>
        /// Every field is emptied, including computed and date fields; callers follow with
        /// UpdateSpecialBookmarksAndJobProperties(true) to refill them for the new job.
        /// </summary>
        private void ClearAllBookmarks()
        {
            foreach (ucPropertyField field in spBookmarks.Children)
            {
                field.PropertyValue = "";
            }
        }

        /// <summary>
        /// The report file is named after the job and takes the template's extension, in
        /// CurrentReportDirectoryPath. templateFilepath is not used.
        /// </summary>
        public string GetReportFilepath(JobType job, string templateFilepath)
        {
            // For example, a template ending in ".docx" and a job named "Well 7" give
            // ConvertJobName("Well 7") + ".docx" inside CurrentReportDirectoryPath.
            string extension = Path.GetExtension(lddata.jobReportSettings.TemplateFilePath);
            return Path.Combine(lddata.jobReportSettings.CurrentReportDirectoryPath, JobReportSettings.ConvertJobName(job.name) + extension);
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // The window closes only after the user confirms.
            if (MyMessageBox.ShowWindow(this, dictionary.Translate("DoYouWantToExit?"), dictionary.Translate("Close")))
            {
                Close();
            }
        }

        private void btnAbort_Click(object sender, RoutedEventArgs e)
        {
            // The worker is aborted, and in quick mode the document is closed without SaveFile. In
            // extended mode the report stays open for later additions.
            if (Execute != null) Execute.Abort();
            if (quickReport)
            {
                if (wordDok != null)
                {
                    wordDok.Close();
                    wordDok = null;
                }
            }
            // The tabs and progress panel are restored here because the aborted worker never
            // reaches its own restore step.
            tcMainTab.IsEnabled = true;
            spProgress.Visibility = Visibility.Collapsed;
        }

        public void SaveSettings()
        {
            // Same path that Window_Loaded deserializes, so saved settings are read at the next
            // start.
            string path = Path.Combine(mainData.mainDirectoryPath, mainData.configFolder, JOBREPORT_SETTINGSFILE);
            Serialization.SerializeObject(path, lddata);
        }

        /// <summary>
        /// The Run wrappers differ only in the mode constant handed to RunDataViewer.
        /// </summary>
        private void RunDigitalView(string settingsFile, string outputFileName, bool quick)
        {
            RunDataViewer(DIGITALVIEW, settingsFile, outputFileName, quick);
        }

        private void RunChartView(string settingsFile, string outputFileName, bool quick)
        {
            RunDataViewer(CHARTVIEW, settingsFile, outputFileName, quick);
        }

        private void RunChartView(string settingsFile, string outputFileName, bool quick, DateTime jobStart, DateTime jobEnd)
        {
            RunDataViewer(CHARTVIEW, settingsFile, outputFileName, quick, jobStart, jobEnd);
        }

        private void RunDataTableView(string settingsFile, string outputFileName, bool quick)
        {
            RunDataViewer(DATATABLEVIEW, settingsFile, outputFileName, quick);
        }

        /// <summary>
        /// This overload reads the report range from the bookmark fields before starting the
        /// viewer.
        /// </summary>
        private void RunDataViewer(string mode, string settingsFile, string outputFileName, bool quick)
        {
            DateTime jobStart, jobEnd;
            // When the bookmark range cannot be read, default times are passed on, and the check
            // below then adds no range arguments.
            if (GetStartAndEndTime(out jobStart, out jobEnd)) RunDataViewer(mode, settingsFile, outputFileName, quick, jobStart, jobEnd);
            else RunDataViewer(mode, settingsFile, outputFileName, quick, default(DateTime), default(DateTime));
        }

        /// <summary>
        /// The viewer's whole command line is built here from prefix + value pairs separated by
        /// spaces; path values are quoted so that spaces survive.
        /// </summary>
        private void RunDataViewer(string mode, string settingsFile, string outputFileName, bool quick, DateTime jobStart, DateTime jobEnd)
        {
            Process process = new Process();
            // The config path is rebuilt from MainData rather than taken from the command line
            // this program received.
            string arguments = DMSCONFIG + Path.Combine(mainData.mainDirectoryPath, mainData.configFolder, mainData.dmsConfigFileName);
            if (!string.IsNullOrWhiteSpace(primaryServer)) arguments += " " + PRIMARYSERVER + primaryServer;
            if (!string.IsNullOrWhiteSpace(secondaryServer)) arguments += " " + SECONDARYSERVER + secondaryServer;
            if (quick) arguments += " " + AP_QUICK_JOBREPORT;
            // DATAVIEWEROPTION picks which view the shared viewer program opens.
            arguments += " " + DATAVIEWEROPTION + mode;
            if (!string.IsNullOrEmpty(settingsFile)) arguments += " " + CURRENTSETTINGS + "\"" + settingsFile + "\"";
            // The viewer is told where to write its picture (.png) and its settings (.cfg). Both
            // go in the current report directory under outputFileName, and the callers look for
            // exactly these paths afterwards.
            string pictureFile = Path.Combine(lddata.jobReportSettings.CurrentReportDirectoryPath, outputFileName + ".png");
            arguments += " " + DESTINATION_PICTUREFILE + "\"" + pictureFile + "\"";
            string settingsOutputFile = Path.Combine(lddata.jobReportSettings.CurrentReportDirectoryPath, outputFileName + ".cfg");
            arguments += " " + DESTINATION_SETTINGSFILE + "\"" + settingsOutputFile + "\"";

            if (selectedDbIndex != -1 && selectedJobIndex != -1)
            {
                // The job is passed as "ip;identifier", the same form Window_Loaded splits on ';'
                // when this program receives SELECTEDJOB.
                string job = dbList[selectedDbIndex].ip + ";" + dbList[selectedDbIndex].jobList[selectedJobIndex].identifier;
                if (!string.IsNullOrEmpty(job)) arguments += " " + SELECTEDJOB + "\"" + job + "\"";
            }

            // The range is passed to the viewer only when it differs from the job's stored start
            // and stop and both ends are set. Otherwise the viewer gets no range arguments and
            // covers the whole job.
            if (jobStart != dbList[selectedDbIndex].jobList[selectedJobIndex].startJob || jobEnd != dbList[selectedDbIndex].jobList[selectedJobIndex].stopJob)
            {
                if (jobStart != default(DateTime) && jobEnd != default(DateTime))
                    arguments += " " + JOB_START + DateTimeFunction.ConvertToSqlFormat(jobStart) + " " + JOB_END + DateTimeFunction.ConvertToSqlFormat(jobEnd);
            }

            string programDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string programPath = Path.Combine(programDir, DATAVIEWER_PROGRAMNAME);
            process.StartInfo.FileName = programPath;
            process.StartInfo.Arguments = arguments;
            // EnableRaisingEvents must be set before Start so that Exited fires and releases the
            // waiting worker.
            process.EnableRaisingEvents = true;
            process.Exited += new EventHandler(runningApp_Exited);
            process.Start();
            // The process is tracked only after Start succeeds.
            processes.Add(process);
        }

        private void RunEventLogger(string settingsFile, string outputFileName, bool quick)
        {
            RunJobProgram(Globals.EventLoggerName, settingsFile, outputFileName, quick);
        }

        private void RunPumpingSchedule(string settingsFile, string outputFileName, bool quick)
        {
            RunJobProgram(Globals.PumpingScheduleProgramName, settingsFile, outputFileName, quick);
        }

        /// <summary>
        /// Builds the same arguments as RunDataViewer except for DATAVIEWEROPTION, and starts the
        /// named program from this program's folder.
        /// </summary>
        private void RunJobProgram(string programName, string settingsFile, string outputFileName, bool quick)
        {
            Process process = new Process();
            string arguments = DMSCONFIG + Path.Combine(mainData.mainDirectoryPath, mainData.configFolder, mainData.dmsConfigFileName);
            if (!string.IsNullOrWhiteSpace(primaryServer)) arguments += " " + PRIMARYSERVER + primaryServer;
            if (!string.IsNullOrWhiteSpace(secondaryServer)) arguments += " " + SECONDARYSERVER + secondaryServer;
            if (quick) arguments += " " + AP_QUICK_JOBREPORT;
            if (!string.IsNullOrEmpty(settingsFile)) arguments += " " + CURRENTSETTINGS + "\"" + settingsFile + "\"";
            string pictureFile = Path.Combine(lddata.jobReportSettings.CurrentReportDirectoryPath, outputFileName + ".png");
            arguments += " " + DESTINATION_PICTUREFILE + "\"" + pictureFile + "\"";
            string settingsOutputFile = Path.Combine(lddata.jobReportSettings.CurrentReportDirectoryPath, outputFileName + ".cfg");
            arguments += " " + DESTINATION_SETTINGSFILE + "\"" + settingsOutputFile + "\"";

            if (selectedDbIndex != -1 && selectedJobIndex != -1)
            {
                string job = dbList[selectedDbIndex].ip + ";" + dbList[selectedDbIndex].jobList[selectedJobIndex].identifier;
                if (!string.IsNullOrEmpty(job)) arguments += " " + SELECTEDJOB + "\"" + job + "\"";
            }

            DateTime jobStart, jobEnd;
            // When the range cannot be read, no range arguments are added.
            if (GetStartAndEndTime(out jobStart, out jobEnd))
            {
                // Same rule as RunDataViewer: explicit start and end are passed only for a range
                // narrower than the stored job times.
                if (jobStart != dbList[selectedDbIndex].jobList[selectedJobIndex].startJob || jobEnd != dbList[selectedDbIndex].jobList[selectedJobIndex].stopJob)
                {
                    if (jobStart != default(DateTime) && jobEnd != default(DateTime))
                    {
                        arguments += " " + JOB_START + DateTimeFunction.ConvertToSqlFormat(jobStart) + " " + JOB_END + DateTimeFunction.ConvertToSqlFormat(jobEnd);
                    }
                }
            }

            string programDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string programPath = Path.Combine(programDir, programName);
            process.StartInfo.FileName = programPath;
            process.StartInfo.Arguments = arguments;
            process.EnableRaisingEvents = true;
            process.Exited += new EventHandler(runningApp_Exited);
            process.Start();
            processes.Add(process);
        }

        private void RunWellboreView(string settingsFile, string outputFileName, bool quick)
        {
            Process process = new Process();
            // The config path here comes from Globals rather than MainData. No JOB_START or
            // JOB_END range is passed to this viewer.
            string arguments = DMSCONFIG + Path.Combine(mainData.mainDirectoryPath, Globals.configFolder, Globals.dmsConfigFileName);
            if (!string.IsNullOrWhiteSpace(primaryServer)) arguments += " " + PRIMARYSERVER + primaryServer;
            if (!string.IsNullOrWhiteSpace(secondaryServer)) arguments += " " + SECONDARYSERVER + secondaryServer;
            // The wellbore viewer is opened in view mode with data creation locked, and it
            // receives the limited-access switch when this program got it.
            arguments += " " + VIEWMODE + BottomHoleSettings.Mode.View.ToString();
            arguments += " " + LOCKCREATINGDATA;
            if (quick) arguments += " " + AP_QUICK_JOBREPORT;
            if (!string.IsNullOrEmpty(settingsFile)) arguments += " " + CURRENTSETTINGS + "\"" + settingsFile + "\"";
            // SELECTEDJOB may be added twice here: once from the command-line value and once from
            // the current selection.
            if (!string.IsNullOrEmpty(selectedJob)) arguments += " " + SELECTEDJOB + "\"" + selectedJob + "\"";
            string pictureFile = Path.Combine(lddata.jobReportSettings.CurrentReportDirectoryPath, outputFileName + ".png");
            arguments += " " + DESTINATION_PICTUREFILE + "\"" + pictureFile + "\"";
            string settingsOutputFile = Path.Combine(lddata.jobReportSettings.CurrentReportDirectoryPath, outputFileName + ".cfg");
            arguments += " " + DESTINATION_SETTINGSFILE + "\"" + settingsOutputFile + "\"";

            if (selectedDbIndex != -1 && selectedJobIndex != -1)
            {
                string job = dbList[selectedDbIndex].ip + ";" + dbList[selectedDbIndex].jobList[selectedJobIndex].identifier;
                if (!string.IsNullOrEmpty(job)) arguments += " " + SELECTEDJOB + "\"" + job + "\"";
            }
            if (limitedAccess) arguments += " " + LIMITEDACCESS;

            string programDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string programPath = Path.Combine(programDir, Globals.bottomHoleName);
            process.StartInfo.FileName = programPath;
            process.StartInfo.Arguments = arguments;
            process.EnableRaisingEvents = true;
            process.Exited += new EventHandler(runningApp_Exited);
            process.Start();
            processes.Add(process);
        }

        /// <summary>
        /// Quick-tab combo. Index 0 points loadData at LSTempFolder; any other index uses the saved
        /// set in the settings or the first usable saved folder.
        /// </summary>
        private void cbCurrentWindowsOrTemplate_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox comboBox = sender as ComboBox;
            if (comboBox.SelectedIndex == 0)
            {
                string path = Path.Combine(mainData.mainDirectoryPath, mainData.LSTempFolder);
                loadData = path;
                ucWindowTemplate.tbBox.Text = "-";
            }
            else
            {
                // Path.Combine returns the second argument alone when it is rooted, so a LoadData
                // saved as a full path by btnNext_Click still resolves.
                string path = Path.Combine(mainData.mainDirectoryPath, mainData.LSFolder, lddata.jobReportSettings.LoadData);
                if (Directory.Exists(path) && !string.IsNullOrWhiteSpace(lddata.jobReportSettings.LoadData))
                {
                    loadData = path;
                }
                else
                {
                    loadData = ChooseFirstSaveFolder();
                }

                if (!string.IsNullOrWhiteSpace(loadData))
                {
                    ucWindowTemplate.tbBox.Text = new DirectoryInfo(loadData).Name;
                }
                else
                {
                    // Setting index 0 re-enters this handler, which takes the first branch and
                    // points loadData at the temp folder.
                    cbCurrentWindowsOrTemplate.SelectedIndex = 0;
                    ucWindowTemplate.tbBox.Text = "-";
                }
            }
        }

        private void ucWindowTemplate_MouseDown(object sender, MouseButtonEventArgs e)
        {
            LoadSaveWindow loadSaveWindow = new LoadSaveWindow(mainData, dictionary);
            loadSaveWindow.Owner = this;
            // Only the first returned file is used; its folder becomes the new window source.
            List<string> files = loadSaveWindow.ShowWindow();
            if (files.Count > 0)
            {
                loadData = Path.GetDirectoryName(files[0]);
                // GetParent of a file is its folder, so this is the same folder as loadData, shown
                // by name.
                string folderName = Directory.GetParent(files[0]).Name;
                ucWindowTemplate.tbBox.Text = folderName;
                ucWindowTemplate2.tbBox.Text = folderName;
                ucWindowTemplate.Opacity = 1.0;
            }
            // The extended-tab list is refreshed even when the dialog returned no files.
            RefreshListViewWindows();
        }

        /// <summary>
        /// Process raises Exited on a thread-pool thread, since no SynchronizingObject is set.
        /// </summary>
        private void runningApp_Exited(object sender, EventArgs e)
        {
            Process process = sender as Process;
            // The exited process is found by reference in the tracking list.
            int index = processes.FindIndex(x => x == process);
            if (index != -1) processes.RemoveAt(index);
            // This is the signal the worker loops poll on. It is raised for whichever tracked
            // viewer exits, after that process is dropped from the list.
            viewerExited = true;
        }

        /// <summary>
        /// Runs after the job and its fields are ready, and leads to one of the two report paths.
        /// </summary>
        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            // The date bookmarks must lie within the job and start must be before end. Otherwise
            // nothing is created.
            if (selectedDbIndex == -1 || selectedJobIndex == -1) return;
            if (!CheckStartAndEndTime(dbList[selectedDbIndex].jobList[selectedJobIndex].startJob, dbList[selectedDbIndex].jobList[selectedJobIndex].stopJob)) return;

            // In quick mode the current-windows choice is remembered for the next start.
            if (quickReport) lddata.jobReportSettings.CurrentWindows = cbCurrentWindowsOrTemplate.SelectedIndex == 0;
            // loadData is stored as a full path; readers combine it with LSFolder, which still
            // gives this path.
            lddata.jobReportSettings.LoadData = loadData;
            SaveSettings();

            // The report directories are created before the template is copied, and the copy
            // overwrites any report of the same name.
            lddata.jobReportSettings.CreateReportDirectories(reportsDirectoryTemp, dbList[selectedDbIndex].jobList[selectedJobIndex].identifier, dbList[selectedDbIndex].jobList[selectedJobIndex].name, !quickReport);
            curentReportFilepath = GetReportFilepath(dbList[selectedDbIndex].jobList[selectedJobIndex], lddata.jobReportSettings.TemplateFilePath);
            // If the template is missing, File.Copy throws here, before anything is written to the
            // job's stored properties.
            File.Copy(lddata.jobReportSettings.TemplateFilePath, curentReportFilepath, true);

            // Editable bookmark values are stored per job, so the next run for this job shows them
            // again.
            SaveCurrentPropertiesInDatabase();

            if (quickReport)
            {
                // The check runs first so that a job lacking the saved channels produces no
                // report.
                if (QuickJobReportCheckData())
                {
                    CreateQuickJobReport();
                }
            }
            else
            {
                ExtendedJobReportInit();
            }
        }

        /// <summary>
        /// Marks the offending date field red. A field that does not parse is not checked.
        /// </summary>
        private bool CheckStartAndEndTime(DateTime startJob, DateTime endJob)
        {
            bool startFound = false;
            DateTime start = default(DateTime);
            ucPropertyField startField = null;
            DateTime end = default(DateTime);
            ucPropertyField endField = null;
            bool endFound = false;

            foreach (ucPropertyField field in spBookmarks.Children)
            {
                if (field.PropertyName == SpecialBookmarks.JOB_START)
                {
                    startField = field;
                    // The colour is reset before the checks so that a field marked red by an
                    // earlier failure turns black once it is correct.
                    field.DtpDateTime.Foreground = Brushes.Black;
                    if (DateTimeFunction.ParseFromSQLFormat(field.PropertyValue, out start))
                    {
                        startFound = true;
                        if (start < startJob)
                        {
                            MessageBox.Show(dictionary.Translate("IncorrectData!"), dictionary.Translate("Error!"));
                            field.DtpDateTime.Foreground = Brushes.Red;
                            return false;
                        }
                    }
                }
                else if (field.PropertyName == SpecialBookmarks.JOB_END)
                {
                    endField = field;
                    field.DtpDateTime.Foreground = Brushes.Black;
                    if (DateTimeFunction.ParseFromSQLFormat(field.PropertyValue, out end))
                    {
                        endFound = true;
                        // With no stopJob the job is still open, so the end field is not bounded
                        // above.
                        if (endJob != default(DateTime))
                        {
                            if (end > endJob)
                            {
                                MessageBox.Show(dictionary.Translate("IncorrectData!"), dictionary.Translate("Error!"));
                                field.DtpDateTime.Foreground = Brushes.Red;
                                return false;
                            }
                        }
                    }
                }
            }

            if (startFound & endFound)
            {
                if (start >= end)
                {
                    MessageBox.Show(dictionary.Translate("IncorrectData!"), dictionary.Translate("Error!"));
                    if (startField != null && endField != null)
                    {
                        startField.DtpDateTime.Foreground = Brushes.Red;
                        endField.DtpDateTime.Foreground = Brushes.Red;
                    }
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Reads the JOB_START/JOB_END fields on the UI thread, because the worker threads call
        /// this too.
        /// </summary>
        private bool GetStartAndEndTime(out DateTime JobStart, out DateTime JobEnd)
        {
            DateTime JobStartTemp = default(DateTime);
            DateTime JobEndTemp = default(DateTime);
            bool error = false;

            // Invoke runs the lambda inline when called on the UI thread, and blocks a worker
            // until it has run.
            this.Dispatcher.Invoke(new Action(() =>
            {
                foreach (ucPropertyField field in spBookmarks.Children)
                {
                    if (field.PropertyName == SpecialBookmarks.JOB_START)
                    {
                        field.DtpDateTime.Foreground = Brushes.Black;
                        // Any field that cannot be parsed makes the whole result false with both
                        // outputs at default.
                        if (!DateTimeFunction.ParseFromSQLFormat(field.PropertyValue, out JobStartTemp)) error = true;
                    }
                    else if (field.PropertyName == SpecialBookmarks.JOB_END)
                    {
                        if (!DateTimeFunction.ParseFromSQLFormat(field.PropertyValue, out JobEndTemp)) error = true;
                    }
                }
            }));

            if (error)
            {
                JobStart = default(DateTime);
                JobEnd = default(DateTime);
                return false;
            }

            // Empty fields fall back to the job's own times. An open job (no stopJob) ends at
            // DateTime.Now.
            if (JobStartTemp == default(DateTime)) JobStartTemp = dbList[selectedDbIndex].jobList[selectedJobIndex].startJob;
            // The stored stopJob is used for the end when it is set; otherwise the current time
            // is.
            if (JobEndTemp == default(DateTime))
            {
                if (dbList[selectedDbIndex].jobList[selectedJobIndex].stopJob != default(DateTime)) JobEndTemp = dbList[selectedDbIndex].jobList[selectedJobIndex].stopJob;
                else JobEndTemp = DateTime.Now;
            }

            // Returns true only for a non-empty range. Equal or reversed times give false and
            // default outputs.
            if (JobEndTemp > JobStartTemp)
            {
                JobStart = JobStartTemp;
                JobEnd = JobEndTemp;
                return true;
            }
            JobStart = default(DateTime);
            JobEnd = default(DateTime);
            return false;
        }

        /// <summary>
        /// Only field name and value pairs are written, under the job identifier and the server
        /// address.
        /// </summary>
        private void SaveCurrentPropertiesInDatabase()
        {
            SpecialBookmarks specialBookmarks = new SpecialBookmarks(dictionary);
            List<JobProperties.PropertyType> properties = new List<JobProperties.PropertyType>();
            SpecialBookmarks.SpecialBookmarkType bookmarkType = default(SpecialBookmarks.SpecialBookmarkType);
            foreach (ucPropertyField field in spBookmarks.Children)
            {
                bool canSave = true;
                // Fields whose names are not special bookmarks are always saved.
                if (specialBookmarks.TryParse(field.PropertyName, ref bookmarkType))
                {
                    // Computed special bookmarks, those with CanEdit false, are not stored.
                    if (!bookmarkType.Function.CanEdit) canSave = false;
                }
                if (canSave) properties.Add(new JobProperties.PropertyType() { PropertyName = field.PropertyName, PropertyValue = field.PropertyValue });
            }
            // The properties are kept per job on the job's own server, so the same job reached
            // through another server entry reads a separate set.
            JobProperties jobProperties = new JobProperties(dbList[selectedDbIndex].jobList[selectedJobIndex].identifier, mainData, dbList[selectedDbIndex].ip);
            jobProperties.WriteJobProperties(properties);
        }

        /// <summary>
        /// With setDateTime, saved job properties supply the range and the non-date field values.
        /// Without it, only the range is reread from the fields, and no properties are loaded.
        /// </summary>
        private void UpdateSpecialBookmarksAndJobProperties(bool setDateTime)
        {
            // With no job selected nothing is changed, and fields keep whatever they hold.
            if (selectedDbIndex != -1 && selectedJobIndex != -1)
            {
                JobType job = dbList[selectedDbIndex].jobList[selectedJobIndex];
                List<JobProperties.PropertyType> properties = null;
                JobProperties jobProperties = new JobProperties(job.identifier, mainData, dbList[selectedDbIndex].ip);
                // The range starts as the job's stored times; saved properties or the fields may
                // then narrow it.
                DateTime jobStart = job.startJob;
                DateTime jobEnd = job.stopJob;

                if (setDateTime)
                {
                    // Saved JOB_START and JOB_END values replace the stored times only when they
                    // parse.
                    if (jobProperties.TryReadJobProperties(out properties))
                    {
                        foreach (JobProperties.PropertyType property in properties)
                        {
                            DateTime value;
                            if (property.PropertyName == SpecialBookmarks.JOB_START)
                            {
                                if (DateTimeFunction.ParseFromSQLFormat(property.PropertyValue, out value)) jobStart = value;
                            }
                            if (property.PropertyName == SpecialBookmarks.JOB_END)
                            {
                                if (DateTimeFunction.ParseFromSQLFormat(property.PropertyValue, out value)) jobEnd = value;
                            }
                        }
                    }

                    // Two passes fill the date fields: start first, then end.
                    foreach (ucPropertyField field in spBookmarks.Children)
                    {
                        if (field.PropertyName == SpecialBookmarks.JOB_START)
                        {
                            field.PropertyValue = DateTimeFunction.ConvertToSqlFormat(jobStart);
                            // DefaultText always shows the job's own start and stop, while
                            // PropertyValue may hold a narrower saved range.
                            field.DefaultText = DateTimeFunction.ConvertToSqlFormat(job.startJob);
                        }
                    }
                    foreach (ucPropertyField field in spBookmarks.Children)
                    {
                        if (field.PropertyName == SpecialBookmarks.JOB_END)
                        {
                            // An open job shows the current time as its end, both as value and as
                            // default text.
                            if (jobEnd != default(DateTime)) field.PropertyValue = DateTimeFunction.ConvertToSqlFormat(jobEnd);
                            else field.PropertyValue = DateTimeFunction.ConvertToSqlFormat(DateTime.Now);
                            if (job.stopJob != default(DateTime)) field.DefaultText = DateTimeFunction.ConvertToSqlFormat(job.stopJob);
                            else field.DefaultText = DateTimeFunction.ConvertToSqlFormat(DateTime.Now);
                        }
                    }
                }
                else
                {
                    // Here the range is read back from the fields the user edited, and no saved
                    // properties are loaded.
                    foreach (ucPropertyField field in spBookmarks.Children)
                    {
                        DateTime value;
                        if (field.PropertyName == SpecialBookmarks.JOB_START)
                        {
                            if (DateTimeFunction.ParseFromSQLFormat(field.PropertyValue, out value)) jobStart = value;
                        }
                        if (field.PropertyName == SpecialBookmarks.JOB_END)
                        {
                            if (DateTimeFunction.ParseFromSQLFormat(field.PropertyValue, out value)) jobEnd = value;
                        }
                    }
                }

                // properties is filled only through TryReadJobProperties, so with setDateTime
                // false this loop is skipped and user edits stay.
                if (properties != null)
                {
                    foreach (ucPropertyField field in spBookmarks.Children)
                    {
                        if (field.PropertyName != SpecialBookmarks.JOB_START && field.PropertyName != SpecialBookmarks.JOB_END)
                        {
                            // The first saved property with a matching name wins.
                            foreach (JobProperties.PropertyType property in properties)
                            {
                                if (field.PropertyName == property.PropertyName)
                                {
                                    // A stored empty value does not overwrite the field.
                                    if (!string.IsNullOrWhiteSpace(property.PropertyValue)) field.PropertyValue = property.PropertyValue;
                                    break;
                                }
                            }
                        }
                    }
                }

                // A final pass recomputes every special bookmark. It sets CanEdit, the job name,
                // and each value computed from an SQL query over the range.
                SpecialBookmarks specialBookmarks = new SpecialBookmarks(dictionary);
                SpecialBookmarks.SpecialBookmarkType bookmarkType = default(SpecialBookmarks.SpecialBookmarkType);
                foreach (ucPropertyField field in spBookmarks.Children)
                {
                    if (specialBookmarks.TryParse(field.PropertyName, ref bookmarkType))
                    {
                        field.CanEdit = bookmarkType.Function.CanEdit;
                        if (field.PropertyName == SpecialBookmarks.JOB_NAME) field.PropertyValue = job.name;
                        if (bookmarkType.Function.IsSQLQuery)
                        {
                            ChannelViewType channel1 = null;
                            ChannelViewType channel2 = null;
                            // Units and channels are loaded lazily and cached on the job, so later
                            // bookmarks reuse them.
                            if (job.unitList.Count == 0) job.unitList = db.ReadUnitList(job.identifier, dictionary);
                            foreach (UnitType unit in job.unitList)
                            {
                                if (unit.channelList.Count == 0) unit.channelList = db.ReadChannelList(job.identifier, unit.connection, dictionary, false);
                            }
                            // Every unit is scanned, so when two units share a connection the
                            // later one's channel is kept.
                            foreach (UnitType unit in job.unitList)
                            {
                                // Channel numbers are 1-based. A unit with fewer channels than the
                                // number leaves that channel unset.
                                if (unit.connection == bookmarkType.Unit1 && unit.channelList.Count >= bookmarkType.ChannelNumber1)
                                {
                                    channel1 = new ChannelViewType() { identifier = job.identifier, unitConnection = unit.connection, channelName = unit.channelList[bookmarkType.ChannelNumber1 - 1].name };
                                }
                                if (unit.connection == bookmarkType.Unit2 && unit.channelList.Count >= bookmarkType.ChannelNumber2)
                                {
                                    channel2 = new ChannelViewType() { identifier = job.identifier, unitConnection = unit.connection, channelName = unit.channelList[bookmarkType.ChannelNumber2 - 1].name };
                                }
                            }
                            // A bookmark with Where needs both channels. Otherwise channel1 alone
                            // is enough.
                            if (channel1 != null && (!bookmarkType.Where || channel2 != null))
                            {
                                double value = 0.0;
                                // The value is computed over the range fixed above, from saved or
                                // edited dates.
                                if (db.GetValue(bookmarkType, channel1, channel2, true, jobStart, true, jobEnd, ref value))
                                {
                                    DataExportOptionsType exportOptions = new DataExportOptionsType(mainData, DataExportOptionsType.SettingsType.Programs);
                                    // The result is rounded to the digits from the programs export
                                    // settings. When GetValue returns false, the field keeps its
                                    // previous text.
                                    field.PropertyValue = ConvertDouble.ToDouble(value, exportOptions.DigitsPrograms).ToString();
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Dates are shown in local ToString form in the document. An unparsable date or any other
        /// field is copied as typed, and an unknown bookmark gives "".
        /// </summary>
        private string GetStringFromBookmarkField(string bookmarkName)
        {
            // The first field with that name wins.
            foreach (ucPropertyField field in spBookmarks.Children)
            {
                if (field.PropertyName == bookmarkName)
                {
                    if (field.PropertyName == SpecialBookmarks.JOB_START || field.PropertyName == SpecialBookmarks.JOB_END)
                    {
                        DateTime value;
                        // ToString uses the current culture, so the document shows local date
                        // formatting rather than the SQL form.
                        if (DateTimeFunction.ParseFromSQLFormat(field.PropertyValue, out value)) return value.ToString();
                        return field.PropertyValue;
                    }
                    return field.PropertyValue;
                }
            }
            return "";
        }

        /// <summary>
        /// The name prefix selects the program. chv, dgv and bhc add a picture; dtv, elv and psc
        /// add a table read from the viewer's .cfg output.
        /// </summary>
        private void OpenProgramAndAddToReport(string file, string outputFileName, string outputFilepath_png, string outputFilepath_cfg, bool quick, bool rotate, double scale)
        {
            string filename = Path.GetFileName(file);
            if (filename.StartsWith("chv"))
            {
                int splitCount = 1;
                DateTime jobStart = default(DateTime);
                DateTime jobEnd = default(DateTime);
                double interval = 0.0;
                // Splitting applies only to extended reports. A quick report always takes one
                // picture per chart.
                if (!quickReport)
                {
                    // The split count comes from the UI thread.
                    splitCount = GetSplitChartValue();
                    if (splitCount < 1) splitCount = 1;
                    if (splitCount > 1)
                    {
                        if (GetStartAndEndTime(out jobStart, out jobEnd))
                        {
                            if (jobStart != default(DateTime) && jobEnd != default(DateTime))
                            {
                                // The chosen range is split into equal slices. For example, 10:00
                                // to 12:00 with splitCount 4 gives interval 1800 s, and part 2
                                // covers 11:00 to 11:30.
                                interval = (jobEnd - jobStart).TotalSeconds / splitCount;
                            }
                        }
                        // A slice of one second or less, or a range that could not be read
                        // (interval stays 0), falls back to a single chart over the full range.
                        if (interval <= 1.0) splitCount = 1;
                    }
                }

                // Each slice starts its own chart viewer and waits for it, so the slices are drawn
                // one after another.
                for (int part = 0; part < splitCount; part++)
                {
                    viewerExited = false;
                    if (splitCount > 1)
                    {
                        // Part boundaries are computed from jobStart each time, so the last slice
                        // ends at exactly jobStart + splitCount * interval, which equals jobEnd.
                        RunChartView(file, outputFileName, quick, jobStart.AddSeconds(part * interval), jobStart.AddSeconds((part + 1) * interval));
                    }
                    else RunChartView(file, outputFileName, quick);

                    // Each part blocks until runningApp_Exited sets the flag. The flag was cleared
                    // just before the viewer started, so an earlier exit cannot release this wait.
                    while (!viewerExited)
                    {
                        Thread.Sleep(10);
                    }
                    // Every slice writes the same .png path, and each picture is inserted before
                    // the next viewer overwrites it.
                    if (File.Exists(outputFilepath_png))
                    {
                        // Chart pictures use the rotation and scale passed in; the digital and
                        // wellbore pictures below use AddPicture without them.
                        wordDok.AddPicture(outputFilepath_png, rotate, scale);
                        // The spacer follows only the last slice, so the split pictures of one
                        // chart sit together in the document.
                        if (part == splitCount - 1) wordDok.AddSpace(20);
                    }
                }
            }
            else if (filename.StartsWith("dgv") || filename.StartsWith("bhc"))
            {
                viewerExited = false;
                // Viewers are started on the UI thread. The wait below stays on the worker thread.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    if (filename.StartsWith("dgv")) RunDigitalView(file, outputFileName, quick);
                    else if (filename.StartsWith("bhc")) RunWellboreView(file, outputFileName, quick);
                }));
                while (!viewerExited)
                {
                    Thread.Sleep(10);
                }
                if (File.Exists(outputFilepath_png))
                {
                    // Only the default picture placement is used for these two programs.
                    wordDok.AddPicture(outputFilepath_png);
                    wordDok.AddSpace(20);
                }
            }
            else if (filename.StartsWith("dtv") || filename.StartsWith("elv") || filename.StartsWith("psc"))
            {
                viewerExited = false;
                this.Dispatcher.Invoke(new Action(() =>
                {
                    if (filename.StartsWith("dtv")) RunDataTableView(file, outputFileName, quick);
                    else if (filename.StartsWith("elv")) RunEventLogger(file, outputFileName, quick);
                    else if (filename.StartsWith("psc")) RunPumpingSchedule(file, outputFileName, quick);
                }));
                while (!viewerExited)
                {
                    Thread.Sleep(10);
                }
                // Table programs report through their .cfg output, which holds the grid to insert;
                // no .cfg means nothing is added.
                if (File.Exists(outputFilepath_cfg))
                {
                    LDData savedData = Serialization.DeserializeObject<LDData>(outputFilepath_cfg);
                    if (savedData != null)
                    {
                        if (savedData.dataGridProperties != null)
                        {
                            // The id column is removed only for data table views.
                            AddTable(wordDok, savedData.dataGridProperties, filename.StartsWith("dtv"));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs on a worker thread; only the progress bar is updated through the dispatcher.
        /// </summary>
        private void AddTable(WordDok wordDok, ConvertDataGrid.DataGridProperties tableProperties, bool removeIdColumn)
        {
            WordDok.Table table = ConvertToWordDokTable(tableProperties, removeIdColumn);
            // The handler is attached only around AddTable, so progress events reach the bar only
            // while this table is written, and it is removed afterwards.
            wordDok.tableProgress += new WordDok.TableProgress(wordDok_tableProgress);
            this.Dispatcher.Invoke(new Action(() =>
            {
                pbTableProgress.Visibility = Visibility.Visible;
            }));
            // The short pause gives the progress bar time to appear before the table is written.
            Thread.Sleep(10);
            // The table is written on the calling worker thread while the progress handler updates
            // the bar.
            wordDok.AddTable(table);
            wordDok.tableProgress -= new WordDok.TableProgress(wordDok_tableProgress);
            this.Dispatcher.Invoke(new Action(() =>
            {
                pbTableProgress.Visibility = Visibility.Collapsed;
            }));
        }

        /// <summary>
        /// Raised during wordDok.AddTable on the worker thread. Debug.WriteLine only writes in
        /// debug builds.
        /// </summary>
        private void wordDok_tableProgress(double progress)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                pbTableProgress.Value = progress;
                Debug.WriteLine("progress: " + progress.ToString());
            }));
        }

        /// <summary>
        /// For example, 3 columns tagged id, time and value with 5 rows and removeIdColumn give a 6
        /// by 2 table. Source columns 1 and 2 land in columns 0 and 1.
        /// </summary>
        private WordDok.Table ConvertToWordDokTable(ConvertDataGrid.DataGridProperties dataGridProperties, bool removeIdColumn = false)
        {
            // The header takes one extra row. When the id column is dropped, one fewer column is
            // allocated, so the loop below uses its own output index.
            WordDok.Table table = removeIdColumn
                ? new WordDok.Table(dataGridProperties.nrOfRows + 1, dataGridProperties.nrOfColumns - 1)
                : new WordDok.Table(dataGridProperties.nrOfRows + 1, dataGridProperties.nrOfColumns);
            // column is the destination index and c the source index. They differ once the id
            // column has been skipped.
            int column = 0;
            for (int c = 0; c < dataGridProperties.nrOfColumns; c++)
            {
                // Only a column tagged exactly "id" is skipped.
                if (removeIdColumn && dataGridProperties.Columns[c].Tag == "id") continue;

                table.tags[column] = dataGridProperties.Columns[c].Tag;
                table.columnWidths[column] = (float)dataGridProperties.Columns[c].Width;
                table.dataHorizontalAlignments[column] = dataGridProperties.Columns[c].CellsHorizontalAlignment;
                for (int row = 0; row < dataGridProperties.nrOfRows + 1; row++)
                {
                    // Row 0 holds the header. Data row r comes from source row r - 1.
                    if (row == 0) table.cells[row, column] = dataGridProperties.Columns[c].Header;
                    else table.cells[row, column] = dataGridProperties.Cells[row - 1, c];
                }
                column++;
            }
            return table;
        }

        private void ucChartViewJobName_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Servers offered are the local machine, the primary and secondary servers, and every
            // connected server from the command line.
            List<ServerIpAndPortType> serverList = DB.GetServerList(Environment.MachineName, primaryServer, secondaryServer, serverIpList, mainData.SQLServerName);
            ReadDatabases readDatabases = new ReadDatabases(dbList, serverList, mainData, dictionary);
            int previousDbIndex = selectedDbIndex;
            int previousJobIndex = selectedJobIndex;
            // The dialog returns the list it worked on, which replaces dbList, and it may set
            // either index to -1 on cancel.
            dbList = readDatabases.ShowWindow(this, ref selectedDbIndex, ref selectedJobIndex);
            if (selectedDbIndex == -1 || selectedJobIndex == -1)
            {
                selectedDbIndex = previousDbIndex;
                selectedJobIndex = previousJobIndex;
            }
            if (selectedDbIndex != -1 && selectedJobIndex != -1)
            {
                ucChartViewJobName.tbBox.Text = dbList[selectedDbIndex].jobList[selectedJobIndex].name;
                // db is rebuilt for the chosen server so that later computed bookmarks query the
                // right database.
                db = new DB(DB.GetConnectionString(dbList[selectedDbIndex].ip, mainData), mainData);
            }
            else
            {
                ucChartViewJobName.tbBox.Text = "";
            }
            // Fields are emptied and refilled from the newly chosen job's stored times and saved
            // properties.
            ClearAllBookmarks();
            UpdateSpecialBookmarksAndJobProperties(true);
        }

        /// <summary>
        /// Returns "" when no folder under LSFolder holds a usable window file.
        /// </summary>
        private string ChooseFirstSaveFolder()
        {
            // Folders are tried in the order Directory.GetDirectories returns them, which the
            // library does not promise to sort.
            string[] folders = Directory.GetDirectories(Path.Combine(mainData.mainDirectoryPath, mainData.LSFolder));
            for (int i = 0; i < folders.Length; i++)
            {
                if (CheckSaveFolder(folders[i]))
                {
                    return folders[i];
                }
            }
            return "";
        }

        /// <summary>
        /// For example, a folder holding only "bhc1.cfg" does not count, while one holding
        /// "chv1.cfg" does.
        /// </summary>
        private bool CheckSaveFolder(string lstFolder)
        {
            string[] files = Directory.GetFiles(lstFolder);
            foreach (string file in files)
            {
                string filename = Path.GetFileName(file);
                // Only the exact ".cfg" extension is considered.
                if (Path.GetExtension(filename) == ".cfg")
                {
                    // Settings files with these prefixes do not count as report windows.
                    if (!filename.StartsWith("dmss") && !filename.StartsWith("srv") && !filename.StartsWith("bhc"))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        private void btnImportCustomer_Click(object sender, RoutedEventArgs e)
        {
            Outlook.ChooseCustomer chooseCustomer = new Outlook.ChooseCustomer(mainData, dictionary);
            chooseCustomer.Owner = this;
            Customer chosen;
            // Nothing changes when no customer is chosen.
            if (chooseCustomer.GetCustomer(out chosen))
            {
                customer = chosen;
                // Only the three customer bookmarks are filled; other fields keep their values.
                foreach (ucPropertyField field in spBookmarks.Children)
                {
                    if (field.PropertyName == SpecialBookmarks.CUSTOMER_NAME) field.PropertyValue = chosen.CompanyName;
                    else if (field.PropertyName == SpecialBookmarks.CUSTOMER_ADDRESS) field.PropertyValue = chosen.Address;
                    else if (field.PropertyName == SpecialBookmarks.CUSTOMER_CONTACTS)
                    {
                        string contacts = "";
                        // For example, two contacts give "name1 <mail1>" on one line and "name2
                        // <mail2>" on the next.
                        foreach (ContactPerson contact in chosen.Contacts)
                        {
                            // Contacts are joined one per line as "name <email>".
                            if (string.IsNullOrWhiteSpace(contacts)) contacts += contact.fullName + " <" + contact.emailAddress + ">";
                            else contacts += Environment.NewLine + contact.fullName + " <" + contact.emailAddress + ">";
                        }
                        field.PropertyValue = contacts;
                    }
                }
            }
        }

        /// <summary>
        /// Disables Create report and returns false when no job or no window source is selected.
        /// Each chv, dgv or dtv file must match at least one channel of the job.
        /// </summary>
        private bool QuickJobReportCheckData()
        {
            if (!(selectedDbIndex != -1 && selectedJobIndex != -1) || string.IsNullOrWhiteSpace(loadData))
            {
                btnNext.IsEnabled = false;
                return false;
            }

            // Units and channels are read once per job and cached on it.
            if (dbList[selectedDbIndex].jobList[selectedJobIndex].unitList.Count == 0)
            {
                // The connection is made for the selected job's own server rather than through the
                // db field.
                DB jobDb = new DB(DB.GetConnectionString(dbList[selectedDbIndex].ip, mainData), mainData);
                dbList[selectedDbIndex].jobList[selectedJobIndex].unitList = jobDb.ReadUnitList(dbList[selectedDbIndex].jobList[selectedJobIndex].identifier, dictionary);
                foreach (UnitType unit in dbList[selectedDbIndex].jobList[selectedJobIndex].unitList)
                {
                    unit.channelList = jobDb.ReadChannelList(dbList[selectedDbIndex].jobList[selectedJobIndex].identifier, unit.connection, dictionary);
                }
            }

            if (!string.IsNullOrWhiteSpace(loadData))
            {
                DirectoryInfo directory = new DirectoryInfo(loadData);
                // Files are checked in name order, and the first failure stops the check.
                FileInfo[] files = directory.GetFiles().OrderBy(p => p.Name).ToArray();
                foreach (FileInfo fileInfo in files)
                {
                    int foundChannels = 0;
                    string file = fileInfo.FullName;
                    string filename = Path.GetFileName(file);
                    // Only chart, digital and data table windows are matched against channels; the
                    // other window types pass unchecked.
                    if (filename.StartsWith("chv") || filename.StartsWith("dgv") || filename.StartsWith("dtv"))
                    {
                        LDData savedData = Serialization.DeserializeObject<LDData>(file);
                        foreach (ChannelViewType channel in savedData.channelList)
                        {
                            if (DB.CheckIfChannelExistInChoosenJob(channel, dbList[selectedDbIndex].jobList[selectedJobIndex])) foundChannels++;
                        }
                        // A single window with no matching channel blocks the whole quick report.
                        if (foundChannels == 0)
                        {
                            MessageBox.Show(this, dictionary.Translate("CannotFindLoadedChannelsInChosenJob!"), dictionary.Translate("Warning!"));
                            return false;
                        }
                    }
                }
            }
            btnNext.IsEnabled = true;
            return true;
        }

        /// <summary>
        /// Runs only after btnNext_Click has copied the template to curentReportFilepath and
        /// checked the data.
        /// </summary>
        private void CreateQuickJobReport()
        {
            // Either license allows the quick report.
            if (!qjrlicStatus.valid && !ejrlicStatus.valid)
            {
                MessageBox.Show(dictionary.Translate("NotAvailableInDemoMode!"), dictionary.Translate("DemoMode"));
                return;
            }

            // fileCnt sizes the progress bar. For example, 12 bookmarks and 3 window files give a
            // maximum of 16, the last step being the save.
            int fileCnt = 0;
            // fileCnt counts window files by name without extension, using the same six prefixes
            // as the loop below.
            if (!string.IsNullOrWhiteSpace(loadData))
            {
                string[] files = Directory.GetFiles(loadData);
                foreach (string file in files)
                {
                    string name = Path.GetFileNameWithoutExtension(file);
                    if (name.StartsWith("chv") || name.StartsWith("dgv") || name.StartsWith("dtv") || name.StartsWith("elv") || name.StartsWith("bhc") || name.StartsWith("psc"))
                    {
                        fileCnt++;
                    }
                }
            }

            // The whole report is built on a background thread; controls are touched only through
            // Dispatcher.Invoke.
            Execute = new Thread(new ThreadStart(() =>
            {
                int cnt = 0;
                this.Dispatcher.Invoke(new Action(() =>
                {
                    spProgress.Background = Brushes.White;
                    tcMainTab.IsEnabled = false;
                    pbProgress.Maximum = 100.0;
                    pbProgress.Value = 1.0;
                    spProgress.Visibility = Visibility.Visible;
                    btnAbort.Visibility = Visibility.Visible;
                    lblProgress.Content = dictionary.Translate("ReadingATemplateFile");
                }));

                // The report copy is opened here, not the template.
                wordDok = new WordDok();
                string error = "";
                if (wordDok.OpenFile(curentReportFilepath, false, ref error))
                {
                    // Bookmarks are filled in sorted order, and each is replaced with its field
                    // text.
                    List<string> bookmarkList = wordDok.GetBookmarkNamesListSorted();
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        pbProgress.Maximum = bookmarkList.Count + fileCnt + 1;
                    }));

                    for (int i = 0; i < bookmarkList.Count; i++)
                    {
                        string text = "";
                        // The synchronous Invoke reads the field text into text before the
                        // replacement on the next line uses it.
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            lblProgress.Content = dictionary.Translate("Bookmark") + " '" + bookmarkList[i] + "'";
                            pbProgress.Value = cnt;
                            // The field text is read on the UI thread, and the bookmark is
                            // replaced on this worker thread.
                            text = GetStringFromBookmarkField(bookmarkList[i]);
                        }));
                        wordDok.ReplaceBookmarkWithText(bookmarkList[i], text);
                        cnt++;
                        // The short sleep between bookmarks lets the progress label be seen.
                        Thread.Sleep(30);
                    }

                    if (!string.IsNullOrWhiteSpace(loadData))
                    {
                        // Windows are inserted in id order, so the report follows the saved order.
                        string[] files = Serialization.GetFilesOrderById(loadData);
                        foreach (string file in files)
                        {
                            string filename = Path.GetFileName(file);
                            if (filename.StartsWith("chv") || filename.StartsWith("dgv") || filename.StartsWith("dtv") || filename.StartsWith("elv") || filename.StartsWith("bhc") || filename.StartsWith("psc"))
                            {
                                // The saved window is read only for its title, shown in the
                                // progress label.
                                LDData lddataTmp = Serialization.DeserializeObject<LDData>(file);
                                viewerExited = false;
                                string outputFileName = Path.GetFileNameWithoutExtension(file);
                                string outputFilepath_png = Path.Combine(lddata.jobReportSettings.CurrentReportDirectoryPath, outputFileName + ".png");
                                string outputFilepath_cfg = Path.Combine(lddata.jobReportSettings.CurrentReportDirectoryPath, outputFileName + ".cfg");
                                // cnt continues from the bookmark count, so the bar goes on from
                                // where the bookmarks ended.
                                cnt++;
                                this.Dispatcher.Invoke(new Action(() =>
                                {
                                    string programName = ResolveProgramName(filename);
                                    if (programName != lddataTmp.WindowTitle) lblProgress.Content = programName + " (" + lddataTmp.WindowTitle + ")";
                                    else lblProgress.Content = lddataTmp.WindowTitle;
                                    pbProgress.Value = cnt;
                                }));
                                // Quick reports never rotate and use scale 1.0.
                                OpenProgramAndAddToReport(file, outputFileName, outputFilepath_png, outputFilepath_cfg, true, false, 1.0);
                            }
                        }
                    }

                    // The document is saved and closed before PrepareReportFiles runs.
                    wordDok.SaveFile();
                    wordDok.Close();
                    wordDok = null;

                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        pbProgress.Value++;
                    }));
                    // The pause lets the completed bar be seen before the panel is hidden.
                    Thread.Sleep(500);
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        tcMainTab.IsEnabled = true;
                        pbProgress.Maximum = 100.0;
                        pbProgress.Value = 100.0;
                        spProgress.Visibility = Visibility.Collapsed;

                        DateTime jobStart, jobEnd;
                        // The range for PrepareReportFiles falls back to default times when the
                        // fields cannot be read.
                        if (!GetStartAndEndTime(out jobStart, out jobEnd))
                        {
                            jobStart = default(DateTime);
                            jobEnd = default(DateTime);
                        }
                        // wordDok is null at this point, since the document was closed just above.
                        PrepareReportFiles prepareReportFiles = new PrepareReportFiles(dictionary, mainData, lddata.jobReportSettings, dbList[selectedDbIndex].jobList[selectedJobIndex], jobStart, jobEnd, dbList[selectedDbIndex].ip, dbList[selectedDbIndex].port, customer, curentReportFilepath, quickReport, loadData, lddata, wordDok);
                        prepareReportFiles.Owner = this;
                        // ShowDialog blocks until the dialog closes, and then the main window is
                        // closed.
                        prepareReportFiles.ShowDialog();
                        Close();
                    }));
                }
                else
                {
                    // When the report copy cannot be opened, the error is shown and the window
                    // closes.
                    MessageBox.Show(error, dictionary.Translate("Error"));
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        Close();
                    }));
                }
            }));
            Execute.IsBackground = true;
            Execute.Start();
        }

        /// <summary>
        /// The bookmarks are filled into the copied report first. Then the chart options are set
        /// for adding windows.
        /// </summary>
        private void ExtendedJobReportInit()
        {
            // The bookmark pass starts its own worker and returns at once, so the controls below
            // are set up while it runs.
            JobReportReplaceBookmarks();
            LoadCbSplitCharts();
            // The saved rotation only ever turns the checkbox on here.
            if (lddata.jobReportSettings.rotate) cbRotate.IsChecked = true;
            foreach (double scale in SCALES)
            {
                cbScale.Items.Add(scale);
                // The saved scale is selected only if it equals one of SCALES exactly.
                if (scale == lddata.jobReportSettings.scale) cbScale.SelectedItem = scale;
            }
        }

        private void LoadCbSplitCharts()
        {
            // Starts at 2 because "1" is already the first item in XAML. This keeps index + 1
            // equal to the item text.
            for (int i = 2; i <= 50; i++) cbSplitChart.Items.Add(i.ToString());
        }

        /// <summary>
        /// Called from worker threads; the combo is read on the UI thread.
        /// </summary>
        private int GetSplitChartValue()
        {
            int splitChar = 1;
            this.Dispatcher.Invoke(new Action(() =>
            {
                // Item 0 of cbSplitChart is the XAML "1", and LoadCbSplitCharts appends "2" to
                // "50", so SelectedIndex + 1 is the shown number. No selection (-1) yields 0,
                // which the caller raises to 1.
                if (cbSplitChart != null) splitChar = cbSplitChart.SelectedIndex + 1;
            }));
            return splitChar;
        }

        /// <summary>
        /// Extended-tab combo that drives the window list and the Add and Open buttons.
        /// </summary>
        private void cbCurrentWindowsOrTemplate2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox comboBox = sender as ComboBox;
            // The choose-items panel shows once any entry is picked.
            if (comboBox.SelectedIndex != -1) dpChooseItems.Visibility = Visibility.Visible;

            // Index 0 means current windows, 1 a saved set, and 2 a new window.
            if (comboBox.SelectedIndex == 0)
            {
                ucWindowTemplate2.Visibility = Visibility.Collapsed;
                btnAdd.Visibility = Visibility.Visible;
                string path = Path.Combine(mainData.mainDirectoryPath, mainData.LSTempFolder);
                // Current windows always come from LSTempFolder.
                loadData = path;
                ucWindowTemplate2.tbBox.Text = "-";
            }
            else if (comboBox.SelectedIndex == 1)
            {
                ucWindowTemplate2.Visibility = Visibility.Visible;
                btnAdd.Visibility = Visibility.Visible;
                string path = Path.Combine(mainData.mainDirectoryPath, mainData.LSFolder, lddata.jobReportSettings.LoadData);
                if (Directory.Exists(path) && !string.IsNullOrWhiteSpace(lddata.jobReportSettings.LoadData))
                {
                    loadData = path;
                }
                else
                {
                    loadData = ChooseFirstSaveFolder();
                }

                if (!string.IsNullOrWhiteSpace(loadData))
                {
                    ucWindowTemplate2.tbBox.Text = new DirectoryInfo(loadData).Name;
                }
                else
                {
                    // No saved set exists, so the combo reverts to current windows.
                    cbCurrentWindowsOrTemplate2.SelectedIndex = 0;
                    ucWindowTemplate2.tbBox.Text = "-";
                }
            }
            else if (comboBox.SelectedIndex == 2)
            {
                // New-window mode needs no source folder, so the Add button and the template box
                // are hidden.
                btnAdd.Visibility = Visibility.Collapsed;
                ucWindowTemplate2.Visibility = Visibility.Collapsed;
                ucWindowTemplate2.tbBox.Text = "-";
            }
            // The list is rebuilt for whichever mode is now selected.
            RefreshListViewWindows();
        }

        private void ucWindowTemplate2_MouseDown(object sender, MouseButtonEventArgs e)
        {
            LoadSaveWindow loadSaveWindow = new LoadSaveWindow(mainData, dictionary);
            loadSaveWindow.Owner = this;
            List<string> files = loadSaveWindow.ShowWindow();
            if (files.Count > 0)
            {
                // The source changes only when a file was picked.
                loadData = Path.GetDirectoryName(files[0]);
                string folderName = Directory.GetParent(files[0]).Name;
                ucWindowTemplate2.tbBox.Text = folderName;
            }

            // Picking a set is saved at once and refreshes the bookmarks for the job.
            lddata.jobReportSettings.CurrentWindows = cbCurrentWindowsOrTemplate2.SelectedIndex == 0;
            lddata.jobReportSettings.LoadData = loadData;
            SaveSettings();

            ClearAllBookmarks();
            RefreshListViewWindows();
            UpdateSpecialBookmarksAndJobProperties(true);
        }

        /// <summary>
        /// Enables the buttons for the chosen mode and shows the chart options when a chart window
        /// is among the selected items.
        /// </summary>
        private void lvWindows_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            spChartSettings.Visibility = Visibility.Collapsed;
            // In saved or current mode both Add and Open work. In new-window mode only Open works,
            // which calls AddNew, and splitting is fixed at 1.
            if (cbCurrentWindowsOrTemplate2.SelectedIndex < 2)
            {
                btnAdd.IsEnabled = true;
                btnOpen.IsEnabled = true;
                cbSplitChart.IsEnabled = true;
            }
            else
            {
                btnAdd.IsEnabled = false;
                btnOpen.IsEnabled = true;
                cbSplitChart.SelectedIndex = 0;
                cbSplitChart.IsEnabled = false;
            }

            // Chart settings show when any selected item is a chart window.
            foreach (SaveDetails save in lvWindows.SelectedItems)
            {
                if (save.ProgramCode == "chv")
                {
                    spChartSettings.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Rebuilds lvWindows for the combo's mode and then disables Add and Open until an item is
        /// selected.
        /// </summary>
        private void RefreshListViewWindows()
        {
            lvWindows.Items.Clear();
            if (cbCurrentWindowsOrTemplate2.SelectedIndex < 2)
            {
                if (!string.IsNullOrWhiteSpace(loadData))
                {
                    // Id is the 1-based position in id order. ProgramCode is the first three
                    // letters of the file name.
                    string[] files = Serialization.GetFilesOrderById(loadData);
                    // i counts every file in the ordered list, so when non-window files are
                    // skipped the shown Ids skip numbers too.
                    for (int i = 0; i < files.Length; i++)
                    {
                        string filename = Path.GetFileName(files[i]);
                        if (filename.StartsWith("chv") || filename.StartsWith("dgv") || filename.StartsWith("dtv") || filename.StartsWith("elv") || filename.StartsWith("bhc") || filename.StartsWith("psc"))
                        {
                            LDData savedData = Serialization.DeserializeObject<LDData>(files[i]);
                            string title = savedData.WindowTitle;
                            string programName = ResolveProgramName(filename);
                            string program = programName;
                            if (title != programName)
                            {
                                program = programName + " (" + title + ")";
                            }
                            // Filepath is what OpenOrAdd later runs; ProgramCode drives the chart
                            // settings panel.
                            lvWindows.Items.Add(new SaveDetails() { Id = i + 1, Title = title, Program = program, Filepath = files[i], ProgramCode = GetProgramCode(filename) });
                        }
                    }
                }
                // Saved windows allow multi-select for batch adding.
                lvWindows.SelectionMode = SelectionMode.Extended;
            }
            else
            {
                // The order of these entries is the selectedWindow index that AddNew switches on.
                // Reordering them changes which program runs.
                lvWindows.Items.Add(new SaveDetails() { Id = 1, Title = dictionary.Translate("New"), Program = dictionary.Translate("DMSButtonDigitalDisplayView"), ProgramCode = "dgv" });
                lvWindows.Items.Add(new SaveDetails() { Id = 2, Title = dictionary.Translate("New"), Program = dictionary.Translate("DMSButtonChartView"), ProgramCode = "chv" });
                lvWindows.Items.Add(new SaveDetails() { Id = 3, Title = dictionary.Translate("New"), Program = dictionary.Translate("DMSButtonDataTableView"), ProgramCode = "dtv" });
                lvWindows.Items.Add(new SaveDetails() { Id = 4, Title = dictionary.Translate("New"), Program = dictionary.Translate("DMSButtonEventLogger"), ProgramCode = "elv" });
                lvWindows.Items.Add(new SaveDetails() { Id = 5, Title = dictionary.Translate("New"), Program = dictionary.Translate("DMSButtonWellboreView"), ProgramCode = "bhc" });
                lvWindows.Items.Add(new SaveDetails() { Id = 6, Title = dictionary.Translate("New"), Program = dictionary.Translate("DMSButtonPumpingSchedule"), ProgramCode = "psc" });
                // New windows allow one at a time, matching AddNew's single selectedWindow.
                lvWindows.SelectionMode = SelectionMode.Single;
            }
            btnAdd.IsEnabled = false;
            btnOpen.IsEnabled = false;
        }

        /// <summary>
        /// Maps a file prefix to its translated program name; any other prefix gives "-".
        /// </summary>
        private string ResolveProgramName(string filename)
        {
            if (filename.StartsWith("chv")) return dictionary.Translate("DMSButtonChartView");
            else if (filename.StartsWith("dgv")) return dictionary.Translate("DMSButtonDigitalDisplayView");
            else if (filename.StartsWith("dtv")) return dictionary.Translate("DMSButtonDataTableView");
            else if (filename.StartsWith("elv")) return dictionary.Translate("DMSButtonEventLogger");
            else if (filename.StartsWith("bhc")) return dictionary.Translate("DMSButtonWellboreView");
            else if (filename.StartsWith("psc")) return dictionary.Translate("DMSButtonPumpingSchedule");
            else return "-";
        }

        /// <summary>
        /// For example, "chv3.cfg" gives "chv".
        /// </summary>
        private string GetProgramCode(string filename)
        {
            // Names of three characters or fewer get "-".
            if (filename.Length > 3) return filename.Remove(3);
            else return "-";
        }

        /// <summary>
        /// Fills the bookmarks of the report copy for the extended flow on a background thread.
        /// </summary>
        private void JobReportReplaceBookmarks()
        {
            wordDok = new WordDok();
            string error = "";
            // The copied report is opened once here to fill its bookmarks, then saved but left
            // open in wordDok for later additions.
            if (wordDok.OpenFile(curentReportFilepath, true, ref error))
            {
                Execute = new Thread(new ThreadStart(() =>
                {
                    int cnt = 0;
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        spProgress.Background = Brushes.White;
                        tcMainTab.IsEnabled = false;
                        pbProgress.Maximum = 100.0;
                        pbProgress.Value = 1.0;
                        spProgress.Visibility = Visibility.Visible;
                        btnAbort.Visibility = Visibility.Visible;
                        lblProgress.Content = dictionary.Translate("ReadingATemplateFile");
                    }));

                    // Sorted bookmark order is used, as in the quick report.
                    List<string> bookmarkList = wordDok.GetBookmarkNamesListSorted();
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        pbProgress.Maximum = bookmarkList.Count + 1;
                    }));

                    for (int i = 0; i < bookmarkList.Count; i++)
                    {
                        string text = "";
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            lblProgress.Content = dictionary.Translate("Bookmark") + " '" + bookmarkList[i] + "'";
                            pbProgress.Value = cnt;
                            text = GetStringFromBookmarkField(bookmarkList[i]);
                        }));
                        wordDok.ReplaceBookmarkWithText(bookmarkList[i], text);
                        cnt++;
                        Thread.Sleep(50);
                    }

                    // The document is saved but left open, so OpenOrAdd and AddNew keep adding to
                    // it without reopening.
                    wordDok.SaveFile();
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        pbProgress.Value++;
                    }));
                    Thread.Sleep(100);
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        tcMainTab.IsEnabled = true;
                        pbProgress.Maximum = 100.0;
                        pbProgress.Value = 100.0;
                        spProgress.Visibility = Visibility.Collapsed;
                        // Tab 2 is where windows are added to the report.
                        tcMainTab.SelectedIndex = 2;
                        Activate();
                        // Toggling Topmost brings the window forward without keeping it on top.
                        Topmost = true;
                        Topmost = false;
                    }));
                }));
                Execute.IsBackground = true;
                Execute.Start();
            }
            else
            {
                // On failure the error is shown and the progress panel is never opened.
                MessageBox.Show(error, dictionary.Translate("Error"));
            }
        }

        /// <summary>
        /// Index 0 or 1 opens the selected saved windows; index 2 starts a new window.
        /// </summary>
        private void btnOpen_Click(object sender, RoutedEventArgs e)
        {
            if (cbCurrentWindowsOrTemplate2.SelectedIndex < 2) OpenOrAdd(false);
            else AddNew();
        }

        /// <summary>
        /// Add passes quick true, so viewers run with AP_QUICK_JOBREPORT.
        /// </summary>
        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            OpenOrAdd(true);
        }

        /// <summary>
        /// With quick true (Add), viewers get AP_QUICK_JOBREPORT; with false (Open), they are
        /// opened normally.
        /// </summary>
        private void OpenOrAdd(bool quick)
        {
            if (!ejrlicStatus.valid)
            {
                MessageBox.Show(dictionary.Translate("NotAvailableInDemoMode!"), dictionary.Translate("DemoMode"));
                return;
            }

            // The report path is recomputed from the current job and template.
            curentReportFilepath = GetReportFilepath(dbList[selectedDbIndex].jobList[selectedJobIndex], lddata.jobReportSettings.TemplateFilePath);
            List<SaveDetails> saves = new List<SaveDetails>();
            // Selected items are collected in list order, not in the order they were clicked.
            for (int i = 0; i < lvWindows.Items.Count; i++)
            {
                if (lvWindows.SelectedItems.Contains(lvWindows.Items[i]))
                {
                    SaveDetails save = lvWindows.Items[i] as SaveDetails;
                    saves.Add(save);
                }
            }
            // Control values are read here on the UI thread, before the worker starts.
            bool rotate = cbRotate.IsChecked.Value;
            // Rotation and scale are read on the UI thread before the worker starts.
            double scale = (double)cbScale.SelectedItem;

            Execute = new Thread(new ThreadStart(() =>
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    spProgress.Background = Brushes.White;
                    tcMainTab.IsEnabled = false;
                    // The bar maximum allows two steps per window plus one.
                    pbProgress.Maximum = saves.Count * 2 + 1;
                    pbProgress.Value = 1.0;
                    spProgress.Visibility = Visibility.Visible;
                    btnAbort.Visibility = Visibility.Visible;
                }));

                foreach (SaveDetails selSave in saves)
                {
                    // The report document is reopened only if it was closed, for example after
                    // Abort.
                    if (wordDok == null)
                    {
                        wordDok = new WordDok();
                        string error = "";
                        // If the report cannot be opened, the remaining windows are skipped.
                        if (!wordDok.OpenFile(curentReportFilepath, false, ref error))
                        {
                            MessageBox.Show(error, dictionary.Translate("Error"));
                            break;
                        }
                    }
                    List<string> bookmarkList = wordDok.GetBookmarkNamesListSorted();

                    // Windows are added only when a source folder is set.
                    if (!string.IsNullOrWhiteSpace(loadData))
                    {
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            pbProgress.Value++;
                            lblProgress.Content = selSave.Program;
                        }));

                        string file = selSave.Filepath;
                        string filename = Path.GetFileName(file);
                        if (filename.StartsWith("chv") || filename.StartsWith("dgv") || filename.StartsWith("dtv") || filename.StartsWith("elv") || filename.StartsWith("bhc") || filename.StartsWith("psc"))
                        {
                            LDData savedData = Serialization.DeserializeObject<LDData>(file);
                            bool channelFound = false;
                            bool noChannels = true;
                            if (savedData.channelList != null)
                            {
                                if (savedData.channelList.Count > 0)
                                {
                                    noChannels = false;
                                    JobType job = dbList[selectedDbIndex].jobList[selectedJobIndex];
                                    foreach (ChannelViewType channel in savedData.channelList)
                                    {
                                        // Units and channels are loaded once for the job and
                                        // cached on it.
                                        if (job.unitList.Count == 0)
                                        {
                                            DB jobDb = new DB(DB.GetConnectionString(dbList[selectedDbIndex].ip, mainData), mainData);
                                            job.unitList = jobDb.ReadUnitList(job.identifier, dictionary);
                                            foreach (UnitType unit in job.unitList) unit.channelList = jobDb.ReadChannelList(job.identifier, unit.connection, dictionary);
                                        }
                                        // The first matching channel is enough to add the window.
                                        if (DB.CheckIfChannelExistInChoosenJob(channel, job))
                                        {
                                            channelFound = true;
                                            break;
                                        }
                                    }
                                }
                            }
                            // Event logger and pumping schedule windows without channels are still
                            // added, and other programs need a matching channel.
                            if (filename.StartsWith("elv") && noChannels)
                            {
                                channelFound = true;
                            }
                            if (filename.StartsWith("psc") && noChannels)
                            {
                                channelFound = true;
                            }

                            if (channelFound)
                            {
                                viewerExited = false;
                                string outputFileName = Path.GetFileNameWithoutExtension(file);
                                string outputFilepath_png = Path.Combine(lddata.jobReportSettings.CurrentReportDirectoryPath, outputFileName + ".png");
                                string outputFilepath_cfg = Path.Combine(lddata.jobReportSettings.CurrentReportDirectoryPath, outputFileName + ".cfg");
                                // Rotation and scale from the UI apply to chart pictures.
                                OpenProgramAndAddToReport(file, outputFileName, outputFilepath_png, outputFilepath_cfg, quick, rotate, scale);
                                // Saved after each window, so windows already added stay in the
                                // file if a later one fails.
                                wordDok.SaveFile();
                            }
                            else
                            {
                                this.Dispatcher.Invoke(new Action(() =>
                                {
                                    // The warning is shown for this window, and the loop goes on
                                    // to the next one.
                                    MessageBox.Show(this, dictionary.Translate("CannotFindLoadedChannelsInChosenJob!"), dictionary.Translate("Warning!"));
                                }));
                            }
                        }
                        // The short pause between windows lets the progress label be seen.
                        Thread.Sleep(100);
                    }
                }

                this.Dispatcher.Invoke(new Action(() =>
                {
                    tcMainTab.IsEnabled = true;
                    pbProgress.Maximum = 2.0;
                    pbProgress.Value = 2.0;
                    spProgress.Visibility = Visibility.Collapsed;
                }));
            }));
            Execute.IsBackground = true;
            Execute.Start();
        }

        /// <summary>
        /// Starts one new, empty viewer for the selected list entry and inserts its output into the
        /// report.
        /// </summary>
        private void AddNew()
        {
            if (!ejrlicStatus.valid)
            {
                MessageBox.Show(dictionary.Translate("NotAvailableInDemoMode!"), dictionary.Translate("DemoMode"));
                return;
            }
            // Nothing happens without a selected entry.
            if (lvWindows.SelectedIndex == -1) return;

            // The index 0 to 5 matches the entry order in RefreshListViewWindows.
            int selectedWindow = lvWindows.SelectedIndex;
            SaveDetails selected = lvWindows.SelectedItem as SaveDetails;
            // The translated program name serves as the output file name.
            string filename = selected.Program;
            curentReportFilepath = GetReportFilepath(dbList[selectedDbIndex].jobList[selectedJobIndex], lddata.jobReportSettings.TemplateFilePath);
            bool rotate = cbRotate.IsChecked.Value;
            double scale = (double)cbScale.SelectedItem;

            Execute = new Thread(new ThreadStart(() =>
            {
                // The report is reopened when an earlier step closed it.
                if (wordDok == null)
                {
                    wordDok = new WordDok();
                    string error = "";
                    if (!wordDok.OpenFile(curentReportFilepath, false, ref error))
                    {
                        MessageBox.Show(error, dictionary.Translate("Error"));
                        return;
                    }
                }
                List<string> bookmarkList = wordDok.GetBookmarkNamesListSorted();

                this.Dispatcher.Invoke(new Action(() =>
                {
                    spProgress.Background = Brushes.White;
                    tcMainTab.IsEnabled = false;
                    pbProgress.Maximum = 2.0;
                    pbProgress.Value = 1.0;
                    spProgress.Visibility = Visibility.Visible;
                    btnAbort.Visibility = Visibility.Visible;
                    lblProgress.Content = filename;
                }));

                viewerExited = false;
                string outputFileName = filename;
                string outputFilepath_png = Path.Combine(lddata.jobReportSettings.CurrentReportDirectoryPath, outputFileName + ".png");
                string outputFilepath_cfg = Path.Combine(lddata.jobReportSettings.CurrentReportDirectoryPath, outputFileName + ".cfg");

                // Each viewer starts with no settings file and with quick false, so the user works
                // in a normal window.
                switch (selectedWindow)
                {
                    case 0:
                        // An empty settings file makes the viewer open a fresh window.
                        RunDigitalView("", outputFileName, false);
                        break;
                    case 1:
                        RunChartView("", outputFileName, false);
                        break;
                    case 2:
                        RunDataTableView("", outputFileName, false);
                        break;
                    case 3:
                        RunEventLogger("", outputFileName, false);
                        break;
                    case 4:
                        RunWellboreView("", outputFileName, false);
                        break;
                    case 5:
                        RunPumpingSchedule("", outputFileName, false);
                        break;
                }

                // The worker waits until the viewer exits.
                while (!viewerExited)
                {
                    Thread.Sleep(10);
                }

                this.Dispatcher.Invoke(new Action(() =>
                {
                    pbProgress.Maximum = 2.0;
                    pbProgress.Value = 2.0;
                }));

                // Entries 0, 1 and 4 produce pictures; entries 2, 3 and 5 produce tables from
                // their .cfg output.
                switch (selectedWindow)
                {
                    case 0:
                    case 1:
                    case 4:
                        if (File.Exists(outputFilepath_png))
                        {
                            wordDok.AddPicture(outputFilepath_png, rotate, scale);
                            wordDok.AddSpace(20);
                            // The picture branch saves the document at once; the table branch
                            // leaves saving to btnNext2_Click.
                            wordDok.SaveFile();
                        }
                        break;
                    case 2:
                    case 3:
                    case 5:
                        if (File.Exists(outputFilepath_cfg))
                        {
                            LDData savedData = Serialization.DeserializeObject<LDData>(outputFilepath_cfg);
                            if (savedData != null)
                            {
                                if (savedData.dataGridProperties != null)
                                {
                                    // selectedWindow 2 is the data table view, the only one whose
                                    // id column is dropped.
                                    AddTable(wordDok, savedData.dataGridProperties, selectedWindow == 2);
                                }
                            }
                        }
                        break;
                }

                Thread.Sleep(100);
                this.Dispatcher.Invoke(new Action(() =>
                {
                    tcMainTab.IsEnabled = true;
                    pbProgress.Maximum = 2.0;
                    pbProgress.Value = 2.0;
                    spProgress.Visibility = Visibility.Collapsed;
                }));
            }));
            Execute.IsBackground = true;
            Execute.Start();
        }

        /// <summary>
        /// Finishes the extended report: it confirms, saves settings and hands the closed document
        /// to PrepareReportFiles.
        /// </summary>
        private void btnNext2_Click(object sender, RoutedEventArgs e)
        {
            if (!MyMessageBox.ShowWindow(this, dictionary.Translate("HaveYouCompletedTheReport?"), dictionary.Translate("Close"))) return;

            // Rotation and scale are saved for the next extended report.
            lddata.jobReportSettings.rotate = cbRotate.IsChecked.Value;
            lddata.jobReportSettings.scale = (double)cbScale.SelectedItem;
            SaveSettings();

            // The document is saved and closed so PrepareReportFiles works on the finished file,
            // and it receives null here.
            if (wordDok != null)
            {
                wordDok.SaveFile();
                wordDok.Close();
                wordDok = null;
            }

            DateTime jobStart, jobEnd;
            // The range falls back to default times when the fields cannot be read.
            if (!GetStartAndEndTime(out jobStart, out jobEnd))
            {
                jobStart = default(DateTime);
                jobEnd = default(DateTime);
            }

            // The customer is looked up again from the name field, replacing any customer imported
            // earlier.
            customer = ObtainCustomer();

            PrepareReportFiles prepareReportFiles = new PrepareReportFiles(dictionary, mainData, lddata.jobReportSettings, dbList[selectedDbIndex].jobList[selectedJobIndex], jobStart, jobEnd, dbList[selectedDbIndex].ip, dbList[selectedDbIndex].port, customer, curentReportFilepath, quickReport, loadData, lddata, wordDok);
            prepareReportFiles.Owner = this;
            prepareReportFiles.ShowDialog();
            // The main window closes once the dialog has closed.
            Close();
        }

        /// <summary>
        /// Matches the customer by exact company name from the CUSTOMER_NAME field. An empty name
        /// or no match gives null.
        /// </summary>
        private Customer ObtainCustomer()
        {
            Customers customers = new Customers(mainData);
            string customerName = "";
            foreach (ucPropertyField field in spBookmarks.Children)
            {
                // Only the first CUSTOMER_NAME field is read.
                if (field.PropertyName == SpecialBookmarks.CUSTOMER_NAME)
                {
                    customerName = field.PropertyValue;
                    break;
                }
            }

            if (string.IsNullOrWhiteSpace(customerName)) return null;

            foreach (Customer item in customers.GetCustomerList())
            {
                // Matching uses an exact, case-sensitive comparison of the company name.
                if (item.CompanyName == customerName) return item;
            }
            return null;
        }

        /// <summary>
        /// One row of lvWindows. Filepath is empty for the new-window entries.
        /// </summary>
        private class SaveDetails
        {
            /// <summary>
            /// Id is the entry's display number; for new windows its order matches the AddNew
            /// switch.
            /// </summary>
            public int Id { get; set; }
            public string Program { get; set; }
            /// <summary>
            /// The three-letter file prefix, used to show chart settings.
            /// </summary>
            public string ProgramCode { get; set; }
            public string Title { get; set; }
            public string Filepath { get; set; }
        }
    }
}
