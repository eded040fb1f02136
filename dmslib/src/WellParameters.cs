/*
 * Holds well geometry values in plain classes with public fields and no logic, together with the
 * pumping-mode enum of a wellbore.
 */
using System.Collections.Generic;

namespace dmslib
{
    // Well geometry in calculation units (BottomHoleSettings.Units).
    public class WellParameters
    {
        public class WellTubularDataPoint
        {
            public double innerDiameter;
        }

        public class WellDeviationDataPoint
        {
            public double md;
        }

        /// <summary>
        /// Null until a caller assigns it.
        /// </summary>
        public List<WellDeviationDataPoint> DeviationData;
    }

    public class WellboreData
    {
        public enum PumpingMode { STANDARD }
    }
}
