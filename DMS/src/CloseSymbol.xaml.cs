/*
 * The code-behind only loads the control's XAML and has no logic of its own.
 */
namespace DMS
{
    using System.Windows.Controls;

    public partial class CloseSymbol : UserControl
    {
        public CloseSymbol()
        {
            this.InitializeComponent();
        }
    }
}
