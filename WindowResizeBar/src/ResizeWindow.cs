using System.Windows;
using System.Windows.Forms;

namespace WindowResizeBar
{
    /// <summary>
    /// Resizes and positions windows to fixed regions of the screen they are on.
    /// </summary>
    public class ResizeWindow
    {
        /// <summary>
        /// Working area of the target screen. Every resize method overwrites all four before
        /// reading them, so after a call they hold the last screen used.
        /// </summary>
        private double actHeight = 300;
        private double actWidth = 600;
        private double actLeft = 0;
        private double actTop = 0;
        private bool isWindows10 = false;

        /// <summary>
        /// Only this constructor checks for Windows 10. The check runs once, and the result is kept
        /// for the life of the instance.
        /// </summary>
        public ResizeWindow(int Xoffset, int Yoffset)
        {
            if(CheckSystemVersion.IsWindows10)
            {
                isWindows10 = true;

            }
            else
            {

            }
        }
        /// <summary>
        /// isWindows10 stays false here, so neither AdjustWindowSize nor the ResizeToRight overload
        /// adds Windows 10 border compensation.
        /// </summary>
        public ResizeWindow()
        {
        }

        /// <summary>
        /// Filled either from a Forms Screen working area or from a WPF window's own properties.
        /// All fields are zero when GetScreenCoordinates finds no screen.
        /// </summary>
        public struct WindowCoordinates
        {
            public double Height;
            public double Width;
            public double Left;
            public double Top;
        }
        /// <summary>
        /// For a maximized window, returns the working area of the screen holding its top-left
        /// corner. Otherwise, or when no screen holds that corner, returns the window's own actual
        /// size and position.
        /// </summary>
        public static WindowCoordinates GetWindowCoordinates(Window o)
        {
            WindowCoordinates sizeandpos = new WindowCoordinates();
            Point p = new Point(o.Left, o.Top);
            if (o.WindowState == WindowState.Maximized)
            {
                Vector scale = PixelsPerUnit();
                // we know do to calc as window is on different monitor 
                for (int i = 0; i < Screen.AllScreens.Length; i++)
                {
                    double lfwh = Screen.AllScreens[i].WorkingArea.Left / scale.X;
                    double tpwh = Screen.AllScreens[i].WorkingArea.Right / scale.X;
                    double tpwhf = Screen.AllScreens[i].WorkingArea.Top / scale.Y;
                    double blwh = Screen.AllScreens[i].WorkingArea.Bottom / scale.Y;


                    // Right and Bottom are exclusive, so a corner on the edge shared by two
                    // screens matches only the one to the right or below.
                    if (p.X >= lfwh && p.X < tpwh && p.Y >= tpwhf && p.Y < blwh)
                    {
                        sizeandpos.Height = Screen.AllScreens[i].WorkingArea.Height / scale.Y;
                        sizeandpos.Width = Screen.AllScreens[i].WorkingArea.Width / scale.X;
                        sizeandpos.Left = lfwh;
                        sizeandpos.Top = tpwhf;
                        return sizeandpos;
                    }
                }
            }

            //Window is in normal state so just return current size, this is required when minimising and then restoring window
            sizeandpos.Height = o.ActualHeight;
            sizeandpos.Width = o.ActualWidth;
            sizeandpos.Top = o.Top;
            sizeandpos.Left = o.Left;

            return sizeandpos;

        }
        /// <summary>
        /// Screen working areas are in pixels and WPF coordinates in device-independent units
        /// (1/96 inch); this gives the pixels per unit along X and Y.
        /// </summary>
        internal static Vector PixelsPerUnit()
        {
            using (System.Drawing.Graphics g = System.Drawing.Graphics.FromHwnd(System.IntPtr.Zero))
                return new Vector(g.DpiX / 96.0, g.DpiY / 96.0);
        }

