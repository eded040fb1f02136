/*
 * Keeps the text boxes' contents numeric. KeyDown saves the box's current text, and TextChanged
 * tries to parse the new text. On failure it shows a message, puts back the saved text and moves
 * the caret to the end. Which culture it parses with depends on the separator typed.
 */
using dmslib;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DataViewer {
    /// <summary>
    /// Interaction logic for ucAlarmsField.xaml
    /// </summary>
    public partial class ucAlarmsField : UserControl {
        /// <summary>
        /// Holds the text the box had at its last KeyDown, used as the fallback after a failed
        /// parse.
        /// </summary>
        string textTemp = "";

        public ucAlarmsField() {
            InitializeComponent();
            }

        private void tb_TextChanged(object sender, TextChangedEventArgs e) {
            TextBox tb = sender as TextBox;
            // Empty text and a lone "-" are let through, so the user can clear the box or begin a
            // negative number.
            if(!string.IsNullOrEmpty(tb.Text) && !tb.Text.Equals("-")) {
                string text = tb.Text.Replace("\u2212","-");
                // A dot is parsed with en-GB and a comma with pl-PL, each allowing only a leading
                // sign and a decimal point. Example: "1.5" and "1,5" both pass, but "1,000.5"
                // takes the dot branch and fails. Text with neither separator uses the current
                // culture's default parsing.
                if(tb.Text.Contains('.')) {
                    double d;
                    if(!double.TryParse(tb.Text, System.Globalization.NumberStyles.AllowLeadingSign | System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.CreateSpecificCulture("en-GB"), out d)) {
                        MessageBox.Show("'dot ', cannot parse: " + tb.Text);
                        // Assigning Text raises TextChanged again, this time with the restored
                        // text.
                        tb.Text = textTemp;
                        tb.CaretIndex = tb.Text.Length;
                        }
                    }
                else if(tb.Text.Contains(',')) {
                    double d;
                    if(!double.TryParse(tb.Text, System.Globalization.NumberStyles.AllowLeadingSign | System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.CreateSpecificCulture("pl-PL"), out d)) {
                        MessageBox.Show("'coma', cannot parse: " + tb.Text);
                        tb.Text = textTemp;
                        tb.CaretIndex = tb.Text.Length;
                        }
                    }
                else 
                    { 
                    if(!double.TryParse(tb.Text, out double d)) {
                        MessageBox.Show("cannot parse: " + tb.Text);
                        tb.Text = textTemp;
                        tb.CaretIndex = tb.Text.Length;
                        }
                    }
                }
            }

        private void tb_KeyDown(object sender, KeyEventArgs e) {
            TextBox tb = sender as TextBox;
            textTemp = tb.Text;
            }
        }
    }
