/*
 * Lets the user pick a server and then one of its jobs. The server combo lists dbList, and
 * choosing a server reads that server's jobs into the job list box. ShowWindow hands back the
 * chosen indices through its ref arguments, or -1 for both when nothing was chosen. RemoveJob
 * stands apart and deletes one job's data from the local database.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using dct;

namespace dmslib
{
    /// <summary>
    /// Server and job browser: one DatabaseType per server (its job list read when the server is chosen).
    /// </summary>
    public partial class ReadDatabases : Window
    {
        public enum DatabaseManagementMode { OpenWindow, Archive, Retrieve, Remove }

        List<DatabaseType> dbList;
        List<ServerIpAndPortType> servers;
        MainData mainData;

        public ReadDatabases(List<DatabaseType> dbList, List<ServerIpAndPortType> servers, MainData mainData, LngDictionary dictionary)
        {
            InitializeComponent();
            // A null list is replaced so that ShowWindow can add servers and always returns a
            // list.
            this.dbList = dbList ?? new List<DatabaseType>();
            this.servers = servers;
            this.mainData = mainData;
            Title = dictionary.Translate("SelectJob");
            btnCancel.Content = dictionary.Translate("Cancel");
        }

        // x, y: the centre of the calling window
        public ReadDatabases(List<DatabaseType> dbList, List<ServerIpAndPortType> servers, MainData mainData, LngDictionary dictionary, double x, double y)
            : this(dbList, servers, mainData, dictionary)
        {
            WindowStartupLocation = WindowStartupLocation.Manual;
            // Uses the designed Width and Height to put the window's centre on x, y.
            Left = x - Width / 2;
            Top = y - Height / 2;
        }

        public List<DatabaseType> ShowWindow(Window owner, ref int dbIndex, ref int jobIndex)
        {
            Owner = owner;
            foreach (ServerIpAndPortType s in servers)
                if (!dbList.Exists(d => d.ip == s.ip)) dbList.Add(new DatabaseType { ip = s.ip, port = s.port });
            foreach (DatabaseType d in dbList) cbServers.Items.Add(d.ip);
            // Setting SelectedIndex raises cbServers_SelectionChanged, which fills lbJobs before
            // the next line runs; an out-of-range dbIndex falls back to the first server.
            cbServers.SelectedIndex = dbIndex >= 0 && dbIndex < dbList.Count ? dbIndex : (dbList.Count > 0 ? 0 : -1);
            // The previous job is restored only when the shown server is the previously chosen one
            // and the index still fits the list that was just read.
            if (cbServers.SelectedIndex == dbIndex && jobIndex < lbJobs.Items.Count) lbJobs.SelectedIndex = jobIndex;
            if (ShowDialog() == true && lbJobs.SelectedIndex != -1)
            {
                dbIndex = cbServers.SelectedIndex;
                jobIndex = lbJobs.SelectedIndex;
            }
            else
            {
                dbIndex = -1;
                jobIndex = -1;
            }
            return dbList;
        }

        // Drops the job's data tables and its rows (local database).
        public static void RemoveJob(MainData mainData, JobType job)
        {
            // Any error is only logged, so a failure part way leaves the steps done before it in
            // place.
            try
            {
                string conn = DB.GetConnectionString(mainData);
                // The unit list is read first because each unit's connection gives the name of its
                // data table; a null list means there are no tables to drop.
                foreach (UnitType unit in new DB(conn, mainData).ReadUnitList(job.identifier, null) ?? new List<UnitType>())
                {
                    string table = DB.T(mainData.SQLDatabaseName, DB.GetDataTableName(job.identifier, unit.connection));
                    DB.Execute(conn, "IF OBJECT_ID(@t, 'U') IS NOT NULL DROP TABLE " + table, "@t", table);
                }
                // After the data tables are dropped, the job's rows are removed from the five job
                // tables, with JobList last.
                foreach (string table in new[] { "JobChannels", "JobUnits", "JobEvents", "JobProperties", "JobList" })
                    DB.Execute(conn, "DELETE FROM " + DB.T(mainData.SQLDatabaseName, table) + " WHERE Identifier = @id", "@id", job.identifier);
            }
            catch (System.Exception ex) { MyLog.Write(mainData, "RemoveJob: " + ex.Message); }
        }

        private void cbServers_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            lbJobs.Items.Clear();
            if (cbServers.SelectedIndex == -1) return;
            DatabaseType d = dbList[cbServers.SelectedIndex];
            // The job list is read again on every server change using the admin credentials, which
            // replaces any list read before along with any units loaded into it.
            d.jobList = new DB(DB.CreateConnectionString(d.ip, d.port, mainData.SQLAdminName, mainData.SQLAdminPassword), mainData).ReadJobList();
            foreach (JobType job in d.jobList)
                lbJobs.Items.Add(job.name + "   (" + job.startJob.ToString("g") + (job.stopJob == default ? "" : " - " + job.stopJob.ToString("g")) + ")");
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Pressing OK with no job selected does nothing, and the window stays open.
            if (lbJobs.SelectedIndex != -1) DialogResult = true;
        }
    }
}
