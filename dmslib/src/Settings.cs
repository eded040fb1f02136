/*
 * Defines the settings tree as public classes that the XmlSerializer reads and writes. LDData is
 * the root, and each member class holds one area such as the window, charts, digital view, event
 * log, reports or buttons. Colours are stored as SerializedColor byte fields and turned into Color
 * through implicit conversions. Properties marked XmlIgnore, or without a setter, are computed
 * from stored fields and aren't written. Apart from EventLoggerSettings and JobReportSettings, the
 * classes carry only data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Media;
using System.Xml.Serialization;
using CloudServiceClient.DbModels;

namespace dmslib
{
    // Settings of every program in one file (Serialization). Reference members stay null until a caller fills them.
    public class LDData
    {
        public int DMSVersion;
        public string WindowTitle;
        public double WindowX;
        public double WindowY;
        public double WindowWidth;
        public double WindowHeight;
        public int WindowFrameStyle;
        public int colorTheme;
        public bool showTitle;
        public int titleFontSize;
        /// <summary>
        /// Holds one title colour per colour theme, indexed by colorTheme.
        /// </summary>
        public SerializedColor[] _titleColor;
        [XmlIgnore]
        public Color titleColor
        {
            get { return _titleColor[colorTheme]; }
            set { _titleColor[colorTheme] = value; }
        }
        public string alarmSound;
        public List<AlarmSettingsType> alarms;
        /// <summary>
        /// SelectingChannels fills and replaces this list in place, with one entry per shown
        /// channel in display order.
        /// </summary>
        public List<ChannelViewType> channelList;
        public ChartViewSettingsType chartViewSettings;
        public DigitalViewSettingsType digitalViewSettings;
        public DataTableViewSettings dataTableViewSettings;
        public EventLoggerSettings eventLoggerSettings;
        public List<HorizontalLine> HorizontalLines;
        public ConvertDataGrid.DataGridProperties dataGridProperties;
        public JobReportSettings jobReportSettings;
        public ImexExportSettingsType imexExportOptions;
        public DMSSettings dmsSettings;
        public DMSCloudSettings dmsCloudSettings;
        public DMHSettings dmhSettings;
        public BottomHoleSettings bottomHoleSettings;
        public int WorkMode;
        public string defaultJobNamePrefix;
        public bool hideDateTimeInJobName;
        public int WaitingForMACTimeout;
        public bool FixedPosition;
        public double FixedPositionLatitude;
        public double FixedPositionLongitude;
    }

    /// <summary>
    /// Four plain bytes, so a colour serializes as A, R, G and B fields; the implicit conversions
    /// let code assign Color and SerializedColor to each other without casts.
    /// </summary>
    public struct SerializedColor
    {
        public byte A;
        public byte R;
        public byte G;
        public byte B;

        public static implicit operator Color(SerializedColor c) { return Color.FromArgb(c.A, c.R, c.G, c.B); }
        public static implicit operator SerializedColor(Color c) { return new SerializedColor { A = c.A, R = c.R, G = c.G, B = c.B }; }
    }

    public class AlarmSettingsType
    {
        public string tag;
        /// <summary>
        /// The serializer writes public fields and public read-write properties alike, so mixing
        /// the two here doesn't change the stored form.
        /// </summary>
        public bool minAlarmEnabled { get; set; }
        public bool maxAlarmEnabled { get; set; }
        public bool minSoundEnabled { get; set; }
        public bool maxSoundEnabled { get; set; }
        public double valueMin { get; set; }
        public double valueMax { get; set; }
    }

    public class ChartViewSettingsType
    {
        /// <summary>
        /// axes holds a list of Y axes, while axisX is the single X axis with its own settings
        /// type.
        /// </summary>
        public List<AxisSettingsType> axes;
        public AxisSettingsType2 axisX;
        public List<LineViewSettingsType> series;
        public int AnnotationFontSize;
        public int DigitalViewStyle;
        public int EventAnnotationStyle;
        public bool GaugeMode;
        public bool ShowEvents;
        public int axesAutoPlacementMode;
        public int axesStyle;
        public SerializedColor axesYLabelsColor;
        public SerializedColor axesYTitleColor;
        public SerializedColor axisXLabelsColor;
        public SerializedColor axisXTitleColor;
        public SerializedColor legendLabelsColor;
        public int axesYLabelsFontSize;
        public int axesYTitleFontSize;
        public int axisXLabelsFontSize;
        public int axisXTitleFontSize;
        public int legendLabelsFontSize;
        public int axisXFormat;
        public int legendNumberOfColumns;
        public int legendPosition;
        public bool showAxisXName;
        public bool showGridStrips;
        public bool showLegend;
        public bool showValueAtMouseCoords;
        public bool showXGrid;
        public bool showYGrid;
        public double[] EventListPosition;
        /// <summary>
        /// No member here has an initializer, so lists and arrays stay null when the stored
        /// settings don't contain them.
        /// </summary>
        public List<string> HiddenSerieList;
    }

    public class AxisSettingsType
    {
        public string name { get; set; }
        public bool isAutoScalingEnabled { get; set; }
        public bool isMajorDivManual { get; set; }
        public bool lockRescaling;
        public bool logarithmicScale { get; set; }
        public double majorDiv;
        public double scaleRangeMin;
        public double scaleRangeMax;
    }

    public class AxisSettingsType2
    {
        public bool axisXAutoScaling;
        public bool axisXShowLastEnable;
        public bool durationMode;
        public bool logarithmicScale;
        public bool startPoint;
        public int axisXShowLast;
        public double scaleRangeMin;
        public double scaleRangeMax;
        public double startPointOffset;
        public double durationModeOffset;
    }

    public class LineViewSettingsType
    {
        public string tag;
        public SerializedColor lineColor { get; set; }
        public double lineThickness { get; set; }
    }

    public class DigitalViewSettingsType
    {
        public List<ValueBoxViewType> valueBoxes;
        public double boxSize;
        public double gaugeSize;
        public int boxStyle;
        public SerializedColor labelsColor;
        public int labelsFontSize;
        public bool showLabels;
    }

    public class ValueBoxViewType
    {
        public string tag;
        public SerializedColor backgroundColor { get; set; }
    }

    public class DataTableViewSettings
    {
        public bool extendedFilterEnabled;
        public int nrOfRecordsFilterIndex;
        public int recordPeriodFilterIndex;
    }

    public class EventLoggerSettings
    {
        public bool HideEvents;
        public bool HideInfo;
        public bool HideWarnings;
        public bool HideAlarms;
        public bool ShowDetails;
        // Events are shown while any kind of them is not hidden.
        public bool ShowEvents { get { return !(HideEvents && HideInfo && HideWarnings && HideAlarms); } }
        public bool ShowOnlyActive;

        public bool IsHidden(EventLogger.EventType ev)
        {
            // Alarm and Alert share HideAlarms; every other unlisted type falls under HideEvents.
            switch (ev.TypeOfEvent)
            {
                case EventLogger.EventType.Types.Info: return HideInfo;
                case EventLogger.EventType.Types.Warning: return HideWarnings;
                case EventLogger.EventType.Types.Alarm:
                case EventLogger.EventType.Types.Alert: return HideAlarms;
                default: return HideEvents;
            }
        }
    }

    public class HorizontalLine
    {
        public double YValue { get; set; }
        public string Text { get; set; }
        public string AxisUnit { get; set; }
        public string Tag { get; set; }
    }

    public class ImexExportSettingsType
    {
        public DataExportOptionsType dataExportOptions;
        public ExportDataFilterType exportDataFilter;
    }

    public class JobReportSettings
    {
        public bool ExtendedReport;
        public bool CurrentWindows;
        public bool AddDocFile;
        public bool AddPDFFile;
        public bool AddCSVFile;
        public bool rotate;
        public double scale;
        public string QuickTemplateFilePath;
        public string ExtendedTemplateFilePath;
        // One template per mode: ExtendedReport picks the one TemplateFilePath reads and writes.
        [XmlIgnore]
        public string TemplateFilePath
        {
            get { return ExtendedReport ? ExtendedTemplateFilePath : QuickTemplateFilePath; }
            set { if (ExtendedReport) ExtendedTemplateFilePath = value; else QuickTemplateFilePath = value; }
        }
        /// <summary>
        /// The active template's name without folder or extension; a null path gives an empty
        /// string.
        /// </summary>
        public string TemplateFilename => Path.GetFileNameWithoutExtension(TemplateFilePath ?? "");
        public string LoadData;
        public string CurrentReportDirectoryPath;
        public string CurrentReportFolderName;
        public string defaultReportPath;

        // A job name as a file/folder name: characters a path can't hold become '_'.
        public static string ConvertJobName(string jobName)
        {
            // The platform's invalid file-name characters plus the usual path separators and
            // wildcards; duplicates in the array do no harm.
            char[] invalid = Path.GetInvalidFileNameChars().Concat(new[] { '\\', '/', ':', '*', '?', '"', '<', '>', '|' }).ToArray();
            // For example "A/B: C" becomes "A_B_ C"; a null name gives an empty string, and only
            // surrounding white space is trimmed.
            return new string((jobName ?? "").Select(c => invalid.Contains(c) ? '_' : c).ToArray()).Trim();
        }

        // Creates <reportsDirectory>/<identifier>_<job name> and makes it the current report folder.
        public void CreateReportDirectories(string reportsDirectory, string identifier, string jobName, bool extendedReport)
        {
            // For identifier "42" and job "Well 1" under reportsDirectory R, the folder is
            // R/42_Well 1; CreateDirectory also makes missing parent folders and keeps an existing
            // folder as it is.
            CurrentReportFolderName = identifier + "_" + ConvertJobName(jobName);
            CurrentReportDirectoryPath = Path.Combine(reportsDirectory, CurrentReportFolderName);
            Directory.CreateDirectory(CurrentReportDirectoryPath);
        }
    }

    public class DMSSettings
    {
        public int ButtonSize;
        public int ButtonsAlignment;
        public bool ShowStatusPanel;
        public List<DMSButtonsSettings> ButtonsSettings;
    }

    public class DMHSettings
    {
        public bool DisableTotalsResetByStart;
    }

    public class DMSButtonsSettings
    {
        public enum ButtonTypes { Program, Function, Settings, Shortcut }
        public string Name;
        public string Text;
        public ButtonTypes ButtonType;
        public int ButtonColor;
        public bool IsEnabled;
        public bool Visible;
        public bool HideInFullAccess;
        public bool HideInLimitedAccess;
        public int X;
        public int Y;
        public int Size;
    }
}
