// Stand-in for the third-party WPF gauge library (assembly Arction.WPF.Gauges): the Gauge control with its
// primary and secondary scales. Draws nothing; the scales hold the ranges, angles, value and colour set on them.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Arction.Gauges
{
    public class Gauge : Control
    {
        public ObservableCollection<Scale> SecondaryScales { get; } = new ObservableCollection<Scale>();
        public Scale PrimaryScale { get; set; }
    }

    public class Scale : FrameworkElement
    {
        // The code reads the angles before it sets them: a dial from 225° round to -45°.
        public double AngleBegin { get; set; } = 225;
        public double AngleEnd { get; set; } = -45;
        public double RangeBegin { get; set; }
        public double RangeEnd { get; set; } = 100;
        public double Value { get; set; }
        public Color DialColor1 { get; set; }
    }
}

// Namespaces the code imports without using a type from them.
namespace Arction.WPF.Gauges { public class GaugesPlaceholder { } }
namespace Arction.WPF.Gauges.Indicators { public class IndicatorsPlaceholder { } }
