/*
 * Loads unit definitions from a tab-separated file or an SQL table into unitList, which every
 * other member reads and changes. Values convert between two units through the base unit of their
 * physical size. Each physical size keeps one active default unit, plus separate metric and
 * oilfield defaults that SetDefaultUnits copies into the active one. Lookups scan unitList and
 * take the first match, so list order (file order, or Id order from SQL) decides ties. Load
 * failures yield an empty list rather than an exception.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;

namespace dmslib
{
    // Units of measure: the file UnitConverter.txt (tab-separated, '#' = comment) mirrored in an SQL table.
    // A value in a unit is value * factor + offset in the base unit of its physical size.
    public class UnitConverter
    {
        /// <summary>
        /// met and oil are aliases with the same values as Metric and Oilfield, so either spelling
        /// parses to the same member.
        /// </summary>
        public enum UnitSystem { Metric, Oilfield, met = Metric, oil = Oilfield }

        /// <summary>
        /// One unit definition, matching one data line of the file or one table row; factor starts
        /// at 1, so a unit built without a factor converts one to one.
        /// </summary>
        public class unitType
        {
            public string name;
            public string nameUser;
            public string physicalSize;
            public string physicalSizeUser;
            public double factor = 1;
            public double offset;
            public bool isDefault;
            public bool isDefaultMetric;
            public bool isDefaultOilfield;
            public bool readOnly;
        }

        private const string HEADER = "#name\tnameUser\tphysicalSize\tphysicalSizeUser\tfactor\toffset\tisDefault\tisDefaultMetric\tisDefaultOilfield\treadOnly";
        private const string COLUMNS = "Name, NameUser, PhysicalSize, PhysicalSizeUser, Factor, Offset, IsDefault, IsDefaultMetric, IsDefaultOilfield, ReadOnly";

        /// <summary>
        /// Shared working list; the Set* methods change the flags of its entries in place.
        /// </summary>
        public List<unitType> unitList = new List<unitType>();
        /// <summary>
        /// Only the file constructor sets this; it is the target of the parameterless
        /// WriteUnitListToFile.
        /// </summary>
        private string filepath;

        public UnitConverter(string unitConverterFilepath)
        {
            filepath = unitConverterFilepath;
            unitList = GetUnitListFromFile(unitConverterFilepath);
        }

        public UnitConverter(string connectionString, string databaseName, string tableName)
        {
            unitList = GetUnitListFromSQL(connectionString, databaseName, tableName);
        }

        /// <summary>
        /// Converts into the base unit with the input's factor and offset, then out of it with the
        /// output's. Example: value 3, factorIn 2, offsetIn 10, factorOut 4, offsetOut 2 gives (6 +
        /// 10 - 2) / 4 = 3.5.
        /// </summary>
        public static double CalculateValue(double value, double factorIn, double offsetIn, double factorOut, double offsetOut)
        {
            return (value * factorIn + offsetIn - offsetOut) / factorOut;
        }

        public bool TryCalculateValue(double value, string unitFrom, string unitTo, out double result)
        {
            unitType a, b;
            result = value;
            // If either name is unknown, result keeps the input value and false is returned.
            if (!TryGetUnitParameters(unitFrom, out a) || !TryGetUnitParameters(unitTo, out b)) return false;
            result = CalculateValue(value, a.factor, a.offset, b.factor, b.offset);
            return true;
        }

        public unitType GetUnitParameters(string unitName)
        {
            // Exact, case-sensitive name match; if names repeat, the first in list order wins;
            // null when none matches.
            return unitList.Find(u => u.name == unitName);
        }

        public bool TryGetUnitParameters(string unitName, out unitType unit)
        {
            unit = GetUnitParameters(unitName);
            return unit != null;
        }

        /// <summary>
        /// First unit of that size in list order, which need not be its default.
        /// </summary>
        public unitType GetFirstUnitParameters(string physicalSize)
        {
            return unitList.Find(u => u.physicalSize == physicalSize);
        }

        // {physicalSize, physicalSizeUser} in file order.
        public List<string[]> GetPhysicalSizes()
        {
            // GroupBy keeps the order in which each size first appears, and the user-facing name
            // comes from that size's first unit.
            return unitList.GroupBy(u => u.physicalSize).Select(g => new[] { g.Key, g.First().physicalSizeUser }).ToList();
        }

        // {name, nameUser} of the units of a physical size.
        public List<string[]> GetUnitNames(string physicalSize)
        {
            return unitList.Where(u => u.physicalSize == physicalSize).Select(u => new[] { u.name, u.nameUser }).ToList();
        }

        public string GetDefaultUnit(string physicalSize)
        {
            // If several units of a size are flagged, the first one counts.
            unitType u = unitList.Find(x => x.physicalSize == physicalSize && x.isDefault);
            return u == null ? "" : u.name;
        }

        public void SetAsDefaultUnit(string unitName)
        {
            unitType unit = GetUnitParameters(unitName);
            if (unit == null) return;
            // Sets the flag on the chosen unit and clears it on every other unit of the same size,
            // so exactly one stays default; unknown names change nothing.
            foreach (unitType u in unitList.Where(x => x.physicalSize == unit.physicalSize)) u.isDefault = u == unit;
        }

        public void SetAsDefaultUnit(UnitSystem system, string unitName)
        {
            unitType unit = GetUnitParameters(unitName);
            if (unit == null) return;
            foreach (unitType u in unitList.Where(x => x.physicalSize == unit.physicalSize))
            {
                // Any system other than Metric writes the oilfield flag.
                if (system == UnitSystem.Metric) u.isDefaultMetric = u == unit;
                else u.isDefaultOilfield = u == unit;
            }
        }

        public void SetDefaultUnits(UnitSystem system)
        {
            foreach (var size in unitList.GroupBy(u => u.physicalSize))
            {
                // A size with no unit flagged for the system keeps its current default; if several
                // are flagged, only the first is used.
                unitType d = size.FirstOrDefault(u => system == UnitSystem.Metric ? u.isDefaultMetric : u.isDefaultOilfield);
                if (d != null) foreach (unitType u in size) u.isDefault = u == d;
            }
        }

        // Takes the default units from the user's UnitConverter.txt (units folder of mainData), when it exists.
        public void ReadDefaultUnitsAndUpdate(MainData mainData)
        {
            // Null folder parts become "" because Path.Combine throws on null arguments.
            string path = Path.Combine(mainData.mainDirectoryPath ?? "", mainData.unitsFolder ?? "", "UnitConverter.txt");
            // The whole file is ignored if it has no data lines or any data line is invalid.
            if (!CheckUnitConverterFile(path)) return;
            // Only the isDefault flags are taken from the user file; names missing from this list
            // are skipped, and factors and metric/oilfield flags here stay as they are.
            foreach (unitType u in GetUnitListFromFile(path).Where(x => x.isDefault)) SetAsDefaultUnit(u.name);
        }

        public bool CheckIfDifferent(List<unitType> a, List<unitType> b)
        {
            // Compares the serialized lines, so all ten fields count, doubles are compared
            // exactly, and order matters; null on either side counts as different.
            if (a == null || b == null || a.Count != b.Count) return true;
            return !a.Select(ToLine).SequenceEqual(b.Select(ToLine));
        }

        #region file
        private static string B(bool b) { return b ? "1" : "0"; }

        private static string ToLine(unitType u)
        {
            // "R" with the invariant culture writes each double so it parses back to the same
            // value in FromLine; flags become 0 or 1.
            return string.Join("\t", u.name, u.nameUser, u.physicalSize, u.physicalSizeUser, u.factor.ToString("R", CultureInfo.InvariantCulture),
                u.offset.ToString("R", CultureInfo.InvariantCulture), B(u.isDefault), B(u.isDefaultMetric), B(u.isDefaultOilfield), B(u.readOnly));
        }

        // null when the line is no valid unit.
        private static unitType FromLine(string line)
        {
            string[] f = line.Split('\t');
            double factor, offset;
            // Needs exactly ten fields, a non-empty name and physical size, invariant-culture
            // numbers, a non-zero factor (CalculateValue divides by factorOut), and flags that are
            // "0" or "1". Example: a factor of "1,5" fails to parse, so the line is rejected.
            if (f.Length != 10 || f[0] == "" || f[2] == "" || !double.TryParse(f[4], NumberStyles.Float, CultureInfo.InvariantCulture, out factor) || factor == 0
                || !double.TryParse(f[5], NumberStyles.Float, CultureInfo.InvariantCulture, out offset) || f.Skip(6).Any(x => x != "0" && x != "1")) return null;
            return new unitType
            {
                name = f[0], nameUser = f[1], physicalSize = f[2], physicalSizeUser = f[3], factor = factor, offset = offset,
                isDefault = f[6] == "1", isDefaultMetric = f[7] == "1", isDefaultOilfield = f[8] == "1", readOnly = f[9] == "1"
            };
        }

        private static IEnumerable<string> DataLines(string path)
        {
            // The HEADER line starts with '#', so files written here read back without it; a line
            // with spaces before its '#' still counts as data.
            return File.ReadAllLines(path).Where(l => l.Trim() != "" && !l.StartsWith("#"));
        }

        public static bool CheckUnitConverterFile(string path)
        {
            try
            {
                // A missing or unreadable file throws, which the catch turns into false.
                var lines = DataLines(path).ToList();
                return lines.Count > 0 && lines.All(l => FromLine(l) != null);
            }
            catch { return false; }
        }

        public List<unitType> GetUnitListFromFile(string path)
        {
            // Unlike CheckUnitConverterFile, invalid lines are dropped one by one instead of
            // rejecting the whole file.
            try { return DataLines(path).Select(FromLine).Where(u => u != null).ToList(); }
            catch { return new List<unitType>(); }
        }

        public void WriteUnitListToFile()
        {
            WriteUnitListToFile(unitList, filepath);
        }

        public void WriteUnitListToFile(List<unitType> units, string path)
        {
            // Overwrites the file with the header followed by one line per unit, in list order.
            File.WriteAllLines(path, new[] { HEADER }.Concat(units.Select(ToLine)));
        }
        #endregion

        #region SQL
        public bool CreateTableInSQL(string connectionString, string databaseName, string tableName)
        {
            try
            {
                // The identity Id records insertion order, which GetUnitListFromSQL reads back
                // through ORDER BY Id; if the statement fails, for example because the table
                // exists, the method returns false.
                DB.Execute(connectionString, "CREATE TABLE " + DB.T(databaseName, tableName) + " (Id INT IDENTITY(1,1) PRIMARY KEY, Name NVARCHAR(100) NOT NULL, NameUser NVARCHAR(MAX) NULL, " +
                    "PhysicalSize NVARCHAR(100) NOT NULL, PhysicalSizeUser NVARCHAR(MAX) NULL, Factor FLOAT NOT NULL, Offset FLOAT NOT NULL, IsDefault BIT NOT NULL, " +
                    "IsDefaultMetric BIT NOT NULL, IsDefaultOilfield BIT NOT NULL, ReadOnly BIT NOT NULL)");
                // The new table is filled from the current unitList.
                UpdateTableInSQL(connectionString, databaseName, tableName, unitList);
                return true;
            }
            catch { return false; }
        }

        internal static List<unitType> ToUnitList(DataTable dt)
        {
            // A NULL NameUser or PhysicalSizeUser becomes an empty string through
            // Convert.ToString.
            return dt.Rows.Cast<DataRow>().Select(r => new unitType
            {
                name = Convert.ToString(r["Name"]), nameUser = Convert.ToString(r["NameUser"]),
                physicalSize = Convert.ToString(r["PhysicalSize"]), physicalSizeUser = Convert.ToString(r["PhysicalSizeUser"]),
                factor = Convert.ToDouble(r["Factor"]), offset = Convert.ToDouble(r["Offset"]), isDefault = Convert.ToBoolean(r["IsDefault"]),
                isDefaultMetric = Convert.ToBoolean(r["IsDefaultMetric"]), isDefaultOilfield = Convert.ToBoolean(r["IsDefaultOilfield"]), readOnly = Convert.ToBoolean(r["ReadOnly"])
            }).ToList();
        }

        // Empty on error.
        public List<unitType> GetUnitListFromSQL(string connectionString, string databaseName, string tableName)
        {
            // Columns come in COLUMNS order, and rows in Id order so the list keeps insertion
            // order.
            try { return ToUnitList(DB.Select(connectionString, "SELECT " + COLUMNS + " FROM " + DB.T(databaseName, tableName) + " ORDER BY Id")); }
            catch { return new List<unitType>(); }
        }

        // Replaces the table's rows with the list.
        public void UpdateTableInSQL(string connectionString, string databaseName, string tableName, List<unitType> units)
        {
            string table = DB.T(databaseName, tableName);
            try
            {
                // All rows are deleted first and the list is then inserted in order; an exception
                // stops the loop and is swallowed, leaving only the rows inserted before it.
                DB.Execute(connectionString, "DELETE FROM " + table);
                foreach (unitType u in units)
                    DB.Execute(connectionString, "INSERT INTO " + table + " (" + COLUMNS + ") VALUES (@n, @nu, @p, @pu, @f, @o, @d, @dm, @do, @r)",
                        "@n", u.name, "@nu", u.nameUser, "@p", u.physicalSize, "@pu", u.physicalSizeUser, "@f", u.factor, "@o", u.offset,
                        "@d", u.isDefault, "@dm", u.isDefaultMetric, "@do", u.isDefaultOilfield, "@r", u.readOnly);
            }
            catch { }
        }
        #endregion
    }
}
