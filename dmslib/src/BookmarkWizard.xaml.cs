/*
 * Builds a bookmark name from a chosen function, two unit lists and two channel text boxes, shows
 * it as it grows, and hands it back or copies it. The constructor puts the fixed names first and
 * the SQL aggregate names after them in the function list, and fills both unit lists from the
 * units file. Changed rebuilds the name from the current inputs. It turns the unit, channel and
 * WHERE inputs on or off, and enables OK and Copy only for a name that SpecialBookmarks accepts
 * and that holds no space.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows;
using dct;

namespace dmslib
{
    /// <summary>
    /// Builds a special bookmark name (see SpecialBookmarks): a fixed name, or FUNCTION_Unit_Channel[_WHERE_Unit_Channel]
    /// with units from UnitList.txt. Copy puts it on the clipboard for the Word template.
    /// </summary>
    public partial class BookmarkWizard : Window
    {
        /// <summary>
        /// Whether the chosen function is in this list decides whether units and channels take
        /// part. These names also begin the built name, so MAX gives
        /// MAX_&lt;unit&gt;_&lt;channel&gt;.
        /// </summary>
        static readonly string[] SQL_FUNCTIONS = { "MIN", "MAX", "AVG", "FIRST", "LAST" };
        SpecialBookmarks specialBookmarks;

        public BookmarkWizard(MainData mainData, LngDictionary dictionary)
        {
            InitializeComponent();
            // Kept so that Changed can check each name it builds.
            specialBookmarks = new SpecialBookmarks(dictionary);
            foreach (string f in new[] { SpecialBookmarks.JOB_NAME, SpecialBookmarks.JOB_START, SpecialBookmarks.JOB_END, SpecialBookmarks.CUSTOMER_NAME,
                SpecialBookmarks.CUSTOMER_ADDRESS, SpecialBookmarks.CUSTOMER_CONTACTS }) cbFunction.Items.Add(f);
            foreach (string f in SQL_FUNCTIONS) cbFunction.Items.Add(f);
            var units = new List<UnitListType>();
            // ReadFromFile fills the units list in place. A list that stays empty leaves both unit
            // boxes without choices.
            new UnitList().ReadFromFile(Path.Combine(mainData.mainDirectoryPath, mainData.unitsFolder, "UnitList.txt"), units, dictionary);
            // Each unit's id, not its display name, goes into both lists, so the built name
            // carries the id.
            foreach (UnitListType u in units) { cbUnit1.Items.Add(u.id); cbUnit2.Items.Add(u.id); }
            Title = dictionary.Translate("BookmarkWizard");
            btnCopy.Content = dictionary.Translate("Copy");
            btnCancel.Content = dictionary.Translate("Cancel");
            // Preselects the first entry, which is the first fixed name.
            cbFunction.SelectedIndex = 0;
        }

        // argument: the bookmark name; "" when cancelled
        public void ShowWindow(out string argument)
        {
            // Any close other than OK (DialogResult true) yields "", so callers test for an empty
            // string.
            argument = ShowDialog() == true ? tbResult.Text : "";
        }

        private void Changed(object sender, RoutedEventArgs e)
        {
            // Returns while tbResult is still null, as when a handler fires before all the
            // controls exist.
            if (tbResult == null) return;
            string f = cbFunction.SelectedItem as string ?? "";
            bool sql = System.Array.IndexOf(SQL_FUNCTIONS, f) != -1;
            cbUnit1.IsEnabled = tbChannel1.IsEnabled = cbWhere.IsEnabled = sql;
            // The second unit and channel only serve the WHERE part, so they need both an SQL
            // function and the WHERE box ticked.
            cbUnit2.IsEnabled = tbChannel2.IsEnabled = sql && cbWhere.IsChecked == true;
            // For example, AVG with unit U1 and channel P gives AVG_U1_P. With WHERE ticked, unit
            // U2 and channel Q it becomes AVG_U1_P_ + SpecialBookmarks.WHERE + _U2_Q.
            string name = sql ? f + "_" + cbUnit1.Text.Trim() + "_" + tbChannel1.Text.Trim() : f;
            if (sql && cbWhere.IsChecked == true) name += "_" + SpecialBookmarks.WHERE + "_" + cbUnit2.Text.Trim() + "_" + tbChannel2.Text.Trim();
            tbResult.Text = name;
            // An empty channel still yields a name such as MAX_U1_, and that name is judged by
            // CheckIfIsSpecialBookmark like any other.
            btnOK.IsEnabled = btnCopy.IsEnabled = specialBookmarks.CheckIfIsSpecialBookmark(name) && !name.Contains(" ");
        }

        private void btnCopy_Click(object sender, RoutedEventArgs e)
        {
            // Copies whatever tbResult holds. Changed enables this button only for a valid name.
            Clipboard.SetText(tbResult.Text);
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the modal window and makes ShowDialog return true, which
            // ShowWindow turns into the name.
            DialogResult = true;
        }
    }
}
