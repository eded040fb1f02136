/*
 * Hosts one of three channel displays (large box, mini box or gauge) as the single child of
 * gdMainGrid, and keeps copies of value, decimals, validity, color and alarm settings so they can
 * be handed to whichever child InitOrRefreshBox creates or reuses. Each public setter stores its
 * value in a field first and then forwards it to the current child through ucvb. Until
 * InitOrRefreshBox has run once, ucvb is null, so these setters only update the stored copies.
 * While the job has no stop time, right-clicking a Total, DMHTotal or Virtual channel sends a
 * reset or set-value command over named pipes to every running server process.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using dmslib;
using dct;

namespace DataViewer
{
    /// <summary>
    /// Interaction logic for ucValueBox.xaml
    /// </summary>
    public partial  class ucValueBox : UserControl
    {
        /// <summary>
        /// Read by the right-click handler for the channel's parameters, names and unitConnection,
        /// and passed to each child display when it is created.
        /// </summary>
        public ChannelViewType Channel { get; set; }

        private LngDictionary dictionary;

        private JobType job;

        /// <summary>
        /// Starts at 2 in the constructor and is passed to each new child in InitOrRefreshBox.
        /// </summary>
        private int valueDecimals;

        private bool valueIsValid;

        private Brush channelColor;

        /// <summary>
        /// Passed to the two box styles only; the gauge constructor does not take it.
        /// </summary>
        private bool isText = false;

        /// <summary>
        /// 0 selects the large box, 1 the mini box, and any other value the gauge.
        /// </summary>
        private int displayMode = 0;

        private double sizeFactor = 1;

        /// <summary>
        /// The current child display, typed as object, so every forwarding method tests its type
        /// before casting.
        /// </summary>
        private object ucvb = null;

        /// <summary>
        /// Also set through the AlarmSettings method, which forwards it to the current child as
        /// well.
        /// </summary>
        public AlarmSettingsType alarmSettings;

        public ucValueBox(JobType job, ChannelViewType channel, LngDictionary dictionary, bool isText)
        {
            this.job = job;
            this.Channel = channel;
            this.dictionary = dictionary;
            this.isText = isText;
            this.valueDecimals = 2;
            InitializeComponent();
            // The right-click handler is attached only when stopJob is still DateTime.MinValue (no
            // stop time recorded) and the channel has a Total, DMHTotal or Virtual parameter;
            // otherwise right-clicks do nothing here.
            if (job.stopJob == DateTime.MinValue)
            {
                object obj;
                if (UnitList.GetFromParameters(channel.Parameters, "Total", UnitList.OutputValueTypes.Normal, out obj) || UnitList.GetFromParameters(channel.Parameters, "DMHTotal", UnitList.OutputValueTypes.Normal, out obj) || UnitList.GetFromParameters(channel.Parameters, "Virtual",UnitList.OutputValueTypes.Normal, out obj))
                {
                    rctValueBox.MouseRightButtonUp += rctValueBox_MouseRightButtonUp;
                }
            }
        }
        
       

        public double CurrentValue { get; set; }

        /// <summary>
        /// gaugeMode overrides boxStyle. The control's size and scale are the base size times
        /// sizeFactor times factor, e.g. mini with sizeFactor 1.5 gives factor 1.3, Height
        /// 28*1.5*1.3 = 54.6, Width 200*1.5*1.3 = 390 and scale 1.95. The stored state is pushed to
        /// the child before InitBox runs, so setters called earlier take effect here.
        /// </summary>
        public void InitOrRefreshBox(double sizeFactor, bool gaugeMode, int boxStyle, bool extendedName)
        {
            this.sizeFactor = sizeFactor; 
            
            if(!gaugeMode)
                displayMode = boxStyle;
            else
                displayMode = 2;
             
            double factor = 1;

            if (displayMode == 0) //veliki
            {
                this.Height = 70 * sizeFactor*factor;
                this.Width= 140 * sizeFactor*factor;
                scaleTransform.ScaleX = sizeFactor * factor;
                scaleTransform.ScaleY = sizeFactor * factor;

                // A child of a different style is removed so the grid holds only one display; a
                // child of the same style is kept and reinitialised rather than recreated.
                if (gdMainGrid.Children.Count > 0)
                {
                    if (!(gdMainGrid.Children[0] is ucValueBoxStyle1))
                        gdMainGrid.Children.Clear();
                }
                if (gdMainGrid.Children.Count == 0)
                {
                    ucvb = new ucValueBoxStyle1(job, Channel, dictionary, isText);
                    gdMainGrid.Children.Add(ucvb as ucValueBoxStyle1);
                }
                // Stored fields are copied into the child before InitBox so it draws with the
                // latest value, color and alarm limits.
                ucValueBoxStyle1 uc = gdMainGrid.Children[0] as ucValueBoxStyle1;
                uc.ValueIsValid = valueIsValid;
                uc.ValueDecimals = valueDecimals;
                uc.Value = CurrentValue;
                uc.AlarmSettings = alarmSettings;
                uc.ChannelColor = channelColor;
                uc.ExtendedName = extendedName;
                uc.InitBox();
               
            }
            else if (displayMode == 1) // mini
            {
                // Mini and gauge use an extra factor of 1.3 on top of sizeFactor, while the large
                // box uses 1.
                factor = 1.3;
                this.Height = 28 * sizeFactor*factor;
                this.Width = 200 * sizeFactor*factor;
                scaleTransform.ScaleX = sizeFactor * factor;
                scaleTransform.ScaleY = sizeFactor * factor;

                if (gdMainGrid.Children.Count > 0)
                {
                    if (!(gdMainGrid.Children[0] is ucValueBoxStyle2))
                        gdMainGrid.Children.Clear();
                }
                if (gdMainGrid.Children.Count == 0)
                {
                    ucvb = new ucValueBoxStyle2(job, Channel, dictionary, isText);
                    gdMainGrid.Children.Add(ucvb as ucValueBoxStyle2);
                }
                ucvb = gdMainGrid.Children[0] as ucValueBoxStyle2;
                ucValueBoxStyle2 uc = gdMainGrid.Children[0] as ucValueBoxStyle2;
                uc.ValueIsValid = valueIsValid;
                uc.ValueDecimals = valueDecimals;
                uc.Value = CurrentValue;
                uc.AlarmSettings = alarmSettings;
                uc.ChannelColor = channelColor;
                uc.ExtendedName = extendedName;
                uc.InitBox();
            }
            else // gauge
            {
                factor = 1.3;
                this.Height = 140 * sizeFactor *factor;
                this.Width = 140 * sizeFactor * factor;
                scaleTransform.ScaleX = sizeFactor * factor;
                scaleTransform.ScaleY = sizeFactor * factor;

                if (gdMainGrid.Children.Count > 0)
                {
                    if (!(gdMainGrid.Children[0] is ucValueBoxGauge))
                        gdMainGrid.Children.Clear();
                }
                if (gdMainGrid.Children.Count == 0)
                {
                    ucvb = new ucValueBoxGauge(job, Channel, dictionary);
                    gdMainGrid.Children.Add(ucvb as ucValueBoxGauge);
                }
                ucvb = gdMainGrid.Children[0] as ucValueBoxGauge;
                ucValueBoxGauge uc = gdMainGrid.Children[0] as ucValueBoxGauge;
                uc.ValueIsValid = valueIsValid;
                uc.ValueDecimals = valueDecimals;
                uc.Value = CurrentValue;
                uc.AlarmSettings = alarmSettings;
                uc.ChannelColor = channelColor;
                uc.ExtendedName = extendedName;
                uc.InitBox();
            }
            
        }

        /// <summary>
        /// Stores the value and redraws it at once, unlike Value, which only stores it.
        /// </summary>
        public void SetValue(double val)
        {
            CurrentValue = val;
            RefreshValue();
           
        }

        /// <summary>
        /// Updates the stored value and the child's Value without redrawing; the display changes on
        /// the next RefreshValue or InitOrRefreshBox call.
        /// </summary>
        public void Value(double currentValue)
        {
            this.CurrentValue = currentValue;
            if (ucvb == null) return;
            if (ucvb is ucValueBoxStyle1)
            {
                ucValueBoxStyle1 uc = ucvb as ucValueBoxStyle1;
                uc.Value = currentValue;
            }
            else if (ucvb is ucValueBoxStyle2)
            {
                ucValueBoxStyle2 uc = ucvb as ucValueBoxStyle2;
                uc.Value = currentValue;
            }
            else if (ucvb is ucValueBoxGauge)
            {
                ucValueBoxGauge uc = ucvb as ucValueBoxGauge;
                uc.Value = currentValue;
            }

        }

        public void ValueDecimals(int valueDecimals)
        {
            this.valueDecimals = valueDecimals;
            if (ucvb == null) return;
            if (ucvb is ucValueBoxStyle1)
            {
                ucValueBoxStyle1 uc = ucvb as ucValueBoxStyle1;
                uc.ValueDecimals = valueDecimals;
            }
            else if (ucvb is ucValueBoxStyle2)
            {
                ucValueBoxStyle2 uc = ucvb as ucValueBoxStyle2;
                uc.ValueDecimals = valueDecimals;
            }
            else if (ucvb is ucValueBoxGauge)
            {
                ucValueBoxGauge uc = ucvb as ucValueBoxGauge;
                uc.ValueDecimals = valueDecimals;
            }
        }

        public bool ValueIsValid
        {
            get
            {
                return valueIsValid;
            }
            set
            {
                valueIsValid = value;
                if (ucvb == null) return;
                if (ucvb is ucValueBoxStyle1)
                {
                    ucValueBoxStyle1 uc = ucvb as ucValueBoxStyle1;
                    uc.ValueIsValid = valueIsValid;
                }
                else if (ucvb is ucValueBoxStyle2)
                {
                    ucValueBoxStyle2 uc = ucvb as ucValueBoxStyle2;
                    uc.ValueIsValid = valueIsValid;
                }
                else if (ucvb is ucValueBoxGauge)
                {
                    ucValueBoxGauge uc = ucvb as ucValueBoxGauge;
                    uc.ValueIsValid = valueIsValid;
                }
            }
        }

        

        public bool LineVisible { get; set; }

        /// <summary>
        /// Stored so a later InitOrRefreshBox can pass it on. The gauge child reads it as a
        /// SolidColorBrush in its InitBox.
        /// </summary>
        public void ChannelColor(Brush channelColor)
        {
            this.channelColor = channelColor;
            if (ucvb == null) return;
            if (ucvb is ucValueBoxStyle1)
            {
                ucValueBoxStyle1 uc = ucvb as ucValueBoxStyle1;
                uc.ChannelColor = channelColor;
            }
            else if (ucvb is ucValueBoxStyle2)
            {
                ucValueBoxStyle2 uc = ucvb as ucValueBoxStyle2;
                uc.ChannelColor = channelColor;
            }
            else if (ucvb is ucValueBoxGauge)
            {
                ucValueBoxGauge uc = ucvb as ucValueBoxGauge;
                uc.ChannelColor = channelColor;
            }
        }

        public void AlarmSettings(AlarmSettingsType alarmSettings)
        {
            this.alarmSettings = alarmSettings;
            if (ucvb == null) return;
            if (ucvb is ucValueBoxStyle1)
            {
                ucValueBoxStyle1 uc = ucvb as ucValueBoxStyle1;
                uc.AlarmSettings = alarmSettings;
            }
            else if (ucvb is ucValueBoxStyle2)
            {
                ucValueBoxStyle2 uc = ucvb as ucValueBoxStyle2;
                uc.AlarmSettings = alarmSettings;
            }
            else if (ucvb is ucValueBoxGauge)
            {
                ucValueBoxGauge uc = ucvb as ucValueBoxGauge;
                uc.AlarmSettings = alarmSettings;
            }
        }

        /// <summary>
        /// Writes CurrentValue into the child again before asking it to redraw, so a value set only
        /// through the CurrentValue property is also shown.
        /// </summary>
        public void RefreshValue()
        {
            if (ucvb == null) return;
            if(ucvb is ucValueBoxStyle1)
            {
                ucValueBoxStyle1 uc = ucvb as ucValueBoxStyle1;
                uc.Value = CurrentValue;
                uc.RefreshValue();
            }
            else if(ucvb is ucValueBoxStyle2)
            {
                ucValueBoxStyle2 uc = ucvb as ucValueBoxStyle2;
                uc.Value = CurrentValue;
                uc.RefreshValue();
            }
            else if(ucvb is ucValueBoxGauge)
            {
                ucValueBoxGauge uc = ucvb as ucValueBoxGauge;
                uc.Value = CurrentValue;
                uc.RefreshValue();
            }
        }

        /// <summary>
        /// Does nothing before the first InitOrRefreshBox, since there is no child to show the
        /// alarm on.
        /// </summary>
        public void ShowAlarm(bool isOn)
        {
            if (ucvb == null) return;
            if (ucvb is ucValueBoxStyle1)
            {
                ucValueBoxStyle1 uc = ucvb as ucValueBoxStyle1;
                uc.ShowAlarm(isOn);
            }
            else if (ucvb is ucValueBoxStyle2)
            {
                ucValueBoxStyle2 uc = ucvb as ucValueBoxStyle2;
                uc.ShowAlarm(isOn);
            }
            else if (ucvb is ucValueBoxGauge)
            {
                ucValueBoxGauge uc = ucvb as ucValueBoxGauge;
                uc.ShowAlarm(isOn);
            }
        }

        /// <summary>
        /// Checks stopJob again before acting. A channel with both a total parameter and Virtual
        /// gets both prompts, one after the other.
        /// </summary>
        private void rctValueBox_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (job.stopJob == DateTime.MinValue)
            {
                object obj;

                if (UnitList.GetFromParameters(Channel.Parameters, "Total", UnitList.OutputValueTypes.Normal, out obj) || UnitList.GetFromParameters(Channel.Parameters, "DMHTotal", UnitList.OutputValueTypes.Normal, out obj))
                {
                    // The reset is sent only after the user confirms with OK in a translated
                    // dialog.
                    if (MessageBox.Show(dictionary.Translate("DoYouWantToResetChannel") + ": '" + Channel.channelNameUser + "'?", dictionary.Translate("Reset Total"), MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                    {
                        NamedPipes namedPipes = new NamedPipes();
                        // The command goes to every process with the server's name, so each
                        // running instance receives it.
                        Process[] processesByName = Process.GetProcessesByName(Globals.serverProcessName);
                        foreach (Process process in processesByName)
                        {
                            // The message is the command prefix followed by unitConnection and
                            // channelName, joined by ";;;".
                            namedPipes.Send(Constants.NP_RESET_TOTAL + Channel.unitConnection + ";;;" + Channel.channelName, process.Id.ToString(), 100);
                        }
                    }
                }

                if (UnitList.GetFromParameters(Channel.Parameters, "Virtual", UnitList.OutputValueTypes.Normal, out obj))
                {
                    {
                        double newValue;
                        SetNewValue setNewValue = new SetNewValue(Channel.channelNameUser);
                        if (setNewValue.ShowWindow(out newValue))
                        { 
                            NamedPipes namedPipes = new NamedPipes();
                            Process[] processesByName = Process.GetProcessesByName(Globals.serverProcessName);
                            foreach (Process process in processesByName)
                            {
                                // A decimal comma is replaced with a dot, so 3,5 entered under a
                                // comma culture is sent as 3.5.
                                namedPipes.Send(Constants.NP_SET_VALUE + Channel.unitConnection + ";;;" + Channel.channelName + ";;;" + newValue.ToString().Replace(",","."), process.Id.ToString(), 100);
                            }
                        }
                    }
                }
            }
            // Marks the right-click as handled so it is not processed further by other handlers.
            e.Handled = true;
        }
    }
}
