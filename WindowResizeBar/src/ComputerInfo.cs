using Microsoft.Win32;

namespace WindowResizeBar
{
    /// <summary>
    /// Version of the running Windows. Environment.OSVersion reports 6.2 on Windows 10 unless the
    /// exe manifest declares it, so the major version is read from the registry.
    /// </summary>
    internal static class ComputerInfo
    {
        public static uint WinMajorVersion
        {
            get
            {
                using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion"))
                {
                    return (uint)(int)key.GetValue("CurrentMajorVersionNumber");
                }
            }
        }
    }
}