        /// <summary>
        /// Returns the working area of the first screen containing the point, using the same
        /// exclusive edge rule. With no match, for example a centre left off every screen, all four
        /// fields stay zero.
        /// </summary>
        public static WindowCoordinates GetScreenCoordinates(Point point)
        {
            WindowCoordinates sizeandpos = new WindowCoordinates();

            Vector scale = PixelsPerUnit();

            // we know do to calc as window is on different monitor
            for (int i = 0; i < Screen.AllScreens.Length; i++)
            {
                double lfwh = Screen.AllScreens[i].WorkingArea.Left / scale.X;
                double tpwh = Screen.AllScreens[i].WorkingArea.Right / scale.X;
                double tpwhf = Screen.AllScreens[i].WorkingArea.Top / scale.Y;
                double blwh = Screen.AllScreens[i].WorkingArea.Bottom / scale.Y;


                if (point.X >= lfwh && point.X < tpwh && point.Y >= tpwhf && point.Y < blwh)
                {
                    sizeandpos.Height = Screen.AllScreens[i].WorkingArea.Height / scale.Y;
                    sizeandpos.Width = Screen.AllScreens[i].WorkingArea.Width / scale.X;
                    sizeandpos.Left = lfwh;
                    sizeandpos.Top = tpwhf;
                    return sizeandpos;
                }
            }

            return sizeandpos;
        }

        /// <summary>
        /// Takes any window and maximizes it on the screen it is currently on
        /// </summary>
        /// <param name="o"></param>
        public void ResizeToFull(Window o)
        {
            // WPF picks the monitor here, and AdjustWindowSize is not called.
            o.WindowState = WindowState.Maximized;
        }

        /// <summary>
        /// Resizes the window to the top half of its current screen
        /// </summary>
        public void ResizeToTop(Window o)
        {
            //Get the current screen coordinates, these could not be the same screen as the main window is running in
            WindowCoordinates screinfo = GetScreenCoordinates(new Point(o.Left + (o.Width / 2), o.Top + (o.Height / 2)));

            //Stored in local vars for quicker access
            actHeight = screinfo.Height;
            // The window's centre picks the screen, so a window spanning two monitors goes to the
            // one holding its centre. Example with a 1920x1040 working area at 0,0: 1920 wide, 520
            // high, top 0.
            actWidth = screinfo.Width;
            actLeft = screinfo.Left;
            actTop = screinfo.Top;

            //                      h            w          l       t
            Resize(o, (actHeight / 2), actWidth, actLeft, screinfo.Top, new WindowState());
        }

        public void ResizeToBottom(Window o)
        {
            //Get the current screen coordinates, these could not be the same screen as the main window is running in
            WindowCoordinates screinfo = GetScreenCoordinates(new Point(o.Left + (o.Width / 2), o.Top + (o.Height / 2)));

            //Stored in local vars for quicker access
            actHeight = screinfo.Height;
            // Example: 520 high with top 0 + 520 = 520, so the lower edge meets the working-area
            // bottom.
            actWidth = screinfo.Width;
            actLeft = screinfo.Left;
            actTop = screinfo.Top;

           
            //                      h            w          l      t
            Resize(o, (actHeight / 2), actWidth, actLeft, actTop + (actHeight / 2), new WindowState());
        }

        public void ResizeToLeft(Window o)
        {
            //Get the current screen coordinates, these could not be the same screen as the main window is running in
            WindowCoordinates screinfo = GetScreenCoordinates(new Point(o.Left + (o.Width / 2), o.Top + (o.Height / 2)));
            
            //Stored in local vars for quicker access
            actHeight = screinfo.Height;
            // Example: 960 wide by 1040 high at 0,0. On Windows 10, AdjustWindowSize may then
            // widen it and move Left below 0.
            actWidth = screinfo.Width;
            actLeft = screinfo.Left;
            actTop = screinfo.Top;

            //                      h            w          l       t
            Resize(o, actHeight, (actWidth / 2), actLeft, actTop, new WindowState());
        }

