/*
 * A modal dialog that lists the system's network adapters from dmslib.NetworkAdapters.GetList and
 * returns the chosen adapter's Name to the caller. ShowWindow blocks in ShowDialog until the
 * window closes, then returns adapterName. adapterName stays empty unless OK was clicked with a
 * row selected. List rows and the interfaces list are filled in the same order, so a row's index
 * also indexes its adapter.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using dmslib;

namespace DMS
{
    public partial class ChooseNetInterface : Window
    {
        List<dmslib.NetworkAdapters.Parameters> interfaces = new List<dmslib.NetworkAdapters.Parameters>(); //available net interfaces in system
        private string adapterName = "";

        public ChooseNetInterface()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns "" if the dialog was closed through Cancel or the title bar.
        /// </summary>
        public string ShowWindow(System.Windows.Window owner)
        {
            Owner = owner;
            ShowDialog();
            return adapterName;
        }

        private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            //fill available interfaces list
            RefreshInterfaceList();
        }

        private void lvInterfaceList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // This only ever enables OK; only a refresh disables it again.
            if (lvInterfaceList.SelectedIndex != (-1)) btnOK.IsEnabled = true;
        }

        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            //refresh list
            RefreshInterfaceList();
            // The selection is dropped because the old index could now point at a different
            // adapter in the new list.
            lvInterfaceList.SelectedIndex = -1;
            btnOK.IsEnabled = false;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            if (lvInterfaceList.SelectedIndex == (-1)) return;
            // This works only because row i was built from interfaces[i] in RefreshInterfaceList.
            adapterName = interfaces[lvInterfaceList.SelectedIndex].Name;
            Close();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {

        }

        private void RefreshInterfaceList()
        {
            interfaces.Clear();
            lvInterfaceList.Items.Clear();
            interfaces = dmslib.NetworkAdapters.GetList();

            List<ListViewType> itmList = new List<ListViewType>();
            foreach (dmslib.NetworkAdapters.Parameters par in interfaces)
            {
                // Each row is added right after its adapter is read, which keeps the row order and
                // the adapter order the same.
                itmList.Add(new ListViewType() { Name = par.Name, Description = par.Description, IP = par.Ip.ToString() });
                lvInterfaceList.Items.Add(itmList[itmList.Count-1]);
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
