/*
 * Lists every channel of one job, with its name in the current language, in an editable grid.
 * After an OK close it writes edited names back into each channel's translation list. The
 * constructor reads the job's units and channels from its server. Each Row keeps the name as first
 * shown, so ShowWindow updates only rows whose name changed and is not blank. For each such row it
 * replaces that language's entry in the semicolon-separated Translations text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using dct;

namespace dmslib
{
    /// <summary>
    /// Renames the job's channels for the current language (entry "language=name" of the channel's
    /// translations, see LngDictionary.ExcludeTranslation) in the JobChannels table.
    /// </summary>
    public partial class ChangeChannelName : Window
    {
        /// <summary>
        /// Unit, Channel and Name are properties, so the grid can bind them.
        /// </summary>
        public class Row
        {
            public string Unit { get; set; }
            public string Channel { get; set; }
            public string Name { get; set; }
            /// <summary>
            /// These are fields, which WPF binding does not reach. They carry what the update in
            /// ShowWindow needs.
            /// </summary>
            internal string connection, translations, oldName;
        }

        MainData mainData;
        string connectionString, identifier;
        List<Row> rows = new List<Row>();

        public ChangeChannelName(MainData mainData, List<DatabaseType> dbList, int dbIndex, int jobIndex, LngDictionary dictionary)
        {
            InitializeComponent();
            this.mainData = mainData;
            identifier = dbList[dbIndex].jobList[jobIndex].identifier;
            connectionString = DB.GetConnectionString(dbList[dbIndex].ip, mainData);
            DB db = new DB(connectionString, mainData);
            // A failed read returns null and counts as no units or channels, so the grid is
            // shorter rather than the window failing. Channels are read with translate false, so
            // the translation is picked here, once, from the raw user name.
            foreach (UnitType unit in db.ReadUnitList(identifier, dictionary) ?? new List<UnitType>())
                foreach (ChannelType ch in db.ReadChannelList(identifier, unit.connection, dictionary, false) ?? new List<ChannelType>())
                {
                    string name = dictionary.ExcludeTranslation(ch.channelTranslations, ch.nameUser);
                    // Channel keeps the stored channel name, which later serves as the WHERE key.
                    // oldName records the shown name so that edits can be detected.
                    rows.Add(new Row { Unit = unit.nameUser ?? unit.connection, Channel = ch.name, Name = name, oldName = name, connection = unit.connection, translations = ch.channelTranslations });
                }
            dgChannels.ItemsSource = rows;
            Title = dictionary.Translate("ChangeChannelName");
            btnCancel.Content = dictionary.Translate("Cancel");
        }

        // changed: some name was written
        public void ShowWindow(ref bool changed)
        {
            if (ShowDialog() != true) return;
            foreach (Row r in rows.Where(x => x.Name != x.oldName && !string.IsNullOrWhiteSpace(x.Name)))
            {
                // With language de and Translations "en=Pressure;de=Druck", editing the name to
                // Druck2 drops de=Druck and appends de=Druck2. The result is
                // "en=Pressure;de=Druck2".
                string prefix = mainData.language + "=";
                var entries = (r.translations ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Where(x => !x.StartsWith(prefix)).ToList();
                // A ';' in the name would split it into a false entry, so it becomes ','.
                entries.Add(prefix + r.Name.Replace(";", ","));
                try
                {
                    DB.Execute(connectionString, "UPDATE " + DB.T(mainData.SQLDatabaseName, "JobChannels") + " SET Translations = @tr WHERE Identifier = @id AND UnitConnection = @u AND Name = @n",
                        "@tr", string.Join(";", entries), "@id", identifier, "@u", r.connection, "@n", r.Channel);
                    // Set only after a successful update. A failing row is logged, and the
                    // remaining rows are still written.
                    changed = true;
                }
                catch (Exception ex) { MyLog.Write(mainData, "ChangeChannelName: " + ex.Message); }
            }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Commits a cell that is still being edited, so the last typed name reaches its Row
            // before the dialog closes.
            dgChannels.CommitEdit(DataGridEditingUnit.Row, true);
            DialogResult = true;
        }
    }
}
