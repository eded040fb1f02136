/*
 * A modal WPF dialog where the user picks a Word template for a quick or an extended job report,
 * adds templates to the templates folder, and manages saved report folders: remove, copy to a
 * chosen folder, or email them. The caller builds it with its shared settings and data, then calls
 * ShowWindow, which blocks until the window closes and says whether a report button was pressed
 * and which one. The template combo boxes write ExtendedReport and TemplateFilePath straight into
 * the caller's JobReportSettings object, so the caller reads the choice from that object
 * afterwards. On load, two license checks decide whether the email button and the extended report
 * group are shown.
 */
using dct;
using dmslib;
using Outlook;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Forms = System.Windows.Forms;

namespace JobReport
{
    public partial class LoadSettingsOrNew : Window
    {
        /// <summary>
        /// Owned by the caller and changed in place by the combo box handlers; nothing is copied
        /// back.
        /// </summary>
        private JobReportSettings jobReportSettings = null;
        private string settingsDirectoryPath;
        private string templatesDirectoryPath;
        private LngDictionary dictionary;
        /// <summary>
        /// quickReport and done are set only by the two report buttons, so every other way of
        /// closing leaves both false.
        /// </summary>
        private bool quickReport = false;
        private bool done = false;

        private MainData mainData = null;
        private List<JobType> jobList = null;

        public LoadSettingsOrNew(
            JobReportSettings jobReportSettings,
            string settingsDirectoryPath,
            string templatesDirectoryPath,
            MainData mainData,
            LngDictionary dictionary,
            List<JobType> jobList)
        {
            this.jobReportSettings = jobReportSettings;
            this.settingsDirectoryPath = settingsDirectoryPath;
            this.templatesDirectoryPath = templatesDirectoryPath;
            this.dictionary = dictionary;
            this.mainData = mainData;
            this.jobList = jobList;

            InitializeComponent();
        }

