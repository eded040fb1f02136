/*
 * Shows a modal dialog that waits for a new job to appear in the database on the given server. On
 * load, a background thread reads the latest job once, and if that job has a name the user can
 * pick it with the button. The thread then polls every second while that job's id is nonzero and
 * the window is open. It closes the dialog as soon as a job with a higher id shows up. ShowWindow
 * blocks until the dialog closes and returns the chosen job, or the initial empty JobType if the
 * window was closed some other way.
 */
using dmslib;
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace DataViewer
{
    /// <summary>
    /// Interaction logic for WaitForDatabase.xaml
    /// </summary>
    public partial class WaitForDatabase : Window
    {
        /// <summary>
        /// Result returned by ShowWindow. It stays a new, empty JobType unless a newer job is found
        /// or the button is pressed.
        /// </summary>
        private JobType lastJob = new JobType();
        /// <summary>
        /// Job read when the window loaded. It is the baseline whose id later reads must exceed,
        /// and it is what the button hands back.
        /// </summary>
        private JobType previousJob;
        private string server = "";
        /// <summary>
        /// Volatile because the polling thread reads it while the Closed handler on the UI thread
        /// sets it.
        /// </summary>
        private volatile bool windowClosed = false;

        public WaitForDatabase(string server, double parentCenterX, double parentCenterY)
        {
            InitializeComponent();

            this.server = server;
            Closed += (s, e) => windowClosed = true;
            // Centers the dialog on the parent's center point. For example, a 300-wide window with
            // a parent center X of 800 gets Left 650.
            Left = parentCenterX - Width / 2;
            Top = parentCenterY - Height / 2;

            Title = MainWindow.Instance.Title;
        }
        public JobType ShowWindow(Window owner)
        {
            Owner = owner;
            // ShowDialog blocks here until Close is called by the button or by the polling thread.
            ShowDialog();

            return lastJob;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            btnUseLastJob.IsEnabled = false;

            Thread searchDB = new Thread(() =>
                {
                    previousJob = ReadLastJob(server);

                    // The worker thread cannot touch controls directly, so every UI change goes
                    // through the Dispatcher.
                    if (!string.IsNullOrEmpty(previousJob.name))
                    {
                        lblLastJobName.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                lblLastJobName.Content = previousJob.name;
                            }));

                        btnUseLastJob.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            btnUseLastJob.IsEnabled = true;
                        }));
                    }
                    else
                    {
                        btnUseLastJob.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            btnUseLastJob.IsEnabled = false;
                        }));
                    }

                    // When the first read gives an id of 0, the loop is skipped and the dialog
                    // stays open until the user closes it or picks the job.
                    while (previousJob.id != 0 && !windowClosed)
                    {
                        Thread.Sleep(1000);

                        JobType listedJob = ReadLastJob(server);
                        // Only a strictly higher id counts as a new job. The window check keeps a
                        // result from being set after the user has already closed the dialog.
                        if (listedJob.id > previousJob.id && !windowClosed)
                        {
                            lastJob = listedJob;
                            this.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                Close();
                            }));
                            return;
                        }
                    }
                });
            searchDB.IsBackground = true;
            searchDB.Start();
        }

        public JobType ReadLastJob(string server)
        {
            JobType job = new JobType();
            // Commas in the server name become backslashes, so "host,instance" turns into
            // "host\instance". SQL credentials come from the main window's data.
            string connectionString = string.Format("Server={0};User={1};Password={2};Integrated Security=False;", server.Replace(',', '\\'),
                                                MainWindow.Instance.mainData.SQLAdminName, MainWindow.Instance.mainData.SQLAdminPassword);
            // Any failure is logged and swallowed, so the caller receives the new empty JobType
            // instead of an exception.
            try
            {
                DB db = new DB(connectionString, MainWindow.Instance.mainData);
                job = db.ReadLastJob();
            }
            catch (Exception ex)
            {
                MainWindow.Instance.myLog.Save("ReadLastJob error: " + ex.Message);
            }

            return job;
        }

        private void btnUseLastJob_Click(object sender, RoutedEventArgs e)
        {
            lastJob = previousJob;
            Close();
        }
    }
}
