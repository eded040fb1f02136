/*
 * Shows a number as text in a label. The DisplayNumber setter formats the value with dmslib's
 * ConvertDouble, using NrOfImportantDigits as the digit count, turns any comma into a dot and
 * writes the result to lblValue. The colour properties only store brushes, while BackgroundColor
 * writes straight through to the control's own Background.
 */
using System;


using System.Windows;

using System.Windows.Controls;

using System.Windows.Media;



using dmslib;



namespace DataViewer
    {
    /// <summary>
    /// Interaction logic for uc7SevenDisplayPanel.xaml
    /// </summary>
    public partial class uc7SevenDisplayPanel : UserControl
        {
        /// <summary>
        /// Passed to ConvertDouble.ToString each time DisplayNumber is set, so changing it affects
        /// only the next number shown.
        /// </summary>
        int nrOfImportantDigits = 4;
        Brush activeColor = Brushes.Red;
        Brush inactiveColor = Brushes.LightGray;
        uc7SegmentDisplay[] displays = new uc7SegmentDisplay[5];

        public uc7SevenDisplayPanel() {
            InitializeComponent();
            }

        
        public Brush ActiveColor {
            get { return activeColor; } 
            set { activeColor = value; }
            }

        public Brush InactiveColor {
            get { return inactiveColor; }
            set { inactiveColor = value; }
            }

        public Brush BackgroundColor {
            set { this.Background = value; }
            }

        public int NrOfImportantDigits {
            get { return nrOfImportantDigits; } 
            set { nrOfImportantDigits = value; }
            }

        public double DisplayNumber {
            set {
                    {
                    string s = dmslib.ConvertDouble.ToString(value, nrOfImportantDigits);
                    // Makes the label always show a dot as the decimal separator, even if the
                    // formatted text used a comma.
                    s = s.Replace(",", ".");
                    lblValue.Content = s;
                    }
                }
            }

        }
    }
