/*
 * Runs a WPF window that either exports channel data from a job database or imports a delimited
 * text or LAS file as a new job. The mode comes from a command-line prefix read in the
 * constructor, which only parses arguments into fields. Window_Loaded then loads the config and
 * checks the license. In export mode it walks the user through choosing a server, a job and
 * channels; in import mode it fills the line-index combo boxes and opens the file browser. Export
 * state lives in dbl, with currentDbIndex and currentJobIndex pointing at the chosen job, and in
 * ldData.channelList, which RefreshChannelList mirrors into the job's isSelected flags and
 * CountRecords turns into record totals. Import flows from BrowseFile, which guesses separators
 * and a date-time format, into RefreshPreview, which builds channel names and parses the file on a
 * background thread into dtParsed and dtFailures.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Threading;

namespace Imex
{
    /// <summary>
    /// Logika interakcji dla klasy MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Set to the new window as the last step of the constructor. btnEdit_Click and
        /// btnCreateNew_Click read the config folders through it.
        /// </summary>
        public static MainWindow Instance;
        /// <summary>
        /// Built from the application's resource dictionary. SetLanguage later swaps
        /// Application.Current.Resources for the dictionary of the configured language, and every
        /// user-visible string goes through Translate or ExcludeTranslation.
        /// </summary>
        public dct.LngDictionary dictionary = new dct.LngDictionary(Application.Current.Resources);
        /// <summary>
        /// Replaced in Window_Loaded by the data loaded from the config path. Until then it holds
        /// defaults, so paths and SQL credentials read from it are only meaningful after
        /// Window_Loaded has run.
        /// </summary>
        public dmslib.MainData mainData = new dmslib.MainData();
        private string dmsConfigFilepath = "";
        private string licensePath = "";
        
        /// <summary>
        /// Databases known to the export side. currentDbIndex selects an entry here and
        /// currentJobIndex selects a job in that entry's jobList. Several dialogs receive this list
        /// and return a replacement, which is assigned back.
        /// </summary>
        private List<dmslib.DatabaseType> dbl = new List<dmslib.DatabaseType>();
        public const string FULL = "Full";
        /// <summary>
        /// Per-table record ranges for the selected job. They are re-read after every change of job
        /// or filter, and CountRecords picks the table with the most records from them.
        /// </summary>
        private List<dmslib.DataTableInfoType> dataTableInfos;

        /// <summary>
        /// Taken from the loaded or default export settings. When exporting without a destination
        /// path, it is replaced by the options chosen in the save dialog.
        /// </summary>
        dmslib.DataExportOptionsType dataExportOptions;

        private string channelListFilepath;
        /// <summary>
        /// Channels for the import preview. When built by the helpers below, the first entry stands
        /// for the date-time column, so value counts are compared with Count minus one and
        /// btnImport_Click leaves it out.
        /// </summary>
        private List<dmslib.ChannelListType> channelNamesAndUnits;

        /// <summary>
        /// Code that indexes dbl with this runs only after Window_Loaded or ReadDatabase has set
        /// both indexes.
        /// </summary>
        private int currentDbIndex = -1; // wskaznik bazy z ktorej wybrano channel do eksportu danych
        /// <summary>
        /// Index into dbl[currentDbIndex].jobList, or -1 when no job was found or chosen.
        /// Window_Loaded closes the window if it is still -1 after the selection steps.
        /// </summary>
        private int currentJobIndex = -1;

        /// <summary>
        /// Taken from the command line. It is handed to the server list lookup and to the channel
        /// selection dialog.
        /// </summary>
        public string primaryServer = "";
        public string secondaryServer = "";

        /// <summary>
        /// When set from the command line, export goes straight to this path with default options,
        /// and the window closes after a successful export.
        /// </summary>
        public string jobReportDestinationTextFilepath = "";
        /// <summary>
        /// When non-empty, Window_Closing serializes ldData to this path, so the chosen channels
        /// and export options can be reused.
        /// </summary>
        private string jobReportDestinationSettingsFilepath = "";
        /// <summary>
        /// A serialized LDData file named on the command line. When present, export skips the
        /// channel-source dialog and merges this file's channels and settings instead.
        /// </summary>
        private string currentSettingsFilepath = "";
        /// <summary>
        /// Holds "ip;identifier" from the command line. It is cleared whenever the split does not
        /// give exactly two parts or the job cannot be found, which brings back the database
        /// selection dialog.
        /// </summary>
        private string selectedJob = "";
        /// <summary>
        /// Defaults to export. Any other value passed with the option prefix puts the window in
        /// import mode.
        /// </summary>
        private string imexOption = dmslib.Constants.EXPORT;
        /// <summary>
        /// Filled in Window_Loaded from the machine name, the primary and secondary servers,
        /// serverIpList and the SQL server name.
        /// </summary>
        private List<dmslib.ServerIpAndPortType> serverList = new List<dmslib.ServerIpAndPortType>();
        /// <summary>
        /// Addresses from connected-server arguments, each kept once.
        /// </summary>
        private List<string> serverIpList = new List<string>();
        /// <summary>
        /// Connection string for the chosen database. ReadDatabase sets it, or Window_Loaded builds
        /// it from the first channel's server. It is used to read table info and is handed to the
        /// channel-list editor.
        /// </summary>
        private string connectionParameters = "";
        /// <summary>
        /// Export data filter. Window_Loaded replaces it with the filter from the export settings,
        /// and CountRecords reads its sample divider and date-time flag.
        /// </summary>
        private dmslib.ExportDataFilterType filter = new dmslib.ExportDataFilterType(true);
        private System.Globalization.CultureInfo provider = System.Globalization.CultureInfo.InvariantCulture;
        /// <summary>
        /// Active import separators, in order semicolon, tab, comma and space; each is null when
        /// its check box is cleared. BrowseFile and RefreshPreview recompute them from the check
        /// boxes, and btnImport_Click passes them on.
        /// </summary>
        private string splitchar1 = null;
        private string splitchar2 = null;
        private string splitchar3 = null;
        private string splitchar4 = null;
        /// <summary>
        /// Number of AddFailureLine calls since RefreshPreview last reset it. A non-zero value
        /// after parsing disables the Import button.
        /// </summary>
        int errorLineCnt = 0;
        private DataTable dtParsed = new DataTable(); // data, ktore beda wstawiane do bazy do tabeli data
        /// <summary>
        /// Rebuilt by each RefreshPreview with three columns: line number, failure text and the
        /// offending line.
        /// </summary>
        private DataTable dtFailures = new DataTable(); // miejsca w pliku wejsciowym, ktore nie zostaly poprawnie odczytane
        /// <summary>
        /// In export mode its channelList is the export selection, kept in job order by
        /// ChannelListFromSelection. Its imexExportOptions carry the filter and data options that
        /// are saved on closing.
        /// </summary>
        private dmslib.LDData ldData = new dmslib.LDData(); // channel-list, lista kanalow, ktore beda zapisane i uzyte do exportu danych (generowanie plikow z danymi)

        /// <summary>
        /// One parsed data line in RefreshPreview's three-line window: the raw text, its resolved
        /// timestamp, and the text left after the date-time was taken off.
        /// </summary>
        private class dataStruct
        {
            public string line = null;
            public DateTime datetime = new DateTime();
            public string data = null;
        }
        /// <summary>
        /// Follows the check box through its Checked and Unchecked handlers. The selection dialog
        /// can also change it by reference.
        /// </summary>
        private bool exportModifiedData = false;
        /// <summary>
        /// Set only when the chosen import file has a .las extension.
        /// GetChannelNamesAndUnitsFromLAS reads from it.
        /// </summary>
        private dmslib.LASFile lasFile = null;
        /// <summary>
        /// Filled by Checker.Access in Window_Loaded. Its valid flag gates both Import and Export,
        /// and its two warning flags colour the expiry banner.
        /// </summary>
        private dmslib.Checker.Statuses licStatus = new dmslib.Checker.Statuses();

        /// <summary>
        /// Reads each command-line argument by prefix into fields; the only visible effect is the
        /// window size picked from the mode. The tests form an else-if chain, so an argument is
        /// handled by the first prefix it starts with. An argument that is exactly a prefix, with
        /// nothing after it, is ignored.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();

            if (Environment.GetCommandLineArgs() != null)
            {
                if (Environment.GetCommandLineArgs().Length != 0)
                {
                    foreach (string commandLineArg in Environment.GetCommandLineArgs())
                    {

                        // Config and current-settings paths are kept only when the file exists.
                        // Window_Loaded closes the window if no config path survived.
                        if (commandLineArg.StartsWith(dmslib.Constants.DMSCONFIG))
                        {
                            if (commandLineArg.Length > dmslib.Constants.DMSCONFIG.Length)
                            {
                                string temp = commandLineArg.Remove(0, dmslib.Constants.DMSCONFIG.Length);
                                if (File.Exists(temp))
                                {
                                    dmsConfigFilepath = temp;
                                }
                            }
                        }
                        else if (commandLineArg.StartsWith(dmslib.Constants.IMEXOPTION))
                        {
                            if (commandLineArg.Length > dmslib.Constants.IMEXOPTION.Length)
                            {
                                imexOption = commandLineArg.Remove(0, dmslib.Constants.IMEXOPTION.Length);
                                // Export gets the narrower 650-wide layout; every other mode value
                                // gets the 1000 by 700 import layout.
                                if (imexOption == dmslib.Constants.EXPORT)
                                {
                                    this.Height = 670; MinHeight = 650;
                                    this.Width = 650; MinWidth = 650;
                                }
                                else
                                {
                                    this.Height = 700; MinHeight = 700;
                                    this.Width = 1000; MinWidth = 1000;
                                }
                            }
                        }
                        else if (commandLineArg.StartsWith(dmslib.Constants.PRIMARYSERVER))
                        {
                            if (commandLineArg.Length > dmslib.Constants.PRIMARYSERVER.Length)
                            {
                                try
                                {
                                    string temp = commandLineArg.Remove(0, dmslib.Constants.PRIMARYSERVER.Length);
                                    primaryServer = temp;
                                }
                                catch
                                {
                                }
                            }
                        }
                        else if (commandLineArg.StartsWith(dmslib.Constants.SECONDARYSERVER))
                        {
                            if (commandLineArg.Length > dmslib.Constants.SECONDARYSERVER.Length)
                            {
                                try
                                {
                                    string temp = commandLineArg.Remove(0, dmslib.Constants.SECONDARYSERVER.Length);
                                    secondaryServer = temp;
                                }
                                catch
                                {
                                }
                            }
                        }
                        else if (commandLineArg.StartsWith(dmslib.Constants.CURRENTSETTINGS))//aktualne ustawienia
                        {
                            if (commandLineArg.Length > dmslib.Constants.CURRENTSETTINGS.Length)
                            {
                                string temp = commandLineArg.Remove(0, dmslib.Constants.CURRENTSETTINGS.Length);
                                if (File.Exists(temp))
                                {
                                    currentSettingsFilepath = temp;
                                }
                            }
                        }
                        else if (commandLineArg.StartsWith(dmslib.Constants.DESTINATION_TEXTFILE))
                        {
                            if (commandLineArg.Length > dmslib.Constants.DESTINATION_TEXTFILE.Length)
                            {
                                string temp = commandLineArg.Remove(0, dmslib.Constants.DESTINATION_TEXTFILE.Length);
                                jobReportDestinationTextFilepath = temp;
                            }
                        }
                        else if (commandLineArg.StartsWith(dmslib.Constants.DESTINATION_SETTINGSFILE))
                        {
                            if (commandLineArg.Length > dmslib.Constants.DESTINATION_SETTINGSFILE.Length)
                            {
                                string temp = commandLineArg.Remove(0, dmslib.Constants.DESTINATION_SETTINGSFILE.Length);
                                jobReportDestinationSettingsFilepath = temp;
                            }
                        }
                        else if (commandLineArg.StartsWith(dmslib.Constants.CONNECTEDSERVER))
                        {
                            if (commandLineArg.Length > dmslib.Constants.CONNECTEDSERVER.Length)
                            {
                                string temp = commandLineArg.Remove(0, dmslib.Constants.CONNECTEDSERVER.Length);
                                // Duplicate server addresses are dropped, so each is passed to the
                                // server lookup once.
                                if (serverIpList.FindIndex(x => x == temp) == -1)
                                    serverIpList.Add(temp);
                            }
                        }
                        else if (commandLineArg.StartsWith(dmslib.Constants.SELECTEDJOB))
                        {
                            if (commandLineArg.Length > dmslib.Constants.SELECTEDJOB.Length)
                            {
                                selectedJob = commandLineArg.Remove(0, dmslib.Constants.SELECTEDJOB.Length);
                            }
                        }
                    }
                }
            }
            // Published only after all arguments are parsed, so anything reading Instance sees the
            // parsed fields.
            Instance = this;
        }

        /// <summary>
        /// Does the start-up work that needs the config: loads it, applies the language, checks the
        /// license, runs the export or import set-up, then starts listening on the named pipe.
        /// Several steps close the window and return early: no config, a cancelled channel-source
        /// dialog, an empty load selection, no job chosen, or none of the loaded channels found in
        /// the job.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Without a config file there are no paths or SQL credentials, so the window closes at
            // once.
            if (!string.IsNullOrEmpty(dmsConfigFilepath))
            {
                dmslib.SaveLoadMainData saveLoadMainData = new dmslib.SaveLoadMainData();
                mainData = saveLoadMainData.Load(dmsConfigFilepath);

                dmslib.MyLog.Write(mainData, "Pragram start. Mode: " + imexOption);
                SetLanguage(mainData.language);
                // The license file sits in the config folder under the main directory.
                licensePath = Path.Combine(mainData.mainDirectoryPath, mainData.configFolder, mainData.licenseFilename);
            }
            else
            {
                this.Close();
                return;
            }

            serverList = dmslib.DB.GetServerList(Environment.MachineName, primaryServer, secondaryServer, serverIpList, mainData.SQLServerName);

            // The license is checked for the feature matching the mode; the initial value is
            // overwritten in both branches.
            dmslib.Checker.Options option = dmslib.Checker.Options.ImexExport;
            if (imexOption == dmslib.Constants.EXPORT)
                option = dmslib.Checker.Options.ImexExport;
            else
                option = dmslib.Checker.Options.ImexImport;
            bool result = false;
            result = dmslib.Checker.Access(mainData, licensePath, option, ref licStatus);
            if (result)
            {
                // warning2 shows the expiry date in red and warning1 in orange. With no warning
                // the banner is hidden.
                if (licStatus.warning1 || licStatus.warning2)
                {
                    if (licStatus.warning2)
                        lblDemo.Foreground = Brushes.Red;
                    else
                        lblDemo.Foreground = Brushes.Orange;
                    lblDemo.Content = dictionary.Translate("LicenseExpirationDate") + ": " + licStatus.expDate.ToShortDateString();
                    gdDemo.Visibility = Visibility.Visible;
                }
                else
                {
                    gdDemo.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                // A failed check leaves the program running in demo mode. licStatus.valid later
                // blocks Import and Export.
                lblDemo.Foreground = Brushes.Red;
                lblDemo.Content = dictionary.Translate("DemoMode");
                gdDemo.Visibility = Visibility.Visible;
            }

            if (imexOption == dmslib.Constants.EXPORT)
            {
                dmslib.LDData ldDataFromFile = null;
                List<string> filepathList = null;
                tcMainTab.SelectedIndex = 0;
                this.Title = dictionary.Translate("WindowTitleExport");

                #region selectedJob
                // A preselected job arrives as "ip;identifier", for example "srv;J42" gives ip
                // "srv" and identifier "J42". That database becomes the only entry in dbl, and its
                // job list is read directly.
                if (!string.IsNullOrEmpty(selectedJob))
                {
                    string ip = "";
                    string identifier = "";
                    char[] delimiterChars = ";".ToArray();
                    string[] ipAndIdentifier = selectedJob.Split(delimiterChars);
                    if (ipAndIdentifier.Length == 2)
                    {
                        ip = ipAndIdentifier[0];
                        identifier = ipAndIdentifier[1];
                        string connectionParameters = dmslib.DB.CreateConnectionString(ip, mainData.SQLServerName, mainData.SQLAdminName, mainData.SQLAdminPassword);
                        // port holds the SQL server name here. btnExport_Click builds its
                        // connection string from ip and port.
                        dmslib.DatabaseType d = new dmslib.DatabaseType
                        {
                            ip = ip,
                            port = mainData.SQLServerName,
                        };
                        dbl.Add(d);

                        dmslib.DB db = new dmslib.DB(connectionParameters, mainData);
                        currentDbIndex = 0;

                        dbl[currentDbIndex].jobList = db.ReadJobList();

                        currentJobIndex = -1;
                        // If the job list is empty or lacks the identifier, the database index is
                        // reset and selectedJob cleared. The database dialog further down then
                        // runs as if no job had been given.
                        if (dbl[currentDbIndex].jobList.Count > 0)
                            currentJobIndex = dbl[currentDbIndex].jobList.FindIndex(x => x.identifier == identifier);
                        if (currentJobIndex == -1)
                        {
                            currentDbIndex = -1;
                            selectedJob = "";
                        }
                        else
                        {
                            ucJobName.tbBox.Text = dbl[currentDbIndex].jobList[currentJobIndex].name;
                        }
                    }
                    else
                        selectedJob = "";
                }
                #endregion selectedJob

                dmslib.ChooseChannels.Option chooseChannelsOption = dmslib.ChooseChannels.Option.New;
                #region currentSettingsFilepath
                // Without a settings file the user chooses where channels come from: New opens the
                // selection dialog, LoadSettings merges channels from saved files, and Cancel
                // closes the window. isAnyLS tells the dialog whether any saved-settings folder
                // exists under the main directory.
                if (String.IsNullOrEmpty(currentSettingsFilepath))
                {
                    dmslib.ChooseChannels chooseChannels = new dmslib.ChooseChannels(dictionary);
                    chooseChannels.Owner = this;
                    string loadPath = Path.Combine(mainData.mainDirectoryPath, mainData.LSFolder);
                    bool isAnyLS = false;
                    if (Directory.Exists(loadPath))
                        if (Directory.GetDirectories(loadPath).Length != 0)
                            isAnyLS = true;
                    chooseChannelsOption = chooseChannels.ShowWindow(true, isAnyLS, false, false);
                    if (chooseChannelsOption == dmslib.ChooseChannels.Option.Cancel)
                    {
                        this.Close();
                        return;
                    }
                    else if (chooseChannelsOption == dmslib.ChooseChannels.Option.New)
                    {
                        // ReadDatabase picks the database, job and channels. filepathList stays
                        // null on this path, so the database dialog below is skipped.
                        ReadDatabase();
                        if (currentDbIndex != -1 && currentJobIndex != -1)
                        {
                            // A chosen job with no selected channels leaves nothing to export.
                            if (ldData.channelList.Count == 0)
                            {
                                this.Close();
                                return;
                            }
                        }
                    }
                    else if (chooseChannelsOption == dmslib.ChooseChannels.Option.LoadSettings)
                    {
                        dmslib.LoadSaveWindow loadSaveWindow = new dmslib.LoadSaveWindow(mainData, dictionary);
                        loadSaveWindow.Owner = this;
                        filepathList = loadSaveWindow.ShowWindow();
                        // An empty selection from the load dialog closes the window. Otherwise the
                        // channels of all chosen files are combined.
                        if (filepathList.Count == 0)
                        {
                            this.Close();
                            return;
                        }
                        else
                        {
                            ldData.channelList = dmslib.WindowTemplates.GetAllChannels(filepathList);
                        }
                    }
                }
                #endregion currentSettingsFilepath
                else
                {
                    // A channel from the settings file is appended only when no channel with the
                    // same unit name and channel name is already in ldData, so each pair appears
                    // once.
                    filepathList = new List<string>();
                    filepathList.Add(currentSettingsFilepath);
                    ldDataFromFile = dmslib.Serialization.DeserializeObject<dmslib.LDData>(currentSettingsFilepath);
                    foreach (dmslib.ChannelViewType cw1 in ldDataFromFile.channelList)
                    {
                        bool isExist = false;
                        foreach (dmslib.ChannelViewType cw2 in ldData.channelList)
                        {
                            if (cw2.unitName == cw1.unitName && cw2.channelName == cw1.channelName)
                            {
                                isExist = true;
                                break;
                            }
                        }
                        if (!isExist)
                            ldData.channelList.Add(cw1);
                    }
                }
               

                // Channels that came from files still need a database and job unless a preselected
                // job was found. The dialog is centred on this window and returns the updated list
                // and both indexes.
                if (filepathList != null)
                {
                    #region 2
                    if (String.IsNullOrEmpty(selectedJob))
                    {
                        double x = this.Left + (this.ActualWidth / 2.0);
                        double y = this.Top+ (this.ActualHeight / 2.0);
                        dmslib.ReadDatabases f7 = new dmslib.ReadDatabases(dbl, serverList, mainData, dictionary, x, y);
                        dbl = f7.ShowWindow(this, ref currentDbIndex, ref currentJobIndex);
                    }
                    #endregion 2
                }

                if (currentDbIndex != -1 && currentJobIndex != -1)
                {
                    List<dmslib.ChannelViewType> channelList = ldData.channelList;
                    int oryginalCount = channelList.Count;
                    // The loaded channels carry the server and job they were saved from. They are
                    // re-pointed at the chosen server and job before being matched against it.
                    dmslib.DB.RenameServerAndJobIdInChannelList(channelList, dbl[currentDbIndex].ip, mainData.SQLServerName, dbl[currentDbIndex].jobList[currentJobIndex].identifier);

                    // dbl is rebuilt from the channel list. The channel count afterwards is
                    // compared with the original to tell whether none, some or all loaded channels
                    // were found in the job.
                    dbl = dmslib.DB.ReadDatabases(channelList, mainData, null, dictionary, ref currentDbIndex, ref currentJobIndex);
                    if (channelList.Count == 0)
                    {
                        System.Windows.MessageBox.Show(dictionary.Translate("CannotFindLoadedChannelsInChosenJob!"), dictionary.Translate("Warning!"));
                        this.Close();
                        return;
                    }
                    else if (channelList.Count != oryginalCount)
                    {
                        System.Windows.MessageBox.Show(dictionary.Translate("CannotFindSomeLoadedChannelsInChosenJob!"), dictionary.Translate("Warning!"));
                    }
                    // Order indexes are renumbered from zero, and each channel's id is updated
                    // against the rebuilt dbl.
                    for (int i = 0; i < ldData.channelList.Count; i++)
                    {
                        ldData.channelList[i].orderIndex = i;
                        dmslib.SelectingChannels.ChangeIdInChannel(ldData.channelList[i], i, dbl);
                    }
                    dmslib.DB.RenameChannelAcordingLanguage(channelList, dbl, mainData, dictionary);
                    // The connection uses the server of the first channel. The list is non-empty
                    // here, because an empty list closed the window above.
                    connectionParameters = dmslib.DB.GetConnectionString(ldData.channelList[0].serverIp, mainData);

                    dmslib.DB db = new dmslib.DB(connectionParameters, mainData);
                    ucJobName.tbBox.Text = dbl[currentDbIndex].jobList[currentJobIndex].name;
                    cbExportModifiedData.IsChecked = exportModifiedData;
                    dataTableInfos = db.ReadTablesInfo(dbl[currentDbIndex].jobList[currentJobIndex], dictionary);
                    RefreshChannelList();
                    CountRecords(dataTableInfos); // na podstawie il.rekordow i wybranych kanalow
                }
                else
                {
                    this.Close();
                    return;
                }

                // Export options come from the settings file when it had any, otherwise fresh
                // defaults are used. A missing filter is replaced by a default one.
                bool isImexExportSettingsReadFromFile = false;
                if (ldDataFromFile == null || ldDataFromFile.imexExportOptions == null)
                    ldData.imexExportOptions = new dmslib.ImexExportSettingsType();
                else
                {
                    ldData.imexExportOptions = ldDataFromFile.imexExportOptions;
                    isImexExportSettingsReadFromFile = true;
                }
                    
                if (ldData.imexExportOptions.exportDataFilter == null)
                    ldData.imexExportOptions.exportDataFilter = new dmslib.ExportDataFilterType(true);

                dataExportOptions = ldData.imexExportOptions.dataExportOptions;
                filter = ldData.imexExportOptions.exportDataFilter;
                filter.dateTimeEnabled = false; // nie bedzie mozliwosci exportu dancyh mimo, ze w pliku jest zapisane że dateTimeEnabled = true

                // Table info above was read without a filter. With options from a file, the filter
                // may narrow the ranges, so they are read and counted again.
                if (isImexExportSettingsReadFromFile)
                {
                    dmslib.DB db = new dmslib.DB(connectionParameters, mainData);
                    dataTableInfos = db.ReadTablesInfo(dbl[currentDbIndex].jobList[currentJobIndex], filter, dictionary);
                    CountRecords(dataTableInfos);
                }
                
            }
            else
            {
                tcMainTab.SelectedIndex = 1;
                this.Title = dictionary.Translate("WindowTitleImport");

                for(int i = 1; i < 100; i++)
                {
                    cbChannelNamesIndex.Items.Add(i);
                    cbChannelUnitsIndex.Items.Add(i);
                    cbDataStartIndex.Items.Add(i);
                }
                cbChannelNamesIndex.SelectedIndex = 0;
                cbChannelUnitsIndex.SelectedIndex = 1;
                cbDataStartIndex.SelectedIndex = 2;
            }
            // Listens on the IMEX pipe with up to 20 server instances. Received messages and log
            // lines go to the handlers below.
            NamedPipe_StartListen(dmslib.Constants.IMEX, 20);

            if (imexOption == dmslib.Constants.EXPORT)
            {
               
            }
            else
            {
                // Import starts by asking for the file to read.
                BrowseFile();
            }
        }

        /// <summary>
        /// Saves ldData to the settings destination path only when a path was given and at least
        /// one channel is in the list.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {

            if (!string.IsNullOrEmpty(jobReportDestinationSettingsFilepath))
            {
                if (ldData.channelList != null)
                {
                    if (ldData.channelList.Count > 0)
                        dmslib.Serialization.SerializeObject(jobReportDestinationSettingsFilepath, ldData);
                }
            }
        }
        /// <summary>
        /// Both handlers are subscribed before Listen is called, so they are attached before
        /// listening begins.
        /// </summary>
        private void NamedPipe_StartListen(string namedPipe, int maxNumberOfServerInstances)
        {
            dmslib.NamedPipes namedPipes = new dmslib.NamedPipes();
            namedPipes.logMessage += NamedPipe_logMessage;
            namedPipes.PipeMessage += new dmslib.NamedPipes.NamedPipeMessage(NamedPipe_PipeMessage);
            namedPipes.Listen(namedPipe, maxNumberOfServerInstances);
        }
        /// <summary>
        /// Messages from the pipe are received here and not acted on.
        /// </summary>
        private void NamedPipe_PipeMessage(string message)
        {
        }
        private void NamedPipe_logMessage(string message)
        {
        }

        /// <summary>
        /// Sends "sender;message" to the DMS pipe, with 1000 as the last argument to Send.
        /// </summary>
        private void NamedPipe_SendToDMS(string sender, string message)
        {
            dmslib.NamedPipes namedPipes = new dmslib.NamedPipes();
            namedPipes.logMessage += NamedPipe_logMessage;
            namedPipes.Send(sender + ";" + message, "DMS", 1000);
        }

        /// <summary>
        /// Swaps the application's resources for the translation dictionary built from
        /// mainData.language, so the language always comes from the loaded config.
        /// </summary>
        public void SetLanguage(string inFiveCharLang)
        {
            Application.Current.Resources = dictionary.SetLanguage(mainData.language);
        }

        /// <summary>
        /// The channel list takes the window height minus a fixed 280 for the controls around it.
        /// </summary>
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            lvChannels.Height = this.ActualHeight - 280;
        }
        //Import---------------------------------------
        private void btnBrowseFile_Click(object sender, RoutedEventArgs e)
        {
            BrowseFile();
        }

        /// <summary>
        /// Lets the user pick a .txt, .csv or .LAS file and pre-fills the import settings from it:
        /// job name, separators, date-time format, data start line and start date. It then
        /// refreshes the preview. Any exception falls back to the current culture's first general
        /// date-time pattern followed by a tab.
        /// </summary>
        private void BrowseFile()
        {
            System.Windows.Forms.OpenFileDialog fileDialog = new System.Windows.Forms.OpenFileDialog();
            fileDialog.DefaultExt = ".txt";
            fileDialog.Filter = "Text documents (*.txt, *.csv, *.LAS)|*.txt; *.csv; *.LAS";
            if (fileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                tbFilepath.Text = fileDialog.FileName;
                // A file name starting with EXP suggests a job name with every EXP replaced by
                // IMP, for example "EXP Test" becomes "IMP Test".
                if (Path.GetFileNameWithoutExtension(fileDialog.FileName).StartsWith("EXP"))
                    tbJobName.Text = Path.GetFileNameWithoutExtension(fileDialog.FileName).Replace("EXP", "IMP");
                tbUnitName.Text = "";
                dpStartDateTime.Value = DateTime.Now;

                try
                {
                    string extension = Path.GetExtension(fileDialog.FileName);
                    // The extension test ignores case, so both .LAS and .las go the LAS route.
                    if (extension.ToLower() == ".las")
                    {
                        lasFile = new dmslib.LASFile();
                        string errorMessage = "";
                        if (lasFile.ReadFile(fileDialog.FileName, out errorMessage))
                        {
                            // LAS data is read with the space separator alone, and the channel
                            // names option switches to the LAS header.
                            cbSplitcharComma.IsChecked = false;
                            cbSplitcharSemicolon.IsChecked = false;
                            cbSplitcharTabulator.IsChecked = false;
                            cbSplitcharSpace.IsChecked = true;
                            rbChannelNamesFromLAS.Visibility = Visibility.Visible;
                            rbChannelNamesFromLAS.IsChecked = true;
                            splitchar4 = " ";

                            string selectedLine = ReadChoosenLine(tbFilepath.Text, cbChannelUnitsIndex.SelectedIndex + 1);
                            string dateTimeParsed = "";
                            string message = "";
                            List<dmslib.ChannelListType> channelList = new List<dmslib.ChannelListType>();
                            if (!lasFile.GetFileInformationForDMS(out channelList, out dateTimeParsed, out message))
                                System.Windows.MessageBox.Show(message);
                            tbDateTimeFormat.Text = dateTimeParsed;
                            // The data start index comes from the LAS reader. Header properties
                            // are listed so the user can mark which to store with the job.
                            cbDataStartIndex.SelectedIndex = lasFile.FirstRecordLineNumber;
                            dpProperties.Visibility = Visibility.Visible;
                            lvProperties.ItemsSource = null;
                            lvProperties.Items.Clear();
                            lvProperties.ItemsSource = lasFile.GetPropertiesForDMS();
                            CheckDateTimeFormat();
                        }
                        else
                        {
                            System.Windows.MessageBox.Show(errorMessage);
                        }
                    }
                    else
                    {
                        rbChannelNamesFromLAS.Visibility = Visibility.Collapsed;
                        dpProperties.Visibility = Visibility.Collapsed;

                        string selectedLine;
                        selectedLine = ReadChoosenLine(tbFilepath.Text, cbChannelUnitsIndex.SelectedIndex + 1);
                        if (selectedLine.Contains(";") || selectedLine.Contains("\t"))
                        {
                            cbSplitcharSemicolon.IsChecked = true;
                            cbSplitcharTabulator.IsChecked = true;
                            cbSplitcharComma.IsChecked = false;
                            cbSplitcharSpace.IsChecked = false;
                        }
                        else if (selectedLine.Contains(","))
                        {
                            cbSplitcharSemicolon.IsChecked = false;
                            cbSplitcharTabulator.IsChecked = false;
                            cbSplitcharComma.IsChecked = true;
                            cbSplitcharSpace.IsChecked = false;
                        }
                        else
                        {
                            cbSplitcharSemicolon.IsChecked = false;
                            cbSplitcharTabulator.IsChecked = false;
                            cbSplitcharComma.IsChecked = false;
                            cbSplitcharSpace.IsChecked = true;
                        }
                        if (cbSplitcharSemicolon.IsChecked == true) splitchar1 = ";"; else splitchar1 = null;
                        if (cbSplitcharTabulator.IsChecked == true) splitchar2 = "\t"; else splitchar2 = null;
                        if (cbSplitcharComma.IsChecked == true) splitchar3 = ","; else splitchar3 = null;
                        if (cbSplitcharSpace.IsChecked == true) splitchar4 = " "; else splitchar4 = null;

                        // The first field is taken as a date-time format when it contains s, m and
                        // h or H, and the character after it, the separator, is appended. For
                        // example "yyyy-MM-dd HH:mm:ss;Temp" gives "yyyy-MM-dd HH:mm:ss;". For an
                        // empty line SplitLine returns null, the indexing throws, and the catch
                        // sets the default format.
                        string tempSplitchar = SplitLine(selectedLine, splitchar1, splitchar2, splitchar3, splitchar4)[0];
                        if (tempSplitchar.Contains('s') && tempSplitchar.Contains('m') && (tempSplitchar.Contains('h') || tempSplitchar.Contains('H')))
                        {
                            if (tempSplitchar.Length < selectedLine.Length) // to znaczy że splitchar jest poraz drugi w datatime string
                                tbDateTimeFormat.Text = tempSplitchar + selectedLine[tempSplitchar.Length];
                        }
                        else
                        {
                            // Otherwise the culture's first general pattern plus a tab is offered
                            // as a starting point.
                            tbDateTimeFormat.Text = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.GetAllDateTimePatterns('G')[0] + "\t";
                        }
                    }
                    DateTime v1; string v2;
                    // The first data line is parsed with the proposed format. A year of 1 means
                    // only an elapsed time was found, so the start date stays at now.
                    if (dmslib.DateTimeFunction.ExcludeDatetime(ReadChoosenLine(tbFilepath.Text, cbDataStartIndex.SelectedIndex + 1), tbDateTimeFormat.Text, out v1, out v2, true) && v1.Year > 1) // an elapsed time (sss, mmm, hhh) is no start date
                        dpStartDateTime.Value = v1;
                    btnRefresh.IsEnabled = true;
                    RefreshPreview();

                }
                catch (Exception e)
                {
                    dmslib.MyLog.Write(mainData, "btnBrowseFile_Click: " + e.Message);
                    tbDateTimeFormat.Text = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.GetAllDateTimePatterns('G')[0] + "\t";
                }
            }
        }

        /// <summary>
        /// Picks a .txt channel-list file for the option that reads channel names from a separate
        /// file.
        /// </summary>
        private void btnBrowse_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog fileDialog = new System.Windows.Forms.OpenFileDialog();
            fileDialog.DefaultExt = ".txt";
            fileDialog.Filter = "Text documents (.txt)|*.txt";
            if (fileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                channelListFilepath = fileDialog.FileName;
                tbChannelList.Text = channelListFilepath;
            }
        }

        /// <summary>
        /// The text is tried as a full path first, then as a name inside the units folder. The
        /// editor opens with the units folder and the bare file name.
        /// </summary>
        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            bool isFileExist = false;
            string fullChannelListFilepath = tbChannelList.Text;
            if (!File.Exists(fullChannelListFilepath))
            {
                fullChannelListFilepath = Path.Combine(Instance.mainData.mainDirectoryPath, Instance.mainData.unitsFolder, tbChannelList.Text);
                if (File.Exists(fullChannelListFilepath))
                    isFileExist = true;
            }
            else
                isFileExist = true;
            if (!isFileExist)
            {
                System.Windows.MessageBox.Show(tbChannelList.Text + " " + dictionary.Translate("doesNotExist"));
            }
            else
            {
                dmslib.AddEditChannelList f0 = new dmslib.AddEditChannelList(false, Path.Combine(Instance.mainData.mainDirectoryPath, Instance.mainData.unitsFolder), Path.GetFileName(tbChannelList.Text), dictionary,
                    connectionParameters, mainData.SQLDatabaseName);
                f0.Owner = this;
                f0.ShowDialog();
            }
        }

        /// <summary>
        /// A new channel-list file is named after the unit, with a counter from 0 added when the
        /// name is taken. For example, with Pump.txt and Pump_0.txt present the name becomes
        /// Pump_1.txt. The path is put in the box only when the editor reports success.
        /// </summary>
        private void btnCreateNew_Click(object sender, RoutedEventArgs e)
        {
            if (String.IsNullOrWhiteSpace(tbUnitName.Text))
            {
                System.Windows.MessageBox.Show("- '" + lblUnitName.Content + "' " + dictionary.Translate("cannotBeEmpty"), dictionary.Translate("Warning!"));
            }
            else
            {
                int cnt = 0;
                string newFilepath = tbUnitName.Text;
                while (File.Exists(Path.Combine(Instance.mainData.mainDirectoryPath, Instance.mainData.unitsFolder, newFilepath + ".txt")))
                {
                    newFilepath = tbUnitName.Text + "_" + cnt.ToString();
                    cnt++;
                }
                dmslib.AddEditChannelList f0 = new dmslib.AddEditChannelList(false, Path.Combine(Instance.mainData.mainDirectoryPath, Instance.mainData.unitsFolder), newFilepath + ".txt", dictionary,
                    connectionParameters, mainData.SQLDatabaseName);
                f0.Owner = this;
                if (f0.ShowWindow())
                {
                    tbChannelList.Text = Path.Combine(Instance.mainData.mainDirectoryPath, Instance.mainData.unitsFolder, newFilepath + ".txt");
                }
            }
        }

        /// <summary>
        /// Collects every problem into one message instead of stopping at the first, and returns
        /// true only when none was found. CheckDateTimeFormat runs even when the format box is
        /// empty, and it also updates the parsed-date label.
        /// </summary>
        private bool checkSettings(bool checkAll)
        {
            string errors = "";
            if (String.IsNullOrWhiteSpace(tbFilepath.Text)) errors += "- '" + lblFilepath.Content + "' " + dictionary.Translate("cannotBeEmpty") + Environment.NewLine;
            if (String.IsNullOrWhiteSpace(tbJobName.Text)) errors += "- '" + lblJobName.Content + "' " + dictionary.Translate("cannotBeEmpty") + Environment.NewLine;
            if (String.IsNullOrWhiteSpace(tbUnitName.Text)) errors += "- '" + lblUnitName.Content + "' " + dictionary.Translate("cannotBeEmpty") + Environment.NewLine;
            if (String.IsNullOrWhiteSpace(dpStartDateTime.Text)) errors += "- '" + lblStartDateTime.Content + "' " + dictionary.Translate("cannotBeEmpty") + Environment.NewLine;
            if (errors == "")
            {
            }
            if (cbSplitcharSemicolon.IsChecked == false && cbSplitcharTabulator.IsChecked == false && cbSplitcharComma.IsChecked == false && cbSplitcharSpace.IsChecked == false)
                errors += dictionary.Translate("SeparatorHasNotBeenSelected!") + Environment.NewLine;
            if (rbChannelNamesInSeparateFile.IsChecked == true)
            {
                if (string.IsNullOrWhiteSpace(tbChannelList.Text))
                    errors += "- '" + dictionary.Translate("ChannelListFilepath") + "' " + dictionary.Translate("cannotBeEmpty") + Environment.NewLine;
            }
            if (rbChannelNamesInDataFile.IsChecked == true && (cbDataStartIndex.SelectedIndex <= cbChannelNamesIndex.SelectedIndex || cbDataStartIndex.SelectedIndex <= cbChannelUnitsIndex.SelectedIndex))
                errors += dictionary.Translate("ValueLineIndexMustBeBiggerThanChannelNamesAndUnitsIndexes!") + Environment.NewLine;
            if (String.IsNullOrWhiteSpace(tbDateTimeFormat.Text)) errors += "- '" + lblDateTimeFormat.Content + "' " + dictionary.Translate("cannotBeEmpty") + Environment.NewLine;
            if ((CheckDateTimeFormat() == false)) errors += "- '" + lblDateTimeFormat.Content + "' " + dictionary.Translate("incorrectFormat!") + Environment.NewLine;

            if (errors != "")
            {
                System.Windows.MessageBox.Show(Environment.NewLine + errors, dictionary.Translate("Warning!"));
                return false;
            }
            else
                return true;
        }

        /// <summary>
        /// A click anywhere in the window closes the date-time format help.
        /// </summary>
        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (ttDateTimeFormat.IsOpen)
                ttDateTimeFormat.IsOpen = false;
        }

        /// <summary>
        /// Mouse and touch both toggle the format help open and closed.
        /// </summary>
        private void bdDateTimeFormatToolTip_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (ttDateTimeFormat.IsOpen)
                ttDateTimeFormat.IsOpen = false;
            else
                ttDateTimeFormat.IsOpen = true;
        }

        private void bdDateTimeFormatToolTip_TouchUp(object sender, TouchEventArgs e)
        {
            if (ttDateTimeFormat.IsOpen)
                ttDateTimeFormat.IsOpen = false;
            else
            {
                ttDateTimeFormat.IsOpen = true;
            }
        }

        /// <summary>
        /// Refresh re-parses only after the settings check passes.
        /// </summary>
        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            if (checkSettings(true) == false)
                return;
            RefreshPreview();
        }

        /// <summary>
        /// Changes newName in place. The listed punctuation becomes spaces, the result is trimmed,
        /// and an empty name becomes Noname. A counter from 1 is then appended until no entry in
        /// channelList matches, ignoring case. For example "Temp." becomes "Temp", and with "temp"
        /// already listed it becomes "Temp1". The new entry must not yet be in channelList.
        /// </summary>
        private void CheckAndRenameDuplicateNames(List<dmslib.ChannelListType> channelList, dmslib.ChannelListType newName)
        {
            string wrongCharacters = "_-/?!@#$%^&*()=+,.{}[]";
            foreach (char c in wrongCharacters)
                newName.name = newName.name.Replace(c, ' ');
            newName.name = newName.name.Trim();
            if (String.IsNullOrEmpty(newName.name))
                newName.name = "Noname";
            string tempName = newName.name;
            int cnt = 1;
            while (channelList.FindIndex(x => x.name.ToLowerInvariant() == tempName.ToLowerInvariant()) != -1)
            {
                tempName = newName.name + cnt.ToString();
                cnt++;
            }
            newName.name = tempName;
        }

        /// <summary>
        /// Builds the channel list from a names line and a units line, or from one line with units
        /// in brackets when both lines are the same. The first field is the date-time header and
        /// becomes the first channel. Returns false with a failure row when the two lines split
        /// into different counts. Returns false with channels null when anything throws, for
        /// example when a line is empty and SplitLine returns null.
        /// </summary>
        private bool GetChannelNamesAndUnitsFromDataFile(string lineWithNames, string lineWithUnits, string splitchar1, string splitchar2, string splitchar3, string splitchar4, out List<dmslib.ChannelListType> channels)
        {
            try
            {
                // kasowanie z linni o nazwach ,;, ktore zawarte sa w formacie daty i czasu
                for (int j = 0; j < 4; j++)
                {
                    // Each pass takes one of the four separators in order; null ones are skipped.
                    string splitchar = null;
                    if (j == 0) splitchar = splitchar1;
                    else if (j == 1) splitchar = splitchar2;
                    else if (j == 2) splitchar = splitchar3;
                    else if (j == 3) splitchar = splitchar4;
                    if (splitchar != null)
                    {
                        // This applies when the format ends with the separator and also contains
                        // it inside, as "yyyy-MM-dd HH:mm:ss " does with space. The first such
                        // separator is then removed from both lines so the date-time header stays
                        // one field: "yyyy-MM-dd HH:mm:ss Temp" becomes "yyyy-MM-ddHH:mm:ss Temp".
                        // Only one occurrence is removed per separator.
                        string dateTimeSubstring = "";
                        if (tbDateTimeFormat.Text.Length > splitchar.Length)
                        {
                            if (tbDateTimeFormat.Text.EndsWith(splitchar))
                            {
                                dateTimeSubstring = tbDateTimeFormat.Text.Remove(tbDateTimeFormat.Text.Length - splitchar.Length);
                            }
                            if (dateTimeSubstring.Contains(splitchar))
                            {
                                int index1 = lineWithNames.IndexOf(splitchar);
                                if (index1 != -1)
                                    lineWithNames = lineWithNames.Remove(index1, 1);
                                int index2 = lineWithUnits.IndexOf(splitchar);
                                if (index2 != -1)
                                    lineWithUnits = lineWithUnits.Remove(index2, 1);
                            }
                        }
                    }
                }

                channels = new List<dmslib.ChannelListType>();
                string[] splittedNames = null;
                string[] splittedUnits = null;
                // Different lines give names and units field by field. The same line means each
                // field holds both, as in "Temp[C]" or "Temp(C)", and a field with neither gets
                // "Unit " plus its index.
                if (lineWithNames != lineWithUnits)
                {
                    splittedNames = SplitLine(lineWithNames, splitchar1, splitchar2, splitchar3, splitchar4);
                    splittedUnits = SplitLine(lineWithUnits, splitchar1, splitchar2, splitchar3, splitchar4);
                }
                else
                {
                    string[] nameAndUnit = SplitLine(lineWithNames, splitchar1, splitchar2, splitchar3, splitchar4);
                    splittedNames = new string[nameAndUnit.Length];
                    splittedUnits = new string[nameAndUnit.Length];
                    for (int i = 0; i < nameAndUnit.Length; i++)
                    {
                        if (nameAndUnit[i].Contains("[") && nameAndUnit[i].Contains("]"))
                            ExcludeNameAndUnit(nameAndUnit[i], out splittedNames[i], out splittedUnits[i], '[', ']');
                        else if (nameAndUnit[i].Contains("(") && nameAndUnit[i].Contains(")"))
                            ExcludeNameAndUnit(nameAndUnit[i], out splittedNames[i], out splittedUnits[i], '(', ')');
                        else
                        {
                            splittedNames[i] = nameAndUnit[i];
                            splittedUnits[i] = "Unit " + i.ToString();
                        }
                    }
                }

                // The longer side sets the count and the shorter is padded with "???". A names
                // line of 4 fields and a units line of 3 still yields 4 channels, the last with
                // unit "???".
                if (splittedNames != null && splittedUnits != null)
                {
                    int count = splittedNames.Length;
                    if (splittedUnits.Length > count)
                        count = splittedUnits.Length;

                    string name = "";
                    string unit = "";
                    for (int i = 0; i < count; i++)
                    {
                        if (i < splittedNames.Length)
                            name = splittedNames[i];
                        else
                            name = "???";
                        if (i < splittedUnits.Length)
                            unit = splittedUnits[i];
                        else
                            unit = "???";

                        dmslib.ChannelListType channelName = new dmslib.ChannelListType
                        {
                            name = name,
                            unit = unit
                        };
                        CheckAndRenameDuplicateNames(channels, channelName);
                        channels.Add(channelName);
                    }
                }

                if (splittedNames.Length == splittedUnits.Length)
                    return true;
                else
                {
                    dtFailures.Rows.Add(AddFailureLine(dtFailures, cbChannelNamesIndex.SelectedIndex, dictionary.Translate("NumberOfChannelNamesAndNumberOfChannelUnitsAreDifferent!"), lineWithNames));
                    return false;
                }

            }
            catch (Exception e)
            {
                dmslib.MyLog.Write(mainData, "GetChannelNamesAndUnitsFromDataFile: " + e.Message);
                channels = null;
                return false;
            }
        }
        /// <summary>
        /// Starts the list with a date-and-time entry whose unit is the current format. It then
        /// adds each channel from the file under its translated user name, de-duplicated. A read
        /// failure returns false with channels null.
        /// </summary>
        private bool GetChannelNamesAndUnitsFromSeparateFile(string filename, out List<dmslib.ChannelListType> channels)
        {
            try
            {
                channels = new List<dmslib.ChannelListType>();
                dmslib.UnitList unitList = new dmslib.UnitList();
                List<dmslib.ChannelListType> _channels = unitList.ReadChannelList(filename);
                dmslib.ChannelListType dateTimeName = new dmslib.ChannelListType
                {
                    name = dictionary.ExcludeTranslation("DateAndTime", "Date and time"),
                    unit = tbDateTimeFormat.Text
                };
                channels.Add(dateTimeName);
                for (int i = 0; i < _channels.Count; i++)
                {
                    dmslib.ChannelListType channelName = new dmslib.ChannelListType
                    {
                        name = dictionary.ExcludeTranslation(_channels[i].nameUser, _channels[i].name),
                        unit = _channels[i].unit
                    };
                    CheckAndRenameDuplicateNames(channels, channelName);
                    channels.Add(channelName);
                }
                return true;
            }
            catch (Exception e)
            {
                dmslib.MyLog.Write(mainData, "GetChannelNamesAndUnitsFromSeparateFile: " + e.Message);
                channels = null;
                return false;
            }
        }
        /// <summary>
        /// nrOfChannels counts the date-time entry too. For example 4 gives Date and time, then
        /// Channel 1 to Channel 3 with units unit 1 to unit 3.
        /// </summary>
        private List<dmslib.ChannelListType> GenerateChannelNamesAndUnits(int nrOfChannels, string dateTimeFormat)
        {
            List<dmslib.ChannelListType> channels = new List<dmslib.ChannelListType>();
            dmslib.ChannelListType dateTimeName = new dmslib.ChannelListType
            {
                name = dictionary.ExcludeTranslation("DateAndTime", "Date and time"),
                unit = dateTimeFormat
            };
            channels.Add(dateTimeName);
            for (int i = 1; i < nrOfChannels; i++)
            {
                dmslib.ChannelListType channelName = new dmslib.ChannelListType
                {
                    name = dictionary.ExcludeTranslation("Channel", "Channel") + " " + i.ToString(),
                    unit = "unit " + i.ToString()
                };
                channels.Add(channelName);
            }
            return channels;
        }
        /// <summary>
        /// Asks the LAS reader loaded in BrowseFile for the channels; the parsed date-time text and
        /// message are discarded.
        /// </summary>
        private bool GetChannelNamesAndUnitsFromLAS(out List<dmslib.ChannelListType> channels)
        {
            string message = "";
            string dateTimeParsed;
            return lasFile.GetFileInformationForDMS(out channels, out dateTimeParsed, out message);
        }
        /// <summary>
        /// Clears the old preview, rebuilds the separators from the check boxes, gets channel names
        /// by the selected option, then parses the file on a background thread. Each line's UI and
        /// table work is sent synchronously to the UI thread, so the thread itself only reads the
        /// file. Parsing stops after more than 10 failure rows.
        /// </summary>
        private void RefreshPreview()
        {
            errorLineCnt = 0;
            tbFileContent.Text = "";
            if (channelNamesAndUnits != null) channelNamesAndUnits.Clear();
            lvChannelList.Items.Clear();
            dgDataList.ItemsSource = null;
            dgDataList.Items.Clear();
            dgDataFails.ItemsSource = null;
            dgDataFails.Items.Clear();

            // New tables each time, so no columns from an earlier channel set remain. The failure
            // columns are line, failure and line preview, and AddFailureLine fills them by
            // position.
            dtParsed = new DataTable();
            dtFailures = new DataTable();
            DataColumn dc = new DataColumn();
            dc.ColumnName = dictionary.Translate("Line");
            dtFailures.Columns.Add(dc);
            DataColumn dc1 = new DataColumn();
            dc1.ColumnName = dictionary.Translate("Failure");
            dtFailures.Columns.Add(dc1);
            DataColumn dc2 = new DataColumn();
            dc2.ColumnName = dictionary.Translate("LinePreview");
            dtFailures.Columns.Add(dc2);

            if (cbSplitcharSemicolon.IsChecked == true) splitchar1 = ";"; else splitchar1 = null;
            if (cbSplitcharTabulator.IsChecked == true) splitchar2 = "\t"; else splitchar2 = null;
            if (cbSplitcharComma.IsChecked == true) splitchar3 = ","; else splitchar3 = null;
            if (cbSplitcharSpace.IsChecked == true) splitchar4 = " "; else splitchar4 = null;

            if (rbChannelNamesInDataFile.IsChecked == true)
            {

                string lineWithNames = ReadChoosenLine(tbFilepath.Text, cbChannelNamesIndex.SelectedIndex + 1);
                string lineWithUnits = ReadChoosenLine(tbFilepath.Text, cbChannelUnitsIndex.SelectedIndex + 1);
                if (!GetChannelNamesAndUnitsFromDataFile(lineWithNames, lineWithUnits, splitchar1, splitchar2, splitchar3, splitchar4, out channelNamesAndUnits))
                {
                    dtFailures.Rows.Add(AddFailureLine(dtFailures, cbChannelNamesIndex.SelectedIndex, dictionary.Translate("ErrorReadingChannelNamesAndUnits!"), lineWithNames));
                    if (cbChannelNamesIndex.SelectedIndex != cbChannelUnitsIndex.SelectedIndex) // zeby nie dodać dwukrotnie tej samej linni do tab
                        dtFailures.Rows.Add(AddFailureLine(dtFailures, cbChannelUnitsIndex.SelectedIndex, dictionary.Translate("ErrorReadingChannelNamesAndUnits!"), lineWithUnits));
                }
            }
            else if (rbChannelNamesInSeparateFile.IsChecked == true)
            {
                if (!GetChannelNamesAndUnitsFromSeparateFile(tbChannelList.Text, out channelNamesAndUnits))
                {
                    dtFailures.Rows.Add(AddFailureLine(dtFailures, 0, dictionary.Translate("ErrorReadingChannelNamesAndUnits!"), tbChannelList.Text));
                }
            }
            else if (rbChannelNamesGenerate.IsChecked == true)
            {
                // For this option the channel count comes from the first data line. If its
                // date-time parses, the remainder is split and one is added for the date-time
                // entry, so 3 values give 4 entries. Otherwise every field counts, and the first
                // stands for the date-time.
                string line = ReadChoosenLine(tbFilepath.Text, cbDataStartIndex.SelectedIndex + 1);

                // pomijanie daty i czasu jeżeli jest w defaultowym formacie
                string dateTimeParsed="";
                DateTime v1;
                if (dmslib.DateTimeFunction.ExcludeDatetime(line, tbDateTimeFormat.Text, out v1, out dateTimeParsed, true))
                {
                    string[] splitted = SplitLine(dateTimeParsed, splitchar1, splitchar2, splitchar3, splitchar4);
                    if (splitted != null && splitted.Length > 0)
                        channelNamesAndUnits = GenerateChannelNamesAndUnits(splitted.Length + 1, tbDateTimeFormat.Text);
                    else
                    {
                        dtFailures.Rows.Add(AddFailureLine(dtFailures, 0, dictionary.Translate("CannotParseNumberOfChannelNames!"), line));
                    }
                }
                else
                {
                    string[] splitted = SplitLine(line, splitchar1, splitchar2, splitchar3, splitchar4);
                    if (splitted != null && splitted.Length > 0)
                        channelNamesAndUnits = GenerateChannelNamesAndUnits(splitted.Length, tbDateTimeFormat.Text);
                    else
                    {
                        dtFailures.Rows.Add(AddFailureLine(dtFailures, 0, dictionary.Translate("CannotParseNumberOfChannelNames!"), line));
                    }
                }
            }
            else if (rbChannelNamesFromLAS.IsChecked == true)
            {
                if (!GetChannelNamesAndUnitsFromLAS(out channelNamesAndUnits))
                {
                    dtFailures.Rows.Add(AddFailureLine(dtFailures, 0, dictionary.Translate("ErrorReadingChannelNamesAndUnits!"), tbChannelList.Text));
                }
            }
            // Parsing starts only when a channel list was obtained; otherwise the failure rows
            // above are all the user sees.
            if (channelNamesAndUnits != null)
            {
                Thread th = new Thread(new ThreadStart(delegate ()
                {
                    string line;
                    string filepath = "";

                    int numberOfLineToCheck = 0;
                    // Columns are Line followed by one per channel, the first channel being the
                    // date-time. Column names must be unique, which CheckAndRenameDuplicateNames
                    // ensures for the data-file and separate-file options.
                    tcTab1.Dispatcher.Invoke((Action)delegate ()
                    {
                        tcMainTab.IsEnabled = false;
                        filepath = tbFilepath.Text;

                        DataColumn LineCol = new DataColumn();
                        LineCol.ColumnName = dictionary.Translate("Line");
                        dtParsed.Columns.Add(LineCol);
                        foreach (dmslib.ChannelListType cln in channelNamesAndUnits)
                        {
                            lvChannelList.Items.Add(cln);
                            DataColumn data1 = new DataColumn();
                            data1.ColumnName = cln.name;
                            dtParsed.Columns.Add(data1);
                        }
                        // Progress is measured in bytes: the maximum is the file size, and each
                        // line sets the value to the reader's stream position.
                        FileInfo info = new FileInfo(filepath);
                        long size = info.Length;

                        pbRefreshProgress.Minimum = 0;
                        pbRefreshProgress.Value = 0;
                        pbRefreshProgress.Maximum = size;
                        pbRefreshProgress.Visibility = Visibility.Visible;

                        dgDataList.ItemsSource = dtParsed.DefaultView;
                        dgDataFails.ItemsSource = dtFailures.DefaultView;

                        numberOfLineToCheck = GetMaxNumberOfLines();
                    }
                    );

                    // lineCnt is the zero-based index of the current line. lines keeps at most the
                    // last three parsed data lines.
                    int lineCnt = 0;
                    int parsedLineCnt = 0;
                    int day = 0;
                    
                    List<dataStruct> lines = new List<dataStruct>();
                    // Read as ISO-8859-1, the same encoding ReadChoosenLine uses, so the line
                    // numbers in the settings match the lines parsed here.
                    using (StreamReader reader = new StreamReader(filepath, Encoding.GetEncoding("iso-8859-1")))
                    {
                        while ((line = reader.ReadLine()) != null)
                        {
                            tcTab1.Dispatcher.Invoke((Action)delegate ()

                            {
                                try
                                {
                                    pbRefreshProgress.Value = reader.BaseStream.Position;

                                    // Only lines up to the display limit are echoed, numbered from
                                    // 1.
                                    if (lineCnt < GetMaxNumberOfLines())
                                        tbFileContent.AppendText((lineCnt + 1) + ". " + line + Environment.NewLine);

                                    if (lineCnt >= cbDataStartIndex.SelectedIndex)
                                    {
                                        //pomijanie daty i czasy, sprawdzanie czy w stringu jest data i czas (dateTime.Year > 2000) i wyodrebnienie wartosci pomiar. z tego stringa
                                        DateTime datetime = new DateTime();
                                        string data;
                                        // A line whose date-time cannot be parsed gets a failure
                                        // row and does not enter the window.
                                        if (ExcludeDateTime(line, lineCnt + 1, tbDateTimeFormat.Text, out datetime, out data))
                                        {
                                            // The oldest entry is removed before adding, so the
                                            // window never holds more than three lines.
                                            if (lines.Count > 2)
                                                lines.RemoveAt(0);
                                            lines.Add(new dataStruct { line = line, datetime = datetime, data = data });


                                            // sprawdzanie czasu z czasem z nagłówka
                                            if (!dmslib.DateTimeFunction.IsFuLLFormat(tbDateTimeFormat.Text))
                                            {
                                                // Reached only for formats without a full date.
                                                // Elapsed formats (sss, mmm, hhh) add their ticks to
                                                // the start date. Other formats take the start date
                                                // with the line's time, plus the days counted so
                                                // far.
                                                if (tbDateTimeFormat.Text.StartsWith("sss") || tbDateTimeFormat.Text.StartsWith("mmm") || tbDateTimeFormat.Text.StartsWith("hhh"))
                                                    lines.Last().datetime = dpStartDateTime.Value.Value.AddTicks(lines.Last().datetime.Ticks);
                                                else
                                                    lines.Last().datetime = dmslib.DateTimeFunction.CombineDateTime(dpStartDateTime.Value.Value, lines.Last().datetime).AddDays(day);

                                                // A time earlier than the previous one is asked
                                                // about. Confirming counts a new day and adds whole
                                                // days until it is no longer earlier, so 23:59
                                                // followed by 00:01 gives 00:01 on the next day.
                                                // Declining returns from this line's delegate, so
                                                // the line is not checked and the counters below are
                                                // not advanced for it.
                                                if (lines.Count > 1)
                                                {
                                                    if (lines[lines.Count - 1].datetime < lines[lines.Count - 2].datetime)
                                                    {
                                                        if (dmslib.MyMessageBox.ShowWindow(this, dictionary.Translate("UnexpectedDateTime!") + Environment.NewLine +
                                                             dictionary.Translate("TimeInLine") + ": " + (lineCnt + 1) + " (" + lines[lines.Count - 1].datetime + ") " + dictionary.Translate("mustBeBiggerThan_time") + " " + dictionary.Translate("timeInLine") + ": " + lineCnt + " (" +
                                                            lines[lines.Count - 2].datetime + ")" + Environment.NewLine +
                                                            dictionary.Translate("IsItTheNextDay?"), dictionary.Translate("Warning!")))
                                                        {
                                                            day++;
                                                            while (lines[lines.Count - 1].datetime < lines[lines.Count - 2].datetime)
                                                            {
                                                                lines[lines.Count - 1].datetime = lines[lines.Count - 1].datetime.AddDays(1);
                                                            }
                                                        }
                                                        else
                                                        {
                                                            return;
                                                        }
                                                    }
                                                }
                                            }
                                            // The first parsed line has no neighbours and is
                                            // checked at once. From the third line on, the middle
                                            // line is checked once both neighbours are known. With
                                            // exactly two lines nothing is checked yet.
                                            if (lines.Count == 1)
                                            {
                                                string[] splitted=null;
                                                splitted = SplitLine(lines[0].data, splitchar1, splitchar2, splitchar3, splitchar4);
                                                // The channel count minus one is compared, because
                                                // the first channel is the date-time, which is not
                                                // among the values.
                                                if (CheckForChannelNumber(lineCnt + 1, lines[0].line, channelNamesAndUnits.Count-1, splitted.Length))
                                                    if (CheckDataValues(lineCnt + 1, lines[0].line, splitted))
                                                        AddParsedLine(lineCnt + 1, lines[0], splitted);
                                            }
                                            else if (lines.Count == 3)
                                            {
                                                // lineCnt is the zero-based index of the newest
                                                // line, which is the one-based number of the file
                                                // line just before it.
                                                if (CheckIfDateTime2IsBetween(lineCnt, lines[1].line, lines[0].datetime, lines[1].datetime, lines[2].datetime))
                                                {
                                                    string[] splitted=null;
                                                    splitted = SplitLine(lines[1].data, splitchar1, splitchar2, splitchar3, splitchar4);

                                                    if (CheckForChannelNumber(lineCnt, lines[1].line, channelNamesAndUnits.Count-1, splitted.Length))
                                                        if (CheckDataValues(lineCnt, lines[1].line, splitted))
                                                            AddParsedLine(lineCnt, lines[1], splitted);
                                                }
                                            }
                                        }
                                        parsedLineCnt++;
                                    }
                                    lineCnt++;
                                }
                                catch (Exception e)
                                {
                                    dtFailures.Rows.Add(AddFailureLine(dtFailures, 0, "-", e.Message));
                                }

                            }
                            );
                            // Checked after each line; more than 10 failure rows end the reading.
                            if (dtFailures.Rows.Count > 10)
                                break;
                        }
                    }
                    // The last parsed line never had a following neighbour, so it is checked here
                    // without the time test: lines[2] when there are three, lines[1] when there
                    // are exactly two. lineCnt now is the one-based number of the file's last
                    // line.
                    tcTab1.Dispatcher.Invoke((Action)delegate ()
                    {
                        try
                        {
                            string[] splitted=null;
                            if (lines.Count > 2)
                            {
                                splitted = SplitLine(lines[2].data, splitchar1, splitchar2, splitchar3, splitchar4);
                                if (CheckForChannelNumber(lineCnt, lines[2].line, channelNamesAndUnits.Count-1, splitted.Length))
                                    if (CheckDataValues(lineCnt, lines[2].line, splitted))
                                        AddParsedLine(lineCnt, lines[2], splitted);
                            }
                            if (lines.Count == 2)
                            {
                                splitted = SplitLine(lines[1].data, splitchar1, splitchar2, splitchar3, splitchar4);

                                if (CheckForChannelNumber(lineCnt, lines[1].line, channelNamesAndUnits.Count-1, splitted.Length))
                                    if (CheckDataValues(lineCnt, lines[1].line, splitted))
                                        AddParsedLine(lineCnt, lines[1], splitted);
                            }

                            // Any failure since the refresh, including header and channel-name
                            // failures, keeps Import disabled and opens the settings expander.
                            if (errorLineCnt > 0)
                            {
                                btnImport.IsEnabled = false;
                                expChannelAndDataSettings.IsExpanded = true;
                            }
                            else btnImport.IsEnabled = true;

                            pbRefreshProgress.Visibility = Visibility.Hidden;
                            tcMainTab.IsEnabled = true;
                        }
                        catch (Exception e)
                        {
                            dtFailures.Rows.Add(AddFailureLine(dtFailures, 0, "-", e.Message));
                        }
                    });
                }
                ));
                // A background thread does not keep the process alive after the window closes.
                th.IsBackground = true;
                th.Start();
            }
        }

        private void AddParsedLine(int lineNumber, dataStruct line, string[] data)
        {
            if (dtParsed.Rows.Count < GetMaxNumberOfLines() - (cbDataStartIndex.SelectedIndex + 1))
            {
                DataRow row = dtParsed.NewRow();
                row[0] = lineNumber.ToString();
                row[1] = line.datetime.ToString("G");
                for (int i = 2; i < dtParsed.Columns.Count; i++)
                {
                    row[i] = data[i - 2];
                }
                dtParsed.Rows.Add(row);
            }
        }

        /// <summary>
        /// Maps the combo box to 10, 100 or 1000 lines, and any other index to no limit.
        /// </summary>
        private int GetMaxNumberOfLines()
        {
            if (cbNumberOfLinesToShow.SelectedIndex == 0)
                return 10;
            else if (cbNumberOfLinesToShow.SelectedIndex == 1)
                return 100;
            else if (cbNumberOfLinesToShow.SelectedIndex == 2)
                return 1000;
            else
                return int.MaxValue;
        }

        /// <summary>
        /// Spaces are stripped from each value before DB.ConvertValue. The first value that
        /// converts to the string "null" adds one failure row and stops the check.
        /// </summary>
        private bool CheckDataValues(int lineNumber, string line, string[] data)
        {
            foreach (string s in data)
            {
                string ss = s.Replace(" ", "");
                if (dmslib.DB.ConvertValue(ss) == "null")
                {
                    dtFailures.Rows.Add(AddFailureLine(dtFailures, lineNumber, dictionary.Translate("UnexpectedValue!") + " (" + ss + ")", line));
                    return false;
                }
            }

            return true;
        }
        /// <summary>
        /// Adds a failure row when the counts differ; callers pass the channel count minus one.
        /// </summary>
        private bool CheckForChannelNumber(int lineNumber, string line, int numberOfChannelNames, int numberOfValues)
        {
            if (numberOfChannelNames == numberOfValues)
                return true;
            else
            {
                dtFailures.Rows.Add(AddFailureLine(dtFailures, lineNumber, dictionary.Translate("NumberOfChannelNamesAndNumberOfDataValueAreDifferent!"), line));
                return false;
            }
        }
        /// <summary>
        /// Accepts a middle time strictly between its neighbours, or equal to either one, so
        /// repeated timestamps pass. Anything else adds a failure row.
        /// </summary>
        private bool CheckIfDateTime2IsBetween(int lineNumber, string line, DateTime datetime1, DateTime datetime2, DateTime datetime3)
        {
            if (datetime2 > datetime1 && datetime2 < datetime3)
            {
                return true;
            }
            else if (datetime1 == datetime2 || datetime2 == datetime3) //Last lines samples.
            {
                return true;
            }
            else
            {
                dtFailures.Rows.Add(AddFailureLine(dtFailures, lineNumber, dictionary.Translate("UnexpectedDateTime!"), line));
                return false;
            }
        }
        /// <summary>
        /// Passes the line to the library parse and adds a failure row with the line number when
        /// the date-time cannot be taken off it.
        /// </summary>
        private bool ExcludeDateTime(string line, int lineNumber, string dateTimeFormat, out DateTime datetime, out string data)
        {
            if (dmslib.DateTimeFunction.ExcludeDatetime(line, dateTimeFormat, out datetime, out data, true))
                return true;
            else
            {
                dtFailures.Rows.Add(AddFailureLine(dtFailures, lineNumber, dictionary.Translate("CannotParseDateAndTime!"), line));
                return false;
            }
        }
        /// <summary>
        /// Only creates the row and counts it in errorLineCnt; the caller must add it to the table.
        /// Columns are filled by position: line number, failure text, line.
        /// </summary>
        private DataRow AddFailureLine(DataTable dt, int lineNumber, string failure, string line)
        {
            errorLineCnt++;
            DataRow row = dt.NewRow();
            row[0] = lineNumber.ToString();
            row[1] = failure;
            row[2] = line;
            return row;
        }

        //nazwa[jednostka]  -> nazwa oraz jednostka
        private bool ExcludeNameAndUnit(string nameAndUnit, out string name, out string unit, char c1, char c2)
        {
            name = "";
            unit = "";
            // The name is everything before the first c1, and the unit is everything after it
            // minus the final character. "Temp[C]" gives "Temp" and "C". "Temp [C]" gives "Temp ",
            // whose trailing space CheckAndRenameDuplicateNames later trims.
            int i1 = nameAndUnit.IndexOf(c1);
            int i2 = nameAndUnit.IndexOf(c2);
            if (i1 != -1 && i2 != -1 && i1 != i2)
            {
                name = nameAndUnit.Remove(i1);
                unit = nameAndUnit.Remove(0, i1 + 1);
                unit = unit.Remove(unit.Length - 1);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Shorter overloads pass null for the separators they lack.
        /// </summary>
        public static string[] SplitLine(string line, string splitchar1, string splitchar2)
        {
            return SplitLine(line, splitchar1, splitchar2, null, null);
        }

        public static string[] SplitLine(string line, string splitchar1, string splitchar2, string splitchar3)
        {
            return SplitLine(line, splitchar1, splitchar2, splitchar3, null);
        }

        public static string[] SplitLine(string line, string splitchar1, string splitchar2, string splitchar3, string splitchar4)
        {
            return SplitLine(line, splitchar1, splitchar2, splitchar3, splitchar4, null);
        }

        /// <summary>
        /// Returns null for a blank line or when no separator is given. Every separator string adds
        /// its characters to one delimiter set.
        /// </summary>
        public static string[] SplitLine(string line, string splitchar1, string splitchar2, string splitchar3, string splitchar4, string splitchar5)
        {
            if (string.IsNullOrWhiteSpace(line))
                return null;
            if (splitchar1 == null && splitchar2 == null && splitchar3 == null && splitchar4 == null && splitchar5 == null)
                return null;

            string splitchars = "";
            if (splitchar1 != null) splitchars += splitchar1;
            if (splitchar2 != null) splitchars += splitchar2;
            if (splitchar3 != null) splitchars += splitchar3;
            if (splitchar4 != null) splitchars += splitchar4;
            if (splitchar5 != null) splitchars += splitchar5;
            char[] delimiterChars = splitchars.ToArray();

            // With space as a separator, runs of spaces count as one and leading and trailing
            // spaces are ignored. For example "  1.5   2.5 " becomes "1.5 2.5" and splits into two
            // fields.
            if (splitchars.Contains(" ")) // jezeli split char == " " to warunek nie dzieli spacji
            {
                while (line.Contains("  "))
                    line = line.Replace("  ", " ");
                while (line.StartsWith(" "))
                    line = line.Remove(0, 1);
                while (line.EndsWith(" "))
                    line = line.Remove(line.Length - 1, 1);
            }

            string[] splitted = line.Split(delimiterChars);
            // One trailing blank field is dropped, so "1;2;" gives "1" and "2". Empty fields
            // between consecutive non-space separators stay.
            if (string.IsNullOrWhiteSpace(splitted.Last()))
                Array.Resize<string>(ref splitted, splitted.Length - 1);
            return splitted;
        }

        /// <summary>
        /// lineToRead is one-based. Returns an empty string when the file has fewer lines or cannot
        /// be read; a read error is logged and shown.
        /// </summary>
        private string ReadChoosenLine(string filepath, int lineToRead)
        {
            try
            {
                using (StreamReader reader = new StreamReader(filepath, Encoding.GetEncoding("iso-8859-1")))
                {
                    string line;
                    int lineCnt = 0;
                    while ((line = reader.ReadLine()) != null)
                    {
                        lineCnt++;
                        if (lineCnt == lineToRead)
                            return line;
                    }
                }
            }
            catch (Exception e)
            {
                dmslib.MyLog.Write(mainData, "ReadChoosenLine: " + e.Message);
                System.Windows.MessageBox.Show(e.Message);
            }
            return "";
        }

        /// <summary>
        /// The format is re-validated on every edit, so the parsed-date label follows the typing.
        /// </summary>
        private void tbDateTimeFormat_TextChanged(object sender, TextChangedEventArgs e)
        {
            CheckDateTimeFormat();
        }

        /// <summary>
        /// Accepts the format only if it parses the first data line and contains m with h or H, or
        /// one of the elapsed forms sss, mmm or hhh. The parsed value is then shown formatted with
        /// it. Otherwise the label turns red and false is returned.
        /// </summary>
        private bool CheckDateTimeFormat()
        {
            if (!string.IsNullOrWhiteSpace(tbDateTimeFormat.Text))
            {
                // Real tabs are shown as the two characters \t, and they are turned back into a
                // tab before the preview value is formatted.
                tbDateTimeFormat.Text = tbDateTimeFormat.Text.Replace("\t", "\\t");
                DateTime tempDT;
                string tempString;
                if (dmslib.DateTimeFunction.ExcludeDatetime(ReadChoosenLine(tbFilepath.Text, cbDataStartIndex.SelectedIndex + 1), tbDateTimeFormat.Text, out tempDT, out tempString, true))
                {
                    if ((tbDateTimeFormat.Text.Contains("m") && (tbDateTimeFormat.Text.Contains("h") || tbDateTimeFormat.Text.Contains("H")))
                        || (tbDateTimeFormat.Text.Contains("sss") || tbDateTimeFormat.Text.Contains("mmm") || tbDateTimeFormat.Text.Contains("hhh")))
                    {
                        try
                        {
                            lblParsedDateTime.Foreground = Brushes.Black;
                            lblParsedDateTime.Content = tempDT.ToString(tbDateTimeFormat.Text.Replace("\\t", "\t"));
                            return true;
                        }
                        catch (Exception e)
                        {
                            dmslib.MyLog.Write(mainData, "CheckDateTimeFormat: " + e.Message);
                        }
                    }
                }
            }
            lblParsedDateTime.Foreground = Brushes.Red;
            lblParsedDateTime.Content = dictionary.Translate("CannotParse!");
            return false;
        }

        /// <summary>
        /// Runs only after the settings check passes and with a valid license. The job identifier
        /// comes from the start date and time, so a second import with the same start is refused. A
        /// failed existence check also stops the import.
        /// </summary>
        private void btnImport_Click(object sender, RoutedEventArgs e)
        {
            if (!checkSettings(true))
                return;
            if (!licStatus.valid)
            {
                System.Windows.MessageBox.Show(dictionary.Translate("NotAvailableInDemoMode!"), dictionary.Translate("DemoMode"));
                return;
            }
            // Import writes to the SQL instance on this machine, not to a database chosen on the
            // export side.
            string mConnectionParameters = "Server=" + Environment.MachineName + "\\" + mainData.SQLServerName +
                ";User=" + mainData.SQLAdminName + ";Password=" + mainData.SQLAdminPassword + ";Integrated Security=False";
            string identifier = dmslib.DB.GetIdentifier(dpStartDateTime.Value.Value);

            bool exists = false;
            if (dmslib.DB.CheckIfIdentifierExists(identifier, mConnectionParameters, mainData.SQLDatabaseName, out exists))
            {
                if (exists)
                {
                    System.Windows.MessageBox.Show(dictionary.Translate("JobWithThatStartDateAndTimeAlreadyExists!"), dictionary.Translate("Warning!"));
                    return;
                }
            }
            else
            {
                System.Windows.MessageBox.Show(dictionary.Translate("CheckIfIdentifierExistsFault!"), dictionary.Translate("Warning!"));
                return;
            }


            // Imported data is stored under a unit with id and connection type IMP, named from the
            // unit box.
            dmslib.UnitListType unit = new dmslib.UnitListType
            {
                id = "IMP",
                name = tbUnitName.Text,
                manufacturer = "",
                nameUser = "",
                connectionType = "IMP",
                channelListFilename = "",
                isSelected = true
            };

            string dataTableName = dmslib.DB.GetDataTableName(identifier, unit.id);

            // The first entry is the date-time column, so only the value channels are passed on.
            List<dmslib.ChannelListType> channelList = new List<dmslib.ChannelListType>();
            for (int i = 1; i < channelNamesAndUnits.Count; i++)
            {
                channelList.Add(channelNamesAndUnits[i]);
            }

            // The data start is passed as a one-based line number, together with the separators
            // and date-time format used in the preview.
            ImportWindow f1 = new ImportWindow(tbFilepath.Text, cbDataStartIndex.SelectedIndex + 1, identifier, dataTableName, mConnectionParameters, mainData, unit, channelList,
                Path.Combine(mainData.mainDirectoryPath, mainData.unitsFolder), tbJobName.Text, dpStartDateTime.Value.Value, dmslib.RoleInSystem.PrimaryServer, dictionary,
                tbDateTimeFormat.Text, splitchar1, splitchar2, splitchar3, splitchar4, GetProperties(identifier));
            f1.Owner = this;
            f1.ShowDialog();
        }
        /// <summary>
        /// Collects the LAS header properties marked ToSave as job properties. Returns null rather
        /// than an empty list when none are marked.
        /// </summary>
        List<dmslib.JobProperties.PropertyType> GetProperties(string identifier)
        {
            List<dmslib.JobProperties.PropertyType> list = new List<dmslib.JobProperties.PropertyType>();
            for(int i = 0; i < lvProperties.Items.Count; i++)
            {
                dmslib.LASFile.PropertyType p = lvProperties.Items[i] as dmslib.LASFile.PropertyType;
                if(p.ToSave)
                {
                    list.Add(new dmslib.JobProperties.PropertyType
                    {
                        PropertyName = p.Name,
                        PropertyValue = p.Value
                    });
                }
            }
            if (list.Count > 0)
                return list;
            else
                return null;
        }
        private void btnCancel2_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Sorts by record span, endID minus startID, ascending. The comparer answers -1 when spans
        /// are equal.
        /// </summary>
        public void SortByID(List<dmslib.DataTableInfoType> list)
        {
            list.Sort(delegate (dmslib.DataTableInfoType info1, dmslib.DataTableInfoType info2)
            {
                if (info1.endID - info1.startID > info2.endID - info2.startID) return 1;
                else return -1;
            }
            );
        }

        /// <summary>
        /// The same span comparison with the order reversed.
        /// </summary>
        public void SortByIDDesc(List<dmslib.DataTableInfoType> list)
        {
            list.Sort(delegate (dmslib.DataTableInfoType info1, dmslib.DataTableInfoType info2)
            {
                if (info1.endID - info1.startID > info2.endID - info2.startID) return -1;
                else return 1;
            }
            );
        }

        /// <summary>
        /// Clicking the job name clears the list and reopens the selection.
        /// </summary>
        private void ucJobName_MouseDown(object sender, MouseButtonEventArgs e)
        {
            lvChannels.Items.Clear();
            ReadDatabase();
        }

        /// <summary>
        /// Shows the selection dialog, which updates both indexes and exportModifiedData by
        /// reference. Pressing exit closes the window. Otherwise the connection string is built for
        /// the chosen database, and its table info, channel list and record count are refreshed.
        /// </summary>
        private void ReadDatabase()
        {
            dmslib.SelectingChannels s1 = new dmslib.SelectingChannels(dbl, true, exportModifiedData, false, false, ldData, mainData, currentDbIndex, currentJobIndex,
                primaryServer, serverList, "", dictionary, null);
            bool addChannels = false;
            bool exitPressed = false;
            s1.ShowWindow(this, ref currentDbIndex, ref currentJobIndex, ref exportModifiedData, ref addChannels, ref exitPressed);
            if(exitPressed)
            {
                this.Close();
            }
            else
            {
                connectionParameters = "Server=" + dbl[currentDbIndex].ip + "\\" + mainData.SQLServerName + ";User=" + mainData.SQLAdminName + ";Password=" + mainData.SQLAdminPassword + ";Integrated Security=False;";
                dmslib.DB db = new dmslib.DB(connectionParameters, mainData);
                ucJobName.tbBox.Text = dbl[currentDbIndex].jobList[currentJobIndex].name;
                cbExportModifiedData.IsChecked = exportModifiedData;
                dataTableInfos = db.ReadTablesInfo(dbl[currentDbIndex].jobList[currentJobIndex], dictionary);
                RefreshChannelList();
                CountRecords(dataTableInfos); // na podstawie il.rekordow i wybranych kanalow
            }
        }

        /// <summary>
        /// Marks every channel, rebuilds the export list in job order, then refreshes the view and
        /// counts.
        /// </summary>
        private void btnAddAll_Click(object sender, RoutedEventArgs e)
        {
            SelectAllChannels();
            ChannelListFromSelection();
            RefreshChannelList();
            CountRecords(dataTableInfos);
        }

        /// <summary>
        /// Clears every mark, so the export list becomes empty and CountRecords shows 0 and
        /// disables Export.
        /// </summary>
        private void btnRemoveAll_Click(object sender, RoutedEventArgs e)
        {
            DeselectAllChannels();
            ChannelListFromSelection();
            RefreshChannelList();
            CountRecords(dataTableInfos);
        }

        /// <summary>
        /// The dialog returns an updated dbl whose isSelected flags become the export list. Errors
        /// are logged, and the record count is refreshed either way.
        /// </summary>
        private void btnSelectChannels_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                dmslib.ReadChannels f0 = new dmslib.ReadChannels(dbl, currentDbIndex, currentJobIndex, mainData, dictionary);
                dbl = f0.ShowWindow(this);
                ChannelListFromSelection();
                RefreshChannelList();
            }
            catch (Exception b1)
            {
                dmslib.MyLog.Write(mainData, "bntSelectChannel_Click: " + b1.Message);
            }
            CountRecords(dataTableInfos); // na podstawie il.rekordow i wybranych kanalow
        }

        /// <summary>
        /// Sets isSelected on every channel of every unit in the current job.
        /// ChannelListFromSelection then turns the marks into the export list.
        /// </summary>
        private void SelectAllChannels()
        {
            foreach (dmslib.UnitType unit in dbl[currentDbIndex].jobList[currentJobIndex].unitList)
            {
                foreach (dmslib.ChannelType channel in unit.channelList)
                    channel.isSelected = true;
            }
        }

        private void DeselectAllChannels()
        {
            foreach (dmslib.UnitType unit in dbl[currentDbIndex].jobList[currentJobIndex].unitList)
            {
                foreach (dmslib.ChannelType channel in unit.channelList)
                    channel.isSelected = false;
            }
        }

        // The channels marked in the job become the export list; listed channels keep their settings.
        private void ChannelListFromSelection()
        {
            // The list follows the job's unit and channel order. An existing entry with the same
            // unit connection and channel name is reused with its settings; otherwise a new one is
            // made with the job identifier. ChangeIdInChannel gets the position, so entries are
            // numbered 0, 1, 2 in list order.
            dmslib.JobType job = dbl[currentDbIndex].jobList[currentJobIndex];
            List<dmslib.ChannelViewType> list = new List<dmslib.ChannelViewType>();
            foreach (dmslib.UnitType unit in job.unitList)
                foreach (dmslib.ChannelType channel in unit.channelList.Where(x => x.isSelected))
                {
                    dmslib.ChannelViewType cw = ldData.channelList.Find(x => x.unitConnection == unit.connection && x.channelName == channel.name)
                        ?? new dmslib.ChannelViewType { identifier = job.identifier, unitConnection = unit.connection, channelName = channel.name };
                    dmslib.SelectingChannels.ChangeIdInChannel(cw, list.Count, dbl);
                    list.Add(cw);
                }
            ldData.channelList = list;
        }

        /// <summary>
        /// Sets each job channel's isSelected from whether ldData lists it, matched by unit
        /// connection and channel name, then lists ldData's channels by their user names. The
        /// all-channels label counts every channel of every unit; the selected label counts the
        /// listed ones.
        /// </summary>
        private void RefreshChannelList()
        {
            lvChannels.Items.Clear();
            int selectedChannelCnt_all = 0;
            int i;
            foreach (dmslib.UnitType unit in dbl[currentDbIndex].jobList[currentJobIndex].unitList)
            {
                selectedChannelCnt_all += unit.channelList.Count;
                foreach (dmslib.ChannelType channel in unit.channelList)
                    channel.isSelected = ldData.channelList.Exists(x => x.unitConnection == unit.connection && x.channelName == channel.name);
            }
            foreach (dmslib.ChannelViewType cw in ldData.channelList)
            {
                lvChannels.Items.Add(new ListViewType
                {
                    unitName = cw.unitNameUser,
                    channelName = cw.channelNameUser, channelUnit = cw.channelUnitNameUser
                });
            }
            i = lvChannels.Items.Count;
            lblSelectedChannels.Content = i.ToString();
            lblAllChannels.Content = selectedChannelCnt_all.ToString();
        }

        /// <summary>
        /// After the settings dialog closes, table info is re-read with the filter and the counts
        /// are recomputed.
        /// </summary>
        private void btnSettings_Click(object sender, RoutedEventArgs e)
        {
            Settings settings = new Settings(dataExportOptions, dataTableInfos, filter);
            settings.Owner = this;
            settings.ShowDialog();
            dmslib.DB db = new dmslib.DB(connectionParameters, mainData);
            dataTableInfos = db.ReadTablesInfo(dbl[currentDbIndex].jobList[currentJobIndex], filter, dictionary);
            CountRecords(dataTableInfos); // na podstawie il.rekordow i wybranych kanalow
        }

        /// <summary>
        /// Shows the record count of the table with the most records, counting both ends: start 1
        /// and end 500 give 500. With sampling on, the export count is divided by the sample
        /// divider, and filtered IDs are used when the date-time filter is on. Integer division
        /// makes 505 with divider 10 give 50. IDs of -1 or an empty channel list show 0, and Export
        /// is enabled only when the count is not "0".
        /// </summary>
        private void CountRecords(List<dmslib.DataTableInfoType> _dtinfo)
        {
            int index = GetIndexTheHighestNumberOfRecords(_dtinfo);

            //liczba wszystkich rekordow = endID - startID
            if (_dtinfo[index].startID != -1 && _dtinfo[index].endID != -1)
            {
                lblAllRecords.Content = (_dtinfo[index].endID - _dtinfo[index].startID + 1);
                int sampleDivider = 1;
                if (filter.sampleFilterEnabled)
                    sampleDivider = filter.sampleDivider;
                // do obliczenia liczby wybranych rekordow dzielimy liczbę rekordów przez zadany współczynnik
                if (filter.dateTimeEnabled)
                    lblRecordsToExport.Content = ((_dtinfo[index].endFilteredID - _dtinfo[index].startFilteredID + 1) / sampleDivider).ToString();
                else
                    lblRecordsToExport.Content = ((_dtinfo[index].endID - _dtinfo[index].startID + 1) / sampleDivider).ToString();
            }
            else
            {
                lblAllRecords.Content = "0";
                lblRecordsToExport.Content = "0";
            }

            if (lvChannels.Items.Count == 0)
            {
                lblAllRecords.Content = "0";
                lblRecordsToExport.Content =  "0";
            }

            if ((string)lblRecordsToExport.Content == "0")
                btnExport.IsEnabled = false;
            else
                btnExport.IsEnabled = true;
        }

        /// <summary>
        /// Returns -1 for null or empty input, otherwise the index of the largest positive count.
        /// Ties keep the earlier index, and with no positive count the result stays 0. Counts 0,
        /// 300, 300, 120 give 1.
        /// </summary>
        public int GetIndexTheHighestNumberOfRecords(List<dmslib.DataTableInfoType> dtinfo)
        {
            if (dtinfo == null)
                return -1;
            if (dtinfo.Count == 0)
                return -1;

            int index = 0;
            for (int i = 0; i < dtinfo.Count; i++)
            {
                if (Substract(dtinfo[i]) > 0)
                {
                    if (Substract(dtinfo[i]) > Substract(dtinfo[index]))
                        index = i;
                }
            }
            return index;
        }

        /// <summary>
        /// Returns the index of the smallest positive count; an index whose count is 0 is always
        /// replaced by the next positive one. Counts 0, 300, 120 give 2, and all zero gives 0.
        /// </summary>
        public int GetIndexTheLowestNumberOfRecords(List<dmslib.DataTableInfoType> dtinfo)
        {
            if (dtinfo == null)
                return -1;
            if (dtinfo.Count == 0)
                return -1;

            int index = 0;
            for (int i = 0; i < dtinfo.Count; i++)
            {
                if (Substract(dtinfo[i]) > 0)
                {
                    if (Substract(dtinfo[i]) < Substract(dtinfo[index]) || Substract(dtinfo[index]) == 0)
                        index = i;
                }
            }
            return index;
        }

        /// <summary>
        /// Inclusive record count, endID minus startID plus one. Either ID at -1 means no data and
        /// gives 0.
        /// </summary>
        private int Substract(dmslib.DataTableInfoType dtinfo)
        {
            if (dtinfo.endID == -1 || dtinfo.startID == -1)
                return 0;
            else
                return dtinfo.endID - dtinfo.startID + 1;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Needs a valid license. Without a destination path, the user names the file in the save
        /// dialog, offered as "EXP " plus the job name, and the chosen options replace
        /// dataExportOptions. With a destination path, the export uses default options, asks first
        /// when more than 100 records would go, and closes the window when it succeeds.
        /// </summary>
        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            if (!licStatus.valid)
            {
                System.Windows.MessageBox.Show(dictionary.Translate("NotAvailableInDemoMode!"));
                return;
            }
            string notAllowedChars = ",.;:[]{}()-=+?></\\";
            // port carries the SQL server name stored for the database; Window_Loaded sets it to
            // mainData.SQLServerName for a preselected job.
            string exportConnectionParameters = "Server=" + dbl[currentDbIndex].ip + "\\" + dbl[currentDbIndex].port + ";User=" + mainData.SQLAdminName + ";Password=" + mainData.SQLAdminPassword + ";Integrated Security=False";
            string jobName = "";

            if(String.IsNullOrEmpty(jobReportDestinationTextFilepath))
            {
                // usuwanie z nazwy joba niedozwolonych znaków
                string originalJobName = dbl[currentDbIndex].jobList[currentJobIndex].name;
                // Characters found in notAllowedChars are dropped, so "Test (A), 1.5" becomes
                // "Test A 15".
                for (int i = 0; i < originalJobName.Length; i++)
                {
                    char ch = originalJobName[i];
                    if (notAllowedChars.IndexOf(ch) == -1)// nie znaleziono znaku na liście zakazanych
                        jobName += ch;
                }

                dmslib.DMSSafeFileDialog f0 = new dmslib.DMSSafeFileDialog(dictionary, mainData);
                string destFilepath = "";
                dmslib.DataExportOptionsType tempDataExportOptionsType;
                if (f0.ShowWindow("EXP " + jobName, ref destFilepath, out tempDataExportOptionsType))
                {
                    dataExportOptions = tempDataExportOptionsType;
                    dmslib.ExportDataToCSV f1 = new dmslib.ExportDataToCSV(dictionary, exportConnectionParameters, mainData, dbl[currentDbIndex].jobList[currentJobIndex], ldData.channelList,
                        dataExportOptions, filter, destFilepath, exportModifiedData, false);
                    f1.Owner = this;
                    f1.ShowDialog();
                }
            }
            else // konkretne ustawienia pozwalają na eksport w sposób bardziej ogólny
            {
                // The count label is converted back to a number here; only more than 100 records
                // triggers the confirmation.
                if (Convert.ToInt32(lblRecordsToExport.Content) > 100)
                    if (dmslib.MyMessageBox.ShowWindow(this, dictionary.Translate("ThereIsMoreThan100Records.DoYouWantToExport?")
                        + Environment.NewLine + dictionary.Translate("IfNotSetupDataFilterInSettingWindow."), dictionary.Translate("Warning!")) == false)
                        return;
                // domyślne ustawienia
                dmslib.DataExportOptionsType dataExportOptions = new dmslib.DataExportOptionsType(mainData, dmslib.DataExportOptionsType.SettingsType.Default);
                // Uses the default options built just above, in a local that hides the field, so
                // the field keeps the loaded settings.
                dmslib.ExportDataToCSV f1 = new dmslib.ExportDataToCSV(dictionary, exportConnectionParameters, mainData, dbl[currentDbIndex].jobList[currentJobIndex],
                    ldData.channelList, dataExportOptions, filter, jobReportDestinationTextFilepath, exportModifiedData, true);
                f1.Owner = this;
                if (f1.ShowWindow())
                {
                    this.Close();
                }
                else
                {

                }
            }
        }

        /// <summary>
        /// Keeps exportModifiedData in step with the check box. It is passed to the selection
        /// dialog and to the export.
        /// </summary>
        private void cbExportModifiedData_Checked(object sender, RoutedEventArgs e)
        {
            exportModifiedData = true;
        }

        private void cbExportModifiedData_Unchecked(object sender, RoutedEventArgs e)
        {
            exportModifiedData = false;
        }
    }
}
