/*
 * Reads a text data file on a background thread, turns each line from the start index onward into
 * a timestamped data row, and inserts those rows into the database in batches of 100 while it
 * updates the progress bar and status label on the UI thread. The constructor only stores its
 * arguments. Window_Loaded starts FillData, which calls ConvertDataToDatabaseString once for each
 * line. Time conversion keeps state from one line to the next in lastDateTime and
 * lastDateTimeDefined, so lines must be converted in file order. The abort button sets a flag that
 * FillData checks before it reads each line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.IO;
using System.Data.SqlClient;

namespace Imex
{
    /// <summary>
    /// Interaction logic for ImportWindow.xaml
    /// </summary>

    public partial class ImportWindow : Window
    {
        string connectionString = "";
        string databaseName = "";
        string identifier = "";
        string dataTableName = "";
        string unitListDirectory = "";
        string jobName = "";
        string roleInSystem = "";
        string filepath = "";
        int startIndex = 0;
        dmslib.UnitListType unit;
        List<dmslib.ChannelListType> channelList;
        dct.LngDictionary dictionary;
        string datetimeFormat = "";
        string splitchar1 = "";
        string splitchar2 = "";
        string splitchar3 = "";
        string splitchar4 = "";
        /// <summary>
        /// Supplies the date, or the base instant, for times whose format does not carry a full
        /// date.
        /// </summary>
        DateTime startJobDateTime;
        /// <summary>
        /// Holds the previous converted time, used only for formats that are not full, so that
        /// times never go backwards.
        /// </summary>
        bool lastDateTimeDefined = false;
        DateTime lastDateTime;
        dmslib.MainData mainData = null;
        List<dmslib.JobProperties.PropertyType> propertiesToSave = null;
        /// <summary>
        /// Volatile because the UI thread writes it and the import thread reads it.
        /// </summary>
        volatile bool abortRequested = false;

        public ImportWindow(
            string filepath,
            int startIndex,
            string identifier,
            string dataTableName,
            string connectionString,
            dmslib.MainData mainData,
            dmslib.UnitListType unit,
            List<dmslib.ChannelListType> channelList,
            string unitListDirectory,
            string jobName,
            DateTime startJobDateTime,
            string roleInSystem,
            dct.LngDictionary dictionary,
            string datetimeFormat,
            string splitchar1,
            string splitchar2,
            string splitchar3,
            string splitchar4,
            List<dmslib.JobProperties.PropertyType> propertiesToSave)
        {
            this.mainData = mainData;
            this.filepath = filepath;
            this.startIndex = startIndex;

            this.identifier = identifier;
            this.dataTableName = dataTableName;
            this.connectionString = connectionString;
            // The database name is read from mainData, so mainData must not be null when the
            // window is built.
            this.databaseName = mainData.SQLDatabaseName;
            this.unit = unit;
            this.channelList = channelList;
            this.unitListDirectory = unitListDirectory;
            this.jobName = jobName;
            this.startJobDateTime = startJobDateTime;
            this.roleInSystem = roleInSystem;
            this.dictionary = dictionary;
            this.datetimeFormat = datetimeFormat;
            this.splitchar1 = splitchar1;
            this.splitchar2 = splitchar2;
            this.splitchar3 = splitchar3;
            this.splitchar4 = splitchar4;
            this.propertiesToSave = propertiesToSave;

            InitializeComponent();
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The import runs off the UI thread so the window stays responsive, and as a
            // background thread it does not keep the process alive.
            System.Threading.Thread thr = new System.Threading.Thread(FillData);
            thr.IsBackground = true;
            thr.Start();
        }
        private void btnAbortClose_Click(object sender, RoutedEventArgs e)
        {
            // This only raises the flag, so the worker stops before its next line, and because the
            // flag is set, rows still pending in the batch are not flushed.
            abortRequested = true;
            this.Close();
        }

        /// <summary>
        /// Returns false and an empty dataLineOut when no time can be split off the line. Otherwise
        /// the time is completed from startJobDateTime and the remaining fields go to
        /// db.PrepareDataString.
        /// </summary>
        public bool ConvertDataToDatabaseString(dmslib.DB db, string dataLineIn, DateTime startJobDateTime, out DateTime datetime, out string dataLineOut)
        {
            string dataLine = "";

            if (dmslib.DateTimeFunction.ExcludeDatetime(dataLineIn, datetimeFormat, out datetime, out dataLine, true))
            {
                if (dmslib.DateTimeFunction.IsFuLLFormat(datetimeFormat) == false)
                {
                    // A format starting with sss, mmm or hhh is treated as an elapsed offset whose
                    // ticks are added to the job start; any other format keeps only the time of
                    // day, placed on the job start's date.
                    if (datetimeFormat.StartsWith("sss") || datetimeFormat.StartsWith("mmm") || datetimeFormat.StartsWith("hhh"))
                        datetime = startJobDateTime.AddTicks(datetime.Ticks);
                    else
                        datetime = new DateTime(startJobDateTime.Year, startJobDateTime.Month, startJobDateTime.Day,
                                                datetime.Hour, datetime.Minute, datetime.Second, datetime.Millisecond);
                    if (lastDateTimeDefined == true)
                    {
                        // Adds whole days until the time is not earlier than the previous line.
                        // For example, after 23:59:58 a line reading 00:00:01 becomes 00:00:01 on
                        // the next day.
                        while (datetime < lastDateTime)
                        {
                            datetime = datetime.AddDays(1);
                        }
                    }
                    lastDateTime = datetime;
                    lastDateTimeDefined = true;
                }

                // The line is split on up to four separators, and every space is removed from each
                // field before the row string is built.
                string[] elements = MainWindow.SplitLine(dataLine, splitchar1, splitchar2, splitchar3, splitchar4);
                for (int i = 0; i < elements.Length; i++)
                    elements[i] = elements[i].Replace(" ", ""); //zrusi vsechny mezery
                dataLineOut = db.PrepareDataString(datetime, elements);
                return true;
            }
            dataLineOut = "";
            return false;
        }

        void FillData()
        {
            bool everythingIsOk = true;

            System.IO.FileInfo fi = new FileInfo(filepath);

            long length = fi.Length;
            long node = 0;

            double progress = 0;

            double count = 0;

            bool saveJobRecord = false;

            // FillData runs off the UI thread, so every control change goes through
            // Dispatcher.Invoke. This first status text is not passed through the dictionary.
            spProgress.Dispatcher.Invoke(new Action(() =>
            {
                pbProgressBar.Minimum = 0;
                pbProgressBar.Maximum = 100;
                pbProgressBar.Value = 0;

                lblStatus.Content = String.Format("{0}: {1:%}. {2}!", "Importing", 0, "InProgress");
            }));

            dmslib.DB db = new dmslib.DB(connectionString, mainData);

            string msg = "";
            // All tables must exist before any row is inserted. On failure, msg carries the reason
            // that is later shown in the error box.
            if (db.CreateAllTablesImport(identifier, unit, channelList, unitListDirectory, jobName, roleInSystem, dictionary, ref msg))
            {
                string channelNames = dmslib.DB.PrepareChannelNamesString(channelList);

                DateTime datetime = DateTime.Now;
                DateTime datetimeOld = new DateTime();

                int channelCount = channelList.Count;


                using (StreamReader sr = new StreamReader(this.filepath, System.Text.Encoding.GetEncoding("iso-8859-1")))
                {
                    string dataLineIn;
                    int i = 0;

                    List<string> queries = new List<string>();

                    while ((dataLineIn = sr.ReadLine()) != null)
                    {
                        if (abortRequested)
                        {
                            everythingIsOk = false;
                            break;
                        }

                        if (i < startIndex) i++;
                        if (i >= startIndex)
                        {
                            string dataLineOut = "";
                            if (ConvertDataToDatabaseString(db, dataLineIn, startJobDateTime, out datetime, out dataLineOut))
                            {
                                // A line whose time equals the previous converted time is logged
                                // and dropped. The default DateTime marks that no line has been
                                // converted yet.
                                if ((datetimeOld == default(DateTime)) || (datetime != datetimeOld))
                                {
                                    // The job list entry is written once, with the first accepted
                                    // time, before any rows, and written again at the end with the
                                    // accumulated count.
                                    if (saveJobRecord == false)
                                    {
                                        db.UpdateJobListTable(identifier, datetime);
                                        saveJobRecord = true;
                                    }

                                    queries.Add(db.PrepareSQLInsertQuery(dataTableName, channelNames, dataLineOut));

                                    int addedLinesCount = 0;
                                    // Once 100 queries are pending, a batch of 100 is executed,
                                    // and only the number that ExecuteQueries reports is removed,
                                    // so unexecuted queries stay queued.
                                    if (queries.Count >= 100)
                                    {
                                        addedLinesCount = db.ExecuteQueries(queries, 0, 100);
                                        queries.RemoveRange(0, addedLinesCount);
                                    }
                                    // StreamReader reads ahead in buffers, so the stream position,
                                    // and with it the progress, can run ahead of the line just
                                    // handled.
                                    node = sr.BaseStream.Position;

                                    progress = ((double)node / (double)length);

                                    spProgress.Dispatcher.Invoke(new Action(() =>
                                    {
                                        pbProgressBar.Value = progress * 100;

                                        lblStatus.Content = String.Format("{0}: {1:0%}. {2}!", dictionary.Translate("Importing"), progress, dictionary.Translate("InProgress"));
                                    }));

                                    // Each accepted line adds channelCount × 4 / 1000. For
                                    // example, 10 channels add 0.04 per line.
                                    count = count + ((double)channelCount * 4.0 / 1000);  //4 bytes on value
                                }
                                else
                                {
                                    dmslib.MyLog.Write(mainData, "Skipped line with the same time: " + datetime.ToString());
                                }
                                datetimeOld = datetime;
                            }
                            else
                            {
                                // The first line that cannot be converted stops the whole import
                                // as a failure, while batches already executed stay in the
                                // database.
                                everythingIsOk = false;
                                break;
                            }
                        }
                    }

                    // Flushes the fewer than 100 queries left over. If fewer than all of them
                    // execute, the import counts as failed.
                    if (queries.Count > 0 && !abortRequested)
                    {
                        if (db.ExecuteQueries(queries, 0, queries.Count) < queries.Count)
                            everythingIsOk = false;
                    }
                }


                // The closing job list update with count happens only on success.
                if (everythingIsOk)
                    db.UpdateJobListTable(identifier, datetime, count);

                // Job properties are written whenever table creation succeeded, even if the import
                // itself failed or was aborted.
                if (propertiesToSave != null)
                {
                    if (propertiesToSave.Count > 0)
                    {
                        dmslib.JobProperties p = new dmslib.JobProperties(identifier, mainData, mainData.myIp);
                        if (p.WriteJobProperties(propertiesToSave) == false)
                            everythingIsOk = false;
                    }
                }
            }
            else
            {
                everythingIsOk = false;
            }


            // Success disables abort and enables Close. Failure without abort shows msg and the
            // log file path. After an abort nothing is shown, since the window is already closing.
            if (everythingIsOk)
            {
                spProgress.Dispatcher.Invoke(new Action(() =>
                {
                    pbProgressBar.Value = 100;

                    lblStatus.Content = String.Format("{0}: {1:0%}. {2}!", dictionary.Translate("Importing"), 1, dictionary.Translate("Done"));

                    btnAbortClose.IsEnabled = false;
                    btnClose.IsEnabled = true;
                }));
            }
            else if (!abortRequested)
            {
                spProgress.Dispatcher.Invoke(new Action(() =>
                {
                    lblStatus.Content = String.Format("{0}: {1:0%}. {2}!", dictionary.Translate("Importing"), progress, dictionary.Translate("Failed"));
                    string message = msg + Environment.NewLine + dictionary.Translate("CheckLogFile") + ": " + dmslib.MyLog.Filename(mainData);

                    MessageBox.Show(message, dictionary.Translate("Error"));
                }));
            }
        }

    }
}
