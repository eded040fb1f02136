using System.Collections.Generic;

namespace DataViewer
{
    // Ranges of the live chart: X, each Y axis, and each series' min/max seen so far (for autoscale).
    public class CurrentAxeStateType
    {
        public double XMin, XMax;
        public List<CurrentYAxisType> YAxes = new List<CurrentYAxisType>();
        public List<MinMaxDoubleType> channelsMinMax = new List<MinMaxDoubleType>();
    }

    public class CurrentYAxisType
    {
        public double Min, Max;
    }

    public class MinMaxDoubleType
    {
        public double Min, Max;
        public bool Initiated;
    }
}
