/*
 * Code-behind for a window that edits the named properties of one job held in a SQL database, and
 * keeps the list of property names in a local file. The constructor reads command-line switches
 * (config path, server addresses, preselected job), and Window_Loaded loads the config, resolves a
 * job and builds the list from the file and then from the database. The pair
 * selectedDbIndex/selectedJobIndex points into dbList and its jobList, and almost every handler
 * reads the current job through it. Saving validates the start and end times, writes the name list
 * to the file and changed values to the database. Name changes are exchanged with the other
 * process over named pipes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Text;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.IO;
using System.Diagnostics;
using Word;
using dmslib;
using dct;
using Outlook;

namespace RENBEFEN
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Path to the config file from the command-line switch; left empty unless the path exists,
        /// and Window_Loaded closes the window when it is empty.
        /// </summary>
        string dmsConfigFilepath = "";
        public string primaryServer = "";
        public string secondaryServer = "";
        /// <summary>
        /// Raw "ip;identifier" text from the selected-job switch, split in Window_Loaded and
        /// cleared when that job cannot be found.
        /// </summary>
        string selectedJob = "";
        /// <summary>
        /// Server addresses gathered from the connected-server switches without duplicates; passed
        /// with the primary and secondary servers to DB.GetServerList whenever a job picker opens.
        /// </summary>
        List<string> serverIpList = new List<string>();

        /// <summary>
        /// Loaded from the config file in Window_Loaded; nearly every other method reads paths, SQL
        /// credentials or the log target from it, so it must be set before any of them run.
        /// </summary>
        MainData mainData = null;
        public LngDictionary dictionary = new LngDictionary(Application.Current.Resources);
        /// <summary>
        /// Databases known to the window, each with its job list; replaced wholesale by whatever
        /// the ReadDatabases dialog returns.
        /// </summary>
        List<DatabaseType> dbList = new List<DatabaseType>();

        /// <summary>
        /// Index into dbList, and below it the index into that entry's jobList; -1 means no
        /// selection, and most handlers index with both without checking, so they rely on
        /// Window_Loaded having closed the window when no job was found.
        /// </summary>
        int selectedDbIndex = -1;
        int selectedJobIndex = -1;

        List<string> jobPropertiesFromTemplate = null;
        WordDok wordDok = null;

        public MainWindow()
        {
            // Every argument, the executable path included, is matched against the known switch
            // prefixes; the value is whatever follows the prefix, e.g. prefix followed by a path
            // gives that path after Remove(0, prefix.Length).
            if (Environment.GetCommandLineArgs().Length != 0)
            {
                foreach (string agrument in Environment.GetCommandLineArgs())
                {
                    if (agrument.StartsWith(Constants.DMSCONFIG))
                    {
                        // A bare switch with nothing after the prefix is ignored, as in every
                        // branch below.
                        if (agrument.Length > Constants.DMSCONFIG.Length)
                        {
                            string filepath = agrument.Remove(0, Constants.DMSCONFIG.Length);
                            if (File.Exists(filepath))
                            {
                                this.dmsConfigFilepath = filepath;
                            }
                        }
                    }
                    else if (agrument.StartsWith(Constants.PRIMARYSERVER))
                    {
                        if (agrument.Length > Constants.PRIMARYSERVER.Length)
                        {
                            try
                            {
                                string ip = agrument.Remove(0, Constants.PRIMARYSERVER.Length);
                                this.primaryServer = ip;
                            }
                            catch
                            {
                            }
                        }
                    }
                    else if (agrument.StartsWith(Constants.SECONDARYSERVER))
                    {
                        if (agrument.Length > Constants.SECONDARYSERVER.Length)
                        {
                            try
                            {
                                string ip = agrument.Remove(0, Constants.SECONDARYSERVER.Length);
                                this.secondaryServer = ip;
                            }
                            catch
                            {
                            }
                        }
                    }
                    else if (agrument.StartsWith(Constants.CONNECTEDSERVER))
                    {
                        if (agrument.Length > Constants.CONNECTEDSERVER.Length)
                        {
                            string ip = agrument.Remove(0, Constants.CONNECTEDSERVER.Length);
                            // Several connected-server switches may be given; each address is kept
                            // once.
                            this.AddToserverIpList(ip);
                        }
                    }
                    else if (agrument.StartsWith(Constants.SELECTEDJOB))
                    {
                        if (agrument.Length > Constants.SELECTEDJOB.Length)
                        {
                            // Expected as "ip;identifier", which Window_Loaded splits on ';'.
                            this.selectedJob = agrument.Remove(0, Constants.SELECTEDJOB.Length);
                        }
                    }
                }
            }

            // Runs after argument parsing, so the fields above are set before any XAML event
            // handler can fire.
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            System.Type objApp;//Find the Word program first
            // Without a config path there is no database or language to use, so the window closes
            // right away.
            if (!String.IsNullOrEmpty(dmsConfigFilepath))
            {
                SaveLoadMainData sl = new SaveLoadMainData();
                mainData = sl.Load(dmsConfigFilepath);
                MyLog.Write(mainData, "Program start");
                // Swaps the application resources for the configured language before any
                // translated text is shown.
                Application.Current.Resources = dictionary.SetLanguage(mainData.language);
            }
            else
            {
                this.Close();
                return;
            }

            // First tries the job named on the command line; if it cannot be found, the fallback
            // block below takes over.
            dbList = new List<DatabaseType>();
            if (!String.IsNullOrEmpty(selectedJob))
            {
                string ip = "";
                string jobIdentifier = "";

                char[] charSeparators = new char[] { ';' };
                string[] words = selectedJob.Split(charSeparators);
                if (words.Length == 2)
                {
                    ip = words[0];
                    jobIdentifier = words[1];

                    //Gets the database connection string and job list
                    string connectionString = DB.CreateConnectionString(ip, mainData.SQLServerName, mainData.SQLAdminName, mainData.SQLAdminPassword);
                    DatabaseType item = new DatabaseType
                    {
                        ip = ip,
                        port = mainData.SQLServerName
                    };
                    dbList.Add(item);

                    DB db = new DB(connectionString, mainData);
                    this.selectedDbIndex = 0;

                    // The remote database becomes entry 0, and the job is looked up by identifier
                    // in its job list.
                    dbList[selectedDbIndex].jobList = db.ReadJobList();
                    this.selectedJobIndex = -1;

                    if (dbList[selectedDbIndex].jobList.Count > 0)
                        selectedJobIndex = dbList[selectedDbIndex].jobList.FindIndex(x => x.identifier == jobIdentifier);

                    // An unknown identifier resets both indices so the local fallback runs.
                    if (this.selectedJobIndex == -1)
                    {
                        this.selectedDbIndex = -1;
                        this.selectedJob = "";
                    }
                    else
                        ucJobName.Text = dbList[selectedDbIndex].jobList[selectedJobIndex].name;
                }
            }

            // The local fallback selects the first job. If the list is empty, the window closes.
            if (this.selectedDbIndex == -1 || this.selectedJobIndex == -1)
            {
                // The local fallback drops any remote entry and reads the jobs of the database on
                // this machine.
                dbList.Clear();

                //Gets the database connection string and job list
                DB db = new DB(mainData);
                DatabaseType item = new DatabaseType
                {
                    ip = Environment.MachineName,
                    port = mainData.SQLServerName
                };
                dbList.Add(item);

                dbList[0].jobList = db.ReadJobList();
                if (dbList[0].jobList.Count > 0)
                {
                    this.selectedDbIndex = 0;
                    this.selectedJobIndex = 0;
                    ucJobName.Text = dbList[selectedDbIndex].jobList[selectedJobIndex].name;
                }
            }
            // Reached with -1 only when even the local database has no jobs; the rest of the
            // window needs a current job.
            if (this.selectedJobIndex == -1)
            {
                MyLog.Write(mainData, "No job");
                this.Close();
                return;
            }

            // The file is read first so that the database pass can fill values into the fields the
            // file created instead of adding duplicates.
            this.AddPropertiesFromFile();
            this.GetAndAddPropertiesFromDatabase();

            // Checks whether Word is registered as a COM program; the template selection button
            // only makes sense when it is.
            objApp = System.Type.GetTypeFromProgID("Word.Application");

            if (objApp == null)
            {
                //Word program does not exist
                btnSelect.Visibility = Visibility.Hidden;
            }
            else
            {
                // Exists
                btnSelect.Visibility = Visibility.Visible;
                string templateDir = Path.Combine(mainData.mainDirectoryPath, Constants.JOBREPORT_MAINFOLDER, Constants.JOBREPORT_TEMPLATESFOLDER);
                // With a templates folder present and no properties yet, the selection dialog
                // opens at once so the user starts from a template.
                if (System.IO.Directory.Exists(templateDir))
                {
                    btnSelect.IsEnabled = true;
                    if (lvProperties.Items.Count == 0)
                        SelectProperties();
                }
                else
                    btnSelect.IsEnabled = false;
            }
            // Listens on a pipe named after this process id so the other process can push job-name
            // changes to this window.
            NamedPipe_StartListen(Process.GetCurrentProcess().Id.ToString(), 1);
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Closing the Word document is best effort; any failure is swallowed so the window
            // still closes.
            if (wordDok != null)
            {
                try
                {
                    wordDok.Close();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Wires the log and message events before Listen so no early message is missed.
        /// </summary>
        private void NamedPipe_StartListen(string namedPipe, int maxNumberOfServerInstances)
        {
            NamedPipes namedPipes = new NamedPipes();
            namedPipes.logMessage += NamedPipe_logMessage;
            namedPipes.PipeMessage += NamedPipe_PipeMessage;
            namedPipes.Listen(namedPipe, maxNumberOfServerInstances);
        }

        private void NamedPipe_PipeMessage(string message)
        {
            // Message layout after the prefix: a 15-character identifier followed by the new name.
            // For a 20-character remainder the identifier is its first 15 characters and the name
            // its last 5; remainders of 16 characters or fewer are ignored.
            if (message.StartsWith(Constants.NP_IDANDJOBNAME))
            {
                if (message.Length > Constants.NP_IDANDJOBNAME.Length)
                {
                    string idAndJobName = message.Remove(0, Constants.NP_IDANDJOBNAME.Length);
                    if (idAndJobName.Length > 16)
                    {
                        string identifier = idAndJobName.Remove(15);
                        string name = idAndJobName.Remove(0, 15);
                        // Only a rename of the job currently shown is applied; messages for other
                        // jobs are dropped.
                        if (identifier == dbList[selectedDbIndex].jobList[selectedJobIndex].identifier)
                        {
                            dbList[selectedDbIndex].jobList[selectedJobIndex].name = name;
                            // The pipe event arrives off the UI thread, so the text box is updated
                            // through the Dispatcher.
                            this.Dispatcher.Invoke(() =>
                            {
                                ucJobName.Text = name;
                            });
                        }
                    }
                }
            }
        }

        private void NamedPipe_logMessage(string message)
        {
        }

        /// <summary>
        /// Sends one message to the pipe named "DMS" with a 1000 timeout, using a fresh NamedPipes
        /// instance per message.
        /// </summary>
        private void NamedPipe_SendToDMS(string message)
        {
            NamedPipes namedPipes = new NamedPipes();
            namedPipes.logMessage += NamedPipe_logMessage;
            namedPipes.Send(message, "DMS", 1000);
        }

        /// <summary>
        /// Rebuilds the list for the current job in the same file-then-database order as
        /// Window_Loaded; called after the selection changes.
        /// </summary>
        private void ReloadView()
        {
            lvProperties.Items.Clear();
            this.AddPropertiesFromFile();
            this.GetAndAddPropertiesFromDatabase();
        }

        /// <summary>
        /// For every field whose name parses as a special bookmark, copies that bookmark's key and
        /// edit flag onto the field; other fields keep their current key and edit flag. Called
        /// after each change that adds fields to the list.
        /// </summary>
        private void UpdateProperties()
        {
            SpecialBookmarks sb = new SpecialBookmarks(dictionary);
            SpecialBookmarks.SpecialBookmarkType bookmark = new SpecialBookmarks.SpecialBookmarkType();
            for (int i = 0; i < lvProperties.Items.Count; i++)
            {
                ucPropertyField ucpf = lvProperties.Items[i] as ucPropertyField;
                if (sb.TryParse(ucpf.PropertyName, ref bookmark))
                {
                    ucpf.PropertyKey = bookmark.Function.Key;
                    ucpf.CanEdit = bookmark.Function.CanEdit;
                }
            }
        }

        /// <summary>
        /// Adds one field per name in the properties file, with ID -1 because it is not yet tied to
        /// a database row.
        /// </summary>
        private void AddPropertiesFromFile()
        {
            //Read properties from file
            List<string> properties;

            if (this.ReadJobPropertiesFromFile(out properties))
            {
                foreach (string name in properties)
                {
                    ucPropertyField ucpf = new ucPropertyField(dictionary, name, -1);
                    ucpf.PropertyFromFile = true;

                    // The job start and end fields get the job's own start and stop times, in SQL
                    // format, as default text.
                    if (name == SpecialBookmarks.JOB_START)
                    {
                        ucpf.DefaultText = DateTimeFunction.ConvertToSqlFormat(dbList[selectedDbIndex].jobList[selectedJobIndex].startJob);
                    }

                    if (name == SpecialBookmarks.JOB_END)
                    {
                        ucpf.DefaultText = DateTimeFunction.ConvertToSqlFormat(dbList[selectedDbIndex].jobList[selectedJobIndex].stopJob);
                    }

                    ucpf.dateTimeChanged += ucpf_dateTimeChanged;
                    lvProperties.Items.Add(ucpf);
                }
                this.UpdateProperties();
            }
            else
                MyLog.Write(mainData, "AddPropertiesFromFile. Result: false");
        }

        public string MyProperty { get; set; }

        /// <summary>
        /// Merges the database values for the current job into the list: a field with the same name
        /// takes the value, ID and database flag, and a name with no field gets a new one at the
        /// end.
        /// </summary>
        private void GetAndAddPropertiesFromDatabase()
        {
            JobProperties jobProperties = new JobProperties(dbList[selectedDbIndex].jobList[selectedJobIndex].identifier, mainData, dbList[selectedDbIndex].ip);
            List<JobProperties.PropertyType> propertiesList;

            if (jobProperties.TryReadJobProperties(out propertiesList))
            {
                foreach (JobProperties.PropertyType property in propertiesList)
                {
                    bool found = false;

                    ucPropertyField ucpf = null;
                    for (int i = 0; i < lvProperties.Items.Count; i++)
                    {
                        ucpf = lvProperties.Items[i] as ucPropertyField;
                        if (ucpf.PropertyName == property.PropertyName)
                        {
                            ucpf.PropertyValue = property.PropertyValue;
                            // Keeping the loaded value as the previous value lets the field tell
                            // later edits apart from what is stored.
                            ucpf.PreviousPropertyValue = property.PropertyValue;
                            ucpf.PropertyFromDatabase = true;
                            ucpf.PropertyID = property.ID;
                            found = true;
                            break;
                        }
                    }

                    // Names missing from the file still appear, so values stored in the database
                    // are never hidden by the file list.
                    if (!found)
                    {
                        ucpf = new ucPropertyField(dictionary, property.PropertyName, property.ID);
                        ucpf.PropertyValue = property.PropertyValue;
                        ucpf.PropertyFromDatabase = true;
                        ucpf.dateTimeChanged += ucpf_dateTimeChanged;
                        lvProperties.Items.Add(ucpf);
                    }

                    if (ucpf != null)
                    {
                        if (property.PropertyName == SpecialBookmarks.JOB_START)
                            ucpf.DefaultText = DateTimeFunction.ConvertToSqlFormat(dbList[selectedDbIndex].jobList[selectedJobIndex].startJob);

                        if (property.PropertyName == SpecialBookmarks.JOB_END)
                            ucpf.DefaultText = DateTimeFunction.ConvertToSqlFormat(dbList[selectedDbIndex].jobList[selectedJobIndex].stopJob);
                    }
                }
                this.UpdateProperties();
            }
            else
                MyLog.Write(mainData, "GetAndAddPropertiesFromDatabase. Result: false");
        }

        /// <summary>
        /// Lets the user pick another database and job; dbList is replaced by the dialog's result,
        /// and the old indices are restored if the dialog comes back without a job.
        /// </summary>
        private void ucJobName_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            int startDbIndex = this.selectedDbIndex;
            int startJobIndex = this.selectedJobIndex;

            List<ServerIpAndPortType> serverList = DB.GetServerList(Environment.MachineName, this.primaryServer, this.secondaryServer, this.serverIpList,mainData.SQLServerName);
            ReadDatabases readDatabases = new ReadDatabases(dbList,serverList,mainData,dictionary);

            int oldSelectedDbIndex = selectedDbIndex;
            int oldSelectedJobIndex = selectedJobIndex;
            dbList = readDatabases.ShowWindow(this, ref selectedDbIndex, ref selectedJobIndex);
            if (selectedDbIndex == -1 || selectedJobIndex == -1)
            {
                selectedDbIndex = oldSelectedDbIndex;
                selectedJobIndex = oldSelectedJobIndex;
            }

            if (selectedDbIndex != -1 && selectedJobIndex != -1)
            {
                ucJobName.Text = dbList[selectedDbIndex].jobList[selectedJobIndex].name;
            }
            else
            {
                ucJobName.Text = "";
            }

            // The list is rebuilt only when the selection really changed, so reopening the same
            // job keeps unsaved edits.
            if (startDbIndex != selectedDbIndex || startJobIndex != selectedJobIndex)
            {
                this.ReloadView();
            }
        }

        /// <summary>
        /// Copies values from another job into same-named fields of the current job; the chosen
        /// indices are locals, so the current selection stays as it was.
        /// </summary>
        private void btnImportFromAnotherJob_Click(object sender, RoutedEventArgs e)
        {
            List<ServerIpAndPortType> serverList = DB.GetServerList(Environment.MachineName, this.primaryServer, this.secondaryServer, this.serverIpList, mainData.SQLServerName);
            ReadDatabases readDatabases = new ReadDatabases(dbList, serverList, mainData, dictionary);

            int chosenDbIndex = 0;
            int chosenJobIndex = 0;

            dbList = readDatabases.ShowWindow(this, ref chosenDbIndex, ref chosenJobIndex);

            if (chosenDbIndex != -1 && chosenJobIndex != -1)
            {
                JobProperties jobProperties = new JobProperties(dbList[chosenDbIndex].jobList[chosenJobIndex].identifier, mainData, dbList[chosenDbIndex].ip);
                List<JobProperties.PropertyType> propertiesList;

                if (jobProperties.TryReadJobProperties(out propertiesList))
                {
                    foreach (JobProperties.PropertyType property in propertiesList)
                    {
                        SpecialBookmarks sb = new SpecialBookmarks(dictionary);
                        // Special bookmarks such as the job times and customer fields are skipped,
                        // so job-specific data is not copied over.
                        if (!sb.CheckIfIsSpecialBookmark(property.PropertyName))
                        {
                            for (int i = 0; i < lvProperties.Items.Count; i++)
                            {
                                ucPropertyField ucpf = lvProperties.Items[i] as ucPropertyField;
                                if (ucpf.PropertyName == property.PropertyName)
                                {
                                    ucpf.PropertyValue = property.PropertyValue;
                                    // Marks the field changed so the next save writes the imported
                                    // value; names with no matching field are ignored.
                                    ucpf.IsChanged = true;
                                    break;
                                }
                            }
                        }
                    }
                    this.UpdateProperties();
                }
            }
        }

        /// <summary>
        /// Linear duplicate check, so adding the same address twice leaves one entry.
        /// </summary>
        private void AddToserverIpList(string ip)
        {
            bool ipExists = false;
            foreach (string ipInList in this.serverIpList)
            {
                if (ip == ipInList)
                    ipExists = true;
            }

            if (!ipExists)
            {
                serverIpList.Add(ip);
            }
        }

        private void lvProperties_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            btnRemove.IsEnabled = true;
        }

        /// <summary>
        /// Adds a user-named property at the end of the list; empty, whitespace or already used
        /// names are ignored without a message.
        /// </summary>
        private void btnAddNew_Click(object sender, RoutedEventArgs e)
        {
            AddNewProperty addNewProperty = new AddNewProperty();
            addNewProperty.Owner = this;
            string name = addNewProperty.ShowWindow();

            if (!String.IsNullOrWhiteSpace(name))
            {
                bool nameUsed = false;
                foreach (ucPropertyField ucpf in lvProperties.Items)
                {
                    if (ucpf.PropertyName == name)
                    {
                        nameUsed = true;
                        break;
                    }
                }

                if (!nameUsed)
                {
                    ucPropertyField ucpf = new ucPropertyField(dictionary, name, -1);
                    // Flagged as coming from the file so it is treated like the other file-listed
                    // names until saved.
                    ucpf.PropertyFromFile = true;
                    ucpf.dateTimeChanged += ucpf_dateTimeChanged;
                    lvProperties.Items.Add(ucpf);
                }
            }
            this.UpdateProperties();
        }

        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            // Only editable fields can be removed; fields marked as non-editable special bookmarks
            // stay.
            if (lvProperties.SelectedIndex == -1)
                return;

            if (lvProperties.SelectedItem != null)
            {
                ucPropertyField ucpf = lvProperties.SelectedItem as ucPropertyField;
                if (ucpf.CanEdit)
                    this.Remove(ucpf);
            }
        }

        /// <summary>
        /// Asks for confirmation only when the field holds a value; empty fields are removed at
        /// once.
        /// </summary>
        private void Remove(ucPropertyField ucpf)
        {
            //Show warning if there is a value in PropertyValue
            if (!String.IsNullOrWhiteSpace(ucpf.PropertyValue))
            {
                if (!MyMessageBox.ShowWindow(this, dictionary.Translate("AreYouSureYouWantToRemoveJobProperty") + " : " + ucpf.PropertyName + "?", dictionary.Translate("Warning")))
                {
                    return;
                }
            }
            //Remove property from databse
            if (ucpf.PropertyFromDatabase)
            {
                JobProperties jobProperties = new JobProperties(dbList[selectedDbIndex].jobList[selectedJobIndex].identifier, mainData, dbList[selectedDbIndex].ip);
                jobProperties.DeleteProperty(ucpf.PropertyID);
            }
            lvProperties.Items.Remove(ucpf);
            btnRemove.IsEnabled = false;

            List<string> allProperties;
            allProperties = new List<string>();
            foreach (ucPropertyField item in lvProperties.Items)
            {
                allProperties.Add(item.PropertyName);
            }

            // Rewrites the names file at once, so a removed name does not come back on the next
            // load even if OK is never pressed.
            this.SaveCurrentPropertiesInFile();
        }

        private void btnImportFrom_Click(object sender, RoutedEventArgs e)
        {
            this.ImportFromCustomerList();
        }

        /// <summary>
        /// Fills the customer name, address and contacts fields from the customer picked in the
        /// dialog; other fields and a cancelled dialog change nothing.
        /// </summary>
        private void ImportFromCustomerList()
        {
            ChooseCustomer chooseCustomer = new ChooseCustomer(mainData, dictionary);
            chooseCustomer.Owner = this;

            Customer customer;
            if (chooseCustomer.GetCustomer(out customer))
            {
                foreach (ucPropertyField ucpf in this.lvProperties.Items)
                {
                    if (ucpf.PropertyName == SpecialBookmarks.CUSTOMER_NAME)
                        ucpf.PropertyValue = customer.CompanyName;
                    else if (ucpf.PropertyName == SpecialBookmarks.CUSTOMER_ADDRESS)
                        ucpf.PropertyValue = customer.Address;
                    else if (ucpf.PropertyName == SpecialBookmarks.CUSTOMER_CONTACTS)
                    {
                        string contactPersons = "";
                        // Builds one line per contact as the full name followed by the email in
                        // angle brackets; the first line gets no leading newline.
                        foreach (ContactPerson contactPerson in customer.Contacts)
                        {
                            if (string.IsNullOrWhiteSpace(contactPersons))
                                contactPersons = contactPersons + contactPerson.fullName + " <" + contactPerson.emailAddress + ">";
                            else
                                contactPersons = contactPersons + Environment.NewLine + contactPerson.fullName + " <" + contactPerson.emailAddress + ">";
                        }
                        ucpf.PropertyValue = contactPersons;
                    }
                }
            }
        }

        /// <summary>
        /// Reads one property name per non-blank line; "///" in the file stands for a line break
        /// inside a name, so "A///B" becomes a two-line name. A missing file or a read error
        /// returns false with whatever names were read before the error.
        /// </summary>
        private bool ReadJobPropertiesFromFile(out List<string> properties)
        {
            properties = new List<string>();

            string filePath = Path.Combine(mainData.mainDirectoryPath, mainData.configFolder, Constants.JOBPROPERTIES_FILE);
            if (!File.Exists(filePath)) return false;

            try
            {
                using (StreamReader myStreamReader = new StreamReader(filePath))
                {
                    string line = "";
                    while ((line = myStreamReader.ReadLine()) != null)
                    {
                        if (!String.IsNullOrWhiteSpace(line))
                        {
                            line = line.Replace("///", Environment.NewLine);
                            properties.Add(line);
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                MyLog.Write(mainData, "ReadJobPropertiesFromFile. " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Inverse of ReadJobPropertiesFromFile: line breaks in names become "///" and each name
        /// ends with a newline, written as UTF-16; a write error is logged and reported as false.
        /// </summary>
        private bool SavePropertiesInFile(List<string> properties)
        {
            string filePath = Path.Combine(mainData.mainDirectoryPath, mainData.configFolder, Constants.JOBPROPERTIES_FILE);

            string propertiesText = "";
            foreach (string item in properties)
            {
                string newString = item.Replace(Environment.NewLine, "///");
                propertiesText = propertiesText + newString + Environment.NewLine;
            }

            try
            {
                File.WriteAllText(filePath, propertiesText, Encoding.Unicode);
                return true;
            }
            catch (Exception ex)
            {
                MyLog.Write(mainData, "SavePropertiesFromFile. " + ex.Message);
                return false;
            }
        }

        private void SaveCurrentPropertiesInFile()
        {
            List<string> allProperties;
            allProperties = new List<string>();
            foreach (ucPropertyField item in lvProperties.Items)
            {
                allProperties.Add(item.PropertyName);
            }
            this.SavePropertiesInFile(allProperties);
        }

        /// <summary>
        /// Writes only fields marked changed, then reloads from the database so fields gain the IDs
        /// and previous values of the rows just written.
        /// </summary>
        private void SaveCurrentPropertiesInDatabase()
        {
            List<JobProperties.PropertyType> propertiesList = new List<JobProperties.PropertyType>();
            foreach (ucPropertyField item in lvProperties.Items)
            {
                if (item.IsChanged)
                    propertiesList.Add(new JobProperties.PropertyType() { PropertyName = item.PropertyName, PropertyValue = item.PropertyValue, ID = item.PropertyID, PropertyKey=item.PropertyKey });
            }

            JobProperties jobProperties = new JobProperties(dbList[selectedDbIndex].jobList[selectedJobIndex].identifier, mainData, dbList[selectedDbIndex].ip);
            jobProperties.WriteJobProperties(propertiesList);

            GetAndAddPropertiesFromDatabase();

            // A job name that differs from the stored one is written to the job table; only on
            // success is the local name updated and the other process told, in the same prefix +
            // 15-character identifier + name layout that NamedPipe_PipeMessage reads.
            if (this.dbList[selectedDbIndex].jobList[selectedJobIndex].name != this.ucJobName.Text)
            {
                DB db = new DB(DB.GetConnectionString(dbList[selectedDbIndex].ip, mainData), mainData);
                if (db.UpdateJobListTable(dbList[selectedDbIndex].jobList[selectedJobIndex].identifier, this.ucJobName.Text))
                {
                    this.dbList[selectedDbIndex].jobList[selectedJobIndex].name = this.ucJobName.Text;
                    this.NamedPipe_SendToDMS(Constants.NP_IDANDJOBNAME + dbList[selectedDbIndex].jobList[selectedJobIndex].identifier + this.ucJobName.Text);
                }
            }
        }

        /// <summary>
        /// Validates the job start and end fields against the job's own start and stop times and
        /// against each other, marking bad fields red and showing one message per failure; a field
        /// whose value does not parse is left out of the checks.
        /// </summary>
        private bool CheckStartAndEndTime(DateTime startJob, DateTime endJob)
        {
            bool foundStart = false;
            DateTime jobStartedDateTime = new DateTime();
            ucPropertyField ucpfStart = null;
            DateTime jobEndedDateTime = new DateTime();
            ucPropertyField ucpfEnd = null;
            bool foundEnd = false;

            foreach (ucPropertyField ucpf in lvProperties.Items)
            {
                if (ucpf.PropertyName == SpecialBookmarks.JOB_START)
                {
                    ucpfStart = ucpf;
                    // Resets the colour first so a field marked red on an earlier save turns black
                    // once corrected.
                    ucpf.DtpDateTime.Foreground = Brushes.Black;
                    if (DateTimeFunction.ParseFromSQLFormat(ucpf.PropertyValue, out jobStartedDateTime))
                    {
                        foundStart = true;
                        if (jobStartedDateTime < startJob)
                        {
                            MessageBox.Show(dictionary.Translate("IncorrectData!"), dictionary.Translate("Error!"));
                            ucpf.DtpDateTime.Foreground = Brushes.Red;
                            return false;
                        }
                    }
                }
                else if (ucpf.PropertyName == SpecialBookmarks.JOB_END)
                {
                    ucpfEnd = ucpf;
                    ucpf.DtpDateTime.Foreground = Brushes.Black;
                    if (DateTimeFunction.ParseFromSQLFormat(ucpf.PropertyValue, out jobEndedDateTime))
                    {
                        foundEnd = true;
                        // A stop time of DateTime.MinValue skips the upper bound, so only the
                        // start bound applies.
                        if (endJob != DateTime.MinValue)
                        {
                            if (jobEndedDateTime > endJob)
                            {
                                MessageBox.Show(dictionary.Translate("IncorrectData!"), dictionary.Translate("Error!"));
                                ucpf.DtpDateTime.Foreground = Brushes.Red;
                                return false;
                            }
                        }
                    }
                }
            }

            // Both fields must parse before their order is checked; equal times fail, e.g. start
            // and end both at 08:00 gives an error.
            if (foundStart && foundEnd)
            {
                if (jobStartedDateTime >= jobEndedDateTime)
                {
                    MessageBox.Show(dictionary.Translate("IncorrectData!"), dictionary.Translate("Error!"));
                    if (ucpfStart != null && ucpfEnd != null)
                    {
                        ucpfStart.DtpDateTime.Foreground = Brushes.Red;
                        ucpfEnd.DtpDateTime.Foreground = Brushes.Red;
                    }
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Only changes the text box; the new name reaches the database when OK saves.
        /// </summary>
        private void btnChangeJobName_Click(object sender, RoutedEventArgs e)
        {
            JobName jobName = new JobName(dbList[selectedDbIndex].jobList[selectedJobIndex].name);
            jobName.Owner = this;
            string newJobName = jobName.ShowWindow();
            if (!string.IsNullOrWhiteSpace(newJobName))
            {
                ucJobName.Text = newJobName;
            }
        }

        /// <summary>
        /// Order matters: validation first, then the names file, then the database, whose save also
        /// writes a changed job name.
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            if (!this.CheckStartAndEndTime(dbList[selectedDbIndex].jobList[selectedJobIndex].startJob, dbList[selectedDbIndex].jobList[selectedJobIndex].stopJob))
                return;

            this.SaveCurrentPropertiesInFile();
            this.SaveCurrentPropertiesInDatabase();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnSelect_Click(object sender, RoutedEventArgs e)
        {
            this.SelectProperties();
        }

        /// <summary>
        /// Opens the template bookmark dialog with the current names; it returns the names to add
        /// and the names selected for removal.
        /// </summary>
        private void SelectProperties()
        {
            List<string> propertiesList = new List<string>();
            List<string> selectedProperties = new List<string>();

            foreach (ucPropertyField item in lvProperties.Items)
            {
                propertiesList.Add(item.PropertyName);
            }

            SelectPropertiesFromBookmarks selectProperties = new SelectPropertiesFromBookmarks(mainData, dictionary, propertiesList);
            selectProperties.Owner = this;

            if (selectProperties.ShowWindow(out propertiesList, out selectedProperties))
            {
                if (lvProperties.Items.Count > 0)
                {
                    // Walks backwards so removing an item does not shift the items still to visit;
                    // each removal goes through Remove, so it may ask for confirmation and delete
                    // the database row.
                    for (int i = lvProperties.Items.Count - 1; i >= 0; i--)
                    {
                        ucPropertyField ucpf = lvProperties.Items[i] as ucPropertyField;
                        if (selectedProperties.Exists(x => x == ucpf.PropertyName))
                        {
                            this.Remove(ucpf);
                        }
                    }
                }

                foreach (string name in propertiesList)
                {
                    bool exists = false;

                    foreach (ucPropertyField ucf in lvProperties.Items)
                    {
                        if (ucf.PropertyName == name)
                        {
                            exists = true;
                            break;
                        }
                    }

                    // Names already in the list are kept as they are, values included; only new
                    // names get an empty field flagged as from a template.
                    if (!exists)
                    {
                        ucPropertyField ucpf = new ucPropertyField(dictionary, name, -1);
                        ucpf.PropertyValue = "";
                        ucpf.PropertyFromTemplate = true;
                        if (name == SpecialBookmarks.JOB_START)
                            ucpf.DefaultText = DateTimeFunction.ConvertToSqlFormat(dbList[selectedDbIndex].jobList[selectedJobIndex].startJob);

                        if (name == SpecialBookmarks.JOB_END)
                        {
                            // With no stop time yet (DateTime.MinValue) the end field defaults to
                            // the current time instead.
                            if (dbList[selectedDbIndex].jobList[selectedJobIndex].stopJob != DateTime.MinValue)
                                ucpf.DefaultText = DateTimeFunction.ConvertToSqlFormat(dbList[selectedDbIndex].jobList[selectedJobIndex].stopJob);
                            else
                                ucpf.DefaultText = DateTimeFunction.ConvertToSqlFormat(DateTime.Now);
                        }
                        ucpf.dateTimeChanged += ucpf_dateTimeChanged;
                        lvProperties.Items.Add(ucpf);
                    }
                }
                this.UpdateProperties();
            }
        }

        /// <summary>
        /// Clamps a picked date into the job's time span: with a job start of 08:00, picking 07:30
        /// resets the picker to 08:00. The upper clamp to the stop time applies only when a stop
        /// time is set.
        /// </summary>
        private void ucpf_dateTimeChanged(ucPropertyField sender)
        {
            DateTime? dt = sender.DtpDateTime.Value;

            if (dt.HasValue ? dt.GetValueOrDefault() < dbList[selectedDbIndex].jobList[selectedJobIndex].startJob : false)
                sender.DtpDateTime.Value = dbList[selectedDbIndex].jobList[selectedJobIndex].startJob;
            if (dbList[selectedDbIndex].jobList[selectedJobIndex].stopJob != DateTime.MinValue)
            {
                dt = sender.DtpDateTime.Value;
                if (dt.HasValue ? dt.GetValueOrDefault() > dbList[selectedDbIndex].jobList[selectedJobIndex].stopJob : false)
                    sender.DtpDateTime.Value = dbList[selectedDbIndex].jobList[selectedJobIndex].stopJob;
            }
        }

        private void lvProperties_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
        }

        private void btnChannelName_Click(object sender, RoutedEventArgs e)
        {
            // The dialog works on the current job; when it reports a change, the other process
            // gets the translation-changed prefix followed by the job identifier.
            if (this.selectedDbIndex != -1 && this.selectedJobIndex != -1)
            {
                ChangeChannelName changeChannelName = new ChangeChannelName(mainData, dbList, selectedDbIndex, selectedJobIndex,dictionary);
                changeChannelName.Owner = this;
                bool changed = false;
                changeChannelName.ShowWindow(ref changed);
                if (changed)
                    this.NamedPipe_SendToDMS(Constants.NP_TRANSLATION_CHANGED + dbList[selectedDbIndex].jobList[selectedJobIndex].identifier);
            }
        }
    }
}
