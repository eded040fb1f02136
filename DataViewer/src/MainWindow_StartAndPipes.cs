/*
 * Opens the viewer window in one of three modes (digital/gauge view, chart view or data table
 * view) and then keeps it in step with the managing "DMS" program over named pipes. Window_Loaded
 * reads the main configuration, checks the licence for the chosen mode, and sets up the title,
 * icon, panels and context menu. It then either loads a saved settings file and starts the view,
 * or prepares default settings and opens setup. The window listens on a pipe named after its own
 * process id. Incoming messages can close it, switch it to a new job, rename the job or reload
 * channel translations, and the shared ldData, databaseList, currentDbIndex and currentJobIndex
 * are updated in place.
 */
using dmslib;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Win32;
using System.Reflection;
using System.Windows.Threading;
using System.IO;
using System;
using dct;
using System.Windows.Media.Effects;
using System.Collections.Generic;
using Xceed.Wpf.Toolkit;
using System.Linq;
using System.Diagnostics;

namespace DataViewer
{
    public partial class MainWindow : Window
    {

        /// <summary>
        /// Startup sequence for the window; the order matters, because later steps read fields set
        /// by earlier ones: mainData, licStatus and elStatus, myLog, and then ldData and
        /// databaseList. Any early return closes the window before the SizeChanged handler at the
        /// end is attached.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
   
            // Folder of the running executable, used below to locate the mode icons in its
            // "images" subfolder.
            string exePath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);

            // Without the main configuration file there is no mainData, no licence path and no
            // language, so the window closes immediately.
            if (File.Exists(dmsConfigFilepath))
            {
                SaveLoadMainData saveLoadMain = new SaveLoadMainData();
                mainData = saveLoadMain.Load(dmsConfigFilepath);

                // Both paths are built from mainData's main directory and config folder; the
                // licence path feeds every Checker.Access call below.
                licensePath = System.IO.Path.Combine(mainData.mainDirectoryPath, mainData.configFolder, mainData.licenseFilename);
                defaultSettingsFilepath = System.IO.Path.Combine(mainData.mainDirectoryPath, mainData.configFolder, MyGlobals.defaultSettingsFile);

                SetLanguage(mainData.language);
            }
            else { this.Close();  return; }

            //-----------------------------
            if (!string.IsNullOrEmpty(currentSettingsFilepath)) //Otkrij iz shto e startuvan
            {
                // A settings path passed in at start means the window was opened for a saved view,
                // and its file name is reused as is.
                settingsFilename = System.IO.Path.GetFileName(currentSettingsFilepath);
            }
            else
            {
                // Otherwise a new file name is generated with an extension chosen per mode: gauge
                // mode "gsv", digital "dgv", chart "chv", data table "dtv"; any other mode leaves
                // settingsFilename unchanged.
                if (dataViewerOption == Constants.DIGITALVIEW)
                {
                    if (gaugeMode) settingsFilename = Serialization.GetFilename(mainData, "gsv");
                    else settingsFilename = Serialization.GetFilename(mainData, "dgv");
                }
                else if (dataViewerOption == Constants.CHARTVIEW) settingsFilename = Serialization.GetFilename(mainData, "chv");
                else if (dataViewerOption == Constants.DATATABLEVIEW) settingsFilename = Serialization.GetFilename(mainData, "dtv");
            }
            //-----------------------------

            //LIZENZ STUFF

            bool rUn = false;
            string iconPath = "";

