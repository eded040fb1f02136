/*
 * Dialog to add, copy or edit a data-source unit and its channel grid. The constructor fills the
 * fields from the given unit and loads its channel list file when one exists.
 * ShowAddOrEditUnitWindow then runs the dialog and, on OK, copies the fields into the edited unit
 * or a new one. btnOK_Click validates first: ID and file name are required, the file name must be
 * valid, and neither may clash with another unit.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using dct;

namespace dmslib
{
    /// <summary>
    /// Edits a data-source unit (its UnitList.txt entry) and its channel list. The caller writes both files.
    /// A new unit (also a copy of an existing one) needs an ID and a channel-list file name no other unit has.
    /// </summary>
    public partial class AddOrEditUnit : Window
    {
        UnitListType unit;
        List<UnitListType> units;
        LngDictionary dictionary;
        List<ChannelListType> channels;
        /// <summary>
        /// Set only by ShowAddOrEditUnitWindow and read by btnOK_Click, so the dialog must be
        /// opened through that method.
        /// </summary>
        bool isNew;

        public AddOrEditUnit(MainData mainData, UnitListType unit, List<UnitListType> units, LngDictionary dictionary, string connectionString)
        {
            InitializeComponent();
            this.unit = unit;
            this.units = units;
            this.dictionary = dictionary;
            if (unit != null)
            {
                tbId.Text = unit.id; tbName.Text = unit.name; tbNameUser.Text = unit.nameUser; tbManufacturer.Text = unit.manufacturer;
                tbConnectionType.Text = unit.connectionType; tbChannelList.Text = unit.channelListFilename; tbEthIP.Text = unit.ethIP;
            }
            // No unit or no file name gives a null path; a path to no file also gives an empty
            // channel list.
            string path = unit == null || string.IsNullOrEmpty(unit.channelListFilename) ? null : Path.Combine(mainData.mainDirectoryPath, mainData.unitsFolder, unit.channelListFilename);
            channels = path != null && File.Exists(path) ? new UnitList().ReadChannelList(path) : new List<ChannelListType>();
            // The grid edits this list in place; ShowAddOrEditUnitWindow filters it afterwards.
            dgChannels.ItemsSource = channels;
            Title = dictionary.Translate("Unit");
            btnCancel.Content = dictionary.Translate("Cancel");
        }

        // isNew: add (or copy) rather than edit
        public bool ShowAddOrEditUnitWindow(out UnitListType unit, out List<ChannelListType> channels, bool isNew)
        {
            this.isNew = isNew;
            unit = null;
            channels = null;
            if (ShowDialog() != true) return false;
            // Edit mode writes into the caller's unit object; add and copy always build a new one.
            unit = isNew ? new UnitListType() : this.unit;
            unit.id = tbId.Text.Trim();
            unit.name = tbName.Text;
            unit.nameUser = tbNameUser.Text;
            unit.manufacturer = tbManufacturer.Text;
            unit.connectionType = tbConnectionType.Text;
            unit.channelListFilename = tbChannelList.Text.Trim();
            unit.ethIP = tbEthIP.Text;
            // Rows left with a blank name, such as an untouched new grid row, are dropped.
            channels = this.channels.Where(c => !string.IsNullOrWhiteSpace(c.name)).ToList();
            return true;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Commits a row still being edited so its value is in the list before OK is accepted.
            dgChannels.CommitEdit(DataGridEditingUnit.Row, true);
            string id = tbId.Text.Trim(), file = tbChannelList.Text.Trim();
            // In edit mode the unit itself is compared by reference and excluded, so keeping its
            // own ID or file name is not a clash.
            var others = units.Where(u => isNew || u != unit);
            if (id == "" || file == "" || file.IndexOfAny(Path.GetInvalidFileNameChars()) != -1)
                MessageBox.Show(this, dictionary.Translate("cannotBeEmpty"), dictionary.Translate("Warning!"));
            else if (others.Any(u => u.id == id || u.channelListFilename == file))
                MessageBox.Show(this, dictionary.Translate("AlreadyExists"), dictionary.Translate("Warning!"));
            else
                DialogResult = true;
        }
    }
}
