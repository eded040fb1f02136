/*
 * Shows a panel of per-unit status fields, with one ucUnitStatusField for each non-empty id in
 * BoxUnitIdList, sized and laid out from ButtonSize and ButtonsAlignment. Setting BoxUnitIdList
 * rebuilds the panel at once, so ButtonSize and ButtonsAlignment must be set before it to take
 * effect. DataReceived and the SetStatus methods reach a field by matching its label text to an
 * id. BoxSetDataReaderStatus pushes the reader state to every field and remembers it for fields
 * built later. A 20 ms DispatcherTimer started in the constructor calls RefreshBar on each field
 * to drive the progress animations.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using dmslib;

namespace DMS
{
    /// <summary>
    /// Interaction logic for ucStatusBox.xaml
    /// </summary>
    public partial class ucStatusBox : UserControl
    {
        public int ButtonsAlignment { get; set; }
        public int ButtonSize { get; set; }
        public string LabelText { set { lblText = value; } }
        public Visibility BoxVisibility { set { wpMain.Visibility = value; } }
        /// <summary>
        /// Assigning null collapses the whole control, while any array, even an empty one, makes it
        /// visible again.
        /// </summary>
        public string[] BoxUnitIdList 
        {
            get { return unitList; }
            set { unitList = value; BoxRefreshField(); } 
        }
        public Thickness BoxBorderMargin { set { brBorder.Margin = value; } }
        public Brush BoxBorderColor { set { brBorder.BorderBrush= value; } }
        public Brush BoxBackground { set { gdMain.Background = value; } }
        /// <summary>
        /// Each value, including the default branch, sets a light blue background and an orange
        /// border.
        /// </summary>
        public int ColorTheme 
        {
            set
            {
                int x = value;
                switch (x)
                {
                    case 1:
                        this.BoxBackground = Brushes.LightBlue;
                        this.BoxBorderColor = Brushes.Orange;
                        break;
                    case 2:
                        this.BoxBackground = Brushes.LightBlue;
                        this.BoxBorderColor = Brushes.Orange;
                        break;
                    default:
                        this.BoxBackground = Brushes.LightBlue;
                        this.BoxBorderColor = Brushes.Orange;
                        break;
                }
            }
        }

        private DispatcherTimer timer = new DispatcherTimer();
        private string[] unitList = null;
        private string lblText = "";
        /// <summary>
        /// Holds the last state given to BoxSetDataReaderStatus so it can be reapplied whenever the
        /// panel is rebuilt; it starts as Down.
        /// </summary>
        private WorkStates workstate = WorkStates.Down;

        public ucStatusBox()
        {
            InitializeComponent();
            timer.Tick += new EventHandler(Timer_Tick);
            timer.Interval = TimeSpan.FromSeconds(0.02);
            timer.Start();
        }
        /// <summary>
        /// Clears and rebuilds every field, so per-field colours and animation state are lost and
        /// start afresh.
        /// </summary>
        public void BoxRefreshField()
        {
            wpMain.Children.Clear();
            if (unitList != null)
            {
                this.Visibility = Visibility.Visible;

                // button size
                double buttonHeight = 120;
                double buttonWidth = 120;
                int fontSize = 12;
                double oneButtonSize = 120;
                int numberOfButtons = unitList.Length;
                // ButtonSize 0, 1 and 2 give button heights 48, 72 and 120 with widths 90, 100 and
                // 120; any other value keeps the 120 by 120 defaults and leaves gdMain's margin
                // unchanged.
                switch (this.ButtonSize)
                {
                    case 0:
                        buttonHeight = 48;
                        buttonWidth = 90;
                        gdMain.Margin = new Thickness(2, 4, 2, 4);
                        fontSize = 12;
                        break;
                    case 1:
                        buttonHeight = 72;
                        buttonWidth = 100;
                        gdMain.Margin = new Thickness(3, 6, 3, 6);
                        fontSize = 12;
                        break;
                    case 2:
                        buttonHeight = 120;
                        buttonWidth = 120;
                        gdMain.Margin = new Thickness(3, 10, 3, 10);
                        fontSize = 12;
                        break;
                }
                // button alignment
                switch (this.ButtonsAlignment)
                {
                    // Horizontal layout is one row 24 high and as wide as all fields together, so
                    // 4 units at size 1 give a width of 400.
                    case 0:
                        wpMain.Orientation = Orientation.Horizontal;
                        oneButtonSize = buttonWidth;
                        wpMain.Height = 24;
                        wpMain.Width = 0;
                        for (int i = 0; i < numberOfButtons; i++)
                        {
                            wpMain.Width += oneButtonSize;
                        }
                        break;
                    // Fields are stacked in vertical columns, each 90 wide and holding
                    // buttonHeight / 24 fields. For example, 5 units at height 72 step i by 3 (0,
                    // 3), giving 2 columns and a width of 180.
                    case 1:
                        wpMain.Orientation = Orientation.Vertical;
                        oneButtonSize = 90;
                        wpMain.Height = buttonHeight;
                        wpMain.Width = 0;
                        for (int i = 0; i < numberOfButtons; i+= (int)buttonHeight/24)
                        {
                            wpMain.Width += oneButtonSize;
                        }
                        break;
                    case 2:
                        wpMain.Orientation = Orientation.Vertical;
                        oneButtonSize = 90;
                        wpMain.Height = buttonHeight;
                        wpMain.Width = 0;
                        for (int i = 0; i < numberOfButtons; i += (int)buttonHeight / 24)
                        {
                            wpMain.Width += oneButtonSize;
                        }
                        break;

                    // A single column as wide as one button, 24 high per unit.
                    case 3:
                        wpMain.Orientation = Orientation.Vertical;
                        oneButtonSize = buttonWidth;
                        wpMain.Height = numberOfButtons * 24;
                        wpMain.Width = buttonWidth;
                        break;

                    case 4:
                        wpMain.Orientation = Orientation.Vertical;
                        oneButtonSize = buttonWidth;
                        wpMain.Height = numberOfButtons * 24;
                        wpMain.Width = buttonWidth;
                        break;
                }
                // Empty ids get no field but still count in numberOfButtons, so the panel sizes
                // above include them.
                foreach (var s in unitList)
                {
                    if (s.Length > 0)
                    {
                        ucUnitStatusField ucUSF = new ucUnitStatusField();
                        // Each field is 24 high, matching the 24 used in the panel height
                        // arithmetic above.
                        ucUSF.Height = 24;
                        ucUSF.Width = oneButtonSize;
                        ucUSF.LabelFontSize = fontSize;
                        ucUSF.LabelText = s;
                        wpMain.Children.Add(ucUSF);
                    }
                }
                // New fields start with the stored reader state, so they respond to data as the
                // current state requires.
                BoxSetDataReaderStatus(this.workstate);
            }
            else
            {
                this.Visibility = Visibility.Collapsed;
            }
        }
        public void BoxSetDataReaderStatus(WorkStates workstate)
        {
            // The state is stored before it is applied, so a later BoxRefreshField passes it to
            // newly built fields.
            this.workstate = workstate;
            foreach (var s in wpMain.Children)
            {
                if (s is ucUnitStatusField)
                {
                    ucUnitStatusField x = s as ucUnitStatusField;
                    x.DataReaderStatus = workstate;
                }

            }
        }
        /// <summary>
        /// Every field whose label equals id is updated, so duplicate ids all respond and an
        /// unknown id does nothing; the three SetStatus methods below match in the same way.
        /// </summary>
        public void DataReceived(string id)
        {
            foreach (var s in wpMain.Children)
            {
                if (s is ucUnitStatusField)
                {
                    ucUnitStatusField x = s as ucUnitStatusField;
                    if (x.LabelText == id)
                        x.DataReceived();
                }
            }
        }
        public void SetStatusOK(string id)
        {
            foreach (var s in wpMain.Children)
            {
                if (s is ucUnitStatusField)
                {
                    ucUnitStatusField x = s as ucUnitStatusField;
                    if (x.LabelText == id)
                        x.SetStatusOK();
                }
            }
        }
        public void SetStatusWarning(string id)
        {
            foreach (var s in wpMain.Children)
            {
                if (s is ucUnitStatusField)
                {
                    ucUnitStatusField x = s as ucUnitStatusField;
                    if (x.LabelText == id)
                        x.SetStatusWarning();
                }
            }
        }
        public void SetStatusError(string id)
        {
            foreach (var s in wpMain.Children)
            {
                if (s is ucUnitStatusField)
                {
                    ucUnitStatusField x = s as ucUnitStatusField;
                    if (x.LabelText == id)
                        x.SetStatusError();
                }
            }
        }
        /// <summary>
        /// Runs on the UI thread every 20 ms; RefreshBar returns at once for fields with no
        /// animation running.
        /// </summary>
        private void Timer_Tick(object sender, EventArgs e)
        {
            foreach(var s in wpMain.Children)
            {
                if(s is ucUnitStatusField)
                {
                    ucUnitStatusField x = s as ucUnitStatusField;
                    x.RefreshBar();
                }
            }
        }
    }
}
