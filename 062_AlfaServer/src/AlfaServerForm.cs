/*
 * Hosts an application server inside a Windows Forms window and gives an operator menu commands to
 * start, stop, restart and schedule shutdown of it. Main optionally sets up Application Insights
 * telemetry from a JSON file beside the executable, builds a service scope, resolves this form and
 * runs it. Start goes through a login dialog and then DoStart, which creates the server, may force
 * a password change and starts a one-second timer. Each tick of that timer checks the database
 * connection and the server's restart, stop, system-task and scheduled-shutdown flags. The field
 * _server is the shared "running" marker: null means stopped.
 */
using QuanoLix;
using AlfaCore;
using AlfaCore.Design;
using PrideRen;
using PrideRen.Infrastructure;
using BellaTra;
using Microsoft.ApplicationInsights;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.ApplicationInsights.DependencyCollector;
using Microsoft.ApplicationInsights.Extensibility;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;

namespace AlfaServer
{
    public class AlfaServerForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Holds the Windows message number for a query to end the session; WndProc compares
        /// incoming messages against it.
        /// </summary>
        private static int _wmQueryendsession = 0x0011;      // Ende des Systems
        /// <summary>
        /// Static and never reset once set; OnClosing and the shutdown handlers read it to skip
        /// prompts and message boxes while the session ends.
        /// </summary>
        private static bool _systemShutdown = false;      // Ende des Systems

        /// <summary>
        /// Both stay null when no usable telemetry configuration is found, and every telemetry call
        /// site checks for that.
        /// </summary>
        private static TelemetryClient telemetryClient;
        private static TelemetryConfiguration telemetryConfiguration;

        /// <summary>
        /// Used as the window title in the constructor.
        /// </summary>
        private string _serverVersion = "Briritor Application Server";    // Version string
        private MenuStrip _mainMenu;
        private ToolStripMenuItem _menuFile;             // main menu "File"
        private ToolStripMenuItem _menuStart;            // submenu "Start"
        private ToolStripMenuItem _menuRestart;          // submenu "Restart"
        private ToolStripMenuItem _menuStop;             // submenu "Stop"
        private ToolStripMenuItem _menuExit;             // submenu "Exit"
        private ToolStripMenuItem _menuHelp;             // main menu "Help"
        private ToolStripMenuItem _menuAbout;            // submenu "About"
        private ToolStripMenuItem _menuItem3;
        private ToolStripMenuItem _menuItem6;
        private ToolStripMenuItem _menuItem7;
        private ToolStripMenuItem _menuItem8;
        private StatusStrip _statusBar;
        private ToolStripStatusLabel _statusPanel;
        private Timer _serverTimer;
        private IContainer components;
        private ToolStripMenuItem _menuShutDown;

        /// <summary>
        /// Shared between the login dialog, which fills it in, and DoStart, which passes it to the
        /// server and reads its alias name.
        /// </summary>
        private AlfaLoginInfo _loginInfo = new AlfaLoginInfo();
        private AlfaStrArray _errors = new AlfaStrArray();
        private AlfaGrid _eventGrid;
        private AlfaGrid _dbConnGrid;
        protected PictureBox SplashScreen;    // pretty splash screen
        /// <summary>
        /// Null whenever the server is not running; CmStart, DoStop, the shutdown handlers and the
        /// trace commands all test it to decide what to do.
        /// </summary>
        private AlfaCore.AlfaServer _server;
        private DBConnectionController _dbControler;
        /// <summary>
        /// Set only by the system-task branch of the timer; while true DoStop keeps _server so its
        /// pending task can still run, and DoStart skips the forced password change before
        /// resetting it.
        /// </summary>
        private bool _bSystemRestart = false;  // muss nach einem Restart kein Passwort gesetzt werden
        /// <summary>
        /// Handed to each new server instance created in DoStart.
        /// </summary>
        private IServiceProvider serviceProvider;

        private ToolStripMenuItem _miActivateTrace;
        private ToolStripMenuItem _miPerformanceTrace;
        private ToolStripMenuItem _miShowStatistic;
        private ToolStripContainer _toolStripContainer1;
        private TabControl _tabControl1;
        private TabPage _tabPageGeneral;
        private TextBox _textBox;
        private TabPage _tabPageDbConnections;
        private Panel _dbConnGridPanel;
        private ToolStrip _toolStrip2;
        private ToolStripButton _btnDbConnRefresh;
        private TabPage _tabPageEvents;
        private Panel _eventGridPanel;
        private ToolStrip _toolStrip1;
        private ToolStripButton _btnEventsRefresh;

