using System.Windows;
using System.Windows.Controls;

namespace Imex
{
    /// <summary>
    /// Interaction logic for TextBoxWithButton.xaml
    /// </summary>
    public partial class TextBoxWithButton : UserControl
    {
        /// <summary>
        /// All layout is in XAML. No behaviour is added here.
        /// </summary>
        public TextBoxWithButton()
        {
            InitializeComponent();
        }



    }
}
