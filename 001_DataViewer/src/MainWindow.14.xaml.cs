using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Threading;
using System.Windows.Interop;
using Arction.Wpf.Charting;
using Arction.Wpf.Charting.SeriesXY;
using Arction.Wpf.Charting.Axes;
using Arction.Wpf.Charting.Titles;
using Arction.Wpf.Charting.Fittings;
using Arction.Wpf.Charting.LegendBoxes;
using Arction.Wpf.Charting.Views.ViewXY;
using Arction.Wpf.Charting.Views.ViewLinear;
using Arction.Wpf.Charting.LineStyles;
using Arction.Wpf.Charting.Tools;
using Arction.WPF.Charting.Views;
using Microsoft.Win32;
using dmslib;
using Arction.Wpf.CustomGUI;
namespace DataViewer
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public enum HorizontalLineType
        {
            Alarm,Limit,Unknown
        }

        public enum RescalingMode { None, OnlyX, OnlyY, XAndSelectedY, All, InFunction };
    }
}
