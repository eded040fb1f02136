/*
 * Lets the user choose which report files to produce (the Word document, a PDF export and a CSV of
 * the job's data), builds them, and then copies, saves or mails them. The constructor only stores
 * the report context. Window_Loaded restores the checkbox choices from lddata and shows the e-mail
 * button when the license check passes. PrepareFiles saves those choices, then on a background
 * task fills the shared attachments list, copies the results into the reports folder and runs a
 * timed progress bar, reaching UI controls through Dispatcher.Invoke. btnSave_Click later copies
 * whatever attachments holds into a folder the user picks, while SendEmail builds its own file
 * list from the checkboxes.
 */
using System;
using System.Windows;
using System.IO;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Threading;
using System.Windows.Threading;

// Library DCT
using dct;

// Library DmsLib
using dmslib;

using System.Windows.Forms;

// Microsoft Word
using Word;

// Outlook
using Outlook;

namespace JobReport
{
    /// <summary>
    /// Interaction logic for PrepareReportFiles.xaml
    /// </summary>
    public partial class PrepareReportFiles : Window
    {
        // Enum
        private enum Mode
        {
            /// <summary>
            /// Selects the label and the final step in ShowProgress: save and saveOnDisc share the
            /// saving label, sendEmail gets the e-mail label, and only save re-enables the Save and
            /// Send buttons.
            /// </summary>
            save,
            saveOnDisc,
            sendEmail,
        }

        /// <summary>
        /// Full path of the report .doc file; Filepath_doc returns it unchanged, and the window
        /// closes on load if the file doesn't exist.
        /// </summary>
        private string reportFilePath = "";

        /// <summary>
        /// Files produced by the last PrepareFiles run. It is cleared at the start of each run and
        /// read by btnSave_Click, so it stays empty until a run has filled it.
        /// </summary>
        private List<string> attachments = new List<string>();

        private LngDictionary dictionary = null;
        private MainData mainData = null;
        private JobReportSettings jobReportSettings = null;
        private JobType job = null;
        private DateTime jobStart;
        private DateTime jobEnd;
        private string ip = "";
        private string port = "";
        private Customer customer = null;
        private bool quickJobReport = false;
        private string loadData = "";
        /// <summary>
        /// Set by the constructor, by btnPreviewEdit_Click and by the PDF export step; PrepareFiles
        /// saves and closes a non-null instance before building any files.
        /// </summary>
        private Word.WordDok wordDok;

        /// <summary>
        /// Persisted settings: its jobReportSettings keeps the three file-choice flags, and
        /// SaveSettings serializes the whole object.
        /// </summary>
        private LDData lddata = null;

        /// <summary>
        /// Only stores the arguments; no file or license work happens until Window_Loaded.
        /// </summary>
        public PrepareReportFiles(
            LngDictionary dictionary,
            MainData mainData,
            JobReportSettings jobReportSettings,
            JobType job,
            DateTime jobStart,
            DateTime jobEnd,
            string ip,
            string port,
            Customer customer,
            string reportFilePath,
            bool quickJobReport,
            string loadData,
            LDData lddata,
            Word.WordDok wordDok)
        {
            this.ip = ip;
            this.port = port;
            this.mainData = mainData;
            this.dictionary = dictionary;
            this.jobReportSettings = jobReportSettings;
            this.job = job;
            this.jobStart = jobStart;
            this.jobEnd = jobEnd;
            this.customer = customer;
            this.reportFilePath = reportFilePath;
            this.quickJobReport = quickJobReport;
            this.loadData = loadData;
            this.lddata = lddata;
            this.wordDok = wordDok;

            InitializeComponent();
        }

        #region "Form events"

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Does File exists
            if (!File.Exists(Filepath_doc))
            {
                Close();
            }

            // Job data
            if (job == null)
            {
                cbJobData.IsEnabled = false;
                cbJobData.IsChecked = false;
            }

            // License
            String filepath = Path.Combine(mainData.mainDirectoryPath, mainData.configFolder, mainData.licenseFilename);
            Checker.Statuses statuses = null;
            // Checker fills statuses through the ref argument, using the license file in the
            // config folder and the AdminJob and External options; btnSendEmail becomes visible
            // only when statuses.valid is true.
            Checker.Access(mainData, filepath, Checker.Options.AdminJob | Checker.Options.External, ref statuses);
            if (statuses.valid)
            {
                btnSendEmail.Visibility = Visibility.Visible;
            }

