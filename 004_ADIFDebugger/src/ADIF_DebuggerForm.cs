/*
 * Shows an import or export scheme as a tree and runs it step by step under a debugger, or in one
 * pass without stops. In interactive use, the constructor stores the model source and scheme,
 * OnLoad builds the tree, and the Start button configures an ADIF_Import or ADIF_Export and
 * launches it on a background thread. Two UI timers poll that thread: debugTimer waits for the
 * next pause and highlights the matching tree node, and threadTimer waits for the thread to end
 * and then shows the log and resets the buttons. Step, stop, detach and run-to-cursor resume the
 * paused process through ContinueProcess. Callers outside the UI instead use CreateSchemeTreeRun
 * and then Run, which executes the process on the calling thread and reads the session log and
 * status back.
 */
using System;
using System.IO;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

using AlfaCore;
using BellaTra;
using QuanoLix;
using AlfaCore.Design;
using BellaTra.SpecialControls;

namespace ADIF_Debugger
{
	public partial class ADIF_DebuggerForm : AlfaResizeableForm
	{
		/// <summary>
		/// Filled by Run from the LOG column of the session row; in run mode, export download
		/// errors are appended here instead of being shown in a dialog.
		/// </summary>
		private string log = "";
		/// <summary>
		/// Filled by Run from the STATUS column of the session row.
		/// </summary>
		private string runStatus = "";
		/// <summary>
		/// Input file for an import or result file for an export on the Run path; a caller may
		/// preset it through FileName to skip the file dialog.
		/// </summary>
		private string fileName = "";
		/// <summary>
		/// Builds only the controls: scheme and args stay null and no timers exist, so OnLoad
		/// disables the whole form.
		/// </summary>
		public ADIF_DebuggerForm()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Interactive constructor: both polling timers are created here, and the start methods
		/// rely on them.
		/// </summary>
		public ADIF_DebuggerForm(AlfaModelSource aMS, ADIF_Scheme aScheme)
		{
			InitializeComponent();
			TranslateControls();
			ms = aMS;
			scheme = aScheme;
			args = new ADIF_Arguments();
			args.Scheme = aScheme.Name;
			this.Text = Tr.Translate("ADIF Debugger");
			CreateDebugTimer();
			CreateThreadTimer();
		}
		/// <summary>
		/// A non-empty runMode marks use through CreateSchemeTreeRun and Run; in that case no
		/// timers are created.
		/// </summary>
		public ADIF_DebuggerForm(AlfaModelSource aMS, ADIF_Scheme aScheme, string runMode)
		{
			InitializeComponent();
			TranslateControls();
			ms = aMS;
			scheme = aScheme;
			args = new ADIF_Arguments();
			args.Scheme = aScheme.Name;
			this.Text = Tr.Translate("ADIF Debugger");
			this.runMode = runMode;
			// The timers are built only for interactive use, where the debug thread must be
			// polled.
			if (string.IsNullOrEmpty(this.runMode))
			{
				CreateDebugTimer();
				CreateThreadTimer();
			}
		}

		/// <summary>
		/// Set to true by the Run path when the user dismisses the file dialog, so the caller can
		/// tell a cancel from a finished run.
		/// </summary>
		public bool RunCanceled
		{
			get { return runCanceled; }
			set { runCanceled = value; }
		}
		public ADIF_Process Process
		{
			get { return process; }
			set { process = value; }
		}
		public string Log
		{
			get { return log; }
			set { log = value; }
		}
		public string ExportFile
		{
			get { return exportFile; }
			set { exportFile = value; }
		}
		public string FileName
		{
			get { return fileName; }
			set { fileName = value; }
		}
		public string RunStatus
		{
			get { return runStatus; }
			set { runStatus = value; }
		}
		/// <summary>
		/// InitializeComponent assigns untranslated texts, so this must run after it to replace
		/// every visible caption with its Tr.Translate version.
		/// </summary>
		private void TranslateControls()
		{
			this.Text = Tr.Translate("ADIF Debugger");
			miDebug.Text = Tr.Translate("Debug");
			miDebugStart.Text = Tr.Translate("Start Debugging");
			miDebugStop.Text = Tr.Translate("Stop Debugging");
			miDebugStepOver.Text = Tr.Translate("Perform Next Execution Step");
			miDebugDetach.Text = Tr.Translate("Detach All");
			btnDebugStart.Text = Tr.Translate("Start Debugging");
			btnDebugStepOver.Text = Tr.Translate("Perform Next Execution Step");
			btnDebugStop.Text = Tr.Translate("Stop Debugging");
			btnDebugDetach.Text = Tr.Translate("Detach All");
			btnShowDefinition.Text = Tr.Translate("Show Definition");
			btnNewSql.Text = Tr.Translate("New SQL...");
			btnRunSql.Text = Tr.Translate("Execute SQL");
		}
		public ADIF_Arguments ImportArgs
		{
			get { return args; }
			set { args = value; }
		}
		/// <summary>
		/// The debug window is added before the scheme check, so it exists even on a disabled form;
		/// HandleDebugEvent and the stop and detach handlers write into it.
		/// </summary>
		private void OnLoad(object sender, EventArgs e)
		{
			debugWnd = new ADIF_DebugWindow();
			debugWnd.Text = Tr.Translate("Debug Window");
			winContainer.AddPage(debugWnd, false, true);

			// so if import scheme drag & drop'ed
			if (scheme == null || args == null)
			{
				Enabled = false;
				return;
			}
			// create tree
			CreateSchemeTree();
			EnableDebugStart(true);
		}
		/// <summary>
		/// Recursively resets the state icon of the node and all its descendants to "Empty",
		/// clearing the current-step marker after a run ends.
		/// </summary>
		private void ClearDebugIcons(TreeNode aNode)
		{
			aNode.StateImageKey = "Empty";
			for (int i = 0; i < aNode.Nodes.Count; i++)
				ClearDebugIcons((TreeNode)aNode.Nodes[i]);
		}
		/// <summary>
		/// Creates the root node tagged with the scheme itself; SetDebugNode later finds nodes by
		/// comparing tags with the object the process pauses on. An empty scheme name is shown as
		/// "Import".
		/// </summary>
		public void CreateSchemeTree()
		{
			string wfName = scheme.Name;
			if (wfName.Equals(""))
				wfName = "Import";
			schemeNode = treeView.Nodes.Add(wfName);
			schemeNode.Tag = scheme;
			string menuPic = GetAdifExplNodePicture(schemeNode.Tag);
			if (scheme is ADIF_ImportScheme)
			{
				if (string.IsNullOrEmpty(menuPic))
					menuPic = "ImportScheme";
				schemeNode.ImageKey = menuPic;
			}
			else
			{
				if (string.IsNullOrEmpty(menuPic))
					menuPic = "ExportScheme";
				schemeNode.ImageKey = menuPic;
			}
			// The root keeps the same icon when selected, and its state icon starts blank.
			schemeNode.SelectedImageKey = schemeNode.ImageKey;
			schemeNode.StateImageKey = "Empty";
			// Import and export schemes have different item types, so each gets its own builder.
			if (scheme is ADIF_ImportScheme)
				CreateImportTree();
			else
				CreateExportTree();
		}

		/// <summary>
		/// Returns "" for a null object so every caller falls back to its own default image key.
		/// </summary>
		private string GetAdifExplNodePicture(object anObject)
		{
			if (anObject == null)
				return "";
			return ExpandUtils.GetAdifExplNodePicture(anObject);
		}

