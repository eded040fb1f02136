/*
 * Copies one job between the database and a tab-separated text archive, in both directions.
 * ArchiveJob reads the job's metadata rows and then, for each unit, streams that unit's data table
 * into the file, tagging every line with a record kind. RetrieveJob reads such a file line by line
 * and turns each kind back into an INSERT, a CREATE TABLE, or a buffered row for bulk copy. Escape
 * and Unescape are the shared field encoding that both paths rely on. The status event reports
 * progress as a table name and a percentage, and ends with an empty name at 100.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace dmslib
{
    // Job archive files (written by BackupDatabase, read back by RetrieveJob). UTF-8 text, one record a line,
    // fields tab-separated with \ \t \n \r escaped; an empty field is NULL:
    //   JOB identifier name start stop jobType dataSize | UNIT connection name nameUser manufacturer connectionType
    //   CHANNEL unit name nameUser translations unit parameters | PROPERTY name value key
    //   EVENT datetime modificationUtc text sender type state deleted readOnly
    //   COLUMNS unit DateTime col ... | ROW unit dateTime value ...
    public class DBArchive
    {
        /// <summary>
        /// Receives the table being worked on and a percentage from 0 to 100; each method raises it
        /// with an empty name and 100 when it succeeds.
        /// </summary>
        public delegate void StatusHandler(string tableName, double percentDone);
        public event StatusHandler status;
        private DB db;

        public DBArchive(DB db)
        {
            this.db = db;
        }

        /// <summary>
        /// Builds a table reference by passing the database name of db to DB.T, so every query
        /// targets the same database as the connection string.
        /// </summary>
        private string t(string table) { return DB.T(db.DatabaseName, table); }

        /// <summary>
        /// Writes booleans as "1"/"0", which RetrieveJob compares against "1". Backslashes are
        /// doubled before tab, newline and carriage return are replaced, so the added escapes are
        /// not doubled again: a\tb becomes a\\tb.
        /// </summary>
        internal static string Escape(object o)
        {
            string s = o is bool ? ((bool)o ? "1" : "0") : DB.ToText(o);
            return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
        }

        /// <summary>
        /// Reverses Escape by reading a backslash together with the next character, so "\\\\"
        /// yields one backslash and "\\t" yields a tab. An unknown escape yields the character
        /// itself, and a backslash at the very end is kept as is.
        /// </summary>
        internal static string Unescape(string s)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (c == '\\' && i + 1 < s.Length)
                {
                    c = s[++i];
                    // Maps t, n and r to their control characters; any other character is taken
                    // literally, which covers the escaped backslash.
                    c = c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c;
                }
                sb.Append(c);
            }
            return sb.ToString();
        }

        private static string Line(string kind, IEnumerable<object> fields)
        {
            // Every field is escaped, so real tabs never occur inside a field and splitting the
            // line on tab recovers the fields exactly.
            return kind + "\t" + string.Join("\t", fields.Select(Escape));
        }

        private static object Date(string s)
        {
            // An empty field becomes NULL. Any other text must match DB.DATETIME_FORMAT in the
            // invariant culture, or ParseExact throws and RetrieveJob returns false.
            return s == "" ? (object)DBNull.Value : DateTime.ParseExact(s, DB.DATETIME_FORMAT, CultureInfo.InvariantCulture);
        }

        private static object Null(string s) { return s == "" ? (object)DBNull.Value : s; }

        // Writes the job (rows of JobList, JobUnits, JobChannels, JobProperties, JobEvents and its data tables) to a file.
        internal bool ArchiveJob(JobType job, string archiveFilepath, ref string error, CancellationToken token)
        {
            try
            {
                string cs = db.ConnectionString;
                // Shared parameter list (name, value) for the metadata queries, all of which
                // filter on the job identifier.
                object[] id = { "@id", job.identifier };
                using (var w = new StreamWriter(archiveFilepath, false, new UTF8Encoding(false)))
                {
                    // A default StopJob is written as null, so it is stored as NULL again on
                    // retrieve.
                    w.WriteLine(Line("JOB", new object[] { job.identifier, job.name, job.startJob, job.stopJob == default(DateTime) ? null : (object)job.stopJob, job.jobType, job.dataSize }));
                    // The unit rows are kept because the loop below uses their first column,
                    // Connection, to find each unit's data table.
                    var units = DB.Select(cs, "SELECT Connection, Name, NameUser, Manufacturer, ConnectionType FROM " + t("JobUnits") + " WHERE Identifier = @id ORDER BY Id", id);
                    foreach (DataRow r in units.Rows) w.WriteLine(Line("UNIT", r.ItemArray));
                    foreach (DataRow r in DB.Select(cs, "SELECT UnitConnection, Name, NameUser, Translations, Unit, Parameters FROM " + t("JobChannels") + " WHERE Identifier = @id ORDER BY Id", id).Rows)
                        w.WriteLine(Line("CHANNEL", r.ItemArray));
                    foreach (DataRow r in DB.Select(cs, "SELECT PropertyName, PropertyValue, PropertyKey FROM " + t("JobProperties") + " WHERE Identifier = @id ORDER BY ID", id).Rows)
                        w.WriteLine(Line("PROPERTY", r.ItemArray));
                    foreach (DataRow r in DB.Select(cs, "SELECT Datetime, ModificationDateTimeUTC, Text, SenderName, TypeOfEvent, EventState, Deleted, IsReadOnly FROM " + t("JobEvents") + " WHERE Identifier = @id ORDER BY Id", id).Rows)
                        w.WriteLine(Line("EVENT", r.ItemArray));
                    // Data sections come after all metadata, so on retrieve every UNIT line is
                    // seen before any COLUMNS or ROW line.
                    for (int u = 0; u < units.Rows.Count; u++)
                    {
                        string unit = Convert.ToString(units.Rows[u][0]);
                        string table = DB.GetDataTableName(job.identifier, unit);
                        // Progress counts finished units: with 4 units, the second one reports 25.
                        status?.Invoke(table, 100.0 * u / units.Rows.Count);
                        using (var conn = new SqlConnection(cs))
                        using (var cmd = new SqlCommand("SELECT * FROM " + t(table) + " ORDER BY Id", conn))
                        {
                            conn.Open();
                            using (SqlDataReader reader = cmd.ExecuteReader())
                            {
                                // Ordinals 1..FieldCount-1 skip column 0. On retrieve that skipped
                                // column is recreated as an identity Id, and column 1 becomes the
                                // DateTime column.
                                var cols = Enumerable.Range(1, reader.FieldCount - 1).ToList();
                                w.WriteLine(Line("COLUMNS", new object[] { unit }.Concat(cols.Select(reader.GetName))));
                                while (reader.Read())
                                {
                                    // Cancellation is checked once per data row; the resulting
                                    // exception reaches the catch below, which deletes the partial
                                    // file.
                                    token.ThrowIfCancellationRequested();
                                    w.WriteLine(Line("ROW", new object[] { unit }.Concat(cols.Select(reader.GetValue))));
                                }
                            }
                        }
                    }
                }
                status?.Invoke("", 100);
                return true;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                // Removes the incomplete archive so that a failed run leaves no file behind;
                // errors from the delete itself are ignored.
                try { File.Delete(archiveFilepath); } catch { }
                return false;
            }
        }

        // Recreates the job of an archive file in the database of db; false with error text when it cannot.
        public bool RetrieveJob(string archiveFilepath, ref string error, CancellationToken token)
        {
            try
            {
                if (!File.Exists(archiveFilepath)) { error = "File not found: " + archiveFilepath; return false; }
                // RetrieveJob stops if the job tables cannot be created.
                if (!db.CreateTableJobList()) { error = "Cannot create the tables of " + DB.SCHEMA_FILE; return false; }
                string cs = db.ConnectionString;
                string identifier = null;
                var tables = new Dictionary<string, DataTable>();
                using (var conn = new SqlConnection(cs))
                using (var reader = new StreamReader(archiveFilepath, Encoding.UTF8))
                {
                    conn.Open();
                    // All inserts share the one open connection and go through DB.AddParameters
                    // with (name, value) pairs.
                    Action<string, object[]> run = (sql, args) =>
                    {
                        using (var cmd = new SqlCommand(sql, conn)) { DB.AddParameters(cmd, args); cmd.ExecuteNonQuery(); }
                    };
                    // Bulk-copies the buffered rows, mapping columns by name so the identity Id
                    // column is left to the server, then clears the buffer for reuse.
                    Action<DataTable> flush = dt =>
                    {
                        using (var bulk = new SqlBulkCopy(conn) { DestinationTableName = dt.TableName })
                        {
                            foreach (DataColumn c in dt.Columns) bulk.ColumnMappings.Add(c.ColumnName, c.ColumnName);
                            bulk.WriteToServer(dt);
                        }
                        // Progress is the byte position of the underlying stream over its length;
                        // StreamReader buffers, so the position runs ahead of the line being
                        // parsed. Math.Max avoids dividing by zero for an empty file.
                        status?.Invoke(dt.TableName, 100.0 * reader.BaseStream.Position / Math.Max(1, reader.BaseStream.Length));
                        dt.Rows.Clear();
                    };
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        token.ThrowIfCancellationRequested();
                        if (line == "") continue;
                        string[] f = line.Split('\t').Select(Unescape).ToArray();
                        // The first non-empty line must be JOB; any other kind means the file is
                        // rejected before anything is written.
                        if (identifier == null && f[0] != "JOB") { error = "Not a job archive: " + archiveFilepath; return false; }
                        switch (f[0])
                        {
                            case "JOB":
                                identifier = f[1];
                                bool exists;
                                // Refuses to overwrite. The job counts as existing only when the
                                // check succeeds and also reports true.
                                if (DB.CheckIfIdentifierExists(identifier, cs, db.DatabaseName, out exists) && exists) { error = "Job " + identifier + " exists already"; return false; }
                                run("INSERT INTO " + t("JobList") + " (Identifier, Name, StartJob, StopJob, JobType, DataSize) VALUES (@id, @n, @s, @e, @t, @d)",
                                    new object[] { "@id", identifier, "@n", f[2], "@s", Date(f[3]), "@e", Date(f[4]), "@t", int.Parse(f[5]), "@d", double.Parse(f[6], CultureInfo.InvariantCulture) });
                                break;
                            case "UNIT":
                                run("INSERT INTO " + t("JobUnits") + " (Identifier, Connection, Name, NameUser, Manufacturer, ConnectionType) VALUES (@id, @a, @b, @c, @d, @e)",
                                    new object[] { "@id", identifier, "@a", f[1], "@b", Null(f[2]), "@c", Null(f[3]), "@d", Null(f[4]), "@e", Null(f[5]) });
                                break;
                            case "CHANNEL":
                                run("INSERT INTO " + t("JobChannels") + " (Identifier, UnitConnection, Name, NameUser, Translations, Unit, Parameters) VALUES (@id, @a, @b, @c, @d, @e, @f)",
                                    new object[] { "@id", identifier, "@a", f[1], "@b", f[2], "@c", Null(f[3]), "@d", Null(f[4]), "@e", Null(f[5]), "@f", Null(f[6]) });
                                break;
                            case "PROPERTY":
                                run("INSERT INTO " + t("JobProperties") + " (Identifier, PropertyName, PropertyValue, PropertyKey) VALUES (@id, @a, @b, @c)",
                                    new object[] { "@id", identifier, "@a", f[1], "@b", Null(f[2]), "@c", Null(f[3]) });
                                break;
                            case "EVENT":
                                run("INSERT INTO " + t("JobEvents") + " (Identifier, Datetime, ModificationDateTimeUTC, Text, SenderName, TypeOfEvent, EventState, Deleted, IsReadOnly) VALUES (@id, @a, @b, @c, @d, @e, @f, @g, @h)",
                                    new object[] { "@id", identifier, "@a", Date(f[1]), "@b", Date(f[2]), "@c", Null(f[3]), "@d", Null(f[4]), "@e", int.Parse(f[5]), "@f", int.Parse(f[6]), "@g", f[7] == "1", "@h", f[8] == "1" });
                                break;
                            case "COLUMNS":
                                // f[1] is the unit connection, f[2] is the name of the date
                                // column, and f[3] onward are the value columns, so a line
                                // "COLUMNS u1 DateTime a b" creates two FLOAT columns.
                                string table = t(DB.GetDataTableName(identifier, f[1]));
                                run("CREATE TABLE " + table + " (Id INT IDENTITY(1,1) PRIMARY KEY, DateTime DATETIME NOT NULL" +
                                    string.Concat(f.Skip(3).Select(c => ", " + DB.Q(c) + " FLOAT NULL")) + ")", new object[0]);
                                var dt = new DataTable(table);
                                dt.Columns.Add(f[2], typeof(DateTime));
                                foreach (string c in f.Skip(3)) dt.Columns.Add(c, typeof(double));
                                // Keyed by unit, so ROW lines find their buffer; a ROW for a unit
                                // with no earlier COLUMNS line throws KeyNotFoundException.
                                tables[f[1]] = dt;
                                break;
                            case "ROW":
                                DataTable data = tables[f[1]];
                                DataRow row = data.NewRow();
                                row[0] = Date(f[2]);
                                // Field i goes into column i-2, so f[3] fills column 1, the first
                                // value column after the date; an empty field is stored as NULL.
                                for (int i = 3; i < f.Length; i++) row[i - 2] = f[i] == "" ? (object)DBNull.Value : double.Parse(f[i], CultureInfo.InvariantCulture);
                                data.Rows.Add(row);
                                // Rows are flushed in batches of 1000 to bound memory use.
                                if (data.Rows.Count >= 1000) flush(data);
                                break;
                        }
                    }
                    // Writes each unit's last partial batch once the whole file has been read.
                    foreach (DataTable dt in tables.Values) if (dt.Rows.Count > 0) flush(dt);
                }
                status?.Invoke("", 100);
                // Reaching this point with no identifier means no non-empty line was read.
                if (identifier == null) error = "Empty archive: " + archiveFilepath;
                return identifier != null;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
        }
    }
}
