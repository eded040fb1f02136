/*
 * Implements a user control with a right-hand panel of resize images that slides open on click and
 * shrinks shut after an idle period. Its click handlers pass the owner window to a new
 * ResizeWindow on each click. Loaded finds the owner window, shows the image groups whose flags
 * are set and starts a 10 ms DispatcherTimer. That timer and the idleTimeRightPanel counter decide
 * together whether the panel stays open, shrinks or stays collapsed. Public methods take a window
 * explicitly to resize it, change its frame style, and save or restore its bounds across screens.
 * The bounds GetWindowParameters reports for a maximized window are the ones LoadWindowParameters
 * treats as maximized.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Media;

namespace WindowResizeBar
{
    /// <summary>
    /// Interakční logika pro ResizeBar.xaml
    /// </summary>
    public partial class ResizeBar : UserControl
    {
        /// <summary>
        /// Number of timer ticks the panel stays open with no activity: 300 ticks at the 10 ms
        /// interval, nominally about three seconds.
        /// </summary>
        private const int ChartIdleTime_rightPanel = 300; // collapsing window size control

        /// <summary>
        /// Ticks left before the panel starts collapsing. Above zero, the panel is held open; at
        /// zero, each tick shrinks it. Click and mouse-move handlers set it back to
        /// ChartIdleTime_rightPanel.
        /// </summary>
        private int idleTimeRightPanel = 0;

        /// <summary>
        /// Owner window found in Loaded and used by the click handlers. The public methods that
        /// take a window parameter of the same name use that parameter, not this field.
        /// </summary>
        Window oOwner;

        #region "WindowFrame"

        /// <summary>
        /// The style0/style1/style2 and StandardSmall/ClearStyle members are aliases with the same
        /// values as Standard, Frame and None, so a comparison with Standard also matches style0.
        /// </summary>
        public enum WindowFrameStyle { Standard, Frame, None, style0 = Standard, style1 = Frame, style2 = None, StandardSmall = Frame, ClearStyle = None };
        #endregion

        // TIMER
        DispatcherTimer resizeWindowTimer = new DispatcherTimer();

        /// <summary>
        /// Width and height offsets passed unchanged to every ResizeWindow this control creates.
        /// </summary>
        int WindowOffsetWight = 16;
        int WindowOffsetHeight = 16;

        /// <summary>
        /// This flag and the other IsEnabled flags below are read only in ResizeBar_Loaded, so a
        /// change after the control has loaded has no effect on which images are shown.
        /// </summary>
        private bool resizeToFullIsEnabled = true;
        public bool ResizeToFullIsEnabled { get => resizeToFullIsEnabled; set => resizeToFullIsEnabled = value; }


        /// <summary>
        /// Controls panel children 3 and 4.
        /// </summary>
        private bool resizeTo1From2HorizontalIsEnabled = true;
        public bool ResizeTo1From2HorizontalIsEnabled { get => resizeTo1From2HorizontalIsEnabled; set => resizeTo1From2HorizontalIsEnabled = value; }


        /// <summary>
        /// Controls panel children 5 and 6.
        /// </summary>
        private bool resizeTo1From2VerticalIsEnabled = true;
        public bool ResizeTo1From2VerticalIsEnabled { get => resizeTo1From2VerticalIsEnabled; set => resizeTo1From2VerticalIsEnabled = value; }


        /// <summary>
        /// Controls panel children 7, 8 and 9.
        /// </summary>
        private bool resizeTo1From3IsEnabled = true;
        public bool ResizeTo1From3IsEnabled { get => resizeTo1From3IsEnabled; set => resizeTo1From3IsEnabled = value; }


        /// <summary>
        /// Controls panel children 10 to 13.
        /// </summary>
        private bool resizeTo1From4IsEnabled = true;
        public bool ResizeTo1From4IsEnabled { get => resizeTo1From4IsEnabled; set => resizeTo1From4IsEnabled = value; }


        /// <summary>
        /// Controls panel children 1 and 2.
        /// </summary>
        private bool resizeTo2From3IsEnabled = true;
        public bool ResizeTo2From3IsEnabled { get => resizeTo2From3IsEnabled; set => resizeTo2From3IsEnabled = value; }






        /// <summary>
        /// Konstruktor třídy - constructor
        /// </summary>
        public ResizeBar()
        {
            // The control starts collapsed: zero-width panel, hidden close marker, transparent
            // background and every image collapsed until Loaded reveals the enabled groups.
            InitializeComponent();

            // Setting the width to 0 puts the timer on its collapsed branch from the first tick.
            wpRightPanel.Width = 0;
            this.spRightPanelClose.Visibility = Visibility.Hidden;
            this.rctBacground.Opacity = 0;
            // The loop casts each child to Image, so every child of wpRightPanel must be an Image
            // or the constructor throws.
            foreach (Image im in wpRightPanel.Children)
                im.Visibility = Visibility.Collapsed;

        }

        /// <summary>
        /// Po načtení kontrolního prvku - after load user control
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ResizeBar_Loaded(object sender, RoutedEventArgs e)
        {
            // GetWindow can return null when the control is not hosted in a window; the click
            // handlers pass this field on as it is.
            oOwner = Window.GetWindow(this);

            // The flags map to fixed child positions, so the panel's children must stay in this
            // order and number at least 14, or the indexer throws.
            if (resizeToFullIsEnabled) GetImage(wpRightPanel, 0).Visibility = Visibility.Visible;

            if (resizeTo2From3IsEnabled)
            {
                GetImage(wpRightPanel, 1).Visibility = Visibility.Visible;
                GetImage(wpRightPanel, 2).Visibility = Visibility.Visible;
            }

            if (resizeTo1From2HorizontalIsEnabled)
            {
                GetImage(wpRightPanel, 3).Visibility = Visibility.Visible;
                GetImage(wpRightPanel, 4).Visibility = Visibility.Visible;
            }

            if (resizeTo1From2VerticalIsEnabled)
            {
                GetImage(wpRightPanel, 5).Visibility = Visibility.Visible;
                GetImage(wpRightPanel, 6).Visibility = Visibility.Visible;
            }
                       
            if (resizeTo1From3IsEnabled)
            {
                GetImage(wpRightPanel, 7).Visibility = Visibility.Visible;
                GetImage(wpRightPanel, 8).Visibility = Visibility.Visible;
                GetImage(wpRightPanel, 9).Visibility = Visibility.Visible;
            }

            if (resizeTo1From4IsEnabled)
            {
                GetImage(wpRightPanel, 10).Visibility = Visibility.Visible;
                GetImage(wpRightPanel, 11).Visibility = Visibility.Visible;
                GetImage(wpRightPanel, 12).Visibility = Visibility.Visible;
                GetImage(wpRightPanel, 13).Visibility = Visibility.Visible;
            }



            // Timer for checking Window or Panel SIZES
            resizeWindowTimer.Tick += resizeWindow_Timer;
            // The 10 ms interval is the unit for ChartIdleTime_rightPanel and for the 8-unit
            // shrink step per tick.
            resizeWindowTimer.Interval = TimeSpan.FromSeconds(0.01);
            resizeWindowTimer.Start();

        }

        /// <summary>
        /// Vrati obrazek z panelu podle indexu
        /// 
        /// returns the image at the given index of the panel
        /// </summary>
        /// <param name="wp"></param>
        /// <param name="index"></param>
        private Image GetImage(WrapPanel wp, int index)
        {
            // Returns null when the child at the index is not an Image, so the callers in Loaded
            // would then throw on Visibility.
            Image im = wp.Children[index] as Image;

            return im;
        }

        /// <summary>
        /// Co se stane, když se změní velikost okna
        /// 
        /// Window change size event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Recomputes the panel's layout only while it is held open, so a collapsing or
            // collapsed panel is not reopened by a resize.
            if (idleTimeRightPanel > 0)
                this.OpenResizePanel();

        }

        /// <summary>
        /// Kontrola zda mam zmensovat panel vpravo a pripadne ho zmensi
        /// 
        /// check panel idle and collapse the panel
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void resizeWindow_Timer(object sender, EventArgs e)
        {
            // While the counter runs, the grid tracks the control's full height so the open panel
            // can use it.
            if (idleTimeRightPanel > 0)
            {
                // One tick used up; when this reaches 0, the next tick begins the collapse.
                idleTimeRightPanel -= 1;
                gdMainGrid.Height = this.ActualHeight;
            }
            else
            {
                // Shrinks 8 units per tick. Example: a width of 125 drops to 5 after 15 ticks,
                // then the next tick snaps it to 0.
                int step = 8;
                if (wpRightPanel.Width > step)
                {
                    wpRightPanel.Width -= step;
                }
                else
                {
                    // Once collapsed, this branch runs again on every tick and keeps the bar at
                    // height 40 with the panel hidden.
                    gdMainGrid.Height = 40;
                    wpRightPanel.Width = 0;
                    this.spRightPanelClose.Visibility = Visibility.Hidden;
                    this.rctBacground.Opacity = 0;
                }
            }
        }

        /// <summary>
        /// funkce pro velikost panelu vpravo
        /// 
        /// size control panel on right side
        /// </summary>
        private void OpenResizePanel()
        {
            // Right panel width

            if (wpRightPanel.Children.Count == 0)
                return;


            // The first child's Height and Width size every cell, so all images are treated as the
            // same size plus a 4-unit margin.
            Image im = wpRightPanel.Children[0] as Image;

            // check size only from visible items
            int numOfVisibleImages = 0;
            // Collapsed images are skipped, so the grid is sized only for the groups enabled in
            // Loaded.
            foreach (Image im1 in wpRightPanel.Children)
                if (im1.Visibility == Visibility.Visible)
                    numOfVisibleImages++;

            // Rows that fit the control's height, at least 1. Example: ActualHeight 200 and image
            // height 36 give 200 / 40 = 5 rows.
            int numRows = (int)(this.ActualHeight / (im.Height + 4));
            if (numRows < 1)
                numRows = 1;

            // Adds columns until the grid holds every visible image. Example: 14 images with 5
            // rows need 3 columns (15 cells).
            int numCols = 1;
            while (numCols * numRows < numOfVisibleImages)
                numCols++;

            // Removes rows while there are more cells than images. In the example, 15 > 14 drops
            // to 4 rows (12 cells), and the loop stops because 12 is not greater than 14.
            while (numCols * numRows > numOfVisibleImages)
                numRows--;
            // Adds back one row if the last removal left too few cells: 12 < 14 restores 5 rows.
            // With 4 images and 5 rows, this instead gives 1 column and 4 rows.
            if (numCols * numRows < numOfVisibleImages)
                numRows++;

            // For 5 rows and 3 columns of 36 by 36 images, this sets the panel to 200 high and 3 *
            // 40 + 5 = 125 wide.
            this.wpRightPanel.Height = numRows * (im.Height + 4);
            this.wpRightPanel.Width = numCols * (im.Width + 4) + 5;
        }

        /// <summary>
        /// Klik na výsuvný panel vpravo
        /// 
        /// action for open panel click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void gdRightPanelOpen_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Sizes the panel first, then arms the idle counter, so the next timer tick keeps it
            // open instead of shrinking it.
            OpenResizePanel();
            idleTimeRightPanel = ChartIdleTime_rightPanel;
        }

        /// <summary>
        /// Klik na výsuvný panel vpravo
        /// 
        /// action for open or close panel click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void gdRightPanelOpenOrClose_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Uses ActualWidth, the laid-out width, to decide whether the panel is fully
            // collapsed. Any nonzero width, including one mid-collapse, counts as open.
            if (wpRightPanel.ActualWidth == 0)
            {
                // Swaps the open marker for the close marker and shows a nearly opaque light grey
                // background behind the panel while it is open.
                idleTimeRightPanel = ChartIdleTime_rightPanel;
                this.spRightPanelOpen.Visibility = Visibility.Hidden;
                this.spRightPanelClose.Visibility = Visibility.Visible;
                this.rctBacground.Fill = Brushes.LightGray;
                this.rctBacground.Opacity = 0.95;

                OpenResizePanel();
            }
            else
            {

                // Zeroing the counter makes the next tick start shrinking the panel rather than
                // closing it at once.
                idleTimeRightPanel = 0;
            }
        }

        /// <summary>
        /// Action when mouse move on right panel area
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void wpRightPanel_MouseMove(object sender, MouseEventArgs e)
        {
            // mouse move on right panel === reset wait time
            if (idleTimeRightPanel != 0)
                idleTimeRightPanel = ChartIdleTime_rightPanel;
        }

        /// <summary>
        /// Each resize handler builds a new ResizeWindow from the two offsets, so no resize state
        /// is kept between clicks.
        /// </summary>
        private void ResizeToFull_Click(object sender, RoutedEventArgs e)
        {
            ResizeWindow _rs = new ResizeWindow(WindowOffsetWight, WindowOffsetHeight);
            _rs.ResizeToFull(oOwner);
        }

        /// <summary>
        /// Public counterpart of ResizeToFull_Click that acts on the window passed in.
        /// </summary>
        public void ResizeToFullScren(Window oOwner)
        {
            ResizeWindow _rs = new ResizeWindow(WindowOffsetWight, WindowOffsetHeight);
            _rs.ResizeToFull(oOwner);
        }

        /// <summary>
        /// Only the top and bottom handlers set the bar to Hidden for the duration of the
        /// ResizeWindow call and to Visible once it returns.
        /// </summary>
        private void ResizeToTop_Click(object sender, RoutedEventArgs e)
        {
            ResizeWindow _rs = new ResizeWindow(WindowOffsetWight, WindowOffsetHeight);
            this.Visibility = Visibility.Hidden;
            _rs.ResizeToTop(oOwner);
            this.Visibility = Visibility.Visible;
        }

        private void ResizeToBottom_Click(object sender, RoutedEventArgs e)
        {
            ResizeWindow _rs = new ResizeWindow(WindowOffsetWight, WindowOffsetHeight);
            this.Visibility = Visibility.Hidden;
            _rs.ResizeToBottom(oOwner);
            this.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// The 1f3, 2f3 and 3f3 handlers call the ResizeWindow method of the same name on the owner
        /// window.
        /// </summary>
        private void ResizeTo1f3_Click(object sender, RoutedEventArgs e)
        {
            ResizeWindow _rs = new ResizeWindow(WindowOffsetWight, WindowOffsetHeight);
            _rs.ResizeTo1f3(oOwner);
        }

        private void ResizeTo2f3_Click(object sender, RoutedEventArgs e)
        {
            ResizeWindow _rs = new ResizeWindow(WindowOffsetWight, WindowOffsetHeight);
            _rs.ResizeTo2f3(oOwner);
        }

        private void ResizeTo3f3_Click(object sender, RoutedEventArgs e)
        {
            ResizeWindow _rs = new ResizeWindow(WindowOffsetWight, WindowOffsetHeight);
            _rs.ResizeTo3f3(oOwner);
        }




        /// <summary>
        /// The four corner handlers differ only in which ResizeWindow method they call on the owner
        /// window.
        /// </summary>
        private void ResizeToTopLeft_Click(object sender, RoutedEventArgs e)
        {
            ResizeWindow _rs = new ResizeWindow(WindowOffsetWight, WindowOffsetHeight);
            _rs.ResizeToTopLeft(oOwner);
        }

        private void ResizeToTopRight_Click(object sender, RoutedEventArgs e)
        {
            ResizeWindow _rs = new ResizeWindow(WindowOffsetWight, WindowOffsetHeight);
            _rs.ResizeToTopRight(oOwner);
        }

        private void ResizeToBottomLeft_Click(object sender, RoutedEventArgs e)
        {
            ResizeWindow _rs = new ResizeWindow(WindowOffsetWight, WindowOffsetHeight);
            _rs.ResizeToBottomLeft(oOwner);
        }

        private void ResizeToBottomRight_Click(object sender, RoutedEventArgs e)
        {
            ResizeWindow _rs = new ResizeWindow(WindowOffsetWight, WindowOffsetHeight);
            _rs.ResizeToBottomRight(oOwner);
        }



        /// <summary>
        /// Same rule as Window_SizeChanged: the panel is re-laid out only while the idle counter is
        /// running.
        /// </summary>
        private void ResizeBar_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (idleTimeRightPanel > 0)
                OpenResizePanel();
        }

        /// <summary>
        /// Wired as a mouse-button handler, unlike the RoutedEventArgs click handlers above.
        /// </summary>
        private void ResizeToLeft_Click(object sender, MouseButtonEventArgs e)
        {
            ResizeWindow _rs = new ResizeWindow(WindowOffsetWight, WindowOffsetHeight);

            _rs.ResizeToLeft(oOwner); // screen 1/2
        }

        private void ResizeToRight_Click(object sender, MouseButtonEventArgs e)
        {
            ResizeWindow _rs = new ResizeWindow(WindowOffsetWight, WindowOffsetHeight);

            _rs.ResizeToRight(oOwner); // screen 2/2
        }

        /// <summary>
        /// Calls ResizeWindow.ResizeToLower2f3 on the owner window; its upper counterpart follows.
        /// </summary>
        private void ResizeToLower2f3_Click(object sender, MouseButtonEventArgs e)
        {
            ResizeWindow _rs = new ResizeWindow(WindowOffsetWight, WindowOffsetHeight);

            _rs.ResizeToLower2f3(oOwner);
        }

        private void ResizeToUpper2f3_Click(object sender, MouseButtonEventArgs e)
        {
            ResizeWindow _rs = new ResizeWindow(WindowOffsetWight, WindowOffsetHeight);

            _rs.ResizeToUpper2f3(oOwner);
        }


        /// <summary>
        /// The overloads below pass explicit content or window dimensions on to ResizeWindow for
        /// the given window.
        /// </summary>
        public void ResizeToTop(Window oOwner, double contentHeight, double contentWidth)
        {
            ResizeWindow _rs = new ResizeWindow(WindowOffsetWight, WindowOffsetHeight);

            _rs.ResizeToTop(oOwner, contentHeight, contentWidth);
        }

        public void ResizeToRight(Window oOwner, double contentHeight, double contentWidth)
        {
            ResizeWindow _rs = new ResizeWindow(WindowOffsetWight, WindowOffsetHeight);

            _rs.ResizeToRight(oOwner, contentHeight, contentWidth);
        }

        public void ResizeToCenter(Window oOwner, double height, double width)
        {
            ResizeWindow _rs = new ResizeWindow(WindowOffsetWight, WindowOffsetHeight);

            _rs.ResizeToCenter(oOwner, height, width);
        }


        /// <summary>
        /// Maps the requested style to a WindowStyle and ResizeMode pair: Standard gives
        /// ThreeDBorderWindow and CanResize, Frame gives None and CanResize, and any other value
        /// gives None and NoResize.
        /// </summary>
        public void ChangeWindowsFrameStyle(Window oOwner, WindowFrameStyle newStyle)
        {
            WindowStyle initialStyle = oOwner.WindowStyle;
            ResizeMode initialResizeMode = oOwner.ResizeMode;

            WindowStyle newWindowStyle = initialStyle;
            ResizeMode newResizeMode = initialResizeMode;

            if (newStyle == WindowFrameStyle.Standard)
            {
                newWindowStyle = WindowStyle.ThreeDBorderWindow;
                newResizeMode = ResizeMode.CanResize;
            }
            else if (newStyle == WindowFrameStyle.Frame)
            {
                newWindowStyle = WindowStyle.None;
                newResizeMode = ResizeMode.CanResize;
            }
            else
            {
                newWindowStyle = WindowStyle.None;
                newResizeMode = ResizeMode.NoResize;
            }

            // Returns without touching the window when the pair is unchanged, so repeated calls do
            // not add the size corrections below again.
            if (initialStyle == newWindowStyle && initialResizeMode == newResizeMode)
                return;

            oOwner.WindowStyle = newWindowStyle; // apply new style
            oOwner.ResizeMode = newResizeMode; // apply new style


            // The size corrections run only when CheckSystemVersion.IsWindows10 is true.
            // Frame-style borders count as 7 units and standard ones as 10.
            if (CheckSystemVersion.IsWindows10)
            {
                double frWidth = 7;
                double frHeight = 7;
                double stWidth = 10;
                double stHeight = 10;

                if (newStyle == WindowFrameStyle.Standard)
                {
                    // From Frame: height +3, width +6 and left -3, so the window grows by 3 on
                    // each side and 3 at the bottom. Top is never moved.
                    if (initialStyle == WindowStyle.None && initialResizeMode == ResizeMode.CanResize)
                    {

                        oOwner.Height += (stHeight - frHeight);
                        oOwner.Width += 2 * (stWidth - frWidth);
                        oOwner.Left -= (stWidth - frWidth);
                    }
                    else if (initialStyle == WindowStyle.None && initialResizeMode == ResizeMode.NoResize)
                    {

                        // From the borderless NoResize style, the window grows by the full
                        // standard border: height +10, width +20 and left -10.
                        oOwner.Height += stHeight;
                        oOwner.Width += 2 * stWidth;
                        oOwner.Left -= stWidth;
                    }
                }

                if (newStyle == WindowFrameStyle.Frame)
                {
                    // Reverses the Frame-to-Standard correction: height -3, width -6 and left +3.
                    if (initialStyle == WindowStyle.ThreeDBorderWindow && initialResizeMode == ResizeMode.CanResize)
                    {

                        oOwner.Height -= (stHeight - frHeight);
                        oOwner.Width -= 2 * (stWidth - frWidth);
                        oOwner.Left += (stWidth - frWidth);
                    }
                    else if (initialStyle == WindowStyle.None && initialResizeMode == ResizeMode.NoResize)
                    {

                        oOwner.Height += (frHeight);
                        oOwner.Width += 2 * (frWidth);
                        oOwner.Left -= (frWidth);
                    }
                }

                // Transitions from styles not listed here, such as SingleBorderWindow, change the
                // style but get no size correction.
                if (newStyle == WindowFrameStyle.None)
                {
                    if (initialStyle == WindowStyle.None && initialResizeMode == ResizeMode.CanResize)
                    {

                        oOwner.Height -= (frHeight);
                        oOwner.Width -= 2 * (frWidth);
                        oOwner.Left += (frWidth);
                    }
                    else if (initialStyle == WindowStyle.ThreeDBorderWindow && initialResizeMode == ResizeMode.CanResize)
                    {

                        oOwner.Height -= (stHeight);
                        oOwner.Width -= 2 * (stWidth);
                        oOwner.Left += (stWidth);
                    }
                }

            }

        }





        /// <summary>
        /// With the panel collapsed, hovering the rectangle shows the open marker and leaving it
        /// hides the marker again. While the panel is open, the markers are left as they are.
        /// </summary>
        private void Rectangle_MouseMove(object sender, MouseEventArgs e)
        {
            if (wpRightPanel.Width == 0)
            {
                this.spRightPanelOpen.Visibility = Visibility.Visible;
            }

        }

        private void Rectangle_MouseLeave(object sender, MouseEventArgs e)
        {
            if (wpRightPanel.Width == 0)
            {
                this.spRightPanelOpen.Visibility = Visibility.Hidden;
            }
        }



        /// <summary>
        /// Restores saved bounds only if their centre lies in some screen's working area. Otherwise
        /// the window is moved to SystemParameters.WorkArea, the primary screen's work area, and
        /// sized to fill it.
        /// </summary>
        public void LoadWindowParameters(Window window, double windowLeft, double windowTop, double windowWidth, double windowHeight)
        {
            bool windowIsOnScreen = false;
            bool isMaximized = false;

            // Figure out the nearest to the current screen:
            Point windowCenter = new Point(windowLeft + (windowWidth / 2), windowTop + (windowHeight / 2));
            // Screen.WorkingArea comes from Windows Forms. Each edge is divided by this scale so
            // it can be compared with the window values.
            Vector scale = ResizeWindow.PixelsPerUnit();

            for (int screenIndex = 0; screenIndex < System.Windows.Forms.Screen.AllScreens.Length; screenIndex++)
            {
                double left = System.Windows.Forms.Screen.AllScreens[screenIndex].WorkingArea.Left / scale.X;
                double right = System.Windows.Forms.Screen.AllScreens[screenIndex].WorkingArea.Right / scale.X;
                double top = System.Windows.Forms.Screen.AllScreens[screenIndex].WorkingArea.Top / scale.Y;
                double bottom = System.Windows.Forms.Screen.AllScreens[screenIndex].WorkingArea.Bottom / scale.Y;

                // Exact equality works because GetWindowParameters stores a maximized window as
                // this same quotient. Example: at scale 1, a saved 0, 0, 1920 by 1040 on a 1920 by
                // 1040 working area counts as maximized.
                if (windowHeight == System.Windows.Forms.Screen.AllScreens[screenIndex].WorkingArea.Height / scale.Y
                 && windowWidth == System.Windows.Forms.Screen.AllScreens[screenIndex].WorkingArea.Width / scale.X
                 && windowLeft == left
                 && windowTop == top)
                    isMaximized = true;

                // Half-open bounds give a centre on a shared edge to exactly one screen. The loop
                // stops at the first containing screen, so screens after it are not checked for
                // the maximized match.
                if (windowCenter.X >= left && windowCenter.X < right && windowCenter.Y >= top && windowCenter.Y < bottom)
                {
                    windowIsOnScreen = true;
                    break;
                }
            }

            // Left and Top are set before the state, so a maximized window becomes maximized on
            // the screen holding those coordinates.
            if (windowIsOnScreen)
            {
                window.Left = windowLeft;
                window.Top = windowTop;

                if (isMaximized)
                    window.WindowState = WindowState.Maximized;
                else
                {
                    window.Height = windowHeight;
                    window.Width = windowWidth;
                }
            }
            else
            {
                window.Left = System.Windows.SystemParameters.WorkArea.Left;
                window.Top = System.Windows.SystemParameters.WorkArea.Top;

                if (isMaximized)
                    window.WindowState = WindowState.Maximized;
                else
                {
                    window.Height = System.Windows.SystemParameters.WorkArea.Height;
                    window.Width = System.Windows.SystemParameters.WorkArea.Width;
                }

            }
        }

        /// <summary>
        /// Each of the four values comes from a separate call to ResizeWindow.GetWindowCoordinates.
        /// </summary>
        public void GetWindowParameters(Window window, out double windowLeft, out double windowTop, out double windowWidth, out double windowHeight)
        {
            windowHeight = ResizeWindow.GetWindowCoordinates(window).Height;
            windowWidth = ResizeWindow.GetWindowCoordinates(window).Width;
            windowLeft = ResizeWindow.GetWindowCoordinates(window).Left;
            windowTop = ResizeWindow.GetWindowCoordinates(window).Top;

            // For a maximized window, the values are replaced with the working area, scaled to WPF
            // units, of the screen holding the window's centre. If no screen holds it, the
            // coordinates read above are kept.
            if (window.WindowState == WindowState.Maximized)
            {
                Point windowCenter = new Point(window.Left + window.Width / 2, window.Top + window.Height / 2);
                Vector scale = ResizeWindow.PixelsPerUnit();

                for (int screenIndex = 0; screenIndex < System.Windows.Forms.Screen.AllScreens.Length; screenIndex++)
                {
                    double left = System.Windows.Forms.Screen.AllScreens[screenIndex].WorkingArea.Left / scale.X;
                    double right = System.Windows.Forms.Screen.AllScreens[screenIndex].WorkingArea.Right / scale.X;
                    double top = System.Windows.Forms.Screen.AllScreens[screenIndex].WorkingArea.Top / scale.Y;
                    double bottom = System.Windows.Forms.Screen.AllScreens[screenIndex].WorkingArea.Bottom / scale.Y;

                    if (windowCenter.X >= left && windowCenter.X < right && windowCenter.Y >= top && windowCenter.Y < bottom)
                    {
                        windowHeight = System.Windows.Forms.Screen.AllScreens[screenIndex].WorkingArea.Height / scale.Y;
                        windowWidth = System.Windows.Forms.Screen.AllScreens[screenIndex].WorkingArea.Width / scale.X;
                        windowLeft = left;
                        windowTop = top;
                        break;
                    }
                }
            }
        }
    }
}