		/// <summary>
		/// Adds, in order: each set with its OnActivate DML commands and its entries, or each
		/// top-level entry; then the workflows; then the End node; then the table folders. The tree
		/// is expanded before the table folders are added, so those folders start collapsed.
		/// </summary>
		private void CreateImportTree()
		{
			ADIF_ImportScheme importScheme = (ADIF_ImportScheme)scheme;
			// create set/entry nodes
			for (int i = 0; i < importScheme.Items.Count; i++)
			{
				// The type checks are separate ifs, not else-ifs, so a set matching several types
				// keeps the icon of the last one that matches.
				if (importScheme.Items[i] is ADIF_ImportSet)
				{
					ADIF_ImportSet set = (ADIF_ImportSet)importScheme.Items[i];
					TreeNode setNode = schemeNode.Nodes.Add(set.Name);
					setNode.Tag = set;
					if (set is ADIF_DatabaseImportSet)
					{
						string menuPic = GetAdifExplNodePicture(setNode.Tag);
						if (string.IsNullOrEmpty(menuPic))
							menuPic = "DB";
						setNode.ImageKey = menuPic;
						setNode.SelectedImageKey = menuPic;
					}
					if (set is ADIF_ADImportSet)
					{
						string menuPic = GetAdifExplNodePicture(setNode.Tag);
						if (string.IsNullOrEmpty(menuPic))
							menuPic = "ActiveDirectory";
						setNode.ImageKey = menuPic;
						setNode.SelectedImageKey = menuPic;
					}
					if (set is ADIF_XmlImportSet)
					{
						string menuPic = GetAdifExplNodePicture(setNode.Tag);
						if (string.IsNullOrEmpty(menuPic))
							menuPic = "XML";
						setNode.ImageKey = menuPic;
						setNode.SelectedImageKey = menuPic;
					}
					if (set is ADIF_FileImportSet)
					{
						string menuPic = GetAdifExplNodePicture(setNode.Tag);
						if (string.IsNullOrEmpty(menuPic))
							menuPic = "FileSource";
						setNode.ImageKey = menuPic;
						setNode.SelectedImageKey = menuPic;
					}
					setNode.StateImageKey = "Empty";
					// Only OnActivate commands of DML type are listed under a set.
					ADIF_SqlCommandArray cmds = set.SqlCommands.GetByType("OnActivate", ADIF_SqlCommandType.DMLStatement);
					CreateCommandNodes(setNode, cmds);
					for (int j = 0; j < set.Entries.Count; j++)
						CreateEntryNode(setNode, set.Entries[j]);
				}
				else if (importScheme.Items[i] is ADIF_ImportEntry)
					CreateEntryNode(schemeNode, (ADIF_ImportEntry)importScheme.Items[i]);
			} //for (int i ...
			// Workflow entries come after all items, each with its own OnActivate DML commands.
			for (int i = 0; i < importScheme.Workflows.Count; i++)
			{
				ADIF_WorkflowEntry wfEntry = importScheme.Workflows[i];
				TreeNode wfNode = schemeNode.Nodes.Add(wfEntry.Name);
				wfNode.Tag = wfEntry;
				string menuPic = GetAdifExplNodePicture(wfNode.Tag);
				if (string.IsNullOrEmpty(menuPic))
					menuPic = "WorkflowTemplate";
				wfNode.ImageKey = menuPic;
				wfNode.SelectedImageKey = menuPic;
				wfNode.StateImageKey = "Empty";
				ADIF_SqlCommandArray cmds = wfEntry.SqlCommands.GetByType("OnActivate", ADIF_SqlCommandType.DMLStatement);
				CreateCommandNodes(wfNode, cmds);
			}
			// The End node has no Tag; HandleDebugEvent selects it by calling SetDebugNode with
			// null, which matches this null tag.
			endNode = schemeNode.Nodes.Add(Tr.Translate("End"));
			endNode.ImageKey = "DebugEnd";
			endNode.SelectedImageKey = "DebugEnd";
			endNode.StateImageKey = "Empty";
			// create temp table nodes;
			schemeNode.ExpandAll();
			CreateTableNodes(schemeNode);
			treeView.SelectedNode = schemeNode;
			schemeNode.EnsureVisible();
		}
		/// <summary>
		/// Lays out an entry's children in run order: OnStart methods, OnStart DML commands, the
		/// body, OnComplete DML commands, then OnComplete methods.
		/// </summary>
		private void CreateEntryNode(TreeNode aParentNode, ADIF_Entry anEntry)
		{
			TreeNode entryNode = aParentNode.Nodes.Add(anEntry.Name);
			entryNode.Tag = anEntry;
			string menuPic = GetAdifExplNodePicture(entryNode.Tag);
			if (string.IsNullOrEmpty(menuPic))
				menuPic = "DataEntry";
			entryNode.ImageKey = menuPic;
			entryNode.SelectedImageKey = menuPic;
			entryNode.StateImageKey = "Empty";
			CreateMethodNodes(entryNode, anEntry, "OnStart");
			CreateCommandNodes(entryNode, anEntry.SqlCommands.GetByType("OnStart", ADIF_SqlCommandType.DMLStatement));
			CreateCommandNodes(entryNode, anEntry.SqlCommands.GetByType("OnStart", ADIF_SqlCommandType.DMLStatement));
			CreateEntryBody(entryNode, anEntry);
			CreateCommandNodes(entryNode, anEntry.SqlCommands.GetByType("OnComplete", ADIF_SqlCommandType.DMLStatement));
			CreateCommandNodes(entryNode, anEntry.SqlCommands.GetByType("OnComplete", ADIF_SqlCommandType.DMLStatement));
			CreateMethodNodes(entryNode, anEntry, "OnComplete");
		}
		/// <summary>
		/// Adds one node per command, labelled "Name (Type)" and tagged with the command so that a
		/// pause on it can be located.
		/// </summary>
		private void CreateCommandNodes(TreeNode aParentNode, ADIF_SqlCommandArray commands)
		{
			for (int i = 0; i < commands.Count; i++)
			{
				ADIF_SqlCommand Cmd = commands[i];
				TreeNode CmdNode = aParentNode.Nodes.Add(Cmd.Name + " (" + Cmd.Type + ")");
				CmdNode.Tag = Cmd;
				string menuPic = GetAdifExplNodePicture(CmdNode.Tag);
				if (string.IsNullOrEmpty(menuPic))
					menuPic = "Command";
				CmdNode.ImageKey = menuPic;
				CmdNode.SelectedImageKey = menuPic;
				CmdNode.StateImageKey = "Empty";
			}
		}
		/// <summary>
		/// Adds only the methods whose Type string equals aMethodType exactly, for example
		/// "OnStart"; other methods are skipped.
		/// </summary>
		private void CreateMethodNodes(TreeNode aParentNode, ADIF_Entry anEntry, string aMethodType)
		{
			for (int i = 0; i < anEntry.Methods.Count; i++)
			{
				AlfaMethod method = anEntry.Methods[i];
				if (method.Type.Equals(aMethodType))
				{
					TreeNode methodNode = aParentNode.Nodes.Add(method.Name + " (" + method.Type + ")");
					methodNode.Tag = method;
					string menuPic = GetAdifExplNodePicture(methodNode.Tag);
					if (string.IsNullOrEmpty(menuPic))
						menuPic = "Method";
					methodNode.ImageKey = menuPic;
					methodNode.SelectedImageKey = menuPic;
					methodNode.StateImageKey = "Empty";
				}
			}
		}
		/// <summary>
		/// Body order: OnProcess methods, DataUpload DML commands, DataBind and DataExport commands
		/// of any type, then relations.
		/// </summary>
		private void CreateEntryBody(TreeNode aParentNode, ADIF_Entry anEntry)
		{
			CreateMethodNodes(aParentNode, anEntry, "OnProcess");
			// create load commands
			ADIF_SqlCommandArray cmds = anEntry.SqlCommands.GetByType("DataUpload", ADIF_SqlCommandType.DMLStatement);
			for (int i = 0; i < cmds.Count; i++)
				CreateSqlCommandNode(aParentNode, cmds[i]);
			cmds = anEntry.SqlCommands.GetByType("DataBind");
			for (int i = 0; i < cmds.Count; i++)
				CreateSqlCommandNode(aParentNode, cmds[i]);
			cmds = anEntry.SqlCommands.GetByType("DataExport");
			for (int i = 0; i < cmds.Count; i++)
				CreateSqlCommandNode(aParentNode, cmds[i]);
			// create relations
			for (int i = 0; i < anEntry.Relations.Count; i++)
			{
				ADIF_Relation rel = anEntry.Relations[i];
				TreeNode relNode = aParentNode.Nodes.Add(rel.Name);
				relNode.Tag = rel;
				string menuPic = GetAdifExplNodePicture(relNode.Tag);
				if (string.IsNullOrEmpty(menuPic))
					menuPic = "Relation";
				relNode.ImageKey = menuPic;
				relNode.SelectedImageKey = menuPic;
				relNode.StateImageKey = "Empty";
			}
		}
		/// <summary>
		/// Recursive: when a command can have sub-commands, each one becomes a child node built the
		/// same way, to any depth.
		/// </summary>
		private void CreateSqlCommandNode(TreeNode aParentNode, ADIF_SqlCommand aCmd)
		{
			TreeNode cmdNode = aParentNode.Nodes.Add(aCmd.Name + "(" + aCmd.Type + ")");
			cmdNode.Tag = aCmd;
			string menuPic = GetAdifExplNodePicture(cmdNode.Tag);
			if (string.IsNullOrEmpty(menuPic))
				menuPic = "Command";
			cmdNode.ImageKey = menuPic;
			cmdNode.SelectedImageKey = menuPic;
			cmdNode.StateImageKey = "Empty";
			if (aCmd.CanHaveSubCommands)
			{
				for (int i = 0; i < aCmd.SqlCommands.Count; i++)
					CreateSqlCommandNode(cmdNode, aCmd.SqlCommands[i]);
			}
		}
		/// <summary>
		/// Adds two folders. "Class Tables" holds RELATIONS and every class that has a table,
		/// sorted by name. "Temporary Tables" holds the argument table first, then the sorted temp
		/// tables of runtime-active import entries. Table nodes are tagged ADIF_Debug_Table for
		/// OnNewSql and the context menu.
		/// </summary>
		private void CreateTableNodes(TreeNode aSchemeNode)
		{
			if (aSchemeNode == null)
				return;
			TreeNode classTablesNode = aSchemeNode.Nodes.Add(Tr.Translate("Class Tables"));
			classTablesNode.Tag = "ClassTables";
			string menuPic = GetAdifExplNodePicture(classTablesNode.Tag);
			if (string.IsNullOrEmpty(menuPic))
				menuPic = "Folder";
			classTablesNode.ImageKey = menuPic;
			classTablesNode.SelectedImageKey = menuPic;
			TreeNode relationsTable = classTablesNode.Nodes.Add("RELATIONS");
			// The tag is still null at this point, so the lookup returns "" and the default
			// "Table" icon is used.
			menuPic = GetAdifExplNodePicture(relationsTable.Tag);
			if (string.IsNullOrEmpty(menuPic))
				menuPic = "Table";
			relationsTable.ImageKey = menuPic;
			relationsTable.SelectedImageKey = menuPic;
			relationsTable.Tag = new ADIF_Debug_Table("RELATIONS");
			AlfaStrArray sortBuf = new AlfaStrArray(1000);
			for (int i = 0; i < ms.Classes.Count; i++)
			{
				AlfaClass cls = ms.Classes[i];
				if (cls.HasTable)
					sortBuf.Add(cls.Name);
			}
			sortBuf.Sort();
			for (int i = 0; i < sortBuf.Count; i++)
			{
				// Names are looked up again after sorting; a name with no class is skipped.
				AlfaClass cls = ms.FindClassByName(sortBuf[i]);
				if (cls == null)
					continue;
				// Label example: class Person with table T_PERSON shows as "Person  [T_PERSON]",
				// with two spaces before the bracket.
				string tblName = cls.Name + "  [" + cls.DBTableName + "]";
				TreeNode clsNode = classTablesNode.Nodes.Add(tblName);
				// As with RELATIONS, the tag is assigned only after the picture lookup, so this
				// lookup sees null.
				menuPic = GetAdifExplNodePicture(clsNode.Tag);
				if (string.IsNullOrEmpty(menuPic))
					menuPic = "Table";
				clsNode.ImageKey = menuPic;
				clsNode.SelectedImageKey = menuPic;
				clsNode.Tag = new ADIF_Debug_Table(cls);
			} //for (int i
			// temporary table names
			TreeNode tempTablesNode = aSchemeNode.Nodes.Add(Tr.Translate("Temporary Tables"));
			tempTablesNode.Tag = "TempTables";
			menuPic = GetAdifExplNodePicture(tempTablesNode.Tag);
			if (string.IsNullOrEmpty(menuPic))
				menuPic = "Folder";
			tempTablesNode.ImageKey = menuPic;
			tempTablesNode.SelectedImageKey = menuPic;
			sortBuf.Clear();
			// Export schemes add no entry temp tables; only the argument table below can appear
			// for them.
			if (scheme is ADIF_ImportScheme)
			{
				ADIF_ImportEntryArray entries = ((ADIF_ImportScheme)scheme).GetAllEntries();
				if (entries.Count > 0)
				{
					for (int i = 0; i < entries.Count; i++)
					{
						// Entries that are not runtime-active, or that have no temp table name,
						// add nothing.
						if (entries[i].IsRuntimeActive)
							if (!string.IsNullOrEmpty(entries[i].TempDBTable))
								sortBuf.Adjoin(entries[i].TempDBTable);
					}
				}
			}
			sortBuf.Sort();
			// Inserted at index 0 after sorting, so the argument table always stays at the top of
			// the folder.
			if (!string.IsNullOrEmpty(scheme.ArgTableName))
				sortBuf.Insert(0, scheme.ArgTableName);
			for (int i = 0; i < sortBuf.Count; i++)
			{
				TreeNode tblNode = tempTablesNode.Nodes.Add(sortBuf[i]);
				tblNode.Tag = new ADIF_Debug_Table(sortBuf[i]);
				menuPic = GetAdifExplNodePicture(tblNode.Tag);
				if (string.IsNullOrEmpty(menuPic))
					menuPic = "Table";
				tblNode.ImageKey = menuPic;
				tblNode.SelectedImageKey = menuPic;
			}
		}
		/// <summary>
		/// Mirrors CreateImportTree for export sets and entries; export schemes get no workflow
		/// nodes.
		/// </summary>
		private void CreateExportTree()
		{
			ADIF_ExportScheme exportScheme = (ADIF_ExportScheme)scheme;
			// create set/entry nodes
			for (int i = 0; i < exportScheme.Items.Count; i++)
			{
				if (exportScheme.Items[i] is ADIF_ExportSet)
				{
					ADIF_ExportSet set = (ADIF_ExportSet)exportScheme.Items[i];
					TreeNode setNode = schemeNode.Nodes.Add(set.Name);
					setNode.Tag = set;
					if (set is ADIF_DatabaseExportSet)
					{
						string menuPic = GetAdifExplNodePicture(setNode.Tag);
						if (string.IsNullOrEmpty(menuPic))
							menuPic = "DB";
						setNode.ImageKey = menuPic;
						setNode.SelectedImageKey = menuPic;
					}
					if (set is ADIF_XmlExportSet)
					{
						string menuPic = GetAdifExplNodePicture(setNode.Tag);
						if (string.IsNullOrEmpty(menuPic))
							menuPic = "XML";
						setNode.ImageKey = menuPic;
						setNode.SelectedImageKey = menuPic;
					}
					if (set is ADIF_FileExportSet)
					{
						string menuPic = GetAdifExplNodePicture(setNode.Tag);
						if (string.IsNullOrEmpty(menuPic))
							menuPic = "FileSource";
						setNode.ImageKey = menuPic;
						setNode.SelectedImageKey = menuPic;
					}
					setNode.StateImageKey = "Empty";
					ADIF_SqlCommandArray cmds = set.SqlCommands.GetByType("OnActivate", ADIF_SqlCommandType.DMLStatement);
					CreateCommandNodes(setNode, cmds);
					for (int j = 0; j < set.Entries.Count; j++)
						CreateEntryNode(setNode, set.Entries[j]);
				}
				else if (exportScheme.Items[i] is ADIF_ExportEntry)
					CreateEntryNode(schemeNode, (ADIF_ExportEntry)exportScheme.Items[i]);
			} //for (int i ...
			endNode = schemeNode.Nodes.Add(Tr.Translate("End"));
			endNode.ImageKey = "DebugEnd";
			endNode.SelectedImageKey = "DebugEnd";
			endNode.StateImageKey = "Empty";
			// create temp table nodes;
			schemeNode.ExpandAll();
			CreateTableNodes(schemeNode);
			treeView.SelectedNode = schemeNode;
			schemeNode.EnsureVisible();
		}
		/// <summary>
		/// Opens a fresh, auto-flushed log file in the temp area, overwriting any earlier one, and
		/// attaches it to the model context. OpenLogFileWindow closes it and detaches it when the
		/// thread ends. Only the interactive start methods call this.
		/// </summary>
		private void CreateLogFile()
		{
			AlfaLogWriter logWriter = new AlfaLogWriter();
			logWriter.IsAppendMode = false;
			logWriter.IsAutoFlush = true;
			string logFileName = AlfaRunTimeEnv.GetTmpPhysFileName("ADIF_LOG.log");
			logWriter.Open(logFileName);
			ms.Context.LogWriter = logWriter;
		}
		/// <summary>
		/// Bound to both the Debug menu item and the toolbar button.
		/// </summary>
		private void OnStartDebug(object sender, EventArgs e)
		{
			if (scheme is ADIF_ImportScheme)
				StartDebugImport();
			else
				StartDebugExport();
		}
		/// <summary>
		/// Asks for a zip path only when the export needs one; a cancelled dialog returns before
		/// any state changes. The process runs in debug mode, so it pauses at each step until the
		/// UI resumes it.
		/// </summary>
		private void StartDebugExport()
		{
			string resultsFile = "";
			if (((ADIF_ExportScheme)scheme).ExportZipRequired())
			{
				using (SaveFileDialog saveDlg = new SaveFileDialog())
				{
					saveDlg.Filter = "zip files (*.zip)|*.zip";
					saveDlg.OverwritePrompt = true;
					saveDlg.RestoreDirectory = true;
					if (saveDlg.ShowDialog() != DialogResult.OK)
						return;
					resultsFile = saveDlg.FileName;
				}
			}
			// The wait cursor stays until InspectDebugEvent sees the first pause or
			// InspectDebugThread sees the end of the thread.
			Cursor = Cursors.WaitCursor;
			CreateLogFile();
			args.Guid = AlfaGuid.New();
			args.Scheme = scheme.Name;
			// Only the file name goes into the arguments, for example "C:\out\res.zip" gives
			// "res.zip"; the full path goes to DebugResultFile.
			if (!string.IsNullOrEmpty(resultsFile))
			{
				FileInfo fi = new FileInfo(resultsFile);
				args.IDocFile = fi.Name;
			}
			args.DebugHeartBeat = scheme.DebugHeartBeat;
			args.SenderMail = scheme.SenderMail;
			args.RecipientMail = scheme.RecipientMail;
			if (!string.IsNullOrEmpty(scheme.DebugArguments))
				args.SetUserArgsFromString(scheme.DebugArguments);
			// All controls stay disabled until the first pause re-enables step, stop and detach.
			EnableDebugStart(false);
			EnableDebugStop(false);
			EnableDebugDetach(false);
			EnableDebugStepOver(false);
			process = new ADIF_Export();
			((ADIF_Export)process).DebugResultFile = resultsFile;
			process.SetContext(ms.Context);
			((ADIF_Export)process).DebugMode = true;
			// The temp directory is kept so the log and tables can be inspected;
			// InspectDebugThread deletes it once the thread has ended.
			process.ShouldDeleteTempDir = false;
			debugThread = new Thread(StartExport);
			debugThread.Name = "ADIF_DebuggerRun";
			debugThread.IsBackground = true;
			debugThread.Priority = ThreadPriority.BelowNormal;
			// The worker copies the UI thread's culture so its formatting matches the UI thread.
			debugThread.CurrentCulture = Thread.CurrentThread.CurrentCulture;
			// Polling starts just before the thread, so the first pause is picked up; threadTimer
			// then watches for the thread's end.
			debugTimer.Start();
			debugThread.Start();
			threadTimer.Start();
		}
		/// <summary>
		/// The local fileName hides the field of the same name, so the Run path's file is not
		/// touched here. The chosen file reaches the process through DebugImportZipFile and stays
		/// empty when the scheme needs no import data.
		/// </summary>
		private void StartDebugImport()
		{
			ADIF_ImportScheme importScheme = (ADIF_ImportScheme)scheme;
			// create new import to debug
			string fileName = "";
			if (importScheme.ImportDataRequired)
			{
				using (OpenFileDialog openDlg = new OpenFileDialog())
				{
					openDlg.Filter = "zip files (*.zip)|*.zip|Excel files from version 2007 (*.xlsx)|*.xlsx";
					openDlg.RestoreDirectory = true;
					if (openDlg.ShowDialog() != DialogResult.OK)
						return;
					fileName = openDlg.FileName;
				}
			}
			Cursor = Cursors.WaitCursor;
			CreateLogFile();
			args.Guid = AlfaGuid.New();
			args.Scheme = scheme.Name;
			// Cleared because IDocFile is only used for export results.
			args.IDocFile = "";
			args.DebugHeartBeat = scheme.DebugHeartBeat;
			args.SenderMail = scheme.SenderMail;
			args.RecipientMail = scheme.RecipientMail;
			if (!string.IsNullOrEmpty(importScheme.DebugArguments))
				args.SetUserArgsFromString(importScheme.DebugArguments);
			EnableDebugStart(false);
			EnableDebugStop(false);
			EnableDebugDetach(false);
			EnableDebugStepOver(false);
			process = new ADIF_Import();
			process.SetContext(ms.Context);
			process.DebugMode = true;
			process.ShouldDeleteTempDir = false;
			((ADIF_Import)process).DebugImportZipFile = fileName;
			debugThread = new Thread(StartImport);
			debugThread.Name = "ADIF_DebuggerRun";
			debugThread.IsBackground = true;
			debugThread.Priority = ThreadPriority.BelowNormal;
			debugThread.CurrentCulture = Thread.CurrentThread.CurrentCulture;
			debugTimer.Start();
			debugThread.Start();
			threadTimer.Start();
		}
		/// <summary>
		/// On the Run path, "WEB" mode always writes to a new temp zip named GUID +
		/// "_EXPORT_RESULTS.zip". Otherwise a dialog is shown only when a zip is needed and no
		/// FileName was preset. DebugMode is false and StartExport is called directly, so the
		/// export runs to completion on the calling thread without pauses.
		/// </summary>
		private bool StartDebugExportRun()
		{
			if (runMode == "WEB")
			{
				AlfaGuid guid = AlfaGuid.New();
				string tempResultsFile = AlfaRunTimeEnv.GetTmpPhysFileName(guid.ToString()+ "_EXPORT_RESULTS.zip");
				fileName = tempResultsFile;
			}
			else if (((ADIF_ExportScheme)scheme).ExportZipRequired() && string.IsNullOrEmpty(fileName))
			{
				using (SaveFileDialog saveDlg = new SaveFileDialog())
				{
					saveDlg.Filter = "zip files (*.zip)|*.zip";
					saveDlg.OverwritePrompt = true;
					saveDlg.RestoreDirectory = true;
					if (saveDlg.ShowDialog() != DialogResult.OK)
					{
						// Marks the cancel for the caller; Run then returns without reading any
						// session data.
						runCanceled = true;
						return false;
					}
					
					fileName = saveDlg.FileName;
				}
			}
			Cursor = Cursors.WaitCursor;
			args.Guid = AlfaGuid.New();
			args.Scheme = scheme.Name;
			if (!string.IsNullOrEmpty(fileName))
			{
				FileInfo fi = new FileInfo(fileName);
				args.IDocFile = fi.Name;
			}
			args.DebugHeartBeat = scheme.DebugHeartBeat;
			args.SenderMail = scheme.SenderMail;
			args.RecipientMail = scheme.RecipientMail;
			if (!string.IsNullOrEmpty(scheme.DebugArguments))
				args.SetUserArgsFromString(scheme.DebugArguments);
			process = new ADIF_Export();
			((ADIF_Export)process).DebugResultFile = fileName;
			process.SetContext(ms.Context);
			process.DebugMode = false;
			process.ShouldDeleteTempDir = false;
			StartExport();
			return true;
		}
		/// <summary>
		/// Run-path import: asks for a file only when data is needed and none was preset, then runs
		/// the import on the calling thread without debug pauses.
		/// </summary>
		private bool StartDebugImportRun()
		{
			ADIF_ImportScheme importScheme = (ADIF_ImportScheme)scheme;
			// create new import to debug
			if (importScheme.ImportDataRequired && string.IsNullOrEmpty(fileName))
			{
				using (OpenFileDialog openDlg = new OpenFileDialog())
				{
					openDlg.Filter = "zip files (*.zip)|*.zip|Excel files from version 2007 (*.xlsx)|*.xlsx";
					openDlg.RestoreDirectory = true;
					if (openDlg.ShowDialog() != DialogResult.OK)
					{
						runCanceled = true;
						return false;
					}
					fileName = openDlg.FileName;
				}
			}
			Cursor = Cursors.WaitCursor;
			args.Guid = AlfaGuid.New();
			args.Scheme = scheme.Name;
			args.IDocFile = "";
			args.DebugHeartBeat = scheme.DebugHeartBeat;
			args.SenderMail = scheme.SenderMail;
			args.RecipientMail = scheme.RecipientMail;
			if (!string.IsNullOrEmpty(importScheme.DebugArguments))
				args.SetUserArgsFromString(importScheme.DebugArguments);
			process = new ADIF_Import();
			process.SetContext(ms.Context);
			process.DebugMode = false;
			process.ShouldDeleteTempDir = false;
			((ADIF_Import)process).DebugImportZipFile = fileName;
			StartImport();
			return true;
		}
		/// <summary>
		/// Checks the worker's state every 200 ms to find the end of the run.
		/// </summary>
		private void CreateThreadTimer()
		{
			threadTimer = new System.Windows.Forms.Timer();
			threadTimer.Interval = 200;
			threadTimer.Tick += new EventHandler(InspectDebugThread);
		}
		/// <summary>
		/// Acts once the thread is Aborted or Stopped. It stops polling, shows the log, deletes the
		/// temp directory, and either closes the form (when closing was requested) or downloads a
		/// successful export's zip and re-arms Start. debugThread is cleared before Close, so
		/// OnClosing no longer cancels.
		/// </summary>
		private void InspectDebugThread(object sender, EventArgs anArgs)
		{
			if (debugThread != null)
			{
				// ThreadState is a flag set, so each state is tested with a bit mask rather than
				// with equality.
				if (((debugThread.ThreadState & ThreadState.Aborted) != 0) ||
					((debugThread.ThreadState & ThreadState.Stopped) != 0))
				{
					threadTimer.Stop();
					// open log file window
					OpenLogFileWindow();
					process.DeleteTempDirectory();
					if (bCloseForm)
					{
						debugThread = null;
						process = null;
						this.Cursor = Cursors.Default;
						this.Close();
						return;
					}
					// download export zip!!!
					if (process is ADIF_Export)
						if (!process.HasErrors)
							DownloadExportZIP();

					debugThread = null;
					process = null;
					EnableDebugStart(true);
					EnableDebugStepOver(false);
					EnableDebugStop(false);
					EnableDebugDetach(false);
					ClearDebugIcons(schemeNode);
					this.Cursor = Cursors.Default;
				}
			}
			else
				this.Cursor = Cursors.Default;
		}
		/// <summary>
		/// Builds the tree without showing the form and tells the caller which input the run needs:
		/// "ImportDataRequired", "ExportZipRequired" or "". The caller can set FileName accordingly
		/// before calling Run.
		/// </summary>
		public string CreateSchemeTreeRun()
		{
			try
			{
				CreateSchemeTree();
				if (scheme is ADIF_ImportScheme)
				{
					if (((ADIF_ImportScheme)scheme).ImportDataRequired)
						return "ImportDataRequired";
				}
				else if (((ADIF_ExportScheme)scheme).ExportZipRequired())
					return "ExportZipRequired";
				return "";
			}
			catch (Exception e)
			{
				throw e;
			}
		}
		/// <summary>
		/// Runs the scheme synchronously through the Run-path start methods, then reads LOG and
		/// STATUS from row 0 of the session row matched by the process's SessionRef. An export
		/// without errors then has its zip downloaded.
		/// </summary>
		public void Run()
		{
			try
			{
				if (this.scheme is ADIF_ImportScheme)
				{
					if (!StartDebugImportRun())
						return;
				}
				else if (!StartDebugExportRun())
					return;
				if (this.process != null)
				{
					AlfaDataSet sessionDs = GetSessionLog(process.SessionRef);
					if (sessionDs != null)
					{
						Log = sessionDs.GetString(0, "LOG");
						RunStatus = sessionDs.GetString(0, "STATUS");
					}
					if (process is ADIF_Export)
						if (!process.HasErrors)
							DownloadExportZIP();
				}
			}
			catch (Exception e)
			{
				throw e;
			}
		}
		/// <summary>
		/// Quotes the reference text by doubling single quotes, for example O'K becomes 'O''K'; a
		/// null reference gives REFSTR = ''. Returns null when the query yields no rows.
		/// </summary>
		private AlfaDataSet GetSessionLog(AlfaReference aRef)
		{
			AlfaSql sql = new AlfaSql("ALFA_ADIF_SESSION", "LOG, STATUS", "");
			sql.Where = "REFSTR = '" + aRef?.ToString()?.Replace("'", "''") + "'";
			AlfaDataSet ds = ms.Context.GetDataSet(sql);
			if (AlfaDataSet.IsNullOrEmpty(ds))
				return null;
			return ds;
		}
		/// <summary>
		/// Entry point of the debug thread, also called directly by the Run path; the arguments are
		/// serialized to XML at the moment of the call.
		/// </summary>
		protected void StartImport()
		{
			((ADIF_Import)process).DoImportDebug(args.GetXml(), (ADIF_ImportScheme)scheme);
		}
		protected void StartExport()
		{
			((ADIF_Export)process).DoExportDebug(args.GetXml(), (ADIF_ExportScheme)scheme);
		}
		/// <summary>
		/// Checks every 100 ms whether the paused process has posted new debug info.
		/// </summary>
		private void CreateDebugTimer()
		{
			debugTimer = new System.Windows.Forms.Timer();
			debugTimer.Interval = 100;
			debugTimer.Tick += new EventHandler(InspectDebugEvent);
		}
		/// <summary>
		/// Stops polling as soon as info arrives, so the same pause is handled only once. The
		/// resume handlers restart the timer. The controls are re-enabled only when
		/// HandleDebugEvent does not report the end of the run.
		/// </summary>
		private void InspectDebugEvent(object sender, EventArgs anArgs)
		{
			if (process != null && process.HasDebugInfo())
			{
				debugTimer.Stop();
				Cursor = Cursors.Default;
				if (HandleDebugEvent(process.DebugInfo) >= 0)
				{
					EnableDebugStepOver(true);
					EnableDebugStop(true);
					EnableDebugDetach(true);
				}
			}
		}
		/// <summary>
		/// Shows the pause info and marks the tree node whose Tag is the same object the process
		/// stopped on. A null debug object means the run is over: the process is detached, End is
		/// marked and -1 is returned so the controls stay off. An exception from the process also
		/// detaches it.
		/// </summary>
		protected int HandleDebugEvent(ADIF_DebugInfo aDebugInfo)
		{
			debugWnd.Clear();
			debugWnd.SetDebugInfo(aDebugInfo);
			this.Refresh();

			// A pause on the scheme marks the root node and also enables New SQL.
			if (aDebugInfo.DebugObject is ADIF_Scheme)
			{
				SetDebugNode(schemeNode, scheme);
				btnNewSql.Enabled = true;
			}

			if (aDebugInfo.DebugObject == null)
			{
				debugTimer.Stop();
				EnableDebugStart(false);
				EnableDebugStop(false);
				EnableDebugDetach(false);
				EnableDebugStepOver(false);
				process.ContinueProcess(ADIF_DebugReturnCode.DetachDebugger, null);
				SetDebugNode(endNode, null);
				return -1;
			}
			if (aDebugInfo.DebugObject is ADIF_Process && aDebugInfo.Tag is Exception)
			{
				this.Refresh();
				process.ContinueProcess(ADIF_DebugReturnCode.DetachDebugger, null);
			}
			// Each object type is searched for from the root; since matching is by reference, the
			// node built for that exact object is marked.
			if (aDebugInfo.DebugObject is ADIF_ImportSet)
			{
				ADIF_ImportSet importSet = (ADIF_ImportSet)aDebugInfo.DebugObject;
				SetDebugNode(schemeNode, importSet);
			}
			if (aDebugInfo.DebugObject is ADIF_ExportSet)
			{
				ADIF_ExportSet exportSet = (ADIF_ExportSet)aDebugInfo.DebugObject;
				SetDebugNode(schemeNode, exportSet);
			}
			if (aDebugInfo.DebugObject is ADIF_SqlCommand)
			{
				ADIF_SqlCommand sqlObj = (ADIF_SqlCommand)aDebugInfo.DebugObject;
				SetDebugNode(schemeNode, sqlObj);
			}
			if (aDebugInfo.DebugObject is ADIF_Entry)
			{
				ADIF_Entry entryObj = (ADIF_Entry)aDebugInfo.DebugObject;
				SetDebugNode(schemeNode, entryObj);
			}
			if (aDebugInfo.DebugObject is ADIF_Relation)
			{
				ADIF_Relation relObj = (ADIF_Relation)aDebugInfo.DebugObject;
				SetDebugNode(schemeNode, relObj);
			}
			if (aDebugInfo.DebugObject is AlfaMethod)
			{
				AlfaMethod method = (AlfaMethod)aDebugInfo.DebugObject;
				SetDebugNode(schemeNode, method);
			}
			if (aDebugInfo.DebugObject is ADIF_WorkflowEntry)
			{
				ADIF_WorkflowEntry wfObj = (ADIF_WorkflowEntry)aDebugInfo.DebugObject;
				SetDebugNode(schemeNode, wfObj);
			}
			return 0;
		}
		/// <summary>
		/// The controls are disabled first so a second click cannot resume the process twice;
		/// polling restarts to catch the next pause.
		/// </summary>
		private void OnStepOver(object sender, EventArgs e)
		{
			EnableDebugStepOver(false);
			EnableDebugStop(false);
			EnableDebugDetach(false);
			if (process == null)
				return;
			process.ContinueProcess(ADIF_DebugReturnCode.Continue, null);
			Cursor = Cursors.WaitCursor;
			debugTimer.Start();
		}
		/// <summary>
		/// Sends Abort and keeps polling so the process's final debug event is still handled.
		/// OnClosing also calls this to stop a run before the form closes.
		/// </summary>
		private void OnStopDebug(object sender, EventArgs e)
		{
			EnableDebugStepOver(false);
			EnableDebugStop(false);
			EnableDebugDetach(false);
			if (process == null)
				return;
			ADIF_DebugInfo info = new ADIF_DebugInfo(null, Tr.Translate("Import has been terminated."));
			debugWnd.SetDebugInfo(info);
			process.ContinueProcess(ADIF_DebugReturnCode.Abort, null);
			Cursor = Cursors.WaitCursor;
			debugTimer.Start();
		}
		/// <summary>
		/// Unlike step and stop, this does not restart debugTimer: the detached process runs on
		/// without further pauses, and only threadTimer notices its end.
		/// </summary>
		private void OnDetachDebug(object sender, EventArgs e)
		{
			EnableDebugStepOver(false);
			EnableDebugStop(false);
			EnableDebugDetach(false);
			if (process == null)
				return;
			ADIF_DebugInfo info = new ADIF_DebugInfo(null, Tr.Translate("Debugger has been detached."));
			debugWnd.SetDebugInfo(info);
			process.ContinueProcess(ADIF_DebugReturnCode.DetachDebugger, null);
			Cursor = Cursors.WaitCursor;
		}
		/// <summary>
		/// Each Enable helper keeps a menu item and its toolbar twin in the same state.
		/// </summary>
		private void EnableDebugStart(bool aFlag)
		{
			miDebugStart.Enabled = aFlag;
			btnDebugStart.Enabled = aFlag;
		}
		private void EnableDebugStop(bool aFlag)
		{
			miDebugStop.Enabled = aFlag;
			btnDebugStop.Enabled = aFlag;
		}
		private void EnableDebugStepOver(bool aFlag)
		{
			miDebugStepOver.Enabled = aFlag;
			btnDebugStepOver.Enabled = aFlag;
		}
		private void EnableDebugDetach(bool aFlag)
		{
			miDebugDetach.Enabled = aFlag;
			btnDebugDetach.Enabled = aFlag;
		}
		private void EnableShowDefButton(bool aFlag)
		{
			btnShowDefinition.Enabled = aFlag;
		}
		/// <summary>
		/// While a debug thread exists, closing is always cancelled. If the user agrees to stop,
		/// bCloseForm is set and an abort is sent, and InspectDebugThread closes the form once the
		/// thread has ended.
		/// </summary>
		private void OnClosing(object sender, FormClosingEventArgs e)
		{
			if (this.debugThread != null)
			{
				e.Cancel = true;
				if (AlfaGui.ShowWarningYesNo(Tr.Translate("Would you like to stop the debugger?")))
				{
					this.bCloseForm = true;
					OnStopDebug(this, new EventArgs());
				}
			}
		}
		/// <summary>
		/// Depth-first search comparing each Tag with anObj by reference. The first match moves the
		/// "DebugState" icon from the previous node to this one, selects it and scrolls it into
		/// view. If the same object tags several nodes, only the first in tree order is marked.
		/// </summary>
		private bool SetDebugNode(TreeNode aNode, object anObj)
		{
			if (aNode.Tag == anObj)
			{
				if (this.curDebugNode != null)
					this.curDebugNode.StateImageKey = "Empty";
				aNode.EnsureVisible();
				treeView.SelectedNode = aNode;
				this.curDebugNode = aNode;
				aNode.StateImageKey = "DebugState";
				return true;
			}
			for (int i = 0; i < aNode.Nodes.Count; i++)
			{
				if (SetDebugNode(aNode.Nodes[i], anObj))
					return true;
			}
			return false;
		}
		/// <summary>
		/// Does nothing unless a result file was set. Errors appear in a dialog when used
		/// interactively and are appended to log in run mode. An empty result from
		/// DownloadExportZIP means nothing is reported.
		/// </summary>
		private void DownloadExportZIP()
		{ 
			ADIF_Export export = (ADIF_Export)process;
			if (!string.IsNullOrEmpty(export.DebugResultFile))
			{
				string downloaded = "";
				try
				{
					string exportIDocFileName = export.ExportIDocFileName();
					downloaded = export.DownloadExportZIP(export.DebugResultFile, true, true, 
						exportIDocFileName);
				}
				catch (Exception e)
				{
					if (string.IsNullOrEmpty(this.runMode))
						AlfaGui.ShowError(this, e);
					else 
						this.log += "\r\n" + Tr.Translate("Errors exporting file(s).") + "\r\n"+ e.Message + "\r\n";
					return;
				}
				if (string.IsNullOrEmpty(downloaded))
					return;
				if (string.IsNullOrEmpty(this.runMode))
					AlfaGui.ShowInfo(Tr.Translate("Export file(s) have been saved in:") + "\r\n" + downloaded);
			}
		}
		/// <summary>
		/// Closes the writer and detaches it from the context before reading, so its content is
		/// flushed and the next run starts with a new file. The tab is named with the log's path.
		/// Any failure, including a writer of another type, is only written to the debug log.
		/// </summary>
		private void OpenLogFileWindow()
		{
			try
			{
				AlfaLogWriter logWriter = (AlfaLogWriter)ms.Context.LogWriter;
				if (logWriter != null)
				{
					logWriter.Flush();
					logWriter.Close();
					ms.Context.LogWriter = null;
					TextBox txtBox = new TextBox();
					txtBox.Multiline = true;
					txtBox.ScrollBars = ScrollBars.Both;
					txtBox.Name = logWriter.FileName;
					winContainer.AddPage(txtBox, false, false);
					FileInfo fi = new FileInfo(logWriter.FileName);
					using (FileStream stream = fi.OpenRead())
					{
						using (StreamReader reader = new StreamReader(stream))
							txtBox.Text = reader.ReadToEnd();
					}
				}
			}
			catch (Exception ex)
			{
				LogHelper.WriteDebug(LogSubjects.Exception, ex.Message, ex);
			}
		}
		/// <summary>
		/// Show Definition is enabled only for nodes whose Tag is an ADIF_IBase; folders, tables
		/// and the End node disable it.
		/// </summary>
		private void AfterSelectTreeNode(object sender, TreeViewEventArgs e)
		{
			if (treeView.SelectedNode == null)
			{
				EnableShowDefButton(false);
				return;
			}
			object treeNodeData = treeView.SelectedNode.Tag;
			if (treeNodeData is ADIF_IBase)
				EnableShowDefButton(true);
			else
				EnableShowDefButton(false);
		}
		/// <summary>
		/// Opens a tab named after the object; the XML text is filled in only when the object is
		/// IAlfaXmlSerializable, otherwise the tab stays empty.
		/// </summary>
		private void OnShowDefinition(object sender, EventArgs e)
		{
			if (treeView.SelectedNode == null)
				return;
			object obj = treeView.SelectedNode.Tag;
			if (obj is ADIF_IBase)
			{ 
				AlfaXMLTextBox textBox = new AlfaXMLTextBox();
				textBox.Dock = DockStyle.Fill;
				textBox.Name = ((ADIF_IBase)obj).Name;
				if (obj is IAlfaXmlSerializable)
				{
					string s = XmlSerializableUtils.WriteXml((IAlfaXmlSerializable)obj);
					textBox.Text = s;
				}
				winContainer.AddPage(textBox, true, false);
			}
		}
		/// <summary>
		/// Any node that is not a table gets an empty window named "SQL_" plus the counter, taken
		/// before it increments. A table node gets a query capped by driver: TOP 100 on SQL Server,
		/// ROWNUM &lt; 100 (99 rows) on Oracle, and no query for other drivers. On a new form, a
		/// table X then a blank window gives "X 1" and then "SQL_1".
		/// </summary>
		private void OnNewSql(object sender, EventArgs e)
		{
			TreeNode tn = treeView.SelectedNode;
			if (tn == null || !(tn.Tag is ADIF_Debug_Table))
			{
				ADIF_SqlWindow sqlWindow = new ADIF_SqlWindow();
				sqlWindow.Name = "SQL_" + (iWindow++).ToString();
				// Run SQL is enabled only while an SQL window has focus.
				sqlWindow.Enter += new EventHandler(OnEnterSqlWindow);
				sqlWindow.Leave += new EventHandler(OnLeaveSqlWindow);
				winContainer.AddPage(sqlWindow, true, false);
			}
			else if (tn != null && tn.Tag is ADIF_Debug_Table)
			{
				ADIF_Debug_Table tbl = (ADIF_Debug_Table)tn.Tag;
				ADIF_SqlWindow sqlWindow = new ADIF_SqlWindow();
				iWindow++;
				sqlWindow.Name = tbl.Name + " " + iWindow.ToString();
				if (ms.DatabaseDriver == AlfaDbDriverType.SqlServer)
					sqlWindow.Query = string.Format("SELECT TOP 100 * FROM {0}", tbl.Name);
				if (ms.DatabaseDriver == AlfaDbDriverType.Oracle)
					sqlWindow.Query = string.Format("SELECT * FROM {0} WHERE  ROWNUM < 100", tbl.Name);
				sqlWindow.Enter += new EventHandler(OnEnterSqlWindow);
				sqlWindow.Leave += new EventHandler(OnLeaveSqlWindow);
				winContainer.AddPage(sqlWindow, true, false);
			}
		}
		/// <summary>
		/// Runs the query of the selected tab against the model source, and only when that tab is
		/// an SQL window.
		/// </summary>
		private void OnRunSql(object sender, EventArgs e)
		{
			Control page = winContainer.GetSelectedPage();
			if (page == null || !(page is ADIF_SqlWindow))
				return;
			ADIF_SqlWindow sqlWnd = (ADIF_SqlWindow)page;
			Cursor = Cursors.WaitCursor;
			sqlWnd.ExecuteSql(ms);
			Cursor = Cursors.Default;
		}
		private void OnEnterSqlWindow(object sender, EventArgs args)
		{
			btnRunSql.Enabled = true;
		}
		private void OnLeaveSqlWindow(object sender, EventArgs args)
		{
			btnRunSql.Enabled = false;
		}
		/// <summary>
		/// Right-click first selects the clicked node, because every menu handler reads
		/// treeView.SelectedNode. "Run to Cursor" is offered only while a debug thread exists, for
		/// entries, commands, sets, workflows and methods. Table nodes get New SQL, plus Class
		/// Definition when their class has a table. The menu is shown even when nothing was added
		/// to it.
		/// </summary>
		private void OnTreeMouseDown(object sender, MouseEventArgs e)
		{
			if (e.Button != System.Windows.Forms.MouseButtons.Right)
				return;
			Point p = new Point(e.X, e.Y);
			TreeNode node = treeView.GetNodeAt(p);
			if (node == null)
				return;
			if (treeView.SelectedNode != node)
				treeView.SelectedNode = node;
			currentContextMenu = new AlfaContextMenu();
			if (node.Tag is ADIF_IBase)
			{
				currentContextMenu.Add(Tr.Translate("Show XML Definition"), new ActionHandler(this.CmShowObjectDefinition));
				if (node.Tag is ADIF_Entry)
				{
					ADIF_Entry entry = (ADIF_Entry)node.Tag;
					if (entry is ADIF_ImportEntry)
					{
						AlfaClass cls = ((ADIF_ImportEntry)entry).Class;
						if (cls != null && cls.HasTable)
							currentContextMenu.Add(Tr.Translate("Show Class Definition"), new ActionHandler(this.CmShowClassDefinition));
					}
				}
				if (debugThread != null)
				{
					if (node.Tag is ADIF_ImportEntry ||
						node.Tag is ADIF_ExportEntry ||
						node.Tag is ADIF_SqlCommand ||
						node.Tag is ADIF_ImportSet ||
						node.Tag is ADIF_ExportSet ||
						node.Tag is ADIF_WorkflowEntry)
						currentContextMenu.Add(Tr.Translate("Run to Cursor"), new ActionHandler(this.CmRunToCursor));
				}
			}
			if (debugThread != null && node.Tag is AlfaMethod)
				currentContextMenu.Add(Tr.Translate("Run to Cursor"), new ActionHandler(this.CmRunToCursor));
			if (node.Tag is ADIF_Debug_Table)
			{
				ADIF_Debug_Table Tbl = (ADIF_Debug_Table)node.Tag;
				currentContextMenu.Add(Tr.Translate("Create New SQL"), new ActionHandler(this.CmCreateNewSql));
				if (Tbl.Class != null && Tbl.Class.HasTable)
					currentContextMenu.Add(Tr.Translate("Show Class Definition"), new ActionHandler(this.CmShowClassDefinition));
			}
			currentContextMenu.Show(this.treeView, p);
		}
		private void CmShowObjectDefinition(AlfaUniEntry aMenuItem)
		{
			OnShowDefinition(treeView, new EventArgs());
		}
		/// <summary>
		/// Handles both import entries and table nodes; nothing opens without a class. The header
		/// grid is added after the fill grid, so WinForms docks it to the top 200 pixels first and
		/// the property grid fills the rest.
		/// </summary>
		private void CmShowClassDefinition(AlfaUniEntry aMenuItem)
		{
			if (treeView.SelectedNode == null)
				return;
			object obj = treeView.SelectedNode.Tag;
			AlfaClass Class = null;
			if (obj is ADIF_ImportEntry)
				Class = ((ADIF_ImportEntry)obj).Class;
			if (obj is ADIF_Debug_Table)
				Class = ((ADIF_Debug_Table)obj).Class;
			if (Class == null)
				return;
			AlfaDataSet headerDs = GetHeaderDataSet(Class);
			AlfaDataSet propDs = GetPropertiesDataSet(Class);
			Panel panel = new Panel();
			panel.Dock = DockStyle.Fill;
			panel.Name = Tr.Translate("Class") + ": " + Class.Name;
			AlfaGrid grid_1 = new AlfaGrid();
			grid_1.Dock = DockStyle.Fill;
			panel.Controls.Add(grid_1);
			grid_1.SetDataSet(propDs);
			AlfaGrid grid_2 = new AlfaGrid();
			grid_2.GridStyle = DataSetGridStyle.Full;
			grid_2.Height = 200;
			grid_2.Dock = DockStyle.Top;
			panel.Controls.Add(grid_2);
			grid_2.SetDataSet(headerDs);
			winContainer.AddPage(panel, false, false);
			AlfaResizeableForm.ForceResize(null);
		}
		private void CmCreateNewSql(AlfaUniEntry aMenuItem)
		{
			OnNewSql(treeView, new EventArgs());
		}
		/// <summary>
		/// Passes the selected node's Tag as the target, so the process keeps running until it
		/// reaches that object; polling restarts to catch that pause.
		/// </summary>
		private void CmRunToCursor(AlfaUniEntry aMenuItem)
		{
			TreeNode tn = treeView.SelectedNode;
			EnableDebugStepOver(false);
			EnableDebugStop(false);
			EnableDebugDetach(false);
			if (process == null)
				return;
			process.ContinueProcess(ADIF_DebugReturnCode.Continue, tn.Tag);
			Cursor = Cursors.WaitCursor;
			debugTimer.Start();
		}
		/// <summary>
		/// Builds a two-column name/value sheet. Optional rows appear only when they apply: table
		/// name, audit table, stereotypes, ID prefix, and one row per key, audit key and integrity
		/// entry. Stereotypes A and B are joined as "A, B". The columns get widths 30 and 70.
		/// </summary>
		private AlfaDataSet GetHeaderDataSet(AlfaClass aClass)
		{
			AlfaDataSet ds = new AlfaDataSet();
			ds.AddColumn("Col1", AlfaValueType.String, false);
			ds.AddColumn("Col2", AlfaValueType.String, false);
			ds.AddEmptyRow();
			ds.PutValue(ds.Count - 1, "Col1", Tr.Translate("Caption"));
			ds.PutValue(ds.Count - 1, "Col2", aClass.Caption);
			if (aClass.HasTable)
			{
				ds.AddEmptyRow();
				ds.PutValue(ds.Count - 1, "Col1", Tr.Translate("Database Table Name"));
				ds.PutValue(ds.Count - 1, "Col2", aClass.DBTableName);
			}
			if (aClass.Audit)
			{
				ds.AddEmptyRow();
				ds.PutValue(ds.Count - 1, "Col1", Tr.Translate("Database Audit Table Name"));
				ds.PutValue(ds.Count - 1, "Col2", aClass.AuditTableName);
			}
			string propNames = "";
			for (int i = 0; i < aClass.Stereotypes.Count; i++)
			{
				if (!string.IsNullOrEmpty(propNames))
					propNames += ", ";
				propNames += aClass.Stereotypes[i].Name;
			}
			if (propNames != "")
			{
				ds.AddEmptyRow();
				ds.PutValue(ds.Count - 1, "Col1", Tr.Translate("Object Class Stereotypes"));
				ds.PutValue(ds.Count - 1, "Col2", propNames);
			}
			if (aClass.IDPrefix != "")
			{
				ds.AddEmptyRow();
				ds.PutValue(ds.Count - 1, "Col1", Tr.Translate("ID Prefix"));
				ds.PutValue(ds.Count - 1, "Col2", aClass.IDPrefix);
			}
			for (int i = 0; i < aClass.Keys.Count; i++)
			{
				AlfaClassKey classKey = aClass.Keys[i];
				string indexInfo = string.Format(Tr.Translate("Name: {0}, Unique={1}, Properties={2}"),
					classKey.Name, classKey.Unique, classKey.Properties);
				ds.AddEmptyRow();
				ds.PutValue(ds.Count - 1, "Col1", Tr.Translate("Index"));
				ds.PutValue(ds.Count - 1, "Col2", indexInfo);
			}
			for (int i = 0; i < aClass.AuditKeys.Count; i++)
			{
				AlfaAuditKey extClassKey = aClass.AuditKeys[i];
				string indexInfo = string.Format(Tr.Translate("Name: {0}, Unique={1}, Properties={2}"),
					extClassKey.Name, extClassKey.Unique, extClassKey.Properties);
				ds.AddEmptyRow();
				ds.PutValue(ds.Count - 1, "Col1", Tr.Translate("Audit Index"));
				ds.PutValue(ds.Count - 1, "Col2", indexInfo);
			}
			for (int i = 0; i < aClass.IntegrityInfo.Count; i++)
			{
				IntegrityInfo info = aClass.IntegrityInfo[i];
				ds.AddEmptyRow();
				string s = string.Format(Tr.Translate("{0},     Reference(s) = {1}"),
					info.ClassName, info.PropNames.ToCommaString());
				ds.PutValue(ds.Count - 1, "Col1", Tr.Translate("Integrity"));
				ds.PutValue(ds.Count - 1, "Col2", s);
			}
			ds.Info = new AlfaDataSetInfo();
			ds.Info.CreateColInfo(Tr.Translate("Class"), ds.GetColIndex("Col1"), 30);
			ds.Info.CreateColInfo(aClass.Name, ds.GetColIndex("Col2"), 70);
			return ds;
		}
		/// <summary>
		/// One row per global property. TechName is omitted for property sets, Size is set only for
		/// strings, and TypeInfo and BackRel only for references. Rows are sorted after filling, so
		/// their order need not follow GlobalProperties.
		/// </summary>
		private AlfaDataSet GetPropertiesDataSet(AlfaClass aClass)
		{
			AlfaDataSet ds = new AlfaDataSet();
			ds.AddColumn("Property", AlfaValueType.String, true);
			ds.AddColumn("TechName", AlfaValueType.String, true);
			ds.AddColumn("Type", AlfaValueType.String, false);
			ds.AddColumn("Size", AlfaValueType.Integer, false);
			ds.AddColumn("TypeInfo", AlfaValueType.Unknown, false);
			ds.AddColumn("BackRel", AlfaValueType.String, false);
			ds.AddColumn("Mandatory", AlfaValueType.String, false);
			ds.AddColumn("Notes", AlfaValueType.Unknown, false);
			for (int i = 0; i < aClass.GlobalProperties.Count; i++)
			{
				AlfaProperty prop = aClass.GlobalProperties[i];
				ds.AddEmptyRow();
				ds.PutValue(ds.Count - 1, "Property", prop.Name);
				if (prop.Type != AlfaValueType.PropertySet)
					ds.PutValue(ds.Count - 1, "TechName", aClass.DBFieldName(prop));
				ds.PutValue(ds.Count - 1, "Type", AlfaValue.GetTypePrintName(prop.Type));
				if (prop.Type == AlfaValueType.String)
					ds.PutValue(ds.Count - 1, "Size", prop.Size);
				if (prop.IsReference())
				{
					ds.PutValue(ds.Count - 1, "TypeInfo", prop.TypeInfo.ToText());
					ds.PutValue(ds.Count - 1, "BackRel", prop.BackReference);
				}
				ds.PutValue(ds.Count - 1, "Notes", prop.TechInfo.TechNotes);
				// A property is flagged with "*" and a red row if it is mandatory or listed in any
				// unique key.
				if (prop.Mandatory)
				{
					ds[ds.Count - 1].RowInfo = new AlfaDataSetRowInfo(Color.Red);
					ds.PutValue(ds.Count - 1, "Mandatory", "*");
				}
				else
				{
					for (int j = 0; j < aClass.Keys.Count; j++)
					{
						// A key's Properties string is split on commas, so a unique key
						// "Name,Code" flags both Name and Code.
						if (aClass.Keys[j].Unique && (new AlfaStrArray(aClass.Keys[j].Properties, ',')).Contains(prop.Name))
						{
							ds[ds.Count - 1].RowInfo = new AlfaDataSetRowInfo(Color.Red);
							ds.PutValue(ds.Count - 1, "Mandatory", "*");
							break;
						}
					}
				}
			}
			ds.Info = new AlfaDataSetInfo();
			ds.Info.CreateColInfo(Tr.Translate("Property"), ds.GetColIndex("Property"));
			ds.Info.CreateColInfo(Tr.Translate("Tech Name"), ds.GetColIndex("TechName"));
			ds.Info.CreateColInfo(Tr.Translate("Type"), ds.GetColIndex("Type"));
			ds.Info.CreateColInfo(Tr.Translate("Size"), ds.GetColIndex("Size"));
			ds.Info.CreateColInfo(Tr.Translate("Type Info"), ds.GetColIndex("TypeInfo"));
			ds.Info.CreateColInfo(Tr.Translate("Back Relation"), ds.GetColIndex("BackRel"));
			ds.Info.CreateColInfo(Tr.Translate("Mandatory"), ds.GetColIndex("Mandatory")).Alignment = QuanoLix.HorizontalAlignment.Center;
			ds.Info.CreateColInfo(Tr.Translate("Notes"), ds.GetColIndex("Notes"));
			ds.Sort();
			return ds;
		}
	}
}