            // Options
            cbJobReport_doc.IsChecked = lddata.jobReportSettings.AddDocFile;
            cbJobReport_pdf.IsChecked = lddata.jobReportSettings.AddPDFFile;
            // Job data stays unchecked without a job even when AddCSVFile was saved as true, which
            // matches the disabled checkbox above.
            cbJobData.IsChecked = job != null && lddata.jobReportSettings.AddCSVFile;
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }
        #endregion

        private string Filepath_doc
        {
            get { return reportFilePath; }
        }

        /// <summary>
        /// The PDF and CSV paths both sit in the current report directory and are named after the
        /// converted job name, so reading them needs a non-null job. For example, a converted name
        /// X gives X.pdf and X.csv.
        /// </summary>
        private string Filepath_pdf
        {
            get { return Path.Combine(this.jobReportSettings.CurrentReportDirectoryPath, JobReportSettings.ConvertJobName(job.name) + ".pdf"); }
        }

        private string Filepath_csv
        {
            get { return Path.Combine(this.jobReportSettings.CurrentReportDirectoryPath, JobReportSettings.ConvertJobName(job.name)  + ".csv"); }
        }

        /// <summary>
        /// For normal reports the CSV export reads its channels from this folder, which is the
        /// current report directory.
        /// </summary>
        private string TempFolder
        {
            get { return this.jobReportSettings.CurrentReportDirectoryPath; }
        }

        /// <summary>
        /// Used as the subfolder created under the user's chosen save path and as the fallback
        /// e-mail subject. With a job it is the converted job name; otherwise it is the current
        /// report folder name plus a suffix, so folder R1 in a quick report gives
        /// R1_QuickJobReport.
        /// </summary>
        private string FolderName
        {
            get 
            {
                string suffix = "_JobReport";

                if (quickJobReport)
                    suffix = "_QuickJobReport";

                if (job != null)
                    return JobReportSettings.ConvertJobName(job.name);
                else
                    return this.jobReportSettings.CurrentReportFolderName + suffix;
            }
        }

        /// <summary>
        /// Opens the report document in Word and keeps the instance in wordDok, replacing any
        /// earlier one, so that PrepareFiles can save the user's edits before building files; on
        /// failure the message from OpenFile is shown.
        /// </summary>
        private void btnPreviewEdit_Click(object sender, RoutedEventArgs e)
        {
            wordDok = new Word.WordDok();
            string message = "";
            if (!wordDok.OpenFile(Filepath_doc, true, ref message))
            {
                System.Windows.MessageBox.Show(message, dictionary.Translate("Error"));
            }
        }

        /// <summary>
        /// Writes lddata, including the stored file choices, to the job report settings file in the
        /// config folder.
        /// </summary>
        public void SaveSettings()
        {
            String filepath = Path.Combine(mainData.mainDirectoryPath, mainData.configFolder, Constants.JOBREPORT_SETTINGSFILE);
            Serialization.SerializeObject(filepath, lddata);
        }