        public void ResizeToRight(Window o)
        {
            //Get the current screen coordinates, these could not be the same screen as the main window is running in
            WindowCoordinates screinfo = GetScreenCoordinates(new Point(o.Left + (o.Width / 2), o.Top + (o.Height / 2)));

            //Stored in local vars for quicker access
            actHeight = screinfo.Height;
            // Example: 960 wide at left 0 + 960 = 960.
            actWidth = screinfo.Width;
            actLeft = screinfo.Left;
            actTop = screinfo.Top;

          
            //                      h         w                       l                            t
            Resize(o, actHeight, actWidth / 2, actLeft + (actWidth / 2), actTop, new WindowState());
        }

        public void ResizeTo1f3(Window o)
        {
            //Get the current screen coordinates, these could not be the same screen as the main window is running in
            WindowCoordinates screinfo = GetScreenCoordinates(new Point(o.Left + (o.Width / 2), o.Top + (o.Height / 2)));

            //Stored in local vars for quicker access
            actHeight = screinfo.Height;
            // Top third. Sizes are not rounded: 1040 / 3 gives 346.67 high at top 0.
            actWidth = screinfo.Width;
            actLeft = screinfo.Left;
            actTop = screinfo.Top;

            //                      h         w                      l       t
            Resize(o, actHeight / 3, actWidth, actLeft, actTop, new WindowState());
        }

        public void ResizeTo2f3(Window o)
        {
            //Get the current screen coordinates, these could not be the same screen as the main window is running in
            WindowCoordinates screinfo = GetScreenCoordinates(new Point(o.Left + (o.Width / 2), o.Top + (o.Height / 2)));

            //Stored in local vars for quicker access
            actHeight = screinfo.Height;
            // Middle third: 346.67 high at top 346.67.
            actWidth = screinfo.Width;
            actLeft = screinfo.Left;
            actTop = screinfo.Top;

            //                      h         w          l       t
            Resize(o, actHeight / 3, actWidth, actLeft, actTop + (actHeight / 3), new WindowState());
        }

        public void ResizeTo3f3(Window o)
        {
            //Get the current screen coordinates, these could not be the same screen as the main window is running in
            WindowCoordinates screinfo = GetScreenCoordinates(new Point(o.Left + (o.Width / 2), o.Top + (o.Height / 2)));

            //Stored in local vars for quicker access
            actHeight = screinfo.Height;
            // Bottom third: top 0 + 2080 / 3 = 693.33, ending at 1040.
            actWidth = screinfo.Width;
            actLeft = screinfo.Left;
            actTop = screinfo.Top;

            //                      h         w          l       t
            Resize(o, actHeight / 3, actWidth, actLeft, actTop + ((2 * actHeight) / 3), new WindowState());
        }

        public void ResizeToLower2f3(Window o)
        {
            //Get the current screen coordinates, these could not be the same screen as the main window is running in
            WindowCoordinates screinfo = GetScreenCoordinates(new Point(o.Left + (o.Width / 2), o.Top + (o.Height / 2)));

            //Stored in local vars for quicker access
            actHeight = screinfo.Height;
            // Lower two thirds: 693.33 high from top 346.67.
            actWidth = screinfo.Width;
            actLeft = screinfo.Left;
            actTop = screinfo.Top;

            //                      h         w          l       t
            Resize(o, (2 * actHeight) / 3, actWidth, actLeft, actTop + ((1 * actHeight) / 3), new WindowState());
        }

        public void ResizeToUpper2f3(Window o)
        {
            //Get the current screen coordinates, these could not be the same screen as the main window is running in
            WindowCoordinates screinfo = GetScreenCoordinates(new Point(o.Left + (o.Width / 2), o.Top + (o.Height / 2)));

            //Stored in local vars for quicker access
            actHeight = screinfo.Height;
            // Upper two thirds: 693.33 high from top 0.
            actWidth = screinfo.Width;
            actLeft = screinfo.Left;
            actTop = screinfo.Top;

            //                      h            w          l        t
            Resize(o, (2 * actHeight) / 3, actWidth, actLeft, actTop, new WindowState());
        }