        /// <summary>
        /// ShowDialog blocks until Close runs. The result is true only when a report button closed
        /// the window. The out value is true only for the quick report button; after the extended
        /// button it is false.
        /// </summary>
        public bool ShowWindow(out bool quickReport)
        {
            ShowDialog();
            quickReport = this.quickReport;
            return done;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            RefreshComboBoxes();
            RefreshReportList();

            string licenseFullFilename = Path.Combine(mainData.mainDirectoryPath, mainData.configFolder, mainData.licenseFilename);
            // Starts null and goes in by ref. Each check reads statuses.valid right after the
            // call, so the value comes from Access, and the same variable is reused for the second
            // check.
            Checker.Statuses statuses = null;
            // Licencinis patikrinimas - siuntimas el. paštu.
            Checker.Access(mainData, licenseFullFilename, Checker.Options.JOBREPORT_LICENSE_SENTEMAIL, ref statuses);
            // Only a valid result makes the email button visible; otherwise it keeps the
            // visibility it already had.
            if (statuses.valid)
                btnSendEmail.Visibility = Visibility.Visible;
            // Licencinis patikrinimas - JobReport_extended
            Checker.Access(mainData, licenseFullFilename, Checker.Options.JOBREPORT_LICENSE_EXTENDED, ref statuses);
            if (!statuses.valid)
                gbExtendedJobReport.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Rebuilds both combo boxes from one directory scan, so they always hold the same names in
        /// the same order.
        /// </summary>
        private void RefreshComboBoxes()
        {
            // Clearing drops the current selection and raises SelectionChanged with a null item,
            // which matches no file, so the settings are left alone.
            cbQuickJobReportTemplate.Items.Clear();
            cbExtJobReportTemplate.Items.Clear();

            if (Directory.Exists(templatesDirectoryPath))
            {
                string[] files = Directory.GetFiles(templatesDirectoryPath);
                if (files.Length > 0)
                {
                    foreach (var filePath in files)
                    {
                        // Case-sensitive prefix test: ".doc", ".docx" and ".docm" pass, but
                        // ".DOCX" does not.
                        if (Path.GetExtension(filePath).StartsWith(".doc"))
                        {
                            // Only the name without extension is shown, so "a.doc" and "a.docx"
                            // would both appear as "a".
                            string fileName = Path.GetFileNameWithoutExtension(filePath);
                            cbQuickJobReportTemplate.Items.Add(fileName);
                            cbExtJobReportTemplate.Items.Add(fileName);
                        }
                    }

                    jobReportSettings.ExtendedReport = false;
                    for (int i = 0; i < cbQuickJobReportTemplate.Items.Count; i++)
                    {
                        var item = cbQuickJobReportTemplate.Items[i] as string;
                        if (item == jobReportSettings.TemplateFilename)
                        {
                            cbQuickJobReportTemplate.SelectedIndex = i;
                            break;
                        }
                    }

                    jobReportSettings.ExtendedReport = true;
                    for (int i = 0; i < cbExtJobReportTemplate.Items.Count; i++)
                    {
                        var item = cbExtJobReportTemplate.Items[i] as string;
                        if (item == jobReportSettings.TemplateFilename)
                        {
                            cbExtJobReportTemplate.SelectedIndex = i;
                            break;
                        }
                    }
                }
            }

            // This method never enables the buttons. They are enabled only by the SelectionChanged
            // handlers, which the SelectedIndex assignments above trigger.
            if (cbQuickJobReportTemplate.SelectedIndex == -1)
                btnQuickJobReport.IsEnabled = false;

            if (cbExtJobReportTemplate.SelectedIndex == -1)
                btnJobReport.IsEnabled = false;
        }

        /// <summary>
        /// Rescans the folder each time the list opens, so files added outside the program show up.
        /// An earlier pick is restored only if it equals TemplateFilename.
        /// </summary>
        private void cbQuickJobReportTemplate_DropDownOpened(object sender, EventArgs e)
        {
            RefreshComboBoxes();
        }

        /// <summary>
        /// Maps the shown name back to a full path by scanning the folder again. This match has no
        /// extension filter: the first file in GetFiles order whose name without extension equals
        /// the item is used.
        /// </summary>
        private void cbQuickJobReportTemplate_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (Directory.Exists(templatesDirectoryPath))
            {
                string[] files = Directory.GetFiles(templatesDirectoryPath);
                if (files.Length > 0)
                {
                    // Null after a clear. No path matches null, so the loop changes nothing and
                    // the button keeps its current state.
                    string template = cbQuickJobReportTemplate.SelectedItem as string;
                    foreach (var filepath in files)
                    {
                        if (Path.GetFileNameWithoutExtension(filepath) == template)
                        {
                            jobReportSettings.ExtendedReport = false;
                            jobReportSettings.TemplateFilePath = filepath;
                            btnQuickJobReport.IsEnabled = true;
                            break;
                        }
                    }
                }
            }
        }

        private void cbExtJobReportTemplate_DropDownOpened(object sender, EventArgs e)
        {
            RefreshComboBoxes();
        }

