// **********************************************************************************
// File name: ucHorizontalLine.cs
// **********************************************************************************

using System;
using System.IO;
using System.Linq;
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
using Microsoft.Win32;
using dct;
using dmslib;
using LightningChartLib.WPF.Charting.SeriesXY;
using System.Windows.Interop;
using System.Windows.Controls.Primitives;

namespace DataViewer
{
    /// <summary>
    /// Interaction logic for ucHorizontalLine.xaml
    /// </summary>
    public partial class ucHorizontalLine : UserControl
    {
        /// <summary>
        /// Raised only from CloseSymbol_MouseDown, with this control as the sender.
        /// </summary>
        public delegate void ClickCloseButton(ucHorizontalLine sender);
        /// <summary>
        /// Raised only from ConfirmChange, after the user agrees to keep a new value and before
        /// that value becomes the confirmed one.
        /// </summary>
        public delegate void LineMoved(ucHorizontalLine sender, double newValue);
        /// <summary>
        /// Raised on every step of a drag that stays inside the axis range, and again when a
        /// rejected change is reverted.
        /// </summary>
        public delegate void PositionChanged(ucHorizontalLine sender, double newValue);
        public event LineMoved lineMoved;
        public event ClickCloseButton clickCloseButton;
        public event PositionChanged positionChanged;
        private double LABEL_OFFSET = 3; // 3 je odhadem optimalní
        private static int NUMBER_OF_IMP_DIGITS = 3;
        /// <summary>
        /// Pixel coordinate from the last SetPosition call that found the value in range; a hidden
        /// line keeps the old coordinate.
        /// </summary>
        private double currentPosition = 0;
        /// <summary>
        /// Last value the user confirmed (or the start value); ConfirmChange compares currentValue
        /// with it to decide whether anything changed.
        /// </summary>
        private double previousValue = 0;
        private dct.LngDictionary dictionary = null;
        private System.Windows.Window owner = null;
        public LightningChartLib.WPF.Charting.Axes.AxisY axisY = null;
        private double currentValue = 0;
        /// <summary>
        /// Set by a left button press on the line and cleared by UnhighlighLine only once the
        /// button is released, so both MouseMove handlers move the line only during a drag that
        /// began on it.
        /// </summary>
        private bool canMove = false;
        /// <summary>
        /// InitializeComponent must run before lblUnit and SetPosition touch the XAML elements.
        /// Both values start equal, so ConfirmChange does nothing until a drag changes
        /// currentValue. The empty handlers keep each event non-null, so raising one with no
        /// outside subscriber does not throw a NullReferenceException.
        /// </summary>
        public ucHorizontalLine(System.Windows.Window owner, dct.LngDictionary dictionary, LightningChartLib.WPF.Charting.Axes.AxisY axisY, double startAxisValue)
        {
            this.owner = owner;
            this.dictionary = dictionary;
            this.axisY = axisY;
            InitializeComponent();
            lblUnit.Content = axisY.Tag;
            this.previousValue = startAxisValue;
            this.currentValue = startAxisValue;
            SetPosition(startAxisValue, axisY);
            this.lineMoved += new LineMoved(ucHorizontalLine_lineMoved);
            this.clickCloseButton += new ClickCloseButton(ucHorizontalLine_closeButtonClick);
            this.positionChanged += new PositionChanged(ucHorizontalLine_positionChanged);
        }

        private void ucHorizontalLine_positionChanged(ucHorizontalLine sender, double newValue)
        {
        }

        private void ucHorizontalLine_closeButtonClick(ucHorizontalLine sender)
        {
        }

        private void ucHorizontalLine_lineMoved(ucHorizontalLine sender, double newValue)
        {
        }
        #region **************** public methods ****************

        public string Text { set { this.lblText.Content = value; } }