        public void ResizeToTopLeft(Window o)
        {
            //Get the current screen coordinates, these could not be the same screen as the main window is running in
            WindowCoordinates screinfo = GetScreenCoordinates(new Point(o.Left + (o.Width / 2), o.Top + (o.Height / 2)));

            //Stored in local vars for quicker access
            actHeight = screinfo.Height;
            // Quarter: 960 by 520 at 0,0.
            actWidth = screinfo.Width;
            actLeft = screinfo.Left;
            actTop = screinfo.Top;

            //                      h          w          l      t
            Resize(o, actHeight / 2, actWidth / 2, actLeft, actTop, new WindowState());
        }

        public void ResizeToTopRight(Window o)
        {
            //Get the current screen coordinates, these could not be the same screen as the main window is running in
            WindowCoordinates screinfo = GetScreenCoordinates(new Point(o.Left + (o.Width / 2), o.Top + (o.Height / 2)));

            //Stored in local vars for quicker access
            actHeight = screinfo.Height;
            // 960 by 520 at left 960, top 0.
            actWidth = screinfo.Width;
            actLeft = screinfo.Left;
            actTop = screinfo.Top;

            //                      h          w          l                         t 
            Resize(o, actHeight / 2, actWidth / 2, actLeft + (actWidth / 2), actTop, new WindowState());
        }

        public void ResizeToBottomLeft(Window o)
        {
            //Get the current screen coordinates, these could not be the same screen as the main window is running in
            WindowCoordinates screinfo = GetScreenCoordinates(new Point(o.Left + (o.Width / 2), o.Top + (o.Height / 2)));

            //Stored in local vars for quicker access
            actHeight = screinfo.Height;
            // 960 by 520 at left 0, top 520.
            actWidth = screinfo.Width;
            actLeft = screinfo.Left;
            actTop = screinfo.Top;

            //                      h          w          l      t
            Resize(o, actHeight / 2, actWidth / 2, actLeft, (actHeight / 2) + actTop, new WindowState());
        }

        public void ResizeToBottomRight(Window o)
        {
            //Get the current screen coordinates, these could not be the same screen as the main window is running in
            WindowCoordinates screinfo = GetScreenCoordinates(new Point(o.Left + (o.Width / 2), o.Top + (o.Height / 2)));

            //Stored in local vars for quicker access
            actHeight = screinfo.Height;
            // 960 by 520 at left 960, top 520.
            actWidth = screinfo.Width;
            actLeft = screinfo.Left;
            actTop = screinfo.Top;

            //                      h          w                              l                          t
            Resize(o, actHeight / 2, actWidth / 2, actLeft + (actWidth / 2), actTop + (actHeight / 2), new WindowState());
        }

        #region Window resizing overloading for when a user specific window dimension is specified
        /// <summary>
        /// Overloaded method for resizing to top of the screen but a user size is specified, this mainly affects the height size of the window
        /// </summary>
        public void ResizeToTop(Window o, double height, double width)
        {
            //Get the current screen coordinates, these could not be the same screen as the main window is running in
            WindowCoordinates screinfo = GetScreenCoordinates(new Point(o.Left + (o.Width / 2), o.Top + (o.Height / 2)));

            //Stored in local vars for quicker access
            actHeight = screinfo.Height;
            // Only the height argument sets the height. The width is always the full working-area
            // width, and the width argument is only compared with it. Example: height 300,
            // ThreeDBorderWindow with CanResize, width 2000 on a 1920-wide screen gives 300 + 42 +
            // 20 = 362, and Resize adds 10 more on Windows 10.
            actWidth = screinfo.Width;
            actLeft = screinfo.Left;
            actTop = screinfo.Top;

            double nHeight = height;
            double nWidth = actWidth;
            double nLeft = actLeft;
            double ntop = actTop;

            // Style combinations other than the two handled below, such as SingleBorderWindow, get
            // no height allowance.
            WindowState y = new WindowState();

            //Adjust the size if the title bar and resize bar are applied
            if (o.WindowStyle == WindowStyle.ThreeDBorderWindow && o.ResizeMode == ResizeMode.CanResize)
            {
                nHeight += 42;  //Size needed for titlebar and Resize controls
            }
            //This is the size needed when the titlebar is invisible but the window can still be resized using borders
            else if (o.WindowStyle == WindowStyle.None && o.ResizeMode == ResizeMode.CanResize)
            {
                nHeight += 14;
            }
            //When a window cannot be resized no extra values are needed, so no code
            else if (o.WindowStyle == WindowStyle.None && o.ResizeMode == ResizeMode.NoResize)
            {
            }

            if (width > actWidth)
                nHeight += 20;

            Resize(o, nHeight, nWidth, nLeft, ntop, y);
        }

