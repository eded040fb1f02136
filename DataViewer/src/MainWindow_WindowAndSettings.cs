/*
 * This partial of the main window handles window lifetime, persisting and restoring settings, and
 * building the digital view of value boxes. Settings live in the shared ldData object. They are
 * written to a temporary or job report file whenever the window geometry, style or channel
 * selection changes, and that file is deleted when the window closes. ReadDatabases and GoToSetup
 * resolve which server and job the channels belong to, then start the chart, digital or data table
 * view. RunDigitalView rebuilds the value boxes and their alarm and colour settings from the
 * channel list. The mouse handlers let a value box be dragged as a rendered image and highlight
 * the matching chart series.
 */
using System;
using System.Windows;
using System.Linq;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Windows.Input;
using System.Xml.Serialization;
using System.IO;
using Microsoft.Win32;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using LightningChartLib.WPF.Charting;
using dmslib;
using WindowResizeBar;
using System.Windows.Threading;

namespace DataViewer
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Runs before the window closes: it stops background work, writes the job report if both
        /// destination files are set, and disposes the chart; any exception is only logged so
        /// closing is not blocked.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            //Gasi thread za update tabele
            if (chartGetDataThread != null)
            {
                // The table update thread is aborted first so it cannot touch the chart while the
                // chart is disposed further down.
                chartGetDataThread.Abort();
            }
            try
            {
                if (timer1 != null)
                    timer1.Stop();
                if (dataViewerOption == Constants.CHARTVIEW)
                {
                    if (chart != null)
                    {
                        // In chart view the job report is written only when a chart exists; the
                        // digital and data table views need only the two destination paths.
                        if (!string.IsNullOrEmpty(jobReportDestinationSettingsFile) && !string.IsNullOrEmpty(jobReportDestinationPictureFile))
                        {
                            JobReportSave();
                        }
                    }
                }
                else if (dataViewerOption == Constants.DIGITALVIEW)
                {
                    if (!string.IsNullOrEmpty(jobReportDestinationSettingsFile) && !string.IsNullOrEmpty(jobReportDestinationPictureFile))
                    {
                        JobReportSave();
                    }
                }
                else if (dataViewerOption == Constants.DATATABLEVIEW)
                {
                    if (!string.IsNullOrEmpty(jobReportDestinationSettingsFile) && !string.IsNullOrEmpty(jobReportDestinationPictureFile))
                    {
                        JobReportSave();
                    }
                }

                // The chart is disposed after the report is saved, because the report may need the
                // chart in its current state.
                if (chart != null)
                {
                    chart.Dispose();
                }
            }
            catch (Exception ex)
            {
                myLog.Save("WindowClosing: " + ex.Message);
            }
        }

        /// <summary>
        /// The temporary settings file is removed only after the window has closed, so the saves
        /// made in Window_Closing are not lost first.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            RemoveTemporarySaveFile();
        }

        /// <summary>
        /// The legend layout depends on the window size, so it is rebuilt on every resize once a
        /// chart exists.
        /// </summary>
        private void Window_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            if (chart == null)
                return;
            UpdateLegend(ldData, chart);
        }

        /// <summary>
        /// Polls for window moves and resizes: when any view is showing and the current geometry
        /// differs from what ldData last stored, the new geometry is copied into ldData and the
        /// settings are written.
        /// </summary>
        private void timer1_Timer(object sender, EventArgs e)
        {
            if (ldData != null)
                if ((chart != null) || (spDigitalView.Children.Count > 0) || (dataViewerOption == Constants.DATATABLEVIEW))
                {
                    // All four coordinates are compared; a change in any one triggers a save, and
                    // a save makes them equal again, so an unmoved window causes no further
                    // writes.
                    if ((ldData.WindowHeight != ResizeWindow.GetWindowCoordinates(this).Height) ||
                    (ldData.WindowWidth != ResizeWindow.GetWindowCoordinates(this).Width) ||
                    (ldData.WindowX != ResizeWindow.GetWindowCoordinates(this).Left) ||
                    (ldData.WindowY != ResizeWindow.GetWindowCoordinates(this).Top))
                    {
                        SaveWindowParameters();
                        SaveSettings();
                    }
                }

        }

        /// <summary>
        /// Opens the SQL Server instance named in mainData on the given host with SQL
        /// authentication and returns the last job that DB.ReadLastJob finds there.
        /// </summary>
        public JobType ReadLastJob(string server)
        {
            JobType result;
            // The server part has the form host\instance, built from the argument and
            // mainData.SQLServerName.
            string SQLConnectionString = string.Format("Server={0}\\{1};User={2};Password={3};Integrated Security=False", server, Instance.mainData.SQLServerName, Instance.mainData.SQLAdminName, Instance.mainData.SQLAdminPassword);
            DB db = new DB(SQLConnectionString, Instance.mainData);
            result = db.ReadLastJob();

            return result;
        }

        /// <summary>
        /// Resolves the server and job for the loaded channels, checks that they exist there, and
        /// returns the database list from DB.ReadDatabases; it returns null when none of the non-DC
        /// channels can be found.
        /// </summary>
        List<DatabaseType> ReadDatabases(List<ChannelViewType> channels)
        {
            List<DatabaseType> result = new List<DatabaseType>();
            JobType job = new JobType();
            string existingServer = primaryServer;
            if (!string.IsNullOrEmpty(selectedJob))
            {
                char[] delimiterChars = { ';' };
                string[] jobDataList = selectedJob.Split(delimiterChars);
                if (jobDataList.Length == 2)
                {
                    existingServer = jobDataList[0];
                    job.identifier = jobDataList[1];
                }
                else
                    job.identifier = "";
            }
            // Without a usable job identifier the last job on the primary server is read and used
            // in its place.
            if((string.IsNullOrEmpty(selectedJob)) || (string.IsNullOrEmpty(job.identifier)))
            {
                job = ReadLastJob(primaryServer);
                // Only when that last job's stop year is 2014 or later is the user shown a dialog
                // to pick the database and job.
                if (job.stopJob.Year >= 2014)
                {
                    //Otvara odabir kojeg će traženja n sesije
                    double winCenterX = this.Left + ResizeWindow.GetWindowCoordinates(this).Width / 2;
                    double winCenterY = this.Top + ResizeWindow.GetWindowCoordinates(this).Height / 2;
                    List<DatabaseType> databaseList = new List<DatabaseType>();

                    ReadDatabases db = new ReadDatabases(databaseList, ServerList, mainData, dictionary, winCenterX, winCenterY);
                    databaseList = db.ShowWindow(this, ref currentDbIndex, ref currentJobIndex);
                    // An index of -1 from the dialog means nothing was picked, so the last job and
                    // the primary server stay in use.
                    if ((currentDbIndex != -1) && (currentJobIndex != -1))
                    {
                        job.name = databaseList[currentDbIndex].jobList[currentJobIndex].name;
                        job.identifier = databaseList[currentDbIndex].jobList[currentJobIndex].identifier;
                        existingServer = databaseList[currentDbIndex].ip;
                    }
                }
            }


            int numberOfChannels = channels.Count;

            // The channel list is rewritten to point at the resolved server and job before any
            // existence check, so the checks below run against that job.
            DB.RenameServerAndJobIdInChannelList(channels, existingServer, mainData.SQLServerName, job.identifier);
            int existingChannelCount = 0;
            // Channels whose connection is "DC" are skipped here and checked separately in the
            // loop below.
            foreach (ChannelViewType channel in channels)
            {
                if (channel.unitConnection != "DC")
                    if (DB.CheckIfChannelExists(channel, mainData))
                        existingChannelCount++;
            }
            // If not a single non-DC channel exists in the chosen job, the user is warned and the
            // method stops with null.
            if (existingChannelCount == 0)
            {
                MessageBox.Show(this, dictionary.Translate("CannotFindLoadedChannelsInChosenJob!"), dictionary.Translate("Warning!"));
                return null;
            }

            // Repeats the check for missing DC channels. A true answer from the message box ends
            // the loop; a false answer checks the channels again, so the question keeps coming
            // back until none are missing or the user accepts.
            bool tryAgain = true;
            while(tryAgain)
            {
                string nonExistingChannels = "";
                foreach (ChannelViewType channel in channels)
                {
                    if (channel.unitConnection == "DC")
                    {
                        if (DB.CheckIfChannelExists(channel, mainData) == false)
                        {
                            nonExistingChannels += channel.channelName + Environment.NewLine;
                        }
                    }
                }
                if (!string.IsNullOrEmpty(nonExistingChannels))
                {
                    if (MyMessageBox.ShowWindow(this, dictionary.Translate("CannotFindSomeLoadedChannelsInChosenJob") + ": " + nonExistingChannels +
                        dictionary.Translate("DoYouWantToRemoveThemFromLoadedSettings?") + Environment.NewLine + "(" + dictionary.Translate("IfNotPressNoCreateChannelInDataCreatorAndPressNo") + ")",
                        "Warning!"))
                        tryAgain = false;
                    else
                        tryAgain = true;
                }
                else
                {
                    break;
                }
            }

            // currentDbIndex and currentJobIndex are passed by reference and may be changed by the
            // read.
            result = DB.ReadDatabases(channels, mainData, myLog, dictionary, ref currentDbIndex, ref currentJobIndex);

            if (numberOfChannels == 0)
            {
                MessageBox.Show(this, dictionary.Translate("CannotFindLoadedChannelsInChosenJob!"), dictionary.Translate("Warning!"));
                return null;
            }

            //Ovaj proces se radi i kad se provjerava da li neki od kanala ne postoji. To što se renamea odgovarajući jezik nakon toga ovjde se radi
            //i zbog toga što može biti situacija da u nekoj posebnoj instalaciji ne postoji odgovarajući prevod
            DB.RenameChannelAcordingLanguage(channels, result, mainData, dictionary);

            return result;
        }

        /// <summary>
        /// Adds the address to serverIpList only if an equal string is not already in it, so the
        /// list never holds duplicates; exceptions are ignored.
        /// </summary>
        private void AddToserverIpList(string ip)
        {
            try
            {
                bool existIp = false;
                foreach (string existedIp in serverIpList)
                {
                    if (ip == existedIp)
                        existIp = true;
                }
                if (existIp == false)
                {
                    serverIpList.Add(ip);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Shows the channel selection dialog configured for the current view, then either closes
        /// the window, returns to the previous view, or saves and restarts the chosen view.
        /// </summary>
        private void GoToSetup()
        {
            dmslib.SelectingChannels sc;
            // The three views differ only in the boolean flags passed to SelectingChannels; the
            // chart view is the only one that passes true as the fifth argument.
            if (dataViewerOption == dmslib.Constants.CHARTVIEW)
            {
                sc = new dmslib.SelectingChannels(databaseList, true, showModifiedData, true, true, ldData, mainData, currentDbIndex, currentJobIndex, primaryServer, ServerList, previousJobName, dictionary, myLog);
            }
            else if (dataViewerOption == dmslib.Constants.DIGITALVIEW)
            {
                sc = new dmslib.SelectingChannels(databaseList, false, showModifiedData, true, false, ldData, mainData, currentDbIndex, currentJobIndex, primaryServer, ServerList, previousJobName, dictionary, myLog);
            }
            else
                sc = new dmslib.SelectingChannels(databaseList, true, showModifiedData, true, false, ldData, mainData, currentDbIndex, currentJobIndex, primaryServer, ServerList, previousJobName, dictionary, myLog);
            bool channelChanged = false;
            bool exitPressed = false;
            // The dialog can update currentDbIndex, currentJobIndex, showModifiedData,
            // channelChanged and exitPressed; exitPressed closes the window whatever the dialog
            // returns.
            if (sc.ShowWindow(this, ref currentDbIndex, ref currentJobIndex, ref showModifiedData, ref channelChanged, ref exitPressed) == false)
            {
                if (exitPressed)
                {
                    Close();
                }
                else
                {
                    //Nista se ne desava. Vraca se u trenutni mod koji je i bio prije toga.
                }
            }
            else
            {
                if (exitPressed)
                {
                    Close();
                }
                else
                {
                    // Settings are written only when the channel selection changed, which avoids a
                    // file write when the dialog was confirmed without edits.
                    if (channelChanged)
                        SaveSettings();

                    if (dataViewerOption == dmslib.Constants.DIGITALVIEW)
                    {
                        RunDigitalView(ldData);
                    }
                    else if (dataViewerOption == dmslib.Constants.CHARTVIEW)
                    {
                        // Chart view also builds the digital view, because the value boxes stay in
                        // use beside the chart.
                        RunChartView(ldData);
                        RunDigitalView(ldData);
                    }
                    else if (dataViewerOption == dmslib.Constants.DATATABLEVIEW)
                    {
                        SetDtPickers();

                        RunDataTableView();
                    }
                }
            }
        }

        /// <summary>
        /// Fills the start and stop pickers. The stored JobStart or JobEnd is used when set;
        /// otherwise the selected job's own start and stop times are used, and now is used when the
        /// job has no stop time.
        /// </summary>
        public void SetDtPickers()
        {
            bool tmp = false;
            // Only the flag depends on this check; the picker value below is set on every call.
            if (dtpStartTime.Value.HasValue == false)
                tmp = true;
                    if (JobStart != new DateTime())
                        dtpStartTime.Value = JobStart;
                    else
                        dtpStartTime.Value = databaseList[currentDbIndex].jobList[currentJobIndex].startJob;
            // The ValueChanged handler is attached only when the picker had no value, which is on
            // the first fill, so later calls do not attach it again; JobStart is then cleared to
            // its default.
            if (tmp)
            {
                dtpStartTime.ValueChanged += dtpStartTime_ValueChanged;
                JobStart = new DateTime();
            }

            tmp = false;
            if (dtpStopTime.Value.HasValue == false)
                tmp = true;
                if (JobEnd != new DateTime())
                    dtpStopTime.Value = JobEnd;
                else
                {
                    // A default DateTime stop time means the job has no recorded end, so the
                    // picker falls back to the current time.
                    if (databaseList[currentDbIndex].jobList[currentJobIndex].stopJob != new DateTime())
                        dtpStopTime.Value = databaseList[currentDbIndex].jobList[currentJobIndex].stopJob;
                    else
                        dtpStopTime.Value = DateTime.Now;
                }
            if (tmp)
            {
                dtpStopTime.ValueChanged += dtpStopTime_ValueChanged;
                JobEnd = new DateTime();
            }
        }

        /// <summary>
        /// Metoda za učitavanje postavki. Ili se koriste defaultne postavke ili se učitavaju spremljene postavke 
        /// </summary>
        public LDData LoadSettings(string filepath)
        {
            // The new instance is replaced by the deserialized result, so the method returns null
            // when deserialization yields null.
            LDData ldData = new LDData();

            ldData = DeserializeObject<LDData>(filepath);
            if (ldData != null)
            {
                // Settings files that lack title colours get a default set of four colours.
                if (ldData._titleColor == null)
                    ldData._titleColor = new SerializedColor[] { Colors.Cyan, Colors.Black, Colors.DarkBlue, Colors.Black };

                // A title font size of 0 means the value was never stored, so the global default
                // is used instead.
                if (ldData.titleFontSize == 0)
                    ldData.titleFontSize = MyGlobals.defaultTitleFontSize;
            }

            return ldData;

        }

        /// <summary>
        /// Writes ldData to the job report settings file when one is set; otherwise it writes to
        /// the temporary settings file, and also to the default settings file when no settings file
        /// has been opened.
        /// </summary>
        public void SaveSettings()
        {
            if (string.IsNullOrEmpty(jobReportDestinationSettingsFile))
            {
                string settingsFile = System.IO.Path.Combine(this.mainData.mainDirectoryPath, this.mainData.LSTempFolder, GetLSFilename());
                // Attributes are reset to Normal before serializing, so a read-only file from an
                // earlier run can be overwritten.
                if (File.Exists(settingsFile))
                    File.SetAttributes(settingsFile, FileAttributes.Normal);
                SerializeObject(settingsFile, ldData);
                if (string.IsNullOrEmpty(currentSettingsFilepath))
                    SaveDefaultSettings();
            }
            else
            {
                if (File.Exists(jobReportDestinationSettingsFile))
                    File.SetAttributes(jobReportDestinationSettingsFile, FileAttributes.Normal);
                SerializeObject(jobReportDestinationSettingsFile, ldData);
            }
        }

        /// <summary>
        /// Writes ldData to the default settings file in the config folder; any failure is ignored
        /// so the caller goes on.
        /// </summary>
        public void SaveDefaultSettings()
        {
            try
            {
                string defaultSettingsFile = System.IO.Path.Combine(mainData.mainDirectoryPath, mainData.configFolder, MyGlobals.defaultSettingsFile);
                SerializeObject(defaultSettingsFile, ldData);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Deletes the temporary settings file, but only when no job report destination is in use
        /// and the paths and view option needed to build its name are set.
        /// </summary>
        private void RemoveTemporarySaveFile()
        {
            if (string.IsNullOrEmpty(jobReportDestinationSettingsFile))
            {
                if ((!string.IsNullOrEmpty(this.mainData.mainDirectoryPath)) && (!string.IsNullOrEmpty(this.mainData.LSTempFolder)))
                {
                    if (!string.IsNullOrWhiteSpace(dataViewerOption))
                    {
                        string settingsFile = System.IO.Path.Combine(mainData.mainDirectoryPath, mainData.LSTempFolder, GetLSFilename());
                        if (File.Exists(settingsFile))
                        {
                            // The attributes are reset first so that a read-only file can still be
                            // deleted.
                            File.SetAttributes(settingsFile, FileAttributes.Normal);
                            File.Delete(settingsFile);
                        }
                    }
                }
            }
        }

        private string GetLSFilename()
        {
            return settingsFilename;
        }

        /// <summary>
        /// Copies the window geometry reported by the resize bar into ldData; timer1_Timer compares
        /// against these stored values.
        /// </summary>
        private void SaveWindowParameters()
        {
            if (ldData != null)
            {
                double left, top, width, height;
                ucResizeBar.GetWindowParameters(this, out left, out top, out width, out height);
                ldData.WindowHeight = height;
                ldData.WindowWidth = width;
                ldData.WindowX = left;
                ldData.WindowY = top;
            }
        }

        /// <summary>
        /// Mijenja se stil prozora prema postavkama.
        /// U ovom trenutku postoje tri stila. 
        /// 1. Standardni windows
        /// 2. Windows sa minimiziraj maksimiziraj gumbićima ali bez close gumbića
        /// 3. Windows sa minimiziraj maksimiziraj i close gumbićima
        /// </summary>
        public void ChangeWindowStyle()
        {
            // Applies ldData.WindowFrameStyle to the window, then the colour theme, and saves the
            // settings.
            if (ldData == null)
                return;
            // Styles 1 and 2 make the close button control visible; any other value, 0 included,
            // uses frame style0 and collapses it.
            if (ldData.WindowFrameStyle == 1)
            {
                this.ucResizeBar.ChangeWindowsFrameStyle(this, ResizeBar.WindowFrameStyle.style1);
                this.ucCloseButton.Visibility = Visibility.Visible;
                this.ucCloseButton.ShowCloseButton();
                this.ucCloseButton.HideCloseButton(true);
            }
            else if (ldData.WindowFrameStyle == 2)
            {
                this.ucResizeBar.ChangeWindowsFrameStyle(this, ResizeBar.WindowFrameStyle.style2);
                this.ucCloseButton.Visibility = Visibility.Visible;
                this.ucCloseButton.ShowCloseButton();
                this.ucCloseButton.HideCloseButton(true);
            }
            else
            {
                this.ucResizeBar.ChangeWindowsFrameStyle(this, ResizeBar.WindowFrameStyle.style0);
                this.ucCloseButton.Visibility = Visibility.Collapsed;
                this.ucCloseButton.HideCloseButton(false);

            }
            // The colour theme resources are applied on every call, so a theme change takes effect
            // together with a frame style change.
            myStyles.SetResource(ldData.colorTheme);
            SaveSettings();
        }
        /// <summary>
        /// Restores the stored position and size through the resize bar; nothing happens when no
        /// settings are loaded.
        /// </summary>
        private void LoadWindowParameters()
        {
            if (ldData != null)
            {
                ucResizeBar.LoadWindowParameters(this, ldData.WindowX, ldData.WindowY, ldData.WindowWidth, ldData.WindowHeight);
            }
        }

        /// <summary>
        /// Both methods pass straight through to Serialization, so file format and error handling
        /// are decided there.
        /// </summary>
        public void SerializeObject(string dstFilepath, object obj)
        {
            Serialization.SerializeObject(dstFilepath, obj);
        }

        public static T DeserializeObject<T>(string filepath)
        {
            return Serialization.DeserializeObject<T>(filepath);
        }

        /// <summary>
        /// Maps ldData.colorTheme to a background style: 0 dark, 1 gray, 2 blue, 3 print view; any
        /// other value leaves the current style in place.
        /// </summary>
        public void SetBackgroundStyle()
        {
            int colorStyle = ldData.colorTheme;
            if (colorStyle == 1)
                gdMainWindow.Style = this.FindResource("GrayBackgroundStyle") as System.Windows.Style;
            else if (colorStyle == 0)
                gdMainWindow.Style = this.FindResource("DarkBackgroundStyle") as System.Windows.Style;
            else if (colorStyle == 2)
                gdMainWindow.Style = this.FindResource("BlueBackgroundStyle") as System.Windows.Style;
            else if (colorStyle == 3)
                gdMainWindow.Style = this.FindResource("PrintViewBackgroundStyle") as System.Windows.Style;
        }

        /// <summary>
        /// A chart size change is handled as a visibility change so the dependent layout is
        /// updated.
        /// </summary>
        private void chart_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            ChartVisibleChanged();
        }

        /// <summary>
        /// Only the data table view reacts to a mouse press on the main grid; the other views
        /// ignore it.
        /// </summary>
        private void gdMainWindow_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (dataViewerOption == Constants.DIGITALVIEW)
            {
            }
            else if (dataViewerOption == Constants.CHARTVIEW)
            {
                return;
            }
            else if (dataViewerOption == Constants.DATATABLEVIEW)
            {
                DataTableViewMouseDown(e);
            }
        }

        /// <summary>
        /// Only the chart view has a context menu handler; in the other views the event passes
        /// through unhandled.
        /// </summary>
        private void gdMainWindow_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            if (dataViewerOption == Constants.DIGITALVIEW)
            {
            }
            else if (dataViewerOption == Constants.CHARTVIEW)
            {
                ChartViewContextMenuOpening(e);
            }
            else if (dataViewerOption == Constants.DATATABLEVIEW)
            {
            }
        }

        private List<int> FindElementsFromListANotExistingInListB(List<object> ListA, List<object> ListB)
        {
            List<int> poistions = new List<int>();
            foreach (object obj in ListA)
            {
                int index = ListB.FindIndex(x => x == obj);
                if (index == -1)
                    poistions.Add(index);
            }
            return poistions;
        }

        /// <summary>
        /// Rebuilds the digital view from the channel list: it prunes and creates value box and
        /// alarm settings, groups the value boxes under unit headers, then starts data reading and
        /// alarm sound if they are not running and saves the settings.
        /// </summary>
        public void RunDigitalView(LDData _ldData)
        {
            DigitalViewSettingsType settings;
            if (_ldData == null)
                return;
            // The flag is raised before any early return, so other code sees the view as changed
            // even when no channels are present.
            digitalViewIsChanged = true;
            spDigitalView.Children.Clear();
            List<ChannelViewType> channels = _ldData.channelList;
            if (channels == null)
                return;
            bool limitCh = false;
            // Without a valid license every channel after the first is removed from
            // ldData.channelList; for example 5 channels become 1, and the user is told once.
            if (licStatus.valid == false)
            {
                while (ldData.channelList.Count > 1)
                {
                    ldData.channelList.RemoveAt(1);
                    limitCh = true;
                }
            }
            if (limitCh)
                MessageBox.Show(dictionary.Translate("RemovedSomeChannelsBecauseOfDemoMode"), dictionary.Translate("DemoMode"));

            // Settings with no digital view section, or with a label font size of 0, are treated
            // as never set up and are replaced with defaults.
            bool setDefaultSettings = false;
            if (_ldData.digitalViewSettings == null)
            {
                setDefaultSettings = true;
            }
            else
            {
                if (_ldData.digitalViewSettings.labelsFontSize == 0)
                    setDefaultSettings = true;
            }
            if (setDefaultSettings)
            {
                _ldData.digitalViewSettings = new DigitalViewSettingsType();
                settings = _ldData.digitalViewSettings;
                _ldData.colorTheme = 3;
                // The loop runs themes 3 down to 0 and writes the same fields each time, so the
                // label colour left in place is defaultLabelsColor[0]; colorTheme is then set to
                // the global default.
                for (; _ldData.colorTheme >= 0; _ldData.colorTheme--)
                {
                    settings.showLabels = MyGlobals.defaultShowLabels;
                    settings.labelsColor = MyGlobals.defaultLabelsColor[_ldData.colorTheme];
                    settings.labelsFontSize = MyGlobals.defaultLabelsFontSize;
                }
                _ldData.colorTheme = MyGlobals.DefaultColorTheme;
                settings.boxStyle = 1;
            }
            settings = _ldData.digitalViewSettings;
            string identifier = "";
            string connection = "";
            List<WrapPanel> wpList = new List<WrapPanel>();
            if (channels.Count > 0)
            {
                //Ovo se stalno mora napraviti. Cilj mu je dohvatiti prvu konekciju gdje su isti jobovi tj identifieri jobova.
                //Svakako se u drugom dijlu programa provjeravaju isti joubovi i iste konekcije.
                string connectionString = DB.GetConnectionString(channels[0].serverIp, mainData);
                // The unit converter uses the connection of the first channel only; it is used
                // below to tell whether a channel's unit is a text list.
                UnitConverter uConv = new UnitConverter(connectionString, mainData.SQLDatabaseName, "UnitConverter");
                Title = _ldData.WindowTitle + " - " + channels[0].jobName;

                List<int> indexList = new List<int>();
                if (settings.valueBoxes == null)
                    settings.valueBoxes = new List<ValueBoxViewType>();
                // Walking backwards lets RemoveAt drop value box settings whose tag no longer
                // matches a channel without skipping the next item; a tag is unitConnection
                // followed by channelName, so connection U1 and channel Temp give U1Temp.
                for (int i = settings.valueBoxes.Count - 1; i >= 0; i--)
                {
                    if (channels.FindIndex(x => (x.unitConnection + x.channelName) == settings.valueBoxes[i].tag) == -1)
                    {
                        settings.valueBoxes.RemoveAt(i);              
                    }
                }
                if (_ldData.alarms == null)
                    _ldData.alarms = new List<AlarmSettingsType>();
                // Alarm settings are pruned the same way, so only channels still in the list keep
                // alarm entries.
                for (int i = _ldData.alarms.Count - 1; i >= 0; i--)
                {
                    if (channels.FindIndex(x => (x.unitConnection + x.channelName) == _ldData.alarms[i].tag) == -1)
                    {
                        _ldData.alarms.RemoveAt(i);
                    }
                }
                List<object> lineSeriesTags = new List<object>();
                for (int i = 0; i < channels.Count; i++)
                {
                    //Ako nema alarma dodaje se novi.
                    if (_ldData.alarms.FindIndex(x => x.tag == (channels[i].unitConnection + channels[i].channelName)) == -1)
                    {
                        // A channel without alarm settings gets limits of 0 and 100, with both
                        // alarms off and both sounds on.
                        _ldData.alarms.Add(new AlarmSettingsType() { tag = channels[i].unitConnection + channels[i].channelName, minAlarmEnabled = false, maxAlarmEnabled = false, maxSoundEnabled = true, minSoundEnabled = true, valueMax = 100, valueMin = 0 });
                    }

                    //Ako nema sptotrebnog tag-a dodaje se novi.
                    int valueBoxIndex = settings.valueBoxes.FindIndex(x => x.tag == (channels[i].unitConnection + channels[i].channelName));
                    // A channel without a value box setting gets the colour given by its
                    // parameters, or the default background when they give none; valueBoxIndex
                    // then points at the new entry.
                    if (valueBoxIndex == -1)
                    {
                        Brush acceptableBrush = UnitList.GetColorFromParameters(channels[i].Parameters);
                        if (acceptableBrush != null)
                        {
                            Color c = (Color)acceptableBrush.GetValue(SolidColorBrush.ColorProperty);
                            settings.valueBoxes.Add(new ValueBoxViewType() { tag = channels[i].unitConnection + channels[i].channelName, backgroundColor = c });
                        }
                        else
                        {
                            settings.valueBoxes.Add(new ValueBoxViewType() { tag = channels[i].unitConnection + channels[i].channelName, backgroundColor = MyGlobals.defaultValueBoxBackgroundColor });
                        }
                        valueBoxIndex = settings.valueBoxes.Count - 1;
                    }

                    // A header is made whenever the job identifier or the unit connection differs
                    // from the previous channel's, so channels are expected to arrive grouped by
                    // unit; for example connections A, A, B give two headers.
                    if (channels[i].identifier != identifier || channels[i].unitConnection != connection)
                    {
                        indexList.Add(channels.IndexOf(channels[i]));
                        StackPanel sp = new StackPanel();
                        sp.Orientation = Orientation.Horizontal;
                        sp.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                        sp.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                        Label label1 = new Label();
                        label1.FontWeight = System.Windows.FontWeights.Bold;
                        label1.Content = channels[i].unitNameUser;
                        label1.FontSize = settings.labelsFontSize;
                        label1.Foreground = new SolidColorBrush(settings.labelsColor);
                        label1.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                        Label label = new Label();
                        label.Content = "(" + channels[i].unitConnection + ")";
                        label.FontSize = settings.labelsFontSize;
                        label.Foreground = new SolidColorBrush(settings.labelsColor);
                        label.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                        sp.Children.Add(label1);
                        sp.Children.Add(label);

                        if (settings.showLabels)
                            sp.Visibility = Visibility.Visible;
                        else
                            sp.Visibility = Visibility.Collapsed;
                        // When labels are hidden only the first header is added and it is
                        // collapsed, so headers after it are never placed in the panel.
                        if (spDigitalView.Children.Count == 0 || ldData.digitalViewSettings.showLabels)
                        {
                            this.Dispatcher.Invoke(() =>
                            {
                                spDigitalView.Children.Add(sp);
                            });
                        }
                        // A new wrap panel is started for each group only when labels are shown;
                        // with labels hidden every value box goes into the single first panel.
                        if (wpList.Count == 0 || ldData.digitalViewSettings.showLabels)
                        {
                            wpList.Add(new WrapPanel());
                            wpList.Last().Tag = channels[i].unitConnection;
                            wpList.Last().Style = this.FindResource("MainViewWrapPanelStyle") as System.Windows.Style;
                            spDigitalView.Children.Add(wpList.Last());
                        }
                    }

                    
                    UnitConverter.unitType result;
                    bool textListUnit = false;
                    // Units whose physical size is "text list" are flagged so the value box
                    // handles them as text; unknown units are treated as numeric.
                    if (uConv.TryGetUnitParameters(channels[i].channelUnitName, out result))
                    {
                        if (result.physicalSize == "text list")
                            textListUnit = true;                        
                    }
                    // Every value box is bound to the job at currentDbIndex and currentJobIndex,
                    // so both must be valid indexes into databaseList here.
                    ucValueBox vb = new ucValueBox(databaseList[currentDbIndex].jobList[currentJobIndex], channels[i], dictionary, textListUnit);
                    vb.ChannelColor(new SolidColorBrush(System.Windows.Media.Color.FromArgb(settings.valueBoxes[valueBoxIndex].backgroundColor.A, settings.valueBoxes[valueBoxIndex].backgroundColor.R, settings.valueBoxes[valueBoxIndex].backgroundColor.G, settings.valueBoxes[valueBoxIndex].backgroundColor.B)));
                    vb.Tag = channels[i].unitConnection + channels[i].channelName;
                    vb.MouseLeftButtonDown += this.vb_MouseLeftButtonDown;
                    vb.MouseEnter += this.vb_MouseEnter;
                    vb.MouseLeave += this.vb_MouseLeave;
                    // The box goes into the newest wrap panel, which the first channel always
                    // creates, so wpList is never empty at this point.
                    wpList.Last().Children.Add(vb);
                    // The previous identifier and connection are stored so the next channel can
                    // tell whether it starts a new group.
                    identifier = channels[i].identifier;
                    connection = channels[i].unitConnection;
                }

                // The boxes are filled with values only after all of them exist.
                UpdateDigitalView(_ldData);

                // The reading thread is started only in the digital view and only once; in chart
                // view this call builds the boxes without starting it.
                if (dataViewerOption == Constants.DIGITALVIEW)
                {
                    if (digitalViewGetDataThread == null)
                        DigitalViewGetData(_ldData.channelList);
                }

                // The alarm sound loop is started only once, whatever the view.
                if (alarmsThread == null)
                {
                    AlarmSound();
                }
            }




            // Settings are saved only when channels were present, so an empty list leaves the
            // stored file as it is.
            if (channels.Count > 0)
            {
                SaveSettings();
            }
        }

        /// <summary>
        /// Removes the highlight from the chart series of the channel under the box; it works only
        /// in chart view with a chart present.
        /// </summary>
        private void vb_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (dataViewerOption != Constants.CHARTVIEW)
                return;
            if (chart == null)
                return;
            if (ldData.channelList == null)
                return;

            ucValueBox vb = sender as ucValueBox;
            // The match is by tag, and series i is taken to belong to channel i, so the chart
            // series must be in the same order as ldData.channelList.
            for (int i = 0; i < ldData.channelList.Count; i++)
            {
                if ((string)vb.Tag == ldData.channelList[i].unitConnection + ldData.channelList[i].channelName)
                {
                    chart.ViewXY.PointLineSeries[i].RemoveHighlight();
                    return;
                }
            }
        }

        /// <summary>
        /// Highlights the chart series of the hovered value box, found the same way as in
        /// vb_MouseLeave.
        /// </summary>
        private void vb_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (dataViewerOption != Constants.CHARTVIEW)
                return;
            if (chart == null)
                return;
            if (ldData.channelList == null)
                return;

            ucValueBox vb = sender as ucValueBox;
            for (int i = 0; i < ldData.channelList.Count; i++)
            {
                if ((string)vb.Tag == ldData.channelList[i].unitConnection + ldData.channelList[i].channelName)
                {
                    chart.ViewXY.PointLineSeries[i].SetHighlight();
                    return;
                }
            }
        }

        /// <summary>
        /// Starts a drag of a value box: it renders the box into a bitmap, shows that bitmap in the
        /// overlay image at the box's position, and records the mouse point that
        /// svDigitalView_MouseMove measures from.
        /// </summary>
        private void vb_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            ucValueBox vb = sender as ucValueBox;


            #region print control image preapare
            // Rendera se ucValue box
            double dpiX = 96.0;
            double dpiY = 96.0;
            // The bitmap is sized from the box's Width and Height at 96 dpi, so one pixel is one
            // device-independent unit.
            RenderTargetBitmap renderBitmap = new RenderTargetBitmap(
                                (int)vb.Width,
                                (int)vb.Height,
                                dpiX, dpiY,
                                PixelFormats.Pbgra32);

            // Only the box's inner grid is rendered, not the control itself.
            renderBitmap.Render(vb.gdAll);
            imageValueBox.Height = vb.Height;
            imageValueBox.Width = vb.Width;
            imageValueBox.Tag = vb.Tag;

            //Omogući se i razvlačenje
            imageValueBox.Stretch = Stretch.Uniform;


            // Oslobodi se prethojno dodijeljen Source
            imageValueBox.Source = null;

            // Dodijeli se novi Source 
            imageValueBox.Source = renderBitmap;
            // The overlay is shown before it is positioned, so it appears at the place set just
            // below.
            imageValueBox.Visibility = Visibility.Visible;
            #endregion
            Point mousePoint = Mouse.GetPosition(gdDigitalViewContent);
            // The box origin is converted into gdDigitalView coordinates so the overlay starts
            // exactly over the box, lowered by 2 units.
            GeneralTransform gt = vb.TransformToAncestor(gdDigitalView);
            Point transformedPoint = gt.Transform(new Point(0, 0));
            System.Windows.Controls.Canvas.SetLeft(imageValueBox, transformedPoint.X);
            System.Windows.Controls.Canvas.SetTop(imageValueBox, transformedPoint.Y + 2);
            // This point is not updated while moving, so the drag threshold is measured from the
            // press point.
            previousMousePoint = mousePoint;
        }

        /// <summary>
        /// Moves the overlay only after the pointer has gone past the system drag distance from the
        /// press point, then keeps the image centred under the pointer; small moves after a click
        /// leave it over the box.
        /// </summary>
        private void svDigitalView_MouseMove(object sender, MouseEventArgs e)
        {
            if (imageValueBox == null)
                return;
            if (imageValueBox.Visibility != System.Windows.Visibility.Visible)
                return;
            Point mousePoint = Mouse.GetPosition(gdDigitalViewContent);
            if (Math.Abs(mousePoint.X - previousMousePoint.X) > SystemParameters.MinimumHorizontalDragDistance ||
                    Math.Abs(mousePoint.Y - previousMousePoint.Y) > SystemParameters.MinimumVerticalDragDistance)
            {
                System.Windows.Controls.Canvas.SetLeft(imageValueBox, mousePoint.X - imageValueBox.Width / 2);
                System.Windows.Controls.Canvas.SetTop(imageValueBox, mousePoint.Y - imageValueBox.Height / 2);
            }
        }

        /// <summary>
        /// Leaving the scroll area ends the drag by collapsing the overlay image.
        /// </summary>
        private void svDigitalView_MouseLeave(object sender, MouseEventArgs e)
        {
            if (imageValueBox == null)
                return;
            if (imageValueBox.Visibility != System.Windows.Visibility.Visible)
                return;
            imageValueBox.Visibility = System.Windows.Visibility.Collapsed;
        }
    }
}
