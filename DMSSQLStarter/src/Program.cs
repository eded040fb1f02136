/*
 * Makes sure the Windows service MSSQL$DMSSERVER is running. If it is not, the service is resumed
 * when paused or pausing, and started otherwise. Nothing is done when it already runs.
 */
using System;
using System.Threading;
using Microsoft.Win32;

namespace DMSSQLStarter{
    class Program
    {
        static void Main(string[] args)
        {
            Console.WriteLine("Starting DMS SQl Service...");

            System.ServiceProcess.ServiceController SQLService;

            SQLService = new System.ServiceProcess.ServiceController("MSSQL$DMSSERVER");
        
        if (SQLService.Status != System.ServiceProcess.ServiceControllerStatus.Running)
            {
                try
                {
                    // A paused service needs Continue, because Start applies only to a stopped
                    // service.
                    if ((SQLService.Status == System.ServiceProcess.ServiceControllerStatus.Paused) || (SQLService.Status == System.ServiceProcess.ServiceControllerStatus.PausePending))
                        SQLService.Continue();
                    else
                        SQLService.Start();
                    Thread.Sleep(1000);
                    Console.WriteLine("Service started!");
                    Thread.Sleep(5000);

                }
                catch
                {
                    // Any exception lands here, such as a missing service or insufficient rights.
                    // ReadKey keeps the console open.
                    Console.WriteLine("Error!");
                    Console.ReadKey();
                }
            }
        

        }
    }
}
