/*
 * Holds two sets of export formats as indexes into fixed lists, plus digits for the programs and
 * the .NET time format, and persists them as XML. Every constructor starts from the defaults. The
 * MainData constructors also fix the file path and then overwrite all fields from the saved file,
 * unless Default is asked for or nothing was read. The lists are XmlIgnore, so only the indexes
 * reach the file. SaveSettings writes only for instances built with MainData, because only they
 * have a path.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace dmslib
{
    // Number and date formats of exported data. The index members select entries of the lists;
    // set 1 is the one exports use. Saved in <main>\<config folder>\DataExportOptions.xml.
    public class DataExportOptionsType
    {
        public enum SettingsType { Default, Programs, AllSamples }

        public const string FILENAME = "DataExportOptions.xml";

        public int DateTimeFormat1, DateTimeSeparator1, DataSeparator1, DecimalSeparator1, Digits1;
        public int DateTimeFormat2, DateTimeSeparator2, DataSeparator2, DecimalSeparator2, Digits2;
        public int Digits3;
        // .NET format of the date/time column in the programs' own tables.
        public string timeformat = "yyyy-MM-dd HH:mm:ss.fff";

        /// <summary>
        /// DateTimeFormat1 and DateTimeFormat2 index this list, 0 to 5.
        /// </summary>
        [XmlIgnore] public List<string> dateTimeFormats = new List<string> { "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm:ss.fff", "dd.MM.yyyy HH:mm:ss", "dd.MM.yyyy HH:mm:ss.fff", "MM/dd/yyyy HH:mm:ss", "dd/MM/yyyy HH:mm:ss" };
        [XmlIgnore] public List<string> separators = new List<string> { "Tabulator", "Semicolon", "Comma", "Space" };
        [XmlIgnore] public List<string> decimalSeparators = new List<string> { "Point", "Comma" };
        /// <summary>
        /// Index-aligned with separators: index 1 (Semicolon) gives ";", and the same holds for
        /// decimalSeparatorChars and decimalSeparators.
        /// </summary>
        internal static readonly string[] separatorChars = { "\t", ";", ",", " " };
        internal static readonly string[] decimalSeparatorChars = { ".", "," };

        private string filepath;

        // Digits of values shown in the programs.
        public int DigitsPrograms { get { return Digits3; } }

        /// <summary>
        /// XmlSerializer needs this public parameterless constructor; filepath stays null, so
        /// SaveSettings does nothing for such an instance.
        /// </summary>
        public DataExportOptionsType() { SetDefaultValues(); }

        public DataExportOptionsType(MainData mainData) : this(mainData, SettingsType.Programs) { }

        // Default: the default values, not the saved ones.
        public DataExportOptionsType(MainData mainData, SettingsType type)
        {
            SetDefaultValues();
            filepath = Path.Combine(mainData.mainDirectoryPath, mainData.configFolder, FILENAME);
            if (type == SettingsType.Default) return;
            DataExportOptionsType saved = Serialization.DeserializeObject<DataExportOptionsType>(filepath);
            // When nothing comes back, the default values set above stay.
            if (saved == null) return;
            DateTimeFormat1 = saved.DateTimeFormat1; DateTimeSeparator1 = saved.DateTimeSeparator1; DataSeparator1 = saved.DataSeparator1;
            DecimalSeparator1 = saved.DecimalSeparator1; Digits1 = saved.Digits1;
            DateTimeFormat2 = saved.DateTimeFormat2; DateTimeSeparator2 = saved.DateTimeSeparator2; DataSeparator2 = saved.DataSeparator2;
            DecimalSeparator2 = saved.DecimalSeparator2; Digits2 = saved.Digits2;
            Digits3 = saved.Digits3;
            // A null saved format keeps the current one, so the time format is never null.
            timeformat = saved.timeformat ?? timeformat;
        }

        public void SetDefaultValues()
        {
            // Set 1 defaults to the first date format, semicolon, point and 3 digits; set 2
            // defaults to tabulator, comma decimal and 3 digits.
            DateTimeFormat1 = 0; DateTimeSeparator1 = 1; DataSeparator1 = 1; DecimalSeparator1 = 0; Digits1 = 3;
            DateTimeFormat2 = 0; DateTimeSeparator2 = 0; DataSeparator2 = 0; DecimalSeparator2 = 1; Digits2 = 3;
            Digits3 = 3;
        }

        public void SaveSettings()
        {
            if (filepath == null) return;
            // Creates the config folder on the first save.
            Directory.CreateDirectory(Path.GetDirectoryName(filepath));
            Serialization.SerializeObject(filepath, this);
        }
    }
}
