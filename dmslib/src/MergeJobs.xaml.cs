/*
 * The constructor connects to the local database and fills both combo boxes with the same finished
 * jobs, each item holding its JobType in Tag. Clicking Merge checks the two choices, asks for
 * confirmation, runs Merge, and logs and shows any error; the list is refreshed after success or
 * failure. Merge works unit by unit on the second job, then moves events and properties, widens
 * the first job's row, and deletes what is left of the second job. Each statement is sent on its
 * own, in the order written.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using dct;

namespace dmslib
{
    /// <summary>
    /// Merges the second finished job of the local database into the first: its data rows (columns the first
    /// job's table lacks are added), units, channels, events and properties; the first job then spans both
    /// times and the second job's row is removed.
    /// </summary>
    public partial class MergeJobs : Window
    {
        MainData mainData;
        LngDictionary dictionary;
        string conn;

        public MergeJobs(MainData mainData, LngDictionary dictionary)
        {
            InitializeComponent();
            this.mainData = mainData;
            this.dictionary = dictionary;
            conn = DB.GetConnectionString(mainData);
            Title = dictionary.Translate("MergeJobs");
            btnMerge.Content = dictionary.Translate("Merge");
            btnClose.Content = dictionary.Translate("Close");
            Refresh();
        }

        void Refresh()
        {
            cbJob1.Items.Clear();
            cbJob2.Items.Clear();
            // Jobs whose stopJob is still the default value are left out, so only ended jobs can
            // be merged.
            foreach (JobType job in new DB(mainData).ReadJobList().Where(j => j.stopJob != default(DateTime)))
            {
                string text = job.name + "   (" + job.startJob.ToString("g") + " - " + job.stopJob.ToString("g") + ")";
                cbJob1.Items.Add(new ComboBoxItem { Content = text, Tag = job });
                cbJob2.Items.Add(new ComboBoxItem { Content = text, Tag = job });
            }
        }

        /// <summary>
        /// Qualifies a table name with the configured database name.
        /// </summary>
        string T(string table) { return DB.T(mainData.SQLDatabaseName, table); }

        List<string> Columns(string table)
        {
            // Reads the column names from sys.columns, leaving out Id, so the insert below never
            // sets Id values itself.
            return DB.Select(conn, "SELECT name FROM " + DB.Q(mainData.SQLDatabaseName) + ".sys.columns WHERE object_id = OBJECT_ID(@t) AND name <> 'Id'", "@t", T(table))
                .Rows.Cast<DataRow>().Select(r => (string)r[0]).ToList();
        }

        void Merge(JobType a, JobType b)
        {
            DB db = new DB(mainData);
            // Read once, before any unit of job b is moved over, so the check below looks only at
            // the units job a had at the start.
            var unitsA = db.ReadUnitList(a.identifier, null);
            foreach (UnitType unit in db.ReadUnitList(b.identifier, null))
            {
                string tableA = DB.GetDataTableName(a.identifier, unit.connection), tableB = DB.GetDataTableName(b.identifier, unit.connection);
                string where = " WHERE Identifier = @b AND UnitConnection = @u";
                if (!unitsA.Exists(u => u.connection == unit.connection))
                {
                    // A unit that job a lacks needs no copy: b's data table is renamed to a's
                    // table name. The unit row and channel rows are then pointed at job a.
                    DB.Execute(conn, "EXEC " + DB.Q(mainData.SQLDatabaseName) + ".sys.sp_rename @old, @new", "@old", "dbo." + DB.Q(tableB), "@new", tableA);
                    DB.Execute(conn, "UPDATE " + T("JobUnits") + " SET Identifier = @a WHERE Identifier = @b AND Connection = @u", "@a", a.identifier, "@b", b.identifier, "@u", unit.connection);
                    DB.Execute(conn, "UPDATE " + T("JobChannels") + " SET Identifier = @a" + where, "@a", a.identifier, "@b", b.identifier, "@u", unit.connection);
                    continue;
                }
                List<string> columnsA = Columns(tableA), columnsB = Columns(tableB);
                foreach (string c in columnsB.Except(columnsA))
                    DB.Execute(conn, "ALTER TABLE " + T(tableA) + " ADD " + DB.Q(c) + " FLOAT NULL");
                // Only channels whose name job a does not already have in this unit are moved. The
                // others stay under b and are deleted at the end.
                DB.Execute(conn, "UPDATE " + T("JobChannels") + " SET Identifier = @a" + where + " AND Name NOT IN (SELECT Name FROM " + T("JobChannels") +
                    " WHERE Identifier = @a AND UnitConnection = @u)", "@a", a.identifier, "@b", b.identifier, "@u", unit.connection);
                string list = string.Join(", ", columnsB.Select(DB.Q));
                // The columns listed are b's; after the ALTERs above job a's table has all of
                // them. ORDER BY DateTime, Id inserts the rows in time order.
                DB.Execute(conn, "INSERT INTO " + T(tableA) + " (" + list + ") SELECT " + list + " FROM " + T(tableB) + " ORDER BY DateTime, Id");
                DB.Execute(conn, "DROP TABLE " + T(tableB));
            }
            foreach (string table in new[] { "JobEvents", "JobProperties" })
                DB.Execute(conn, "UPDATE " + T(table) + " SET Identifier = @a WHERE Identifier = @b", "@a", a.identifier, "@b", b.identifier);
            // The span covers both jobs: a from 08:00 to 10:00 and b from 09:00 to 12:00 give
            // 08:00 to 12:00. A NULL DataSize counts as 0 before b's size is added.
            DB.Execute(conn, "UPDATE " + T("JobList") + " SET StartJob = @s, StopJob = @e, DataSize = ISNULL(DataSize, 0) + @d WHERE Identifier = @a",
                "@s", a.startJob < b.startJob ? a.startJob : b.startJob, "@e", a.stopJob > b.stopJob ? a.stopJob : b.stopJob, "@d", b.dataSize, "@a", a.identifier);
            // Removes b's leftover channels and units first, then its JobList row.
            foreach (string table in new[] { "JobChannels", "JobUnits", "JobList" })
                DB.Execute(conn, "DELETE FROM " + T(table) + " WHERE Identifier = @b", "@b", b.identifier);
        }

        private void btnMerge_Click(object sender, RoutedEventArgs e)
        {
            JobType a = (cbJob1.SelectedItem as ComboBoxItem)?.Tag as JobType, b = (cbJob2.SelectedItem as ComboBoxItem)?.Tag as JobType;
            // Nothing happens when either box has no choice or both name the same job.
            if (a == null || b == null || a.identifier == b.identifier) return;
            if (!MyMessageBox.ShowWindow(this, dictionary.Translate("DoYouWantToMergeJobs?") + Environment.NewLine + b.name + " -> " + a.name, dictionary.Translate("Warning"))) return;
            try { Merge(a, b); }
            catch (Exception ex)
            {
                MyLog.Write(mainData, "MergeJobs: " + ex.Message);
                MessageBox.Show(this, ex.Message, dictionary.Translate("Error"));
            }
            Refresh();
        }
    }
}
