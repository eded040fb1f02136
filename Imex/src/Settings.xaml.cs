/*
 * A dialog that edits the filter object it is given. Window_Loaded fills the date pickers and the
 * sample-divider list from the table info entry that MainWindow picks by lowest record count. OK
 * writes the checkbox, date and divider choices back into the filter field, and Cancel closes
 * without writing. The two date pickers keep their limits linked so that the start cannot pass the
 * end, nor the end fall before the start.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Imex
{
    public partial class Settings : Window
    {
        dmslib.DataExportOptionsType dataExportOptions;
        List<dmslib.DataTableInfoType> dataTableInfos;
        dmslib.ExportDataFilterType filter;
        dct.LngDictionary dictionary;
        /// <summary>
        /// Indexes the table info entry that drives the filter tab. It is set on load and reused by
        /// the Default button.
        /// </summary>
        int tableIndex = 0;
        public Settings(dmslib.DataExportOptionsType dataExportOptions, List<dmslib.DataTableInfoType> dataTableInfos, dmslib.ExportDataFilterType filter)
        {
            InitializeComponent();

            this.dataExportOptions = dataExportOptions;
            this.dataTableInfos = dataTableInfos;
            this.filter = filter;
            // The dictionary comes from MainWindow.Instance, so the main window must exist before
            // this dialog is built.
            this.dictionary = MainWindow.Instance.dictionary;

        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
           SetupTabExportOptions(this.dataExportOptions);
            tableIndex = MainWindow.Instance.GetIndexTheLowestNumberOfRecords(dataTableInfos);
            SetupTabFilter(dataTableInfos, tableIndex, this.filter);
        }

        private void SetupTabExportOptions(dmslib.DataExportOptionsType _dataExportOptions)
        {
           
        }
        
        /// <summary>
        /// If the table's start or end ID is -1, the sample list is left empty and the date pickers
        /// are not touched.
        /// </summary>
        private void SetupTabFilter(List<dmslib.DataTableInfoType> _dataTableInfos, int tableIndex, dmslib.ExportDataFilterType _filter)
        {
            this.cbDateTimeFilter.IsChecked = _filter.dateTimeEnabled;
            this.cbDataFilter.IsChecked = _filter.sampleFilterEnabled;

            cbSampleFilter.Items.Clear();

            if (_dataTableInfos[tableIndex].startID != -1 && _dataTableInfos[tableIndex].endID != -1)
            {
                // Always true right after the Clear above, so the items are added in
                // sampleDividers order, which lets btnOK_Click map SelectedIndex back to the
                // array.
                if (this.cbSampleFilter.Items.Count == 0)
                {
                    foreach (int div in _filter.sampleDividers)
                        this.cbSampleFilter.Items.Add("1/" + div.ToString());
                }
                if (this.cbSampleFilter.Items.Count > 0)
                {
                    if (_filter.sampleFilterEnabled)
                    {
                        // Finds the position of the current divider. For example, dividers {1, 10,
                        // 100} with divider 10 select index 1, which shows "1/10".
                        int i = 0;
                        for (i = 0; i < _filter.sampleDividers.Length; i++)
                        {
                            if (_filter.sampleDivider == _filter.sampleDividers[i])
                            {
                                break;
                            }
                        }
                        this.cbSampleFilter.SelectedIndex = i;
                    }
                    else
                        this.cbSampleFilter.SelectedIndex = 0;
                }

                // The picker limits come from the table's full range, while the shown values use
                // the filtered range when both filtered IDs are set.
                dpStartDateTime.Minimum = _dataTableInfos[tableIndex].startDateTime;
                dpEndDateTime.Maximum = _dataTableInfos[tableIndex].endDateTime;

                if (_dataTableInfos[tableIndex].startFilteredID != -1 && _dataTableInfos[tableIndex].endFilteredID != -1)
                {
                    this.dpStartDateTime.Value = _dataTableInfos[tableIndex].startFilteredDateTime;
                    this.dpEndDateTime.Value = _dataTableInfos[tableIndex].endFilteredDateTime;
                }
                else
                {
                    this.dpStartDateTime.Value = _dataTableInfos[tableIndex].startDateTime;
                    this.dpEndDateTime.Value = _dataTableInfos[tableIndex].endDateTime;
                }

                this.dpStartDateTime.Maximum = this.dpEndDateTime.Value;
                this.dpEndDateTime.Minimum = this.dpStartDateTime.Value;
            }
        }


        private void cbDataFormat_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        /// <summary>
        /// cbSampleFilter may still be null if this handler runs before that field has been
        /// assigned.
        /// </summary>
        private void cbDataFilter_Unchecked(object sender, RoutedEventArgs e)
        {
            if (cbSampleFilter == null) return;
            if (cbSampleFilter.Items.Count > 0) cbSampleFilter.SelectedIndex = 0;
        }

        /// <summary>
        /// A default filter is shown in the controls only. The stored filter changes only when OK
        /// is pressed.
        /// </summary>
        private void btnTabDataFilterDefault_Click(object sender, RoutedEventArgs e)
        {
            dmslib.ExportDataFilterType filter = new dmslib.ExportDataFilterType(true);
            SetupTabFilter(dataTableInfos, tableIndex, filter);
        }

        /// <summary>
        /// Each change re-links the limits, so the start cannot be moved past the current end, nor
        /// the end before the current start.
        /// </summary>
        private void dpStartDateTime_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            dpStartDateTime.Maximum = dpEndDateTime.Value;
            dpEndDateTime.Minimum = dpStartDateTime.Value;
        }

        private void dpEndDateTime_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            dpStartDateTime.Maximum = dpEndDateTime.Value;
            dpEndDateTime.Minimum = dpStartDateTime.Value;
        }
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
             
            filter.dateTimeEnabled = this.cbDateTimeFilter.IsChecked.Value;
            // If the date filter is checked but either picker is empty, the date filter is saved
            // as disabled.
            if (filter.dateTimeEnabled && this.dpStartDateTime.Value.HasValue && this.dpEndDateTime.Value.HasValue)
            {
                // The date range is taken only when both pickers hold a value.
                filter.startDateTime = this.dpStartDateTime.Value.Value;
                filter.endDateTime = this.dpEndDateTime.Value.Value;
            }
            else filter.dateTimeEnabled = false;

            // The sample filter is kept only when it is checked and the list has entries, and the
            // selected index is mapped back through sampleDividers.
            if ((this.cbDataFilter.IsChecked == true) && this.cbSampleFilter.Items.Count > 0)
            {
                filter.sampleFilterEnabled = true;
                filter.sampleDivider = this.filter.sampleDividers[cbSampleFilter.SelectedIndex];
            }
            else
            {
                filter.sampleFilterEnabled = false;
            }
            this.Close();
        }

    }
}