        /// <summary>
        /// Takes the service provider from the hosting scope so it can be passed on to the server
        /// later.
        /// </summary>
        public AlfaServerForm(IServiceProvider serviceProvider)
        {

            //
            // Required for Win Form Designer support
            //
            InitializeComponent();
            // Only stored here; nothing is started until the operator picks Start.
            this.serviceProvider = serviceProvider;
            Text = _serverVersion;
            _loginInfo.Username = "";
            // Per Start Parameter von Windows kann eine User mit entsprechenden Rechten den Server
            // starten.
            _loginInfo.Username = AlfaRunTimeEnv.GetCommandLineUser();
            // Both refresh buttons stay disabled until DoStart succeeds, since their data comes
            // from a running server.
            _btnEventsRefresh.Enabled = false;
            _btnDbConnRefresh.Enabled = false;
            // The grids are built in code and docked into the designer panels rather than created
            // by InitializeComponent.
            _eventGrid = new AlfaGrid();
            _eventGrid.Dock = DockStyle.Fill;
            this._eventGridPanel.Controls.Add(_eventGrid);


            _dbConnGrid = new AlfaGrid();
            _dbConnGrid.Dock = DockStyle.Fill;
            this._dbConnGridPanel.Controls.Add(_dbConnGrid);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>        
        protected override void Dispose(bool disposing)
        {
            // Only the managed cleanup path disposes the components and the timer; the finalizer
            // path passes straight to the base class.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
                if (_serverTimer != null)
                    _serverTimer.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Intercepts the end-of-session query so the close that follows it runs without
        /// confirmation dialogs.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            if (m.Msg == _wmQueryendsession)
            {
                // Set before the base handler runs, so a close raised while processing this
                // message already sees the flag.
                _systemShutdown = true;
            }
            base.WndProc(ref m);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AlfaServerForm));
            this._mainMenu = new System.Windows.Forms.MenuStrip();
            this._menuFile = new System.Windows.Forms.ToolStripMenuItem();
            this._menuStart = new System.Windows.Forms.ToolStripMenuItem();
            this._menuRestart = new System.Windows.Forms.ToolStripMenuItem();
            this._menuStop = new System.Windows.Forms.ToolStripMenuItem();
            this._menuShutDown = new System.Windows.Forms.ToolStripMenuItem();
            this._menuItem6 = new System.Windows.Forms.ToolStripMenuItem();
            this._menuItem7 = new System.Windows.Forms.ToolStripMenuItem();
            this._menuItem8 = new System.Windows.Forms.ToolStripMenuItem();
            this._menuExit = new System.Windows.Forms.ToolStripMenuItem();
            this._menuItem3 = new System.Windows.Forms.ToolStripMenuItem();
            this._miPerformanceTrace = new System.Windows.Forms.ToolStripMenuItem();
            this._miActivateTrace = new System.Windows.Forms.ToolStripMenuItem();
            this._miShowStatistic = new System.Windows.Forms.ToolStripMenuItem();
            this._menuHelp = new System.Windows.Forms.ToolStripMenuItem();
            this._menuAbout = new System.Windows.Forms.ToolStripMenuItem();
            this._statusBar = new System.Windows.Forms.StatusStrip();
            this._statusPanel = new System.Windows.Forms.ToolStripStatusLabel();
            this._toolStripContainer1 = new System.Windows.Forms.ToolStripContainer();
            this._tabControl1 = new System.Windows.Forms.TabControl();
            this._tabPageGeneral = new System.Windows.Forms.TabPage();
            this._textBox = new System.Windows.Forms.TextBox();
            this._tabPageDbConnections = new System.Windows.Forms.TabPage();
            this._dbConnGridPanel = new System.Windows.Forms.Panel();
            this._toolStrip2 = new System.Windows.Forms.ToolStrip();
            this._btnDbConnRefresh = new System.Windows.Forms.ToolStripButton();
            this._tabPageEvents = new System.Windows.Forms.TabPage();
            this._eventGridPanel = new System.Windows.Forms.Panel();
            this._toolStrip1 = new System.Windows.Forms.ToolStrip();
            this._btnEventsRefresh = new System.Windows.Forms.ToolStripButton();
            this._mainMenu.SuspendLayout();
            this._toolStripContainer1.ContentPanel.SuspendLayout();
            this._toolStripContainer1.TopToolStripPanel.SuspendLayout();
            this._toolStripContainer1.SuspendLayout();
            this._tabControl1.SuspendLayout();
            this._tabPageGeneral.SuspendLayout();
            this._tabPageDbConnections.SuspendLayout();
            this._toolStrip2.SuspendLayout();
            this._tabPageEvents.SuspendLayout();
            this._toolStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // _mainMenu
            // 
            this._mainMenu.Dock = System.Windows.Forms.DockStyle.None;
            this._mainMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._menuFile,
            this._menuItem3,
            this._menuHelp});
            this._mainMenu.Location = new System.Drawing.Point(0, 0);
            this._mainMenu.Name = "_mainMenu";
            this._mainMenu.Size = new System.Drawing.Size(800, 24);
            this._mainMenu.TabIndex = 0;
            // 
            // _menuFile
            // 
            this._menuFile.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._menuStart,
            this._menuRestart,
            this._menuStop,
            this._menuShutDown,
            this._menuExit});
            this._menuFile.Name = "_menuFile";
            this._menuFile.Size = new System.Drawing.Size(37, 20);
            this._menuFile.Text = "File";
            // 
            // _menuStart
            // 
            this._menuStart.Name = "_menuStart";
            this._menuStart.Size = new System.Drawing.Size(132, 22);
            this._menuStart.Text = "Start...";
            this._menuStart.Click += new System.EventHandler(this.CmStart);
            // 
            // _menuRestart
            // 
            this._menuRestart.Name = "_menuRestart";
            this._menuRestart.Size = new System.Drawing.Size(132, 22);
            this._menuRestart.Text = "Restart";
            this._menuRestart.Click += new System.EventHandler(this.CmRestart);
            // 
            // _menuStop
            // 
            this._menuStop.Name = "_menuStop";
            this._menuStop.Size = new System.Drawing.Size(132, 22);
            this._menuStop.Text = "Stop";
            this._menuStop.Click += new System.EventHandler(this.CmStop);
            // 
            // _menuShutDown
            // 
            this._menuShutDown.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._menuItem6,
            this._menuItem7,
            this._menuItem8});
            this._menuShutDown.Name = "_menuShutDown";
            this._menuShutDown.Size = new System.Drawing.Size(132, 22);
            this._menuShutDown.Text = "Shut Down";
            // 
            // _menuItem6
            // 
            this._menuItem6.Name = "_menuItem6";
            this._menuItem6.Size = new System.Drawing.Size(123, 22);
            this._menuItem6.Text = "in 1 min";
            this._menuItem6.Click += new System.EventHandler(this.Shutdown1);
            // 
            // _menuItem7
            // 
            this._menuItem7.Name = "_menuItem7";
            this._menuItem7.Size = new System.Drawing.Size(123, 22);
            this._menuItem7.Text = "in 10 min";
            this._menuItem7.Click += new System.EventHandler(this.ShutDown10);
            // 
            // _menuItem8
            // 
            this._menuItem8.Name = "_menuItem8";
            this._menuItem8.Size = new System.Drawing.Size(123, 22);
            this._menuItem8.Text = "in 30 min";
            this._menuItem8.Click += new System.EventHandler(this.ShutDown30);
            // 
            // _menuExit
            // 
            this._menuExit.Name = "_menuExit";
            this._menuExit.Size = new System.Drawing.Size(132, 22);
            this._menuExit.Text = "Exit";
            this._menuExit.Click += new System.EventHandler(this.OnExit);
            // 
            // _menuItem3
            // 
            this._menuItem3.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._miPerformanceTrace});
            this._menuItem3.Name = "_menuItem3";
            this._menuItem3.Size = new System.Drawing.Size(55, 20);
            this._menuItem3.Text = "Admin";
            // 
            // _miPerformanceTrace
            // 
            this._miPerformanceTrace.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._miActivateTrace,
            this._miShowStatistic});
            this._miPerformanceTrace.Name = "_miPerformanceTrace";
            this._miPerformanceTrace.Size = new System.Drawing.Size(172, 22);
            this._miPerformanceTrace.Text = "Performance Trace";
            // 
            // _miActivateTrace
            // 
            this._miActivateTrace.Name = "_miActivateTrace";
            this._miActivateTrace.Size = new System.Drawing.Size(147, 22);
            this._miActivateTrace.Text = "Activate Trace";
            this._miActivateTrace.Click += new System.EventHandler(this.OnActivateTrace);
            // 
            // _miShowStatistic
            // 
            this._miShowStatistic.Name = "_miShowStatistic";
            this._miShowStatistic.Size = new System.Drawing.Size(147, 22);
            this._miShowStatistic.Text = "Show Statistic";
            this._miShowStatistic.Click += new System.EventHandler(this.CmShowStatistic);
            // 
            // _menuHelp
            // 
            this._menuHelp.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._menuAbout});
            this._menuHelp.Name = "_menuHelp";
            this._menuHelp.Size = new System.Drawing.Size(44, 20);
            this._menuHelp.Text = "Help";
            // 
            // _menuAbout
            // 
            this._menuAbout.Name = "_menuAbout";
            this._menuAbout.Size = new System.Drawing.Size(116, 22);
            this._menuAbout.Text = "About...";
            this._menuAbout.Click += new System.EventHandler(this.CmAbout);
            // 
            // _statusBar
            // 
            this._statusBar.Location = new System.Drawing.Point(0, 578);
            this._statusBar.Name = "_statusBar";
            this._statusBar.Size = new System.Drawing.Size(800, 22);
            this._statusBar.TabIndex = 0;
            // 
            // _statusPanel
            // 
            this._statusPanel.Name = "_statusPanel";
            this._statusPanel.Size = new System.Drawing.Size(783, 23);
            // 
            // _toolStripContainer1
            // 
            // 
            // _toolStripContainer1.ContentPanel
            // 
            this._toolStripContainer1.ContentPanel.Controls.Add(this._tabControl1);
            this._toolStripContainer1.ContentPanel.Size = new System.Drawing.Size(800, 554);
            this._toolStripContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this._toolStripContainer1.Location = new System.Drawing.Point(0, 0);
            this._toolStripContainer1.Name = "_toolStripContainer1";
            this._toolStripContainer1.Size = new System.Drawing.Size(800, 578);
            this._toolStripContainer1.TabIndex = 1;
            this._toolStripContainer1.Text = "toolStripContainer1";
            // 
            // _toolStripContainer1.TopToolStripPanel
            // 
            this._toolStripContainer1.TopToolStripPanel.Controls.Add(this._mainMenu);
            // 
            // _tabControl1
            // 
            this._tabControl1.Controls.Add(this._tabPageGeneral);
            this._tabControl1.Controls.Add(this._tabPageDbConnections);
            this._tabControl1.Controls.Add(this._tabPageEvents);
            this._tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this._tabControl1.Location = new System.Drawing.Point(0, 0);
            this._tabControl1.Name = "_tabControl1";
            this._tabControl1.SelectedIndex = 0;
            this._tabControl1.Size = new System.Drawing.Size(800, 554);
            this._tabControl1.TabIndex = 2;
            // 
            // _tabPageGeneral
            // 
            this._tabPageGeneral.Controls.Add(this._textBox);
            this._tabPageGeneral.Location = new System.Drawing.Point(4, 24);
            this._tabPageGeneral.Name = "_tabPageGeneral";
            this._tabPageGeneral.Padding = new System.Windows.Forms.Padding(3);
            this._tabPageGeneral.Size = new System.Drawing.Size(792, 526);
            this._tabPageGeneral.TabIndex = 0;
            this._tabPageGeneral.Text = "General";
            this._tabPageGeneral.UseVisualStyleBackColor = true;
            // 
            // _textBox
            // 
            this._textBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this._textBox.Location = new System.Drawing.Point(3, 3);
            this._textBox.Multiline = true;
            this._textBox.Name = "_textBox";
            this._textBox.Size = new System.Drawing.Size(786, 520);
            this._textBox.TabIndex = 2;
            // 
            // _tabPageDbConnections
            // 
            this._tabPageDbConnections.Controls.Add(this._dbConnGridPanel);
            this._tabPageDbConnections.Controls.Add(this._toolStrip2);
            this._tabPageDbConnections.Location = new System.Drawing.Point(4, 24);
            this._tabPageDbConnections.Name = "_tabPageDbConnections";
            this._tabPageDbConnections.Padding = new System.Windows.Forms.Padding(3);
            this._tabPageDbConnections.Size = new System.Drawing.Size(792, 526);
            this._tabPageDbConnections.TabIndex = 2;
            this._tabPageDbConnections.Text = "Database Connections";
            this._tabPageDbConnections.UseVisualStyleBackColor = true;
            // 
            // _dbConnGridPanel
            // 
            this._dbConnGridPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this._dbConnGridPanel.Location = new System.Drawing.Point(3, 28);
            this._dbConnGridPanel.Name = "_dbConnGridPanel";
            this._dbConnGridPanel.Size = new System.Drawing.Size(786, 495);
            this._dbConnGridPanel.TabIndex = 3;
            // 
            // _toolStrip2
            // 
            this._toolStrip2.ImageScalingSize = new System.Drawing.Size(24, 24);
            this._toolStrip2.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._btnDbConnRefresh});
            this._toolStrip2.Location = new System.Drawing.Point(3, 3);
            this._toolStrip2.Name = "_toolStrip2";
            this._toolStrip2.Size = new System.Drawing.Size(786, 25);
            this._toolStrip2.TabIndex = 2;
            this._toolStrip2.Text = "toolStrip2";
            // 
            // _btnDbConnRefresh
            // 
            this._btnDbConnRefresh.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this._btnDbConnRefresh.ImageTransparentColor = System.Drawing.Color.Magenta;
            this._btnDbConnRefresh.Name = "_btnDbConnRefresh";
            this._btnDbConnRefresh.Size = new System.Drawing.Size(50, 22);
            this._btnDbConnRefresh.Text = "Refresh";
            this._btnDbConnRefresh.Click += new System.EventHandler(this.OnDbConnectionsRefresh);
            // 
            // _tabPageEvents
            // 
            this._tabPageEvents.Controls.Add(this._eventGridPanel);
            this._tabPageEvents.Controls.Add(this._toolStrip1);
            this._tabPageEvents.Location = new System.Drawing.Point(4, 24);
            this._tabPageEvents.Name = "_tabPageEvents";
            this._tabPageEvents.Padding = new System.Windows.Forms.Padding(3);
            this._tabPageEvents.Size = new System.Drawing.Size(792, 526);
            this._tabPageEvents.TabIndex = 1;
            this._tabPageEvents.Text = "Events";
            this._tabPageEvents.UseVisualStyleBackColor = true;
            // 
            // _eventGridPanel
            // 
            this._eventGridPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this._eventGridPanel.Location = new System.Drawing.Point(3, 28);
            this._eventGridPanel.Name = "_eventGridPanel";
            this._eventGridPanel.Size = new System.Drawing.Size(786, 495);
            this._eventGridPanel.TabIndex = 1;
            // 
            // _toolStrip1
            // 
            this._toolStrip1.ImageScalingSize = new System.Drawing.Size(24, 24);
            this._toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._btnEventsRefresh});
            this._toolStrip1.Location = new System.Drawing.Point(3, 3);
            this._toolStrip1.Name = "_toolStrip1";
            this._toolStrip1.Size = new System.Drawing.Size(786, 25);
            this._toolStrip1.TabIndex = 0;
            this._toolStrip1.Text = "toolStrip1";
            this._btnEventsRefresh.Click += new System.EventHandler(this.OnEventsRefresh);
            // 
            // _btnEventsRefresh
            // 
            this._btnEventsRefresh.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this._btnEventsRefresh.ImageTransparentColor = System.Drawing.Color.Magenta;
            this._btnEventsRefresh.Name = "_btnEventsRefresh";
            this._btnEventsRefresh.Size = new System.Drawing.Size(50, 22);
            this._btnEventsRefresh.Text = "Refresh";
            // 
            // AlfaServerForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(6, 16);
            this.ClientSize = new System.Drawing.Size(800, 600);
            this.Controls.Add(this._toolStripContainer1);
            this.Controls.Add(this._statusBar);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MainMenuStrip = this._mainMenu;
            this.Name = "AlfaServerForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Closing += new System.ComponentModel.CancelEventHandler(this.OnClosing);
            this.Load += new System.EventHandler(this.OnLoad);
            this._mainMenu.ResumeLayout(false);
            this._mainMenu.PerformLayout();
            this._toolStripContainer1.ContentPanel.ResumeLayout(false);
            this._toolStripContainer1.TopToolStripPanel.ResumeLayout(false);
            this._toolStripContainer1.TopToolStripPanel.PerformLayout();
            this._toolStripContainer1.ResumeLayout(false);
            this._toolStripContainer1.PerformLayout();
            this._tabControl1.ResumeLayout(false);
            this._tabPageGeneral.ResumeLayout(false);
            this._tabPageGeneral.PerformLayout();
            this._tabPageDbConnections.ResumeLayout(false);
            this._tabPageDbConnections.PerformLayout();
            this._toolStrip2.ResumeLayout(false);
            this._toolStrip2.PerformLayout();
            this._tabPageEvents.ResumeLayout(false);
            this._tabPageEvents.PerformLayout();
            this._toolStrip1.ResumeLayout(false);
            this._toolStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        /// <summary>
        /// program start entry point
        /// </summary>
        [STAThread]
        private static void Main()
        {
            // Refuses to run in safe mode and leaves before any telemetry or hosting is set up.
            if (SystemInformation.BootMode != BootMode.Normal)
            {
                MessageBox.Show("This program does not operate in safe mode.");
                Application.Exit();
                return;
            }

            (telemetryClient, telemetryConfiguration) = ConfigureApplicationInsights();

            var applicationName = Assembly.GetExecutingAssembly().GetName().Name;

            // Registered before the form exists so exceptions during hosting setup are reported
            // too.
            AppDomain.CurrentDomain.FirstChanceException += CurrentDomainOnFirstChanceException;

            // The scope and its services live as long as the message loop; leaving the using block
            // disposes them after the form closes.
            using (var serviceScope = PresentationServicesBuilder.CreateStandaloneWindowsAppScope<AlfaServerForm>(
                       applicationName, ConfigureDeveloperMainForm))
            {
                // The form is resolved from the container, which supplies the service provider its
                // constructor needs.
                var applicationMainForm = serviceScope.ServiceProvider.GetRequiredService<AlfaServerForm>();
                if (telemetryClient != null)
                {
                    // The dependency tracking module is kept alive for the whole run and disposed
                    // when Application.Run returns.
                    using (InitializeDependencyTracking(telemetryConfiguration))
                        Application.Run(applicationMainForm);
                }
                else Application.Run(applicationMainForm);
            }

            // Passed as the configuration callback; it adds no services, so only the defaults of
            // the scope builder apply.
            void ConfigureDeveloperMainForm(HostBuilderContext context, IServiceCollection collection)
            {
            }
        }

        /// <summary>
        /// First-chance notifications arrive for every thrown exception, including ones caught and
        /// handled later, so each appears in telemetry as an exception plus a warning trace.
        /// </summary>
        private static void CurrentDomainOnFirstChanceException(object sender, FirstChanceExceptionEventArgs e)
        {
            if (telemetryClient != null)
            {
                telemetryClient.TrackException(e.Exception);
                telemetryClient.TrackTrace(e.Exception.Message, SeverityLevel.Warning);
            }
        }

        /// <summary>
        /// Returns a client and its configuration only when the JSON file exists, parses and holds
        /// a non-blank connection string; otherwise both are null.
        /// </summary>
        private static (TelemetryClient, TelemetryConfiguration) ConfigureApplicationInsights()
        {
            var appInsightsFileName = "BriritorApplicationInsights.json";

            var appInsightsFilePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                appInsightsFileName);
            var fileInfo = new FileInfo(appInsightsFilePath);
            // A missing file simply means telemetry stays off.
            if (fileInfo.Exists)
            {
                // Any failure reading or parsing the file, including a missing AppInsights
                // section, is swallowed and ends in the null pair below.
                try
                {
                    var config =
                        JsonConvert.DeserializeObject<ApplicationInsightsConfig>(File.ReadAllText(appInsightsFilePath));
                    if (config != null)
                    {
                        var connectionString = config.AppInsights.ConnectionString;
                        // IsNullOrWhiteSpace also covers the empty case, so a blank string counts
                        // as no configuration.
                        if (!string.IsNullOrEmpty(connectionString) && !string.IsNullOrWhiteSpace(connectionString))
                        {
                            var telemetryConfiguration = TelemetryConfiguration.CreateDefault();
                            telemetryConfiguration.ConnectionString = connectionString;
                            // Adds the correlation initializer so related telemetry items share
                            // operation identifiers.
                            telemetryConfiguration.TelemetryInitializers.Add(
                                new OperationCorrelationTelemetryInitializer());

                            var telemetryClient = new TelemetryClient(telemetryConfiguration);

                            return (telemetryClient, telemetryConfiguration);
                        }
                    }
                }
                catch
                {
                    // ignored
                }
            }

            return (null, null);
        }

        /// <summary>
        /// Builds and initializes a dependency collector on the given configuration; the caller
        /// owns the returned module and must dispose it.
        /// </summary>
        private static DependencyTrackingTelemetryModule InitializeDependencyTracking(
            TelemetryConfiguration configuration)
        {
            var module = new DependencyTrackingTelemetryModule();

            // prevent Correlation Id to be sent to certain endpoints. You may add other domains as needed.
            module.ExcludeComponentCorrelationHttpHeadersOnDomains.Add("core.windows.net");
            module.ExcludeComponentCorrelationHttpHeadersOnDomains.Add("core.chinacloudapi.cn");
            module.ExcludeComponentCorrelationHttpHeadersOnDomains.Add("core.cloudapi.de");
            module.ExcludeComponentCorrelationHttpHeadersOnDomains.Add("core.usgovcloudapi.net");
            module.ExcludeComponentCorrelationHttpHeadersOnDomains.Add("localhost");
            module.ExcludeComponentCorrelationHttpHeadersOnDomains.Add("127.0.0.1");

            // enable known dependency tracking, note that in future versions, we will extend this list. 
            // please check default settings in https://github.com/Microsoft/ApplicationInsights-dotnet-server/blob/develop/Src/DependencyCollector/DependencyCollector/ApplicationInsights.config.install.xdt
            // Kusto does not properly understand DAPR/SERVICEBUS activities from earlier versions, so enable ServiceBus and EventHub disagnostic sources.
            module.IncludeDiagnosticSourceActivities.Add("Microsoft.Azure.ServiceBus");
            module.IncludeDiagnosticSourceActivities.Add("Microsoft.Azure.EventHubs");

            // Enable tracking the SQL command of dependecy telemetry
            module.EnableSqlCommandTextInstrumentation = true;

            // Include activities with W3C IDs end to end with Application Insights SDK 2.8.0-beta1 and above. 
            module.EnableRequestIdHeaderInjectionInW3CMode = true;

            // Include SDK version headers in http calls out and annotate telemetry items recorded during tracking operation
            // The 'Microsoft.AI.DependencyCollector' NuGet package must be installed for this to work
            module.EnableAzureSdkTelemetryListener = true;

            // Initialize must follow all the settings above, since the module reads them when it
            // starts.
            module.Initialize(configuration);
            return module;
        }

        /// <summary>
        /// initialization
        /// </summary>
        private void OnLoad(object sender, EventArgs e)
        {
            // The General tab is an output log, so the operator cannot edit it.
            this._textBox.ReadOnly = true;
            _btnEventsRefresh.Enabled = false;

            // The splash picture covers the tabs until a server reports its model.
            this.CreateSplashScreen();
        }

        private void CmOptions(object sender, EventArgs e)
        {
            // Shows a fixed informational message and does nothing else.
            AlfaGui.ShowInfo(Tr.Translate("Reserved for Briritor development."));
        }

        /// <summary>
        /// Starting needs a fresh login each time, including when reached through Restart.
        /// </summary>
        private void CmStart(object sender, EventArgs e)
        {
            // A second start is refused while _server is set, and the refusal is both shown and
            // logged.
            if (_server != null)
            {
                AlfaGui.ShowInfo(Tr.Translate("Server is already running."));
                LogHelper.WriteWarning(LogSubjects.Server, Tr.Translate("Server is already running."));
                return;
            }

            AlfaLoginDlg loginDlg = new AlfaLoginDlg(_loginInfo, DeveloperMode.Passive);
            loginDlg.ShowForgotPasswordLabel = false;
            loginDlg.ShowRemoteAlias = false;
            loginDlg.ShowDialog(this);
            loginDlg.Dispose();

            // Cancelling the login leaves the server stopped and touches no state.
            if (loginDlg.DialogResult != DialogResult.OK)
                return;

            DoStart();
        }

        /// <summary>
        /// Creates and starts the server, reports its model and errors, then starts the polling
        /// timer; on any exception it tears down whatever was created and leaves _server null.
        /// </summary>
        private void DoStart()
        {
            try
            {
                _server = new AlfaCore.AlfaServer(serviceProvider);
                // RunMode is static on the server type, so it is set for the whole process each
                // time a server is made.
                AlfaCore.AlfaServer.RunMode = AlfaServerRunMode.Application;

                Refresh();
                LogHelper.WriteInfo(LogSubjects.Server, "Starting Briritor Application Server...");
                _statusPanel.Text = "Start server...";
                Cursor.Current = Cursors.WaitCursor;
                _server.Start(this._loginInfo);
                // The forced password change is skipped after a system-task restart, when no
                // operator is logging in.
                if (!_bSystemRestart && _server.ModelSource.User.ChangePassword)
                {
                    // force the user to change his password after first login
                    Cursor.Current = Cursors.Default;
                    AlfaPasswordDlg passwordDlg = new AlfaPasswordDlg(_server.ModelSource.UserManager,
                        _server.ModelSource.User, true);
                    passwordDlg.ShowDialog(this);
                    passwordDlg.Dispose();
                    // Refusing the password change stops the server again; DoStop clears _server
                    // here because _bSystemRestart is false, and returning skips the timer.
                    if (passwordDlg.DialogResult != DialogResult.OK)
                    {
                        // don't start server
                        DoStop();
                        return;
                    }
                }

                Cursor.Current = Cursors.Default;

                // Clears the system-restart flag so the next normal start asks for a password
                // change again if required.
                _bSystemRestart = false;
                _statusPanel.Text = "The server is running";
                LogHelper.WriteInfo(LogSubjects.Server, _statusPanel.Text);

                // Warns, without stopping, when the server reports more than one active server for
                // the chosen alias.
                if (_server.GetActiverServers(_loginInfo.Alias.Name) > 1)
                {
                    string str = string.Format(
                        Tr.Translate(
                            "An instance of the application server is already running on the selected alias {0}."),
                        _loginInfo.Alias.Name);
                    AlfaGui.ShowInfo(str);
                    LogHelper.WriteInfo(LogSubjects.Server, str);
                }

                // Writes the model counts first, replacing the log text, and then appends the
                // server's error list after a blank line.
                ReportAboutModelSource(_loginInfo.Alias);
                _errors = _server.GetErrors();
                _textBox.Text += Environment.NewLine;
                _textBox.Text += _errors.ToText();
                // The refresh buttons become usable only once the server is running.
                _btnEventsRefresh.Enabled = true;
                _btnDbConnRefresh.Enabled = true;
                _tabControl1.SelectedTab = this._tabPageGeneral;
            }

            catch (Exception e)
            {
                LogHelper.WriteError(LogSubjects.Server, AlfaCore.AlfaServer.GetExceptionText(e, false));
                Cursor.Current = Cursors.Default;
                AlfaGui.ShowError(this, e);
                LogHelper.WriteWarning(LogSubjects.Server, "Server Stop");

                // The server may have failed inside Start or in a later step, so it is stopped if
                // it was created at all.
                if (_server != null)
                    _server.Stop();
                _server = null;
                if (_dbControler != null)
                {
                    _dbControler.Close();
                    _dbControler = null;
                }

                _statusPanel.Text = "The server is stopped";
                // Returning here means no timer is created after a failed start.
                return;
            }

            // A new timer is created on every successful start, ticking once a second into
            // OnServerTimerEvent.
            _serverTimer = new System.Windows.Forms.Timer();
            _serverTimer.Interval = 1000; // 1 sec
            _serverTimer.Tick += new EventHandler(OnServerTimerEvent);
            _serverTimer.Start();
        }

        /// <summary>
        /// Stops the running server and its timer; throws when nothing is running, and rethrows any
        /// stop failure after logging it.
        /// </summary>
        private void DoStop()
        {
            if (_server == null)
                throw new System.Exception(Tr.Translate("Server is not running"));

            // Clearing the ready flag first makes any later tick return at once.
            AlfaCore.AlfaServer.IsServerReady = false;
            if (_serverTimer != null)
                _serverTimer.Stop();

            if (_server != null)
            {
                try
                {
                    LogHelper.WriteInfo(LogSubjects.Server, "Server Stop");
                    _server.Stop();
                }
                catch (Exception e)
                {
                    LogHelper.WriteError(LogSubjects.Server, Tr.Translate("Server Stop exception: \r\n") + e.Message);
                    // When Stop throws, _server is left set, so the form still treats the server
                    // as running.
                    throw;
                }

                // During a system-task restart the stopped server is kept so the timer can call
                // ExecuteSystemTask on it.
                if (!_bSystemRestart)
                    _server = null;
            }
        }

        /// <summary>
        /// Restart is Stop followed by Start, so the operator sees the login dialog again.
        /// </summary>
        private void CmRestart(object sender, EventArgs e)
        {
            if (_server == null)
            {
                AlfaGui.ShowInfo(Tr.Translate("Server is not running."));
                return;
            }

            this.CmStop(this, new EventArgs());
            this.CmStart(this, new EventArgs());
        }

        /// <summary>
        /// On success it also resets the log, shows the splash again and empties both grids; any
        /// failure, including "not running", is shown to the operator.
        /// </summary>
        private void CmStop(object sender, EventArgs e)
        {
            try
            {
                DoStop();
                _statusPanel.Text = "The server has shut down.";
                this._textBox.Text = "";
                this.SplashScreen.Visible = true;
                _btnEventsRefresh.Enabled = false;
                this._eventGrid?.SetDataSet(null);
                _btnDbConnRefresh.Enabled = false;
                this._dbConnGrid?.SetDataSet(null);
            }
            catch (Exception ex)
            {
                AlfaGui.ShowError(this, ex);
            }

            return;
        }

        /// <summary>
        /// Prefixes the product system information with a title line and a blank line.
        /// </summary>
        private void CmAbout(object sender, EventArgs e)
        {
            string info = AlfaProductInfo.GetSystemInfo();
            info = "briritor Application Server" + "\r\n" + "\r\n" + info;
            AlfaGui.ShowInfo(info);
            return;
        }

        /// <summary>
        /// Replaces the log text with counts of classes, applications, explorers, edit views,
        /// graphic views and diagram definitions, and hides the splash so the log is visible.
        /// </summary>
        private void ReportAboutModelSource(AlfaMSAlias anAlias)
        {
            string info = "Server: " + anAlias.Name + Environment.NewLine;
            info += $"Number of classes {_server.ModelSource.Classes.Count}{Environment.NewLine}";
            info +=
                $"Number of applications {_server.ModelSource.ViewManager.Applications.Count}{Environment.NewLine}";
            info += $"Number of explorers {_server.ModelSource.ViewManager.Explorers.Count}{Environment.NewLine}";
            info += $"Number of edit views {_server.ModelSource.ViewManager.EditViews.Count}{Environment.NewLine}";
            info += $"Number of graphic views {_server.ModelSource.ViewManager.Views.Count}{Environment.NewLine}";
            info +=
                $"Number of diagram definitions {_server.ModelSource.DiagramManager.DiagramDefs.Count}{Environment.NewLine}";

            SplashScreen.Visible = false;
            _textBox.Text = info;
            _textBox.Refresh();
        }

        /// <summary>
        /// Runs for every close, including Exit, session end and the timer's own Close calls;
        /// nothing happens here when no server is running.
        /// </summary>
        private void OnClosing(object sender, CancelEventArgs e)
        {
            if (_server != null)
            {
                // The timer branches that close the form set _serverTimer to null first, so those
                // closes skip the question below.
                if (_serverTimer != null)
                {
                    if (_systemShutdown == false)
                    {
                        // Answering No cancels the close and the server keeps running.
                        if (!AlfaGui.ShowWarningYesNo("Would you like to stop server?"))
                        {
                            e.Cancel = true;
                            return;
                        }
                    }

                    _serverTimer.Stop();
                }

                // Unlike DoStop, this path keeps going after a stop failure, clears _server in
                // every case and shows the error only outside a session end.
                AlfaCore.AlfaServer.IsServerReady = false;
                if (_dbControler != null)
                {
                    _dbControler.Close();
                    _dbControler = null;
                }

                if (_server != null)
                {
                    try
                    {
                        LogHelper.WriteInfo(LogSubjects.Server, "Server Stop");
                        _server.Stop();
                    }
                    catch (Exception ex)
                    {
                        LogHelper.WriteInfo(LogSubjects.Server, "Server Stop exception: \r\n" + ex.Message);
                        if (_systemShutdown == false)
                        {
                            AlfaGui.ShowError(this, ex);
                        }
                    }

                    _server = null;
                }

                _statusPanel.Text = "The server has shut down.";
                this._textBox.Text = "";
                // The text box is hidden here, while CmStop leaves it visible.
                this._textBox.Visible = false;
                this.SplashScreen.Visible = true;
                _btnEventsRefresh.Enabled = false;
            }
        }

        /// <summary>
        /// Handles at most one action per tick, in order: lost database connection, restart, stop,
        /// system task, then the shutdown countdown; each branch returns.
        /// </summary>
        private void OnServerTimerEvent(object sender, EventArgs myEventArgs)
        {
            if (!AlfaCore.AlfaServer.IsServerReady)
                return;

            // check connection
            if (_dbControler != null && !_dbControler.CheckConnection())
            {
                LogHelper.WriteError(LogSubjects.Server,
                    Tr.Translate("Connection to database has been lost. Server is shutting down."));
                _serverTimer.Stop();
                _serverTimer.Dispose();
                _serverTimer = null;
                this.Close();
                return;
            }

            // if server has to be restarted because the model file has been updated
            if (_server.MustRestart)
            {
                // DoStop clears _server here, and DoStart creates a new server and timer after a
                // ten-second pause on the UI thread.
                DoStop();
                System.Threading.Thread.Sleep(10000);
                DoStart();
                return;
            }

            // if server has to stop because the model file has been updated
            if (_server.MustStop)
            {
                LogHelper.WriteError(LogSubjects.Server, Tr.Translate("Server Must Stop"));
                _serverTimer.Stop();
                _serverTimer.Dispose();
                _serverTimer = null;
                this.Close();
                return;
            }

            // A pending system task needs the server stopped, kept in _server for
            // ExecuteSystemTask, then started again without the password prompt.
            if (_server.SystemTask != null)
            {
                _bSystemRestart = true;
                LogHelper.WriteInfo(LogSubjects.Server,
                    string.Format(Tr.Translate("Briritor Server Must Stop for '{0}'"), _server.SystemTask.Message));
                DoStop();
                System.Threading.Thread.Sleep(10000);
                _server.ExecuteSystemTask();
                LogHelper.WriteInfo(LogSubjects.Server, "Briritor Service Restarting");
                DoStart();
                return;
            }

            // MinValue means no shutdown is scheduled.
            if (_server.ShutDownTime != DateTime.MinValue)
            {
                TimeSpan shutDownDuration = _server.ShutDownTime.Subtract(DateTime.Now);
                // Once the scheduled time has passed, the server's own StopServer is called
                // instead of updating the countdown.
                if (shutDownDuration.TotalSeconds <= 0)
                {
                    _server.StopServer();
                    return;
                }

                var text = "Server will shut down in {0}:{1}:{2}";
                // For example, a shutdown due 90 seconds from now shows "Server will shut down in
                // 00:01:30".
                _statusPanel.Text = string.Format(text, shutDownDuration.Hours.ToString("D2"),
                    shutDownDuration.Minutes.ToString("D2"), shutDownDuration.Seconds.ToString("D2"));
                _statusPanel.Owner?.Refresh();
            }
        }

        /// <summary>
        /// Schedules shutdown one minute ahead; the second argument repeats the minute count, as in
        /// the 10- and 30-minute handlers below.
        /// </summary>
        private void Shutdown1(object sender, EventArgs e)
        {
            if (_server == null)
            {
                // No message box while the session is ending.
                if (!_systemShutdown)
                {
                    AlfaGui.ShowInfo(Tr.Translate("Server is not running"));
                }

                return;
            }

            _server.SetServerShutDownTime(DateTime.Now.AddMinutes(1), 1);
            return;
        }

        private void ShutDown10(object sender, EventArgs e)
        {
            if (_server == null)
            {
                if (!_systemShutdown)
                {
                    AlfaGui.ShowInfo(Tr.Translate("Server is not running"));
                }

                return;
            }

            _server.SetServerShutDownTime(DateTime.Now.AddMinutes(10), 10);
            return;
        }

        private void ShutDown30(object sender, EventArgs e)
        {
            if (_server == null)
            {
                if (!_systemShutdown)
                {
                    AlfaGui.ShowInfo(Tr.Translate("Server is not running"));
                }

                return;
            }

            _server.SetServerShutDownTime(DateTime.Now.AddMinutes(30), 30);
            return;
        }

        /// <summary>
        /// Goes through OnClosing, which may ask before stopping a running server.
        /// </summary>
        private void OnExit(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Builds the zoomed splash picture from an embedded resource and places it over the tab
        /// area.
        /// </summary>
        private void CreateSplashScreen()
        {
            SplashScreen = new PictureBox();
            this.SplashScreen.BackColor = System.Drawing.Color.White;
            this.SplashScreen.BackgroundImageLayout = ImageLayout.Center;
            this.SplashScreen.Location = new System.Drawing.Point(87, 145);
            this.SplashScreen.Name = "splashScreen";
            this.SplashScreen.Dock = DockStyle.Fill;
            this.SplashScreen.SizeMode = PictureBoxSizeMode.Zoom;
            SplashScreen.TabStop = false;
            var assembly = this.GetType().Module.Assembly;
            SplashScreen.Image = AlfaEmbeddedResources.GetEmbeddedResourceAsImage(assembly,
                "AlfaServer.Resources.BriritorServer.png");
            // Layout is suspended so the picture is added and moved to the front in a single
            // layout pass.
            this.SuspendLayout();
            // The splash covers the tabs, in front of them; added to the window itself it stood
            // behind the tool strip container (or, under Mono, over the menu as well).
            this._toolStripContainer1.ContentPanel.Controls.Add(SplashScreen);
            // Putting it in front of the tab control is what lets Visible alone switch between the
            // splash and the tabs.
            SplashScreen.BringToFront();
            this.ResumeLayout(true);
        }

        /// <summary>
        /// The trace state is read from TraceDB: null means off, so each click switches tracing and
        /// updates the menu text and the log colour to match.
        /// </summary>
        private void OnActivateTrace(object sender, EventArgs e)
        {
            if (_server == null)
            {
                AlfaGui.ShowInfo(Tr.Translate("Server is not running"));
                return;
            }

            if (AlfaCore.AlfaServer.TraceDB == null)
            {
                _miActivateTrace.Text = "Deactivate Trace";
                AlfaCore.AlfaServer.StartTrace();
                _textBox.BackColor = System.Drawing.Color.LightSalmon;
                this._textBox.Text += Environment.NewLine + "Trace is on";
                _textBox.Refresh();
            }
            else
            {
                _miActivateTrace.Text = "Activate Trace";
                AlfaCore.AlfaServer.StopTrace();
                this._textBox.Text += Environment.NewLine + "Trace is off";
                _textBox.BackColor = System.Drawing.Color.White;
                _textBox.Refresh();
            }
        }

        /// <summary>
        /// Exports the server's trace statistics to an Excel file the operator picks; an empty
        /// statistic or a cancelled dialog writes nothing.
        /// </summary>
        private void CmShowStatistic(object sender, EventArgs e)
        {
            if (_server != null)
            {
                try
                {
                    this.Cursor = Cursors.WaitCursor;
                    AlfaDataSet ds = _server.GetTraceStatistic();
                    if (AlfaDataSet.IsNullOrEmpty(ds))
                    {
                        // The wait cursor is reset on every exit path, including errors.
                        this.Cursor = Cursors.Default;
                        AlfaGui.ShowInfo(Tr.Translate("No trace statistic is available."));
                        return;
                    }

                    this.Cursor = Cursors.Default;
                    SaveFileDialog fileDlg = new SaveFileDialog();
                    fileDlg.Filter = Tr.Translate("Excel files") + " (*.xls)|*.xls| "
                                                                 + Tr.Translate("Excel files from version 2007") +
                                                                 " (*.xlsx)|*.xlsx";
                    DialogResult result = fileDlg.ShowDialog();
                    fileDlg.Dispose();
                    if (result != DialogResult.OK)
                        return; // cancelled
                    PORenderSettings renderSettings = new PORenderSettings();

                    AlfaDataSetExcelWriter xlsWriter = new AlfaDataSetExcelWriter(_server.ModelSource, renderSettings);
                    xlsWriter.Caption = Tr.Translate("Server Statistic") + " " + DateTime.Now.ToShortDateString();
                    // The chosen file name is passed straight to WriteXls, whichever of the two
                    // filter entries was selected.
                    xlsWriter.WriteXls(fileDlg.FileName, ds, null);
                }
                catch (Exception ex)
                {
                    this.Cursor = Cursors.Default;
                    AlfaGui.ShowError(this, ex);
                }
            }
        }

        private void OnEventsRefresh(object sender, EventArgs e)
        {
            this.RefreshEvents();
        }

        /// <summary>
        /// Rebuilds the events grid from scratch on every refresh; with no server it shows an empty
        /// table with headers.
        /// </summary>
        private void RefreshEvents()
        {
            try
            {
                AlfaDataSet ds = new AlfaDataSet();
                ds.AddColumn("Database", AlfaValueType.String, true);
                ds.AddColumn("Type", AlfaValueType.String, true);
                ds.AddColumn("Message", AlfaValueType.String, true);

                ds.Info = new AlfaDataSetInfo();
                // The captions differ from the column names: "Type" is shown as "Task" and
                // "Message" as "Information".
                ds.Info.CreateColInfo("Database", ds.GetColIndex("Database"));
                ds.Info.CreateColInfo("Task", ds.GetColIndex("Type"));
                ds.Info.CreateColInfo("Information", ds.GetColIndex("Message"));

                if (_server != null)
                {
                    List<AlfaServerAsyncTask> tasks = _server.GetEventAsyncTasks();
                    // One row per asynchronous event task, holding its database id, type and
                    // message.
                    for (int i = 0; i < tasks.Count; i++)
                    {
                        AlfaServerAsyncTask task = tasks[i];
                        AlfaDataSetRow row = ds.AddEmptyRow();
                        row.Values[ds.GetColIndex("Database")].Set(task.MS.DB.Id);
                        row.Values[ds.GetColIndex("Type")].Set(task.Type);
                        row.Values[ds.GetColIndex("Message")].Set(task.Message);
                    }
                }

                this._eventGrid.SetDataSet(ds);
                this._eventGrid.RefreshLayout();
                // Forces a resize so the refreshed grid lays out its new columns.
                AlfaResizeableForm.ForceResize(this);
            }
            catch (Exception ex)
            {
                AlfaGui.ShowError(this, ex);
            }
        }

        private void OnDbConnectionsRefresh(object sender, EventArgs e)
        {
            this.RefreshDbConnections();
        }

        /// <summary>
        /// Shows one fixed row describing the connection pool while a server runs, and an empty
        /// table otherwise.
        /// </summary>
        private void RefreshDbConnections()
        {
            try
            {
                AlfaDataSet ds = new AlfaDataSet();
                ds.AddColumn("Name", AlfaValueType.String, true);
                ds.AddColumn("Count", AlfaValueType.String, true);

                ds.Info = new AlfaDataSetInfo();
                ds.Info.CreateColInfo("Connections", ds.GetColIndex("Name"));
                ds.Info.CreateColInfo("Count", ds.GetColIndex("Count"));

                if (_server != null)
                {
                    AlfaDataSetRow row = ds.AddEmptyRow();
                    row.Values[ds.GetColIndex("Name")].Set("Microsoft .Net Connection Pool");
                    row.Values[ds.GetColIndex("Count")].Set("Dynamic");
                }

                this._dbConnGrid.SetDataSet(ds);
                this._dbConnGrid.RefreshLayout();
                AlfaResizeableForm.ForceResize(this);
            }
            catch (Exception ex)
            {
                AlfaGui.ShowError(this, ex);
            }
        }
    }
}
