/*
 * Shuts down the DMS process and a Data Reader process by sending each a close message over named
 * pipes, then polling until both are gone. Main makes up to three attempts and stops at the first
 * one that finds neither process still running. In each attempt the Data Reader is told to close,
 * and one second later DMS is told to shut down; the code then waits up to ten seconds. Every
 * status line goes to both the console and the shared static log.
 */
using System;
using System.Diagnostics;
using dmslib;

namespace DMSShutDown
{
    internal class Program
    {
        /// <summary>
        /// Used by every method through ?. calls, so logging is skipped while it is null.
        /// </summary>
        static MyLog myLog;

        static void Main(string[] args)
        {
            myLog = new MyLog("127.0.0.1",
                              Constants.DMS_MAIN_FOLDER,
                              Globals.logFolder,
                              System.Reflection.Assembly.GetExecutingAssembly().GetName().Name);

            // A later attempt runs only when the previous one ends with either process still
            // present.
            for (int i = 0; i < 3; i++)
            {
                Console.WriteLine(string.Format("Close DMS and Data Reader #{0}", i + 1));
                myLog?.Save(string.Format("Close DMS and Data Reader #{0}", i + 1));

                if (CloseDMSAndDataReader())
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Returns true only when neither process is found at the end; if neither runs at the
        /// start, nothing is sent and it returns true at once.
        /// </summary>
        static bool CloseDMSAndDataReader()
        {
            bool dmsIsRunning = false;
            bool dataReaderIsRunning = false;
            Process dataReaderProc = null;

            dmsIsRunning = IsDMSProcessRunning();
            dataReaderIsRunning = IsDataReaderProcessRunning(out dataReaderProc);

            if (dmsIsRunning || dataReaderIsRunning)
            {
                // Запуск комманды закрытия программы
                if (dataReaderIsRunning)
                {
                    NamedPipe_SendToDataReader(dataReaderProc, Constants.NP_CLOSEWINDOW);
                    Console.WriteLine("Sending 'Close' command to Data Reader");
                    myLog?.Save("Sending 'Close' command to Data Reader");
                }

                // The Data Reader gets its close message one second before DMS is told to shut
                // down.
                System.Threading.Thread.Sleep(1000);

                if (dmsIsRunning)
                {
                    NamedPipe_SendToDMS(Constants.NP_SHUT_DOWN_DMS);
                    Console.WriteLine("Sending 'Schut down' command to DMS");
                    myLog?.Save("Sending 'Schut down' to DMS");
                }

                // Waiting for closing DMS...
                for (int i = 0; i < 10; i++)
                {
                    // Checks once a second, up to ten times; a process already seen as gone is not
                    // checked again, so each attempt waits at most about ten seconds.
                    System.Threading.Thread.Sleep(1000);
                    
                    if (dmsIsRunning)
                        dmsIsRunning = IsDMSProcessRunning();
                    
                    if (dataReaderIsRunning)
                        dataReaderIsRunning = IsDataReaderProcessRunning(out dataReaderProc);

                    if (!dmsIsRunning 
                     && !dataReaderIsRunning)
                        break;
                }
                                
                if (dmsIsRunning)
                {
                    Console.WriteLine("DMS shut down error!");
                    myLog?.Save("DMS shut down error!");
                }

                if (dataReaderIsRunning)
                {
                    Console.WriteLine("Data Reader is running!");
                    myLog?.Save("Data Reader is running!");
                }
            }

            // For example, if DMS exits but the Data Reader is still found, this returns false and
            // Main tries again.
            return !(dmsIsRunning || dataReaderIsRunning);
        }

        static bool IsDMSProcessRunning()
        {
            string log = "DMS process... ";

            // GetProcessesByName returns an empty array when nothing matches, so result stays
            // false.
            Process[] ps = Process.GetProcessesByName("DMS");

            bool result = false;
            
            if (ps != null)
                if (ps.Length > 0)
                    result = true;

            log += (result) ? "running" : "not found";
            
            Console.WriteLine(log);
            myLog?.Save(log);

            return result;
        }

        static bool IsDataReaderProcessRunning(out Process process)
        {
            process = null;
            string log = "Data Reader process... ";
            
            Process[] ps = Process.GetProcessesByName(Globals.serverProcessName);
          
            bool result = false;

            if (ps != null)
                if (ps.Length > 0)
                {
                    // Only the first match is kept; its Id is what the close message is addressed
                    // to.
                    process = ps[0];
                    result = true;
                }

            log += (result) ? "running" : "not found";
            
            Console.WriteLine(log);
            myLog?.Save(log);

            return result;
        }

        public static void NamedPipe_SendToDataReader(Process dataReaderProcess, string message)
        {
            NamedPipes pipe = new NamedPipes();
            // The Data Reader is addressed by its process id as text, while DMS is addressed by a
            // fixed name.
            pipe.Send(message, dataReaderProcess.Id.ToString(), 1000);
        }

        public static void NamedPipe_SendToDMS(string message)
        {
            NamedPipes pipe = new NamedPipes();
            // Only the DMS send passes the pipe's own log messages on to myLog.
            pipe.logMessage += new NamedPipes.LogMessage(NamedPipe_logMessage);
            pipe.Send(message, "DMS", 100);
        }

        private static void NamedPipe_logMessage(string message)
        {
            myLog?.Save(message);
        }
    }
}
