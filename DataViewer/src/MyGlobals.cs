using System.Windows.Media;

namespace DataViewer
{
    // Defaults of the view settings; colour arrays are indexed by colour theme (0 dark, 1 gray, 2 blue, 3 print view).
    public static class MyGlobals
    {
        public static string defaultSettingsFile = "DataViewerDefaultSettings.cfg";

        public static int[] fontSizes = { 8, 9, 10, 11, 12, 14, 16, 18, 20, 22, 24, 26, 28, 32, 36, 40, 48, 56, 64, 72 };
        public static int[] annotationsFontSizes = { 6, 7, 8, 9, 10, 11, 12, 14, 16, 18, 20, 24 };
        public static string[] LegendPositions = { "OutsideLeft", "OutsideCenter", "OutsideRight", "InsideLeft", "InsideCenter", "InsideRight" };
        public static string[] LegendColumnNumbers = { "1", "2", "3", "4", "5", "6", "7", "8" };
        public static string[] axisXFormats = { "ShortTime", "LongTime", "DateAndTime", "Integer" };

        public static Color[] defaultTitleColor = { Colors.Cyan, Colors.Black, Colors.DarkBlue, Colors.Black };
        public static Color[] defaultLabelsColor = { Colors.White, Colors.Black, Colors.White, Colors.Black };
        public static Color[] defaultLegendLabelsColor = { Colors.White, Colors.Black, Colors.White, Colors.Black };
        public static Color[] defaultAxisXTitleColor = { Colors.White, Colors.Black, Colors.White, Colors.Black };
        public static Color[] defaultAxisXLabelsColor = { Colors.White, Colors.Black, Colors.White, Colors.Black };
        public static Color[] defaultAxesYTitleColor = { Colors.White, Colors.Black, Colors.White, Colors.Black };
        public static Color[] defaultAxesYLabelsColor = { Colors.White, Colors.Black, Colors.White, Colors.Black };
        public static Color[] defaultGridsColor = { Colors.DimGray, Colors.DarkGray, Colors.SteelBlue, Colors.LightGray };
        public static Color[] defaultdGrapfBorderColor = { Colors.Gray, Colors.Black, Colors.LightSteelBlue, Colors.Black };
        public static Color[] defaultZoomRectColor = { Colors.Yellow, Colors.Blue, Colors.Yellow, Colors.Blue };
        public static Color[] defaultLineColors = { Colors.Red, Colors.Lime, Colors.Yellow, Colors.Cyan, Colors.Magenta, Colors.Orange, Colors.DodgerBlue, Colors.White, Colors.HotPink, Colors.YellowGreen };
        public static Color defaultValueBoxBackgroundColor = Colors.Black;
        public static Color defaultValueBoxTextColor = Colors.White;

        public static bool defaultShowTitle = true, defaultShowGritStrips = false, defaultShowLabels = true, defaultShowLegend = true,
            defaultShowAxisXName = true, defaultAxisXAutoScaling = true, defaultShowXGrid = true, defaultShowYGrid = true,
            DefaultIsAutoScalingEnabled = true, DefaultIsMajorDivManual = false, defaultShowEvents = true;

        public static int defaultTitleFontSize = 16, defaultWindowFrameStyle = 0, DefaultColorTheme = 0, defaultDigitalViewStyle = 1,
            defaultLabelsFontSize = 12, defaultLegendLabelsFontSize = 12, defaultLegendPosition = 1, defaultLegendNumberOfColumn = 4,
            defaultAxisXFormat = 1, defaultAxisXTitleFontSize = 12, defaultAxisXLabelsFontSize = 11, defaultAxisXShowLast = 600,
            DefaultAxesAutoPlacementMode = 0, defaultAxesYTitleFontSize = 12, defaultAxesYLabelsFontSize = 11, DefaultLineThickness = 1,
            defaultAnnotationFontSize = 10, LineThicknessMin = 1, LineThicknessMax = 10;

        public static double DefaultAxisYScaleRangeMin = 0, DefaultAxisYScaleRangeMax = 100, DefaultMajorDiv = 10;

        public static int DefaultAxesStyle = 0, defaultEventAnnotationStyle = 0;
    }
}
