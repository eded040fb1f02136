using System.Windows.Controls;
using System.Windows.Media;

namespace DataViewer
{
    /// <summary>
    /// Time, value and unit of the series point under the mouse.
    /// </summary>
    public partial class MouseOverValueBox : UserControl
    {
        public MouseOverValueBox()
        {
            InitializeComponent();
        }

        public void SetForeground(Brush brush)
        {
            lblTime.Foreground = lblValue.Foreground = lblUnit.Foreground = brush;
        }
    }
}
