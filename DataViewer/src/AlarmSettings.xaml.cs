/*
 * Lets the user edit per-channel alarm limits and pick the alarm sound, writing the results
 * directly into the shared ldData object. When the window loads, LoadAlarms fills the sound combo
 * box from MainWindow.GetAlarmSounds. It also adds one ucAlarmsField row, bound through
 * DataContext, for each channel that has a matching alarm entry. Closing the drop-down plays a
 * preview of the chosen sound. OK runs TabAlarmsApply, which validates the rows and copies them
 * back, and the window closes only if that succeeds.
 */
using dct;
using dmslib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Media;
using System.IO;
using System.Windows.Media;
using System.Threading;

namespace DataViewer
{
    /// <summary>
    /// Interaction logic for AlarmSettings.xaml
    /// </summary>
    public partial class AlarmSettings : Window
    {
        LDData ldData = null;
        LngDictionary dictionary=null;
        List<string> alarms = null;
        System.Media.SoundPlayer player = new System.Media.SoundPlayer();

        public AlarmSettings(LDData ldData, LngDictionary dictionary)
        {
            this.ldData = ldData;
            this.dictionary = dictionary;
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            LoadAlarms();
        }

        private void LoadAlarms()
        {
            // The sound list is fetched only while still null, and is reused afterwards.
            if (alarms == null)
            {
                alarms = MainWindow.GetAlarmSounds(dictionary);
            }
            foreach (string alarm in alarms)
                cbSounds.Items.Add(Path.GetFileNameWithoutExtension(alarm));

            // The stored sound is preselected only when it is an existing file whose full path
            // appears in the list. Otherwise the selection stays at -1 and the fallback below
            // applies.
            if (File.Exists(ldData.alarmSound))
            {
                int index = alarms.FindIndex(x => x == ldData.alarmSound);
                if (index != -1)
                    cbSounds.SelectedIndex = index;
            }

            if (cbSounds.SelectedIndex == -1)
            {
                // Falls back to the first entry. This needs GetAlarmSounds to return at least one
                // item, or alarms[0] throws.
                ldData.alarmSound = Path.GetFileNameWithoutExtension(alarms[0]);
                cbSounds.SelectedIndex = 0;
            }

            foreach (var item in ldData.channelList)
            {
                ucAlarmsField ucAF = new ucAlarmsField();
                int unitNumber = FindUnitNumber(ldData.channelList);
                // When channels come from more than one unit, the unit name is prefixed so that
                // channels with the same name can be told apart.
                if (unitNumber > 1)
                    ucAF.lblChannelName.Content = item.unitNameUser + ", " + item.channelNameUser;
                else
                    ucAF.lblChannelName.Content = item.channelNameUser;

                // The key joins the unit connection and the channel name and must equal an alarm's
                // tag. Channels without a matching alarm get no row, and TabAlarmsApply finds rows
                // by the same key.
                ucAF.Tag = item.unitConnection + item.channelName;
                int index = ldData.alarms.FindIndex(x => x.tag == (string)ucAF.Tag);
                if (index != -1)
                {
                    // The row binds to the alarm object itself, so its fields start with the
                    // alarm's current limits and flags.
                    ucAF.DataContext = ldData.alarms[index];
                    spAlarmsList.Children.Add(ucAF);
                }
            }
        }

        private void cbSounds_DropDownClosed(object sender, EventArgs e)
        {
            if (alarms == null)
                return;

            if ((cbSounds.SelectedIndex != -1) && (cbSounds.SelectedIndex <= alarms.Count))
            {
                // Stops any preview still playing before starting the next one.
                player.Stop();

                // Index 0 is not played as a file. Instead it gives two 100 ms beeps at 3000 Hz
                // with a 100 ms pause, run on a background thread so the UI is not held up and the
                // thread cannot keep the process alive.
                if (cbSounds.SelectedIndex > 0)
                {
                    // Load or play failures, such as a missing file, are caught, and the preview
                    // simply stays silent.
                    try
                    {
                        string alarmPathName = alarms[cbSounds.SelectedIndex];
                        player.SoundLocation = alarmPathName;
                        player.Load();
                        player.Play();
                    }
                    catch
                    {

                    }
                }
                else
                {
                    Thread thread = new Thread(() =>
                    {
                        Console.Beep(3000, 100);
                        System.Threading.Thread.Sleep(100);
                        Console.Beep(3000, 100);
                    });

                    thread.IsBackground = true;
                    thread.Start();
                }

            }
        }

        /// <summary>
        /// Writes each row back to its matching alarm in ldData, then stores the selected sound
        /// path. It returns false at the first row whose max is not above its min, and rows
        /// processed before that one are already applied.
        /// </summary>
        private bool TabAlarmsApply()
        {
            foreach (var item in spAlarmsList.Children)
            {
                if (item is ucAlarmsField)
                {
                    ucAlarmsField alarm = item as ucAlarmsField;

                    int index = ldData.alarms.FindIndex(x => x.tag == (string)alarm.Tag);

                    if (index != -1)
                    {
                        // Rows where either text box fails to parse are skipped without an error
                        // and keep their previous values.
                        if (ConvertDouble.TryConvertToDouble(alarm.tbAlarmMin.Text, out double min) &&
                            ConvertDouble.TryConvertToDouble(alarm.tbAlarmMax.Text, out double max)
                            )
                        {
                            // Max must be strictly greater than min: min 5 with max 5 is rejected,
                            // while min 5 with max 6 is accepted.
                            if (max > min)
                            {
                                alarm.tbAlarmMin.Foreground = new SolidColorBrush(Colors.Black);
                                alarm.tbAlarmMax.Foreground = new SolidColorBrush(Colors.Black);

                                ldData.alarms[index].valueMin = min;
                                ldData.alarms[index].valueMax = max;

                                ldData.alarms[index].minAlarmEnabled = (bool)alarm.cbEnableAlarmMin.IsChecked;
                                ldData.alarms[index].maxAlarmEnabled = (bool)alarm.cbEnableAlarmMax.IsChecked;
                                ldData.alarms[index].minSoundEnabled = (bool)alarm.cbAlarmMinSound.IsChecked;
                                ldData.alarms[index].maxSoundEnabled = (bool)alarm.cbAlarmMaxSound.IsChecked;
                            }
                            else
                            {
                                MessageBox.Show(dictionary.Translate("max") + "<=" + dictionary.Translate("min") + "!", dictionary.Translate("Error!"));
                                // Red text marks the failing row. It turns black again once the
                                // row validates on a later OK.
                                alarm.tbAlarmMin.Foreground = new SolidColorBrush(Colors.Red);
                                alarm.tbAlarmMax.Foreground = new SolidColorBrush(Colors.Red);
                                return false;
                            }
                        }
                    }
                }
            }

            if ((cbSounds.SelectedIndex != -1) && (cbSounds.SelectedIndex <= alarms.Count))
            {
                ldData.alarmSound = alarms[cbSounds.SelectedIndex];
            }

            return true;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // The window stays open when validation fails, so the user can correct the values.
            if (TabAlarmsApply())
                Close();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Counts runs of consecutive channels that share a unitConnection, not distinct units. A,
        /// A, B gives 2, while A, B, A gives 3. LoadAlarms only checks whether the result is above
        /// 1.
        /// </summary>
        private int FindUnitNumber(List<ChannelViewType> channels)
        {
            string lastUnit = "";
            int unitNumber = 0;
            foreach (ChannelViewType channel in channels)
            {
                if (channel.unitConnection != lastUnit)
                    unitNumber++;
                lastUnit = channel.unitConnection;
            }
            return unitNumber;
        }
    }
}
