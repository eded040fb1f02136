// Stand-in for the PLC communication library (assembly PLCComm): the unit description and the window that
// resets the totals on the blender PLCs (TCP, port 2004). The device protocol is not part of the project,
// so the window only lists the units it was given; nothing is sent.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using dct;

namespace PLCComm
{
    public class PLCUnitType
    {
        public string ID { get; set; }
        public string IP { get; set; }
        public int Port { get; set; }
        public string Name { get; set; }
    }

    public class ResetTotal : Window
    {
        public ResetTotal(List<PLCUnitType> units, LngDictionary dictionary)
        {
            Title = "Reset total";
            Width = 400; Height = 300;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            var list = new ListBox();
            foreach (PLCUnitType u in units) list.Items.Add(u.Name + " (" + u.ID + ", " + u.IP + ":" + u.Port + ")");
            var close = new Button { Content = "OK", Width = 80, Margin = new Thickness(5) };
            close.Click += (s, e) => Close();
            DockPanel.SetDock(close, Dock.Bottom);
            var panel = new DockPanel();
            panel.Children.Add(close);
            panel.Children.Add(list);
            Content = panel;
        }
    }
}
