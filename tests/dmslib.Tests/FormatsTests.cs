/*
 * Tests the readers and writers for data files: LAS well logs, timestamps at the start of data
 * lines, CSV export with saved options and filters, special bookmark names, and wellbore
 * hydraulics. Write puts the given lines into a file in the per-test temporary directory and
 * returns its path, so each case builds its input inline. The formats found in LAS files are the
 * same DateTimeFunction format strings the timestamp test uses, such as "sss " for elapsed
 * seconds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using dmslib;
using Xunit;

namespace dmslib.Tests
{
    public class FormatsTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "formatstests_" + Guid.NewGuid().ToString("N"));

        public FormatsTests() { Directory.CreateDirectory(dir); }
        public void Dispose() { try { Directory.Delete(dir, true); } catch { } }

        string Write(string name, params string[] lines)
        {
            string path = Path.Combine(dir, name);
            File.WriteAllLines(path, lines);
            return path;
        }

        [Fact]
        public void LAS_ReadsChannelsTimeFormatPropertiesAndDataStart()
        {
            // The file has version, well, curve and data sections. TIME is in seconds, and RATE
            // uses a non-ASCII unit to check that the encoding survives.
            string path = Write("log.las",
                "~Version information", " VERS.   2.0 : CWLS LAS", " WRAP.   NO  : one line per step",
                "~Well information", " COMP.   ACME Ltd : COMPANY", " WELL.   W-1 : WELL", " UWI .       : UNIQUE ID",
                "~Curve information", " TIME.S      : elapsed time", " PRES.bar    : pressure", " RATE.m³/min : rate",
                "~A  TIME PRES RATE", "0 10.5 1.2", "1 11.0 1.3");
            var las = new LASFile();
            string error;
            Assert.True(las.ReadFile(path, out error), error);
            Assert.True(las.GetFileInformationForDMS(out var channels, out var format, out var message), message);
            // A time curve in seconds is reported with unit sss. The format ends with a space
            // because the data columns are space-separated.
            Assert.Equal(new[] { "TIME:sss", "PRES:bar", "RATE:m³/min" }, channels.Select(c => c.name + ":" + c.unit));
            Assert.Equal("sss ", format);
            Assert.Equal("0 10.5 1.2", File.ReadAllLines(path)[las.FirstRecordLineNumber]);
            var props = las.GetPropertiesForDMS().Cast<LASFile.PropertyType>().ToList();
            // Cast is needed because the properties are not returned as a typed sequence. UWI has
            // no value, so ToSave is expected to be false for it.
            Assert.Equal(new[] { "COMP=ACME Ltd:True", "WELL=W-1:True", "UWI=:False" }, props.Select(p => p.Name + "=" + p.Value + ":" + p.ToSave));
        }

        [Fact]
        public void LAS_DateAndClockCurvesGiveFormat_DepthIndexAndWrapAreRefused()
        {
            var las = new LASFile();
            string error, format, message;
            List<ChannelListType> channels;
            // DD/MM/YYYY and HH:MM:SS are LAS notation. They must come out as the .NET pattern
            // dd/MM/yyyy HH:mm:ss, followed by the column separator.
            Assert.True(las.ReadFile(Write("a.las", "~V", "WRAP. NO :", "~C", "DATE.DD/MM/YYYY :", "TIME.HH:MM:SS :", "P.bar :", "~A", "01/02/2024 10:00:00 1"), out error));
            Assert.True(las.GetFileInformationForDMS(out channels, out format, out message));
            Assert.Equal("dd/MM/yyyy HH:mm:ss ", format);
            // The date and clock curves merge into one channel, "DATE TIME", ahead of the data
            // channel P.
            Assert.Equal(new[] { "DATE TIME", "P" }, channels.Select(c => c.name));

            Assert.True(las.ReadFile(Write("b.las", "~C", "DEPT.M :", "GR.API :", "~A", "1 2"), out error));
            // A depth index reads fine as a file but is refused for DMS, and the message names the
            // DEPT curve.
            Assert.False(las.GetFileInformationForDMS(out channels, out format, out message));
            Assert.Contains("DEPT", message);

            // Wrapped data is refused as early as ReadFile.
            Assert.False(las.ReadFile(Write("c.las", "~V", "WRAP. YES :", "~C", "TIME.S :", "~A", "0"), out error));
            Assert.False(las.ReadFile(Path.Combine(dir, "missing.las"), out error));
        }

        [Fact]
        public void TimeStamp_SeparatorsElapsedAndTimeOnlyFormats()
        {
            DateTime dt; string rest;
            // tab shown as the text "\t"; the stamp holds the separator of a space-separated file; LAS lines are indented
            Assert.True(DateTimeFunction.ExcludeDatetime("01.02.2024 10:00:00\t1.5\t20", "dd.MM.yyyy HH:mm:ss\\t", out dt, out rest, true));
            Assert.Equal("1.5\t20", rest);
            // Leading spaces are skipped, and both spaces after the stamp are dropped from the
            // remainder.
            Assert.True(DateTimeFunction.ExcludeDatetime("  01.02.2024 10:00:05  1.5 20", "dd.MM.yyyy HH:mm:ss ", out dt, out rest, true));
            Assert.Equal(new DateTime(2024, 2, 1, 10, 0, 5), dt);
            Assert.Equal("1.5 20", rest);
            // elapsed seconds (LAS TIME.S) are ticks added to the start
            Assert.True(DateTimeFunction.ExcludeDatetime("   90.5 10.5", "sss ", out dt, out rest, true));
            Assert.False(DateTimeFunction.IsFuLLFormat("sss "));
            // Adding the ticks for 90.5 s to 08:00:00 gives 08:01:30.500, which shows the parsed
            // value is an offset rather than a time of day.
            Assert.Equal(new DateTime(2024, 2, 1, 8, 1, 30, 500), new DateTime(2024, 2, 1, 8, 0, 0).AddTicks(dt.Ticks));
            // a clock only takes the start's date
            Assert.True(DateTimeFunction.ExcludeDatetime("23:59:58;1", "HH:mm:ss;", out dt, out rest, true));
            // The date comes from the start and the clock from the parsed value, giving 23:59:58
            // on the start's day.
            Assert.Equal(new DateTime(2024, 2, 1, 23, 59, 58), DateTimeFunction.CombineDateTime(new DateTime(2024, 2, 1, 8, 0, 0), dt));
            // a line whose stamp doesn't fit is refused
            Assert.False(DateTimeFunction.ExcludeDatetime("1.2.2024 10:00;1", "dd.MM.yyyy HH:mm:ss;", out dt, out rest, true));
            Assert.False(DateTimeFunction.ExcludeDatetime("", "dd.MM.yyyy HH:mm:ss;", out dt, out rest, true));
        }

        [Fact]
        public void CsvExport_UsesSavedOptionsAndAppliesDateAndSampleFilter()
        {
            var mainData = new MainData { mainDirectoryPath = dir, configFolder = "cfg" };
            var saved = new DataExportOptionsType(mainData) { DataSeparator1 = 1, DecimalSeparator1 = 1, Digits1 = 2, DateTimeFormat1 = 0 };
            // The settings are saved under the cfg folder. The expected file below shows them in
            // use: semicolons, decimal commas and two digits.
            saved.SaveSettings();
            // Asking for SettingsType.Default is expected to ignore the saved file.
            Assert.Equal(0, new DataExportOptionsType(mainData, DataExportOptionsType.SettingsType.Default).DecimalSeparator1);

            var t0 = new DateTime(2024, 5, 1, 8, 0, 0);
            // Six records one second apart; the second channel is NaN at record 3 and −1.5·i
            // otherwise.
            var records = Enumerable.Range(0, 6).Select(i => new KeyValuePair<DateTime, double[]>(t0.AddSeconds(i), new[] { i + 0.123, i == 3 ? double.NaN : -i * 1.5 }));
            // The window keeps records 1 to 5, and a divider of 2 keeps every other one of those,
            // records 1, 3 and 5, so three rows are written.
            var filter = new ExportDataFilterType(true) { dateTimeEnabled = true, startDateTime = t0.AddSeconds(1), endDateTime = t0.AddSeconds(5), sampleFilterEnabled = true, sampleDivider = 2 };
            string csv = Path.Combine(dir, "out.csv");
            int written = new ExportData(mainData).WriteCsv(csv, "Time", new List<string> { "P [bar]", "Q [m³/min]" }, records, filter);

            Assert.Equal(3, written);
            // The file is read as UTF-16. The NaN becomes an empty field, and 1.123 is rounded to
            // 1,12.
            Assert.Equal(new[] { "Time;P [bar];Q [m³/min]", "2024-05-01 08:00:01;1,12;-1,5", "2024-05-01 08:00:03;3,12;", "2024-05-01 08:00:05;5,12;-7,5" },
                File.ReadAllLines(csv, System.Text.Encoding.Unicode));
        }

        [Fact]
        public void SpecialBookmarks_ParseFixedNamesAndDataFunctions()
        {
            var sb = new SpecialBookmarks(null);
            SpecialBookmarks.SpecialBookmarkType b = null;
            // The name splits at underscores into function, unit and channel, optionally followed
            // by where, a unit and a channel. The function key comes back upper-case.
            Assert.True(sb.TryParse("avg_DC_3_where_COM1_1", ref b));
            Assert.Equal(new object[] { "AVG", true, false, "DC", 3, true, "COM1", 1 },
                new object[] { b.Function.Key, b.Function.IsSQLQuery, b.Function.CanEdit, b.Unit1, b.ChannelNumber1, b.Where, b.Unit2, b.ChannelNumber2 });
            Assert.True(sb.TryParse("MAX_IMP_2", ref b));
            Assert.False(b.Where);
            Assert.True(sb.TryParse(SpecialBookmarks.JOB_START, ref b));
            Assert.True(b.Function.CanEdit && b.Function.CanBeProperty && !b.Function.IsSQLQuery);
            Assert.True(sb.TryParse(SpecialBookmarks.JOB_NAME, ref b));
            Assert.False(b.Function.CanEdit || b.Function.CanBeProperty);
            // Refused names include a missing channel, channel 0, a non-numeric channel, an AND of
            // two channels, an unknown name and the empty string.
            foreach (string name in new[] { "Customer_Remark", "MAX_DC", "MAX_DC_0", "MAX_DC_x", "MAX_DC_1_AND_DC_2", "" })
                Assert.False(sb.CheckIfIsSpecialBookmark(name), name);
        }

        [Fact]
        public void WellboreCalc_PressureLossMatchesPoiseuilleAndTurbulentWater()
        {
            // Newtonian 1 Pa·s, 0.1 m pipe, 0.1 m/s: laminar, 32·μ·v/d² = 320 Pa/m.
            var rh = new FluidTableType.RheologyDataType(0, 1, 1, 0);
            // q = 0.1 m/s × π·0.1²/4 m² × 60 s/min ≈ 0.0471 m³/min, which Velocity_m_s must turn
            // back into 0.1 m/s.
            double q = 0.1 * Math.PI * 0.01 / 4 * 60;
            double v = WellboreCalc.Velocity_m_s(q, new WellParameters.WellTubularDataPoint { innerDiameter = 0.1 }, WellboreData.PumpingMode.STANDARD);
            Assert.Equal(0.1, v, 9);
            // Re = ρ·v·d/μ = 1000 × 0.1 × 0.1 / 1 = 10, which is well inside the laminar range.
            double re = WellboreCalc.GetReynoldsNumber(rh, 0.1, v, 1000);
            Assert.Equal(10, re, 9);
            // 320 Pa/m is 0.0032 bar/m, since 1 bar is 100000 Pa.
            Assert.Equal(0.0032, WellboreCalc.GetPressureDropFromRheologyData_bar_m(rh, 0.1, v, 1000, re, 1, 1, 1), 9);
            // Water at Re 1e5: Fanning f ≈ 0.0045 (smooth pipe).
            Assert.InRange(WellboreCalc.FrictionFactor(1e5, 1), 0.0043, 0.0047);
        }
    }
}
