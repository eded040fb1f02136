using System;
using System.Windows;

namespace DataViewer
{
    // Data table view: number format prefix and default filter indexes.
    public static class MyChartGrid
    {
        public static string res = "F";
        public static int defaultRecordPeriodFilterIndex = 8;
        public static int defaultNrOfRecordsFilterIndex = 0;
    }

    // How filter 1 measures the time since the last kept row: exactly, or in whole seconds.
    public enum TotalFilteringMode { Exact, Rounded }

    public partial class MainWindow : Window
    {
        private class TimeFilteringData
        {
            public RecordFilterType recFilter;
            public DateTime previousDateTime;
            public DateTime dt1;
        }

        // Seconds between the last kept row and this one; a row is dropped when this is below the filter period.
        private double GetTimeDifferenceForFilter(TotalFilteringMode mode, TimeFilteringData data)
        {
            double seconds = (data.dt1 - data.previousDateTime).TotalSeconds;
            if (mode == TotalFilteringMode.Exact) return seconds;
            return Math.Round(seconds);
        }
    }
}
