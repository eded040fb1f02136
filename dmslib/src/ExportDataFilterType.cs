using System;

namespace dmslib
{
    // Which records an export writes: a date/time range and/or every n-th sample.
    public class ExportDataFilterType
    {
        public bool dateTimeEnabled;
        public bool sampleFilterEnabled;
        public DateTime startDateTime;
        public DateTime endDateTime;
        public int sampleDivider = 1;
        public int[] sampleDividers;

        public ExportDataFilterType() { }

        // With the list of dividers the settings window offers.
        public ExportDataFilterType(bool withDividers)
        {
            if (withDividers) sampleDividers = new int[] { 1, 2, 5, 10, 20, 50, 100, 1000 };
        }
    }
}
