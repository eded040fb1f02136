/*
 * Reads and writes the data-source unit list and each unit's channel list as tab-separated text,
 * and looks up keys in a channel's Parameters text. Both readers share one line reader that skips
 * blank and '#' lines and pads every line to the field count each caller needs, so fixed field
 * indexes never go out of range.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Media;
using dct;

namespace dmslib
{
    // UnitList.txt (one data source unit a line), the units' channel-list files (one channel a line), both
    // tab-separated, and the Parameters text of a channel ("Key=Value;Key=Value", e.g. "Total=1;Color=#FF00FF00").
    public class UnitList
    {
        public enum OutputValueTypes { Normal }

        private static IEnumerable<string[]> Read(string path, int fields)
        {
            // A missing file gives no lines instead of an exception.
            if (!File.Exists(path)) return new string[0][];
            // Short lines are padded with "" up to the field count, and extra fields are kept.
            // Example: "a\tb" read with 3 fields becomes ["a", "b", ""].
            return File.ReadAllLines(path).Where(l => l.Trim() != "" && !l.StartsWith("#"))
                .Select(l => l.Split('\t')).Select(f => f.Concat(Enumerable.Repeat("", Math.Max(0, fields - f.Length))).ToArray());
        }

        public void ReadFromFile(string path, List<UnitListType> units, LngDictionary dictionary)
        {
            // Replaces the contents of the caller's list instead of returning a new one.
            units.Clear();
            units.AddRange(Read(path, 7).Select(f => new UnitListType
            {
                id = f[0], name = f[1], nameUser = f[2], manufacturer = f[3], connectionType = f[4], channelListFilename = f[5], ethIP = f[6]
            }));
        }

        public void WriteToFile(string path, List<UnitListType> units)
        {
            // No header is written, and a tab inside a value would shift the fields that follow it
            // when read back.
            File.WriteAllLines(path, units.Select(u => string.Join("\t", u.id, u.name, u.nameUser, u.manufacturer, u.connectionType, u.channelListFilename, u.ethIP)));
        }

        public List<ChannelListType> ReadChannelList(string path)
        {
            return Read(path, 3).Select(f => new ChannelListType { name = f[0], nameUser = f[1], unit = f[2] }).ToList();
        }

        public void WriteChannelListToFile(string path, List<ChannelListType> channels)
        {
            File.WriteAllLines(path, channels.Select(c => string.Join("\t", c.name, c.nameUser, c.unit)));
        }

        public static bool GetFromParameters(string parameters, string key, OutputValueTypes type, out object value)
        {
            value = null;
            // Example: for "Total=1; color = #FF00FF00" and key "Color", the key match ignores
            // case and spaces and the value is "#FF00FF00". A key without '=' gives "", the first
            // match wins, and null parameters give false.
            foreach (string p in (parameters ?? "").Split(';'))
            {
                int i = p.IndexOf('=');
                string k = (i < 0 ? p : p.Substring(0, i)).Trim();
                if (k != "" && string.Equals(k, key, StringComparison.OrdinalIgnoreCase))
                {
                    value = i < 0 ? "" : p.Substring(i + 1).Trim();
                    return true;
                }
            }
            return false;
        }

        // The brush of the "Color" parameter; null when there is none.
        public static Brush GetColorFromParameters(string parameters)
        {
            object o;
            if (!GetFromParameters(parameters, "Color", OutputValueTypes.Normal, out o)) return null;
            // Text that is not a valid color makes the conversion throw, which returns null.
            try { return new SolidColorBrush((Color)ColorConverter.ConvertFromString((string)o)); }
            catch { return null; }
        }
    }
}
