/*
 * Edits a list of horizontal lines that belongs to the caller, with one row control per line. Add
 * appends an empty line on the Y axis chosen in the combo box. The caller's list is cleared and
 * refilled from the rows only on OK, and only after every row passes CheckData. Closing the window
 * any other way leaves the list unchanged.
 */
using System.Collections.Generic;
using System.Windows;
using dmslib;

namespace DataViewer
{
    /// <summary>
    /// Edits the horizontal lines in place: one row per line, new lines on a chosen Y axis; OK replaces the list's contents.
    /// </summary>
    public partial class HorizontalLines : Window
    {
        /// <summary>
        /// The caller's own list, kept by reference, so what OK writes into it is visible to the
        /// caller.
        /// </summary>
        private List<HorizontalLine> lines;

        public HorizontalLines(List<HorizontalLine> lines, List<string> yAxisNames)
        {
            InitializeComponent();
            this.lines = lines;
            cbAxis.ItemsSource = yAxisNames;
            // Preselects the first axis name. If the name list is empty, nothing is selected and
            // Add does nothing.
            cbAxis.SelectedIndex = 0;
            foreach (HorizontalLine line in lines)
                AddRow(line);
        }

        private void AddRow(HorizontalLine line)
        {
            var row = new ucHorizontalLineField(line);
            row.removeLine += row_removeLine;
            spLines.Children.Add(row);
        }

        private void row_removeLine(ucHorizontalLineField row)
        {
            spLines.Children.Remove(row);
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            if (cbAxis.SelectedItem == null) return;
            AddRow(new HorizontalLine() { AxisUnit = (string)cbAxis.SelectedItem, Text = "" });
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            bool allValid = true;
            // &= does not short-circuit, so CheckData runs on every row even after one has failed.
            foreach (ucHorizontalLineField row in spLines.Children)
                allValid &= row.CheckData();
            if (!allValid) return;

            lines.Clear();
            foreach (ucHorizontalLineField row in spLines.Children)
            {
                HorizontalLine line;
                // A row whose GetData returns false is left out of the rebuilt list.
                if (row.GetData(out line)) lines.Add(line);
            }
            Close();
        }
    }
}
