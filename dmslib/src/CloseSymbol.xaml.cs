/*
 * WPF user control whose code only loads the layout defined in its XAML.
 */
using System.Windows.Controls;

namespace dmslib
{
    public partial class CloseSymbol : UserControl
    {
        public CloseSymbol()
        {
            InitializeComponent();
        }
    }
}