        /// <summary>
        /// Saves the chosen options, then on a background task collects the files into attachments,
        /// copies them to the reports folder and plays the progress bar for the given mode. A fault
        /// in the task is reported by the continuation below.
        /// </summary>
        private void PrepareFiles(Mode mode)
        {
            // Save and Close .doc file
            if (wordDok != null)
            {
                // Saving and closing the preview document first makes the .doc on disk include the
                // user's edits before it is exported or copied; clearing the field stops a second
                // save.
                wordDok.SaveFile();
                wordDok.Close();

                wordDok = null;
            } 

            // Report files
            bool addDocFile = (bool)cbJobReport_doc.IsChecked;
            bool addPDFFile = (bool)cbJobReport_pdf.IsChecked;

            // Job data
            bool addJobData = (bool)cbJobData.IsChecked;

            // Store options
            lddata.jobReportSettings.AddDocFile = addDocFile;
            // The choices are persisted before any file is built, so they are kept even if an
            // export later fails.
            lddata.jobReportSettings.AddPDFFile = addPDFFile;
            lddata.jobReportSettings.AddCSVFile = addJobData;
            // save it
            SaveSettings();

            // Create task and start it
            Task task = new Task(() =>
            {
                // PDF file
                attachments.Clear();
                // The list filled here is what btnSave_Click later copies; the .doc is added as it
                // is, whether or not a PDF follows.
                if (addDocFile)
                {
                    attachments.Add(Filepath_doc);
                }

                // PDF export requires a job because Filepath_pdf is built from the job name.
                if (addPDFFile && job != null)
                {
                    // For the PDF step the progress bar runs from 0 to 2 and is advanced around
                    // the export; the short sleeps leave time for the bar to be drawn.
                    Dispatcher.Invoke(() =>
                    {
                        // Init progess ber
                        pbProgress.Minimum = 0;
                        pbProgress.Maximum = 2;
                        pbProgress.Value = 0;

                        // Show progress bar
                        spProgress.Visibility = Visibility.Visible;
                        lblProgress.Content = dictionary.Translate("GeneratingPDFFile");
                    });

                    Thread.Sleep(200);

                    Dispatcher.Invoke(() =>
                    {
                        // Increase menter
                        pbProgress.Value++;
                    });

                    // Export as pdf files
                    wordDok = new WordDok();
                    string message = "";
                    // A fresh WordDok opens the document on this task thread, exports it to
                    // Filepath_pdf and saves it; if opening fails, its message is shown and no
                    // export happens.
                    if (wordDok.OpenFile(Filepath_doc, false, ref message))
                    {
                        wordDok.ExportAsPDF(Filepath_pdf, false);
                        wordDok.SaveFile();
                        wordDok.Close();
                    }
                    else
                        System.Windows.MessageBox.Show(message, dictionary.Translate("Error"));

                    // Add file to attachments
                    if (File.Exists(Filepath_pdf))
                        attachments.Add(Filepath_pdf);

                    Dispatcher.Invoke(() =>
                    {
                        // Increase menter
                        pbProgress.Value++;
                    });

                    // Finish progress
                    Thread.Sleep(500);
                    Dispatcher.Invoke(() =>
                    {
                        // Increase menter
                        pbProgress.Value++;

                        // Hide progress bar
                        spProgress.Visibility = Visibility.Collapsed;
                    });
                }

                // Channels come from loadData for a quick report and from TempFolder otherwise; a
                // missing folder leaves the list empty.
                if (addJobData)
                {
                    // Export as .csv file
                    List<ChannelViewType> channels = new List<ChannelViewType>();
                    if (quickJobReport)
                    {
                        if (Directory.Exists(loadData))
                            channels = WindowTemplates.GetAllChannels(loadData);
                    }
                    else
                    {
                        if (Directory.Exists(TempFolder))
                            channels = WindowTemplates.GetAllChannels(TempFolder);
                    }

                    // Export to CSV
                    bool error = false;
                    // ExportDataToCSV is a window, so it is built and shown on the UI thread with
                    // this window as its owner. If channels were found it exports those; otherwise
                    // it uses the overload without a channel list. A false result from ShowWindow
                    // sets error.
                    Dispatcher.Invoke(() =>
                    {
                        if (channels.Count > 0)
                        {
                            ExportDataToCSV exportDataToExcel = new ExportDataToCSV(
                                                    dictionary,
                                                    mainData,
                                                    job,
                                                    jobStart,
                                                    jobEnd,
                                                    ip,
                                                    port,
                                                    Filepath_csv,
                                                    true, // automatic export
                                                    true, // hide GUI
                                                    DataExportOptionsType.SettingsType.AllSamples,
                                                    true,
                                                    channels);
                            exportDataToExcel.Owner = this;
                            if (exportDataToExcel.ShowWindow())
                                attachments.Add(Filepath_csv);
                            else
                                error = true;
                        }
                        else
                        {
                            ExportDataToCSV exportDataToExcel = new ExportDataToCSV(
                                                    dictionary,
                                                    mainData,
                                                    job,
                                                    jobStart,
                                                    jobEnd,
                                                    ip,
                                                    port,
                                                    Filepath_csv,
                                                    true, // automatic export
                                                    true, // hide GUI
                                                    DataExportOptionsType.SettingsType.AllSamples,
                                                    true); // all channels
                            exportDataToExcel.Owner = this;
                            if (exportDataToExcel.ShowWindow())
                                attachments.Add(Filepath_csv);
                            else
                                error = true;
                        }
                    });

                    // After a failed CSV export the task ends here, so nothing is copied to the
                    // reports folder and ShowProgress does not run, leaving the buttons it would
                    // enable unchanged.
                    if (error)
                        return;
                }

                // Copying uses the captured flags rather than attachments, and checks again that
                // each file exists.
                CopyReportFiles(addDocFile, addPDFFile, addJobData);

                ShowProgress(mode);
            });
            // Runs only when the task throws: on the UI thread it hides the progress panel and
            // shows the innermost exception's message.
            task.ContinueWith(t => Dispatcher.Invoke(() =>
            {
                spProgress.Visibility = Visibility.Collapsed;
                System.Windows.MessageBox.Show(t.Exception.GetBaseException().Message, dictionary.Translate("Error"));
            }), TaskContinuationOptions.OnlyOnFaulted);
            // Start returns at once; the click handler does not wait for the files to be built.
            task.Start();
        }