        /// <summary>
        /// Mirrors the quick handler, but marks the settings as an extended report and enables the
        /// extended button.
        /// </summary>
        private void cbExtJobReportTemplate_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (Directory.Exists(templatesDirectoryPath))
            {
                string[] files = Directory.GetFiles(templatesDirectoryPath);
                if (files.Length > 0)
                {
                    string template = cbExtJobReportTemplate.SelectedItem as string;
                    foreach (var filepath in files)
                    {
                        if (Path.GetFileNameWithoutExtension(filepath) == template)
                        {
                            jobReportSettings.ExtendedReport = true;
                            jobReportSettings.TemplateFilePath = filepath;
                            btnJobReport.IsEnabled = true;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies the chosen file into the templates folder under the same file name and asks
        /// before replacing one that exists. The combo boxes are refreshed even if the user
        /// declines or the copy fails.
        /// </summary>
        private void btnAddNew_Click(object sender, RoutedEventArgs e)
        {
            string templateFilepath = "";
            if (GetTemplateFilepath(out templateFilepath))
            {
                string newtemplatePath = Path.Combine(templatesDirectoryPath, Path.GetFileName(templateFilepath));
                try
                {
                if (File.Exists(newtemplatePath))
                {
                    if (MyMessageBox.ShowWindow(this,
                        dictionary.Translate("File") + ": '" + Path.GetFileName(templateFilepath) + "' " + dictionary.Translate("alreadyExists.DoYouWantToReplaceIt?"),
                        dictionary.Translate("Warning")))
                    {
                        // Overwrite must be true here because the target is known to exist.
                        File.Copy(templateFilepath, newtemplatePath, true);
                    }
                }
                else
                    File.Copy(templateFilepath, newtemplatePath, true);
                }
                catch (Exception ex)
                {
                    // One try covers both copy paths, so any copy error, such as a locked target
                    // file, is only shown to the user.
                    MessageBox.Show(ex.Message);
                }
                RefreshComboBoxes();
            }
        }

        /// <summary>
        /// Always gives an empty path and returns false.
        /// </summary>
        private bool SelectedTemplate(out string templatePath)
        {
            templatePath = "";
            return false;
        }

        /// <summary>
        /// The filter limits the WinForms dialog to .docx and .doc files. On cancel the out path is
        /// empty and the result is false.
        /// </summary>
        private bool GetTemplateFilepath(out string filepath)
        {
            var openFileDialog = new Forms.OpenFileDialog();
            openFileDialog.Filter = "Word documents (.docx ,.doc)|*.docx;*.doc";
            if (openFileDialog.ShowDialog() == Forms.DialogResult.OK)
            {
                filepath = openFileDialog.FileName;
                return true;
            }
            else
            {
                filepath = "";
                return false;
            }
        }

        /// <summary>
        /// Both flags are set before Close, so ShowWindow returns true and reports a quick report.
        /// </summary>
        private void btnQuickJobReport_Click(object sender, RoutedEventArgs e)
        {
            quickReport = true;
            done = true;
            Close();
        }
        /// <summary>
        /// Sets only done, so quickReport stays false and the caller sees an extended report.
        /// </summary>
        private void btnJobReport_Click(object sender, RoutedEventArgs e)
        {
            done = true;
            Close();
        }
        /// <summary>
        /// Leaves done false, so ShowWindow returns false.
        /// </summary>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Lists every subfolder of the reports folder as one entry. A null or empty jobList only
        /// stops the listing; its contents are never read.
        /// </summary>
        private void RefreshReportList()
        {
            lvReports.Items.Clear();
            if (jobList == null) return;
            if (jobList.Count == 0) return;

            var jobReportFolder = Path.Combine(mainData.mainDirectoryPath, Constants.JOBREPORT_MAINFOLDER, Constants.JOBREPORT_REPORTSFOLDER);

            var directories = Directory.GetDirectories(jobReportFolder).ToList();
            // The comparison runs Y against X, so the order is descending: a folder written today
            // comes before one written yesterday.
            directories.Sort((dirX, dirY) =>
            {
                DirectoryInfo dir_X = new DirectoryInfo(dirX);
                DirectoryInfo dir_Y = new DirectoryInfo(dirY);
                return dir_Y.LastWriteTime.CompareTo(dir_X.LastWriteTime);
            });

            foreach (var dir in directories)
            {
                // Each entry is a user control built from the folder path; the remove, save and
                // email handlers read its reportFolder back.
                ucJobReportHistoryField uc = new ucJobReportHistoryField(dir);
                lvReports.Items.Add(uc);
            }

            // The list was just rebuilt with no selection, so these stay disabled until
            // lvReports_SelectionChanged runs.
            btnRemoveReport.IsEnabled = false;
            btnSave.IsEnabled = false;
            btnSendEmail.IsEnabled = false;
        }

        private string GetFolderName(string path)
        {
            DirectoryInfo dir = new DirectoryInfo(path);
            return dir.Name;
        }

        private void lvReports_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // This also runs when the selection is cleared, so Remove, Save and Send can be
            // enabled with nothing selected; each of them checks SelectedIndex for that case.
            btnRemoveReport.IsEnabled = true;
            btnSave.IsEnabled = true;
            btnSendEmail.IsEnabled = true;
        }

        /// <summary>
        /// Deletes the whole report folder, subfolders included, after the user confirms, then
        /// rebuilds the list.
        /// </summary>
        private void btnRemoveReport_Click(object sender, RoutedEventArgs e)
        {
            if (lvReports.SelectedIndex == -1) return;
            var uc = lvReports.SelectedItem as ucJobReportHistoryField;
            var directoryPath = uc.reportFolder;
            try
            {
                if (MyMessageBox.ShowWindow(this,
                    dictionary.Translate("DoYouWantToRemoveSelectedReport?"),
                    dictionary.Translate("Warning")))
                {
                    Directory.Delete(directoryPath, true);
                    RefreshReportList();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            if (lvReports.SelectedIndex == -1) return;
            var uc = lvReports.SelectedItem as ucJobReportHistoryField;
            var srcDirPath = uc.reportFolder;
            // The first ready removable drive, if there is one, becomes the dialog's starting
            // folder; with none, the dialog opens at its default.
            DriveInfo[] allDrives = DriveInfo.GetDrives();
            string destinationFolder = "";
            foreach (var d in allDrives)
            {
                if (d.IsReady == true && d.DriveType == DriveType.Removable)
                {
                    destinationFolder = d.RootDirectory.FullName;
                    break;
                }
            }
            var dlg = new Forms.FolderBrowserDialog();
            if (!string.IsNullOrWhiteSpace(destinationFolder))
                dlg.SelectedPath = destinationFolder;
            dlg.ShowNewFolderButton = true;
            if (dlg.ShowDialog() == Forms.DialogResult.OK)
            {
                try
                {
                    // The copy goes into a new subfolder named after the report folder, e.g.
                    // "<chosen>\<reportName>".
                    var selectedFolder = Path.Combine(dlg.SelectedPath, GetFolderName(srcDirPath));
                    if (!Directory.Exists(selectedFolder))
                        Directory.CreateDirectory(selectedFolder);
                    if (Directory.Exists(selectedFolder))
                    {
                        // Only top-level files are copied; subfolders of the report are not. Files
                        // already in the target are overwritten.
                        var files = Directory.GetFiles(srcDirPath);
                        foreach (var f in files)
                        {
                            if (File.Exists(f))
                            {
                                File.Copy(f, Path.Combine(selectedFolder, Path.GetFileName(f)), true);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
        }

        private void btnSendEmail_Click(object sender, RoutedEventArgs e)
        {
            if (lvReports.SelectedIndex == -1) return;
            try
            {
                var uc = lvReports.SelectedItem as ucJobReportHistoryField;
                var srcDirPath = uc.reportFolder;
                // Every top-level file of the report folder becomes an attachment.
                var files = Directory.GetFiles(srcDirPath).ToList();
                SendEmail wnd = new SendEmail(dictionary, mainData, false);
                wnd.Owner = this;
                // The date uses the current culture's short date format.
                string subject = "DMS " + dictionary.Translate("JobReport") + " " + DateTime.Now.ToShortDateString();
                wnd.ShowWindow((Customer)null, subject, files);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void btnTemplatesFolder_Click(object sender, RoutedEventArgs e)
        {
            // Passing a folder path opens it through the shell.
            Process.Start(templatesDirectoryPath);
        }

        private void btnBookmarkWizard_Click(object sender, RoutedEventArgs e)
        {
            var wnd = new BookmarkWizard(mainData, dictionary);
            wnd.Owner = this;
            string returnedArgument = "";
            // The returned argument is not used here.
            wnd.ShowWindow(out returnedArgument);
        }
    }
}
