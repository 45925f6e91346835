using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using System.Diagnostics;
using System.ServiceProcess;
using Microsoft.Win32;
using AlfaCore;
using QuanoLix;
using System.Threading;
using System.Windows.Forms;

namespace AlfaServerService
{
    /// <summary>
    /// Briritor Server
    /// </summary>
    public class AlfaSService : ServiceBase
    {
        /// <summary>
        /// The server.
        /// </summary>
        private AlfaServer server = null;

        /// <summary>
        /// The server timer.
        /// </summary>
        private System.Threading.Timer serverTimer = null;

        /// <summary>
        /// The timer interval.
        /// </summary>
        private int timerInterval = 10000;

        /// <summary>
        /// Database connection controller, used to check the connection
        /// to the database server
        /// </summary>
        private DBConnectionController dbControler = null;

        /// <summary>
        /// The heart beat interval.
        /// </summary>
        private int heartBeatInterval = 100000; // 100 sec
        /// <summary>
        /// The heart beat time.
        /// </summary>
        private int heartBeatTime = 0;

        /// <summary>
        /// The alfa server name.
        /// </summary>
        protected string alfaServerName = "";
        /// <summary>
        /// The login info.
        /// </summary>
        private AlfaCore.AlfaLoginInfo loginInfo = null;

        private bool bSystemRestart = false;

        private readonly object syncRoot = new object();

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        
        /// <summary>
        /// Initializes a new instance of the <see cref="AlfaSService"/> class.
        /// </summary>
        public AlfaSService()
        {
            // This call is required by the Windows.Forms Designer.
            this.InitializeComponent();

            // Construction fails in any boot mode other than Normal.
            if(SystemInformation.BootMode != BootMode.Normal)
                throw new AlfaSystemException("Service is aborted: Servise does not operate in safe mode.");

            // These handlers are attached for the life of the process, so unhandled exceptions are
            // logged even when they come from timer threads.
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(OnUnhandledException);
            Microsoft.Win32.SystemEvents.SessionEnding +=new Microsoft.Win32.SessionEndingEventHandler(SystemEvents_SessionEnding);
        }

        /// <summary>
        /// A session ending stops the server the same way a Stop command does.
        /// </summary>
        void SystemEvents_SessionEnding(object sender, Microsoft.Win32.SessionEndingEventArgs e)
        {
            this.OnStop();			
        }

        /// <summary>
        /// The main entry point for the process
        /// </summary>
        static void Main()
        {
            ServiceBase[] ServicesToRun;
            // The services of the core (logging options, model source services) come from the
            // host that the server window (062) builds the same way; it lives while the service runs.
            using var serviceScope = PrideRen.Infrastructure.PresentationServicesBuilder.CreateStandaloneAppScope(typeof(AlfaSService).Assembly.GetName().Name, null, null);

            AlfaSService srv = new AlfaSService();
            srv.AutoLog = true;
            
            ServicesToRun = new ServiceBase[] { srv };

            if(SystemInformation.BootMode != BootMode.Normal)
            {
                Application.Exit();
            }
            else
                ServiceBase.Run(ServicesToRun);
        }

        /// <summary>
        /// Logs unhandled exceptions.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            string msg = "No exception available";
            // ExceptionObject is not always an Exception, so the default message is kept for other
            // objects.
            if(e.ExceptionObject is Exception)
            {
                Exception ex = (Exception)e.ExceptionObject;
                msg = ex.Message + "\r\n" + ex.StackTrace;
            }