        /// <summary>
        /// Plays a fixed animation of 100 steps with 10 ms sleeps (about one second), then hides
        /// the bar. Each step goes through Dispatcher.Invoke, so the caller's thread is the one
        /// that waits.
        /// </summary>
        private void ShowProgress(Mode mode)
        {
            // Dispatch
            Dispatcher.Invoke(() =>
            {
                // Show progress bar
                pbProgress.Minimum = 0;
                pbProgress.Maximum = 100;
                pbProgress.Value = 0;
                // Show progress bar
                spProgress.Visibility = Visibility.Visible;
                if (mode == Mode.save)
                    lblProgress.Content = dictionary.Translate("SavingFiles");
                else if (mode == Mode.saveOnDisc)
                    lblProgress.Content = dictionary.Translate("SavingFiles");
                else
                    lblProgress.Content = dictionary.Translate("SendingEmail");
            });

            /* some times are needed to display progress bar !!! */
            for (int i = 0; i < 100; i++)
            {
                Dispatcher.Invoke(() =>
                {
                    /* Increase menter */
                    pbProgress.Value++;
                });

                // Thread
                Thread.Sleep(10);
            }

            // Dispatch
            Dispatcher.Invoke(() =>
            {
                // Hide progress bar
                spProgress.Visibility = Visibility.Collapsed;
                if (mode == Mode.save)
                {
                    btnSave.IsEnabled = true;
                    btnSendEmail.IsEnabled = true;
                }
            });
        }

