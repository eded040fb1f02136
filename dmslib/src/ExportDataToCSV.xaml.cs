/*
 * Exports job data from the SQL server to CSV, either behind a small status window or, with
 * hideGUI, directly. ShowWindow either calls Export at once or shows the window, whose first
 * rendering runs Export and closes it, so result is read after ShowDialog returns. Export settles
 * the channel list and queries each unit's table. It merges the rows by time stamp into one sorted
 * table with a column per channel, carries values forward over gaps, and hands the records and the
 * filter to ExportData.WriteCsv. Errors are logged, shown unless hidden, and return false.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using dct;

namespace dmslib
{
    /// <summary>
    /// Writes the job data of the channels (all channels of the job when none are given) to a CSV file:
    /// one line per time stamp of any of their units (a unit without a value there repeats its last one),
    /// within the filter's date range and sample divider. ShowWindow is true when the file was written.
    /// </summary>
    public partial class ExportDataToCSV : Window
    {
        LngDictionary dictionary;
        MainData mainData;
        JobType job;
        List<ChannelViewType> channels;
        DataExportOptionsType options;
        ExportDataFilterType filter;
        string connectionString, path;
        bool modified, hideGUI, result;

        // JobReport: the job between start and end (end default: up to now)
        public ExportDataToCSV(LngDictionary dictionary, MainData mainData, JobType job, DateTime start, DateTime end, string ip, string port, string path,
            bool automatic, bool hideGUI, DataExportOptionsType.SettingsType type, bool allChannels, List<ChannelViewType> channels = null)
            : this(dictionary, DB.CreateConnectionString(ip, port, mainData.SQLAdminName, mainData.SQLAdminPassword), mainData, job, channels,
                  new DataExportOptionsType(mainData, type), new ExportDataFilterType(true), path, false, hideGUI)
        {
            // A default start turns the date filter off, and a default end means up to now.
            filter.dateTimeEnabled = start != default(DateTime);
            filter.startDateTime = start;
            filter.endDateTime = end == default(DateTime) ? DateTime.Now : end;
        }

        public ExportDataToCSV(LngDictionary dictionary, string connectionParameters, MainData mainData, JobType job, List<ChannelViewType> channels,
            DataExportOptionsType options, ExportDataFilterType filter, string path, bool exportModifiedData, bool hideGUI)
        {
            InitializeComponent();
            this.dictionary = dictionary;
            this.mainData = mainData;
            this.job = job;
            this.channels = channels;
            this.options = options;
            this.filter = filter;
            this.path = path;
            this.hideGUI = hideGUI;
            connectionString = connectionParameters;
            modified = exportModifiedData;
            Title = dictionary.Translate("Export");
            tbStatus.Text = job.name + Environment.NewLine + path;
        }

        public bool ShowWindow()
        {
            // Hidden exports run on the caller's thread and never create a visible window.
            if (hideGUI) return Export();
            ShowDialog();
            return result;
        }

        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);
            // Running here lets the status text show before the export blocks the UI thread.
            result = Export();
            Close();
        }

        bool Export()
        {
            try
            {
                DB db = new DB(connectionString, mainData);
                // Without channels, every channel of every unit is exported; the unit's user name
                // falls back to its name.
                if (channels == null || channels.Count == 0)
                {
                    channels = new List<ChannelViewType>();
                    foreach (UnitType unit in db.ReadUnitList(job.identifier, dictionary) ?? new List<UnitType>())
                        foreach (ChannelType ch in db.ReadChannelList(job.identifier, unit.connection, dictionary) ?? new List<ChannelType>())
                            channels.Add(new ChannelViewType { unitConnection = unit.connection, unitNameUser = string.IsNullOrEmpty(unit.nameUser) ? unit.name : unit.nameUser, channelName = ch.name, channelNameUser = ch.nameUser, channelUnitNameUser = ch.unit });
                }
                else
                {
                    // Channels the job doesn't have (e.g. named by a viewer window of another job) are left out.
                    if (job.unitList.Count == 0) job.unitList = db.ReadUnitList(job.identifier, dictionary) ?? new List<UnitType>();
                    foreach (UnitType unit in job.unitList.Where(u => u.channelList.Count == 0))
                        unit.channelList = db.ReadChannelList(job.identifier, unit.connection, dictionary) ?? new List<ChannelType>();
                    channels = channels.Where(c => DB.CheckIfChannelExistInChoosenJob(c, job)).ToList();
                }
                var rows = new SortedDictionary<DateTime, double?[]>();
                // Each channel keeps its list index i as its column in the merged rows; channels
                // are grouped by unit because each unit has its own data table.
                foreach (var group in channels.Select((c, i) => new { c, i }).GroupBy(x => x.c.unitConnection))
                {
                    // Example: two channels of one unit give "SELECT DateTime, <col1>, <col2> FROM
                    // <unit table>", with names from DB.ValueColumn.
                    string columns = string.Concat(group.Select(x => ", " + DB.ValueColumn(x.c.channelName, modified)));
                    string sql = "SELECT DateTime" + columns + " FROM " + DB.T(mainData.SQLDatabaseName, DB.GetDataTableName(job.identifier, group.Key));
                    // The date range is applied here, and WriteCsv checks the same bounds again;
                    // the sample divider is applied only in WriteCsv.
                    DataTable dt = filter != null && filter.dateTimeEnabled
                        ? DB.Select(connectionString, sql + " WHERE DateTime BETWEEN @s AND @e ORDER BY Id", "@s", filter.startDateTime, "@e", filter.endDateTime)
                        : DB.Select(connectionString, sql + " ORDER BY Id");
                    foreach (DataRow r in dt.Rows)
                    {
                        DateTime time = Convert.ToDateTime(r[0]);
                        // Units reporting the same time share one row; columns of units without a
                        // reading at that time stay null.
                        if (!rows.TryGetValue(time, out double?[] values)) rows[time] = values = new double?[channels.Count];
                        int k = 1;
                        // k starts at 1 because column 0 is DateTime, and the group order matches
                        // the selected column order.
                        foreach (var x in group) { values[x.i] = r[k] is DBNull ? (double?)null : Convert.ToDouble(r[k]); k++; }
                    }
                }
                // Starting from NaN means a channel exports empty fields until its first reading.
                double[] last = Enumerable.Repeat(double.NaN, channels.Count).ToArray();
                // Carries the last value forward: a channel with 5 at t1 and null at t2 prints 5
                // at t2. The select is lazy and updates last as it runs, so the records must be
                // enumerated once and in order.
                var records = rows.Select(r => new KeyValuePair<DateTime, double[]>(r.Key, r.Value.Select((v, i) => last[i] = v ?? last[i]).ToArray()));
                int units = ChannelViewType.GetNumberOfUnits(channels);
                // Example: with two units a name reads "Unit A: Temp [°C]"; with one unit the unit
                // prefix is left out.
                var names = channels.Select(c => (units > 1 ? c.unitNameUser + ": " : "") + c.channelNameUser + " [" + c.channelUnitNameUser + "]").ToList();
                new ExportData(mainData, options).WriteCsv(path, dictionary.Translate("DateTime"), names, records, filter);
                return true;
            }
            catch (Exception ex)
            {
                MyLog.Write(mainData, "ExportDataToCSV: " + ex.Message);
                if (!hideGUI) MessageBox.Show(this, ex.Message, dictionary.Translate("Error"));
                return false;
            }
        }
    }
}
