using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows;
using dmslib;

namespace DataViewer
{
    /// <summary>
    /// Sets the value of virtual channels of a job from a chosen time on, then makes every chart view reload.
    /// </summary>
    public partial class SetVirtualChannels : Window
    {
        private JobType job;
        private DateTime from;

        public SetVirtualChannels(JobType job, DateTime from, List<ChannelViewType> channels)
        {
            InitializeComponent();
            this.job = job;
            this.from = from;
            lblFrom.Content = job.name + ": " + from.ToString();
            foreach (ChannelViewType channel in channels)
            {
                object obj;
                if (!UnitList.GetFromParameters(channel.Parameters, "Virtual", UnitList.OutputValueTypes.Normal, out obj)) continue;
                var field = new ucVirtualChannelField(channel);
                field.Save += field_Save;
                spChannels.Children.Add(field);
            }
        }

        // The value goes into <channel>_1 of every record from the chosen time to the job's end (now while it runs).
        private void field_Save(ChannelViewType channel, float newValue)
        {
            MainData mainData = MainWindow.Instance.mainData;
            DB db = new DB(DB.GetConnectionString(channel.serverIp, mainData), mainData);
            DateTime to = job.stopJob != default(DateTime) ? job.stopJob : DateTime.Now;
            List<int> ids = db.ReadFilteredIds(DB.GetDataTableName(channel.identifier, channel.unitConnection), from, to);
            if (ids.Count == 0) return;
            try
            {
                MainWindow.WriteData(channel, newValue, ids[0], ids[ids.Count - 1]);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }
            RefreshChartViews();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        // Sends NP_RELOAD to every running DataViewer (each listens on a pipe named by its process id).
        public static void RefreshChartViews()
        {
            NamedPipes namedPipes = new NamedPipes();
            foreach (Process process in Process.GetProcessesByName(Path.GetFileNameWithoutExtension(Globals.dataViewerProgramName)))
                namedPipes.Send(Constants.NP_RELOAD, process.Id.ToString(), 100);
        }
    }
}