        /// <summary>
        /// Rebuilds a folder under the main reports folder named after the .doc file's parent
        /// folder; for example, a report in ...\Job1\report.doc gives ...\Job1 there. The folder is
        /// deleted with its contents first, so files from an earlier run don't remain, and then the
        /// requested files that exist are copied in. An I/O error shows a message box and stops the
        /// remaining copies.
        /// </summary>
        private void CopyReportFiles(bool copyDocFile, bool copyPdfFile, bool copyCsvFile)
        {
            DirectoryInfo info = new DirectoryInfo(Directory.GetParent(Filepath_doc).Name);
            String name = info.Name;

            // Save report file
            String directory = Path.Combine(mainData.mainDirectoryPath, Constants.JOBREPORT_MAINFOLDER, Constants.JOBREPORT_REPORTSFOLDER, name);
            try
            {
                // Remove directory
                if (Directory.Exists(directory))
                {
                    Directory.Delete(directory, true);
                }

                // Does directory exists
                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                // Doc file
                if (File.Exists(Filepath_doc) & copyDocFile)
                {
                    File.Copy(Filepath_doc, Path.Combine(directory, Path.GetFileName(Filepath_doc)), true);
                }

                // PDF file
                if (copyPdfFile && File.Exists(Filepath_pdf))
                {
                    File.Copy(Filepath_pdf, Path.Combine(directory, Path.GetFileName(Filepath_pdf)), true);
                }

                // Job data
                if (copyCsvFile && File.Exists(Filepath_csv))
                {
                    File.Copy(Filepath_csv, Path.Combine(directory, Path.GetFileName(Filepath_csv)), true);
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
                
        /// <summary>
        /// Builds the files and copies them to the reports folder without asking for a destination.
        /// Its Mode.save makes ShowProgress enable btnSave and btnSendEmail afterwards.
        /// </summary>
        private void btnSaveLocal_Click(object sender, RoutedEventArgs e)
        {
            PrepareFiles(Mode.save);
        }

        /// <summary>
        /// Asks for a destination, creates a FolderName subfolder in it, copies the files gathered
        /// by the last PrepareFiles run and then plays the progress animation; all of this runs on
        /// the UI thread.
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            string folder = "";

            // Invoke
            this.Dispatcher.Invoke(() =>
            {
                // Path to default device (USB or local)
                DriveInfo[] allDrives = DriveInfo.GetDrives();
                String localPath = "";
                // The first ready removable drive becomes the fallback start folder; if there is
                // none, localPath stays empty.
                foreach (DriveInfo d in allDrives)
                {
                    if (d.IsReady == true && d.DriveType == DriveType.Removable)
                    {
                        localPath = d.RootDirectory.FullName;
                        break;
                    }
                }

                FolderBrowserDialog folderDlg = new FolderBrowserDialog();
                // The last chosen path is reused while it still exists; otherwise the stored path
                // is replaced by the fallback drive.
                if (Directory.Exists(jobReportSettings.defaultReportPath))
                {
                    folderDlg.SelectedPath = jobReportSettings.defaultReportPath;
                }
                else
                {
                    jobReportSettings.defaultReportPath = localPath;
                    folderDlg.SelectedPath = localPath;
                }
                folderDlg.ShowNewFolderButton = true;
                DialogResult result = folderDlg.ShowDialog();
                if (result == System.Windows.Forms.DialogResult.OK)
                {
                    folder = Path.Combine(folderDlg.SelectedPath, FolderName);

                    // Create directory if doesn't exist
                    if (!Directory.Exists(folder))
                    {
                        Directory.CreateDirectory(folder);
                    }

                    // Store last selected folder
                    jobReportSettings.defaultReportPath = folderDlg.SelectedPath;
                    // The chosen parent path is stored, not the subfolder, and it is saved before
                    // copying begins.
                    SaveSettings();

                    // Copy report files
                    if (Directory.Exists(folder))
                    {
                        foreach (var attachment in attachments)
                        {
                            if (File.Exists(attachment))
                            {
                                try
                                {
                                    // Existing files are overwritten. The first copy error shows a
                                    // message and stops the remaining copies, but the progress
                                    // animation still runs.
                                    File.Copy(attachment, Path.Combine(folder, Path.GetFileName(attachment)), true);
                                }
                                catch (Exception ex)
                                {
                                    System.Windows.MessageBox.Show(ex.Message, dictionary.Translate("Error"));
                                    break;
                                }

                                // Dispatch
                                Dispatcher.Invoke(() =>
                                {
                                    /* Increase menter */
                                    pbProgress.Value++;
                                });

                                // Thread
                                Thread.Sleep(100);
                            }
                        }
                    }

                    ShowProgress(Mode.saveOnDisc);
                }
            });
        }

        private void btnSendEmail_Click(object sender, RoutedEventArgs e)
        {
            this.Dispatcher.Invoke(() =>
            {
                SendEmail();
            });
        }

        /// <summary>
        /// Picks attachments from the current checkbox states rather than from attachments, so it
        /// doesn't depend on a PrepareFiles run; the PDF needs a job, as in PrepareFiles. The
        /// subject is "DMS " plus the translated JobReport, ". " and the job name, or FolderName
        /// when there is no job. Returns the dialog's result.
        /// </summary>
        private bool SendEmail()
        {
            List<string> attachfiles = new List<string>();
            if (cbJobReport_doc.IsChecked.GetValueOrDefault())
            {
                attachfiles.Add(Filepath_doc);
            }
            if (cbJobReport_pdf.IsChecked.GetValueOrDefault() && job != null)
            {
                attachfiles.Add(Filepath_pdf);
            }
            if (cbJobData.IsChecked.GetValueOrDefault())
            {
                attachfiles.Add(Filepath_csv);
            }

            SendEmail dlg = new SendEmail(this.dictionary, this.mainData, this.quickJobReport);
            dlg.Owner = this;

            // Default Email subject
            var subject = "DMS " + dictionary.Translate("JobReport") + ". " + (job != null ? job.name : FolderName);

            return dlg.ShowWindow(customer, subject, attachfiles);
        }
    }
}
