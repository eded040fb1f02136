/*
 * Runs the channel selection for a job. ShowWindow first makes sure a job is chosen, opening the
 * ReadDatabases browser when the stored indices don't point at one. LoadJob fills the list from
 * that job's units and channels. On OK the chosen channels replace ldData.channelList in list
 * order. dbIndex and jobIndex hold the window's current choice and are copied back to the caller
 * only on OK.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using dct;

namespace dmslib
{
    /// <summary>
    /// Channel picker: the job comes from ReadDatabases, the chosen channels of its units become ldData.channelList
    /// (channels already in the list keep their view settings; chosen job channels get isSelected).
    /// </summary>
    public partial class SelectingChannels : Window
    {
        List<DatabaseType> dbList;
        List<ServerIpAndPortType> servers;
        LDData ldData;
        MainData mainData;
        LngDictionary dictionary;
        int dbIndex, jobIndex;
        /// <summary>
        /// Set only by the Exit button; ShowWindow passes it on to the caller.
        /// </summary>
        bool exitPressed;
        /// <summary>
        /// Kept parallel to lbChannels.Items: an item's Tag is its index here, so LoadJob rebuilds
        /// both together.
        /// </summary>
        List<KeyValuePair<UnitType, ChannelType>> items = new List<KeyValuePair<UnitType, ChannelType>>();

        public SelectingChannels(List<DatabaseType> dbList, bool a, bool showModified, bool b, bool c, LDData ldData, MainData mainData, int dbIndex, int jobIndex,
            string primaryServer, List<ServerIpAndPortType> servers, string previousJobName, LngDictionary dictionary, MyLog log)
        {
            InitializeComponent();
            this.dbList = dbList;
            this.servers = servers;
            this.ldData = ldData;
            this.mainData = mainData;
            this.dictionary = dictionary;
            this.dbIndex = dbIndex;
            this.jobIndex = jobIndex;
            // LoadJob and ShowWindow search the channel list without a null check, so a null list
            // is replaced here.
            if (ldData.channelList == null) ldData.channelList = new List<ChannelViewType>();
            cbModified.IsChecked = showModified;
            Title = dictionary.Translate("SelectChannels");
            cbModified.Content = dictionary.Translate("ShowModifiedData");
            btnExit.Content = dictionary.Translate("Exit");
            btnCancel.Content = dictionary.Translate("Cancel");
        }

        // False when left without OK; exitPressed also when no job could be chosen or the first choice was left without OK.
        public bool ShowWindow(Window owner, ref int dbIndex, ref int jobIndex, ref bool showModified, ref bool channelChanged, ref bool exitPressed)
        {
            Owner = owner;
            // With no valid job the browser opens before this window is shown; cancelling it ends
            // the call at once with exitPressed set.
            bool firstChoice = !ValidJob();
            if (firstChoice && !ChooseJob())
            {
                exitPressed = true;
                return false;
            }
            bool ok = ShowDialog() == true;
            // Exit, an invalid job, or closing without OK when the job had to be chosen first all
            // set exitPressed.
            exitPressed = this.exitPressed || !ValidJob() || (firstChoice && !ok);
            if (!ok) return false;
            JobType job = dbList[this.dbIndex].jobList[this.jobIndex];
            var chosen = lbChannels.Items.Cast<ListBoxItem>().Where(i => i.IsSelected).Select(i => items[(int)i.Tag]).ToList();
            var list = new List<ChannelViewType>();
            // Every channel of the job is cleared first so that deselected channels lose
            // isSelected.
            foreach (var item in items) item.Value.isSelected = false;
            foreach (var item in chosen)
            {
                item.Value.isSelected = true;
                // A channel already in the list is matched by job identifier, unit connection and
                // channel name, and is reused so its view settings survive; a new one starts with
                // rangeMax 100 and two decimals.
                ChannelViewType cv = ldData.channelList.FirstOrDefault(x => x.identifier == job.identifier && x.unitConnection == item.Key.connection && x.channelName == item.Value.name)
                    ?? new ChannelViewType { rangeMax = 100, decimalCount = 2 };
                Fill(cv, dbList[this.dbIndex].ip, job, item.Key, item.Value);
                // orderIndex follows the list order, which is the order of units and channels in
                // the job.
                cv.orderIndex = list.Count;
                list.Add(cv);
            }
            // The lists are compared element by element before the shared list is changed in
            // place, so adding, dropping or reordering channels counts as a change, and every
            // other holder of ldData.channelList sees the new content.
            channelChanged = !list.SequenceEqual(ldData.channelList);
            ldData.channelList.Clear();
            ldData.channelList.AddRange(list);
            dbIndex = this.dbIndex;
            jobIndex = this.jobIndex;
            showModified = cbModified.IsChecked == true;
            return true;
        }

        /// <summary>
        /// Copies the identity and names of a job channel into a view entry; an empty user unit
        /// name falls back to the unit name.
        /// </summary>
        static void Fill(ChannelViewType cv, string ip, JobType job, UnitType unit, ChannelType ch)
        {
            cv.serverIp = ip;
            cv.identifier = job.identifier;
            cv.jobName = job.name;
            cv.unitConnection = unit.connection;
            cv.unitName = unit.name;
            cv.unitNameUser = string.IsNullOrEmpty(unit.nameUser) ? unit.name : unit.nameUser;
            cv.channelName = ch.name;
            cv.channelNameUser = ch.nameUser;
            cv.channelUnitName = ch.unit;
            cv.channelUnitNameUser = ch.unit;
            cv.Parameters = ch.parameters;
        }

        // Binds a saved channel to the job of the same identifier in dbList and takes its current names.
        public static void ChangeIdInChannel(ChannelViewType channel, int index, List<DatabaseType> dbList)
        {
            // When no channel matches, only orderIndex changes; every match is applied, so the
            // last one found wins.
            channel.orderIndex = index;
            foreach (DatabaseType d in dbList)
                foreach (JobType job in d.jobList.Where(j => j.identifier == channel.identifier))
                    foreach (UnitType unit in job.unitList.Where(u => u.connection == channel.unitConnection))
                        foreach (ChannelType ch in unit.channelList.Where(x => x.name == channel.channelName))
                            Fill(channel, d.ip, job, unit, ch);
        }

        bool ValidJob()
        {
            // True only when both stored indices point at an existing job; it doesn't check
            // whether the job's units are loaded.
            return dbList != null && dbIndex >= 0 && dbIndex < dbList.Count && jobIndex >= 0 && jobIndex < dbList[dbIndex].jobList.Count;
        }

        bool ChooseJob()
        {
            int db = dbIndex, job = jobIndex;
            // Before ShowDialog this window isn't visible and can't own a dialog, so the browser
            // is owned by this window's owner instead.
            new ReadDatabases(dbList, servers, mainData, dictionary).ShowWindow(IsVisible ? this : Owner, ref db, ref job);
            // Cancelling the browser leaves the previous job and its list untouched.
            if (db == -1 || job == -1) return false;
            dbIndex = db;
            jobIndex = job;
            LoadJob();
            return true;
        }

        void LoadJob()
        {
            JobType job = dbList[dbIndex].jobList[jobIndex];
            ucJobName.Text = job.name;
            // Units and channels are read from the job's server only while the unit list is empty;
            // an already loaded job keeps the lists it has.
            if (job.unitList.Count == 0)
            {
                DB db = new DB(DB.GetConnectionString(dbList[dbIndex].ip, mainData), mainData);
                job.unitList = db.ReadUnitList(job.identifier, dictionary) ?? new List<UnitType>();
                foreach (UnitType unit in job.unitList)
                    unit.channelList = db.ReadChannelList(job.identifier, unit.connection, dictionary) ?? new List<ChannelType>();
            }
            lbChannels.Items.Clear();
            items.Clear();
            foreach (UnitType unit in job.unitList)
                foreach (ChannelType ch in unit.channelList)
                {
                    items.Add(new KeyValuePair<UnitType, ChannelType>(unit, ch));
                    string text = (string.IsNullOrEmpty(unit.nameUser) ? unit.name : unit.nameUser) + ": " + ch.nameUser + " [" + ch.unit + "]";
                    lbChannels.Items.Add(new ListBoxItem { Content = text, Tag = items.Count - 1,
                        IsSelected = ldData.channelList.Exists(x => x.identifier == job.identifier && x.unitConnection == unit.connection && x.channelName == ch.name) });
                }
        }

        protected override void OnContentRendered(System.EventArgs e)
        {
            base.OnContentRendered(e);
            // Loads a job whose indices were valid from the start; for a job chosen through
            // ChooseJob, the list is already filled.
            if (lbChannels.Items.Count == 0) LoadJob();
        }

        private void ucJobName_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ChooseJob();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            exitPressed = true;
            DialogResult = false;
        }
    }
}