        /// <summary>
        /// setting the height of the line accordingly to the values
        /// </summary>
        public void SetPosition(double axisValue, AxisY axisY)
        {
            // hide the line if axis value out of boundaries
            if ((axisValue > axisY.Maximum) || (axisValue < axisY.Minimum))
            {
                gdAll.Visibility = Visibility.Hidden;
            }
            else
            {
                this.gdAll.Visibility = Visibility.Visible;
                double coordY = axisY.ValueToCoord(axisValue, true);
                this.rctVisibleLine.Margin = new Thickness(0, coordY + (this.LABEL_OFFSET), 0, 0);
                this.lnHighliteLine1.Y1 = coordY + (this.LABEL_OFFSET);
                this.lnHighliteLine1.Y2 = coordY + (this.LABEL_OFFSET);
                this.lnHelpLine1.Y1 = coordY + (this.LABEL_OFFSET);
                this.lnHelpLine1.Y2 = coordY + (this.LABEL_OFFSET);
                // Within 45 pixels of the top, the label uses the layout MoveLabelBelowLine also
                // sets: top margin -4 + 3 = -1 and no top border. Further down it uses -29 + 3 =
                // -26 and no bottom border. For example, coordY 30 takes the first branch and
                // coordY 100 the second.
                if (coordY <= 45)
                {
                    this.bdLabel.Margin = new Thickness(0, -4 + (this.LABEL_OFFSET), 0, 0);
                    this.bdLabel.BorderThickness = new Thickness(1, 0, 1, 1);
                }
                else
                {
                    this.bdLabel.Margin = new Thickness(0, -29 + (this.LABEL_OFFSET), 0, 0);
                    this.bdLabel.BorderThickness = new Thickness(1, 1, 1, 0);
                }
                this.lblValue.Content = axisValue.ToString();
                this.currentValue = axisValue;
                this.currentPosition = coordY;
            }
        }

        /// <summary>
        /// Finds the label layout by comparing its top margin with the exact expression SetPosition
        /// and MoveLabelBelowLine write, so the double comparison matches. For a label below the
        /// line at position 30 this returns 56; otherwise it returns the line position.
        /// </summary>
        public double GetLabelBottomCoord()
        {
            if (this.bdLabel.Margin.Top == -4 + (this.LABEL_OFFSET))
                return this.currentPosition + 26;        // 4 + 22 = must have been tested on screen - but cannot get the actual size of the ucLabel ?????
            else
                return this.currentPosition;
        }
        public void MoveLabelBelowLine()
        {
            this.bdLabel.Margin = new Thickness(0, -4 + (this.LABEL_OFFSET), 0, 0);
            this.bdLabel.BorderThickness = new Thickness(1, 0, 1, 1);
        }

        /// <summary>
        /// Reads the mouse position relative to gdAll and converts it to an axis value; if the
        /// conversion fails nothing happens. The rounded value must lie strictly inside the axis
        /// range. Reaching or passing Minimum or Maximum does not clamp the line: the drag ends
        /// through ConfirmChange at the last valid position.
        /// </summary>
        public void SetPositionFromMouseCoord()
        {
            double mouseCoord = 0;
            Point position = Mouse.GetPosition(this.gdAll);
            if (axisY.CoordToValue((float)position.Y, out mouseCoord, true))
            {
                double newValue = ConvertDouble.ToDouble(mouseCoord, NUMBER_OF_IMP_DIGITS); // zaokrouhleni

                if ((newValue < axisY.Maximum) && (newValue > axisY.Minimum))
                {
                    SetPosition(newValue, axisY);
                    positionChanged(this, newValue);
                }
                else
                {
                    ConfirmChange();
                }
            }
        }

        /// <summary>
        /// Changes only the right margin of the label and keeps the other three sides.
        /// </summary>
        public void SetLabelOffset(double offset)
        {
            Thickness tickness = this.bdLabel.Margin;
            bdLabel.Margin = new Thickness(tickness.Left, tickness.Top, offset, tickness.Bottom);
        }
        public void SetLineOffset(double offset)
        {
            this.lnHighliteLine1.X2 = offset;
            this.lnHelpLine1.X2 = offset;
        }
        #endregion
        /// <summary>
        /// These properties only have setters, so callers cannot read the colours back.
        /// </summary>
        public Brush SetLineColor { set { rctVisibleLine.Fill = value; rctVisibleLine.Stroke = value; lnHighliteLine1.Stroke = value; } }
        public Brush SetFontColor { set { lblText.Foreground = value; lblUnit.Foreground = value; lblValue.Foreground = value; } }
        public Brush SetTextBackgroundColor { set { spLabel.Background = value; } }
        public Brush SetBorderColor { set { bdLabel.BorderBrush = value; } }

        public double CurrentPosition { get { return this.currentPosition; } }
        #region ***  Events ***

        /// <summary>
        /// Reacting only when the button is released keeps a drag that passes over the line from
        /// changing the highlight or cursor.
        /// </summary>
        private void lnLine_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (System.Windows.Input.Mouse.LeftButton == System.Windows.Input.MouseButtonState.Released)
            {
                this.HighlightLine();
                // If the cursor conversion fails it returns null, which clears the override rather
                // than throwing.
                System.Windows.Input.Mouse.OverrideCursor = ConvertFromWinForms(System.Windows.Forms.Cursors.HSplit);
            }
        }

        private void lnLine_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (System.Windows.Input.Mouse.LeftButton == System.Windows.Input.MouseButtonState.Released)
            {
                this.UnhighlighLine();
                System.Windows.Input.Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Showing rctRectangle lets its MouseMove and MouseLeftButtonUp handlers carry on with the
        /// drag.
        /// </summary>
        private void lnLine_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.rctRectangle.Visibility = Visibility.Visible;
            this.canMove = true;
        }