        /// <summary>
        /// Right-aligns a window of the given width at full working-area height. The height
        /// argument only adds 20 to the width when it exceeds the screen height. This does not go
        /// through Resize, so AdjustWindowSize never runs and the Windows 10 branch makes its own
        /// correction.
        /// </summary>
        public void ResizeToRight(Window o, double height, double width)
        {
            //Get the current screen coordinates, these could not be the same screen as the main window is running in
            WindowCoordinates screinfo = GetScreenCoordinates(new Point(o.Left + (o.Width / 2), o.Top + (o.Height / 2)));

            //Stored in local vars for quicker access
            actHeight = screinfo.Height;
            actWidth = screinfo.Width;
            actLeft = screinfo.Left;
            actTop = screinfo.Top;

            double nHeight = actHeight;
            double nWidth = width;
            double nLeft = actLeft;
            WindowState y = new WindowState();

            if (!isWindows10)
            {
                //Adjust the size if the title bar and resize bar are applied
                if (o.WindowStyle == WindowStyle.ThreeDBorderWindow && o.ResizeMode == ResizeMode.CanResize)
                {
                    nWidth += 20;  //Size needed for side borders
                }
                //This is the size needed when the titlebar is invisible but the window can still be resized using borders
                else if (o.WindowStyle == WindowStyle.None && o.ResizeMode == ResizeMode.CanResize)
                {
                    nWidth += 14; //Add on size to corners
                }
                //When a window cannot be resized no extra values are needed, so no code
                else if (o.WindowStyle == WindowStyle.None && o.ResizeMode == ResizeMode.NoResize)
                {
                }

                if (height > actHeight)
                    nWidth += 20;

                // Keeps the right edge on the working-area right edge. Example: a screen 1920 wide
                // at 0 with width 500 and ThreeDBorderWindow with CanResize gives 520 wide at left
                // 1400.
                nLeft = actLeft + actWidth - nWidth;
            }
            //Windows 10 borders are invisible but they steel the space
            else
            {
                int gCorrectLeft = 0;

                //Adjust the size if the title bar and resize bar are applied
                if (o.WindowStyle == WindowStyle.ThreeDBorderWindow && o.ResizeMode == ResizeMode.CanResize)
                {
                    nWidth += 20;  //Size needed for side borders
                    // Half of the width allowance, one side's border.
                    gCorrectLeft += 10;
                }
                //This is the size needed when the titlebar is invisible but the window can still be resized using borders
                else if (o.WindowStyle == WindowStyle.None && o.ResizeMode == ResizeMode.CanResize)
                {
                    nWidth += 14; //Add on size to corners
                    gCorrectLeft += 7;
                }
                //When a window cannot be resized no extra values are needed, so no code
                else if (o.WindowStyle == WindowStyle.None && o.ResizeMode == ResizeMode.NoResize)
                {
                }

                if (height > actHeight)
                    nWidth += 20;

                // Shifts the window right by one side's border so the invisible border lies
                // outside the working area. Example from above: left 1920 - 520 + 10 = 1410, and
                // the right edge is at 1930, 10 past the working area.
                nLeft = actLeft + actWidth - nWidth + gCorrectLeft;
            }

            double nTop = actTop;
            o.Height = nHeight;
            o.Width = nWidth;
            o.Left = nLeft;
            o.Top = nTop;
            // Normal state is applied after the bounds are set, the same order as in Resize.
            o.WindowState = y;
        }

