/*
 * Exports a list of cloud jobs one after another, then closes itself after a countdown.
 * Window_Loaded starts SendOfflineJobsTask on a worker task. For each job, that task starts an
 * export, polls its state every second, and posts progress and log lines through Dispatcher to the
 * progress bar, the counter label and the list. The Close button and window closing both cancel
 * the shared CancellationTokenSource. Closing also asks the cloud to cancel the job still held in
 * exportingJobId. Once a job has failed, the task checks internet access between jobs and gives up
 * after about five minutes offline.
 */
namespace DMS
{
    using dct;
    using dmslib;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;

    using CloudServiceClient;
    using CloudServiceClient.Enums;
    using CloudServiceClient.Messages.Responses;

    public partial class ExportOfflineJobs : Window
    {
        private MainData mainData = null;
        private LngDictionary dictionary = null;
        private List<JobResponse> jobsToExport = null;
        /// <summary>
        /// One source serves the whole window. Its token stops the polling, the delays and the
        /// countdown. A cancelled state also hides errors from the user in Window_Loaded.
        /// </summary>
        private CancellationTokenSource cts = new CancellationTokenSource();

        /// <summary>
        /// Holds the identifier of the job being exported. It is read by Window_Closing to cancel
        /// that export in the cloud.
        /// </summary>
        string exportingJobId = "";

        CloudExport cloudExport = null;

        public ExportOfflineJobs(CloudExport cloudExport, MainData mainData, List<JobResponse> jobsToExport, LngDictionary dictionary)
        {
            this.cloudExport = cloudExport;
            this.mainData = mainData;
            this.jobsToExport = jobsToExport;
            this.dictionary = dictionary;
            this.InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The work runs off the UI thread, so every UI update goes through Dispatcher. An
            // error is logged and shown unless the window was closed.
            Task.Run(async () =>
            {
                try
                {
                    await SendOfflineJobsTask(cts.Token);
                }
                catch (Exception ex)
                {
                    if (!cts.IsCancellationRequested)
                    {
                        MyLog.Write(mainData, "Exporting error: " + ex.Message);
                        ShowMessage(dictionary.Translate("error"));
                    }
                }
            });
        }

