/*
 * Mutable settings object for one channel filter: an enabled flag, view information, a selected
 * point count, a start and end index, point arrays and a maximum X value.
 */
using System.Collections.Generic;
using dmslib;

namespace DataViewer
{
    public class ChannelFilterType
    {
        public bool isEnabled { get; set; }
        public ChannelViewType additionalInfo { get; set; }
        public int selectedPoints { get; set; }
        public int startIndex { get; set; }
        public int endIndex { get; set; }

        public List<double[]> listOfPoints { get; set; }
        public double maxXValue { get; set; }
    }
}