        /// <summary>
        /// A height or width that is zero, negative or larger than the working area becomes the
        /// full working-area size. Example: 800x600 on 1920x1040 at 0,0 gives left 960 - 400 = 560
        /// and top 520 - 300 = 220.
        /// </summary>
        public void ResizeToCenter(Window o, double height, double width)
        {
            //Get the current screen coordinates, these could not be the same screen as the main window is running in
            WindowCoordinates screinfo = GetScreenCoordinates(new Point(o.Left + (o.Width / 2), o.Top + (o.Height / 2)));

            //Stored in local vars for quicker access
            actHeight = screinfo.Height;
            actWidth = screinfo.Width;
            actLeft = screinfo.Left;
            actTop = screinfo.Top;

            //If the user has specified a size of window greater than the current screen
            if (height > actHeight || height <= 0.0)
                height = actHeight;

            if (width > actWidth || width <= 0.0)
                width = actWidth;

            //                      h       w        l                                     t     
            Resize(o, height, width, actLeft + (actWidth / 2) - (width / 2), actTop + (actHeight / 2) - (height / 2), new WindowState());
        }
        #endregion

        /// <summary>
        /// Applies the size, position and state to the window, then adjusts for borders
        /// </summary>
        void Resize(Window o, double height, double width, double left, double top, WindowState oState)
        {
            o.Height = height;
            o.Width = width;
            o.Left = left;
            o.Top = top;
            // new WindowState() is WindowState.Normal, the enum's zero value, so every call
            // through here leaves the window in normal state.
            o.WindowState = oState;

            // Compensation runs last and adds to the bounds just set, so callers pass the visible
            // size they want.
            AdjustWindowSize(o);
        }

        /// <summary>
        /// Windows 10 only. Grows the window and moves it left so the invisible borders fall
        /// outside the target area, and Top is never moved. Example: a left half of 960x1040 at 0
        /// with ThreeDBorderWindow and CanResize becomes 980x1050 at left -10. Other style
        /// combinations are left unchanged.
        /// </summary>
        private void AdjustWindowSize(Window o)
        {
            if (isWindows10)
            {
                // The 7.0 values apply to borderless resizable windows, and the 10.0 values apply
                // to ThreeDBorderWindow.
                double BorderWidthLeftRight = 7.0;
                double BorderWidthUpDown = 7.0;
                double TitleBoderWidthLeftRight = 10.0;
                double TitleBoderWidthUpDown = 10.0;


                //Adjust the size if the title bar and resize bar are applied
                if (o.WindowStyle == WindowStyle.ThreeDBorderWindow && o.ResizeMode == ResizeMode.CanResize)
                {
                    o.Height += TitleBoderWidthUpDown;
                    o.Width += TitleBoderWidthLeftRight * 2;
                    o.Left -= TitleBoderWidthLeftRight;  //Size needed for side borders
                }
                //This is the size needed when the titlebar is invisible but the window can still be resized using borders
                else if (o.WindowStyle == WindowStyle.None && o.ResizeMode == ResizeMode.CanResize)
                {
                    o.Height += BorderWidthUpDown;
                    o.Width += BorderWidthLeftRight * 2; //Add on size to corners
                    o.Left -= BorderWidthLeftRight;
                }
                //When a window cannot be resized no extra values are needed, so no code
                else if (o.WindowStyle == WindowStyle.None && o.ResizeMode == ResizeMode.NoResize)
                {
                }
            }
        }
    }
}
