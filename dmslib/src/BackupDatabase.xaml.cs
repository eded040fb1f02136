/*
 * Backup dialog that archives the given jobs on a worker task as soon as it loads, showing the
 * current job and progress. A job archived successfully moves the loop on to the next. The first
 * failure stops the loop, is logged, and is shown in the window. On success done is set and the
 * window closes itself. Closing while the task runs only requests cancellation.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using dct;

namespace dmslib
{
    // Archives jobs into backupFolder (one DBArchive file per job); ShowWindow is true when all were written.
    public partial class BackupDatabase : Window
    {
        private string backupFolder;
        private DB db;
        private MainData mainData;
        private List<JobType> jobs;
        private LngDictionary dictionary;
        /// <summary>
        /// Cancelled only from Window_Closing, while the archive task runs.
        /// </summary>
        private CancellationTokenSource cts = new CancellationTokenSource();
        /// <summary>
        /// done is what ShowWindow returns; running makes Window_Closing refuse to close.
        /// </summary>
        private bool done, running;

        public BackupDatabase(string backupFolder, string a, string connectionString, MainData mainData, List<JobType> jobs, LngDictionary dictionary, bool b)
        {
            InitializeComponent();
            this.backupFolder = backupFolder;
            this.db = new DB(connectionString, mainData);
            this.mainData = mainData;
            this.jobs = jobs;
            this.dictionary = dictionary;
            Title = dictionary.Translate("Backup");
            btnCancel.Content = dictionary.Translate("Cancel");
        }

        public bool ShowWindow()
        {
            ShowDialog();
            return done;
        }

        // The file of a job in the backup folder.
        private static string GetArchiveFilepath(string backupFolder, JobType job)
        {
            // Characters not allowed in file names become '_'; a null name counts as empty.
            // Example: identifier J1 and name "a/b" give "J1_a_b.txt".
            string name = new string((job.name ?? "").Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c).ToArray());
            return Path.Combine(backupFolder, job.identifier + "_" + name + ".txt");
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            var archive = new DBArchive(db);
            // The callback may come from the worker thread, so the progress bar is set via
            // BeginInvoke.
            archive.status += (table, percent) => Dispatcher.BeginInvoke(new Action(() => pbProgress.Value = percent));
            running = true;
            string error = "";
            bool ok = await Task.Run(() =>
            {
                // CreateDirectory does nothing when the folder exists; a failure ends the backup
                // with its message.
                try { Directory.CreateDirectory(backupFolder); }
                catch (Exception ex) { error = ex.Message; return false; }
                foreach (JobType job in jobs)
                {
                    Dispatcher.Invoke(() => tbJob.Text = job.name);
                    // error is passed by ref, so the message ArchiveJob writes is what gets
                    // logged; the first failing job stops the loop and later jobs are skipped.
                    if (!archive.ArchiveJob(job, GetArchiveFilepath(backupFolder, job), ref error, cts.Token)) return false;
                }
                return true;
            });
            running = false;
            // running is already false, so this Close is not blocked by Window_Closing.
            if (ok) { done = true; Close(); return; }
            MyLog.Write(mainData, "BackupDatabase: " + error);
            // The window stays open with the error, and the button becomes Close.
            tbStatus.Text = dictionary.Translate("Error") + ": " + error;
            btnCancel.Content = dictionary.Translate("Close");
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // While running, the close is refused and cancellation requested; a later close goes
            // through once the task has ended.
            if (running) { cts.Cancel(); e.Cancel = true; }
        }
    }
}