        private async Task SendOfflineJobsTask(CancellationToken token)
        {
            // Checked once up front. With no connection nothing is exported and the countdown
            // starts straight away.
            bool internetConnection = InternetConnection.IsAvaillable();
            bool notAllJobsExported = false;
            if (internetConnection == true)
            {
                bool failed = false;
                for (int job = 0; job < jobsToExport.Count; job++)
                {
                    ShortResponse response = new ShortResponse
                    {
                        ExportState = ExportStates.Exporting
                    };

                    ShowProgress(job, jobsToExport.Count, 0);
                    ShowMessage(dictionary.Translate("Exporting") + " '" + jobsToExport[job].Name + "' (" + jobsToExport[job].Identifier + ")");

                    // A job already reported Completed skips the polling loop, so no completion message
                    // is logged or shown for it.
                    exportingJobId = Convert.ToString(jobsToExport[job].Identifier);
                    response = await cloudExport.StartExportAsync(jobsToExport[job].Identifier);

                    while (response.ExportState != ExportStates.Completed)
                    {
                        if (token.IsCancellationRequested)
                            break;

                        // The delay throws when the token is cancelled, which ends the whole
                        // method. Window_Loaded then catches the exception without showing it.
                        await Task.Delay(TimeSpan.FromSeconds(1), token);

                        // StartTime and StopTime are read with .Value, so both must be set on
                        // every job in the list.
                        response = await cloudExport.GetExportState(jobsToExport[job].Identifier, jobsToExport[job].StartTime.Value, jobsToExport[job].StopTime.Value);
                        if (response.ExportState == ExportStates.Exporting)
                        {
                            ShowProgress(job, jobsToExport.Count, response.Progress);
                        }
                        else if (response.ExportState == ExportStates.Completed)
                        {
                            ShowProgress(job, jobsToExport.Count, 100);
                            MyLog.Write(mainData, "Exporting job '" + jobsToExport[job].Name + "' (" + jobsToExport[job].Identifier + ") completed");
                            ShowMessage(dictionary.Translate("Exporting") + " '" + jobsToExport[job].Name + "' (" + jobsToExport[job].Identifier + ") " + dictionary.Translate("exportCompleted"));
                        }
                        else
                        {
                            // Any state other than Exporting or Completed counts as a failure.
                            // Progress is logged as the percentage reached.
                            MyLog.Write(mainData, "Exporting job '" + jobsToExport[job].Name + "' (" + jobsToExport[job].Identifier + ") error " + response.Progress + "%");
                            ShowMessage(dictionary.Translate("Exporting") + " '" + jobsToExport[job].Name + "' (" + jobsToExport[job].Identifier + ") " + dictionary.Translate("error"));
                            failed = true; 
                            break;
                        }
                    }
                    if (!token.IsCancellationRequested)
                        exportingJobId = "";
                    // With 100 checks three seconds apart, the wait gives up after about five
                    // minutes offline. The counter only drops after a failure.
                    int noInternetCnt = 100;
                    if (failed == true)
                    {
                        notAllJobsExported = true;
                        internetConnection = InternetConnection.IsAvaillable();
                        while (internetConnection == false && noInternetCnt > 0)
                        {
                            noInternetCnt--;
                            MyLog.Write(mainData, "No internet connection!");
                            ShowMessage(dictionary.Translate("noInternetAccess"));
                            // Wait() blocks the worker thread. Cancellation makes it throw and
                            // ends the method.
                            Task.Delay(new TimeSpan(0, 0, 3), cts.Token).Wait();
                            internetConnection = InternetConnection.IsAvaillable();
                        }
                    }
                    // The counter reaches zero only when all 100 checks found no connection. That
                    // stops the remaining jobs.
                    if (noInternetCnt <= 0)
                    {
                        break;
                    }
                }
            }
            else
            {
                MyLog.Write(mainData, "No internet connection!");
                ShowMessage(dictionary.Translate("noInternetAccess"));
            }

            // The countdown runs for 10 seconds, or 60 when any job failed.
            int closeTime = 10;
            if (notAllJobsExported == true)
                closeTime = 60;
            for (int i = 0; i < closeTime; i++)
            {
                Task.Delay(new TimeSpan(0, 0, 1), cts.Token).Wait();
                // Awaiting BeginInvoke lets each label update finish before the loop moves on,
                // since the lambda captures the loop variable i.
                await Dispatcher.BeginInvoke(new Action(() =>
                {
                    // Example with closeTime 10: the label reads 9 after the first second and 0
                    // after the tenth.
                    btnClose.Content = dictionary.Translate("Close") + " (" + (closeTime - 1 - i).ToString() + ")";

                }));
            }
            await Dispatcher.BeginInvoke(new Action(() =>
            {
                this.Close();
            }));
        }

        private void ShowMessage(string text)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                lvLog.Items.Add(text);
                // Scrolls to the newest entry. The list is never empty here because an item was
                // just added.
                lvLog.ScrollIntoView(lvLog.Items[lvLog.Items.Count - 1]);
            }));
        }

        private void ShowProgress(int job, int numberOfJobs, double progress)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // job is zero-based, so the first of 3 jobs shows 1/3.
                LblJobsCounter.Content = string.Format("{0}/{1}", job+1, numberOfJobs);
                pbProgress.Value = progress;
            }));
        }

        private void CancelExporting(string jobIdentifier)
        {
            try
            {
                // Errors are logged, not thrown, so the window still closes when the cancel
                // request fails.
                cloudExport.Cancel(jobIdentifier);
            }
            catch (Exception ex)
            {
                MyLog.Write(mainData, "CancelExportToCloud error: " + ex.Message);
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // Cancelling first stops the worker's delays before Close runs. Window_Closing calls
            // Cancel again on the already cancelled source.
            cts.Cancel();
            this.Close();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            cts.Cancel();
            // This is empty after a job finished normally, so only an export cut off partway is
            // cancelled in the cloud.
            if (!string.IsNullOrWhiteSpace(exportingJobId))
                CancelExporting(exportingJobId);
        }
    }
}
