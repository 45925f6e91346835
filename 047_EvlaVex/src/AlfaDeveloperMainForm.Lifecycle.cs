/*
 * Part of the main designer form that covers its lifecycle: loading, login, password reset,
 * idle-time command state and closing. On load it shows a splash picture, strips entries flagged
 * as development-only from menus and toolbars unless the mode is Developer, creates a model source
 * when MS is null, builds the property grid and hands it to a new design manager, and subscribes
 * to Application.Idle. OpenModelSource and ResetPassword both configure and start MS from login
 * data, and on failure both clear MS and restore the title from the shared caption field. devMode
 * is read throughout and decides most branches. OnApplicationIdle then keeps the toolbar and menu
 * state in step with MS until OnFormClosed unsubscribes it.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Diagnostics;
using System.Threading;

using Microsoft.Extensions.DependencyInjection;

using BellaTra;
using AlfaDesign;
using ZendeLin;
using QuanoLix;
using AlfaCore;
using AlfaCore.Design;
using AlfaCore.ModelSource.ModelSourceServices;
using PrideRen;
using EvlaVex.ParserTests;

namespace EvlaVex
{		
	public partial class AlfaDeveloperMainForm : System.Windows.Forms.Form
	{
		#region Cretor & Destructor
		
		private void OnLoad(object sender, System.EventArgs e)
		{
			// The splash is added before anything else so the content area shows it while the rest
			// of the form is being set up.
			CreateSplashScreen();

			this.Text = caption;
			RescanMenu();
			designToolBar2.Visible = false;
			toolStripParserTest.Visible = false;

			// Both limits are passed as -1 to the working-set call on the current process handle.
			AlfaWin.AlfaWin32.SetProcessWorkingSetSize(Process.GetCurrentProcess().Handle.ToInt32(), -1, -1);

            // A model source is only created and registered here when none exists yet. Its product
            // is set to Developer or ExpandWindows from devMode, and it is registered as the
            // administrative model source through the service provider.
            if (MS == null)
            {
                AlfaModelSource modelSrc = new AlfaModelSource(true)
                {
                    ServiceProvider = serviceProvider
                };
                AlfaRunTimeEnv.ModelSource = modelSrc;
                modelSrc.AlfaProduct = devMode == DeveloperMode.Developer ? AlfaProducts.Developer : AlfaProducts.ExpandWindows;
                modelSrc.ServiceProvider.GetService<IAdministrativeModelSourceAccessor>().AdministrativeModelSource = modelSrc;
            }

			designHelpManager = new AlfaDesignHelpManager(AlfaRunTimeEnv.ModelSource);

			mainPanel.Visible = false;
			designToolBar1.Visible = false;

			rightPanel.Panel1Collapsed = true;
			gridPanel.Frame  = new AlfaFramePadding(0, -1, 0, -1);
			gridPanel.Padding = new Padding(1);
			gridPanel.BorderColor = Color.FromArgb(128, 128, 128);

			gridCaptionPanel.Frame = new AlfaFramePadding(-1, -1, -1, 1);
			gridCaptionPanel.BorderColor = Color.FromArgb(128, 128, 128);

			// Must run before the design manager is created, because the grid instance is passed
			// to its constructor.
			CreatePropertyGrid();

			Application.Idle += new System.EventHandler(OnApplicationIdle);
			designManager = new AlfaDesignManager(MS, propertyGrid);
			designManager.EventHandler += new AlfaDesignEventHandler(HandleDesignEvents);
			designContainer.DesignManager = designManager;

			// The null check on MS comes first, so with no model source the expert setup is simply
			// skipped.
			if(MS != null && MS.User.IsExpert) 
			{
				InitForExpert();
			}

			// The advanced-mode item and its separator are shown only in Developer mode.
			miAdvancedMode.Visible = (devMode == DeveloperMode.Developer) ? true : false;
			fileSeparator2.Visible = (devMode == DeveloperMode.Developer) ? true : false;
		}

		private void InitForExpert()
		{
			// Expert mode removes every main-menu entry, so RescanMenu and EnableMenu find nothing
			// left to process there.
			mainMenu.Items.Clear();

			tbOpenDB.Visible = false;
			tbCloseDB.Visible = false;
			tbOpenDBEx.Visible = false;
			tbReloadAssemblies.Visible = false;

			SuspendLayout();

			InitDesigners();

			mainPanel.Visible = true;
			ResumeLayout(true);

			// The title was already set from caption in OnLoad before this runs, so this value
			// appears only where caption is assigned to Text later, such as after a failed login.
			caption = "Briritor Expand";
		}

		private void CreateSplashScreen()
		{
			splashScreen = new PictureBox();
			splashScreen.BackColor = Color.White;
			splashScreen.BackgroundImageLayout = ImageLayout.Center;
			// With Dock set to Fill, WinForms sizes and places the box to the whole content panel,
			// so this location has no visible effect.
			splashScreen.Location = new Point(87, 145);
			splashScreen.Name = "splashScreen";
			splashScreen.Dock = DockStyle.Fill;
			splashScreen.SizeMode = PictureBoxSizeMode.Zoom;
			splashScreen.TabStop = false;

			// The image is read from resources embedded in this executable's assembly and is
			// picked by devMode.
			Assembly thisExe = GetType().Module.Assembly;
			if(devMode == AlfaCore.Design.DeveloperMode.Developer)
				splashScreen.Image = AlfaEmbeddedResources.GetEmbeddedResourceAsImage(thisExe, "EvlaVex.Resources.BriritorDeveloperStudio.png");
			else 
				splashScreen.Image = AlfaEmbeddedResources.GetEmbeddedResourceAsImage(thisExe, "EvlaVex.Resources.BriritorExpand.png");
				
			SuspendLayout();
			
			mainToolStripContainer.ContentPanel.Controls.Add(splashScreen);

			ResumeLayout(true);
		}

		private void CloseDesigner()
		{
			designContainer.Clear();

			designToolBar1.Visible = false;
			designToolBar2.Visible = false;
			rightPanel.Panel1Collapsed = true;
			
			designTreeContainer.Clear();
			
			// Called last so the height is recalculated after both design toolbars have been
			// hidden.
			AdjustTopPanelHeight();
		}

		private void OnFormClosed(object sender, FormClosedEventArgs e)
		{
			// Removal works with a new delegate because delegates compare equal by target and
			// method. Without it, the static Idle event would keep this form reachable and keep
			// calling EnableMenu.
			Application.Idle -= new System.EventHandler(OnApplicationIdle);
		}

		private void CreatePropertyGrid()
		{
			propertyGrid = new BellaTra.AlfaPropertyGrid(MS);
			
			propertyGrid.AddEventTab();
			propertyGrid.CommandsVisibleIfAvailable = true;
			propertyGrid.Dock = DockStyle.Fill;
			propertyGrid.LargeButtons = false;
			propertyGrid.Name = "propertyGrid";
			propertyGrid.PropertySort = PropertySort.CategorizedAlphabetical;
			propertyGrid.Size = new Size(160, 200);
			propertyGrid.TabIndex = 1;
			propertyGrid.Text = "DesignPropertyGrid";

            propertyGrid.BackColor = Color.FromArgb(222, 222, 222);
            propertyGrid.LineColor = Color.FromArgb(222, 222, 222);
            propertyGrid.ViewBackColor = Color.White;
            propertyGrid.HelpBackColor = Color.FromArgb(222, 222, 222);
            propertyGrid.HelpForeColor = Color.FromArgb(51, 51, 51);
            gridPanel.Controls.Add(propertyGrid);
			// Index 0 is docked last in WinForms, so the Fill-docked grid takes whatever space the
			// panel's other docked children leave.
			gridPanel.Controls.SetChildIndex(propertyGrid, 0);
			propertyGrid.ShowHelp += new HelpEventHandler(ShowPropertyGridHelp);
		}

		#endregion

		#region Event Handlers

		/// <summary>
		/// Runs each time the message queue goes empty, so command states follow the model source
		/// without explicit refresh calls. Keep EnableMenu cheap.
		/// </summary>
		private void OnApplicationIdle(object sender, System.EventArgs e)
		{
			EnableMenu();
		}

		private void OnClosing(object sender, CancelEventArgs e)
		{
			if (!CanClose())
			{
				e.Cancel = true;
			}

			if (devMode == DeveloperMode.Developer)
			{
				Tr.UnregisterEnvTranslation();
			}

			designContainer.Clear();
		}

		private void EnableMenu() 
		{
			// The transaction button is enabled only while MS exists and reports an active
			// transaction.
			if(MS != null	&& MS.GetActiveTransaction() != null) 
			{
				btnOpenTransaction.Enabled = true;
			}
			else 
			{
				btnOpenTransaction.Enabled = false;
			}

			// Only AlfaDesignToolButton items on the three toolbars are asked to update
			// themselves; other tool strip items keep their state.
			for(int i = 0; i < standardToolBar.Items.Count; i++) 
			{
				if(standardToolBar.Items[i] is AlfaDesignToolButton)
					((AlfaDesignToolButton)standardToolBar.Items[i]).EnableButton();
			}
			for(int i = 0; i < designToolBar1.Items.Count; i++) 
			{
				if(designToolBar1.Items[i] is AlfaDesignToolButton)
					((AlfaDesignToolButton)designToolBar1.Items[i]).EnableButton();
			}
			for(int i = 0; i < designToolBar2.Items.Count; i++) 
			{
				if(designToolBar2.Items[i] is AlfaDesignToolButton)
					((AlfaDesignToolButton)designToolBar2.Items[i]).EnableButton();
			}

			// Top-level design menu items are handled recursively through EnableDesignMenuItem.
			for(int i = 0; i < mainMenu.Items.Count; i++) 
			{
				if(mainMenu.Items[i] is AlfaDesignMenuItem ) 
				{
					AlfaDesignMenuItem item = (AlfaDesignMenuItem)mainMenu.Items[i];
					EnableDesignMenuItem(item);
				}
			}
		}

		private void EnableDesignMenuItem(AlfaDesignMenuItem anItem) 
		{
			// The parent is updated before its children. Recursion only descends through
			// AlfaDesignMenuItem entries, so a design item nested under any other item type is
			// never reached.
			anItem.EnableItem();

			for(int dd = 0; dd < anItem.DropDownItems.Count; dd++) 
			{
				if(anItem.DropDownItems[dd] is AlfaDesignMenuItem) 
				{
					EnableDesignMenuItem((AlfaDesignMenuItem)anItem.DropDownItems[dd]);
				}
			}
		}

		private void RescanMenu()
		{
			mainMenu.SuspendLayout();
			standardToolBar.SuspendLayout();

			// The loop runs backwards because RemoveAt shifts later indices down. Items marked
			// BriritorDevelopmentOnly are removed in every mode except DeveloperMode.None. Kept
			// items are scanned recursively. Top-level separators are not checked here.
			for(int i = mainMenu.Items.Count-1; i >= 0; i--)
			{
				if(mainMenu.Items[i] is AlfaDesignMenuItem)
				{
					AlfaDesignMenuItem item = (AlfaDesignMenuItem)mainMenu.Items[i];
					if(item.BriritorDevelopmentOnly 
						&& devMode != DeveloperMode.Developer) 
					{
						mainMenu.Items.RemoveAt(i);
					}
					else
					{
						RescanMenuItem(item);
					}
				}
			}

			// Toolbar entries are not recursive. Flagged buttons and flagged separators are
			// removed outside Developer mode, and every other entry stays.
			for(int i = standardToolBar.Items.Count-1; i >= 0; i--)
			{
				if(standardToolBar.Items[i] is AlfaDesignToolButton)
				{
					if(((AlfaDesignToolButton)standardToolBar.Items[i]).BriritorDevelopmentOnly 
						&& devMode != DeveloperMode.Developer) 
					{
						standardToolBar.Items.RemoveAt(i);
					}
				}
				else if(standardToolBar.Items[i] is AlfaDesignMenuSeparator 
					&& ((AlfaDesignMenuSeparator)standardToolBar.Items[i]).BriritorDevelopmentOnly 
					&& devMode != DeveloperMode.Developer) 
				{
					standardToolBar.Items.RemoveAt(i);
				}
			}
			
			// Layout was suspended on both strips so the removals cause a single relayout each.
			mainMenu.ResumeLayout(true);
			standardToolBar.ResumeLayout(true);
		}

		private void RescanMenuItem(AlfaDesignMenuItem anItem)
		{
			// Runs backwards for the same index-shift reason as RescanMenu. A removed item takes
			// its whole subtree with it, so recursion only enters kept items, and flagged
			// separators are dropped here at every nested level.
			for(int i = anItem.DropDownItems.Count-1; i >= 0; i--) 
			{
				if(anItem.DropDownItems[i] is AlfaDesignMenuItem)
				{
					AlfaDesignMenuItem item = (AlfaDesignMenuItem)anItem.DropDownItems[i];
					if(item.BriritorDevelopmentOnly 
						&& devMode != DeveloperMode.Developer) 
					{  
						anItem.DropDownItems.RemoveAt(i);
					}
					else
					{
						RescanMenuItem(item);
					}
				}
				else if (anItem.DropDownItems[i] is AlfaDesignMenuSeparator 
					&& ((AlfaDesignMenuSeparator)anItem.DropDownItems[i]).BriritorDevelopmentOnly 
					&& devMode != DeveloperMode.Developer) 
				{  
					anItem.DropDownItems.RemoveAt(i);
				}
			}
		}

		private void RescanTrees()
		{
			// The object cast forces a reference null test and bypasses any == overload on the
			// tree type. Each tree has its own try block, so one failing rescan does not stop the
			// others; failures only reach the debug log.
			if((object)clsTree != null) 
			{
				try
				{
					clsTree.RescanTree(null);
				}
				catch(Exception ex)
				{
					LogHelper.WriteDebug(LogSubjects.Presentation, ex.Message, ex);
				}
			}

			if((object)adminTree != null) 
			{
				try
				{
					adminTree.RescanTree(null);
				}
				catch(Exception ex)
				{
					LogHelper.WriteDebug(LogSubjects.Presentation, ex.Message, ex);
				}
			}

			if((object)pmTree != null) 
			{
				try
				{
					pmTree.RescanTree(null);
				}
				catch(Exception ex)
				{
					LogHelper.WriteDebug(LogSubjects.Presentation, ex.Message, ex);
				}
			}

			if((object)appTree != null) 
			{
				try
				{
					appTree.RescanTree(null);
				}
				catch(Exception ex)
				{
					LogHelper.WriteDebug(LogSubjects.Presentation, ex.Message, ex);
				}
			}

			if((object)reportTree != null) 
			{
				try
				{
					reportTree.RescanTree(null);
				}
				catch(Exception ex)
				{
					LogHelper.WriteDebug(LogSubjects.Presentation, ex.Message, ex);
				}
			}

			if((object)pubTree != null) 
			{
				try
				{
					pubTree.RescanTree(null);
				}
				catch(Exception ex)
				{
					LogHelper.WriteDebug(LogSubjects.Presentation, ex.Message, ex);
				}
			}

			if((object)wfTree != null) 
			{
				try
				{
					wfTree.RescanTree(null);
				}
				catch(Exception ex)
				{
					LogHelper.WriteDebug(LogSubjects.Presentation, ex.Message, ex);
				}
			}

			if((object)eventTree != null) 
			{
				try
				{
					eventTree.RescanTree(null);
				}
				catch(Exception ex)
				{
					LogHelper.WriteDebug(LogSubjects.Presentation, ex.Message, ex);
				}
			}

			if((object)dgrmTree != null) 
			{
				try
				{
					dgrmTree.RescanTree(null);
				}
				catch(Exception ex)
				{
					LogHelper.WriteDebug(LogSubjects.Presentation, ex.Message, ex);
				}
			}

			if((object)adifTree != null) 
			{
				try
				{
					adifTree.RescanTree(null);
				}
				catch(Exception ex)
				{
					LogHelper.WriteDebug(LogSubjects.Presentation, ex.Message, ex);
				}
			}

			if((object)qsolTree != null) 
			{
				try
				{
					qsolTree.RescanTree(null);
				}
				catch(Exception ex)
				{
					LogHelper.WriteDebug(LogSubjects.Presentation, ex.Message, ex);
				}
			}

		}

		private void SetStatusBar(AlfaMSAlias alias)
		{
			string text = "";

			// The opening bracket is in the translated format and the closing one is appended to
			// the display text, so a display text of "Prod" gives "[Alias = Prod]" when the
			// translation keeps the placeholder.
			text = string.Format(Tr.Translate("[Alias = {0}"), alias.DisplayText + "]");
			
			statusBar.SetStandardText1(text);
			// Refresh repaints synchronously, so the new alias text shows even while the UI thread
			// stays busy.
			Refresh();
		}

		private bool OpenModelSource(AlfaLoginInfo loginInfo)
		{
			if(loginInfo.Verbose) System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;

			// All checks start off and are switched on again inside the try only outside Developer
			// mode.
			MS.ClearErrors();
			MS.CheckDbCompatibility = false;
			MS.CheckProductVersion  = false;

            AlfaRunTimeEnv.InitAssemblyManager();

			MS.AlfaProduct = (devMode == DeveloperMode.Developer) ? AlfaProducts.Developer : AlfaProducts.ExpandWindows;
			MS.ServiceProvider = serviceProvider;

			try
			{
				password = loginInfo.Password;
				
				AlfaMSAliasManager aliasMgr	= new AlfaMSAliasManager();
				aliasMgr.ReadXml();
				// The server alias is looked up by name in the alias list read from XML.
				MS.ServerAlias = aliasMgr.Aliases.FindByName(loginInfo.Alias.ApplicationServer.ServerAlias);

				if(devMode == DeveloperMode.Developer)
				{
					// In Developer mode the login skips the password check and is flagged as a
					// developer login.
					loginInfo.IsCheckPassword = false;
					loginInfo.IsDeveloper = true;
				}
				else 
				{
					MS.CheckDbCompatibility = true;
					MS.CheckProductVersion  = true;
				}

				MS.Start(loginInfo, true, true , true);
			}
			catch(Exception exp)
			{
				// Start failures are handled here: the cursor, title and menus are restored, the
				// error is shown, MS is cleared and false is returned.
				Cursor.Current = Cursors.Default;
                
                base.Text = caption;
                RescanMenu();
				
				AlfaGui.ShowError(exp.Message);
				MS.Clear();
				return false;
			}

			// Check if user can open Briritor Expand
			if(devMode == DeveloperMode.Developer && !MS.User.HasExpandAccess) 
			{
				throw new AlfaSolutionException(string.Format(Tr.Translate("You do not have the access permissions required to open {0} with Briritor Expand."), MS.Alias.Name));
			}

			MS.CreateExpandManager(devMode);

			IxviDexInfo.CurrentUser = MS.User.Name;
			// The named thread slot holds the user name only for the calling thread.
			Thread.SetData(Thread.GetNamedDataSlot("ALFA_CURRENT_USER"), MS.User.Name);

			if(devMode == DeveloperMode.Developer) 
			{
				MS.SetNativeCulture();
			}
              
			SuspendLayout();
			mainPanel.Visible = true;
			ResumeLayout(true);

			webAppManager = new AlfaWebAppManager(MS);

			var presentationApp = new AlfaPresentationApp(MS);
		    MS.PresentationApp = presentationApp;

			// Culture choice: the default base culture. In Briritor mode, the config culture is
			// used instead, and that is replaced by the last Expand login culture when it is not
			// invariant and still exists in MMCultures.
			int initialCultureId = MS.MultiCultureManager.DefaultCulture.BaseCulture;
			if(devMode == DeveloperMode.Developer) 
			{
				initialCultureId = MS.MultiCultureManager.DefaultCulture.ConfigCulture;
				if (MS.User.LastExpandLoginCulture != AlfaMultiCultureManager.Invariant && MS.MultiCultureManager.MMCultures.Find(MS.User.LastExpandLoginCulture) != null) 
				{
					initialCultureId = MS.User.LastExpandLoginCulture;
				}

				AlfaRunTimeEnv.LicenseManager.LoginUser(MS, MS.User);
			}

			InitCultures(initialCultureId);

			// With no validation state, the null-conditional comparison is false and login
			// continues. The throw comes after cultures are initialised but before the designers.
			if(MS.User.LicenseValidationState?.Result == AlfaLicenseValidationState.Results.MaxConcurrentLicenseUsersReached)
			{
				throw new AlfaLicenseException(AlfaError.MaxLicenseInstancesReachedError);
            }

			InitDesigners();

			// Change tracking starts only in Developer mode when the alias asks for it; the notify
			// icon is shown alongside it.
			if(devMode == DeveloperMode.Developer && MS.Alias.TrackMMChanges) 
			{
				mmChangesTracker = new AlfaMMChangesTracker(MS);
				mmChangesTracker.MMChanged += OnMMChanged;
				mmChangesTracker.Start();
				notifyIcon.Visible = true;
			}

            if (devMode == DeveloperMode.Developer)
            {
                try
                {
                    // A web app manager failure is shown but does not abort the login.
                    webAppManager.Init();
                }
                catch (Exception exp)
                {
                    AlfaGui.ShowError(exp.Message);
                }
            }

			// Errors collected by MS during startup are reported together, one per line.
			var errs = MS.GetErrors();
			if(errs.Count > 0) 
			{
				AlfaGui.ShowError(errs.ToString("\r\n"));
			}

			SetStatusBar(loginInfo.Alias);

			if(devMode == DeveloperMode.Developer && MS.LicenseManager.SupportWorkspace_Design) 
			{
				SelectCurrentWorkspace();
			}

			try 
			{
				// The previous tag is restored only if it is still among the rescanned metamodel
				// tags. Any failure here is logged and the login still succeeds.
				string lastState = IxviDexInfo.CurrentTag;
				AlfaMMDesignManager.RescanTags(AlfaRunTimeEnv.ModelSource, MS.ExpandManager.MetaModelTags);
				if(!string.IsNullOrEmpty(lastState) && MS.ExpandManager.MetaModelTags.Contains(lastState))
				{
					MS.ExpandManager.Tag = lastState;
				}
			}
			catch(Exception ex)
			{
				LogHelper.WriteDebug(LogSubjects.Presentation, ex.Message, ex);
			}
			// Called after the tag is restored, because the status text can show the current tag.
			SetDBInfoStatus();


			if (devMode == DeveloperMode.Developer)
			{
				toolStripParserTest.Visible = true;
				toolStripParserTest.Enabled = true;
			}

			return true;
		}

        private bool ResetPassword(AlfaLoginInfo loginInfo)
		{
			System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;
			
			// The model source is started with system-administrator login data built from the same
			// alias, not with the user's own credentials.
			AlfaLoginInfo adminLoginInfo = AlfaLoginInfo.CreateSysAdminLoginInfo(loginInfo.Alias);
			
			MS.ClearErrors();
			MS.CheckDbCompatibility = false;
			MS.CheckProductVersion  = false;

			MS.ServiceProvider = serviceProvider;

			try
			{
				password = loginInfo.Password;

				// An empty server alias name leaves MS without a server alias instead of searching
				// for one.
				if(!string.IsNullOrEmpty(loginInfo.Alias.ApplicationServer.ServerAlias)) 
				{
					AlfaMSAliasManager aliasMgr  = new AlfaMSAliasManager();
					aliasMgr.ReadXml();
					MS.ServerAlias = aliasMgr.Aliases.FindByName(loginInfo.Alias.ApplicationServer.ServerAlias);
				}
				else 
				{
					MS.ServerAlias = null;
				}

				if(devMode == DeveloperMode.Developer)
				{
					loginInfo.IsCheckPassword = false;
					loginInfo.IsDeveloper = true;
				}
				else 
				{
					MS.CheckDbCompatibility = true;
					MS.CheckProductVersion  = true;
				}

				MS.Start(adminLoginInfo, true, true, false);

				LogHelper.WriteInfo(LogSubjects.Presentation, Tr.Translate("---------------  Forgot Password Action Started."));

				AlfaUser user = MS.UserManager.ReadUser(loginInfo.Username);
				// Both the unknown-user case and the locked case throw into this method's own
				// catch, so the caller only sees false. A lockout applies only when
				// MaxFailedLogins is above zero: with a maximum of 3 and a count of 3 the account
				// counts as locked, and a maximum of 0 disables the test.
				if(user == null) 
				{
					string err = Tr.Translate("The user name you entered is not valid");
					LogHelper.WriteError(LogSubjects.Presentation, err);
					throw new Exception(err);
				}
				else if(MS.Alias.ServerOptions.MaxFailedLogins > 0 && user.FailedLoginCount >= MS.Alias.ServerOptions.MaxFailedLogins) 
				{
					string err = Tr.Translate("The user account has been locked. Please contact your system administrator.");
					LogHelper.WriteError(LogSubjects.Presentation, err);
					throw new Exception(err);
				}

				MS.UserManager.CreateActivationMail(user.Reference);
				LogHelper.WriteInfo(LogSubjects.Presentation, Tr.Translate("---------------  Forgot Password Action Finished."));
				return true;
			}
			catch(Exception exp)
			{
				Cursor.Current = Cursors.Default;

				// The failure reason goes only to the debug log; no message box is shown from
				// here.
				LogHelper.WriteDebug(LogSubjects.Presentation, exp.Message);

				base.Text = caption;

				MS.Clear();
				LogHelper.WriteInfo(LogSubjects.Presentation, Tr.Translate("---------------  Forgot Password Action Finished."));
				return false;
			}
		}

		private void SetDBInfoStatus()
		{
			// Nothing is written unless a database is open. Priority runs from a MASTER-prefixed
			// alias in Developer mode, to the tag, to the configuration, and the first match
			// returns. For example, alias "MASTER_01" in Developer mode shows MASTER even when a
			// tag is set.
			if(MS.DB != null && MS.DB.IsOpen()) 
			{
				if(devMode == DeveloperMode.Developer && MS.Alias.Name.StartsWith("MASTER")) 
				{
					statusBar.SetDBInfo("MASTER", true);
					return;
				}

				if(!string.IsNullOrWhiteSpace(MS.ExpandManager.Tag)) 
				{
					statusBar.SetDBInfo(Tr.Translate("Tag") + ": " + MS.ExpandManager.Tag);
					return;
				}

				if(!string.IsNullOrWhiteSpace(MS.MultiConfigManager.CurrentConfig)) 
				{
					// Unlike the two cases above, the configuration goes to the second standard
					// text rather than the database info field.
					statusBar.SetStandardText2(Tr.Translate("Configuration") + ": " + MS.MultiConfigManager.CurrentConfig);
				}
			}
		}
		#endregion 

		
		private void RunApplication()
		{
			try
			{
				string profile = "";
				// A SwitchOnce profile uses the current profile's name; otherwise the configured
				// startup application is used, and an empty one stops with a warning.
				if(MS.User.CurrentProfile.UserActivityType == FunctionUsageType.SwitchOnce)
				{
					profile = MS.User.CurrentProfile.Name;
				}
				else 
				{
					profile = MS.EnvOptions.StartupApplication;

					if(profile == "") 
					{
						AlfaGui.ShowWarning("Startup Profile is not defined");
						return;
					}
				}

				string appPath = "Design";
				// The design web page is opened with the app path, user name and profile passed as
				// query parameters.
				designManager.OpenWebAppDesignPage("?Design_RunApplication=" + appPath + "&UserName=" + MS.User.Name + "&UserProfile=" + profile);
			}
			catch(Exception ex)
			{
				AlfaGui.ShowError(this, ex);
			}
		}

        void TsBtnOldParser_Click( object sender, EventArgs e )
        {
			// The program is expected at Parser\Old\OldParser.exe under the application base
			// directory; if it is missing, an error is shown and nothing starts.
			var programPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Parser\\Old");
			programPath = Path.Combine(programPath, "OldParser.exe");
			var programFile = new FileInfo(programPath);

			if (!programFile.Exists)
			{
				AlfaGui.ShowError(Tr.Translate("Old parser test programm not found."));
				return;
			}

			// ArgumentList passes the connection string as one argument, with quoting applied to
			// that entry. The started process is not kept or awaited.
			ProcessStartInfo startInfo = new ProcessStartInfo(programPath)
			{
				WindowStyle = ProcessWindowStyle.Normal,
				ArgumentList = { ParserTestHelper.GetConnectionString() },
			};
            
			Process.Start(startInfo);
			
        }
    }
}
