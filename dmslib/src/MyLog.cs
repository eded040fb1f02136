/*
 * Instances carry a log folder and a program name. FilePath is worked out again on each call, so a
 * new day starts a new file. Save appends one timestamped line under a lock shared by every
 * instance in the process. The static helpers build an instance named after the entry assembly
 * from a MainData, so any code can log with just that configuration.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace dmslib
{
    // One log file per program and day: <main folder>/<log folder>/<program>_<yyyyMMdd>.log
    public class MyLog
    {
        /// <summary>
        /// Static, so instances writing to the same file within one process do not interleave
        /// lines; other processes are not covered by it.
        /// </summary>
        static readonly object fileLock = new object();
        string ip;
        string folder;
        string programName;
        public bool UdpEnabled;

        public MyLog(string ip, string mainDirectoryPath, string logFolder, string programName)
        {
            this.ip = ip;
            // A null part counts as an empty string, so a null main folder gives a path relative
            // to the working directory.
            this.folder = Path.Combine(mainDirectoryPath ?? "", logFolder ?? "");
            this.programName = programName;
        }

        public string FilePath
        {
            get { return Path.Combine(folder, programName + "_" + DateTime.Now.ToString("yyyyMMdd") + ".log"); }
        }

        public void CreateFolder()
        {
            try { Directory.CreateDirectory(folder); } catch { }
        }

        public void Save(string message)
        {
            try
            {
                lock (fileLock)
                {
                    // The folder is created on every write, so logging works even if CreateFolder
                    // was never called or the folder was removed.
                    Directory.CreateDirectory(folder);
                    File.AppendAllText(FilePath, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + message + Environment.NewLine);
                }
            }
            catch { }
        }

        // Keeps the newest 'keep' log files of this program.
        public void RemoveOldLogs(int keep)
        {
            try
            {
                // The yyyyMMdd part makes name order match date order, so after a descending sort
                // the first 'keep' files are the newest. With keep 7 and 10 files, the 3 oldest
                // are deleted; keep 0 deletes them all.
                foreach (string f in Directory.GetFiles(folder, programName + "_*.log").OrderByDescending(f => f).Skip(keep))
                    File.Delete(f);
            }
            catch { }
        }

        static MyLog ForProgram(MainData mainData)
        {
            // GetEntryAssembly is null when the process has no managed entry point; the name of
            // this library's assembly is used then.
            Assembly a = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
            return new MyLog(mainData.myIp, mainData.mainDirectoryPath, mainData.logFolder, a.GetName().Name);
        }

        public static void Write(MainData mainData, string message)
        {
            ForProgram(mainData).Save(message);
        }

        public static string Filename(MainData mainData)
        {
            return ForProgram(mainData).FilePath;
        }
    }
}
