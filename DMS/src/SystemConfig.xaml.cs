/*
 * Settings window that loads values from ldData, MainWindow.Instance.mainData and several config
 * files into its tabs, and writes each tab back through that tab's own apply buttons. LoadAll runs
 * on Window_Loaded and again after a language change, while tcMenu_SelectionChanged loads the unit
 * list, license and cloud tabs only when they are selected, and Loaded handlers fill the
 * measurement-unit and database tabs. Background tasks for license checks, cloud database size and
 * GPS polling update controls only through the Dispatcher. The readPosition flag is shared between
 * the UI thread and the GPS loop and tells that loop when to stop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using dmslib;
using dct;
using LightningChartLib.WPF.Charting;
using CloudServiceClient;
using System.ServiceProcess;
using CloudServiceClient.Messages.Responses;
using CloudServiceClient.DbModels;
using dmslib.ICPCON;
using System.Diagnostics;
using PLCComm;
using static dmslib.NetworkAdapters;
using System.Windows.Media;
using System.Net.Http;
using Microsoft.Win32;
using System.Windows.Media.Animation;
using System.Threading;
using System.Threading.Tasks;
using System.Device.Location;

namespace DMS
{
    public partial class SystemConfig : Window
    {
        /// <summary>
        /// Full path of the DMS config file, set once in the constructor. LoadAll checks that it
        /// exists before it preselects the stored language.
        /// </summary>
        string DMSConfigFilepath = "";
        readonly LngDictionary dictionary;
        /// <summary>
        /// Name of the network adapter shown on the connection tab. It starts from mainData and is
        /// replaced by whatever the adapter chooser returns.
        /// </summary>
        string ethAdapter = "";
        string mainDirectory = "";
        /// <summary>
        /// Database sizes in MB, filled by DB.GetDatabaseSizeinMB. tbMaxDatabaseSize_TextChanged
        /// reuses them, so editing the limit recomputes the percentages without querying the
        /// database again.
        /// </summary>
        int sizeDBReserved = 0;
        int sizeDBUsed = 0;
        /// <summary>
        /// In-memory copy of UnitList.txt. Every add, copy, edit or remove changes this list and
        /// then rewrites the whole file from it.
        /// </summary>
        List<UnitListType> unitList = new List<UnitListType>();
        string connectionString = "";
        /// <summary>
        /// Starts at -1 so the first tab selection is always handled. SelectionChanged is a routed
        /// event that bubbles up from comboboxes and list views inside the tabs, so this guard
        /// drops events that did not change the tab.
        /// </summary>
        int previousSelectedIndex = -1;
        /// <summary>
        /// Role read from cbRoleInSystem during LoadAll. The measurement-unit tab uses it to allow
        /// editing only on a primary server. Changing the combobox does not update it, because that
        /// handler is empty.
        /// </summary>
        string roleInSystem;
        private LDData ldData = null;
        private MainData mainData = null;
        /// <summary>
        /// Created each time the measurement-unit tab loads on a primary server. The unit handlers
        /// below all work on this instance.
        /// </summary>
        private UnitConverter unitConverter;
        /// <summary>
        /// Rows returned by the unit converter. Element 0 is the key passed back to unitConverter,
        /// and element 1 is the text handed to ExcludeTranslation. Row order matches the combobox
        /// order, so a SelectedIndex is used directly as a row index.
        /// </summary>
        private List<string[]> physicalSizeNames;
        private List<string[]> unitNames;
        /// <summary>
        /// Handed to every ucButtonVisibilityField row on the main view tab.
        /// </summary>
        bool limitedAccess = false;
        /// <summary>
        /// Built in LoadTabExportDataFormat. The default and apply handlers do nothing while it is
        /// still null.
        /// </summary>
        DataExportOptionsType exportOption = null;

        /// <summary>
        /// Loaded only in the branch of LoadTabDMSCloud that also enables GdCloud. TabDMSCloudApply
        /// checks GdCloud first, so it only runs after this object exists.
        /// </summary>
        LDData cloudSettings = null;
        /// <summary>
        /// Keeps the GPS loop in Start running. It is cleared when the window closes, when another
        /// tab is selected, or by the loop itself once the General tab is no longer visible.
        /// </summary>
        bool readPosition = true;
        private bool password = false;
        /// <summary>
        /// Loaded from the DMH settings file in LoadTabGeneral. The reset-totals checkbox edits it,
        /// and TabGeneralApply writes it back.
        /// </summary>
        LDData dmhSettings = null;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="ldData"></param>
        /// <param name="mainDirectory"></param>
        /// <param name="saveMode"></param>
        public SystemConfig(LDData ldData, string mainDirectory, bool saveMode, MainData mainData, bool limitedAccess)
        {
            // Keeps the caller's objects. ldData and mainData are edited in place by the tab
            // handlers, not copied.
            this.ldData = ldData;
            this.mainDirectory = mainDirectory;
            this.mainData = mainData;
            this.limitedAccess = limitedAccess;

            // Built here so LoadAll can test whether a config file exists yet. Without one, no
            // stored language is preselected.
            DMSConfigFilepath = Path.Combine(mainDirectory, Globals.configFolder, Globals.dmsConfigFileName);

            // Takes the dictionary from the main window instance, so MainWindow.Instance must
            // exist before this window is created.
            this.dictionary = MainWindow.Instance.dictionary;

            // Creates the XAML controls. The saveMode check below touches a named panel, so it has
            // to come after this call.
            InitializeComponent();

            // In save mode the whole panel of database management buttons is disabled, whatever
            // the role or database state is.
            if (saveMode)
            {
                spDatabaseManagementButtonsToBlock.IsEnabled = false;
            }
        }

        /// <summary>
        /// Window loaded
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs after the controls are created and laid out, so every tab can be filled in one
            // pass.
            LoadAll();
        }

        /// <summary>
        /// Window closing
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Stops the GPS loop. The loop checks this flag each pass and before each delay, so it
            // ends within about a second and then stops its watcher.
            readPosition = false;    
        }



        /// <summary>
        /// Läddt alle daten von allen Reitern
        /// </summary>
        private void LoadAll()
        {
            // Any exception stops loading at the failing step and is shown in a message box. Tabs
            // loaded after that step keep their XAML defaults.
            try
            {
                // Cleared because LoadAll runs again after a language change. The three items are
                // added in the order that GetRoleInSystemIndex and GetRoleInSystemFromIndex
                // assume: 0 primary, 1 secondary, 2 client.
                cbRoleInSystem.Items.Clear();
                cbRoleInSystem.Items.Add(dictionary.Translate(RoleInSystem.PrimaryServer));
                cbRoleInSystem.Items.Add(dictionary.Translate(RoleInSystem.SecondaryServer));
                cbRoleInSystem.Items.Add(dictionary.Translate(RoleInSystem.Client));
                // With a database, the stored role is mapped to its combobox index. A role string
                // that matches neither secondary nor client maps to 0 (primary).
                if (MainWindow.Instance.databaseExists) cbRoleInSystem.SelectedIndex = GetRoleInSystemIndex(MainWindow.Instance.mainData.roleInSystem);
                else
                {
                    // Without a database, the client entry (index 2) is preselected.
                    cbRoleInSystem.SelectedIndex = 2;
                }
                // Reads the role back from the combobox. This field then decides whether the
                // measurement-unit tab is editable.
                this.roleInSystem = GetRoleInSystemFromIndex(cbRoleInSystem.SelectedIndex);

                this.ethAdapter = MainWindow.Instance.mainData.ethAdapter;
                // Fills the connection labels for the stored adapter. If that adapter is no longer
                // present, the labels are blanked.
                RefreshTabConnection(ethAdapter);

                // General
                LoadTabGeneral();

                // Languages
                cbLanguages.Items.Clear();

                // Adds one entry per known language, in list order. The stored language is
                // selected only when the config file exists, so a first run falls through to the
                // fallbacks below.
                foreach (LangType lang in dictionary.GetLanguageList())
                {
                    // Name
                    cbLanguages.Items.Add(new LangType() { name = lang.name, shortCut = lang.shortCut });

                    if (File.Exists(DMSConfigFilepath))
                    {
                        if (MainWindow.Instance.mainData.language == lang.shortCut)
                            cbLanguages.SelectedIndex = cbLanguages.Items.Count - 1;
                    }
                }

                // Falls eine Sprache noch nicht ausgewählt worden ist, so wählen wir englisch
                if (cbLanguages.SelectedIndex == -1)
                    cbLanguages.SelectedIndex = dictionary.GetLanguageList().FindIndex(x => x.shortCut == "en-US");

                // If there is no en-US entry either, FindIndex returns -1 and the first language
                // is used.
                if (cbLanguages.SelectedIndex == -1)
                    cbLanguages.SelectedIndex = 0;

                


                // Database
                // Laden der Datenbank-Größe
                if (MainWindow.Instance.databaseExists)
                {
                    // Database management is enabled only for the primary and secondary server
                    // roles. Clients and machines without a database get a disabled panel.
                    if (MainWindow.Instance.mainData.roleInSystem == RoleInSystem.PrimaryServer || MainWindow.Instance.mainData.roleInSystem == RoleInSystem.SecondaryServer)
                        gdDatabaseManagement.IsEnabled = true;
                    else
                        gdDatabaseManagement.IsEnabled = false;

                    // The connection string comes from mainData. The edition out-parameter is
                    // filled by the check but not used afterwards.
                    string electedEditionId = "";
                    if (!DB.CheckIfSQLExpressVersion(DB.GetConnectionString(MainWindow.Instance.mainData), ref electedEditionId))
                    {
                        // On editions other than SQL Express, the maximum size can be edited.
                        tbMaxDatabaseSize.IsEnabled = true;
                    }
                    else
                    {
                        // On SQL Express the limit is forced to 10 in mainData. The value counts
                        // in GB: the size labels multiply it by 1000 to compare with MB. It is
                        // only persisted when mainData is saved later, for example by OK.
                        MainWindow.Instance.mainData.SQLMaxDatabaseSize = 10;
                    }

                    // Setting this text raises tbMaxDatabaseSize_TextChanged, which recomputes the
                    // size labels from the last queried sizes.
                    tbMaxDatabaseSize.Text = MainWindow.Instance.mainData.SQLMaxDatabaseSize.ToString();

                    // Destinationordner der Archivieren-Funktion

                    if (string.IsNullOrEmpty(MainWindow.Instance.mainData.SQLBackupFolder))
                        MainWindow.Instance.mainData.SQLBackupFolder = Globals.SQLBackupFolder;

                    tbBackupDestination.Text = MainWindow.Instance.mainData.SQLBackupFolder;




                }
                else
                    gdDatabaseManagement.IsEnabled = false;

                // Used by the unit list dialogs and by OverwriteUnitConverter to update the SQL
                // copy of the unit table.
                connectionString = DB.GetConnectionString(MainWindow.Instance.mainData);


                // Main view
                LoadTabMainView();

                //Export data view
                LoadTabExportDataFormat();
                

                // About
                LoadTabAbout();

                // Help
                LoadTabHelp();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Wenn die Größe des Fensters verändert wird
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }

        /// <summary>
        /// Jedesmal wenn wir den Reiter wechseln, so werden die Informationen gelöscht und neu geladen
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tcMenu_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Bubbled selection events from child controls arrive with an unchanged tab index and
            // are ignored here.
            if (previousSelectedIndex == tcMenu.SelectedIndex) return;

            // Tab loading needs mainData and its main directory. If either is missing, the
            // selection is not recorded, so a later event retries.
            if (MainWindow.Instance.mainData == null) return;
            if (MainWindow.Instance.mainData.mainDirectoryPath == null) return;

            // Recorded only after the guards pass, so a rejected event does not block the next
            // one.
            previousSelectedIndex = tcMenu.SelectedIndex;

            // Den sichtbaren Reiter ermitteln
            TabItem ti = tcMenu.SelectedItem as TabItem;

            // Selecting General starts a GPS polling loop on the thread pool. Any other tab clears
            // readPosition, which makes a running loop exit.
            if ((string)ti.Tag == "tabGeneral")
            {
                readPosition = true;
                Task.Run(() => Start());
            }
            else
                readPosition = false;

            // The unit list is read from disk each time this tab is selected, so edits made
            // elsewhere appear.
            if ((string)ti.Tag == "tabUnitAndChannelLists")
                tabUnitAndChannelLists_Selected();

            if ((string)ti.Tag == "tabLicenses")
            {
                // Each visit to this tab starts a new background license refresh, including a
                // download attempt.
                LoadLicenseData();
            }

            if((string)ti.Tag == "tabCloud")
            {
                // Reloads cloud settings and starts a new query of the cloud database size.
                LoadTabDMSCloud();
            }

            
        }


        // ############ TabNetworkRole ###################################

        /// <summary>
        /// Index-Nummer der RoleInSystem ist anders als die mit dem IndexNummer der ComboBox
        /// Diese methode wandelt ein IndexNummer aus ComboBox in der RoleInSystem.
        /// Wenn wir ein neue RoleInSystem hinzufügen, so muss hier angepasst werden
        /// </summary>
        /// <returns></returns>
        private int GetRoleInSystemIndex(string roleInSystem)
        {
            // Role in System
            if (roleInSystem == RoleInSystem.SecondaryServer) return 1;
            else if (roleInSystem == RoleInSystem.Client) return 2;
            else return 0;                
        }

        /// <summary>
        /// Wenn wir ein neue RoleInSystem hinzufügen, so muss hier angepasst werden.
        /// Wir können die anderen Tabs deswegen Freischalten, weil wir eine Rolle in System ausgewählt haben
        /// </summary>
        /// <param name="roleInSystemIndex"></param>
        /// <returns></returns>
        private string GetRoleInSystemFromIndex(int roleInSystemIndex)
        {
            // Role in System
            if (roleInSystemIndex == 1) return RoleInSystem.SecondaryServer;
            else if (roleInSystemIndex == 2) return RoleInSystem.Client;
            else return RoleInSystem.PrimaryServer;        
        }

        /// <summary>
        /// Nothing happens here. btnOK_Click reads the combobox index when saving, and the
        /// roleInSystem field keeps the value loaded by LoadAll.
        /// </summary>
        private void cbRoleInSystem_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        // ############ TabNetworkConnection ###################################

        private void btnChooseNetwork_Click(object sender, RoutedEventArgs e)
        {
            ChooseNetInterface chooseNetInterface = new ChooseNetInterface();
            // The chosen adapter is stored in mainData by OK.
            ethAdapter = chooseNetInterface.ShowWindow(this);
            // Shows the adapter returned by the chooser. If that name is not in the current
            // adapter list, all labels are cleared and both status markers are hidden.
            RefreshTabConnection(ethAdapter);
        }

        /// <summary>
        /// Aktualisiert alles in dem Reiter Network Connection
        /// </summary>
        private void RefreshTabConnection(string ethAdapterName)
        {
            // Queries the adapters on each call, so the refresh button shows their current state
            // and IP.
            List<Parameters> networkAdaptersList = new List<Parameters>();
            networkAdaptersList = NetworkAdapters.GetList();

            // Matches by exact adapter name. -1 means the adapter is gone or no name was given.
            int position = networkAdaptersList.FindIndex(x => x.Name == ethAdapterName);

            if (position != -1)
            {
                lblConnectionName.Content = networkAdaptersList[position].Name;
                lblDescription.Content = networkAdaptersList[position].Description;
                lblMyIP.Content = networkAdaptersList[position].Ip.ToString();

                NetworkAdapters.Parameters parameter = networkAdaptersList[position];
                // Compares the text form of the adapter status with "Up". Every other status is
                // shown as inactive.
                if (parameter.isUp.ToString() == "Up")
                {
                    lblStatusActive.Visibility = Visibility.Visible;
                    lblStatusInactive.Visibility = Visibility.Hidden;
                }
                else
                {
                    lblStatusActive.Visibility = Visibility.Hidden;
                    lblStatusInactive.Visibility = Visibility.Visible;
                }
            }
            else
            {
                // No matching adapter: the labels are emptied, and neither the active nor the
                // inactive marker is shown.
                lblConnectionName.Content = "";
                lblDescription.Content = "";
                lblMyIP.Content = "";

                lblStatusActive.Visibility = Visibility.Hidden;
                lblStatusInactive.Visibility = Visibility.Hidden;
            }
        }

        private void btnTabNetworkConnectiontRefresh_Click(object sender, RoutedEventArgs e)
        {
            // Re-reads the adapters for the same stored name, for example after a cable was
            // plugged in.
            RefreshTabConnection(ethAdapter);
        }

        // ############ TabUnitAndChannelLists ###################################

        /// <summary>
        /// Ladet die Untersetzungslisten aus der Datei "UnitList.txt"
        /// </summary>
        private void tabUnitAndChannelLists_Selected()
        {
            // Reads UnitList.txt from the units folder under the main directory into the shared
            // unitList, then mirrors that list into the list view.
            UnitList unitListClass = new UnitList();
            unitListClass.ReadFromFile(Path.Combine(MainWindow.Instance.mainData.mainDirectoryPath, MainWindow.Instance.mainData.unitsFolder, "UnitList.txt"), unitList, dictionary);

            RefreshList();
        }

        /// <summary>
        /// Aktualisiert alle Daten in der Liste von Drehmoment Untersetzungslisten
        /// </summary>
        private void RefreshList()
        {
            // The list view may not exist yet, or the list may not have been read. Both cases
            // return without touching the view.
            if (lvUnitList == null) return;
            if (unitList == null) return;

            // Rebuilds the view from the list, so view order always equals list order.
            lvUnitList.Items.Clear();

            foreach (UnitListType unit in unitList)
                lvUnitList.Items.Add(unit);
        }

        /// <summary>
        /// Zeigt die einzelne Information zu der eingegebenen Drehmoment Untersetzungsliste
        /// Fügt diese Drehmoment Untersetzungsliste in den entsprechende Datei "UnitList.txt" ein
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnUaCLAddUnit_Click(object sender, RoutedEventArgs e)
        {
            // Passing null as the unit opens the dialog for a new unit. The current unit list and
            // connection string go along to the dialog.
            var addUnit = new AddOrEditUnit(mainData, null, unitList, dictionary, connectionString);
            addUnit.Owner = this;
            UnitListType newUnitTmp = null;
            List<ChannelListType> channelList;
            // The last argument is true for add and copy, and false for edit.
            if (addUnit.ShowAddOrEditUnitWindow(out newUnitTmp, out channelList, true))
            {
                // On OK the new unit is appended and UnitList.txt is rewritten in full. The
                // dialog's channel list is then written to the file named by the new unit's
                // channelListFilename.
                UnitList unitListClass = new UnitList();
                // Choosed new unit from dialog window
                unitList.Add(newUnitTmp);
                string path = Path.Combine(MainWindow.Instance.mainData.mainDirectoryPath, MainWindow.Instance.mainData.unitsFolder, "UnitList.txt");
                unitListClass.WriteToFile(path, unitList);

                string pathChannelList = Path.Combine(mainData.mainDirectoryPath, mainData.unitsFolder, newUnitTmp.channelListFilename);
                unitListClass.WriteChannelListToFile(pathChannelList, channelList);


            }

            // Runs whether the dialog was confirmed or cancelled, so the buttons and the view
            // always match the list.
            EnableDisableButtons();
            RefreshList();
        }

        /// <summary>
        /// Zeigt die einzelne Information zu der eingegebenen Drehmoment Untersetzungsliste
        /// Fügt diese Drehmoment Untersetzungsliste in den entsprechende Datei "UnitList.txt" ein
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnUaCLCopyUnit_Click(object sender, RoutedEventArgs e)
        {
            // The copy button is enabled only while a unit is selected (see EnableDisableButtons),
            // so this normally yields a unit.
            UnitListType copiedUnit = lvUnitList.SelectedItem as UnitListType;

            // The selected unit is passed as a template. The dialog returns a new unit object
            // rather than changing the source.
            AddOrEditUnit addUnit = new AddOrEditUnit(mainData, copiedUnit, unitList, dictionary, connectionString);
            addUnit.Owner = this;

            UnitListType newUnitTmp;
            List<ChannelListType> channelList;
            if (addUnit.ShowAddOrEditUnitWindow(out newUnitTmp, out channelList, true))
            {
                UnitList unitListClass = new UnitList();

                // The copy is appended, and the whole UnitList.txt is rewritten including it.
                unitList.Add(newUnitTmp);
                string path = Path.Combine(MainWindow.Instance.mainData.mainDirectoryPath, MainWindow.Instance.mainData.unitsFolder, "UnitList.txt");
                unitListClass.WriteToFile(path, unitList);


                // Instead of writing the dialog's channel list, the source unit's channel file is
                // copied to the new unit's channel filename, overwriting any file already at that
                // path.
                string sourceFile = Path.Combine(mainData.mainDirectoryPath, mainData.unitsFolder, copiedUnit.channelListFilename);
                string destinationFile = Path.Combine(mainData.mainDirectoryPath, mainData.unitsFolder, newUnitTmp.channelListFilename);
                File.Copy(sourceFile, destinationFile, true);
            }

            // Refreshes the buttons and the view in both the OK and the cancel case.
            EnableDisableButtons();
            RefreshList();
        }

        private void btnUaCLEditUnit_Click(object sender, RoutedEventArgs e)
        {
            UnitListType unit = lvUnitList.SelectedItem as UnitListType;

            if (unit != null)
            {
                // Units whose id starts with DMH are not edited here. A translated warning is
                // shown and the dialog never opens.
                if (unit.id.StartsWith("DMH"))
                {
                    MessageBox.Show(dictionary.Translate("EditingDMHUnitAvailableOnlyInDMHConfigTool!"), dictionary.Translate("Warning!"));
                    return;
                }
            }

            AddOrEditUnit addUnit = new AddOrEditUnit(mainData, unit, unitList, dictionary, connectionString);
            addUnit.Owner = this;

            UnitListType editedUnitTemp;
            List<ChannelListType> channelList;
            // Opens the dialog in edit mode, with false as the last argument.
            if (addUnit.ShowAddOrEditUnitWindow(out editedUnitTemp, out channelList, false))
            {
                // Finds the unit by reference, so the edited copy replaces it at the same
                // position.
                int index = unitList.FindIndex(x => x == unit);
                if (index != -1)
                {
                    // Choosed from edit dialog window edited object
                    unitList[index] = editedUnitTemp;

                    UnitList unitListClass = new UnitList();

                    string unitListPath = Path.Combine(MainWindow.Instance.mainData.mainDirectoryPath, MainWindow.Instance.mainData.unitsFolder, "UnitList.txt");
                    unitListClass.WriteToFile(unitListPath, unitList);

                    // A null channel list leaves the existing channel file unchanged. Only
                    // UnitList.txt is rewritten in that case.
                    if (channelList != null)
                    {
                        string channelListPath = Path.Combine(mainData.mainDirectoryPath, mainData.unitsFolder, editedUnitTemp.channelListFilename);
                        unitListClass.WriteChannelListToFile(channelListPath, channelList);
                    }
                }
            }

            // Runs even when the dialog is cancelled, so the view and the buttons stay in step
            // with the list.
            EnableDisableButtons();
            RefreshList();
        }

        /// <summary>
        /// Löscht ausgewählte Drehmoment Untersetzungsliste
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnUaCLRemoveUnit_Click(object sender, RoutedEventArgs e)
        {
            // Returns quietly when the view does not exist or nothing is selected.
            if (lvUnitList == null) return;
            if (lvUnitList.SelectedIndex == -1) return;

            //"Are you sure you want to remove unit from the list?"
            if (MyMessageBox.ShowWindow(this, dictionary.Translate("AreYouSureYouWantToRemoveUnitFromTheList?"), dictionary.Translate("Warning")))
            {
                // Finds the list entry by reference to the selected view item, since the view
                // holds the same objects as unitList.
                int index = unitList.FindIndex(x => x == lvUnitList.SelectedItem);

                // Delete channel list
                string path = Path.Combine(mainData.mainDirectoryPath, mainData.unitsFolder, unitList[index].channelListFilename);
                // The unit's channel file is deleted before the entry is removed, while its
                // filename is still at hand.
                File.Delete(path);

                // Removes the unit from both the list and the view, so no full RefreshList is
                // needed. The list is then written back to UnitList.txt.
                unitList.RemoveAt(index);
                lvUnitList.Items.RemoveAt(lvUnitList.SelectedIndex);

                // With the selected row gone, the selection normally becomes -1 and the copy, edit
                // and remove buttons turn off.
                EnableDisableButtons();

                string unitListFilename = Path.Combine(MainWindow.Instance.mainData.mainDirectoryPath, MainWindow.Instance.mainData.unitsFolder, "UnitList.txt");
                UnitList unitListClass = new UnitList();
                unitListClass.WriteToFile(unitListFilename, unitList);
            }
        }

        private void lvUnitList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Keeps the copy, edit and remove buttons in line with whether a row is selected.
            EnableDisableButtons();
        }

        /// <summary>
        /// Aktiviert bzw. deaktiviert Buttons am Untersetzungstab wenn eine Untersetzung aus der Liste ausgewählt wird
        /// </summary>
        private void EnableDisableButtons()
        {
            // Returns when the list view has not been created.
            if (lvUnitList == null) return;

            // Copy, edit and remove all need a selected unit, so all three share one enabled
            // state.
            if (lvUnitList.SelectedIndex == -1)
            {
                btnUaCLCopyUnit.IsEnabled = false;
                btnUaCLEditUnit.IsEnabled = false;
                btnUaCLRemoveUnit.IsEnabled = false;
            }
            else
            {
                btnUaCLCopyUnit.IsEnabled = true;
                btnUaCLEditUnit.IsEnabled = true;
                btnUaCLRemoveUnit.IsEnabled = true;
            }
        }

        //############# MeasurementUnitSystem #############

        /// <summary>
        /// Beim Laden des Tabs Measurement Unit System ladet sich alle Size Parameters, Units und Default Unit
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cbPhysicalSizes_Loaded(object sender, RoutedEventArgs e)
        {
            // Den sichtbaren Reiter ermitteln
            TabItem ti = tcMenu.SelectedItem as TabItem;

            // Loaded also fires for controls in other tabs, so the handler only acts when the
            // visible tab is tagged UnitConverter.
            if ((string)ti.Tag == "UnitConverter")
            {
                // Only a primary server may edit units. Other roles get a disabled panel with
                // empty lists.
                if (roleInSystem == RoleInSystem.PrimaryServer)
                {
                    this.dpMeasurementUnitSystem.IsEnabled = true;
                    // Reads UnitConverter.txt from the units folder into a new converter on each
                    // load. Changes are saved right after each edit, so nothing pending is lost.
                    this.unitConverter = new UnitConverter(Path.Combine(MainWindow.Instance.mainData.mainDirectoryPath, MainWindow.Instance.mainData.unitsFolder, "UnitConverter.txt"));

                    FillUpPhysicalSizes();
                    RefreshUnits();

                    // Stays disabled until lvUnits_SelectionChanged finds an editable unit.
                    btnEditUnit.IsEnabled = false;
                }
                else
                {
                    // Non-primary roles get the panel disabled and both lists emptied.
                    this.dpMeasurementUnitSystem.IsEnabled = false;
                    this.cbPhysicalSizes.Items.Clear();
                    this.lvUnits.Items.Clear();
                }
            }
        }

        /// <summary>
        /// Aktualisiert alle Informationen zu ausgewählte Unit 
        /// </summary>
        private void RefreshUnits()
        {
            // Rebuilds the size list, then selects the first size. The Clear inside
            // FillUpPhysicalSizes leaves no selection, so setting index 0 can also raise
            // cbPhysicalSizes_SelectionChanged. FillUpUnits rebuilds from scratch, so a repeated
            // call gives the same lists.
            FillUpPhysicalSizes();

            if (cbPhysicalSizes.Items.Count > 0)
            {
                cbPhysicalSizes.SelectedIndex = 0;
                FillUpUnits();
            }
        }

        /// <summary>
        /// Setzt ausgewählte Unit als Default für alle Large und Small Units.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSaveUnitAsDefault_Click(object sender, RoutedEventArgs e)
        {
            // Returns when no units have been loaded yet.
            if (unitNames == null) return;

            // Returns when no default unit is selected.
            if (cbDefaultUnit.SelectedIndex == -1) return;

            // cbDefaultUnit was filled in the same loop and order as unitNames, so its index picks
            // the matching unit key.
            unitConverter.SetAsDefaultUnit(unitNames[cbDefaultUnit.SelectedIndex][0]);

            // Persists the new default to the file and to SQL straight away.
            OverwriteUnitConverter();
        }

        /// <summary>
        /// Aktualisiert alle Informationen in der ListView Size Parameters -> Units zu jeweiligen Parameter
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cbPhysicalSizes_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // An empty combobox means the sizes are being rebuilt, so there is nothing to show
            // yet.
            if (cbPhysicalSizes.Items.Count == 0)
                return;

            // Shows the selected size's units and its default unit.
            FillUpUnits();

            // Switching sizes drops any unit selection, so edit stays off until a unit is picked
            // again.
            btnEditUnit.IsEnabled = false;
        }

        /// <summary>
        /// Liest "Size Parameters" aus Datei und fügt in die ListView im Tab Measurement Unit System
        /// </summary>
        private void FillUpPhysicalSizes()
        {
            // Empties the previous rows before the field is replaced with a fresh list from the
            // converter.
            if (physicalSizeNames != null)
                physicalSizeNames.Clear();

            physicalSizeNames = unitConverter.GetPhysicalSizes();

            // One combobox item per row, in the same order, so cbPhysicalSizes.SelectedIndex
            // indexes physicalSizeNames directly.
            cbPhysicalSizes.Items.Clear();
            foreach(string[] Value in physicalSizeNames)
            {
                ComboBoxItem newItem = new ComboBoxItem();
                newItem.Content = dictionary.ExcludeTranslation(Value[1], Value[0]);
                cbPhysicalSizes.Items.Add(newItem);
                // Rows keyed "-" or "text list" are hidden but still added, so combobox indexes
                // keep matching row indexes.
                if(Value[0] == "-" || Value[0] == "text list")
                {
                    newItem.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Liest "Size Parameters" und deren Untereinheiten aus der Datei und fügt in die ListView im Tab Measurement Unit System
        /// </summary>
        private void FillUpUnits()
        {
            // Returns while the size list is empty or nothing is selected.
            if (cbPhysicalSizes.Items.Count == 0)
                return;

            if (cbPhysicalSizes.SelectedIndex == -1)
                return;

            // Empties the previous rows before the field is replaced.
            if (unitNames != null)
                unitNames.Clear();

            // Uses the key (element 0) of the selected size to fetch that size's units.
            unitNames = unitConverter.GetUnitNames(physicalSizeNames[cbPhysicalSizes.SelectedIndex][0]);

            // Both lists are cleared and refilled in unitNames order, so their indexes map
            // straight to unitNames rows.
            lvUnits.Items.Clear();
            cbDefaultUnit.Items.Clear();

            // Each unit is shown in both the list view and the default-unit combobox.
            foreach (string[] Value in unitNames)
            {
                lvUnits.Items.Add(dictionary.ExcludeTranslation(Value[1], Value[0]));
                cbDefaultUnit.Items.Add(dictionary.ExcludeTranslation(Value[1], Value[0]));

                // The default is matched by key. When no unit matches, cbDefaultUnit keeps no
                // selection, and the save-as-default button then returns early.
                if (unitConverter.GetDefaultUnit(physicalSizeNames[cbPhysicalSizes.SelectedIndex][0]) == Value[0])
                    cbDefaultUnit.SelectedIndex = cbDefaultUnit.Items.Count - 1;
            }
        }

        /// <summary>
        /// Setzt alle Untereinheiten auf Metric in allen Size Parameter
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnResetAllToMetric_Click(object sender, RoutedEventArgs e)
        {
            // Sets the metric default for every size, redraws the units of the current size, then
            // saves to the file and to SQL.
            unitConverter.SetDefaultUnits(UnitConverter.UnitSystem.Metric);
            FillUpUnits();

            OverwriteUnitConverter();
        }

        /// <summary>
        /// Setzt alle Untereinheiten auf Oilfield in allen Size Parameter
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnResetAllToOilfield_Click(object sender, RoutedEventArgs e)
        {
            // Same flow as the metric reset, using the oilfield unit system.
            this.unitConverter.SetDefaultUnits(UnitConverter.UnitSystem.Oilfield);
            FillUpUnits();

            OverwriteUnitConverter();
        }

        /// <summary>
        /// Editiert die Untereinheiten der ausgewählten Size Parameters
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void lvUnits_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // -1 happens when the list is cleared during a rebuild and is ignored, leaving the
            // edit button as it was.
            if (lvUnits.SelectedIndex >= 0)
            {
                // Looks up the unit by key, since the list view order matches unitNames.
                UnitConverter.unitType unit = unitConverter.GetUnitParameters(unitNames[lvUnits.SelectedIndex][0]);

                // Wenn read only, so disable edit button
                if (unit.readOnly) btnEditUnit.IsEnabled = false;
                else btnEditUnit.IsEnabled = true;
            }
        }

        /// <summary>
        /// Neuen Size Parameter und Untereinheiten kann man hinzufügen
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnNewSizeAndUnit_Click(object sender, RoutedEventArgs e)
        {
            // Empty unit record handed to the dialog in the mode that creates a new physical size
            // with its first unit.
            UnitConverter.unitType newUnit = new UnitConverter.unitType();

            AddUnit window = new AddUnit(this.unitConverter, dictionary, AddUnit.AddUnitMode.AddSizeAndFirstUnit, newUnit, Models.SQLData.connectionParameters, Models.SQLData.defaultDatabaseName);
            window.Owner = this;

            window.Owner = this;
            // After OK the lists are rebuilt, and the last size and the last unit in each list are
            // selected.
            if (window.ShowWindow(window, ref newUnit) == true)
            {
                RefreshUnits();
                this.cbPhysicalSizes.SelectedIndex = cbPhysicalSizes.Items.Count - 1;
                this.lvUnits.SelectedIndex = lvUnits.Items.Count - 1;
            }
        }

        /// <summary>
        /// Man kann nur Untereinheiten hinzufügen
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnAddNewUnit_Click(object sender, RoutedEventArgs e)
        {
            // Remembered because RefreshUnits always falls back to the first size.
            int myCbPhysicalSizesSelectedIndex = cbPhysicalSizes.SelectedIndex;

            // The first unit of the selected size serves as a template. Its physical size fields
            // are copied so the new unit belongs to the same size.
            UnitConverter.unitType selectedUnit = unitConverter.GetFirstUnitParameters(physicalSizeNames[cbPhysicalSizes.SelectedIndex][0]);
            UnitConverter.unitType newUnit = new UnitConverter.unitType();
            newUnit.physicalSize = selectedUnit.physicalSize;
            newUnit.physicalSizeUser = selectedUnit.physicalSizeUser;

            AddUnit window = new AddUnit(this.unitConverter, dictionary, AddUnit.AddUnitMode.AddUnit, newUnit, Models.SQLData.connectionParameters, Models.SQLData.defaultDatabaseName);
            window.Owner = this;
            // On OK, the size selection is restored and the last unit in the list is selected.
            if (window.ShowWindow(window, ref newUnit) == true)
            {
                RefreshUnits();
                this.cbPhysicalSizes.SelectedIndex = myCbPhysicalSizesSelectedIndex;

                this.lvUnits.SelectedIndex = lvUnits.Items.Count - 1;
            }
        }

        private void btnEditUnit_Click(object sender, RoutedEventArgs e)
        {
            // Both selections are remembered, because RefreshUnits resets them.
            int myCbPhysicalSizesSelectedIndex = cbPhysicalSizes.SelectedIndex;
            int myCbLvUnitsSelectedIndex = lvUnits.SelectedIndex;

            // The selected unit's parameters are passed to the dialog in edit mode and returned
            // through the ref parameter.
            UnitConverter.unitType selectedUnit = unitConverter.GetUnitParameters(unitNames[lvUnits.SelectedIndex][0]);
            AddUnit window = new AddUnit(unitConverter, dictionary, AddUnit.AddUnitMode.EditUnit, selectedUnit, Models.SQLData.connectionParameters, Models.SQLData.defaultDatabaseName);
            window.Owner = this;
            // Both outcomes rebuild the lists and restore the size selection. OK also restores the
            // unit selection. Cancel clears it, so the edit button is not re-enabled by
            // lvUnits_SelectionChanged.
            if (window.ShowWindow(window, ref selectedUnit) == true)
            {
                RefreshUnits();
                cbPhysicalSizes.SelectedIndex = myCbPhysicalSizesSelectedIndex;
                this.lvUnits.SelectedIndex = myCbLvUnitsSelectedIndex;
            }
            else 
            {
                RefreshUnits();
                cbPhysicalSizes.SelectedIndex = myCbPhysicalSizesSelectedIndex;
                this.lvUnits.SelectedIndex = -1;
            }
        }
     

        /// <summary>
        /// Nachdem wir einige Untereinheiten geaendert haben, so speichern wir als UnitConverter.txt
        /// </summary>
        private void OverwriteUnitConverter()
        {
            // Overwrite UnitConverter.txt file
            unitConverter.WriteUnitListToFile();

            // Overwrite in database
            unitConverter.UpdateTableInSQL(connectionString, mainData.SQLDatabaseName, "UnitConverter", unitConverter.unitList);
        }

        private void cbBackupReminder_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }


        // ############ TabDatabase ###################################

        /// <summary>
        /// Beim Laden Des Tabs Database 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void gdDatabaseManagement_Loaded(object sender, RoutedEventArgs e)
        {
            // Den sichtbaren Reiter ermitteln
            TabItem ti = tcMenu.SelectedItem as TabItem;

            // Loaded fires for this grid in other tabs too, so work is done only when the tab
            // tagged DatabaseManagement is visible.
            if ((string)ti.Tag == "DatabaseManagement")
            {

                // With a database, the current sizes are queried and the archive and retrieve
                // buttons are enabled.
                if (MainWindow.Instance.databaseExists)
                {
                    gdDatabaseManagement.IsEnabled = true;

                    // Stores the sizes in the fields so that later edits to the maximum can
                    // recompute the labels.
                    DB.GetDatabaseSizeinMB(DB.GetConnectionString(MainWindow.Instance.mainData), out sizeDBReserved, out sizeDBUsed);

                    // The text box holds GB, so it is multiplied by 1000 to compare with MB. For
                    // example "10" gives 10000 MB.
                    RefreshLabelDatabaseSize(sizeDBReserved, sizeDBUsed, Convert.ToDouble(tbMaxDatabaseSize.Text) * 1000);


                    btnArchivJobs.IsEnabled = true;
                    // Removing jobs is allowed for every role except client.
                    if (mainData.roleInSystem != RoleInSystem.Client.ToString())
                        btnRemoveJobs.IsEnabled = true;
                    else
                        btnRemoveJobs.IsEnabled = false;

                    btnRetrieveJobs.IsEnabled = true;
                }
                else
                {
                    // Without a database, the grid and all three job buttons are disabled.
                    gdDatabaseManagement.IsEnabled = false;

                    btnArchivJobs.IsEnabled = false;
                    btnRemoveJobs.IsEnabled = false;
                    btnRetrieveJobs.IsEnabled = false;
                }




                // The only thresholds offered are 60, 70, 80 and 90 percent.
                CbRemoveOldestJobThreshold.ItemsSource = new int[] { 60, 70, 80, 90 };

                // A threshold of 0 counts as not set and becomes 90.
                if (mainData.DeleteOldJobsThreshold == 0)
                    mainData.DeleteOldJobsThreshold = 90;

                // Selection works by value against the int array. A stored value outside the list,
                // such as 75, leaves the combobox with no selection.
                CbRemoveOldestJobThreshold.SelectedItem = mainData.DeleteOldJobsThreshold;
                CbRemoveOldestJobEnabled.IsChecked = mainData.AutoDeleteOldJobs;
                CbArchiveBeforeDeleting.IsChecked = mainData.ArchiveJobsBeforeDeleting;
            }
        }

        /// <summary>
        /// Implementiert die Verbrauchte Datenbank-Größe
        /// </summary>
        private void RefreshLabelDatabaseSize(double currentSizeReservedMB, double currentSizeUsedMB, double maxSizeMB)
        {
            // A zero maximum would divide by zero, so the labels are left unchanged.
            if (maxSizeMB != 0)
            {
                // Reserved size shown in GB with its share of the limit. For example 2500 MB
                // reserved of 10000 MB gives "2.5 GigaBytes (25.00%)".
                if (lblDatabaseSizeReserved != null) lblDatabaseSizeReserved.Content = string.Format("{0} {1}  ({2:0.00}%)",
                    currentSizeReservedMB / 1000,
                    dictionary.Translate("GigaBytes"),
                    currentSizeReservedMB / maxSizeMB * 100);

                if (lblDatabaseSizeUsed != null)
                {
                    // Used share of the limit. For example 9500 MB used of 10000 MB gives "95.0%",
                    // which is above 90 and turns the label red.
                    double percentUsed = currentSizeUsedMB / maxSizeMB * 100;
                    lblDatabaseSizeUsed.Content = string.Format("{0:0.0}%",
                        percentUsed);
                    // The red background is only ever set here, never reset, so it stays red for
                    // the life of the window.
                    if (percentUsed > 90)
                    {
                        lblDatabaseSizeUsed.Background = Brushes.Red;
                    }

                }

            }
        }

        private void btnSQLDstBrowse_Click(object sender, RoutedEventArgs e)
        {
            // WinForms folder dialog rooted at My Computer. The choice only fills the text box and
            // is saved by the database Apply button.
            System.Windows.Forms.FolderBrowserDialog saveFileDialog = new System.Windows.Forms.FolderBrowserDialog();

            saveFileDialog.Description = dictionary.Translate("SelectDefaultBackupFolder");
            saveFileDialog.RootFolder = Environment.SpecialFolder.MyComputer;
            saveFileDialog.ShowNewFolderButton = true;

            if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                tbBackupDestination.Text = saveFileDialog.SelectedPath;
            }
        }

        private void btnDatabaseManagementApply_Click(object sender, RoutedEventArgs e)
        {
            // Empty or non-numeric text keeps the previous maximum size.
            if (int.TryParse(tbMaxDatabaseSize.Text, out int maxDatabaseSize))
                mainData.SQLMaxDatabaseSize = maxDatabaseSize;
            mainData.DeleteOldJobsThreshold = (int)CbRemoveOldestJobThreshold.SelectedItem;
            mainData.AutoDeleteOldJobs = CbRemoveOldestJobEnabled.IsChecked.GetValueOrDefault();
            mainData.ArchiveJobsBeforeDeleting = CbArchiveBeforeDeleting.IsChecked.GetValueOrDefault();
            mainData.SQLBackupFolder = tbBackupDestination.Text;

            SaveLoadMainData saveLoadMainData = new SaveLoadMainData();
            // Writes MainWindow.Instance.mainData to the DMS config file, so these settings
            // persist without pressing OK.
            saveLoadMainData.Save(Path.Combine(mainDirectory, Globals.configFolder, Globals.dmsConfigFileName), MainWindow.Instance.mainData);
        }

        private void tbMaxDatabaseSize_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            TextBox tb = sender as TextBox;

            // Backspace erlauben
            if (e.Key == System.Windows.Input.Key.Back) return;

            // Entferne erlauben
            if (e.Key == System.Windows.Input.Key.Delete) return;
            if (e.Key == System.Windows.Input.Key.Left) return;
            if (e.Key == System.Windows.Input.Key.Right) return;

            // At five characters every further key is blocked. For example "99999" cannot grow.
            if (tb.Text.Length >= 5)
                e.Handled = true;

            // Only the top-row digit keys and the number pad digits pass. Every other key is
            // marked handled and dropped.
            if ((e.Key >= System.Windows.Input.Key.D0 && // Only Numbers
                e.Key <= System.Windows.Input.Key.D9) ||
                (e.Key >= System.Windows.Input.Key.NumPad0 &&
                e.Key <= System.Windows.Input.Key.NumPad9))
            {

            }
            else
            {
                e.Handled = true;
            }
        }

        private void tbMaxDatabaseSize_TextChanged(object sender, TextChangedEventArgs e)
        {
            // An empty box is left alone while the user is typing.
            if (tbMaxDatabaseSize.Text == "") return;

            try
            {
                double maxSize = Convert.ToDouble(tbMaxDatabaseSize.Text);

                // Values below 1 are raised to 1. Writing "1" into the box raises this handler
                // again, and that pass then refreshes the labels.
                if (maxSize < 1)
                {
                    maxSize = 1;
                    tbMaxDatabaseSize.Text = "1";
                }

                // Recomputes the percentages from the stored MB sizes and the new limit in GB
                // times 1000.
                RefreshLabelDatabaseSize(sizeDBReserved, sizeDBUsed, maxSize * 1000);
            }
            catch
            {

            }
        }

        /// <summary>
        /// Archiviert Jobs aus der Datenbank
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnArchivJobs_Click(object sender, RoutedEventArgs e)
        {
            // Archive mode first asks for a destination folder, then opens the database manager.
            GoToDatabaseManager(this, ReadDatabases.DatabaseManagementMode.Archive);
        }

        /// <summary>
        /// Importiert Druckverlaufjobs von der Datenbank
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnRetrieveJobs_Click(object sender, RoutedEventArgs e)
        {
            // Retrieve mode first asks for the folder to read archives from.
            GoToDatabaseManager(this, ReadDatabases.DatabaseManagementMode.Retrieve);
        }

        private void btnRemoveJobs_Click(object sender, RoutedEventArgs e)
        {
            // Remove mode opens the database manager directly, with no folder prompt.
            GoToDatabaseManager(this, ReadDatabases.DatabaseManagementMode.Remove);
        }

        private void btnDatabaseManagement_Click(object sender, RoutedEventArgs e)
        {
            // Same flow as the archive button.
            GoToDatabaseManager(this, ReadDatabases.DatabaseManagementMode.Archive);
        }

        /// <summary>
        /// This function goes to the forms which manage the database
        /// </summary>
        /// <param name="owner"></param>
        /// <param name="mode"></param>
        public void GoToDatabaseManager(Window owner, ReadDatabases.DatabaseManagementMode mode)
        {
            ChooseFolder window = null;
            // First we choose the archive folder
            string selectedPath = "";
            // Archive and Retrieve open a folder chooser that starts at the stored backup folder.
            // Cancel ends the whole operation.
            if (mode == ReadDatabases.DatabaseManagementMode.Archive)
            {
                window = new ChooseFolder(MainWindow.Instance.mainData.SQLBackupFolder, dictionary.Translate("SelectFolder"), dictionary.Translate("ArchiveFilesDestinationFolder"), dictionary);
                window.Owner = this;
                if (window.ShowWindow(ref selectedPath))
                {
                    // The chosen folder becomes the backup folder in memory. It is only persisted
                    // when mainData is saved later.
                    MainWindow.Instance.mainData.SQLBackupFolder = selectedPath;
                }
                else
                    return;
            }
            else if (mode == ReadDatabases.DatabaseManagementMode.Retrieve)
            {
                window = new ChooseFolder(MainWindow.Instance.mainData.SQLBackupFolder, dictionary.Translate("SelectFolder"), dictionary.Translate("ArchiveFilesSourceFolder"), dictionary);
                window.Owner = this;
                if (window.ShowWindow(ref selectedPath))
                {
                    MainWindow.Instance.mainData.SQLBackupFolder = selectedPath;
                }
                else
                    return;
            }

            // Passed to the manager empty.
            List<DatabaseType> databaseList = new List<DatabaseType>();

            // List with all IP's
            List<ServerIpAndPortType> ipList = new List<ServerIpAndPortType>();
            lock (ipList)
            {
                // Builds one entry per known server IP. Each entry's port field is filled with
                // SQLServerName.
                foreach (string ip in MainWindow.Instance.serverIPList)
                    ipList.Add(new ServerIpAndPortType() { ip = ip, port = MainWindow.Instance.mainData.SQLServerName });
            }



            // For archive and retrieve, the backup folder and selectedPath hold the same folder at
            // this point. For remove, selectedPath stays as initialised.
            DatabaseManager databaseManager = new DatabaseManager(owner,
                databaseList,
                ipList,
                MainWindow.Instance.mainData,
                dictionary,
                mode,
                MainWindow.Instance.mainData.SQLBackupFolder,
                selectedPath, MainWindow.Instance.actualJobIdentifier);
            // The result of ManageDatabase does not change what happens next.
            if (databaseManager.ManageDatabase())
            {
            }

            // Only when this window is the owner are the database sizes queried again and the
            // labels refreshed. Other owners get no label update.
            if (owner == this)
            {
                // Aktualisiert sizeDB
                DB.GetDatabaseSizeinMB(DB.GetConnectionString(MainWindow.Instance.mainData), out sizeDBReserved, out sizeDBUsed);
                RefreshLabelDatabaseSize(sizeDBReserved, sizeDBUsed, Convert.ToDouble(tbMaxDatabaseSize.Text) * 1000);
            }





        }

        /// <summary>
        /// Öffnet das Fenster zum Zusammenführen von Jobs
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnMergeJobs_Click(object sender, RoutedEventArgs e)
        {
            // Opens the merge window modally without setting an owner.
            MergeJobs window = new MergeJobs(mainData, dictionary);

            window.ShowDialog();
        }

        #region DmsCloud


        /// <summary>
        /// Läddt den Daten im Reiter Cloud
        /// </summary>
        private void LoadTabDMSCloud()
        {

            // The license is checked only when the license file exists. Otherwise licStatus stays
            // as newly constructed.
            string licFilepath = Globals.GetLicenseFilepath(mainData);

            Checker.Statuses licStatus = new Checker.Statuses();
            if (File.Exists(licFilepath))
                Checker.Access(mainData, licFilepath, Checker.Options.PublicServerEnabledFeature, ref licStatus);

            string foundInstalledVersion = "";
            // Looks up the installed cloud service by its program name. If it is found but the
            // license is invalid, the version is shown with a translated note.
            if (ReadInstalledProgramInfo.ReadVersion("Dms Cloud Service x64", ref foundInstalledVersion))
            {
                if (!licStatus.valid)
                    lblCloudServiceVersion.Content = foundInstalledVersion + ". " + dictionary.Translate("Invalid license");
                else
                    lblCloudServiceVersion.Content = foundInstalledVersion;
            }
            else lblCloudServiceVersion.Content = "not installed";

            // If no version was found or the license is not valid, the tab is disabled and the
            // checkboxes are cleared for display. The Apply button is disabled too, so nothing is
            // written.
            if (string.IsNullOrEmpty(foundInstalledVersion)
                || !licStatus.valid)
            {
                GdCloud.IsEnabled = false;
                btnTabCloudApply.IsEnabled = false;
                CbCloudActivate.IsChecked = false;
                CbCloudAutoExporting.IsChecked = false;
                CbCloudAutoExportingOfflineJobs.IsChecked = false;
            }
            else
            {
                GdCloud.IsEnabled = true;
                btnTabCloudApply.IsEnabled = true;
                // Read DmsCloud Settings

                string cloudSettingsPath = Path.Combine(mainDirectory, Globals.configFolder, Globals.dmsCloudSettings);
                // A missing or unreadable file ends up as a new LDData with a new
                // DMSCloudSettings, so the property reads below have an object to work on.
                if (File.Exists(cloudSettingsPath)) cloudSettings = Serialization.DeserializeObject<LDData>(cloudSettingsPath);
                if (cloudSettings == null) cloudSettings = new LDData();
                if (cloudSettings.dmsCloudSettings == null) cloudSettings.dmsCloudSettings = new DMSCloudSettings();

                CbCloudActivate.IsChecked = cloudSettings.dmsCloudSettings.PublicServerEnabled;
                CbCloudAutoExporting.IsChecked = cloudSettings.dmsCloudSettings.PublicServerAutoExport;
                CbCloudAutoExportingOfflineJobs.IsChecked = cloudSettings.dmsCloudSettings.PublicServerAutoExportOfflineJobs;
                // The day choices come from DMSCloudSettings.LAST_DAYS. A stored value that is not
                // in that list leaves the combobox unselected.
                cbCloudMaxDays.ItemsSource = DMSCloudSettings.LAST_DAYS;
                cbCloudMaxDays.SelectedItem = cloudSettings.dmsCloudSettings.PublicServerExportOfflineJobsMaxDays;


                // Queries the cloud database size on a thread pool task. .Result blocks that
                // worker, not the UI thread.
                Task dbsize = new Task(() =>
                {
                    CloudExport cloudExport = new CloudExport(new DorveRix(Constants.PUBLIC_CLOUD_BASE_ADDRESS));

                    var dbInfo = cloudExport.GetDatabaseInfo().Result;
                    // When no info comes back, the used-space label is left unchanged.
                    if (dbInfo != null)
                    {
                        // Controls can only be changed on the UI thread, so the update is posted
                        // with BeginInvoke.
                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            // Percentage of the cloud limit in use. Above 90 the label turns red.
                            double percentageValue = dbInfo.SizeGb / dbInfo.LimitGb * 100;
                            lblCloudDBUsedSpace.Content = string.Format("{0:0.0}%", percentageValue);
                            if (percentageValue > 90)
                            {
                                lblCloudDBUsedSpace.Background = Brushes.Red;
                            }
                        }));
                    }
                });
                dbsize.Start();
            }

        }


        /// <summary>
        /// Speichert die Daten von dem Tab DMS Cloud
        /// </summary>
        private void TabDMSCloudApply()
        {
            // GdCloud is enabled only after LoadTabDMSCloud has created cloudSettings, so this
            // check also avoids a null object.
            if (GdCloud.IsEnabled)
            {
                string cloudSettingsPath = System.IO.Path.Combine(mainDirectory, Globals.configFolder, Globals.dmsCloudSettings);
                // The checkbox values are cast from nullable bool. The chosen day count is then
                // serialized with the rest of the settings.
                cloudSettings.dmsCloudSettings.PublicServerEnabled = (bool)CbCloudActivate.IsChecked;
                cloudSettings.dmsCloudSettings.PublicServerAutoExport = (bool)CbCloudAutoExporting.IsChecked;
                cloudSettings.dmsCloudSettings.PublicServerAutoExportOfflineJobs = (bool)CbCloudAutoExportingOfflineJobs.IsChecked;
                cloudSettings.dmsCloudSettings.PublicServerExportOfflineJobsMaxDays = (int)cbCloudMaxDays.SelectedItem;
                Serialization.SerializeObject(cloudSettingsPath, cloudSettings);
            }
        }


        /// <summary>
        /// Save the DMS cloud setting
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnTabCloudApply_Click(object sender, RoutedEventArgs e)
        {
            TabDMSCloudApply();
        }



        #endregion

        private void LanguageApply()
        {
            // Stores the chosen language in mainData in memory (OK persists it) and switches the
            // main window's language.
            LangType selectedItem = (LangType)cbLanguages.SelectedItem;
            MainWindow.Instance.mainData.language = selectedItem.shortCut;
            MainWindow.Instance.SetLanguage(selectedItem.shortCut);

            // The main window rebuilds its button list, so the button captions use the new
            // language.
            MainWindow.Instance.CheckOrCreateButtonList();

            // Reloads every tab so translated texts appear. Unsaved edits in those tabs are
            // replaced by the stored values.
            LoadAll();
        }

        private void btnTabLanguageApply_Click(object sender, RoutedEventArgs e)
        {
            LanguageApply();
        }

        #region Tab Main View

        /// <summary>
        /// Ladet die Daten im Reiter Main View
        /// </summary>
        private void LoadTabMainView()
        {
            // The stored values are used directly as combobox indexes.
            this.cbButtonsSize.SelectedIndex = ldData.dmsSettings.ButtonSize;
            this.cbButtonsAlignment.SelectedIndex = ldData.dmsSettings.ButtonsAlignment;
            this.cbWindowFrameStyle.SelectedIndex = ldData.WindowFrameStyle;
            this.cbColorTheme.SelectedIndex = ldData.colorTheme;

            // Cleared because LoadAll runs again after a language change.
            lvPrograms.Items.Clear();

            // One visibility row per button settings entry, all sharing the limited-access flag.
            foreach(DMSButtonsSettings settings in ldData.dmsSettings.ButtonsSettings)
            {
                lvPrograms.Items.Add(new ucButtonVisibilityField(settings, limitedAccess, dictionary));
            }
        }

        /// <summary>
        /// Setzt alle Anzeigen in der Liste "Show Programms in Startmenu" auf Visible über
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnShowProgramsSelectAll_Click(object sender, RoutedEventArgs e)
        {
            // Only the rows change here. Nothing reaches ldData until Apply.
            foreach(ucButtonVisibilityField item in lvPrograms.Items)
            {
                item.Visible = true;
            }
        }

        /// <summary>
        /// Setzt alle Anzeigen in der Liste "Show Programms in Startmenu" auf nicht sichtbar
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnShowProgramsDeselectAll_Click(object sender, RoutedEventArgs e)
        {
            // Only the rows change here. Nothing reaches ldData until Apply.
            foreach (ucButtonVisibilityField item in lvPrograms.Items)
            {
                item.Visible = false;
            }
        }

        /// <summary>
        /// Setzt alle Elementen im Reiter Main View zurück auf default
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnMainViewDefault_Click(object sender, RoutedEventArgs e)
        {
            // Setze alle Items in der Liste "Show Programms in Startmenu" auf Visible über
            cbButtonsSize.SelectedIndex = 2;
            // Resets size, alignment, theme and visibility in the controls only. Window frame
            // style is not touched, and nothing is saved until Apply.
            cbButtonsAlignment.SelectedIndex = 0;
            cbColorTheme.SelectedIndex = 0;

            foreach(ucButtonVisibilityField item in lvPrograms.Items)
            {
                item.Visible=true;
            }
        }

        /// <summary>
        /// Bestätigt und speichert:
        /// Show Programs in Startmenu
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnMainViewApply_Click(object sender, RoutedEventArgs e)
        {
            tabMainViewApply();
        }

        private void tabMainViewApply()
        {
            // Copies the combobox indexes back into ldData in memory.
            this.ldData.dmsSettings.ButtonSize = cbButtonsSize.SelectedIndex;
            this.ldData.dmsSettings.ButtonsAlignment = cbButtonsAlignment.SelectedIndex;
            this.ldData.WindowFrameStyle = cbWindowFrameStyle.SelectedIndex;
            this.ldData.colorTheme = cbColorTheme.SelectedIndex;

            foreach(ucButtonVisibilityField list in lvPrograms.Items)
            {
                // Matches rows to settings by name. A row with no matching entry is skipped.
                int positionInList = ldData.dmsSettings.ButtonsSettings.FindIndex(x => x.Name == list.Name);
                if (positionInList != -1) ldData.dmsSettings.ButtonsSettings[positionInList].Visible = list.Visible;
            }

            // The main window then restyles, rebuilds and saves its window parameters, so the
            // changes show immediately.
            MainWindow.Instance.ChangeWindowStyle();
            MainWindow.Instance.PrepareWindow();

            MainWindow.Instance.SetBackgroundStyle();

            MainWindow.Instance.SaveWindowParameters();
        }

        /// <summary>
        /// Setzt alle eingegebenen Daten im Tab Main View als default
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSaveAsDefault_Click(object sender, RoutedEventArgs e)
        {
            // Applies the tab first, so ldData holds the shown values before it is written to the
            // DMS settings file.
            tabMainViewApply();

            String path = Path.Combine(mainDirectory, Globals.configFolder, Globals.dmsSettingsFileName);
            Serialization.SerializeObject(path, ldData);
        }
        #endregion

        #region Export Data Format

        /// <summary>
        /// <para>Ladet die Daten für das Tab Export Data Format</para>
        /// </summary>
        private void LoadTabExportDataFormat()
        {
            // Builds a new options object from mainData each time, so the tab shows the stored
            // values.
            exportOption = new DataExportOptionsType(mainData);

            // DateTimeFormat1
            cbDateTimeFormat1.Items.Clear();
            // Each combobox gets the translated option names. The stored values are indexes into
            // these lists.
            foreach (string entry in exportOption.dateTimeFormats)
                cbDateTimeFormat1.Items.Add(dictionary.Translate(entry));
            cbDateTimeFormat1.SelectedIndex = exportOption.DateTimeFormat1;


            // DataSeparator1
            cbDataSeparator1.Items.Clear();
            foreach (string entry in exportOption.separators)
                cbDataSeparator1.Items.Add(dictionary.Translate(entry));
            cbDataSeparator1.SelectedIndex = exportOption.DataSeparator1;

            // DecimalSeparator1
            cbDecimalSeparator1.Items.Clear();
            foreach (string entry in exportOption.decimalSeparators)
                cbDecimalSeparator1.Items.Add(dictionary.Translate(entry));
            cbDecimalSeparator1.SelectedIndex = exportOption.DecimalSeparator1;

            // Number of digits
            cbNrOfDigits1.SelectedIndex = exportOption.Digits1 - 2;


            // DateTimeFormat2
            cbDateTimeFormat2.Items.Clear();
            foreach (string entry in exportOption.dateTimeFormats)
                cbDateTimeFormat2.Items.Add(dictionary.Translate(entry));
            cbDateTimeFormat2.SelectedIndex = exportOption.DateTimeFormat2;

            // DataTimeSeparator2
            cbDateTimeSeparator2.Items.Clear();
            // The date-time separator uses the same separator list as the data separators.
            foreach (string entry in exportOption.separators) 
                cbDateTimeSeparator2.Items.Add(dictionary.Translate(entry));
            cbDateTimeSeparator2.SelectedIndex = exportOption.DateTimeSeparator2;

            // DataSeparator2
            cbDataSeparator2.Items.Clear();
            foreach (string entry in exportOption.separators)
                cbDataSeparator2.Items.Add(dictionary.Translate(entry));
            cbDataSeparator2.SelectedIndex = exportOption.DataSeparator2;

            // DecimalSeparator2
            cbDecimalSeparator2.Items.Clear();
            foreach (string entry in exportOption.decimalSeparators)
                cbDecimalSeparator2.Items.Add(dictionary.Translate(entry));
            cbDecimalSeparator2.SelectedIndex = exportOption.DecimalSeparator2;

            // Number of digits
            cbNrOfDigits2.SelectedIndex = exportOption.Digits2 - 2;
        }

        /// <summary>
        /// <para>Setzt alle eingegebenen Daten im Tab Export Data Format als default</para>
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnTabExportOptionsDefault_Click(object sender, RoutedEventArgs e)
        {
            if (exportOption != null)
            {
                // SetDefaultValues changes the options object. The comboboxes are then set from
                // it, and nothing is saved until Apply.
                exportOption.SetDefaultValues();

                // DateTimeFormat1
                cbDateTimeFormat1.SelectedIndex = exportOption.DateTimeFormat1;

                // DataSeparator1
                cbDataSeparator1.SelectedIndex = exportOption.DataSeparator1;

                // DecimalSeparator1
                cbDecimalSeparator1.SelectedIndex = exportOption.DecimalSeparator1;

                // Number of digits
                cbNrOfDigits1.SelectedIndex = exportOption.Digits1 - 2;


                // DateTimeFormat2
                cbDateTimeFormat2.SelectedIndex = exportOption.DateTimeFormat2;

                // DateTimeSeparator2
                cbDateTimeSeparator2.SelectedIndex = exportOption.DateTimeSeparator2;

                // DataSeparator2
                cbDataSeparator2.SelectedIndex = exportOption.DataSeparator2;

                // DecimalSeparator2
                cbDecimalSeparator2.SelectedIndex = exportOption.DecimalSeparator2;

                // Number of digits
                cbNrOfDigits2.SelectedIndex = exportOption.Digits2 - 2;

                // Set on the options object only. No control shows this value.
                exportOption.Digits3 = 3;
            }
        }

        /// <summary>
        /// <para>Setzt alle eingegebenen Daten im Tab Export Data Format als aktuelle Einstellung</para>
        /// </summary>
        private void tabExportDataFormatApply()
        {
            if (exportOption != null)
            {
                // Copies every combobox index into the options object.
                exportOption.DateTimeFormat1 = cbDateTimeFormat1.SelectedIndex;
                exportOption.DateTimeSeparator1 = cbDataSeparator1.SelectedIndex;
                exportOption.DataSeparator1 = cbDataSeparator1.SelectedIndex;
                exportOption.DecimalSeparator1 = cbDecimalSeparator1.SelectedIndex;
                // Turns the index back into a digit count. For example index 2 gives 4 digits.
                exportOption.Digits1 = cbNrOfDigits1.SelectedIndex + 2;

                exportOption.DateTimeFormat2 = cbDateTimeFormat2.SelectedIndex;
                exportOption.DateTimeSeparator2 = cbDateTimeSeparator2.SelectedIndex;
                exportOption.DataSeparator2 = cbDataSeparator2.SelectedIndex;
                exportOption.DecimalSeparator2 = cbDecimalSeparator2.SelectedIndex;
                exportOption.Digits2 = cbNrOfDigits2.SelectedIndex + 2;

                // Persists the options. This runs both from the tab's Apply button and from OK.
                exportOption.SaveSettings();
            }
        }

        /// <summary>
        /// <para>Setzt alle eingegebenen Daten im Tab Export Data Format als aktuelle Einstellung</para>
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnTabExportOptionsApply_Click(object sender, RoutedEventArgs e)
        {
            tabExportDataFormatApply();
        }

        #endregion







        #region Licenses
        /// <summary>
        /// Läddt den Daten im Reiter Licenses
        /// </summary>
        public void LoadLicenseData()
        {
            // Shows the stored license ID and then starts a full refresh, including a download
            // attempt.
            string licIdPath = Globals.GetLicenseIdFilepath(mainData);
            tbLicenseID.Text = DMSL.LicenseLibrary.ReadLicenseIdFromFile(licIdPath);

            int day = Globals.ReadLicenseWarningDays(mainData);
            RefreshLicenseData();
        }


        private bool CheckIfOlmAvailable(string urlLicFiles)
        {
            // Sends a form POST with placeholder values to the license URL. The result is true
            // only when the server answers 404 Not Found. Any other status, or an exception such
            // as no connection, gives false.
            bool isOlmAvailable = false;
            using (var client = new HttpClient())
            {
                try
                {
                    var values = new Dictionary<string, string>
                    {
                       { "license_id", "X" },
                       { "hardware_code", "X" }
                    };

                    var content = new FormUrlEncodedContent(values);
                    // .Result blocks the calling thread. The caller is the background license
                    // task.
                    var response = client.PostAsync(urlLicFiles, content).Result;

                    if (response.StatusCode != System.Net.HttpStatusCode.NotFound)
                    {
                        isOlmAvailable = true;
                    }
                }
                catch
                {
                    isOlmAvailable = true;
                }
            }

            return !isOlmAvailable;
        }

        /// <summary>
        /// Lädt alle Daten in dem Reiter Licenses
        /// </summary>
        public void RefreshLicenseData(bool downloadFile = true)
        {
            // Clears the list, shows the progress bar and disables Apply while the background task
            // runs.
            lvLicenses.Items.Clear();
            pbLicenseProgressBar.Visibility = Visibility.Visible;
            btnLicensesApply.IsEnabled = false;

            // The main window's license status is reset. It is set again below only if a status
            // for the DataSource module is found.
            MainWindow.Instance.licStatus = new Checker.Statuses();
           
            Task thr = new Task(() =>
            {
                string licIdPath = Globals.GetLicenseIdFilepath(mainData);
                string licenseId = DMSL.LicenseLibrary.ReadLicenseIdFromFile(licIdPath);
                int licenseWarningDays = 0;
                string companyInfo = "-";
                string licenseInfo = "-";

                // Without a license ID, no download or parsing happens, and company and license
                // info stay "-".
                if (!string.IsNullOrWhiteSpace(licenseId))
                {
                    string calculatedHardwareCode = string.Empty;
                    DMSL.LicenseLibrary.Statuses status = default(DMSL.LicenseLibrary.Statuses);
                    // A hardware code is needed to build the license object. If generating it
                    // fails, the download and parsing are skipped.
                    if (DMSL.LicenseLibrary.GenerateHardwareCode(out calculatedHardwareCode, out status))
                    {
                        string licenseFilePath = Globals.GetLicenseFilepath(mainData);
                        DMSL.LicenseLibrary license = new DMSL.LicenseLibrary(licenseId, calculatedHardwareCode, licenseFilePath);
                        // When the download fails: if the internet is reachable and
                        // CheckIfOlmAvailable returns false, the license URL is opened with the
                        // shell and a message is shown. Without internet, a download error is
                        // shown instead.
                        if (downloadFile)
                        {
                            if (!license.DownloadLicenseFile(out status, Globals.VersionNumberOLMFormat))
                            {
                                if (InternetConnection.IsAvaillable())
                                {
                                    if (!CheckIfOlmAvailable(license.urlLicFiles))
                                    {
                                        System.Diagnostics.Process.Start(license.urlLicFiles);
                                        MessageBox.Show(dictionary.Translate("CannotConnectTo") + " " + license.urlLicFiles);
                                    }
                                }
                                else
                                {
                                    MessageBox.Show(dictionary.Translate("DownloadLicenseFile") + ": " + dictionary.Translate("Error"), dictionary.Translate("Error"));
                                }
                            }
                        }

                        // The local license file is parsed and validated whether or not a download
                        // took place or succeeded.
                        license.ParseAndValidateLicenseFile(Globals.VersionReleaseDate, out status, false);

                        if (license != null && license.ValidatedLicenseFile != null)
                        {
                            // Company name and description are shown only when the file contains
                            // an entry for this license ID.
                            var validatedLicense = license.ValidatedLicenseFile.GetLicenseById(licenseId);
                            if (validatedLicense != null)
                            {
                                companyInfo = license.ValidatedLicenseFile.Client.CompanyName;
                                licenseInfo = validatedLicense.Description;
                            }
                        }
                    }
                }

                licenseWarningDays = Globals.ReadLicenseWarningDays(mainData);

                List<Checker.Statuses> statuses = null;
                // Fills the statuses list from the main window's license path. That list drives
                // the rows built below.
                Checker.Access(mainData, MainWindow.Instance.licensePath, ref statuses);
                // Invoke waits until the UI thread has updated the progress bar.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    pbLicenseProgressBar.Value = 2;
                }));

                Thread.Sleep(100);
                this.Dispatcher.Invoke(new Action(() =>
                {
                    // One license row per status. The DataSource module's status is also published
                    // to the main window.
                    foreach (Checker.Statuses licenseStatus in statuses)
                    {
                        ucLicenseField licenseField = new ucLicenseField();
                        licenseField.ShowInfo(licenseStatus, licenseWarningDays);
                        lvLicenses.Items.Add(licenseField);

                        if (licenseStatus.moduleName == Checker.Options.DataSource.ToString())
                            MainWindow.Instance.licStatus = licenseStatus;
                    }

                    // The "no valid licenses" label shows only when no rows were added.
                    if (lvLicenses.Items.Count > 0)
                        lblNoValidLicenses.Visibility = Visibility.Collapsed;
                    else
                        lblNoValidLicenses.Visibility = Visibility.Visible;

                    lblCompany.Content = companyInfo;
                    lblLicenseInfo.Content = licenseInfo;
                }));

                // Re-enables Apply and hides the progress bar, resetting its value for the next
                // run.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    btnLicensesApply.IsEnabled = true;
                    pbLicenseProgressBar.Visibility = Visibility.Collapsed;
                    pbLicenseProgressBar.Value = 1;
                }));

            });
            thr.Start();
        }


        /// <summary>
        /// Erstellt einen ID.txt File, mit dem die eindeutige Hardware Code für diesen Rechner angezeigt wird
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnHardwareCode_Click(object sender, RoutedEventArgs e)
        {
            // Creates a two-line text file with the license ID (or "-" when empty) and this
            // machine's hardware code. For example "LID: -" followed by "CID: " and the code.
            string calculatedHardwareCode = "";
            DMSL.LicenseLibrary.GenerateHardwareCode(out calculatedHardwareCode, out DMSL.LicenseLibrary.Statuses status);

            System.Windows.Forms.SaveFileDialog saveFileDialog = new System.Windows.Forms.SaveFileDialog();
            saveFileDialog.FileName = "DMS CID.txt";
            saveFileDialog.DefaultExt = ".txt";
            saveFileDialog.Filter = "Text files (.txt)|*.txt";

            if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string content = "";
                content = "LID: ";
                if (!string.IsNullOrWhiteSpace(tbLicenseID.Text))
                    content += tbLicenseID.Text;
                else
                    content += "-";

                content += Environment.NewLine;
                content += "CID: " + calculatedHardwareCode;

                File.WriteAllText(saveFileDialog.FileName, content);
            }
        }


        /// <summary>
        /// Speichert der Lizenzedatei
        /// </summary>
        private void btnExportLicenseFile_Click(object sender, RoutedEventArgs e)
        {
            // Copies the current license file to the chosen path, overwriting any existing file
            // there. If no license file exists, an error is shown.
            string licenseFilePath = Globals.GetLicenseFilepath(mainData);
            if (System.IO.File.Exists(licenseFilePath))
            {
                
                System.Windows.Forms.SaveFileDialog saveFileDialog = new System.Windows.Forms.SaveFileDialog();
                saveFileDialog.FileName = "DMS license.json";
                saveFileDialog.DefaultExt = ".json";
                saveFileDialog.Filter = "License files (.json)|*.json";

                if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    System.IO.File.Copy(licenseFilePath, saveFileDialog.FileName, true);
                }
            }
            else
            {
                MessageBox.Show(dictionary.Translate("FileNotFound") + "!",
                    dictionary.Translate("Error"));
            }
        }

        /// <summary>
        /// Importiert der Lizenzdatei
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnImportLicenseFile_Click(object sender, RoutedEventArgs e)
        {
            // The chosen file replaces the local license file.
            System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();
            openFileDialog.DefaultExt = ".json";
            openFileDialog.Filter = "License files (.json)|*.json"; 

            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string licenseFilePath = Globals.GetLicenseFilepath(mainData);
                System.IO.File.Copy(openFileDialog.FileName, licenseFilePath, true);

                string licenseIDPath = Globals.GetLicenseIdFilepath(mainData);
                string calculatedHardwareCode = "";
                DMSL.LicenseLibrary.GenerateHardwareCode(out calculatedHardwareCode, out DMSL.LicenseLibrary.Statuses statusCode);


                // The file is parsed with an empty license ID, because the ID is taken from the
                // file itself.
                var license = new DMSL.LicenseLibrary("", calculatedHardwareCode, licenseFilePath);

                if (license.ParseAndValidateLicenseFile(Globals.VersionReleaseDate, out DMSL.LicenseLibrary.Statuses status, false))
                {
                    if(license.ValidatedLicenseFile != null)
                    {
                        // The first license whose hardware code equals this machine's code
                        // supplies the ID. That ID is shown in the text box and written to the ID
                        // file.
                        foreach(var lic in license.ValidatedLicenseFile.Licenses)
                        {
                            if(lic.HardwareCode == calculatedHardwareCode)
                            {
                                tbLicenseID.Text = lic.LicenseId;
                                File.WriteAllText(licenseIDPath, tbLicenseID.Text);
                                break;
                            }
                        }
                    }
                }

                // Refreshes without downloading, so the imported file is not replaced by a
                // download.
                RefreshLicenseData(false);
            }
        }

        /// <summary>
        /// Apply Licenseid.txt and LicenseFilename.xml
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnLicensesApply_Click(object sender, RoutedEventArgs e)
        {
            // Saves the typed ID to the ID file and then starts a refresh that downloads the
            // license for it.
            string pathToLicenseFile = Globals.GetLicenseIdFilepath(mainData);
            File.WriteAllText(pathToLicenseFile, tbLicenseID.Text);

            RefreshLicenseData();
        }
        #endregion

        #region Tab General

        private void LoadTabGeneral()
        {

            // Maps the work mode to a combobox index: unit is 1, location is 2, anything else is 0
            // (job).
            if (ldData.WorkMode == Constants.JOBTYPE_UNIT)
                cbDMSWorkmode.SelectedIndex = 1;
            else if (ldData.WorkMode == Constants.JOBTYPE_LOCATION)
                cbDMSWorkmode.SelectedIndex = 2;
            else cbDMSWorkmode.SelectedIndex = 0;

            this.tbWaitingForMACTimeout.Text = ldData.WaitingForMACTimeout.ToString();

            // A missing prefix becomes "Job".
            if (ldData.defaultJobNamePrefix == null) ldData.defaultJobNamePrefix = "Job";
            this.tbDefaultName.Text = ldData.defaultJobNamePrefix;
            // The checkbox shows the inverse of the hide flag.
            this.CbJobNameAddDataAndTime.IsChecked = !ldData.hideDateTimeInJobName;

            // rbPositionFixed
            this.rbPositionFixed.IsChecked = ldData.FixedPosition;
            // Shows coordinates with a dot as decimal mark even in cultures that use a comma. For
            // example 48,1 becomes 48.1.
            this.tbPositionFixedLatitude.Text = ldData.FixedPositionLatitude.ToString().Replace(",", ".");
            this.tbPositionFixedLongitude.Text = ldData.FixedPositionLongitude.ToString().Replace(",", ".");


            // dmh Settings
            string filename = Path.Combine(mainDirectory, Globals.configFolder, Globals.dmhSettings);
            // Loaded the same way as the cloud settings. A missing file or missing section gives
            // new empty objects.
            if (File.Exists(filename)) dmhSettings = Serialization.DeserializeObject<LDData>(filename);
            if (dmhSettings == null) dmhSettings = new LDData();
            if (dmhSettings.dmhSettings == null) dmhSettings.dmhSettings = new DMHSettings();

            // The checkbox shows the inverse of DisableTotalsResetByStart.
            this.CbResetTotalsByStart.IsChecked = !dmhSettings.dmhSettings.DisableTotalsResetByStart;


            // LightningChart render options
            if (cbChartRenderOption.Items.Count == 0)
            {
                // The render device names are added only once, because LoadAll may run again.
                foreach (RendererDeviceType item in Enum.GetValues(typeof(RendererDeviceType)))
                {
                    cbChartRenderOption.Items.Add(item);
                }
            }

            // The stored index is taken as a position in RendererDeviceType's value order.
            cbChartRenderOption.SelectedIndex = mainData.ChartRenderOption;
        }




        private void cbDMSWorkmode_DropDownClosed(object sender, EventArgs e)
        {
            // Each time the dropdown closes, the default name is overwritten with the chosen
            // mode's text.
            if(cbDMSWorkmode.SelectedIndex == 1)
                tbDefaultName.Text = "Unit name";
            else if (cbDMSWorkmode.SelectedIndex == 2)
                tbDefaultName.Text = "Location name";
            else
                tbDefaultName.Text = "Job";
        }

        private void btnPasswordApply_Click(object sender, RoutedEventArgs e)
        {
            
            // Builds two candidates from a fixed prefix followed by the current month and day, in
            // both orders and without zero-padding. A match enables the General grid. Nothing here
            // disables it again.
            string fordwardedPrimePassword = "prime" + DateTime.Now.Month.ToString() + DateTime.Now.Day.ToString();
            string backwardsPrimePassword = "prime" + DateTime.Now.Day.ToString() + DateTime.Now.Month.ToString();
    
            if (pbPassword.Password == fordwardedPrimePassword || pbPassword.Password == backwardsPrimePassword)
                GdGeneral.IsEnabled = true;
        }

        /// <summary>
        /// Kopiert Werte von System position zu fixed position
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCopyPosition_Click(object sender, RoutedEventArgs e)
        {
            // Copies the text exactly as shown, which may be "-" when no fix is known.
            // TabGeneralCheckData checks it on apply.
            tbPositionFixedLatitude.Text = tbPositionSystemLatitude.Text; 
            tbPositionFixedLongitude.Text = tbPositionSystemLongitude.Text;
        }

        private void btnTabGeneralSaveAsDefault_Click(object sender, RoutedEventArgs e)
        {
            TabGeneralSaveAsDefault();
        }

        private void btnTabGeneralDefault_Click(object sender, RoutedEventArgs e)
        {
            // Resets the controls only. Nothing is saved.
            cbDMSWorkmode.SelectedIndex = 0;
            tbDefaultName.Text = "Job";
            CbJobNameAddDataAndTime.IsChecked = true;
        }

        private void btnTabGeneralApply_Click(object sender, RoutedEventArgs e)
        {
            // Applies the tab and writes ldData to the DMS settings file. TabGeneralSaveAsDefault
            // runs the apply step once more before saving.
            TabGeneralApply();
            TabGeneralSaveAsDefault();
        }

        private async Task Start()
        {
            // High-accuracy location watcher, started on the thread pool thread that Task.Run
            // uses.
            GeoCoordinateWatcher watcher = new GeoCoordinateWatcher(GeoPositionAccuracy.High);
            watcher.Start();

            // Polls about once a second. Each pass reads the watcher and sets the text boxes
            // inside Dispatcher.Invoke, because the controls belong to the UI thread.
            while (readPosition)
            {
                try
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        TabItem ti = tcMenu.SelectedItem as TabItem;
                        // If the General tab is no longer visible, the loop clears readPosition
                        // and ends itself.
                        if ((string)ti.Tag == "tabGeneral")
                        {
                            
                            GeoCoordinate coord = watcher.Position.Location;

                            // Before the first fix, or when the location is lost, all three boxes
                            // show "-".
                            if (coord.IsUnknown)
                            {
                                this.tbPositionSystemLatitude.Text = "-";
                                this.tbPositionSystemLongitude.Text = "-";
                                this.tbPositionSystemAccuracy.Text = "-";
                            }
                            else
                            {
                                // Values are rounded to 6 decimals with a dot as decimal mark. For
                                // example 48,1371549 becomes 48.137155.
                                this.tbPositionSystemLatitude.Text = (Math.Round(coord.Latitude, 6)).ToString().Replace(",", ".");
                                this.tbPositionSystemLongitude.Text = (Math.Round(coord.Longitude, 6)).ToString().Replace(",", ".");
                                this.tbPositionSystemAccuracy.Text = (Math.Round(coord.HorizontalAccuracy, 6)).ToString().Replace(",", ".");
                            }
                        }
                        else readPosition = false;
                    }));

                }
                catch(Exception ec)
                {
                    // An exception in one pass is written to the debug output and polling goes on.
                    Debug.WriteLine(ec.Message);
                }

                // The delay is skipped once the loop has been told to stop, so it ends right away.
                if(readPosition) await Task.Delay(1000);
            }

            // Stops the watcher when the loop ends.
            watcher.Stop();
        }

        private void btnShowOnMap1_Click(object sender, RoutedEventArgs e)
        {
            bool reinit = false;
            double value = 0;

            // Both boxes must convert to numbers, so "-" blocks the map. The URL is then opened
            // through the shell with a dot as decimal mark.
            if (!ConvertDouble.TryConvertToDouble(tbPositionSystemLatitude.Text, out value))
                reinit = true;

            if (!ConvertDouble.TryConvertToDouble(tbPositionSystemLongitude.Text, out value))
                reinit = true;

            if(!reinit)
                System.Diagnostics.Process.Start("https://www.google.com/maps/search/?api=1&query="+
                    tbPositionSystemLatitude.Text.Replace(",", ".") + "," + tbPositionSystemLongitude.Text.Replace(",", "."));
        }

        private void btnShowOnMap2_Click(object sender, RoutedEventArgs e)
        {
            bool reinit = false;
            double value = 0;

            // Same as the system position button, for the fixed-position boxes.
            if (!ConvertDouble.TryConvertToDouble(tbPositionFixedLatitude.Text, out value))
                reinit = true;

            if (!ConvertDouble.TryConvertToDouble(tbPositionFixedLongitude.Text, out value))
                reinit = true;

            if(!reinit)
                System.Diagnostics.Process.Start("https://www.google.com/maps/search/?api=1&query="+
                    tbPositionFixedLatitude.Text.Replace(",", ".") + "," + tbPositionFixedLongitude.Text.Replace(",","."));
        }

        private bool TabGeneralCheckData()
        {
            bool error = false;
            double checkValue = 0;

            // Coordinates are checked only when fixed position is chosen. Invalid boxes turn red
            // and valid ones black.
            if (rbPositionFixed.IsChecked == true)
            {
                // Latitude
                if (ConvertDouble.TryConvertToDouble(tbPositionFixedLatitude.Text, out checkValue)) tbPositionFixedLatitude.Foreground = Brushes.Black;
                else
                {
                    tbPositionFixedLatitude.Foreground = Brushes.Red;
                    error = true;
                }

                // Longitude
                if (ConvertDouble.TryConvertToDouble(tbPositionFixedLongitude.Text, out checkValue)) tbPositionFixedLongitude.Foreground = Brushes.Black;
                else
                {
                    tbPositionFixedLongitude.Foreground = Brushes.Red;
                    error = true;
                }
            }

            return !error;
        }

        private void CbResetTotalsByStart_Click(object sender, RoutedEventArgs e)
        {
            // Stores the inverse of the checkbox in memory. TabGeneralApply writes it to the DMH
            // settings file.
            dmhSettings.dmhSettings.DisableTotalsResetByStart = CbResetTotalsByStart.IsChecked == false;
        }

        private void TabGeneralApply()
        {
            // Invalid fixed coordinates stop the whole apply. Nothing is changed or saved.
            if (!TabGeneralCheckData()) return;

            ldData.defaultJobNamePrefix = this.tbDefaultName.Text;
            ldData.hideDateTimeInJobName = !(bool)CbJobNameAddDataAndTime.IsChecked;

            // When date and time are added, a trailing space separates them from the prefix. For
            // example "Job" becomes "Job ".
            if (!ldData.hideDateTimeInJobName)
                if (!ldData.defaultJobNamePrefix.EndsWith(" ")) ldData.defaultJobNamePrefix += " ";


            if (cbDMSWorkmode.SelectedIndex == 1)
                ldData.WorkMode = Constants.JOBTYPE_UNIT;
            else if (cbDMSWorkmode.SelectedIndex == 2)
                ldData.WorkMode = Constants.JOBTYPE_LOCATION;
            else 
                ldData.WorkMode = Constants.JOBTYPE_JOB;


           

            // Non-numeric timeout text is stored as 0.
            if (int.TryParse(tbWaitingForMACTimeout.Text, out int timeout))
                ldData.WaitingForMACTimeout = timeout;
            else
                ldData.WaitingForMACTimeout = 0;



            // Position setting
            ldData.FixedPosition = rbPositionFixed.IsChecked == true;
            // Coordinates are stored only for fixed position. Each one is updated only if it
            // converts.
            if (ldData.FixedPosition)
            {
                // Latitude
                double latitude = 0;
                if (ConvertDouble.TryConvertToDouble(tbPositionFixedLatitude.Text, out latitude))
                    ldData.FixedPositionLatitude = latitude;

                // Longitude
                double longitude = 0;
                if (ConvertDouble.TryConvertToDouble(tbPositionFixedLongitude.Text, out longitude))
                    ldData.FixedPositionLongitude = longitude;
            }

            



            // LightningChart render options
            this.mainData.ChartRenderOption = this.cbChartRenderOption.SelectedIndex;



            // Only the DMH settings are written here. ldData is written by
            // TabGeneralSaveAsDefault.
            string path = Path.Combine(mainDirectory, Globals.configFolder, Globals.dmhSettings);           
            Serialization.SerializeObject(path, dmhSettings);
        }

        private void TabGeneralSaveAsDefault()
        {
            // Applies first, so ldData holds the shown values before it is serialized to the DMS
            // settings file.
            TabGeneralApply();

            string path = Path.Combine(mainDirectory, Globals.configFolder, Globals.dmsSettingsFileName);
            Serialization.SerializeObject(path, ldData);
        }
        #endregion

        #region Help
        /// <summary>
        /// Ladet die Daten im Reiter Help
        /// </summary>
        private void LoadTabHelp()
        {
            // User Guide
            spDocs.Children.Clear();

            // Lists every file in the docs folder next to the running assembly as a clickable
            // link.
            string location = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string docsLocation = Path.Combine(location, "docs");

            if (Directory.Exists(docsLocation))
            {
                string[] files = Directory.GetFiles(docsLocation);
                foreach (string file in files)
                {
                    // Each entry shows only the file name. tb_MouseDown rebuilds the full path
                    // from that name.
                    TextBlock tb = new TextBlock();
                    tb.Text = Path.GetFileName(file);
                    tb.MouseDown += tb_MouseDown;
                    tb.FontWeight = FontWeights.Bold;
                    tb.Foreground = Brushes.Blue;
                    tb.TextDecorations = TextDecorations.Underline;
                    tb.Margin = new Thickness(5);
                    spDocs.Children.Add(tb);
                }
            }
        }

        private void tb_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Builds the path from the link text and opens it with the program associated with the
            // file type.
            TextBlock tb = sender as TextBlock;
            string filename = tb.Text.ToString();
            string location = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string filepath = Path.Combine(location, "docs", filename);

            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(filepath));

        }

        /// <summary>
        /// Opens the English user guide from the docs folder.
        /// </summary>
        private void lblUserGuideEn_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            string location = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string filenameEn = Path.Combine(location, "docs", "DMS User Guide en.pdf");

            OpenUserGuide(filenameEn);
        }

        /// <summary>
        /// Opens the Russian user guide from the docs folder.
        /// </summary>
        private void lblUserGuideRu_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            string location = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string filenameRu = Path.Combine(location, "docs", "DMS User Guide ru.pdf");

            OpenUserGuide(filenameRu);
        }

        private void OpenUserGuide(string filepath)
        {
            // A missing file is ignored silently. An existing one is started through the process,
            // which opens it with its associated program.
            if (File.Exists(filepath))
            {
                Process pdfProcess = new Process();
                pdfProcess.StartInfo.FileName = filepath;
                pdfProcess.Start();
            }
        }

        /// <summary>
        /// Hover highlight: red while the pointer is over the label, black when it leaves.
        /// </summary>
        private void lblUserGuide_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Label lb = sender as Label;
            lb.Foreground = Brushes.Red;
        }

        private void lblUserGuide_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Label lb = sender as Label;
            lb.Foreground = Brushes.Black;
        }
        #endregion

        #region TabAbout

        private void LoadTabAbout()
        {
            string foundInstalledVersion = "";
            // Shows the installed DMS version with the release date in brackets. If DMS is not
            // found as installed, both labels stay unchanged.
            if (ReadInstalledProgramInfo.ReadVersion("DMS", ref foundInstalledVersion))
            {
                lblVersion.Content = foundInstalledVersion;

                lblVersionDate.Content = "(" + Globals.VersionReleaseDate.ToShortDateString() + ")";
            }
        }

        /// <summary>
        /// Öffnet den Link im Browser
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            // Opens the link's absolute address through the shell and marks the event handled so
            // the window does not navigate itself.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }

        #endregion

        /// <summary>
        /// Fenster wird geschlossen. Keine Information wird gespeichert.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Closing raises Window_Closing, which stops the GPS loop. Settings already applied on
            // individual tabs stay saved.
            Close();
        }

        // Hilf-Funktionen
        /// <summary>
        /// Setzt alle Default-Daten nachträglich, z.B. nach einer Neuinstallation oder beim erstmaligen DMS-install
        /// </summary>
        public static void SaveDefaultSettings(string mainDirectory)
        {
            // Creates mainData if missing, sets the default size limit, backup folder and
            // language, and saves it. Other fields keep their values.
            if (MainWindow.Instance.mainData == null) MainWindow.Instance.mainData = new MainData();
            MainWindow.Instance.mainData.SQLMaxDatabaseSize = 10;
            MainWindow.Instance.mainData.SQLBackupFolder = Globals.SQLBackupFolder;
            MainWindow.Instance.mainData.language = "en-US";

            SaveLoadMainData saveLoadMainData = new SaveLoadMainData();
            saveLoadMainData.Save(Path.Combine(mainDirectory, Globals.configFolder, Globals.dmsConfigFileName), MainWindow.Instance.mainData);
        }



        /// <summary>
        /// Bestätigt und speichert die Einstellungen
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // OK stores the export format, role, adapter and mainData. ldData, cloud and DMH
            // settings are written only by the buttons on their own tabs.
            tabExportDataFormatApply();

            // Maps the combobox index back to a role: 1 is secondary, 2 is client, anything else
            // is primary.
            MainWindow.Instance.mainData.roleInSystem = GetRoleInSystemFromIndex(cbRoleInSystem.SelectedIndex);
            if (ethAdapter != "") MainWindow.Instance.mainData.ethAdapter = ethAdapter; // "" after a cancelled chooser: the stored adapter stays
            // Takes a fresh adapter list. If the adapter is not found, the stored IP stays as it
            // was.
            NetworkAdapters.Parameters adapter = NetworkAdapters.GetList().Find(x => x.Name == ethAdapter);
            if (adapter != null) MainWindow.Instance.mainData.myIp = adapter.Ip.ToString();

            SaveLoadMainData saveLoadMainData = new SaveLoadMainData();
            // Persists everything placed in MainWindow.Instance.mainData, including the language
            // and render option set on other tabs.
            saveLoadMainData.Save(Path.Combine(mainDirectory, Globals.configFolder, Globals.dmsConfigFileName), MainWindow.Instance.mainData);

            Close();
        }

        private void bl()
        {
            // Same size query as the task in LoadTabDMSCloud, but synchronous, so .Result blocks
            // whichever thread calls it.
            CloudExport cloudExport = new CloudExport(new DorveRix(Constants.PUBLIC_CLOUD_BASE_ADDRESS));

            var dbInfo = cloudExport.GetDatabaseInfo().Result;
            if (dbInfo != null)
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // Share of the cloud limit in use. The label turns red above 90 percent.
                    double percentageValue = dbInfo.SizeGb / dbInfo.LimitGb * 100;
                    lblCloudDBUsedSpace.Content = string.Format("{0:0.0}%", percentageValue);
                    if(percentageValue > 90)
                    {
                        lblCloudDBUsedSpace.Background = Brushes.Red;
                    }
                }));
            }
        }
    }



}
