using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using dmslib;
using Xunit;

namespace Imex.Tests
{
    // Imex's own preview/import loops sit in its WPF windows (MainWindow.RefreshPreview, ImportWindow.FillData);
    // these tests run the dmslib steps those loops take on each line.
    public class ImportParsingTests
    {
        [Fact]
        public void SampleFile_EveryDataLineBecomesAnInsertOfTheImportTable()
        {
            string path = Path.Combine(Path.GetTempPath(), "imex_" + Guid.NewGuid().ToString("N") + ".csv");
            File.WriteAllLines(path, new[] { "Date and time;Pressure;Flow", "dd.MM.yyyy HH:mm:ss;bar;l/min",
                "01.02.2024 10:00:00;1.5;20", "01.02.2024 10:00:01;1,6;21", "01.02.2024 10:00:02;1.7;x" }, Encoding.GetEncoding("iso-8859-1"));
            string[] lines = File.ReadAllLines(path, Encoding.GetEncoding("iso-8859-1"));
            File.Delete(path);
            string format = lines[1].Split(';')[0] + ";";
            Assert.True(DateTimeFunction.IsFuLLFormat(format));

            var db = new DB("", new MainData { SQLDatabaseName = "DMS" });
            string table = DB.GetDataTableName(DB.GetIdentifier(new DateTime(2024, 2, 1, 10, 0, 0)), "IMP");
            string names = DB.PrepareChannelNamesString(new List<ChannelListType> { new ChannelListType { name = "Pressure" }, new ChannelListType { name = "Flow" } });
            var queries = new List<string>();
            foreach (string line in lines.Skip(2))
            {
                Assert.True(DateTimeFunction.ExcludeDatetime(line, format, out DateTime dt, out string rest, true));
                string[] values = rest.Split(';');
                if (values.Any(v => DB.ConvertValue(v) == "null")) continue;
                queries.Add(db.PrepareSQLInsertQuery(table, names, db.PrepareDataString(dt, values)));
            }
            Assert.Equal(new[] {
                "INSERT INTO [DMS].dbo.[20240201_100000_IMP] (DateTime,[Pressure],[Flow]) VALUES ('2024-02-01T10:00:00.000',1.5,20)",
                "INSERT INTO [DMS].dbo.[20240201_100000_IMP] (DateTime,[Pressure],[Flow]) VALUES ('2024-02-01T10:00:01.000',1.6,21)" }, queries);
        }

        [Fact]
        public void TimeStamp_SeparatorsElapsedAndTimeOnlyFormats()
        {
            DateTime dt; string rest;
            // tab shown as the text "\t"; the stamp holds the separator of a space-separated file; LAS lines are indented
            Assert.True(DateTimeFunction.ExcludeDatetime("01.02.2024 10:00:00\t1.5\t20", "dd.MM.yyyy HH:mm:ss\\t", out dt, out rest, true));
            Assert.Equal("1.5\t20", rest);
            Assert.True(DateTimeFunction.ExcludeDatetime("  01.02.2024 10:00:05  1.5 20", "dd.MM.yyyy HH:mm:ss ", out dt, out rest, true));
            Assert.Equal(new DateTime(2024, 2, 1, 10, 0, 5), dt);
            Assert.Equal("1.5 20", rest);
            // elapsed seconds (LAS TIME.S) are ticks added to the start
            Assert.True(DateTimeFunction.ExcludeDatetime("   90.5 10.5", "sss ", out dt, out rest, true));
            Assert.False(DateTimeFunction.IsFuLLFormat("sss "));
            Assert.Equal(new DateTime(2024, 2, 1, 8, 1, 30, 500), new DateTime(2024, 2, 1, 8, 0, 0).AddTicks(dt.Ticks));
            // a clock only takes the start's date
            Assert.True(DateTimeFunction.ExcludeDatetime("23:59:58;1", "HH:mm:ss;", out dt, out rest, true));
            Assert.Equal(new DateTime(2024, 2, 1, 23, 59, 58), DateTimeFunction.CombineDateTime(new DateTime(2024, 2, 1, 8, 0, 0), dt));
            // a line whose stamp doesn't fit is refused
            Assert.False(DateTimeFunction.ExcludeDatetime("1.2.2024 10:00;1", "dd.MM.yyyy HH:mm:ss;", out dt, out rest, true));
            Assert.False(DateTimeFunction.ExcludeDatetime("", "dd.MM.yyyy HH:mm:ss;", out dt, out rest, true));
        }
    }
}
