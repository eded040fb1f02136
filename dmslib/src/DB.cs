/*
 * Handles every SQL Server query of the DMS programs: connection texts, the job catalogue tables,
 * the per-unit data tables, and the reads behind views, exports and report bookmarks. Every helper
 * call opens and closes its own SqlConnection through Select, Scalar or Execute, and parameters
 * are passed as name/value pairs. Q brackets table and column names and T qualifies them. Instance
 * methods log errors and return false, null or an empty result. The static checks return false
 * without logging, and UpdateInTable lets exceptions through. Rows of a data table are addressed
 * by their identity Id, so reading advances by Id.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Linq;
using dct;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("dmslib.Tests")]

namespace dmslib
{
    // All SQL Server access. Tables live in the database mainData.SQLDatabaseName: JobList, JobUnits, JobChannels,
    // JobEvents, JobProperties (dmslib.sql) and one data table per job and unit (Id, DateTime, [ch], [ch_1] ...).
    public class DB
    {
        /// <summary>
        /// One non-null reading of a channel. It keeps the Id of its row so that reading can resume
        /// after it.
        /// </summary>
        public struct DataPoint
        {
            public int recordId;
            public DateTime dateTime;
            public double value;
        }

        public const string SCHEMA_FILE = "dmslib.sql";
        /// <summary>
        /// Includes the catalog, yet every table name is still fully qualified with DatabaseName
        /// through T.
        /// </summary>
        public string ConnectionString;
        public string DatabaseName;
        private MainData mainData;

        /// <summary>
        /// Connects to the SQL instance on this machine.
        /// </summary>
        public DB(MainData mainData) : this(GetConnectionString(mainData), mainData) { }

        public DB(string connectionString, MainData mainData)
        {
            ConnectionString = connectionString;
            DatabaseName = mainData.SQLDatabaseName;
            this.mainData = mainData;
        }

        #region connection texts and names
        public static string GetConnectionString(MainData mainData)
        {
            return GetConnectionString(Environment.MachineName, mainData);
        }

        public static string GetConnectionString(string serverIp, MainData mainData)
        {
            // The server part is host\instance, so host PC1 and instance INST give
            // Server=PC1\INST. The connection uses an SQL login, not Windows authentication.
            return string.Format("Server={0}\\{1};Initial Catalog={2};User={3};Password={4};Integrated Security=False",
                serverIp, mainData.SQLServerName, mainData.SQLDatabaseName, mainData.SQLAdminName, mainData.SQLAdminPassword);
        }

        public static string CreateConnectionString(string ip, string serverName, string adminName, string adminPassword)
        {
            // No Initial Catalog here, so the login's default database applies.
            return string.Format("Server={0}\\{1};User={2};Password={3};Integrated Security=False", ip, serverName, adminName, adminPassword);
        }

        public static List<ServerIpAndPortType> GetServerList(string machineName, string primaryServer, string secondaryServer, List<string> serverIpList, string sqlServerName)
        {
            // The local machine comes first, then primary, then secondary, then the extra list.
            // Blanks and exact duplicates are dropped while keeping first order, and every entry
            // gets the instance name as its port.
            var names = new List<string> { machineName, primaryServer, secondaryServer };
            if (serverIpList != null) names.AddRange(serverIpList);
            return names.Where(n => !string.IsNullOrEmpty(n)).Distinct()
                .Select(n => new ServerIpAndPortType { ip = n, port = sqlServerName }).ToList();
        }

        public static string GetDataTableName(string identifier, string unitConnection)
        {
            // An identifier X and a unit connection U give the data table name X_U.
            return identifier + "_" + unitConnection;
        }

        // 15 characters (receivers of NP_IDANDJOBNAME split there).
        public static string GetIdentifier(DateTime dt)
        {
            // The invariant culture keeps the Gregorian calendar and plain digits on any machine.
            return dt.ToString("yyyyMMdd_HHmmss", CultureInfo.InvariantCulture);
        }

        internal static string Q(string identifier)
        {
            // Doubling ']' lets any name be used as a bracketed identifier, so a]b becomes [a]]b].
            return "[" + identifier.Replace("]", "]]") + "]";
        }

        // A channel's value: where modified, its corrected twin [ch_1] when one is stored.
        internal static string ValueColumn(string channelName, bool modified)
        {
            // For channel P, modified gives ISNULL([P_1], [P]); otherwise [P].
            return modified ? "ISNULL(" + Q(channelName + "_1") + ", " + Q(channelName) + ")" : Q(channelName);
        }

        internal static string T(string databaseName, string table)
        {
            // T("db", "JobList") gives [db].dbo.[JobList].
            return Q(databaseName) + ".dbo." + Q(table);
        }

        private string T(string table) { return T(DatabaseName, table); }
        #endregion

        #region SQL helpers
        // args: name, value, name, value ...
        internal static DataTable Select(string connectionString, string sql, params object[] args)
        {
            // The connection opens only after the parameters are set, and closes with the using
            // blocks once the DataTable is loaded, so the table stays usable after return.
            using (var conn = new SqlConnection(connectionString))
            using (var cmd = new SqlCommand(sql, conn))
            {
                AddParameters(cmd, args);
                var dt = new DataTable();
                conn.Open();
                using (var reader = cmd.ExecuteReader()) dt.Load(reader);
                return dt;
            }
        }

        internal static object Scalar(string connectionString, string sql, params object[] args)
        {
            using (var conn = new SqlConnection(connectionString))
            using (var cmd = new SqlCommand(sql, conn))
            {
                AddParameters(cmd, args);
                conn.Open();
                // ExecuteScalar gives the first column of the first row, or null when there is no
                // row.
                return cmd.ExecuteScalar();
            }
        }

        internal static int Execute(string connectionString, string sql, params object[] args)
        {
            using (var conn = new SqlConnection(connectionString))
            using (var cmd = new SqlCommand(sql, conn))
            {
                AddParameters(cmd, args);
                conn.Open();
                // Returns the affected row count, which callers such as the rename overload test.
                return cmd.ExecuteNonQuery();
            }
        }

        internal static void AddParameters(SqlCommand cmd, object[] args)
        {
            // Reads the pairs two at a time. A trailing name without a value is ignored, and a
            // null value becomes DBNull so the parameter is still sent. Parameters the SQL does
            // not use are also sent, which lets callers pass @end or @s and @e every time.
            for (int i = 0; i + 1 < args.Length; i += 2)
                cmd.Parameters.AddWithValue((string)args[i], args[i + 1] ?? DBNull.Value);
        }

        private void Log(string text)
        {
            // A logging failure is swallowed, so it never turns a handled error into a thrown one.
            try { MyLog.Write(mainData, text); } catch { }
        }

        internal static DateTime ToDateTime(object o)
        {
            // DBNull and null give default(DateTime), which callers treat as no time, for example
            // UpdateStopTimes.
            return o == null || o is DBNull ? default(DateTime) : Convert.ToDateTime(o);
        }

        internal const string DATETIME_FORMAT = "yyyy-MM-dd HH:mm:ss.fff";

        internal static string ToText(object o)
        {
            if (o == null || o is DBNull) return "";
            // A DateTime becomes year-month-day and a 24-hour time with milliseconds, whatever the
            // culture. Other values use invariant formatting, so 1.5 stays "1.5".
            if (o is DateTime) return ((DateTime)o).ToString(DATETIME_FORMAT, CultureInfo.InvariantCulture);
            return Convert.ToString(o, CultureInfo.InvariantCulture);
        }
        #endregion

        #region static checks
        public static bool GetDatabaseSizeinMB(string connectionString, out int reserved, out int used)
        {
            reserved = 0; used = 0;
            try
            {
                // size is counted in 8 KB pages, so pages * 8 / 1024 gives MB: 1280 pages are
                // 10240 KB, which is 10 MB. The BIGINT casts keep the sum from overflowing int
                // before the division.
                DataTable dt = Select(connectionString, "SELECT CAST(SUM(CAST(size AS BIGINT)) * 8 / 1024 AS INT), " +
                    "CAST(SUM(CAST(FILEPROPERTY(name, 'SpaceUsed') AS BIGINT)) * 8 / 1024 AS INT) FROM sys.database_files");
                reserved = Convert.ToInt32(dt.Rows[0][0]);
                used = Convert.ToInt32(dt.Rows[0][1]);
                return true;
            }
            catch { return false; }
        }

        public static bool CheckIfSQLExpressVersion(string connectionString, ref string editionId)
        {
            try
            {
                editionId = Convert.ToString(Scalar(connectionString, "SELECT CAST(SERVERPROPERTY('Edition') AS NVARCHAR(128))"));
                // A case-insensitive search for "Express" anywhere in the edition text.
                return editionId.IndexOf("Express", StringComparison.OrdinalIgnoreCase) >= 0;
            }
            catch { return false; }
        }

        public static bool CheckIfIdentifierExists(string identifier, string connectionParameters, string databaseName, out bool exists)
        {
            exists = false;
            try
            {
                // true means the query ran; the answer itself is in exists.
                exists = Convert.ToInt32(Scalar(connectionParameters, "SELECT COUNT(*) FROM " + T(databaseName, "JobList") + " WHERE Identifier = @id", "@id", identifier)) > 0;
                return true;
            }
            catch { return false; }
        }

        public static bool CheckIfChannelExists(ChannelViewType channel, MainData mainData)
        {
            try
            {
                string table = T(mainData.SQLDatabaseName, GetDataTableName(channel.identifier, channel.unitConnection));
                // COL_LENGTH gives NULL when the table or the column is missing, so a non-null
                // result means the channel column exists on that channel's server.
                object o = Scalar(GetConnectionString(channel.serverIp, mainData), "SELECT COL_LENGTH(@t, @c)", "@t", table, "@c", channel.channelName);
                return !(o is DBNull) && o != null;
            }
            catch { return false; }
        }

        public static bool CheckIfChannelExistInChoosenJob(ChannelViewType channel, JobType job)
        {
            // Searches only the unit and channel lists already loaded on job; it runs no query.
            return job.unitList.Any(u => u.connection == channel.unitConnection && u.channelList.Any(c => c.name == channel.channelName));
        }

        public static string ConvertValue(string s)
        {
            double d;
            // NaN and infinities are no values a data table takes.
            if (ConvertDouble.TryConvertToDouble(s, out d) && !double.IsNaN(d) && !double.IsInfinity(d)) return d.ToString("R", CultureInfo.InvariantCulture);
            // The literal text null, so it can stand as an SQL value in PrepareDataString. "1,5"
            // gives 1.5, while "abc" gives null.
            return "null";
        }

        public static string PrepareChannelNamesString(List<ChannelListType> channels)
        {
            // Channels P and T give [P],[T]. This order must match the values from
            // PrepareDataString.
            return string.Join(",", channels.Select(c => Q(c.name)));
        }
        #endregion

        #region channel lists of views
        // The job list of the server of channels[0]; indexes point at that server and at the job of channels[0]
        // (-1 when not found). Channels missing from that job are removed from the list.
        public static List<DatabaseType> ReadDatabases(List<ChannelViewType> channels, MainData mainData, MyLog log, LngDictionary dictionary, ref int currentDbIndex, ref int currentJobIndex)
        {
            var result = new List<DatabaseType>();
            currentDbIndex = -1; currentJobIndex = -1;
            if (channels == null || channels.Count == 0) return result;
            // port holds the SQL instance name, as in GetServerList.
            var server = new DatabaseType { ip = channels[0].serverIp, port = mainData.SQLServerName };
            result.Add(server);
            currentDbIndex = 0;
            var db = new DB(GetConnectionString(server.ip, mainData), mainData);
            // ReadJobList returns an empty list on error, so FindIndex then gives -1.
            server.jobList = db.ReadJobList();
            currentJobIndex = server.jobList.FindIndex(j => j.identifier == channels[0].identifier);
            // When the job is not found, the channel list is left as it is and no units are read.
            if (currentJobIndex == -1)
            {
                if (log != null) log.Save("ReadDatabases: job " + channels[0].identifier + " not found on " + server.ip);
                return result;
            }
            JobType job = server.jobList[currentJobIndex];
            // Units and channels are loaded only for this one job, and
            // CheckIfChannelExistInChoosenJob then searches them.
            job.unitList = db.ReadUnitList(job.identifier, dictionary) ?? new List<UnitType>();
            foreach (UnitType unit in job.unitList)
                unit.channelList = db.ReadChannelList(job.identifier, unit.connection, dictionary) ?? new List<ChannelType>();
            // RemoveAll changes the caller's list: channels of any other job, and channels missing
            // from this job, are dropped.
            int removed = channels.RemoveAll(c => c.identifier != job.identifier || !CheckIfChannelExistInChoosenJob(c, job));
            if (removed > 0 && log != null) log.Save("ReadDatabases: " + removed + " channel(s) not found in job " + job.identifier);
            return result;
        }

        public static void RenameChannelAcordingLanguage(List<ChannelViewType> channels, List<DatabaseType> databases, MainData mainData, LngDictionary dictionary)
        {
            foreach (ChannelViewType ch in channels)
            {
                // Matches server, then job, then unit connection across all loaded databases. A
                // channel with no match keeps its current names.
                UnitType unit = databases.Where(d => d.ip == ch.serverIp).SelectMany(d => d.jobList)
                    .Where(j => j.identifier == ch.identifier).SelectMany(j => j.unitList).FirstOrDefault(u => u.connection == ch.unitConnection);
                if (unit == null) continue;
                // The unit name is replaced only with a non-empty user name. The channel name is
                // replaced only when the channel is found in that unit.
                if (!string.IsNullOrEmpty(unit.nameUser)) ch.unitNameUser = unit.nameUser;
                ChannelType c = unit.channelList.FirstOrDefault(x => x.name == ch.channelName);
                if (c != null) ch.channelNameUser = dictionary.ExcludeTranslation(c.channelTranslations, c.nameUser ?? c.name);
            }
        }

        public static void RenameServerAndJobIdInChannelList(List<ChannelViewType> channels, string server, string sqlServerName, string identifier)
        {
            // Only server and job change; unit and channel names stay, so each channel is then
            // looked up under the same names in the new job.
            foreach (ChannelViewType ch in channels)
            {
                ch.serverIp = server;
                ch.identifier = identifier;
            }
        }
        #endregion

        // server: connection text without catalog. Throws on failure.
        public static void UpdateInTable(string server, string databaseName, string tableName, string columnName, string value, int id, int id2 = 0)
        {
            double d;
            // A value that does not parse in invariant form, such as "1,5" or "", is stored as
            // NULL; "1.5" is stored as 1.5.
            object v = double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? (object)d : DBNull.Value;
            // With id2 at 0 one row is updated. Otherwise the inclusive range id..id2 is updated,
            // so 10 and 12 touch rows 10, 11 and 12.
            string sql = "UPDATE " + T(databaseName, tableName) + " SET " + Q(columnName) + " = @v WHERE " + (id2 == 0 ? "Id = @id" : "Id BETWEEN @id AND @id2");
            Execute(server, sql, "@v", v, "@id", id, "@id2", id2);
        }

        #region schema and JobList
        public bool CheckIfTableExists(string table, ref bool exists)
        {
            try
            {
                // OBJECT_ID with type U finds only user tables. The qualified, bracketed name is
                // accepted as its argument.
                exists = Convert.ToInt32(Scalar(ConnectionString, "SELECT CASE WHEN OBJECT_ID(@t, 'U') IS NULL THEN 0 ELSE 1 END", "@t", T(table))) == 1;
                return true;
            }
            catch (Exception ex) { Log("CheckIfTableExists: " + ex.Message); return false; }
        }

        // Runs dmslib.sql (creates missing tables and columns); returns how many it created.
        private int RunSchema()
        {
            // The schema script is read from the folder that holds the dmslib assembly.
            string path = Path.Combine(Path.GetDirectoryName(typeof(DB).Assembly.Location), SCHEMA_FILE);
            // USE switches to the job database first, so the script's unqualified names land
            // there. If the script yields no row, Convert.ToInt32 of null gives 0.
            return Convert.ToInt32(Scalar(ConnectionString, "USE " + Q(DatabaseName) + ";\r\n" + File.ReadAllText(path)));
        }

        public bool CreateTableJobList()
        {
            // The count is ignored; true only means the script ran.
            try { RunSchema(); return true; }
            catch (Exception ex) { Log("CreateTableJobList: " + ex.Message); return false; }
        }

        public bool UpdateJobListTable(ref bool updated)
        {
            // updated is set only when the script ran, and is true when the script created
            // anything.
            try { updated = RunSchema() > 0; return true; }
            catch (Exception ex) { Log("UpdateJobListTable: " + ex.Message); return false; }
        }

        public void UpdateJobListTable(string identifier, DateTime dt)
        {
            // Failures of this and the next overload are only logged.
            try { Execute(ConnectionString, "UPDATE " + T("JobList") + " SET StartJob = @dt WHERE Identifier = @id", "@dt", dt, "@id", identifier); }
            catch (Exception ex) { Log("UpdateJobListTable: " + ex.Message); }
        }

        public void UpdateJobListTable(string identifier, DateTime dt, double count)
        {
            // Stop time and data size are written in one statement.
            try { Execute(ConnectionString, "UPDATE " + T("JobList") + " SET StopJob = @dt, DataSize = @c WHERE Identifier = @id", "@dt", dt, "@c", count, "@id", identifier); }
            catch (Exception ex) { Log("UpdateJobListTable: " + ex.Message); }
        }

        public bool UpdateJobListTable(string identifier, string newName)
        {
            // True only when a row with that identifier was renamed.
            try { return Execute(ConnectionString, "UPDATE " + T("JobList") + " SET Name = @n WHERE Identifier = @id", "@n", newName, "@id", identifier) > 0; }
            catch (Exception ex) { Log("UpdateJobListTable: " + ex.Message); return false; }
        }

        private const string JOB_COLUMNS = "Id, Identifier, Name, StartJob, StopJob, JobType, DataSize";

        internal static List<JobType> ToJobList(DataTable dt)
        {
            // A NULL JobType or DataSize becomes 0, and a NULL start or stop time becomes
            // default(DateTime).
            return dt.Rows.Cast<DataRow>().Select(r => new JobType
            {
                id = Convert.ToInt32(r["Id"]),
                identifier = Convert.ToString(r["Identifier"]),
                name = Convert.ToString(r["Name"]),
                startJob = ToDateTime(r["StartJob"]),
                stopJob = ToDateTime(r["StopJob"]),
                jobType = r["JobType"] is DBNull ? 0 : Convert.ToInt32(r["JobType"]),
                dataSize = r["DataSize"] is DBNull ? 0 : Convert.ToDouble(r["DataSize"])
            }).ToList();
        }

        // Newest first; empty on error. The flag is kept for the callers' sake.
        public List<JobType> ReadJobList(bool b = true)
        {
            try { return ToJobList(Select(ConnectionString, "SELECT " + JOB_COLUMNS + " FROM " + T("JobList") + " ORDER BY Id DESC")); }
            catch (Exception ex) { Log("ReadJobList: " + ex.Message); return new List<JobType>(); }
        }

        public JobType ReadLastJob()
        {
            // Returns an empty JobType, never null, when there is no job or on error.
            try { return ToJobList(Select(ConnectionString, "SELECT TOP 1 " + JOB_COLUMNS + " FROM " + T("JobList") + " ORDER BY Id DESC")).FirstOrDefault() ?? new JobType(); }
            catch (Exception ex) { Log("ReadLastJob: " + ex.Message); return new JobType(); }
        }

        // Jobs of these types left without a stop time get the last DateTime of their data (or their start).
        public List<JobType> UpdateStopTimes(int[] jobTypes)
        {
            var closed = new List<JobType>();
            // With no job types there is nothing to close and no query runs.
            if (jobTypes == null || jobTypes.Length == 0) return closed;
            try
            {
                var args = new List<object>();
                // One parameter per type: {0, 2} gives IN (@t0,@t1) with @t0 = 0 and @t1 = 2.
                for (int i = 0; i < jobTypes.Length; i++) { args.Add("@t" + i); args.Add(jobTypes[i]); }
                string sql = "SELECT " + JOB_COLUMNS + " FROM " + T("JobList") + " WHERE StopJob IS NULL AND JobType IN (" +
                    string.Join(",", Enumerable.Range(0, jobTypes.Length).Select(i => "@t" + i)) + ")";
                foreach (JobType job in ToJobList(Select(ConnectionString, sql, args.ToArray())))
                {
                    // stop starts at the job's start time and moves to the latest DateTime across
                    // all of its unit tables. A missing or failing table is skipped by the inner
                    // catch.
                    DateTime stop = job.startJob;
                    foreach (UnitType unit in ReadUnitList(job.identifier, null) ?? new List<UnitType>())
                    {
                        try
                        {
                            DateTime last = ToDateTime(Scalar(ConnectionString, "SELECT MAX(DateTime) FROM " + T(GetDataTableName(job.identifier, unit.connection))));
                            if (last > stop) stop = last;
                        }
                        catch { }
                    }
                    // A job with neither a start time nor any data is closed at the current local
                    // time.
                    if (stop == default(DateTime)) stop = DateTime.Now;
                    // Each job is updated on its own. An error part-way leaves the earlier jobs
                    // closed, and only those are returned.
                    Execute(ConnectionString, "UPDATE " + T("JobList") + " SET StopJob = @s WHERE Id = @id", "@s", stop, "@id", job.id);
                    job.stopJob = stop;
                    closed.Add(job);
                }
            }
            catch (Exception ex) { Log("UpdateStopTimes: " + ex.Message); }
            return closed;
        }
        #endregion

        #region units and channels of a job
        internal static List<UnitType> ToUnitList(DataTable dt)
        {
            // Only connection, name and user name are set here; callers fill channelList.
            return dt.Rows.Cast<DataRow>().Select(r => new UnitType
            {
                connection = Convert.ToString(r["Connection"]),
                name = Convert.ToString(r["Name"]),
                nameUser = Convert.ToString(r["NameUser"])
            }).ToList();
        }

        internal static List<ChannelType> ToChannelList(DataTable dt, LngDictionary dictionary, bool translate)
        {
            return dt.Rows.Cast<DataRow>().Select(r =>
            {
                var c = new ChannelType
                {
                    name = Convert.ToString(r["Name"]),
                    nameUser = Convert.ToString(r["NameUser"]),
                    channelTranslations = Convert.ToString(r["Translations"]),
                    unit = Convert.ToString(r["Unit"]),
                    parameters = Convert.ToString(r["Parameters"])
                };
                // A NULL NameUser reads as "" through Convert.ToString, so it falls back to the
                // stored channel name before any translation.
                if (c.nameUser == "") c.nameUser = c.name;
                // With translate false the raw user name is kept, which ChangeChannelName relies
                // on to build its own translation entries.
                if (translate && dictionary != null) c.nameUser = dictionary.ExcludeTranslation(c.channelTranslations, c.nameUser);
                return c;
            }).ToList();
        }

        public List<UnitType> ReadUnitList(string identifier, LngDictionary dictionary)
        {
            // Returns null on error and an empty list for a job without units.
            try { return ToUnitList(Select(ConnectionString, "SELECT Connection, Name, NameUser FROM " + T("JobUnits") + " WHERE Identifier = @id ORDER BY Id", "@id", identifier)); }
            catch (Exception ex) { Log("ReadUnitList: " + ex.Message); return null; }
        }

        public List<ChannelType> ReadChannelList(string identifier, string unitConnection, LngDictionary dictionary, bool translate = true)
        {
            try
            {
                // Ordered by Id, which is insertion order, the same as units.
                return ToChannelList(Select(ConnectionString, "SELECT Name, NameUser, Translations, Unit, Parameters FROM " + T("JobChannels") +
                    " WHERE Identifier = @id AND UnitConnection = @u ORDER BY Id", "@id", identifier, "@u", unitConnection), dictionary, translate);
            }
            catch (Exception ex) { Log("ReadChannelList: " + ex.Message); return null; }
        }

        // New job from an import: the tables of dmslib.sql, the JobList, unit and channel rows, and the data table.
        public bool CreateAllTablesImport(string identifier, UnitListType unit, List<ChannelListType> channels, string unitListDirectory, string jobName, string roleInSystem, LngDictionary dictionary, ref string msg)
        {
            try
            {
                // RunSchema runs outside the transaction, so the base tables exist even if the
                // inserts below are rolled back.
                RunSchema();
                string table = GetDataTableName(identifier, unit.id);
                // Each channel gets a raw column and a _1 twin: P gives ", [P] FLOAT NULL, [P_1]
                // FLOAT NULL".
                string columns = string.Concat(channels.Select(c => ", " + Q(c.name) + " FLOAT NULL, " + Q(c.name + "_1") + " FLOAT NULL"));
                using (var conn = new SqlConnection(ConnectionString))
                {
                    conn.Open();
                    using (SqlTransaction tr = conn.BeginTransaction())
                    {
                        // Every statement runs on the one connection, inside the same transaction.
                        Action<string, object[]> run = (sql, args) =>
                        {
                            using (var cmd = new SqlCommand(sql, conn, tr)) { AddParameters(cmd, args); cmd.ExecuteNonQuery(); }
                        };
                        run("INSERT INTO " + T("JobList") + " (Identifier, Name, StartJob, JobType) VALUES (@id, @n, @s, @t)",
                            new object[] { "@id", identifier, "@n", jobName, "@s", DateTime.Now, "@t", Constants.JOBTYPE_JOB });
                        run("INSERT INTO " + T("JobUnits") + " (Identifier, Connection, Name, NameUser, Manufacturer, ConnectionType) VALUES (@id, @c, @n, @nu, @m, @ct)",
                            new object[] { "@id", identifier, "@c", unit.id, "@n", unit.name, "@nu", unit.nameUser, "@m", unit.manufacturer, "@ct", unit.connectionType });
                        // The user name is written both as NameUser and as the first Translations
                        // text.
                        foreach (ChannelListType c in channels)
                            run("INSERT INTO " + T("JobChannels") + " (Identifier, UnitConnection, Name, NameUser, Translations, Unit) VALUES (@id, @u, @n, @nu, @tr, @un)",
                                new object[] { "@id", identifier, "@u", unit.id, "@n", c.name, "@nu", c.nameUser, "@tr", c.nameUser, "@un", c.unit });
                        // CREATE TABLE is part of the transaction, so after any failure neither
                        // the rows nor the data table remain. Commit is reached only when every
                        // statement succeeded.
                        run("CREATE TABLE " + T(table) + " (Id INT IDENTITY(1,1) PRIMARY KEY, DateTime DATETIME NOT NULL" + columns + ")", new object[0]);
                        tr.Commit();
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                // msg carries the error to the caller. false means nothing of this job was
                // committed.
                msg = ex.Message;
                Log("CreateAllTablesImport: " + ex.Message);
                return false;
            }
        }
        #endregion

        #region import
        public string PrepareDataString(DateTime dt, string[] elements)
        {
            // The quoted time text comes first, then one literal per element through ConvertValue,
            // so elements "1,5" and "x" add ",1.5,null".
            return "'" + DateTimeFunction.ConvertToSqlFormat(dt) + "'" + string.Concat(elements.Select(e => "," + ConvertValue(e)));
        }

        public string PrepareSQLInsertQuery(string table, string channelNames, string data)
        {
            // channelNames must list columns in the same order as the values in data, as
            // PrepareChannelNamesString and PrepareDataString produce them.
            return "INSERT INTO " + T(table) + " (DateTime," + channelNames + ") VALUES (" + data + ")";
        }

        // Runs queries[start .. start+count-1] in order; returns how many ran before the first failure.
        public int ExecuteQueries(List<string> queries, int start, int count)
        {
            int done = 0;
            try
            {
                using (var conn = new SqlConnection(ConnectionString))
                {
                    conn.Open();
                    // done counts completed statements. With start 10 and count 5, a failure at
                    // index 12 returns 2. No transaction is used, so statements already run stay
                    // in place. The loop also stops at the end of the list.
                    for (int i = start; i < start + count && i < queries.Count; i++, done++)
                        using (var cmd = new SqlCommand(queries[i], conn)) cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex) { Log("ExecuteQueries: " + ex.Message); }
            return done;
        }
        #endregion

        #region data tables
        private DataTableInfoType ReadTableInfo(string table, ExportDataFilterType filter)
        {
            var info = new DataTableInfoType();
            // MIN and MAX of Id and DateTime in one query. On an empty table all four are NULL.
            string sql = "SELECT MIN(Id), MAX(Id), MIN(DateTime), MAX(DateTime) FROM " + T(table);
            try
            {
                DataRow r = Select(ConnectionString, sql).Rows[0];
                // The fields keep DataTableInfoType's defaults when the table has no row.
                if (!(r[0] is DBNull))
                {
                    info.startID = Convert.ToInt32(r[0]); info.endID = Convert.ToInt32(r[1]);
                    info.startDateTime = ToDateTime(r[2]); info.endDateTime = ToDateTime(r[3]);
                }
                if (filter != null && filter.dateTimeEnabled)
                {
                    // The filtered values reuse the same query with an inclusive time window.
                    r = Select(ConnectionString, sql + " WHERE DateTime BETWEEN @s AND @e", "@s", filter.startDateTime, "@e", filter.endDateTime).Rows[0];
                    if (!(r[0] is DBNull))
                    {
                        info.startFilteredID = Convert.ToInt32(r[0]); info.endFilteredID = Convert.ToInt32(r[1]);
                        info.startFilteredDateTime = ToDateTime(r[2]); info.endFilteredDateTime = ToDateTime(r[3]);
                    }
                }
            }
            catch (Exception ex) { Log("ReadTablesInfo: " + ex.Message); }
            return info;
        }

        public List<DataTableInfoType> ReadTablesInfo(JobType job, LngDictionary dictionary)
        {
            return ReadTablesInfo(job, null, dictionary);
        }

        // One entry per unit of the job (-1 = no rows or no answer).
        public List<DataTableInfoType> ReadTablesInfo(JobType job, ExportDataFilterType filter, LngDictionary dictionary)
        {
            // Units are read only when the job has none loaded, and the list read is stored on the
            // job.
            if (job.unitList.Count == 0) job.unitList = ReadUnitList(job.identifier, dictionary) ?? new List<UnitType>();
            return job.unitList.Select(u => ReadTableInfo(GetDataTableName(job.identifier, u.connection), filter)).ToList();
        }

        public bool TryReadTopIdsAllChannels(List<ChannelViewType> channels, out List<int> topIds)
        {
            return TryReadTopIds(channels, null, out topIds);
        }

        public bool TryReadTopIdsAllChannels(List<ChannelViewType> channels, DateTime end, out List<int> topIds)
        {
            return TryReadTopIds(channels, end, out topIds);
        }

        // Per channel the highest Id of its data table (-1 when it has no row); false on error.
        private bool TryReadTopIds(List<ChannelViewType> channels, DateTime? end, out List<int> topIds)
        {
            topIds = new List<int>();
            try
            {
                foreach (ChannelViewType ch in channels)
                {
                    // With an end time, the top Id is the last row at or before it; without one,
                    // the last row overall. A missing table throws and ends the whole call with
                    // false.
                    object o = Scalar(ConnectionString, "SELECT MAX(Id) FROM " + T(GetDataTableName(ch.identifier, ch.unitConnection)) +
                        (end.HasValue ? " WHERE DateTime <= @end" : ""), "@end", end);
                    // An empty table, or one with no row at or before end, gives -1.
                    topIds.Add(o is DBNull || o == null ? -1 : Convert.ToInt32(o));
                }
                return true;
            }
            catch (Exception ex) { Log("TryReadTopIdsAllChannels: " + ex.Message); return false; }
        }

        internal static List<DataPoint> ToDataPoints(DataTable dt)
        {
            // Rows whose value is NULL are dropped, so a channel's list can be shorter than the
            // rows read.
            return dt.Rows.Cast<DataRow>().Where(r => !(r[2] is DBNull)).Select(r => new DataPoint
            {
                recordId = Convert.ToInt32(r[0]),
                dateTime = ToDateTime(r[1]),
                value = Convert.ToDouble(r[2], CultureInfo.InvariantCulture)
            }).ToList();
        }

        // Rows after previousIds[i] up to topId per channel; previousIds advance to the last Id read.
        public bool ReadDataAllChannelsIndependent(List<int> previousIds, List<ChannelViewType> channels, bool modified, int topId, out bool rowsRead, out List<List<DataPoint>> data)
        {
            rowsRead = false;
            data = new List<List<DataPoint>>();
            try
            {
                for (int i = 0; i < channels.Count; i++)
                {
                    string col = ValueColumn(channels[i].channelName, modified);
                    // Reads only Ids in (previous, top]: previous 100 and top 150 read rows 101 to
                    // 150.
                    DataTable dt = Select(ConnectionString, "SELECT Id, DateTime, " + col + " FROM " + T(GetDataTableName(channels[i].identifier, channels[i].unitConnection)) +
                        " WHERE Id > @prev AND Id <= @top ORDER BY Id", "@prev", previousIds[i], "@top", topId);
                    data.Add(ToDataPoints(dt));
                    if (dt.Rows.Count > 0)
                    {
                        rowsRead = true;
                        // previousIds is updated in place from the last row read, even one whose
                        // value was NULL, so the next call starts after it.
                        previousIds[i] = Convert.ToInt32(dt.Rows[dt.Rows.Count - 1][0]);
                    }
                }
                return true;
            }
            catch (Exception ex) { Log("ReadDataAllChannelsIndependent: " + ex.Message); return false; }
        }

        // The row with that id: one value per channel (the corrected _1 value where modified and one is stored, NaN for none);
        // false when there is no such row.
        public bool ReadDataLineAllChannelsAt(int id, List<ChannelViewType> channels, bool modified, out List<float> values, out DateTime time)
        {
            values = new List<float>();
            time = default(DateTime);
            try
            {
                foreach (ChannelViewType ch in channels)
                {
                    DataTable dt = Select(ConnectionString, "SELECT DateTime, " + ValueColumn(ch.channelName, modified) + " FROM " + T(GetDataTableName(ch.identifier, ch.unitConnection)) + " WHERE Id = @id", "@id", id);
                    // Stops at the first channel whose table lacks the row, leaving values partly
                    // filled.
                    if (dt.Rows.Count == 0) return false;
                    // time is overwritten for each channel, so it ends as the last channel's
                    // DateTime for that Id.
                    time = ToDateTime(dt.Rows[0][0]);
                    values.Add(dt.Rows[0][1] is DBNull ? float.NaN : Convert.ToSingle(dt.Rows[0][1], CultureInfo.InvariantCulture));
                }
                // An empty channel list gives false.
                return values.Count > 0;
            }
            catch (Exception ex) { Log("ReadDataLineAllChannelsAt: " + ex.Message); return false; }
        }

        private List<int> ReadIds(string sql, params object[] args)
        {
            // Any error gives an empty list, the same as a range with no rows.
            try { return Select(ConnectionString, sql, args).Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r[0])).ToList(); }
            catch (Exception ex) { Log("ReadFilteredIds: " + ex.Message); return new List<int>(); }
        }

        public List<int> ReadFilteredIds(string table, DateTime start, DateTime stop)
        {
            // Both times are inclusive, and the result is in Id order.
            return ReadIds("SELECT Id FROM " + T(table) + " WHERE DateTime BETWEEN @s AND @e ORDER BY Id", "@s", start, "@e", stop);
        }

        // The first count ids of the range, in order.
        public List<int> ReadFilteredIds(string table, DateTime start, DateTime stop, int count)
        {
            // TOP takes the parameter in parentheses. The Id order makes these the earliest rows
            // of the range.
            return ReadIds("SELECT TOP (@n) Id FROM " + T(table) + " WHERE DateTime BETWEEN @s AND @e ORDER BY Id", "@n", count, "@s", start, "@e", stop);
        }

        // The first id of each period h:m:s over the range.
        public List<int> ReadFilteredIds(string table, DateTime start, DateTime stop, int h, int m, int s)
        {
            // 0 h 1 m 30 s gives 90. A zero or negative period becomes 1 second.
            int period = Math.Max(h * 3600 + m * 60 + s, 1);
            // Rows are grouped by whole seconds since start divided by the period, so with 90, a
            // row 100 s in falls in group 1. The smallest Id of each group is kept, and periods
            // without rows give nothing.
            return ReadIds("SELECT MIN(Id) FROM " + T(table) + " WHERE DateTime BETWEEN @s AND @e GROUP BY DATEDIFF(SECOND, @s, DateTime) / @p ORDER BY MIN(Id)",
                "@s", start, "@e", stop, "@p", period);
        }

        internal static List<List<string>> ToRows(DataTable dt)
        {
            // Each cell goes through ToText, so NULL becomes "".
            return dt.Rows.Cast<DataRow>().Select(r => r.ItemArray.Select(ToText).ToList()).ToList();
        }

        // A corrected twin [ch_1] stays NULL until corrected; read beside [ch], it then gives the raw value.
        internal static string SelectColumns(List<string> columns)
        {
            // Columns [P, P_1] give "[P],ISNULL([P_1],[P]) AS [P_1]". A P_1 whose P is not in the
            // list is read as it is.
            return string.Join(",", columns.Select(c => c.EndsWith("_1") && columns.Contains(c.Substring(0, c.Length - 2))
                ? "ISNULL(" + Q(c) + "," + Q(c.Substring(0, c.Length - 2)) + ") AS " + Q(c) : Q(c)));
        }

        // Rows fromId..toId as text in column order; null on error. a and b are kept for the callers' sake.
        public void ReadDataInclId(string table, List<string> columns, int fromId, int toId, int a, int b, out List<List<string>> data)
        {
            try
            {
                // fromId and toId are both inclusive.
                data = ToRows(Select(ConnectionString, "SELECT " + SelectColumns(columns) + " FROM " + T(table) +
                    " WHERE Id BETWEEN @from AND @to ORDER BY Id", "@from", fromId, "@to", toId));
            }
            catch (Exception ex) { Log("ReadDataInclId: " + ex.Message); data = null; }
        }

        // Aggregate bookmark.Function.Key (MIN, MAX, AVG, FIRST, LAST) of ch1 within start/end;
        // with bookmark.Where only rows where ch2 is above zero count. False when there is no value.
        public bool GetValue(SpecialBookmarks.SpecialBookmarkType bookmark, ChannelViewType ch1, ChannelViewType ch2, bool useStart, DateTime start, bool useEnd, DateTime end, ref double value)
        {
            try
            {
                // The key is upper-cased, so max and MAX behave the same. It is used as the SQL
                // aggregate, except FIRST and LAST, which take TOP 1 in Id order.
                string key = (bookmark.Function.Key ?? "").ToUpperInvariant();
                string col = "a." + Q(ch1.channelName);
                bool first = key == "FIRST", last = key == "LAST";
                string sel = first || last ? "TOP 1 " + col : key + "(" + col + ")";
                string from = T(GetDataTableName(ch1.identifier, ch1.unitConnection)) + " a";
                // NULL values never count, so FIRST and LAST skip rows without a reading.
                var where = new List<string> { col + " IS NOT NULL" };
                if (bookmark.Where && ch2 != null)
                {
                    // For a channel of the same unit, ch2 is read from the same row as ch1.
                    string b = "a.";
                    if (ch2.unitConnection != ch1.unitConnection)
                    {
                        // A ch2 of another unit is joined on equal DateTime, so only rows whose
                        // times match exactly in both tables remain.
                        from += " JOIN " + T(GetDataTableName(ch2.identifier, ch2.unitConnection)) + " b ON b.DateTime = a.DateTime";
                        b = "b.";
                    }
                    where.Add(b + Q(ch2.channelName) + " > 0");
                }
                if (useStart) where.Add("a.DateTime >= @s");
                if (useEnd) where.Add("a.DateTime <= @e");
                // LAST with useEnd gives SELECT TOP 1 a.[P] FROM [db].dbo.[X_U] a WHERE a.[P] IS
                // NOT NULL AND a.DateTime <= @e ORDER BY a.Id DESC.
                string sql = "SELECT " + sel + " FROM " + from + " WHERE " + string.Join(" AND ", where)
                    + (first ? " ORDER BY a.Id" : last ? " ORDER BY a.Id DESC" : "");
                // @s and @e are always passed, and are used only when their conditions were added.
                object o = Scalar(ConnectionString, sql, "@s", start, "@e", end);
                // No matching row gives null for TOP 1 and NULL for an aggregate; both mean there
                // is no value, and value is left unchanged.
                if (o == null || o is DBNull) return false;
                value = Convert.ToDouble(o, CultureInfo.InvariantCulture);
                return true;
            }
            catch (Exception ex) { Log("GetValue: " + ex.Message); return false; }
        }
        #endregion
    }
}
