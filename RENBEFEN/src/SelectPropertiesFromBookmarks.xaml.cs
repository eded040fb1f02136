/*
 * Lets the user tick which Word bookmark names, gathered from the documents in the job report
 * templates folder, count as properties. On load, a background thread opens each Word file there
 * and reads its bookmark names. Through the dispatcher it adds a read-only checkbox for each name
 * not already shown, and ticks names found in the caller's selected list. Names that
 * SpecialBookmarks parses as a type whose function cannot be a property are left out. OK refills
 * the caller's lists from the checkboxes, and ShowWindow then returns true.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using TextBox = System.Windows.Controls.TextBox;

using dmslib;

namespace RENBEFEN
{
    /// <summary>
    /// Interaction logic for SelectPropertiesFromBookmarks.xaml
    /// </summary>
    public partial class SelectPropertiesFromBookmarks : Window
    {
        MainData mainData;
        dct.LngDictionary dictionary;
        /// <summary>
        /// This is the caller's own list instance, and OK clears and refills it in place.
        /// </summary>
        List<string> selectedProperties = null;
        List<string> unselectedProperties = new List<string>();
        Word.WordDok wordDok;
        bool done = false;
        /// <summary>
        /// Either button sets this, and the worker checks it before each file so it stops scanning
        /// once the window is closing.
        /// </summary>
        bool programClosed = false;
        public SelectPropertiesFromBookmarks(MainData mainData, dct.LngDictionary dictionary, List<string> selectedProperties)
        {
            this.mainData = mainData;
            this.dictionary = dictionary;
            this.selectedProperties = selectedProperties;
            InitializeComponent();
        }
        public bool ShowWindow(out List<string> selectedProperties, out List<string> unselectedProperties)
        {
            // The out values are the list instances themselves, handed over before the dialog
            // opens, so the caller sees what OK writes into them after ShowDialog returns.
            selectedProperties = this.selectedProperties;
            unselectedProperties = this.unselectedProperties;

            this.ShowDialog();
            return done;

        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            GetPropertiesFromTemplates();

        }

        /// <summary>
        /// Returns without showing progress when the folder is missing or holds no files, which
        /// leaves the panel empty.
        /// </summary>
        private void GetPropertiesFromTemplates()
        {
            string templatesDirectory = Path.Combine(mainData.mainDirectoryPath,
                Constants.JOBREPORT_MAINFOLDER, Constants.JOBREPORT_TEMPLATESFOLDER);
            if (!Directory.Exists(templatesDirectory)) return;

            string[] files = Directory.GetFiles(templatesDirectory);
            if (files.Length == 0) return;


            // The maximum counts every file, including ones skipped below, because the value is
            // advanced before the filters run.
            pbProgress.Maximum = files.Length;
            pbProgress.Value = 0;
            gdProgress.Visibility = Visibility.Visible;

            // Word files are read off the UI thread, so each access to a control goes through
            // Dispatcher.Invoke.
            Thread worker = new Thread(delegate ()
            {

                var sb = new SpecialBookmarks(dictionary);

                foreach (string fil in files)
                {
                    if (programClosed) return;
                    // The extension test that follows uses StartsWith, so ".docx" and ".docm"
                    // files pass as well as ".doc".
                    Dispatcher.Invoke(() => { pbProgress.Value++; });
                    // check if it is a Word file
                    if (!(Path.GetExtension(fil).StartsWith(".doc"))) continue;
                    // check if it is a temporary Word file
                    if (Path.GetFileName(fil).StartsWith("~")) continue; 
                    // skipp file if it is hidden
                    if ((File.GetAttributes(fil).HasFlag(FileAttributes.Hidden))) continue;

                    try
                    {
                        // The document is kept in a field only while its bookmark names are read;
                        // it is closed and cleared right after.
                        wordDok = new Word.WordDok();
                        string errorMassage = "";
                        if (!wordDok.OpenFile(fil, false, ref errorMassage))
                        {
                            // On a failed open, this shows the error text returned by OpenFile and
                            // asks the window to close.
                            MessageBox.Show(errorMassage, dictionary.Translate("Error"));
                            Dispatcher.Invoke(() => { Close(); });
                        }
                        else
                        {
                            List<string> bookmarks = wordDok.GetBookmarkNamesList();
                            wordDok.Close();
                            wordDok = null;

                            foreach (string bookmark in bookmarks)
                            {
                                // avoid duplicates
                                if (!bookmarks.Exists(x => x == bookmark))
                                    bookmarks.Add(bookmark);


                                // The duplicate check runs on the UI thread against the checkbox
                                // labels already in the panel, so a name found in several
                                // templates appears once. For example, a bookmark in templates A
                                // and B gets its checkbox from A, and B's copy adds nothing.
                                Dispatcher.Invoke(() =>
                                {
                                    // avoid duplicates
                                    bool exists = false;
                                    foreach (var child in wpBookmarks.Children)
                                    {
                                        if (child is CheckBox)
                                        {
                                            var chkBx = child as CheckBox;
                                            TextBox tbName = chkBx.Content as TextBox;
                                            if (tbName.Text == bookmark)
                                            {
                                                exists = true;
                                                break;
                                            }
                                        }
                                    }

                                    if (!exists)
                                    {
                                        var cb = new CheckBox();
                                        var tb = new TextBox();
                                        tb.IsReadOnly = true;
                                        tb.IsHitTestVisible = false;
                                        tb.BorderThickness = new Thickness(0);
                                        tb.Text = bookmark;
                                        cb.Content = tb;
                                        cb.Margin = new Thickness(5, 5, 10, 5);
                                        // Only names found in the templates get a checkbox, so a
                                        // selected name that no template contains is not shown.
                                        if (selectedProperties.Exists(x => x == bookmark)) cb.IsChecked = true;

                                        bool addToWrapPanel = true;
                                        SpecialBookmarks.SpecialBookmarkType specialBookmarkType = null;

                                        // Only special bookmarks whose function cannot be a
                                        // property are left out; other special names and plain
                                        // names are shown.
                                        if (sb.TryParse(bookmark, ref specialBookmarkType))
                                        {
                                            if (!specialBookmarkType.Function.CanBeProperty)
                                            {
                                                cb.IsEnabled = false;
                                                addToWrapPanel = false;
                                            }

                                        }

                                        if (addToWrapPanel)
                                            wpBookmarks.Children.Add(cb);
                                    }
                                });
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // An error on one file is shown and logged, and the loop then goes on to
                        // the next file.
                        System.Windows.MessageBox.Show(ex.Message);
                        MyLog.Write(mainData, "GetPropertiesFromTemplates. " + ex.Message);
                    }

                    Thread.Sleep(50);
                }

               

                // This is reached only when the loop finishes; the early return for a closed
                // window skips it.
                Dispatcher.Invoke(() => { gdProgress.Visibility = Visibility.Collapsed; });
                Thread.Sleep(50);
            });

            worker.Start();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Both lists are rebuilt from the checkboxes, so afterward selected holds exactly the
            // ticked names and unselected holds the rest. Any earlier selected name without a
            // checkbox is dropped.
            selectedProperties.Clear();
            unselectedProperties.Clear();

            foreach (var child in wpBookmarks.Children)
            {
                if (child is CheckBox)
                {
                    var chkBx = child as CheckBox;
                    TextBox tbName = chkBx.Content as TextBox;
                    if (chkBx.IsChecked.GetValueOrDefault())
                    {
                        selectedProperties.Add(tbName.Text);
                        
                    }
                    else
                    {
                        unselectedProperties.Add(tbName.Text);
                    }
                }
            }

            // The worker stops before its next file, and ShowWindow reports the result as
            // accepted.
            programClosed = true;
            done = true;
            Close();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            programClosed = true;
            // The caller's lists are left untouched, and ShowWindow returns false.
            done = false;
            Close();
        }
    }
}
