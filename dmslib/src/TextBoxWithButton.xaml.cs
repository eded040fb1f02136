/*
 * Exposes the inner text box's text as the control's Text property, reading and writing it
 * directly.
 */
using System.Windows.Controls;

namespace dmslib
{
    public partial class TextBoxWithButton : UserControl
    {
        public TextBoxWithButton()
        {
            InitializeComponent();
        }

        public string Text { get => tbBox.Text; set => tbBox.Text = value; }
    }
}
