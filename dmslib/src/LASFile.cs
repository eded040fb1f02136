using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace dmslib
{
    // LAS well-log file (version 2.0, unwrapped): header sections ~V ~W ~C ~P ~O, data after ~A.
    // For DMS the index curve must be a time: TIME/ETIM in s, min or h (elapsed), or a clock/date
    // curve whose unit is its format (e.g. DATE.DD/MM/YYYY and TIME.HH:MM:SS).
    public class LASFile
    {
        public class PropertyType
        {
            public string Name { get; set; }
            public string Value { get; set; }
            public bool ToSave { get; set; }
        }

        private class LineType
        {
            public string Mnemonic, Unit, Value, Description;
        }

        // Zero-based line index of the first data line.
        public int FirstRecordLineNumber;
        private readonly List<LineType> curves = new List<LineType>();
        private readonly List<LineType> properties = new List<LineType>();

        public bool ReadFile(string path, out string error)
        {
            error = "";
            curves.Clear();
            properties.Clear();
            FirstRecordLineNumber = -1;
            string[] lines;
            try { lines = File.ReadAllLines(path); }
            catch (Exception ex) { error = ex.Message; return false; }
            char section = ' ';
            for (int i = 0; i < lines.Length && FirstRecordLineNumber < 0; i++)
            {
                string line = lines[i].Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                if (line.StartsWith("~"))
                {
                    section = line.Length > 1 ? char.ToUpperInvariant(line[1]) : ' ';
                    if (section == 'A') FirstRecordLineNumber = i + 1;
                    continue;
                }
                LineType item = ParseLine(line);
                if (item == null) continue;
                if (section == 'V' && item.Mnemonic.ToUpperInvariant() == "WRAP" && item.Value.ToUpperInvariant() == "YES")
                {
                    error = "Wrapped LAS files are not supported.";
                    return false;
                }
                if (section == 'C') curves.Add(item);
                else if (section == 'W' || section == 'P') properties.Add(item);
            }
            if (curves.Count == 0 || FirstRecordLineNumber < 0)
            {
                error = "Not a LAS file: no ~C or ~A section.";
                return false;
            }
            return true;
        }

        // MNEM.UNIT VALUE : DESCRIPTION
        private static LineType ParseLine(string line)
        {
            int dot = line.IndexOf('.');
            int colon = line.LastIndexOf(':');
            if (dot < 0 || colon < dot) return null;
            string rest = line.Substring(dot + 1, colon - dot - 1);
            int space = rest.IndexOf(' ');
            string unit = space < 0 ? rest : rest.Substring(0, space);
            return new LineType
            {
                Mnemonic = line.Substring(0, dot).Trim(),
                Unit = unit.Trim(),
                Value = space < 0 ? "" : rest.Substring(space).Trim(),
                Description = line.Substring(colon + 1).Trim()
            };
        }

        // Channels = the time column first (Imex skips index 0 as the date-time), then the curves after the
        // time curve(s); dateTimeParsed = import format of the time column(s) followed by the separator " ".
        public bool GetFileInformationForDMS(out List<ChannelListType> channels, out string dateTimeParsed, out string message)
        {
            channels = new List<ChannelListType>();
            dateTimeParsed = "";
            message = "";
            if (curves.Count == 0) { message = "No curves."; return false; }
            int timeCurves = 1;
            string index = curves[0].Mnemonic.ToUpperInvariant(), unit = curves[0].Unit.ToUpperInvariant();
            if ((index == "TIME" || index == "ETIM") && (unit == "S" || unit == "SEC")) dateTimeParsed = "sss";
            else if ((index == "TIME" || index == "ETIM") && unit == "MIN") dateTimeParsed = "mmm";
            else if ((index == "TIME" || index == "ETIM") && (unit == "H" || unit == "HR")) dateTimeParsed = "hhh";
            else if (index == "DATE" && curves.Count > 1 && curves[1].Mnemonic.ToUpperInvariant() == "TIME")
            {
                dateTimeParsed = ToNetFormat(curves[0].Unit) + " " + ToNetFormat(curves[1].Unit);
                timeCurves = 2;
            }
            else if (index == "TIME" && unit.Contains(":")) dateTimeParsed = ToNetFormat(curves[0].Unit);
            else
            {
                message = "The index curve " + curves[0].Mnemonic + " is not a time.";
                return false;
            }
            channels.Add(new ChannelListType { name = curves[0].Mnemonic + (timeCurves == 2 ? " " + curves[1].Mnemonic : ""), unit = dateTimeParsed });
            dateTimeParsed += " ";
            for (int i = timeCurves; i < curves.Count; i++)
                channels.Add(new ChannelListType { name = curves[i].Mnemonic, unit = curves[i].Unit });
            return true;
        }

        // LAS unit text of a date or clock curve → .NET format (MM = minutes only in a clock).
        private static string ToNetFormat(string unit)
        {
            string u = unit.ToUpperInvariant();
            if (u.Contains(":")) return u.Replace("MM", "mm").Replace("SS", "ss");
            return u.Replace("YYYY", "yyyy").Replace("YY", "yy").Replace("DD", "dd");
        }

        // Items of ~W and ~P; those with a value are marked to be saved as job properties.
        public IEnumerable GetPropertiesForDMS()
        {
            List<PropertyType> list = new List<PropertyType>();
            foreach (LineType p in properties)
                list.Add(new PropertyType { Name = p.Mnemonic, Value = p.Value, ToSave = p.Value.Length > 0 });
            return list;
        }
    }
}
