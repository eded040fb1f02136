using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using dct;

namespace dmslib
{
    /// <summary>
    /// Edits the channel-list file name in folder path (a new file when it does not exist yet).
    /// </summary>
    public partial class AddEditChannelList : Window
    {
        string filepath;
        List<ChannelListType> channels;

        public AddEditChannelList(bool edit, string path, string name, LngDictionary dictionary, string connectionParameters, object databaseName)
        {
            InitializeComponent();
            filepath = Path.Combine(path, name);
            channels = File.Exists(filepath) ? new UnitList().ReadChannelList(filepath) : new List<ChannelListType>();
            dgChannels.ItemsSource = channels;
            Title = name;
            btnCancel.Content = dictionary.Translate("Cancel");
        }

        // True when the file was written.
        public bool ShowWindow()
        {
            return ShowDialog() == true;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            dgChannels.CommitEdit(System.Windows.Controls.DataGridEditingUnit.Row, true);
            new UnitList().WriteChannelListToFile(filepath, channels.Where(c => !string.IsNullOrWhiteSpace(c.name)).ToList());
            DialogResult = true;
        }
    }
}
