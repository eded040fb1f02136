// **********************************************************************************
// File name: ucHorizontalLineField.cs
// **********************************************************************************

//  UI dependencies
using System.Windows;
using System.Windows.Forms;
using Control = System.Windows.Controls.Control;
using ComboBox = System.Windows.Controls.ComboBox;
using Panel = System.Windows.Controls.Panel;
using TextBox = System.Windows.Controls.TextBox;
using PrintDialog = System.Windows.Controls.PrintDialog;
using MessageBox = System.Windows.MessageBox;
using UserControl = System.Windows.Controls.UserControl;
// WPF
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
// LightningCHart types
using LightningChartLib.WPF.Charting.Views.ViewXY;
using LightningChartLib.WPF.Charting;
using LightningChartLib.WPF.Charting.Axes;     // interaction with axis ticks
using dmslib;

namespace DataViewer
{
    /// <summary>
    /// Interaction logic for ucHorizontalLineField.xaml
    /// </summary>
    public partial class ucHorizontalLineField : UserControl
    {
        /// <summary>
        /// Raised only by btnRemove_Click; the subscriber receives this field so it can take it out
        /// of its list.
        /// </summary>
        public delegate void RemoveLine(ucHorizontalLineField ucHorizontalLineField);
        public event RemoveLine removeLine;
        
        /// <summary>
        /// The bound source object. GetData copies only its AxisUnit and never writes back to it.
        /// </summary>
        public dmslib.HorizontalLine horizontalLine = null;
        /// <summary>
        /// Setting DataContext to the line lets the XAML bindings read its properties. The empty
        /// handler keeps removeLine non-null, so the remove button does not throw without a
        /// subscriber.
        /// </summary>
        public ucHorizontalLineField(dmslib.HorizontalLine horizontalLine)
        {
            this.horizontalLine = horizontalLine;
            InitializeComponent();
            this.DataContext = horizontalLine;
            this.removeLine += new RemoveLine(ucHorizontalLineField_removeLine);

        }

        private void ucHorizontalLineField_removeLine(ucHorizontalLineField lineSettings)
        {
        }
        /// <summary>
        /// Colours the value box black when ConvertDouble can parse its text and red when it
        /// cannot, and returns the same result.
        /// </summary>
        public bool CheckData()
        {
            double checkTest = 0;
            if (ConvertDouble.TryConvertToDouble(this.tbValue.Text, out checkTest))
            {
                this.tbValue.Foreground = Brushes.Black;
                return true;
            }
            else
            {
                this.tbValue.Foreground = Brushes.Red;
                return false;
            }
        }

        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            removeLine(this);
        }

        /// <summary>
        /// KeyDown fires before the key changes the text, so the length check sees the old text.
        /// Once it is longer than 30 characters, further keys are marked handled and blocked.
        /// </summary>
        private void tbText_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (this.tbText.Text.Length > 30)
            {
                e.Handled = true;
            }
            CheckData();
        }

        /// <summary>
        /// KeyUp runs after the key has changed the text, so validation sees the current value.
        /// </summary>
        private void tbValue_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            CheckData();
        }
        
        /// <summary>
        /// Return data as new HorizontalLine
        /// </summary>
        public bool GetData (out dmslib.HorizontalLine hLine)
        {
            if (CheckData())
            {
                double checkTest = 0;
                if (ConvertDouble.TryConvertToDouble(this.tbValue.Text, out checkTest))
                {
                    hLine = new dmslib.HorizontalLine();
                    hLine.AxisUnit = this.horizontalLine.AxisUnit;
                    hLine.Text= this.tbText.Text;
                    hLine.YValue = checkTest;
                    return true;
                }
                else
                {
                    hLine = null;
                    return false;
                }
            }
            else
            {
                hLine = null;
                return false;
            }
        }
    }
}
