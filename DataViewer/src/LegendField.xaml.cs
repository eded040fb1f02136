using System.Windows.Controls;

namespace DataViewer
{
    /// <summary>
    /// One legend entry: show/hide check box, series colour, series name. Tag = unitConnection + channelName.
    /// </summary>
    public partial class LegendField : UserControl
    {
        public LegendField()
        {
            InitializeComponent();
        }
    }
}
