/*
 * Fills the window's DataTable with one row per record id in idList, then binds that table to the
 * grid. Each id is read through the DB object for the channels in channelList. The progress bar,
 * window enabling and grid binding go through Dispatcher.Invoke. previousDateTime is shared across
 * iterations and calls, deciding whether a record counts as a repeat of the one before.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Threading;
using System.Windows.Interop;
using Arction.Wpf.Charting;
using Arction.Wpf.Charting.SeriesXY;
using Arction.Wpf.Charting.Axes;
using Arction.Wpf.Charting.Titles;
using Arction.Wpf.Charting.Fittings;
using Arction.Wpf.Charting.LegendBoxes;
using Arction.Wpf.Charting.Views.ViewXY;
using Arction.Wpf.Charting.Views.ViewLinear;
using Arction.Wpf.Charting.LineStyles;
using Arction.Wpf.Charting.Tools;
using Arction.WPF.Charting.Views;
using Microsoft.Win32;
using dmslib;
using Arction.Wpf.CustomGUI;
namespace DataViewer
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        // State that DisplayData reads.
        private List<int> idList;
        private DataTable table;
        private DB db;
        private List<ChannelViewType> channelList;
        private bool modifiedData;
        /// <summary>
        /// Set after every successful read, kept or not, and never reset here, so a new run
        /// compares its first record with the last timestamp of the previous run.
        /// </summary>
        private DateTime previousDateTime;
        private bool rbFilter1IsChecked;
        private RecordFilterType recFilter;
        private DataExportOptionsType de;

        private void DisplayData()
        {
            if (idList != null)
            {
               
                ExportData ed = new ExportData(mainData);
                Dispatcher.Invoke(() => {
                    pbDataTableViewLoading.Maximum = idList.Count;
                    pbDataTableViewLoading.Value = 0;
                    pbDataTableViewLoading.Visibility = Visibility.Visible;
                    // The window stays disabled until the final Dispatcher block re-enables it.
                    this.IsEnabled = false;
                });
                int cnt = 0;
                
                foreach (int id in idList)
                {
                    cnt++;
                    
                    Dispatcher.Invoke(() =>
                    {
                        // Progress updates are thinned by count: under 1000 ids every record,
                        // under 10000 every 10th, otherwise every 100th, so 25000 ids give 250
                        // updates.
                        if(idList.Count < 1000) { pbDataTableViewLoading.Value = cnt; }
                        else if (idList.Count < 10000) { if (cnt % 10 == 0) pbDataTableViewLoading.Value = cnt; }
                        else  { if (cnt % 100 == 0) pbDataTableViewLoading.Value = cnt; }
                        
                    });
                    

                    // A new row is created for every id but added only when the record is kept.
                    DataRow row = table.NewRow();
                    List<float> list = null;
                    DateTime timestamp;

                    // When the read fails, the record is skipped and previousDateTime is left
                    // unchanged.
                    if (db.ReadDataLineAllChannelsAt(id, channelList, modifiedData, out list, out timestamp))
                    {
                        
                        // Kept when CompareDateTime returns false for the two timestamps, or when
                        // filter 1 is checked with a zero period, which keeps every successfully
                        // read record.
                        if(!CompareDateTime(previousDateTime,timestamp) || (rbFilter1IsChecked == true && recFilter.period_hour == 0 && recFilter.period_min == 0 && recFilter.period_sec == 0)    )
                        {

                            row[0] = id;
                            row[1] = ed.ConvertDateTimeFormatDefault(timestamp);
                            if (list != null)
                            {
                                // Columns are 0 for id, 1 for time, then ch+2 per channel; on a
                                // count mismatch only id and time are filled.
                                if (list.Count == channelList.Count)
                                {
                                    for (int ch = 0; ch < channelList.Count; ch++)
                                    {
                                        row[ch + 2] = dmslib.ConvertDouble.ToDouble(list[ch], de.DigitsPrograms);
                                    }
                                }
                            }
                            table.Rows.Add(row);
                        }

                        

                        previousDateTime = timestamp;
                     }
                }
                
            }
            // Runs even when idList is null, so the grid is rebound and the window re-enabled
            // either way.
            Dispatcher.Invoke(() =>
            {
                this.IsEnabled = true;
                dgTable.ItemsSource = table.DefaultView;
                ChangeDataGridStyle();
                pbDataTableViewLoading.Visibility = Visibility.Collapsed;

            }
            );

        }

        public enum HorizontalLineType
        {
            Alarm,Limit,Unknown
        }

        public enum RescalingMode { None, OnlyX, OnlyY, XAndSelectedY, All, InFunction };
    }
}