            if (dataViewerOption == Constants.DIGITALVIEW)
            {
                // rUn is true when the licence allows this mode; licStatus is filled by reference
                // and later drives the expiry/demo label.
                rUn = Checker.Access(mainData, licensePath, Checker.Options.run_DV, ref licStatus);

                if (rUn == false)
                {
                    // Without a licence the window runs in demo mode, but only as a single
                    // instance; if another copy of this executable is already running, the user is
                    // told so and this window closes.
                    if (CheckIfDvAlreadyWorks()) { Close();  return; }
                }

                // gaugeMode shares the digital view mode and only changes the title.
                if (!gaugeMode) Title = dictionary.Translate("DMSButtonDigitalDisplayView");
                else Title = Title = dictionary.Translate("DMSButtonGaugeView");

                // Only the icon path is stored here; it is converted to an ImageSource later,
                // after the context menu is set up.
                iconPath = System.IO.Path.Combine(exePath, "images", "dv.png");
                ShowDigitalView(1);
                gdChartView.Visibility = Visibility.Collapsed;
                dpDataTableView.Visibility = Visibility.Collapsed;
            }
            else if (dataViewerOption == Constants.CHARTVIEW)
            {
                rUn = Checker.Access(mainData, licensePath, Checker.Options.run_CV, ref licStatus);

                if (rUn == false)
                {
                    if (CheckIfDvAlreadyWorks()) { Close();  return; }
                }

                Title = dictionary.Translate("DMSButtonChartView");
                iconPath = System.IO.Path.Combine(exePath, "images", "chart.png");
                WrapPanel wrap = wpLegendOutside1;
                gdChartView.Visibility = Visibility.Visible;
                dpDataTableView.Visibility = Visibility.Collapsed;
                this.MouseRightButtonUp += new MouseButtonEventHandler(Window_MouseRightButtonUp);
                this.MouseRightButtonDown += new MouseButtonEventHandler(Window_MouseRightButtonDown);
            }
            else if (dataViewerOption == Constants.DATATABLEVIEW)
            {
                // Data table view is not licence-checked, so it never shows the demo label.
                rUn = true;
                Title = dictionary.Translate("DMSButtonDataTableView");
                iconPath = System.IO.Path.Combine(exePath, "images", "dt.png");

                gdChartView.Visibility = Visibility.Collapsed;
                dpDataTableView.Visibility = Visibility.Visible;

                cbNrOfRecords.ItemsSource = NumbersOfRecords;
                // The filter list holds 17 periods: "-" (all zero), then 1 to 30 seconds, 1 to 30
                // minutes and 1 hour. Only one of the three fields is non-zero in each entry, and
                // each label is the number followed by the translated unit, for example 5 +
                // Translate("sec").
                recordPeriodsFilter.Add(
                        new RecordFilterType() { period_sec = 0, period_min = 0, period_hour = 0, description = "-" });
                recordPeriodsFilter.Add(
                        new RecordFilterType() { period_sec = 1, period_min = 0, period_hour = 0, description = 1 + dictionary.Translate("sec") });
                recordPeriodsFilter.Add(
                        new RecordFilterType() { period_sec = 2, period_min = 0, period_hour = 0, description = 2 + dictionary.Translate("sec") });
                recordPeriodsFilter.Add(
                        new RecordFilterType() { period_sec = 3, period_min = 0, period_hour = 0, description = 3 + dictionary.Translate("sec") });
                recordPeriodsFilter.Add(
                        new RecordFilterType() { period_sec = 5, period_min = 0, period_hour = 0, description = 5 + dictionary.Translate("sec") });
                recordPeriodsFilter.Add(
                        new RecordFilterType() { period_sec = 10, period_min = 0, period_hour = 0, description = 10 + dictionary.Translate("sec") });
                recordPeriodsFilter.Add(
                        new RecordFilterType() { period_sec = 20, period_min = 0, period_hour = 0, description = 20 + dictionary.Translate("sec") });
                recordPeriodsFilter.Add(
                        new RecordFilterType() { period_sec = 30, period_min = 0, period_hour = 0, description = 30 + dictionary.Translate("sec") });
                recordPeriodsFilter.Add(
                        new RecordFilterType() { period_sec = 0, period_min = 1, period_hour = 0, description = 1 + dictionary.Translate("min") });
                recordPeriodsFilter.Add(
                        new RecordFilterType() { period_sec = 0, period_min = 2, period_hour = 0, description = 2 + dictionary.Translate("min") });
                recordPeriodsFilter.Add(
                        new RecordFilterType() { period_sec = 0, period_min = 3, period_hour = 0, description = 3 + dictionary.Translate("min") });
                recordPeriodsFilter.Add(
                        new RecordFilterType() { period_sec = 0, period_min = 5, period_hour = 0, description = 5 + dictionary.Translate("min") });
                recordPeriodsFilter.Add(
                        new RecordFilterType() { period_sec = 0, period_min = 10, period_hour = 0, description = 10 + dictionary.Translate("min") });
                recordPeriodsFilter.Add(
                        new RecordFilterType() { period_sec = 0, period_min = 15, period_hour = 0, description = 15 + dictionary.Translate("min") });
                recordPeriodsFilter.Add(
                        new RecordFilterType() { period_sec = 0, period_min = 20, period_hour = 0, description = 20 + dictionary.Translate("min") });
                recordPeriodsFilter.Add(
                        new RecordFilterType() { period_sec = 0, period_min = 30, period_hour = 0, description = 30 + dictionary.Translate("min") });
                recordPeriodsFilter.Add(
                        new RecordFilterType() { period_sec = 0, period_min = 0, period_hour = 1, description = 1 + dictionary.Translate("hour") });
  
                // The list is bound only after it is complete, so the combo box sees all 17
                // entries at once.
                cbFilter.ItemsSource = recordPeriodsFilter;

            }