        private void lnLine_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.UnhighlighLine();
            System.Windows.Input.Mouse.OverrideCursor = null;
            this.ConfirmChange();
        }

        private void rctRectangle_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.UnhighlighLine();
            System.Windows.Input.Mouse.OverrideCursor = null;
            this.ConfirmChange();
        }
        /// <summary>
        /// Several handlers can call this when one drag ends. Only the first call can show the
        /// dialog; after it, currentValue equals previousValue again. Answering no restores
        /// previousValue, redraws the line and raises positionChanged. Answering yes raises
        /// lineMoved before previousValue is updated.
        /// </summary>
        private void ConfirmChange()
        {
            if (this.currentValue != this.previousValue)
            {
                if (false == MyMessageBox.ShowWindow(owner, this.dictionary.Translate("DoYouWantToSaveChanges?"), this.dictionary.Translate("HorizontalLine")))
                {
                    this.currentValue = previousValue;
                    SetPosition(this.currentValue, axisY);
                    this.positionChanged(this, this.currentValue);
                }
                else
                {
                    this.lineMoved(this, this.currentValue);
                    this.previousValue = this.currentValue;
                }
            }
        }

        /// <summary>
        /// A move with the button already released means the button was let go where no button-up
        /// handler fired. The drag is finished here: the cursor is cleared, the rectangle hidden,
        /// canMove reset through UnhighlighLine, and the change offered for confirmation.
        /// </summary>
        private void rctRectangle_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (System.Windows.Input.Mouse.LeftButton == System.Windows.Input.MouseButtonState.Released)
            {
                System.Windows.Input.Mouse.OverrideCursor = null;
                this.rctRectangle.Visibility = Visibility.Hidden;
                this.UnhighlighLine();
                ConfirmChange();
            }
            else if (this.canMove)
            {
                this.SetPositionFromMouseCoord();
            }
        }        
        
        ///<summary>
        /// Converts a cursor from WinForms to WPF.
        /// If conversion is done maximum once per cursor, there're no performance degradation.
        /// Also WPF cursor can't be created, if working directory is different from assembly directory.
        /// </summary>
        private System.Windows.Input.Cursor ConvertFromWinForms(System.Windows.Forms.Cursor winFormsCursor)
        {
            // The SafeFileHandle is created with ownsHandle false, so disposing the WPF cursor
            // does not release the WinForms cursor's handle. Any failure returns null.
            try
            {
                // Get cursor handle.
                var cursorHandle = winFormsCursor.Handle;

                // Wrap the handle without taking ownership, because the handle belongs to the winForms cursor.
                var handle = new Microsoft.Win32.SafeHandles.SafeFileHandle(cursorHandle, false);

                //Convert
                return System.Windows.Interop.CursorInteropHelper.Create(handle);
            }
            catch
            {
                return null;
            }
        }
        private void lnHelpLine_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if ((System.Windows.Input.Mouse.LeftButton == System.Windows.Input.MouseButtonState.Pressed) && this.canMove)
            {
                this.SetPositionFromMouseCoord();
            }
        }

        public void HighlightLine()
        {
            this.lnHighliteLine1.Visibility = Visibility.Visible;
            this.lblText.FontWeight = FontWeights.Bold;
            this.lblUnit.FontWeight = FontWeights.Bold;
            this.lblValue.FontWeight = FontWeights.Bold;
        }

        /// <summary>
        /// canMove stays true while the button is held, so leaving the line mid-drag removes the
        /// highlight without stopping the drag.
        /// </summary>
        public void UnhighlighLine()
        {        
            this.lnHighliteLine1.Visibility = Visibility.Hidden;
            if (System.Windows.Input.Mouse.LeftButton == System.Windows.Input.MouseButtonState.Released)
                this.canMove = false;
            this.lblText.FontWeight = FontWeights.Normal;
            this.lblUnit.FontWeight = FontWeights.Normal;
            this.lblValue.FontWeight = FontWeights.Normal;
        }

        private void CloseSymbol_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.clickCloseButton(this);
        }

        private void rctLabels_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // The close button appears only when the pointer enters the label area without a drag
            // in progress; leaving the area always hides it again.
            if (System.Windows.Input.Mouse.LeftButton == System.Windows.Input.MouseButtonState.Released)
            {
                this.csCloseButton.Visibility = Visibility.Visible;
            }
        }

        private void rctLabels_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            this.csCloseButton.Visibility = Visibility.Hidden;
        }
        #endregion

    }
}
