/*
 * Builds the application's main WPF window: the constructor reads command-line arguments of the
 * form prefix-plus-value into fields, then creates the XAML components, publishes the window
 * through the static Instance, and starts a one-second UI timer. Argument parsing has to finish
 * before InitializeComponent and the limited-access block, because those steps read quickJobReport
 * and limitedAccess. The many public fields let other classes read and change the window's state
 * through Instance. A handler for unhandled domain exceptions logs the error and ends the process
 * when the runtime reports it as terminating.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Security.Policy;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using dmslib;
using dct;
using LightningChartLib.WPF.Charting.Charts.I2D;
using LightningChartLib.WPF.Charting.Axes;
using LightningChartLib.WPF.Charting.CustomTick;
using LightningChartLib.WPF.Charting.Fonts;
using LightningChartLib.WPF.Charting.Series;
using LightningChartLib.WPF.Charting.Views.Chart2D;

namespace DataViewer
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Assigned only after InitializeComponent returns, so code run while the XAML components
        /// are being built still sees whatever value the field held before.
        /// </summary>
        public static MainWindow Instance;

        public List<DatabaseType> databaseList = new List<DatabaseType>();
        private int[] NumbersOfRecords = { 10, 20, 30, 40, 50, 100, 200, 300 };
        /// <summary>
        /// These field initializers run before the constructor body, so Application.Current and its
        /// Resources must already exist when the window is constructed.
        /// </summary>
        public LngDictionary dictionary = new LngDictionary(Application.Current.Resources);
        public MyStyles myStyles = new MyStyles(Application.Current.Resources);
        DispatcherTimer lsDataWatcher = new DispatcherTimer();
        DispatcherTimer timer1 = new DispatcherTimer();
        private List<string> serverIpList = new List<string>();
        public MyLog myLog;
        public LDData ldData;
        public static LightningChartLib.WPF.Charting.LightningChart chart;
        public CurrentAxeStateType currentAxesState;
        private List<LightningChartLib.WPF.Charting.RangeChangeInfo> rectangleRangesX;
        private List<LightningChartLib.WPF.Charting.RangeChangeInfo> rectangleRangesY;
        public Cryptor cryptor = new Cryptor();
        public string primaryServer = "";
        public string secondaryServer = "";

        private string dmsConfigFilepath = "";
        private string currentSettingsFilepath = "";

        /// <summary>
        /// Defaults to Constants.DIGITALVIEW and is replaced only when the DATAVIEWEROPTION
        /// argument carries text after its prefix.
        /// </summary>
        public string _dataViewerOption = Constants.DIGITALVIEW;
        public string dataViewerOption
        {
            get { return _dataViewerOption; }
            set { _dataViewerOption = value;  }
        }


        public MainData mainData = new MainData();
        public List<ServerIpAndPortType> ServerList = new List<ServerIpAndPortType>();
        /// <summary>
        /// Both indexes start at -1, which matches no position in a zero-based list.
        /// </summary>
        public int currentDbIndex = -1;
        public int currentJobIndex = -1;
        public string previousJobName = "";
        public string jobReportDestinationPictureFile = "";
        public string jobReportDestinationSettingsFile = "";
        
        string selectedJob = "";
        bool limitedAccess = false;

        RescalingMode rescalingMode = RescalingMode.All;

        private bool chartIsChanged = false;
        private bool digitalViewIsChanged = false;
        private Thread chartGetDataThread = null;
        private Thread digitalViewGetDataThread = null;
        private Thread alarmsThread = null;

        string licensePath = "";

        public bool showModifiedData = true;
        bool zoomedFlag = false;
        bool lockContextMenuForOneClick = false;
        bool lockContextMenu = false;
        bool filterRegionIsReady = false;
        private Point mousePointWhenCmOpened;
        MouseRectangleFunctions rectangleFunction = MouseRectangleFunctions.Zooming;
        MouseRectangleFunctions defaultRectangleFunction = MouseRectangleFunctions.Zooming;

        int replaySpeed = 30;    //Default speed

        bool replayStart = false;
        bool replayEnabled = false;

        List<string> hiddenSerieList = null;
        string defaultSettingsFilepath = "";

        List<EventType> eventListWithAnnotations = new List<EventType>();

        List<EventLogger.EventType> eventList = new List<EventLogger.EventType>();
        private const float EVENTS_ANN_WIDTH_STYLE_0 = 40;
        private const float EVENTS_ANN_DISTANCE = 4;
        private const double EVENTS_ANN_START_POS = 0.01;
        private Task createTable;

        private WrapPanel wpLegendOutside = null;

        /// <summary>
        /// Acts only when e.IsTerminating is true; it saves the exception text if myLog has been
        /// created, then calls Environment.Exit(0), so the process ends with exit code 0.
        /// </summary>
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            if (e.IsTerminating)
            {
                if (myLog != null) myLog.Save("CurrentDomain_UnhandledException: " + e.ExceptionObject.ToString());
                Environment.Exit(0);
            }
        }

        private string settingsFilename = "";
        private bool quickJobReport = false;
        private List<RecordFilterType> recordPeriodsFilter= new List<RecordFilterType>();
        /// <summary>
        /// Stays at DateTime's default value unless a JOB_START or JOB_END argument parses through
        /// ParseFromSQLFormat.
        /// </summary>
        private DateTime JobStart = new DateTime();
        private DateTime JobEnd = new DateTime();
        private bool gaugeMode = false;
        private Checker.Statuses licStatus = new Checker.Statuses();
        private Checker.Statuses elStatus = new Checker.Statuses();
        private Point previousMousePoint = new Point(0d, 0d);
        private DateTime previousChartRefresh = DateTime.Now;
        private bool editingEvent = false;
        private DateTime previousReadEventsTimeStamp = new DateTime();
        private Point rightClickMousePosition = new Point();
        private int cnt1 = 0;
        private int cnt2 = 0;
        /// <summary>
        /// All parsing happens before InitializeComponent, so none of it can reach controls; it
        /// only fills fields that later steps read.
        /// </summary>
        public MainWindow()
        {

            // Runs before InitializeComponent, so every chart control created from the XAML is
            // constructed after the deployment key has been set.
            LightningChartLib.WPF.Charting.LightningChart.SetDeploymentKey(
              "<LIGHTNINGCHART_DEPLOYMENT_KEY>");

            // The args array returned here normally begins with the program path, which matches
            // none of the prefixes and so falls through every branch.
            if (Environment.GetCommandLineArgs().Length != 0)
            {
                // Each argument is checked against the prefixes in this else-if order, and only
                // the first match applies; if one prefix began with another, the earlier test
                // would take every argument meant for the later one.
                foreach (string s in Environment.GetCommandLineArgs())
                {
                    if (s.StartsWith(Constants.DMSCONFIG))
                    {
                        // Text equal to the prefix alone is ignored. A prefix followed by a path
                        // is stored only when File.Exists is true, so a missing file leaves
                        // dmsConfigFilepath as an empty string.
                        if (s.Length > Constants.DMSCONFIG.Length)
                        {
                            string d = s.Remove(0, Constants.DMSCONFIG.Length);
                            if (File.Exists(d))
                            {
                                dmsConfigFilepath = d;
                            }
                        }
                    }
                    else if (s.StartsWith(Constants.PRIMARYSERVER))
                    {
                        if (s.Length > Constants.PRIMARYSERVER.Length)
                        {
                            try
                            {
                                // The local variable hides the field of the same name, so the
                                // value is saved through this.primaryServer.
                                string primaryServer = s.Remove(0, Constants.PRIMARYSERVER.Length);
                                this.primaryServer = primaryServer;
                            }
                            catch
                            {
                            }
                        }
                    }
                    else if (s.StartsWith(Constants.SECONDARYSERVER))
                    {
                        if (s.Length > Constants.SECONDARYSERVER.Length)
                        {
                            try
                            {
                                string secondaryServer = s.Remove(0, Constants.SECONDARYSERVER.Length);
                                this.secondaryServer = secondaryServer;
                            }
                            catch
                            {
                            }
                        }
                    }
                    else if (s.StartsWith(Constants.CURRENTSETTINGS))
                    {
                        if (s.Length > Constants.CURRENTSETTINGS.Length)
                        {
                            string d = s.Remove(0, Constants.CURRENTSETTINGS.Length);
                            // As with the config path, a settings path that does not exist on disk
                            // is ignored without any error.
                            if (File.Exists(d))
                            {
                                currentSettingsFilepath = d;
                            }
                        }
                    }
                    else if (s.StartsWith(Constants.DESTINATION_PICTUREFILE))
                    {
                        if (s.Length > Constants.DESTINATION_PICTUREFILE.Length)
                        {
                            // The destination paths are stored without any existence check, unlike
                            // the config and settings paths.
                            string d = s.Remove(0, Constants.DESTINATION_PICTUREFILE.Length);
                            jobReportDestinationPictureFile = d;
                        }
                    }
                    else if (s.StartsWith(Constants.DESTINATION_SETTINGSFILE))
                    {
                        if (s.Length > Constants.DESTINATION_SETTINGSFILE.Length)
                        {
                            string d = s.Remove(0, Constants.DESTINATION_SETTINGSFILE.Length);
                            jobReportDestinationSettingsFile = d;
                        }
                    }
                    else if (s.StartsWith(Constants.CONNECTEDSERVER))
                    {
                        if (s.Length > Constants.CONNECTEDSERVER.Length)
                        {
                            string server = s.Remove(0, Constants.CONNECTEDSERVER.Length);
                            // Each CONNECTEDSERVER argument is passed on to AddToserverIpList, so
                            // the argument can be given more than once.
                            AddToserverIpList(server);
                        }
                    }
                    else if (s.StartsWith(Constants.DATAVIEWEROPTION))
                    {
                        if (s.Length > Constants.DATAVIEWEROPTION.Length)
                        {
                            dataViewerOption = s.Remove(0, Constants.DATAVIEWEROPTION.Length);
                        }
                    }
                    else if (s.StartsWith(Constants.GaugeMode))
                    {
                        // The flag arguments (GaugeMode, LIMITEDACCESS, AP_QUICK_JOBREPORT) are
                        // matched only by prefix, so any text after the prefix is ignored.
                        gaugeMode = true;
                    }
                        else if (s.StartsWith(Constants.SELECTEDJOB))
                    {
                        if (s.Length > Constants.SELECTEDJOB.Length)
                        {
                            selectedJob = s.Remove(0, Constants.SELECTEDJOB.Length);
                        }
                    }
                    else if (s.StartsWith(Constants.LIMITEDACCESS))
                    {
                        limitedAccess = true;
                    }
                    else if (s.StartsWith(Constants.AP_QUICK_JOBREPORT))
                    {
                        quickJobReport = true;
                    }
                    else if (s.StartsWith(Constants.JOB_START))
                    {
                        if (s.Length > Constants.JOB_START.Length)
                        {
                            DateTime dt;
                            // If parsing fails, JobStart keeps its earlier value; when the
                            // argument is repeated, the last value that parses wins.
                            if (DateTimeFunction.ParseFromSQLFormat(s.Remove(0,Constants.JOB_START.Length), out dt)) JobStart = dt;
                            
                        }
                    }
                    else if (s.StartsWith(Constants.JOB_END))
                    {
                        if (s.Length > Constants.JOB_END.Length)
                        {
                            DateTime dt;
                            // Handled the same way as JOB_START: text that does not parse leaves
                            // JobEnd unchanged.
                            if (DateTimeFunction.ParseFromSQLFormat(s.Remove(0, Constants.JOB_END.Length), out dt)) JobEnd = dt;
                        }
                    }
                }
            }

            InitializeComponent();

           
            Instance = this;

            // In quick job report mode the cover rectangle is made visible right after the
            // components are built.
            if (quickJobReport) rctWindowCover.Visibility = Visibility.Visible;

            // Limited access turns off the toolbar context menu, the resize bar and the close
            // button, following the requirement tags on each line.
            if (limitedAccess)
            {
                cmMenu.IsEnabled = false; // PC-Sys-11-AP-01.1-095 restrict context menu on toolbar
                cmMenu.Visibility = Visibility.Collapsed;
                ucResizeBar.IsEnabled = false; // PC-Sys-11-AP-01.1-096 disable hide window function
                ucCloseButton.IsEnabled = false; // PC-Sys-11-AP-01.1-098 disable close window function
            }

            // A DispatcherTimer raises Tick on the window's dispatcher thread, so timer1_Timer can
            // touch controls directly; it first fires about one second after Start.
            timer1.Tick += new EventHandler(timer1_Timer);
            timer1.Interval = TimeSpan.FromSeconds((double)1);
            timer1.Start();
        }
    }
}
