/*
 * Tests units, unit lists, event filtering, name and SQL text helpers, and the database code
 * without a running SQL Server. The constructor reserves a free loopback port, releases it, and
 * builds a connection string for that port. As a result every database call fails quickly with a
 * connection error. The last test checks that each method turns that failure into its expected
 * error result and that the whole run stays under a minute. Table builds in-memory DataTables for
 * the event test, and ShippedUnits points at the unit file copied next to the test assembly.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using dmslib;
using Xunit;

namespace dmslib.Tests
{
    public class DbTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "dbtests_" + Guid.NewGuid().ToString("N"));
        readonly MainData mainData;
        readonly string closed;

        public DbTests()
        {
            Directory.CreateDirectory(dir);
            // Port 0 lets the operating system choose a free port. Stopping the listener frees
            // that port, so a connection attempt is refused at once instead of hanging.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            // No server answers on this port; "host\instance,port" skips the instance lookup.
            mainData = new MainData { mainDirectoryPath = dir, SQLServerName = "DMSSERVER," + port, SQLDatabaseName = "DMS", SQLAdminName = "sa", SQLAdminPassword = "x;Connect Timeout=1" };
            // The connection string is built once here and shared by every test that creates a DB
            // instance.
            closed = DB.GetConnectionString("127.0.0.1", mainData);
        }

        public void Dispose() { try { Directory.Delete(dir, true); } catch { } }

        /// <summary>
        /// The unit file has to be copied into the uf folder of the build output for these tests to
        /// find it.
        /// </summary>
        static string ShippedUnits => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "uf", "UnitConverter.txt");

        [Fact]
        public void UnitConverter_ShippedFileConvertsBothWaysAndRoundTrips()
        {
            Assert.True(UnitConverter.CheckUnitConverterFile(ShippedUnits));
            var uc = new UnitConverter(ShippedUnits);
            // GetValue(null) reads a static field. Every unit string that BottomHoleSettings.Units
            // declares must be known to the shipped file.
            foreach (var f in typeof(BottomHoleSettings.Units).GetFields())
                Assert.NotNull(uc.GetUnitParameters((string)f.GetValue(null)));
            double v;
            // 10 ft × 0.3048 = 3.048 m, and the reverse conversion must give back 10, both checked
            // to nine decimals.
            Assert.True(uc.TryCalculateValue(10, "ft", "m", out v)); Assert.Equal(3.048, v, 9);
            Assert.True(uc.TryCalculateValue(3.048, "m", "ft", out v)); Assert.Equal(10, v, 9);
            // This conversion has an offset: (212 − 32) × 5/9 = 100 °C, and 100 × 9/5 + 32 = 212
            // °F.
            Assert.True(uc.TryCalculateValue(212, "°F", "°C", out v)); Assert.Equal(100, v, 9);
            Assert.True(uc.TryCalculateValue(100, "°C", "°F", out v)); Assert.Equal(212, v, 9);
            // An unknown target unit gives false instead of throwing.
            Assert.False(uc.TryCalculateValue(1, "ft", "nounit", out v));

            Assert.Equal("", uc.GetDefaultUnit("length")); // shipped without defaults: DMS asks for a unit system
            // The unit system switches the length default (met gives m, oil gives ft).
            // SetAsDefaultUnit then changes only the size that mm belongs to.
            uc.SetDefaultUnits(UnitConverter.UnitSystem.met);
            Assert.Equal("m", uc.GetDefaultUnit("length"));
            uc.SetDefaultUnits(UnitConverter.UnitSystem.oil);
            Assert.Equal("ft", uc.GetDefaultUnit("length"));
            uc.SetAsDefaultUnit("mm");
            Assert.Equal("mm", uc.GetDefaultUnit("length"));

            string copy = Path.Combine(dir, "UnitConverter.txt");
            // The written copy must read back unchanged, and a converter built from it must have
            // the same number of physical sizes.
            uc.WriteUnitListToFile(uc.unitList, copy);
            var back = uc.GetUnitListFromFile(copy);
            Assert.False(uc.CheckIfDifferent(uc.unitList, back));
            Assert.Equal(uc.GetPhysicalSizes().Count, new UnitConverter(copy).GetPhysicalSizes().Count);

            // Appending one two-field line makes the whole file invalid. A missing file is also
            // reported as invalid rather than throwing.
            File.AppendAllText(copy, "broken\tline\n");
            Assert.False(UnitConverter.CheckUnitConverterFile(copy));
            Assert.False(UnitConverter.CheckUnitConverterFile(Path.Combine(dir, "missing.txt")));
        }

        [Fact]
        public void UnitList_FilesAndParameters()
        {
            var ul = new UnitList();
            string path = Path.Combine(dir, "UnitList.txt");
            ul.WriteToFile(path, new List<UnitListType> { new UnitListType { id = "DMH1", name = "Pump", nameUser = "de-DE=Pumpe", channelListFilename = "dmh1.txt", ethIP = "127.0.0.1" } });
            // The list starts with one empty entry, and the join below expects exactly one unit,
            // so reading must replace the list's contents rather than append to them.
            var units = new List<UnitListType> { new UnitListType() };
            ul.ReadFromFile(path, units, null);
            Assert.Equal("DMH1|Pump|de-DE=Pumpe|dmh1.txt|127.0.0.1", string.Join("|", units.Select(u => u.id + "|" + u.name + "|" + u.nameUser + "|" + u.channelListFilename + "|" + u.ethIP)));

            // The same path is reused, so the channel list overwrites the unit list written above.
            ul.WriteChannelListToFile(path, new List<ChannelListType> { new ChannelListType { name = "P", nameUser = "", unit = "bar" } });
            Assert.Equal("bar", ul.ReadChannelList(path).Single().unit);

            object o;
            // "color" finds "Color" after the "; " separator, so the key match ignores case and
            // surrounding spaces.
            Assert.True(UnitList.GetFromParameters("Total=1; Color=#FF00FF00", "color", UnitList.OutputValueTypes.Normal, out o));
            Assert.Equal("#FF00FF00", o);
            Assert.False(UnitList.GetFromParameters(null, "Virtual", UnitList.OutputValueTypes.Normal, out o));
        }

        /// <summary>
        /// Column names are split at commas and trimmed. Null cells are stored as DBNull.Value, the
        /// form that database reads produce.
        /// </summary>
        static DataTable Table(string columns, params object[][] rows)
        {
            var dt = new DataTable();
            foreach (string c in columns.Split(',')) dt.Columns.Add(c.Trim());
            foreach (var r in rows) dt.Rows.Add(r.Select(x => x ?? DBNull.Value).ToArray());
            return dt;
        }

        [Fact]
        public void Results_ActiveEventsAndCorrectedColumns()
        {
            var start = new DateTime(2026, 1, 2, 3, 4, 5);
            // The expected SQL reads the corrected column P1_1 through ISNULL, falling back to P1
            // wherever no correction is stored.
            Assert.Equal("[Id],[P1],ISNULL([P1_1],[P1]) AS [P1_1]", DB.SelectColumns(new List<string> { "Id", "P1", "P1_1" }));

            // Rows 1 and 2 share sender P1 and type 3 with states 1 and 0; row 3 is a state-1
            // event for P2.
            var events = EventLogger.ToEvents(Table("Id,Datetime,ModificationDateTimeUTC,Text,SenderName,TypeOfEvent,EventState,Deleted,IsReadOnly",
                new object[] { 1, start, start, "high", "P1", 3, 1, false, false },
                new object[] { 2, start, start, "back", "P1", 3, 0, false, false },
                new object[] { 3, start, start, "alert", "P2", 4, 1, false, true }));
            // Only row 3 is expected to stay active, so the state-0 row clears the state-1 row
            // with the same sender and type.
            Assert.Equal(new[] { 3 }, EventLogger.GetActiveEvents(events).Select(e => e.databaseID));
        }

        [Fact]
        public void Names_TextsAndChecksWithoutServer()
        {
            // The identifier is the time formatted as yyyyMMdd_HHmmss, and the table name adds an
            // underscore and the connection.
            Assert.Equal("20260102_030405", DB.GetIdentifier(new DateTime(2026, 1, 2, 3, 4, 5)));
            Assert.Equal("20260102_030405_IMP", DB.GetDataTableName("20260102_030405", "IMP"));
            // A decimal comma becomes a dot. Text, NaN and the infinities become the SQL word
            // null.
            Assert.Equal("1.5", DB.ConvertValue("1,5"));
            Assert.Equal("null", DB.ConvertValue("abc"));
            Assert.Equal(new[] { "null", "null", "null" }, new[] { "NaN", "Infinity", "-Infinity" }.Select(DB.ConvertValue));
            // A ] inside a name is doubled, which is SQL Server's escape inside brackets.
            Assert.Equal("[a],[b]]c]", DB.PrepareChannelNamesString(new List<ChannelListType> { new ChannelListType { name = "a" }, new ChannelListType { name = "b]c" } }));
            var db = new DB(closed, mainData);
            // The expected text prefixes the table with the database name from mainData and dbo,
            // and always puts a DateTime column first.
            Assert.Equal("INSERT INTO [DMS].dbo.[t] (DateTime,[a]) VALUES ('x',1)", db.PrepareSQLInsertQuery("t", "[a]", "'x',1"));
            // An empty value string is expected to be written as null.
            Assert.EndsWith(",1.5,null", db.PrepareDataString(new DateTime(2026, 1, 2), new[] { "1.5", "" }));
            // pc is passed twice but appears once in the result, followed by the entry from the
            // extra list.
            Assert.Equal(new[] { "pc", "pc2" }, DB.GetServerList("pc", "", "pc", new List<string> { "pc2" }, "DMSSERVER").Select(s => s.ip));
            // Collection initializers call Add on the lists that the constructors create, so
            // unitList and channelList must already be non-null.
            var job = new JobType { unitList = { new UnitType { connection = "IMP", channelList = { new ChannelType { name = "P1" } } } } };
            Assert.True(DB.CheckIfChannelExistInChoosenJob(new ChannelViewType { unitConnection = "IMP", channelName = "P1" }, job));
            // Matching needs both the connection and the channel name; the same channel under DC
            // is not found.
            Assert.False(DB.CheckIfChannelExistInChoosenJob(new ChannelViewType { unitConnection = "DC", channelName = "P1" }, job));
        }

        [Fact]
        public void DbMethods_NoServerAnswers_GiveTheirErrorResults()
        {
            // The stopwatch is checked at the end so that no call can sit on a long connection
            // timeout unnoticed.
            var sw = Stopwatch.StartNew();
            var db = new DB(closed, mainData);
            bool b = false; string msg = "";
            var ch = new List<ChannelViewType> { new ChannelViewType { serverIp = "127.0.0.1", identifier = "20260102_030405", unitConnection = "IMP", channelName = "P1" } };
            // static checks swallow the error; UpdateInTable throws it
            Assert.False(DB.CheckIfIdentifierExists("x", closed, "DMS", out b));
            Assert.Throws<System.Data.SqlClient.SqlException>(() => DB.UpdateInTable(closed, "DMS", "t", "P1_1", "1.5", 1));
            // the instance methods log it and answer false, null, empty, a default, a count or a message
            Assert.False(db.CheckIfTableExists("JobList", ref b));
            Assert.Contains("CheckIfTableExists: ", File.ReadAllText(MyLog.Filename(mainData)));
            Assert.Null(db.ReadUnitList("x", null));
            Assert.Empty(db.ReadJobList());
            // One entry per unit is expected, with startID -1 marking a table whose information
            // could not be read.
            Assert.Equal(-1, db.ReadTablesInfo(new JobType { identifier = "x", unitList = { new UnitType { connection = "IMP" } } }, null).Single().startID);
            // With no server, none of the queries counts as executed.
            Assert.Equal(0, db.ExecuteQueries(new List<string> { "SELECT 1" }, 0, 1));
            Assert.False(db.CreateAllTablesImport("x", new UnitListType { id = "IMP" }, new List<ChannelListType>(), dir, "job", RoleInSystem.PrimaryServer, null, ref msg));
            Assert.NotEqual("", msg);
            int dbIndex = 5, jobIndex = 5;
            // Starting from 5, the job index is expected to come back as -1 because no job list
            // could be read.
            Assert.Single(DB.ReadDatabases(ch, mainData, null, null, ref dbIndex, ref jobIndex));
            Assert.Equal(-1, jobIndex);

            string error = "";
            // The archive file does not exist and no server answers, so retrieval must fail and
            // fill in the error text.
            Assert.False(new DBArchive(db).RetrieveJob(Path.Combine(dir, "SampleFracJob.txt"), ref error, CancellationToken.None));
            Assert.NotEqual("", error);
            // Passing the elapsed time as the message shows the actual duration if the limit is
            // exceeded.
            Assert.True(sw.Elapsed < TimeSpan.FromSeconds(60), sw.Elapsed.ToString());
        }
    }
}