            LogHelper.WriteError(LogSubjects.System,"Services is aborted: Unhandled exception.\r\n"+msg);
        }


        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.CanHandlePowerEvent = true;
            this.CanShutdown= true;
            this.ServiceName = "AlfaSrv";
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">if set to <c>true</c> [disposing].</param>
        protected override void Dispose( bool disposing)
        {
            if(disposing)
            {
                // Dispose stops the server too, so it is shut down even when no Stop command came
                // first.
                this.OnStop();
                if(components != null)
                {
                    components.Dispose();
                }

                if(this.serverTimer != null)
                {
                    this.serverTimer.Dispose();
                    this.serverTimer = null;
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// When implemented in a derived class, executes when a Start command is sent to the service by the Service Control Manager (SCM) or when the operating system starts (for a service that starts automatically). Specifies actions to take when the service starts.
        /// </summary>
        /// <param name="args">Data passed by the start command.</param>
        protected override void OnStart(string[] args)
        {
            this.DoStart();
        }

        /// <summary>
        /// Do actions for starting briritor server
        /// </summary>
        private void DoStart()
        {
            try
            {
                // On a restart after a system task, alias reading, login creation and logging
                // setup are skipped. loginInfo from the first start must still be set.
                if(bSystemRestart == false)
                {
                    AlfaMSAliasManager alfaAliases = new AlfaMSAliasManager();
                    alfaAliases.ReadXml();
                    // An empty alias list aborts the start before any server or timer exists.
                    if(alfaAliases.Aliases.Count == 0)
                    {
                        throw new Exception(Tr.Translate("No Briritor aliases found"));
                    }

                    AlfaMSAlias alias =null;
                    // An empty name selects the first alias in the file. Any other name must match
                    // one, or startup fails below.
                    if(this.alfaServerName == "")
                        alias = alfaAliases.Aliases[0];
                    else
                    {
                        alias = alfaAliases.Aliases.FindByName(this.alfaServerName);
                    }

                    if(alias == null)
                        throw new Exception(string.Format(Tr.Translate("Briritor alias '{0}' not found"),this.alfaServerName));

                    LogHelper.WriteInfo(LogSubjects.System, "Briritor Server : Briritor alias '"+this.alfaServerName+"' selected");
                    this.loginInfo = AlfaCore.AlfaLoginInfo.CreateSysAdminLoginInfo(alias);
                    // Logging is set up from the chosen alias before the server is created, so
                    // start messages reach that log.
                    AlfaRunTimeEnv.InitBriritorLogging(this.loginInfo.Alias);

                    AlfaServer.RunMode = AlfaServerRunMode.Service;
                }

                // The flag is cleared before the new server is created, so a later Stop or failure
                // follows the normal path and drops the server reference.
                bSystemRestart = false;

                this.server = new AlfaServer(AlfaRunTimeEnv.HostServiceProvider);
                this.server.Start(this.loginInfo);
                string msg = "Briritor Server started:";
                msg += "\r\nServer: " + this.loginInfo.Alias.Name;
                msg += "\r\nDatabase: " + this.loginInfo.Alias.DatabaseHost;
                msg += "\r\nPort: " + this.loginInfo.Alias.DatabasePort.ToString();
                msg += "\r\nBase Dir: " + AppDomain.CurrentDomain.BaseDirectory;
                LogHelper.WriteInfo(LogSubjects.System, msg);
                
                // Errors reported by the server after Start are only logged and do not abort the
                // start.
                AlfaStrArray errors = this.server.GetErrors();
                if(errors.Count > 0)
                    LogHelper.WriteError(LogSubjects.System,errors.ToText());
                
                // New Timer: each 10 sec
                TimerCallback tcb = new TimerCallback(OnServerTimerEvent);
                string timerState = "";
                // The first tick comes 5000 ms after start, and later ticks every timerInterval ms
                // (10000 by default).
                this.serverTimer = new System.Threading.Timer(tcb,timerState,5000,this.timerInterval);
                
            }
            catch( Exception ex)
            {
                LogHelper.WriteError(LogSubjects.System,"Briritor Server Exception\r\n"+AlfaServer.GetExceptionText(ex, false));
                
                // Everything created so far is torn down, and then the exception is rethrown so
                // the start is reported as failed.
                if(this.server != null)
                {
                    LogHelper.WriteError(LogSubjects.System,"Briritor Server FailureAudit : Stop Server",ex);
                    this.server.Stop();
                    this.server = null;
                }
                if(this.serverTimer != null)
                {
                    this.serverTimer.Dispose();
                    this.serverTimer = null;
                    LogHelper.WriteError(LogSubjects.System,"Briritor Server FailureAudit : Stop ServerTimer");
                }
                if(this.dbControler != null)
                {
                    this.dbControler.Close();
                    this.dbControler = null;
                }

                LogHelper.WriteError(LogSubjects.System,"Briritor Server cannot be started",ex);
                throw ex;
            }
        }

        /// <summary>
        /// Do actions for stopping briritor server
        /// </summary>
        private void DoStop()
        {
            try
            {
                LogHelper.WriteInfo(LogSubjects.System,"Briritor Server OnStop");

                // Each teardown step has its own try block, so a failure in one still lets the
                // later steps run. Every field is checked for null, so repeated calls are
                // harmless.
                if(this.serverTimer != null)
                {
                    try
                    {LogHelper.WriteInfo(LogSubjects.System,"Briritor Server OnStop : Stop ServerTimer");
                        this.serverTimer.Dispose();
                    }
                    catch(Exception ex)
                    {
                        LogHelper.WriteError(LogSubjects.System, "Briritor Server cannot be stoped",ex);
                    }
                    this.serverTimer = null;
                }
                
                // The ready flag is cleared before the DB controller and the server are stopped.
                AlfaServer.IsServerReady = false;
                
                if(this.dbControler != null)
                {
                    try
                    {
                        LogHelper.WriteInfo(LogSubjects.System,"Briritor Server OnStop : Stop DBController");
                        this.dbControler.Close();
                    }
                    catch(Exception ex)
                    {
                        LogHelper.WriteError(LogSubjects.System, "Briritor Server can't be stoped",ex);
                    }
                    this.dbControler = null;
                }
                
                if(this.server != null)
                {
                    try
                    {
                        LogHelper.WriteInfo(LogSubjects.System,"Briritor Server OnStop : Stop Server");
                        this.server.Stop();
                    }
                    catch(Exception ex)
                    {
                        LogHelper.WriteError(LogSubjects.System, "Briritor Server cannot be stoped",ex);
                    }
                    // The server object is kept when bSystemRestart is set, because
                    // OnServerTimerEvent calls ExecuteSystemTask on it after DoStop. Clearing it
                    // here would leave that call with no server.
                    if(!bSystemRestart)
                        this.server = null;
                    LogHelper.WriteInfo(LogSubjects.System,"Briritor Server is stoped.");
                }
            }catch(Exception ex)
            {
                LogHelper.WriteError(LogSubjects.System, "Briritor Server cannot be stoped",ex);
            }
        }

		/// <summary>
		/// Executes when the computer's power status has changed
		/// </summary>
		/// <param name="powerStatus">Status of the PC Power</param>
		protected override bool OnPowerEvent(PowerBroadcastStatus powerStatus)
		{
			switch(powerStatus)
			{
				// Suspend stops the server. The first resume event starts it again with empty
				// arguments, and aliases are read again because bSystemRestart is false here.
				case PowerBroadcastStatus.Suspend:
				{
					this.OnStop();
                    break;
				}

				case PowerBroadcastStatus.ResumeAutomatic:
					// Fall through
				case PowerBroadcastStatus.ResumeCritical:
					// Fall through
				case PowerBroadcastStatus.ResumeSuspend:
				{
                    string[] args =new string[0];
                    if(this.server == null)
                        this.OnStart(args);
					break;
				}
			}

			// The base result is returned whatever the status, so the power event is never refused
			// here.
			return base.OnPowerEvent(powerStatus);
		}

		/// <summary>
		/// When implemented in a derived class, executes when the system is shutting down. Specifies what should occur immediately prior to the system shutting down.
		/// </summary>
        protected override void OnShutdown()
		{
			// OnStop is called before the base shutdown handling.
			this.OnStop();
			base.OnShutdown ();
		}

		/// <summary>
		/// When implemented in a derived class, executes when a Stop command is sent to the service by the Service Control Manager (SCM). Specifies actions to take when a service stops running.
		/// </summary>
		protected override void OnStop()
		{
			lock(this.syncRoot)
			{
				this.bSystemRestart = false;
				this.DoStop();
			}
		}

        /// <summary>
        /// Starts the watcher for automatic restart of 
        /// briritor server if the server crashes. The Watcher will
        /// be a new process and is started from AlfaSrv. 
        /// </summary>
        public void StartWatcher()
        {
            try
            {
                Process p = Process.GetCurrentProcess();
                p.EnableRaisingEvents = true;

                // The watcher executable is expected in the service's base directory.
                string watcherExe = AppDomain.CurrentDomain.BaseDirectory + "AlfaWatcher.exe";

                ProcessStartInfo startInfo = new ProcessStartInfo(watcherExe);
                startInfo.UseShellExecute = true;
                startInfo.CreateNoWindow = false;
                startInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
                // The watcher receives this process id as its only argument.
                startInfo.Arguments = Process.GetCurrentProcess().Id.ToString();
                try
                {
                    LogHelper.WriteInfo(LogSubjects.System, "Briritor Server : StartWatcher");
                    Process.Start(startInfo);
                }
                catch (Exception ex)
                {
                    LogHelper.WriteError(LogSubjects.System, "Briritor Server StartWatcher Exception",ex);
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteError(LogSubjects.System, "Briritor Server StartWatcher Exception",ex);
            }
        }

		/// <summary>
		/// Called when on server timer event.
		/// </summary>
		/// <param name="aState">The timer state.</param>
		private void OnServerTimerEvent(object aState)
		{

            if (AlfaRunTimeEnv.DebugMode)
            {
                // The counter grows by timerInterval on each tick that does not log. With 10000
                // and 100000 it logs on every 12th tick, about every 120 s, and the reset to 0
                // starts the next count.
                if (this.heartBeatTime > this.heartBeatInterval)
                {
                    LogHelper.WriteDebug(LogSubjects.System, "Debug Message: Service is alive " + DateTime.Now, null);
                    this.heartBeatTime = 0;
                }
                else
                    this.heartBeatTime += this.timerInterval;
             }

            if (this.dbControler != null)
            {
                if (this.dbControler.CheckConnection() == false)
                {
                    LogHelper.WriteInfo(LogSubjects.System, "Connection to database has been lost. Server is shutting down.");

                    //Cleanup timer
                    this.serverTimer.Dispose();
                    this.serverTimer = null;

                    //Stop the briritor service
                    ServiceController sc = new ServiceController();
                    sc.ServiceName = ServiceName;
                    sc.Stop();

                    return;
                }

            }

            // When the server reports MustStop, the timer is disposed first so no further ticks
            // run. The stop request then goes through the Service Control Manager, which calls
            // OnStop and so DoStop for the rest of the teardown.
            if (server.MustStop) // Server is stopped externally
            {
                LogHelper.WriteInfo(LogSubjects.System, "Try to stop service because server is stopped");

                this.serverTimer.Dispose();
                this.serverTimer = null;

                //Stop the briritor service
                ServiceController sc = new ServiceController();
                sc.ServiceName = ServiceName;
                sc.Stop();

                return;
            }

            // A pending system task runs a full cycle on the timer thread: DoStop, a 10 second
            // pause, the task, then DoStart. DoStart sees bSystemRestart and skips alias lookup,
            // so the same loginInfo is reused.
            if (this.server.SystemTask != null)
            {
                lock (this.syncRoot)
                {
                    this.bSystemRestart = true;

                    Trace.TraceInformation(string.Format(Tr.Translate("Briritor Server Must Stop for '{0}'"), this.server.SystemTask.Message));
                    // DoStop disposes the timer, so no other tick can run while this tick sleeps and
                    // restarts. DoStart creates a new timer.
                    this.DoStop();
                }
                Thread.Sleep(10000);
                lock (this.syncRoot)
                {
                    // A Stop during the pause clears bSystemRestart, and then no restart follows.
                    if (this.bSystemRestart)
                    {
                        try
                        {
                            this.server.ExecuteSystemTask();

                            Trace.TraceInformation("Briritor Service Restarting");
                            this.DoStart();
                        }
                        catch (Exception ex)
                        {
                            LogHelper.WriteError(LogSubjects.System, "Briritor Server cannot be started", ex);

                            //Stop the briritor service
                            ServiceController sc = new ServiceController();
                            sc.ServiceName = ServiceName;
                            sc.Stop();
                        }
                    }
                }
            }
            else
            {
                DateTime shutDownTime = server.CheckShutDownTime();
                // DateTime.MinValue means no shutdown time is scheduled.
                if (shutDownTime != DateTime.MinValue)
                {
                    TimeSpan timeToShutDown = shutDownTime.Subtract(DateTime.Now);
                    // A time now or already past triggers StopServer. A future time waits for a
                    // later tick.
                    if (timeToShutDown.TotalSeconds<=0)
                    {
                        LogHelper.WriteInfo(LogSubjects.System, "CheckShutDownTime= true. Try to stop Briritor Server");
                        this.server.StopServer();
                    }
                }
            }
		}     
    }
   
	/// <summary>
	/// Summary description for ProjectInstaller.
	/// </summary>
	[RunInstaller(true)]
	public class ProjectInstaller : System.Configuration.Install.Installer
	{
		private System.ServiceProcess.ServiceProcessInstaller serviceProcessInstaller1;
		private System.ServiceProcess.ServiceInstaller serviceInstaller1;

        protected string displayName = "";

        protected string serviceName = "";

        protected string startMode = "";

		public ProjectInstaller()
		{
            // InitInstaller must run first, because InitializeComponent copies displayName and
            // serviceName into the installer. It is virtual so a subclass can supply other names.
            this.InitInstaller();
            this.InitializeComponent();
		}


		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.serviceProcessInstaller1 = new System.ServiceProcess.ServiceProcessInstaller();
			this.serviceInstaller1 = new System.ServiceProcess.ServiceInstaller();
			// 
			// serviceProcessInstaller1
			// 
			this.serviceProcessInstaller1.Account = System.ServiceProcess.ServiceAccount.LocalSystem;
			this.serviceProcessInstaller1.Password = "";
			this.serviceProcessInstaller1.Username = "";
            this.serviceInstaller1.DisplayName = this.displayName;
			this.serviceInstaller1.ServiceName = this.serviceName;
            this.serviceInstaller1.StartType = this.GetServiceStartMode();
			// 
			// ProjectInstaller
			// 
			this.Installers.AddRange(new System.Configuration.Install.Installer[] {
																					  this.serviceProcessInstaller1, this.serviceInstaller1});

		}

        /// <summary>
        /// Inits the installer.
        /// </summary>
        protected virtual void InitInstaller()
        {
            this.displayName = "Briritor Server Service";
            this.serviceName = "AlfaSrv";
        }

        /// <summary>
        /// Gets the service start mode.
        /// </summary>
        /// <returns></returns>
        protected System.ServiceProcess.ServiceStartMode GetServiceStartMode()
        {
            // The comparison is exact and case-sensitive. An empty or any other value gives
            // Manual, and startMode stays empty unless a subclass sets it.
            if(this.startMode == "Automatic")
                return System.ServiceProcess.ServiceStartMode.Automatic;
            else
                return System.ServiceProcess.ServiceStartMode.Manual;
        }
		#endregion

		
        /// <summary>
        /// When overridden in a derived class, performs the installation.
        /// </summary>
        /// <param name="stateSaver">An <see cref="T:System.Collections.IDictionary"></see> used to save information needed to perform a commit, rollback, or uninstall operation.</param>
        public override void Install(System.Collections.IDictionary stateSaver)
        {
            base.Install(stateSaver);
            // Exceptions of the registry step are written to the console only, so a failure here
            // does not abort the installation.
            try
            {
                //Get the System Registry key.
                RegistryKey _regkeySystem=Registry.LocalMachine.OpenSubKey("System");

                //Get the key of the installed service.
                RegistryKey _regkeyControlSet=_regkeySystem.OpenSubKey("CurrentControlSet");
                RegistryKey _regkeyServices=_regkeyControlSet.OpenSubKey("Services");
                RegistryKey _regkeyLanmanServer=_regkeyServices.OpenSubKey(this.serviceInstaller1.ServiceName, true);

                //Allow the service to interact with the desktop.
                object _value=_regkeyLanmanServer.GetValue("Type");

                // The Type value is changed only when it exists and is stored as an int. The other
                // bits are kept by the OR.
                if (_value is int)
                {
                    int _value2=(int)_value;
                    _value2=_value2 | 256;
                    int _value3=_value2;
                    _regkeyLanmanServer.SetValue("Type",(object)_value3);
                }
                _regkeyLanmanServer.Close();
                _regkeyServices.Close();
                _regkeyControlSet.Close();
                _regkeySystem.Close();
            }
            catch (Exception e)
            {
                Console.WriteLine("An exception was thrown during service installation:\n" +
                    e.ToString());
            }
        }


	}
}
