/*
 * Reports whether the system's major Windows version, read from ComputerInfo.WinMajorVersion, is
 * exactly 10; any failure reading it yields false.
 */
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;

namespace WindowResizeBar
{
    public static class CheckSystemVersion
    {
        public static bool IsWindows10
            {
                get
                {
                    try
                    {
                        uint major = ComputerInfo.WinMajorVersion;

                        // Only exactly 10 counts, so a major version of 11 also returns false.
                        if (major == 10)
                            return true;
                        return false;

                    }

                    //Any errors assume windows 7/Win8
                    catch
                    {
                        // Any exception gives false.
                        return false;
                    }
                }
            }
            



    }

}
