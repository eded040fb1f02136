/*
 * Shows every channel of one job as a selectable list and, when the dialog closes with OK, writes
 * each item's selection back into the shared job data; without OK nothing changes.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using dct;

namespace dmslib
{
    /// <summary>
    /// Marks the chosen channels of the job (ChannelType.isSelected).
    /// </summary>
    public partial class ReadChannels : Window
    {
        List<DatabaseType> dbList;

        public ReadChannels(List<DatabaseType> dbList, int dbIndex, int jobIndex, MainData mainData, LngDictionary dictionary)
        {
            InitializeComponent();
            this.dbList = dbList;
            Title = dictionary.Translate("SelectChannels");
            btnCancel.Content = dictionary.Translate("Cancel");
            // dbIndex and jobIndex must point at an existing job whose units and channels are
            // already loaded; each list item keeps its ChannelType in Tag so ShowWindow can write
            // back to it.
            foreach (UnitType unit in dbList[dbIndex].jobList[jobIndex].unitList)
                foreach (ChannelType ch in unit.channelList)
                    lbChannels.Items.Add(new ListBoxItem { Content = unit.nameUser + ": " + ch.nameUser + " [" + ch.unit + "]", Tag = ch, IsSelected = ch.isSelected });
        }

        public List<DatabaseType> ShowWindow(Window owner)
        {
            Owner = owner;
            if (ShowDialog() == true)
                foreach (ListBoxItem item in lbChannels.Items.Cast<ListBoxItem>())
                    ((ChannelType)item.Tag).isSelected = item.IsSelected;
            // The same list that was passed in is returned, changed in place.
            return dbList;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
