// **********************************************************************************
// File name: ucLineSettings.cs
// **********************************************************************************

using System;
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

namespace DataViewer
{
    /// <summary>
    /// Interaction logic for ucLineSettings.xaml
    /// </summary>
    public partial class ucLineSettings : UserControl
    {
        public ucLineSettings()
        {
            InitializeComponent();
            
        }

        /// <summary>
        /// If the text does not parse, TryParse yields 0 and that 0 is compared with
        /// MyGlobals.LineThicknessMin. The value drops by one only while it is above the minimum,
        /// so repeated clicks stop at LineThicknessMin.
        /// </summary>
        private void btnThicknessMinus_Click(object sender, RoutedEventArgs e)
        {
            int.TryParse(tbLineThickness.Text, out int thicknessValue);
            if (thicknessValue > MyGlobals.LineThicknessMin)
            {
                thicknessValue--;
                tbLineThickness.Text = thicknessValue.ToString();
            }
        }

        /// <summary>
        /// Unparseable text counts as 0. Each click adds one while the value is below
        /// MyGlobals.LineThicknessMax, so the text never goes above the maximum through this
        /// button.
        /// </summary>
        private void btnThicknessPlus_Click(object sender, RoutedEventArgs e)
        {
            int.TryParse(tbLineThickness.Text, out int thicknessValue);
            if (thicknessValue < MyGlobals.LineThicknessMax)
            {
                thicknessValue++;
                tbLineThickness.Text = thicknessValue.ToString();
            }
        }

        /// <summary>
        /// Opens the WinForms colour dialog and copies its alpha, red, green and blue channels into
        /// a WPF Color for the swatch fill. Cancelling leaves the fill unchanged.
        /// </summary>
        private void Rectangle_MouseUp(object sender, MouseButtonEventArgs e)
        {
            System.Windows.Forms.ColorDialog colorDialog = new System.Windows.Forms.ColorDialog();
            if (colorDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                System.Windows.Media.Color toWindowsColor = System.Windows.Media.Color.FromArgb(colorDialog.Color.A, colorDialog.Color.R, colorDialog.Color.G, colorDialog.Color.B);
                SolidColorBrush mySolidColorBrush = new SolidColorBrush(toWindowsColor);
                this.rctLineColor.Fill = mySolidColorBrush;
            }
        }
    }
}