            if (rUn)
            {
                // When licensed, a label appears only if an expiry warning is set; warning2 takes
                // precedence and shows red, warning1 alone shows orange, each with the expiry
                // date.
                if (licStatus.warning1 || licStatus.warning2)
                {
                    if (licStatus.warning2) lblDemo.Foreground = Brushes.Red;
                    else lblDemo.Foreground = Brushes.Orange;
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
                // An unlicensed chart or digital view that was not closed above keeps running with
                // a red demo-mode label.
                lblDemo.Foreground = Brushes.Red;
                lblDemo.Content = dictionary.Translate("DemoMode");
                gdDemo.Visibility = Visibility.Visible;
            }

            // The event logger licence must be read before InitializeContextMenu, because an
            // invalid elStatus hides the event logger and show-events menu items there.
            Checker.Access(mainData, licensePath, Checker.Options.edit_EL, ref elStatus);
            //-----------------------------



            InitializeContextMenu(dataViewerOption);
            var bmpIcon = new ImageSourceConverter();
            // ImageSourceConverter turns the icon path string chosen per mode into the window
            // icon.
            this.Icon = (ImageSource)bmpIcon.ConvertFromString(iconPath);

            // The server list is built from this machine's name, the primary and secondary
            // servers, the IP list and the configured SQL server name.
            ServerList = DB.GetServerList(Environment.MachineName, primaryServer, secondaryServer, serverIpList, mainData.SQLServerName);

            // Logging starts here, after the licence and UI setup, so earlier steps cannot write
            // to myLog; UDP sending is switched off for this log.
            myLog = new MyLog(mainData.myIp, mainData.mainDirectoryPath, mainData.logFolder, Assembly.GetExecutingAssembly().GetName().Name);
            myLog.UdpEnabled = false;
            myLog.Save("Program Start. Mode: " + dataViewerOption);
            // The pipe is named after this process's id, so the managing program can address each
            // viewer window separately; it allows one server instance.
            NamedPipe_StartListen(Process.GetCurrentProcess().Id.ToString(), 1);

            if (!string.IsNullOrEmpty(currentSettingsFilepath)) //Otkrij iz shto e startuvan
            {
                myLog.Save("Reading settings from " + currentSettingsFilepath);
                // ldData may be null if the file could not be loaded, and then databaseList is set
                // to null as well, which leads to the close path below.
                ldData = LoadSettings(currentSettingsFilepath);
                databaseList = ldData is object ? ReadDatabases(ldData.channelList) : null;
                // A null list means the settings could not be read or none of the saved channels were found; the management program
                // is still told the window loaded, so it does not wait for it, and the window
                // closes.
                if (databaseList == null) //no channels found
                {
                    if (!string.IsNullOrEmpty(currentSettingsFilepath))
                    {
                        // The "loaded" notice carries this process id after the chart-view prefix,
                        // whatever the mode.
                        NamedPipe_SendToDMS(Constants.NP_CHARTVIEW_LOADED + Process.GetCurrentProcess().Id.ToString());
                    }
                    this.Close();
                    return;
                }

                // Each saved channel gets its list position as orderIndex, and its id is rebuilt
                // against the databases just read, with index i. For three channels the order
                // indexes are 0, 1 and 2.
                for (int i = 0; i < ldData.channelList.Count; i++)
                {
                    ldData.channelList[i].orderIndex = i;
                    SelectingChannels.ChangeIdInChannel(ldData.channelList[i], i, databaseList);
                }

                
                ChangeWindowStyle();
                LoadWindowParameters();

                int ct = MyGlobals.DefaultColorTheme;
                // The default colour theme is overwritten at once by the theme saved in the
                // settings.
                ct = ldData.colorTheme;

                if (ldData.chartViewSettings is object)
                {
                    // A saved legend font size of zero switches the frame to a three-D border
                    // window; the digital view settings below do the same for a zero label font
                    // size.
                    if (ldData.chartViewSettings.legendLabelsFontSize == 0) WindowStyle = WindowStyle.ThreeDBorderWindow;
                    if (dataViewerOption == Constants.CHARTVIEW)
                    {
                        // Chart view always starts with X-axis auto scaling on, whatever was
                        // saved, and takes gauge mode from the saved chart settings.
                        ldData.chartViewSettings.axisX.axisXAutoScaling = true;
                        gaugeMode = ldData.chartViewSettings.GaugeMode;
                    }

                    // Older settings without event logger settings get new ones. If the chart
                    // showed events, events stay visible but info, warnings and alarms start
                    // hidden.
                    if (ldData.eventLoggerSettings is null)
                    {
                        ldData.eventLoggerSettings = new EventLoggerSettings();
                        if (ldData.chartViewSettings.ShowEvents)
                        {
                            ldData.eventLoggerSettings.HideEvents = false;
                            ldData.eventLoggerSettings.HideInfo = true;
                            ldData.eventLoggerSettings.HideWarnings = true;
                            ldData.eventLoggerSettings.HideAlarms = true;
                        }
                    }
                }

                if (ldData.digitalViewSettings is object)
                {
                    if (ldData.digitalViewSettings.labelsFontSize == 0) WindowStyle = WindowStyle.ThreeDBorderWindow;
                }

                SetBackgroundStyle();

                if (dataViewerOption == Constants.DIGITALVIEW)
                {
                    RunDigitalView(ldData);
                    Process pr = Process.GetCurrentProcess();
                    // Only digital view reports "loaded" to the managing program at this point,
                    // using its own prefix and the process id; chart view runs both the chart and
                    // its embedded digital view.
                    if (!string.IsNullOrEmpty(currentSettingsFilepath)) NamedPipe_SendToDMS(Constants.NP_DIGITALVIEW_LOADED + pr.Id.ToString());
                }
                if (dataViewerOption == Constants.CHARTVIEW)
                {
                    RunChartView(ldData);
                    RunDigitalView(ldData);
                }
                if (dataViewerOption == Constants.DATATABLEVIEW)
                {
                    SetDtPickers();
                    RunDataTableView();
                }
            }

            if (ldData == null)//No default settings in Json file, or was opened without Json file (from menu only)
            {
                // Default settings are used as a template for style only. Everything tied to
                // specific channels is stripped below, so setup starts empty.
                if (File.Exists(defaultSettingsFilepath))
                {
                    myLog.Save("Reading default settings");
                    // The mode title set earlier is captured before loading, because the loaded
                    // defaults' window title is replaced with it.
                    string title = Title;
                    ldData = LoadSettings(defaultSettingsFilepath);
                    if (ldData != null)
                    {
                        if (ldData.eventLoggerSettings is null)
                        {
                            ldData.eventLoggerSettings = new EventLoggerSettings();
                        }

                        // Title and frame style are reset so the template's values do not carry
                        // over.
                        ldData.WindowTitle = title;
                        ldData.WindowFrameStyle = MyGlobals.defaultWindowFrameStyle;

                        ChangeWindowStyle();

                        if (ldData.chartViewSettings is object)
                        {
                            if (dataViewerOption == Constants.CHARTVIEW)
                            {
                                // Chart view never starts in gauge mode from the defaults.
                                ldData.chartViewSettings.GaugeMode = false;
                                gaugeMode = ldData.chartViewSettings.GaugeMode;
                            }

                            // Axes, series, alarms, value boxes, horizontal lines and the event
                            // list position all refer to channels, so they are cleared or nulled;
                            // X-axis options are reset to auto scaling, no start point and a
                            // linear scale.
                            if (ldData.chartViewSettings.axes is object)
                            {
                                ldData.chartViewSettings.axes.Clear(); ldData.chartViewSettings.axes = null;
                            }
                            if (ldData.chartViewSettings.axisX is object)
                            {
                                ldData.chartViewSettings.axisX.axisXAutoScaling = true;
                                ldData.chartViewSettings.axisX.startPoint = false;
                                ldData.chartViewSettings.axisX.logarithmicScale = false;
                            }
                            if (ldData.chartViewSettings.series is object)
                            {
                                ldData.chartViewSettings.series.Clear();
                            }
                        }

                        if (ldData.alarms is object)
                        {
                            ldData.alarms.Clear();
                        }

                        if (ldData.digitalViewSettings is object)
                        {
                            if (ldData.digitalViewSettings.valueBoxes is object)
                            {
                                ldData.digitalViewSettings.valueBoxes.Clear();
                            }
                        }



                        
                        if (ldData.HorizontalLines is object) ldData.HorizontalLines.Clear();

                        if (ldData.chartViewSettings is object)
                           ldData.chartViewSettings.EventListPosition = null;


                        SetBackgroundStyle();
                    }
                }
                // Reached when there is no default settings file or it failed to load: a blank
                // LDData with a default frame style, four title colours and empty event logger
                // settings.
                if (ldData == null)
                {
                    ldData = new LDData();
                    ldData.WindowTitle = this.Title;
                    ldData.WindowFrameStyle = MyGlobals.defaultWindowFrameStyle;
                    // Four title colours are set here: cyan, black, dark blue and black.
                    ldData._titleColor = new SerializedColor[] { Colors.Cyan, Colors.Black, Colors.DarkBlue, Colors.Black };
                    ldData.eventLoggerSettings = new EventLoggerSettings();

                    ChangeWindowStyle();
                    SetBackgroundStyle();
                }
                // In setup mode the database list starts empty and is only filled from a
                // preselected job below.
                databaseList = new List<DatabaseType>();
                // A title font size of zero is treated as unset and replaced with the global
                // default.
                if (ldData.titleFontSize == 0) ldData.titleFontSize = MyGlobals.defaultTitleFontSize;
                if (!string.IsNullOrEmpty(selectedJob))
                {
                    string ip = "";
                    string identifier = "";

                    char[] delimiterChars = { ';' };
                    // selectedJob is expected as "host;identifier". Anything that does not split
                    // into exactly two fields is ignored; for example "srv1;JOB7" gives ip "srv1"
                    // and identifier "JOB7".
                    string[] fields = selectedJob.Split(delimiterChars);

                    if (fields.Length == 2)
                    {
                        ip = fields[0];
                        identifier = fields[1];
                        // The connection uses the given host with the configured SQL server name
                        // and admin credentials; the new database entry stores the SQL server name
                        // as its port.
                        string connectionString = DB.CreateConnectionString(ip, mainData.SQLServerName, mainData.SQLAdminName, mainData.SQLAdminPassword);
                        DatabaseType dbt = new DatabaseType
                        {
                            ip = ip,
                            port = mainData.SQLServerName
                        };
                        databaseList.Add(dbt);
                        DB db = new DB(connectionString, mainData);

                        // The job list is read from this single database at index 0, and the job
                        // with a matching identifier is searched for; an empty list leaves the job
                        // index at -1.
                        currentDbIndex = 0;
                        databaseList[currentDbIndex].jobList = db.ReadJobList();
                        currentJobIndex = -1;
                        if (databaseList[currentDbIndex].jobList.Count > 0)
                            currentJobIndex = databaseList[currentDbIndex].jobList.FindIndex(x => x.identifier == identifier);

                        // If the job is not found, both indexes are reset to -1 and selectedJob is
                        // cleared, so setup opens with no job preselected.
                        if (currentJobIndex == -1)
                        {
                            currentDbIndex = -1;
                            selectedJob = "";
                        }
                    }
                }
                // Every path through the no-settings branch ends in setup.
                GoToSetup();
            }


            // Attached only after loading, so size changes made while loading do not reach
            // Window_SizeChanged.
            SizeChanged += Window_SizeChanged;

        }
        /// <summary>
        /// Docks the digital view panel inside the chart view: 1 for top, 2 for left, 3 for right,
        /// and any other value hides it. Margins keep a 10-unit gap on the docked side, and the
        /// chart is then redrawn from ldData.
        /// </summary>
        public void ShowDigitalView(int digitalViewStyle)
        {
            // In every other mode this method changes nothing and does not redraw.
            if (dataViewerOption == Constants.CHARTVIEW)
            {
                if (digitalViewStyle == 1)
                {
                    DockPanel.SetDock(gdDigitalView, Dock.Top);
                    gdDigitalView.Margin = new Thickness(0, 10, 0, 0);
                    svDigitalView.Visibility = Visibility.Visible;
                }
                else if (digitalViewStyle == 2)
                {
                    DockPanel.SetDock(gdDigitalView, Dock.Left);
                    gdDigitalView.Margin = new Thickness(10, 10, 0, 0);
                    svDigitalView.Visibility = Visibility.Visible;
                }
                else if (digitalViewStyle == 3)
                {
                    DockPanel.SetDock(gdDigitalView, Dock.Right);
                    gdDigitalView.Margin = new Thickness(0, 10, 10, 0);
                    svDigitalView.Visibility = Visibility.Visible;
                }
                else
                {
                    svDigitalView.Visibility = Visibility.Collapsed;
                }

                // The chart is redrawn because the space left for it changes with the panel's
                // position.
                UpdateChart(ldData, false);
            }
        }
        /// <summary>
        /// Sets which context menu items exist per mode. Chart view shows every item; digital view
        /// shows print, export, channels, alarms and settings; any other mode (data table) shows
        /// the same minus alarms.
        /// </summary>
        private void InitializeContextMenu(string mode)
        {
            if (mode == Constants.DIGITALVIEW)
            {
                cmView.Visibility = Visibility.Collapsed;
                cmRectangleFunction.Visibility = Visibility.Collapsed;
                cmAnnotation.Visibility = Visibility.Collapsed;
                cmShowEvents.Visibility = Visibility.Collapsed;
                cmPrint.Visibility = Visibility.Visible;
                cmExport.Visibility = Visibility.Visible;
                cmChannels.Visibility = Visibility.Visible;
                cmSetVirtualChannels.Visibility = Visibility.Collapsed;
                cmReplay.Visibility = Visibility.Collapsed;
                cmEventLogger.Visibility = Visibility.Collapsed;
                cmAnnotation.Visibility = Visibility.Collapsed;
                cmAlarms.Visibility = Visibility.Visible;
                cmSettingsAll.Visibility = Visibility.Visible;
                cmHorizontalLines.Visibility = Visibility.Collapsed;
                cmXAxis.Visibility = Visibility.Collapsed;
            }
            else if (mode == Constants.CHARTVIEW)
            {
                cmView.Visibility = Visibility.Visible;
                cmRectangleFunction.Visibility = Visibility.Visible;
                cmAnnotation.Visibility = Visibility.Visible;
                cmPrint.Visibility = Visibility.Visible;
                cmExport.Visibility = Visibility.Visible;
                cmChannels.Visibility = Visibility.Visible;
                cmSetVirtualChannels.Visibility = Visibility.Visible;
                cmReplay.Visibility = Visibility.Visible;
                cmEventLogger.Visibility = Visibility.Visible;
                cmAnnotation.Visibility = Visibility.Visible;
                cmShowEvents.Visibility = Visibility.Visible;
                cmAlarms.Visibility = Visibility.Visible;
                cmSettingsAll.Visibility = Visibility.Visible;
                cmHorizontalLines.Visibility = Visibility.Visible;
                cmXAxis.Visibility = Visibility.Visible;
            }
            else
            {
                cmView.Visibility = Visibility.Collapsed;
                cmRectangleFunction.Visibility = Visibility.Collapsed;
                cmAnnotation.Visibility = Visibility.Collapsed;
                cmShowEvents.Visibility = Visibility.Collapsed;
                cmPrint.Visibility = Visibility.Visible;
                cmExport.Visibility = Visibility.Visible;
                cmChannels.Visibility = Visibility.Visible;
                cmSetVirtualChannels.Visibility = Visibility.Collapsed;
                cmReplay.Visibility = Visibility.Collapsed;
                cmEventLogger.Visibility = Visibility.Collapsed;
                cmAnnotation.Visibility = Visibility.Collapsed;
                cmAlarms.Visibility = Visibility.Collapsed;
                cmSettingsAll.Visibility = Visibility.Visible;
                cmHorizontalLines.Visibility = Visibility.Collapsed;
                cmXAxis.Visibility = Visibility.Collapsed;
            }
            // Client installations keep the rectangle function menu but cannot use its filtering
            // entry.
            if (mainData.roleInSystem == RoleInSystem.Client.ToString()) cmRectFuncFiltering.IsEnabled = false;

            // This licence check runs after the mode settings and overrides them, so without a
            // valid event logger licence those two items stay hidden even in chart view.
            if (!elStatus.valid)
            {
                cmEventLogger.Visibility = Visibility.Collapsed;
                cmShowEvents.Visibility = Visibility.Collapsed;
            }


        }
        /// <summary>
        /// Replaces the whole application resource dictionary with the one for the given language
        /// code, so translated resources are taken from the new dictionary.
        /// </summary>
        public void SetLanguage(string inFiveCharLang)
        {
            Application.Current.Resources = dictionary.SetLanguage(inFiveCharLang);
        }
        /// <summary>
        /// A new NamedPipes object is created per call; its log and message events go to this
        /// window's handlers before listening starts.
        /// </summary>
        private void NamedPipe_StartListen(string namedPipe, int maxNumberOfServerInstances)
        {
            NamedPipes np = new NamedPipes();

            np.logMessage += NamedPipe_logMessage;
            np.PipeMessage += NamedPipe_PipeMessage;

            np.Listen(namedPipe, maxNumberOfServerInstances);

        }
        /// <summary>
        /// Dispatches pipe messages by prefix. Close, title and view updates run through
        /// Dispatcher.Invoke, which runs them on the window's UI thread and waits for them; the
        /// data updates before them run outside that call.
        /// </summary>
        private void NamedPipe_PipeMessage(string message)
        {
            // The close message must match exactly, not only as a prefix.
            if (message == Constants.NP_CLOSEWINDOW)
            {
                this.Dispatcher.Invoke(() =>
                {
                    this.Close();
                });
            }
            else if (message.StartsWith(Constants.NP_JOBIDENTIFIER))//da se reloadira bazata
            {
                // Payload after the prefix is a job identifier; the literal "Error" is ignored,
                // and any other value switches the view to that job.
                if (message.Length > Constants.NP_JOBIDENTIFIER.Length)
                {
                    string jobIdentifier = message.Remove(0, Constants.NP_JOBIDENTIFIER.Length);
                    if (jobIdentifier != "Error")
                    {
                        NewJob(jobIdentifier);
                    }
                }
            }
            else if (message.StartsWith(Constants.NP_IDANDJOBNAME))//update jobname u headerot na cw i dv
            {
                if (message.Length > Constants.NP_IDANDJOBNAME.Length)
                {
                    string id_jobName = message.Remove(0, Constants.NP_IDANDJOBNAME.Length);
                    // The payload is a 15-character job identifier followed by the job name, and
                    // more than 16 characters are required. For example, a 20-character payload
                    // gives a 15-character identifier and a 5-character name.
                    if (id_jobName.Length > 16)
                    {
                        string jobIdentifier = id_jobName.Remove(15);
                        string jobName = id_jobName.Remove(0, 15);
                        // The rename applies only when a job is selected and its identifier
                        // matches. Every saved channel and the window title then get the new name.
                        if (currentDbIndex != -1 && currentJobIndex != -1 && ldData is object)
                        {
                            if (jobIdentifier == databaseList[currentDbIndex].jobList[currentJobIndex].identifier)
                            {
                                databaseList[currentDbIndex].jobList[currentJobIndex].name = jobName;
                                if (ldData.channelList is object)
                                {
                                    foreach (ChannelViewType channel in ldData.channelList)
                                    {
                                        channel.jobName = jobName;
                                    }
                                    this.Dispatcher.Invoke(() =>
                                    {
                                        this.Title = ldData.WindowTitle + " - " + jobName;
                                    });
                                }
                            }
                        }
                    }
                }
            }
            else if (message.StartsWith(Constants.NP_TRANSLATION_CHANGED))
            {
                // Translations are reloaded only for the current job and only when channels are
                // loaded; the view is rebuilt per mode when at least one saved channel's name
                // changed.
                if (message.Length > Constants.NP_TRANSLATION_CHANGED.Length)
                {
                    string jobIdentifier = message.Remove(0, Constants.NP_TRANSLATION_CHANGED.Length);
                    if (!string.IsNullOrWhiteSpace(jobIdentifier))
                    {
                        if (currentDbIndex != -1 && currentJobIndex != -1 && ldData is object && ldData.channelList is object && ldData.channelList.Count > 0)
                        {
                            if (jobIdentifier == databaseList[currentDbIndex].jobList[currentJobIndex].identifier)
                            {
                                bool reloadWindow = false;
                                ReloadChannelTranslations(ldData, databaseList, currentDbIndex, currentJobIndex, out reloadWindow);
                                if (reloadWindow)
                                {
                                    this.Dispatcher.Invoke(() =>
                                    {
                                        if (dataViewerOption == Constants.DIGITALVIEW)
                                        {
                                            RunDigitalView(ldData);
                                        }
                                        else if (dataViewerOption == Constants.CHARTVIEW)
                                        {
                                            RunChartView(ldData);
                                            RunDigitalView(ldData);
                                        }
                                        else if (dataViewerOption == Constants.DATATABLEVIEW)
                                        {
                                            RunDataTableView();
                                        }
                                    });
                                }
                            }
                        }
                    }
                }
            }
            else if (message.StartsWith(Constants.NP_RELOAD))//ovie parametri za Reloadiranje mozhe da dojdat od dms ili od DataView 
            {
                // Reload needs a selected job and settings, and only chart view acts on it, by
                // rebuilding the chart and then its digital panel.
                if (currentDbIndex != -1 && currentJobIndex != -1 && ldData is object)
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        if (dataViewerOption == Constants.CHARTVIEW)
                        {
                            RunChartView(ldData);
                            RunDigitalView(ldData);
                        }
                    });
                }
            }
        }
        /// <summary>
        /// Switches the open view to another job with the same channels. The switch is skipped when
        /// no job is selected, when the current job already has a stop time (stopJob not default)
        /// or when no channels are loaded.
        /// </summary>
        private void NewJob(string identifier)
        {
            if (currentDbIndex == -1 || currentJobIndex == -1) return;
            if (databaseList[currentDbIndex].jobList[currentJobIndex].stopJob != default(DateTime)) return;
            if (ldData.channelList == null) return;
            if (ldData.channelList.Count == 0) return;

            string connectionString = DB.GetConnectionString(ldData.channelList[0].serverIp, mainData);
            DB db = new DB(connectionString, mainData);

            // ReloadDbWithNewJob writes the new job index directly into currentJobIndex, so if the
            // job is not found the index becomes -1 and later pipe messages that need a job are
            // ignored.
            if (ReloadDbWithNewJob(ldData, identifier, databaseList, currentDbIndex, out currentJobIndex))
            {
                // Channel identifiers and job names are rewritten under a lock on ldData before
                // the views are rebuilt on the UI thread.
                lock (ldData)
                {
                    foreach (ChannelViewType channel in ldData.channelList)
                    {
                        channel.identifier = identifier;
                        channel.jobName = databaseList[currentDbIndex].jobList[currentJobIndex].name;
                    }
                }
                this.Dispatcher.Invoke(() =>
                {
                    if (dataViewerOption == Constants.DIGITALVIEW)
                    {
                        RunDigitalView(ldData);
                    }
                    else if (dataViewerOption == Constants.CHARTVIEW)
                    {
                        RunChartView(ldData);//we must first create the chart because we need to access and remove all chart functions (like cursors)
                        RunDigitalView(ldData);
                    }
                    else if (dataViewerOption == Constants.DATATABLEVIEW)
                    {
                        RunDataTableView();
                    }

                });
            }
        }
        /// <summary>
        /// Re-reads the job list of the selected database, then the units and channels of the
        /// wanted job, and marks the saved channels as selected. It returns true only if the job
        /// exists, its unit list and every unit's channel list could be read, and the number of
        /// matches equals the number of saved channels.
        /// </summary>
        private bool ReloadDbWithNewJob(LDData lddata, string identifier, List<DatabaseType> dbList, int selectedDbIndex, out int selectedJobIndex)
        {
            string connectionString = DB.GetConnectionString(ldData.channelList[0].serverIp, mainData);
            DB db = new DB(connectionString, mainData);

            //read all the jobs from the selected db
            dbList[selectedDbIndex].jobList = db.ReadJobList();
            // -1 is the "not found" result that callers test for.
            selectedJobIndex = -1;
            if (dbList[selectedDbIndex].jobList.Count > 0)
                selectedJobIndex = dbList[selectedDbIndex].jobList.FindIndex(x => x.identifier == identifier);

            // counter adds one for each saved channel found in a unit; for 3 saved channels, 3
            // matches give true and 2 give false.
            int counter = 0;
            if (selectedJobIndex != -1)
            {
                dbList[selectedDbIndex].jobList[selectedJobIndex].unitList = db.ReadUnitList(identifier, dictionary);
                if (dbList[selectedDbIndex].jobList[selectedJobIndex].unitList != null)
                {
                    foreach (UnitType unit in dbList[selectedDbIndex].jobList[selectedJobIndex].unitList)
                    {
                        unit.channelList = db.ReadChannelList(identifier, unit.connection, dictionary);
                        if (unit.channelList != null)
                        {
                            //select the channels from this job whom id's are in the channellist of the loaded json file
                            foreach (ChannelViewType ch in lddata.channelList)
                            {
                                // A saved channel matches by channel name within a unit whose
                                // connection equals the channel's saved unit connection.
                                int index2 = unit.channelList.FindIndex(x => x.name == ch.channelName && unit.connection == ch.unitConnection);
                                if (index2 != -1) 
                                { 
                                    unit.channelList[index2].isSelected = true;
                                    counter++;
                                }
                            }
                        }
                        else return false;
                    }
                    // A shortfall means some saved channels do not exist in the new job, so the
                    // switch is refused.
                    if (lddata.channelList.Count != counter) return false;
                    return true;
                }

            }
            return false;
        }
        /// <summary>
        /// Re-reads each unit's channels of the current job. Saved channels get a user name built
        /// by ExcludeTranslation from the fresh translations, and reloadWindow is set when any of
        /// them matched. Every cached channel of the unit then takes the fresh user name and
        /// translations.
        /// </summary>
        private void ReloadChannelTranslations(LDData lddata, List<DatabaseType> dbList, int selectedDbIndex, int selectedJobIndex, out bool reloadWindow)
        {
            reloadWindow = false;
            string connectionString = DB.GetConnectionString(ldData.channelList[0].serverIp, mainData);
            DB db = new DB(connectionString, mainData);

            if (dbList[selectedDbIndex].jobList[selectedJobIndex].unitList != null)
            {
                foreach (UnitType unit in dbList[selectedDbIndex].jobList[selectedJobIndex].unitList)
                {
                    // A unit whose channel list cannot be read is skipped, and the other units are
                    // still processed.
                    List<ChannelType> cl = db.ReadChannelList(dbList[selectedDbIndex].jobList[selectedJobIndex].identifier, unit.connection, dictionary);
                    if (cl != null)
                    {
                        //za ucitanite kanali iskluci gi prevodite od baranata lista za da ne e konfuzni
                        foreach (ChannelViewType ch in lddata.channelList)
                        {
                            // Saved channels match by name and unit connection, as in
                            // ReloadDbWithNewJob.
                            int index2 = cl.FindIndex(x => x.name == ch.channelName && unit.connection == ch.unitConnection);
                            if (index2 != -1)
                            {
                                ch.channelNameUser = dictionary.ExcludeTranslation(cl[index2].channelTranslations, cl[index2].name);
                                reloadWindow = true;
                            }
                        }
                        //a za site drugi gi update so novoto TCLang
                        for (int i = 0; i < unit.channelList.Count; i++)
                        {
                            // Cached channels are matched by name only within this unit's fresh
                            // list; unmatched ones keep their old names.
                            int index3 = cl.FindIndex(x => x.name == unit.channelList[i].name);
                            if (index3 != -1)
                            {
                                unit.channelList[i].nameUser = cl[index3].nameUser;
                                unit.channelList[i].channelTranslations = cl[index3].channelTranslations;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Pipe library log output goes to the window's log, so myLog must exist before listening
        /// starts, which Window_Loaded ensures.
        /// </summary>
        private void NamedPipe_logMessage(string message)
        {
            myLog.Save(message);
        }
        /// <summary>
        /// Each message uses a new NamedPipes object and is sent to the pipe named "DMS"; the 1000
        /// is passed through to Send as is.
        /// </summary>
        private void NamedPipe_SendToDMS(string message)
        {
            NamedPipes np = new NamedPipes();

            np.Send(message, "DMS", 1000);
        }

        /// <summary>
        /// Counts running processes whose name equals this assembly's name. The current process is
        /// one of them, so a count of 2 means another copy is running; the user is then warned,
        /// true is returned, and the caller closes the window.
        /// </summary>
        private bool CheckIfDvAlreadyWorks()
        {
            int dvCount = 0;

            string exeName = Assembly.GetExecutingAssembly().GetName().Name;
            Process[] processlist = Process.GetProcesses();

            foreach (Process process in processlist)
            {
                if (process.ProcessName == exeName)
                {
                    dvCount += 1;
                    // Stops at the second match, so the message box appears at most once per call.
                    if (dvCount >= 2)
                    {
                        System.Windows.MessageBox.Show(dictionary.Translate("CannotRunMoreCVorDVInDemoMode"), dictionary.Translate("DemoMode"));
                        return true;
                    }
                }
            }

            return false;
        }

    }
}
