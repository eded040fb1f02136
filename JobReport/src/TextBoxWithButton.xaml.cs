using System.Windows.Controls;

namespace JobReport
{
    /// <summary>
    /// Interaction logic for TextBoxWithButton.xaml
    /// </summary>
    public partial class TextBoxWithButton : UserControl
    {
        /// <summary>
        /// There is no behavior beyond loading the markup with its text block and label.
        /// </summary>
        public TextBoxWithButton()
        {
            InitializeComponent();
        }
    }
}
