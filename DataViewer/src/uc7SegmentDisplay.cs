using System.Windows.Controls;

namespace DataViewer
{
    // Element type of uc7SevenDisplayPanel's digit array.
    public class uc7SegmentDisplay : UserControl
    {
    }
}
