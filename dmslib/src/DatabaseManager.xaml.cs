/*
 * Shows a modal window that lists the local database's jobs and the archive .txt files of one
 * folder, and lets the user archive, remove or retrieve them. The job whose identifier is
 * actualJobIdentifier is never listed. The constructor picks, from the mode, the visible buttons
 * and list columns and the folder, where a non-empty selectedPath overrides backupFolder. Each
 * action works on the current selection and ends with Refresh, which rebuilds both lists from the
 * database and the folder. Only a remove or a successful retrieve sets changed, which
 * ManageDatabase returns after the dialog closes; archiving does not.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using dct;

namespace dmslib
{
    /// <summary>
    /// Archives (BackupDatabase), removes (ReadDatabases.RemoveJob) and retrieves (DBArchive) jobs of the local
    /// database. The mode shows one of these or, with OpenWindow, all. The running job is never touched.
    /// ManageDatabase is true when something was changed.
    /// </summary>
    public partial class DatabaseManager : Window
    {
        MainData mainData;
        LngDictionary dictionary;
        string backupFolder, actualJobIdentifier;
        bool changed;

        public DatabaseManager(Window owner, List<DatabaseType> dbList, List<ServerIpAndPortType> servers, MainData mainData, LngDictionary dictionary,
            ReadDatabases.DatabaseManagementMode mode, string backupFolder, string selectedPath, string actualJobIdentifier)
        {
            InitializeComponent();
            Owner = owner;
            this.mainData = mainData;
            this.dictionary = dictionary;
            // The file list, its label and all retrieve and archive actions use this folder.
            this.backupFolder = string.IsNullOrEmpty(selectedPath) ? backupFolder : selectedPath;
            this.actualJobIdentifier = actualJobIdentifier;
            bool all = mode == ReadDatabases.DatabaseManagementMode.OpenWindow;
            btnArchive.Visibility = all || mode == ReadDatabases.DatabaseManagementMode.Archive ? Visibility.Visible : Visibility.Collapsed;
            btnRemove.Visibility = all || mode == ReadDatabases.DatabaseManagementMode.Remove ? Visibility.Visible : Visibility.Collapsed;
            btnRetrieve.Visibility = all || mode == ReadDatabases.DatabaseManagementMode.Retrieve ? Visibility.Visible : Visibility.Collapsed;
            // Retrieve hides the job column and zeroes its width, Archive and Remove hide the file
            // column, and OpenWindow shows both.
            if (mode == ReadDatabases.DatabaseManagementMode.Retrieve) { dpJobs.Visibility = Visibility.Collapsed; cdJobs.Width = new GridLength(0); }
            else if (!all) { dpFiles.Visibility = Visibility.Collapsed; cdFiles.Width = new GridLength(0); }
            Title = dictionary.Translate("DatabaseManager");
            lblJobs.Content = dictionary.Translate("Jobs");
            lblFiles.Content = dictionary.Translate("ArchiveFiles") + ": " + this.backupFolder;
            btnArchive.Content = dictionary.Translate("Archive");
            btnRemove.Content = dictionary.Translate("Remove");
            btnRetrieve.Content = dictionary.Translate("Retrieve");
            btnClose.Content = dictionary.Translate("Close");
            Refresh();
        }

        public bool ManageDatabase()
        {
            ShowDialog();
            return changed;
        }

        void Refresh()
        {
            lbJobs.Items.Clear();
            // Each item reads "name   (start - stop)" in the culture's short date and time; a job
            // whose stop time is still default shows only its start.
            foreach (JobType job in new DB(mainData).ReadJobList().Where(j => j.identifier != actualJobIdentifier))
                lbJobs.Items.Add(new ListBoxItem { Content = job.name + "   (" + job.startJob.ToString("g") + (job.stopJob == default ? "" : " - " + job.stopJob.ToString("g")) + ")", Tag = job });
            lbFiles.Items.Clear();
            // A missing folder gives an empty file list instead of an exception.
            if (Directory.Exists(backupFolder))
                foreach (string f in Directory.GetFiles(backupFolder, "*.txt").OrderBy(f => f)) lbFiles.Items.Add(Path.GetFileName(f));
        }

        List<JobType> SelectedJobs()
        {
            // The Tag holds the JobType that Refresh stored, so the selection maps back to jobs
            // without another database read.
            return lbJobs.SelectedItems.Cast<ListBoxItem>().Select(i => (JobType)i.Tag).ToList();
        }

        private void btnArchive_Click(object sender, RoutedEventArgs e)
        {
            List<JobType> selected = SelectedJobs();
            if (selected.Count == 0) return;
            // The archive window runs modally with this window as owner, and the lists are reread
            // after it closes.
            new BackupDatabase(backupFolder, "", DB.GetConnectionString(mainData), mainData, selected, dictionary, false) { Owner = this }.ShowWindow();
            Refresh();
        }

        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            List<JobType> selected = SelectedJobs();
            // Nothing is removed without a selection and a confirmed warning.
            if (selected.Count == 0 || !MyMessageBox.ShowWindow(this, dictionary.Translate("DoYouWantToRemoveSelectedJobs?"), dictionary.Translate("Warning"))) return;
            foreach (JobType job in selected) ReadDatabases.RemoveJob(mainData, job);
            changed = true;
            Refresh();
        }

        private void btnRetrieve_Click(object sender, RoutedEventArgs e)
        {
            // Each selected file is retrieved on its own; a failure shows that file's error and
            // the loop goes on with the next.
            foreach (string file in lbFiles.SelectedItems.Cast<string>().ToList())
            {
                string error = "";
                // Runs with no cancellation, and any success is enough to report a change.
                if (new DBArchive(new DB(mainData)).RetrieveJob(Path.Combine(backupFolder, file), ref error, CancellationToken.None)) changed = true;
                else MessageBox.Show(this, file + ": " + error, dictionary.Translate("Error"));
            }
            Refresh();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
