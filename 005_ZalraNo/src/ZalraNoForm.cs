/*
 * A Windows Forms administration window that shows configured aliases in a tree on the left and a
 * content panel on the right. Connecting to an alias prompts for a database login, opens an
 * AlfaModelSource in the ms field and adds child nodes for that alias: domain configuration,
 * external sources, users, XML objects, job schedules and assemblies. Selecting a node swaps the
 * right panel, and right-clicking builds a context menu whose Ce methods enable entries and whose
 * Cm methods run commands. The fields connectedAlias, connectionLoginInfo and ms hold the one open
 * session. Several commands open a temporary model source and put the saved one back in their
 * finally blocks.
 */
namespace ZalraNo
{
	using System;
	using System.Drawing;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Windows.Forms;
	using System.IO;
	using System.Text;
	using System.Threading;
	using System.Linq;

	using Microsoft.Extensions.DependencyInjection;

	using QuanoLix;
	using AlfaCore;
	using AlfaCore.Design;
	using AlfaCore.Infrastructure;
	using PrideRen;
	using MibeNor;
	using BellaTra;
	using ZendeLin;

	public class ZalraNoForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// The model source of the current session. It is replaced by InitModelSource and
		/// OpenModelSourceForDBOperation, and several commands swap it for a temporary one and
		/// restore the saved reference afterwards, so code that reads it cannot assume it belongs
		/// to connectedAlias.
		/// </summary>
		private AlfaModelSource ms;

		TreeNode root;
		TreeNode aliasesNode;
		TreeNode uatRoot;
		/// <summary>
		/// Set by AttachNodesToConnectedAlias on every connection. RescanExtSourceNodes and the
		/// add, delete and edit commands build under this node, so they depend on an alias having
		/// been attached first.
		/// </summary>
		TreeNode extSrcRoot;
		/// <summary>
		/// usersNode and sysUsersNode are matched by reference in treeView_AfterSelect, and they
		/// are replaced on every attach, so only the most recently created nodes route to the user
		/// panels.
		/// </summary>
		TreeNode usersNode;
		TreeNode sysUsersNode;

		/// <summary>
		/// Recreated by each InitTree call, so alias objects taken from an earlier manager are no
		/// longer in its list. SetCurrentCulture looks the connected alias up again by name after a
		/// rebuild.
		/// </summary>
		private AlfaMSAliasManager aliasManager;
		private AlfaDbManager dbManager;
		/// <summary>
		/// The single connected alias, compared by reference in IsConnected and UpdateAliasesNode.
		/// Null means no session is open.
		/// </summary>
		private AlfaMSAlias connectedAlias;
		/// <summary>
		/// The login used to open ms for connectedAlias. CmRestoreDB and the anonymize command
		/// reuse it, and it is cleared when the connection is dropped.
		/// </summary>
		private AlfaLoginInfo connectionLoginInfo;
		/// <summary>
		/// Read in OpenModelSource from the started model source and set back to null in
		/// CloseModelSource.
		/// </summary>
		private ADIF_SchemeArray BatchUtilities;

	
		/// <summary>
		/// One menu instance whose entries are cleared and refilled on each right click.
		/// </summary>
		private readonly AlfaContextMenu _cMenu = new AlfaContextMenu();

		/// <summary>
		/// treeView_AfterSelect routes several alias child nodes by comparing node Text with these
		/// fields. InitTree overwrites the fields with the Tr.Translate results before nodes are
		/// built from them, so node captions and comparisons always use the same strings. Any other
		/// node with an equal caption takes the same branch.
		/// </summary>
		private string userMngNodeName = "User Management";	//Left Tree Node under ALIAS NODE
		private string domainConfigNodeName = "Domain Accessibility Configuration";	//Left Tree Node under ALIAS NODE
		private string xmlObjectsNodeName = "XML Objects"; //Left Tree Node under ALIAS NODE
		private string auditMngNodeName = "Audit Management";
		private string jobScheduleNodeName = "Job Schedules"; //Left Tree Node under ALIAS NODE
		private string assebliesName		= "Assemblies";	//Left Tree Node under ALIAS NODE
		private string extSrcNodeName		= "External Sources Configuration";	//Left Tree Node under ALIAS NODE
		private string ALM_NodeName = string.Empty;

		public ZalraNoForm(IServiceProvider serviceProvider)
		{
			_serviceProvider = serviceProvider;

			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			//
			// Attach to events
			//
			treeView.NodeMouseClick += new TreeNodeMouseClickEventHandler(treeView_NodeMouseClick);
			treeView.NodeMouseDoubleClick += new TreeNodeMouseClickEventHandler(treeView_NodeMouseDoubleClick);
			treeView.AfterSelect += new TreeViewEventHandler(treeView_AfterSelect);

			treeView.ImageList = treeImageList;
			// InitCultures ends in SetCurrentCulture(true), which calls InitTree. The tree is
			// therefore already built during construction, and it is built again in OnShown.
			InitCultures();

			FormsTr.TranslateControl(this);
		}

		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);
			// Rebuilds the tree once the window is on screen, so error and info boxes raised while
			// reading aliases appear over the visible form.
			InitTree();
		}

		/// <summary>
		/// Rebuilds the whole tree. The first block creates the fixed nodes and fresh alias and
		/// database managers. The second block loads the alias file and reports problems, and it
		/// does so even when the first block failed. An exception in the second block is shown as a
		/// plain message, so the tree still appears, possibly with an empty aliases node. Since
		/// aliasManager is new, connectedAlias no longer matches any of its aliases until
		/// SetCurrentCulture relinks it.
		/// </summary>
		private void InitTree()
		{
			#region InitTree

			try
			{
				this.treeView.BeginUpdate();

				this.Text = Tr.Translate("Briritor Administrator");
				this.userMngNodeName = Tr.Translate("User Management");
				this.domainConfigNodeName = Tr.Translate("Domain Accessibility Configuration");
				this.xmlObjectsNodeName = Tr.Translate("XML Objects");
				this.auditMngNodeName = Tr.Translate("Audit Management");
				this.jobScheduleNodeName = Tr.Translate("Job Schedules");
				this.assebliesName = Tr.Translate("Assemblies");
				this.extSrcNodeName = Tr.Translate("External Sources Configuration");
				this.ALM_NodeName = Tr.Translate("License Management");

				// Clearing drops every alias subtree, including the connected one. extSrcRoot,
				// usersNode and sysUsersNode keep pointing at detached nodes until an attach
				// replaces them.
				treeView.Nodes.Clear();
				root = treeView.Nodes.Add(Tr.Translate("Administrator"));
				root.ImageKey = "administratorRootNode";
				root.SelectedImageKey = "administratorRootNode";

				aliasManager = new AlfaMSAliasManager();
				aliasesNode = root.Nodes.Add(Tr.Translate("Briritor Aliases"));
				// The manager is the Tag, so treeView_AfterSelect opens the alias grid panel for
				// this node.
				aliasesNode.Tag = aliasManager;
				aliasesNode.ImageKey = "aliasRootNode";
				aliasesNode.SelectedImageKey = "aliasRootNode";

				dbManager = new AlfaDbManager();

				// This node has no Tag and is recognised only by reference in the second branch
				// chain of treeView_AfterSelect.
				uatRoot = root.Nodes.Add(Tr.Translate("Usage Tracking"));
			}
			catch (Exception ex)
			{
				AlfaGui.ShowError(this, ex);
			}
			finally
			{
				this.treeView.EndUpdate();
			}
			#endregion InitTree

			try
			{
				aliasManager.ReadXml();
				// Copies the access mode loaded from the alias file, so it has to follow ReadXml.
				dbManager.SqlServerAdminAccessMode = aliasManager.SqlServerAdminAccessMode;
				UpdateAliasesNode();

				// CheckServerVars collects messages into the array instead of throwing. All
				// collected lines are shown together in one error box.
				AlfaStrArray serverVarsErrors = new AlfaStrArray();
				aliasManager.CheckServerVars(serverVarsErrors);
				if (serverVarsErrors.Count > 0)
				{
					AlfaGui.ShowError(serverVarsErrors.ToText());
				}
			}
			catch (Exception excep)
			{
				AlfaGui.ShowInfo(excep.Message);
			}

			root.Expand();
			// Selecting the root triggers treeView_AfterSelect, which puts the picture box back in
			// the right panel.
			treeView.SelectedNode = root;
			treeView.SelectedNode.EnsureVisible();
		}

		/// <summary>
		/// Adds one child per alias in manager order, with the alias as Tag. The alias equal by
		/// reference to connectedAlias gets the connected icon and its full subtree again through
		/// AttachNodesToConnectedAlias. That call also rescans external sources from ms.
		/// </summary>
		private void UpdateAliasesNode()
		{
			treeView.BeginUpdate();
			aliasesNode.Nodes.Clear();
			for (int i = 0; i < aliasManager.Aliases.Count; i++)
			{
				AlfaMSAlias alias = aliasManager.Aliases[i];
				TreeNode aliasNode = aliasesNode.Nodes.Add(alias.DisplayText);
				aliasNode.Tag = alias;
				if (alias == connectedAlias)
				{
					aliasNode.ImageKey = "aliasConnected";
					aliasNode.SelectedImageKey = "aliasConnected";

					AttachNodesToConnectedAlias(aliasNode);
				}
				else
				{
					aliasNode.ImageKey = "aliasDisconnected";
					aliasNode.SelectedImageKey = "aliasDisconnected";
				}
			}
			treeView.EndUpdate();
		}

		/// <summary>
		/// Routes a selection to right-panel content through two chains. The first chain matches by
		/// node identity, Tag type, parent Tag or caption text. The second chain runs for every
		/// node: usage tracking and assemblies replace whatever the first chain set and return, and
		/// all other nodes reach SetPropertyGridObject. That call only changes the panel for
		/// external-source nodes and extSrcRoot, so for other nodes the first chain's panel stays.
		/// </summary>
		private void treeView_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			if (e.Node == root)
			{
				SetRightPanelContent(pictureBox);
			}
			else if (e.Node.Tag is AlfaMSAliasManager)
			{
				InitAliasesDataSetPanel();
			}
			else if (e.Node.Tag is AlfaMSAlias)
			{
				AlfaMSAlias alias = (AlfaMSAlias)e.Node.Tag;
				AlfaHtmlPanel htmlPanel = new AlfaHtmlPanel(GetAliasHtmlReport(alias));
				SetRightPanelContent(htmlPanel);
			}
			else if (e.Node.Parent != null && e.Node.Parent.Tag is AlfaDbServerAlias)
			{
				AlfaDbServerAlias dbServerAlias = (AlfaDbServerAlias)e.Node.Parent.Tag;
				string dbName = dbServerAlias.ServerName + "\\" + e.Node.Text;
				AlfaHtmlPanel htmlPanel = new AlfaHtmlPanel(GetDatabaseHtmlReport(dbServerAlias, dbName));
				SetRightPanelContent(htmlPanel);
			}
			else if (e.Node.Text == domainConfigNodeName)
			{
				AlfaAdminAuthorizationConfigDataSetPanel adminPanel = new AlfaAdminAuthorizationConfigDataSetPanel(this.aliasManager, this.connectedAlias);
				SetRightPanelContent(adminPanel);
			}
			else if (e.Node == usersNode)
			{
				this.InitUserManagementPanel();
			}
			else if (e.Node == sysUsersNode)
			{
				this.InitSystemUserManagementPanel();
			}
			else if (e.Node.Text == jobScheduleNodeName)
			{
				this.InitJobSchedulesPanel();
			}
			else if (e.Node.Text == xmlObjectsNodeName)
			{
				AlfaAdminXMLObjectDataSetPanel adminPanel = new AlfaAdminXMLObjectDataSetPanel(ms);
				adminPanel.AdminHook += new AdminHook(OnAdminOperationDone);
				SetRightPanelContent(adminPanel);
			}
			else if (e.Node.Text == auditMngNodeName)
			{
				AlfaAdminAuditManagementDataSetPanel adminPanel = new AlfaAdminAuditManagementDataSetPanel(ms, this);
				SetRightPanelContent(adminPanel);
			}
			else if (e.Node.Text == userMngNodeName)
			{
				// The User Management parent node shows the same HTML report as the connected
				// alias node.
				AlfaHtmlPanel htmlPanel = new AlfaHtmlPanel(GetAliasHtmlReport(this.connectedAlias));
				SetRightPanelContent(htmlPanel);
			}

            // An independent if chain, not a continuation of the chain above, so it also runs
            // after one of those branches has set a panel.
            if (e.Node == uatRoot)
            {
                AlfaDesign.UAT.ProfileAndFunEvaluation profileAndFunEvaluation = new AlfaDesign.UAT.ProfileAndFunEvaluation(aliasManager);
                SetRightPanelContent(profileAndFunEvaluation);
                return;
            }
            else if (e.Node.Text == assebliesName)
            {
                AlfaAdminAssembliesDataSetPanel adminPanel = new AlfaAdminAssembliesDataSetPanel(ms, true);
                SetRightPanelContent(adminPanel);
                return;
            }
			else
			{
				SetPropertyGridObject(e.Node);
			}

		}

		/// <summary>
		/// The panel's AdminHook feeds alias edits, deletions and connections back into
		/// OnAdminOperationDone, which updates the tree. The hook is attached after the panel is
		/// placed.
		/// </summary>
		private void InitAliasesDataSetPanel()
		{
			AlfaAdminAliasDataSetPanel adminPanel = new AlfaAdminAliasDataSetPanel(this.aliasManager, true, this.connectedAlias);
			SetRightPanelContent(adminPanel);
			adminPanel.AdminHook += new AdminHook(OnAdminOperationDone);
		}

		/// <summary>
		/// Needs ms and extSrcRoot to be set. The manager is reinitialised and its pool and source
		/// lists are sorted in place. The node is then refilled with all pools first, each holding
		/// its own sources, followed by the top-level sources. The resulting order is sorted pools,
		/// then sorted loose sources.
		/// </summary>
		public void RescanExtSourceNodes()
		{
			ms.ExternalSourceManager.Init();
			ms.ExternalSourceManager.SourcePools.Sort();
			ms.ExternalSourceManager.Sources.Sort();

			treeView.BeginUpdate();
			extSrcRoot.Nodes.Clear();
			for (int i = 0; i < ms.ExternalSourceManager.SourcePools.Count; i++)
			{
				CreateExternalSourcePoolNode(extSrcRoot, ms.ExternalSourceManager.SourcePools[i]);
			}
			for (int i = 0; i < ms.ExternalSourceManager.Sources.Count; i++)
			{
				CreateExternalSourceNode(extSrcRoot, ms.ExternalSourceManager.Sources[i]);
			}
			treeView.EndUpdate();
		}

		/// <summary>
		/// Builds a pool node and a child node for each of its sources. The returned node lets add
		/// commands select it.
		/// </summary>
		private TreeNode CreateExternalSourcePoolNode(TreeNode aParent, AlfaExternalSourcePool anExtSrcPool)
		{
			TreeNode extSrcPoolNode = aParent.Nodes.Add(anExtSrcPool.Name);
			extSrcPoolNode.Tag = anExtSrcPool;
			extSrcPoolNode.ImageKey = "Folder";
			extSrcPoolNode.SelectedImageKey = "Folder";
			for (int j = 0; j < anExtSrcPool.Sources.Count; j++)
			{
				CreateExternalSourceNode(extSrcPoolNode, anExtSrcPool.Sources[j]);
			}
			return extSrcPoolNode;
		}

		private TreeNode CreateExternalSourceNode(TreeNode aParent, AlfaExternalSource anExtSrc)
		{
			TreeNode extSrcNode = aParent.Nodes.Add(anExtSrc.Name);
			// The Tag has to be set before BuildExternalSourceNode, which reads the source back
			// from the node.
			extSrcNode.Tag = anExtSrc;
			extSrcNode.ImageKey = "ExtSource";
			extSrcNode.SelectedImageKey = "ExtSource";
			this.BuildExternalSourceNode(extSrcNode);
			return extSrcNode;
		}

		/// <summary>
		/// Adds connection nodes first and object nodes after them, each object with its attribute
		/// nodes. CmEditExternalSource calls it again after clearing the node to rebuild the
		/// children from edited data.
		/// </summary>
		private void BuildExternalSourceNode(TreeNode aNode)
		{
			AlfaExternalSource aSource = (AlfaExternalSource)aNode.Tag;

			for (int j = 0; j < aSource.Connections.Count; j++)
			{
				CreateExternalSourceConnectionNode(aNode, aSource.Connections[j]);
			}

			for (int j = 0; j < aSource.Objects.Count; j++)
			{
				CreateExternalObjectNode(aNode, aSource.Objects[j]);
			}
		}

		private TreeNode CreateExternalSourceConnectionNode(TreeNode aParent, AlfaExternalSourceConnection aConn)
		{
			// Connection nodes show their connection string. OnNodeChanged refreshes the caption
			// from the same property after a grid edit.
			TreeNode extSrcConnNode = aParent.Nodes.Add(aConn.ConnectionString);
			extSrcConnNode.Tag = aConn;
			extSrcConnNode.ImageKey = "ExtSourceConnection";
			extSrcConnNode.SelectedImageKey = "ExtSourceConnection";
			return extSrcConnNode;
		}

		private TreeNode CreateExternalObjectNode(TreeNode aParent, AlfaExternalObject anObj)
		{
			// Object nodes show the class name and attribute nodes show the external name.
			// OnNodeChanged refreshes the captions from these properties.
			TreeNode extSrcObjNode = aParent.Nodes.Add(anObj.AlfaClass);
			extSrcObjNode.Tag = anObj;
			extSrcObjNode.ImageKey = "database";
			extSrcObjNode.SelectedImageKey = "database";
			for (int k = 0; k < anObj.Attributes.Count; k++)
			{
				CreateExternalAttribueNode(extSrcObjNode, anObj.Attributes[k]);
			}
			return extSrcObjNode;
		}

		private TreeNode CreateExternalAttribueNode(TreeNode aParent, AlfaExternalAttribute anAttr)
		{
			TreeNode extSrcAttrNode = aParent.Nodes.Add(anAttr.ExternalName);
			extSrcAttrNode.Tag = anAttr;
			extSrcAttrNode.ImageKey = "database";
			extSrcAttrNode.SelectedImageKey = "database";
			return extSrcAttrNode;
		}

		/// <summary>
		/// Writes the alias report into a UTF-8 memory stream, flushes so buffered text reaches the
		/// stream, rewinds, and reads it back as a string. On any failure the error is shown and
		/// the empty string is returned. Closing the writer also closes the stream.
		/// </summary>
		private string GetAliasHtmlReport(AlfaMSAlias anAlias)
		{
			string htmlMessage = "";
			MemoryStream stream = new MemoryStream(1024);
			StreamWriter writer = new StreamWriter(stream, Encoding.UTF8);
			try
			{
				anAlias.WriteHtml(writer);
				writer.Flush();
				stream.Position = 0;
				htmlMessage = new StreamReader(stream).ReadToEnd();
			}
			catch (Exception excep)
			{
				AlfaGui.ShowError(this, excep);
			}
			finally
			{
				writer.Close();
			}
			return htmlMessage;
		}

		/// <summary>
		/// Builds a small HTML page the same way: a style head, then a table whose caption is the
		/// database name, then one row with the server's driver name. It returns the empty string
		/// on failure.
		/// </summary>
		private string GetDatabaseHtmlReport(AlfaDbServerAlias dbServerAlias, string dbName)
		{
			string htmlMessage = "";
			MemoryStream stream = new MemoryStream(1024);
			StreamWriter writer = new StreamWriter(stream, Encoding.UTF8);
			try
			{
				writer.Write("<html>");
				AlfaHtmlUtility.WriteHtmlStyleHead(writer);
				writer.Write("<body>");
				AlfaHtmlUtility.WriteHtmlTableBeginTag(writer, 97);	//255 * 0.382
				AlfaHtmlUtility.WriteHtmlTableCaptionRow(writer, dbName);
				AlfaHtmlUtility.WriteHtmlTableRow(writer, "Driver", dbServerAlias.DriverName);
				AlfaHtmlUtility.WriteTableBodyHtmlEndTags(writer);
				writer.Flush();
				stream.Position = 0;
				htmlMessage = new StreamReader(stream).ReadToEnd();
			}
			catch (Exception excep)
			{
				AlfaGui.ShowError(this, excep);
			}
			finally
			{
				writer.Close();
			}
			return htmlMessage;
		}

		/// <summary>
		/// Callback from the admin panels. The runtime type of anObject depends on the operation:
		/// an alias for most cases, or an XML object for some edits. The finally block keeps the
		/// selected node visible on every path, including the early returns.
		/// </summary>
		private void OnAdminOperationDone(AdminOperations oper, Object anObject)
		{
			try
			{
				switch (oper)
				{
					case AdminOperations.Delete:

						// Removes the node whose Tag is the deleted alias. If no node matches, the
						// tree is left unchanged.
						AlfaMSAlias deletedAlias = (AlfaMSAlias)anObject;
						treeView.BeginUpdate();
						TreeNode aliasNode = GetNodeByAlias(deletedAlias);
						if (aliasNode != null)
						{
							aliasesNode.Nodes.Remove(aliasNode);
						}
						treeView.EndUpdate();
						break;

					case AdminOperations.New:

						AlfaMSAlias newAlias = (AlfaMSAlias)anObject;
						// Builds the caption from the name and solution caption, the same rule
						// CmAliasCreateCopy uses for DisplayText. For example, "Prod" with caption
						// "HR" gives "Prod : HR", and "Prod" with an empty caption gives "Prod".
						string aliasNodeName = String.IsNullOrEmpty(newAlias.SolutionCaption) ? newAlias.Name : 
							newAlias.Name + " : " + newAlias.SolutionCaption;
						aliasNode = aliasesNode.Nodes.Add(aliasNodeName);
						aliasNode.ImageKey = "aliasDisconnected";
						aliasNode.SelectedImageKey = "aliasDisconnected";
						aliasNode.Tag = newAlias;
						// Selecting the new node raises treeView_AfterSelect, which shows the
						// alias HTML report.
						treeView.SelectedNode = aliasNode;
						break;

					case AdminOperations.Edit:
						// Alias edits rebuild the aliases node and the alias panel. XML object
						// edits rescan the tree only for the object named
						// ExternalSourceConfiguration, the same object SaveExternalSourceConfig
						// writes.
						if (anObject is AlfaMSAlias)
						{
							//We have Briritor Alias
							this.UpdateAliasesNode();
							this.InitAliasesDataSetPanel();
							this.Refresh();
						}
						else if (anObject is AlfaXmlObject)
						{
							//We have Config Objects
							AlfaXmlObject xmlObj = (AlfaXmlObject)anObject;

							if (xmlObj.Name == "ExternalSourceConfiguration")
							{
								this.RescanExtSourceNodes();
							}
						}
						break;
					case AdminOperations.RescanAll:
						this.UpdateAliasesNode();
						this.InitAliasesDataSetPanel();
						this.Refresh();
						break;
					case AdminOperations.Connect:
						// ConnectToAlias prompts for a login and leaves this.connectedAlias null
						// when the prompt is cancelled or opening fails. The flag on the passed
						// alias object is set only when the field shows a connection.
						AlfaMSAlias connectedAlias = (AlfaMSAlias)anObject;
						aliasNode = GetNodeByAlias(connectedAlias);

						if (aliasNode != null)
						{
							this.ConnectToAlias(aliasNode);
						}
						if (this.connectedAlias != null)
						{
							connectedAlias.bConnectedToDB = true;
						}
						break;
					case AdminOperations.Disconnect:
						AlfaMSAlias disconnectedAlias = (AlfaMSAlias)anObject;
						aliasNode = GetNodeByAlias(disconnectedAlias);
						if (aliasNode != null)
						{
							this.DisconnectFromAlias(aliasNode);
							disconnectedAlias.bConnectedToDB = false;
						}
						break;

					case AdminOperations.DisconnectExistingConnection:
						// There is nothing to drop when no alias is connected.
						if (this.connectedAlias == null)
						{
							return;
						}
						TreeNode existingConnectionAliasNode = null;
						existingConnectionAliasNode = GetNodeByAlias(this.connectedAlias);
						this.DisconnectFromAlias(existingConnectionAliasNode);
						break;

					// After the user confirms, any existing connection is dropped and the given
					// alias is connected, which prompts for a login. The license rescan runs only
					// if that connection succeeds, between InitFenlaNex and ClearFenlaNex. The
					// alias is disconnected again afterwards, so the session ends with no
					// connection.
					case AdminOperations.RescanLicense:
						if (!AlfaGui.ShowInfoYesNo(
							Tr.Translate("Would you like to rescan the workspace configuration based on the updated license?"),
							Tr.Translate("License has been updated")))
						{
							return;
						}

						if (this.connectedAlias != null)
						{
							TreeNode existingConnectionSessionAliasNode = this.GetNodeByAlias(this.connectedAlias);
							this.DisconnectFromAlias(existingConnectionSessionAliasNode);
						}

						var currentAlfaAlias = anObject as AlfaMSAlias;
						TreeNode currentAlfaAliasNode = this.GetNodeByAlias(currentAlfaAlias);
						this.ConnectToAlias(currentAlfaAliasNode);
						
						if (this.connectedAlias == null)
						{
							return;
						}

						AlfaRunTimeEnv.InitFenlaNex(this.ms);
						this.ms.RescanLicense();
						AlfaRunTimeEnv.ClearFenlaNex();
						this.DisconnectFromAlias(currentAlfaAliasNode);
						break;
				}
			}
			finally
			{
				if (this.treeView.SelectedNode != null)
				{
					this.treeView.SelectedNode.EnsureVisible();
				}
			}
		}

		/// <summary>
		/// Scans only the direct children of the aliases node and compares Tags by reference. It
		/// returns null when no node matches. The cast assumes every child there carries an
		/// AlfaMSAlias Tag.
		/// </summary>
		private TreeNode GetNodeByAlias(AlfaMSAlias alias)
		{
			TreeNode aliasNode = null;
			for (int i = 0; i < aliasesNode.Nodes.Count; i++)
			{
				if ((AlfaMSAlias)aliasesNode.Nodes[i].Tag == alias)
				{
					aliasNode = aliasesNode.Nodes[i];
					break;
				}
			}
			return aliasNode;
		}

		/// <summary>
		/// Takes a snapshot of the current children, empties the panel and adds the new control; a
		/// null control leaves the panel empty. Old controls are disposed except the reused picture
		/// box and the control being set again. When the form has a handle, disposal is queued with
		/// BeginInvoke, so a panel whose own event led here finishes running before it is
		/// destroyed.
		/// </summary>
		private void SetRightPanelContent(Control panel)
		{
			Control[] oldControls = new Control[this.rightPanel.Controls.Count];
			this.rightPanel.Controls.CopyTo(oldControls, 0);
			this.rightPanel.Controls.Clear();
			if (panel != null)
			{
				this.rightPanel.Controls.Add(panel);
			}
			foreach (Control oldControl in oldControls)
			{
				// pictureBox is reused; other panels are created anew and released once removed.
				if (oldControl != pictureBox && oldControl != panel)
				{
					if (this.IsHandleCreated)
					{
						this.BeginInvoke(new Action(oldControl.Dispose));
					}
					else
					{
						oldControl.Dispose();
					}
				}
			}
		}

		/// <summary>
		/// Acts only on a left double click on a node tagged with a server alias that is not yet
		/// connected. The node's database list is filled only when ConnectToServer reports success.
		/// </summary>
		private void treeView_NodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
		{
			if (e.Button == MouseButtons.Left)
			{
				Cursor cursor = this.Cursor;
				this.Cursor = Cursors.WaitCursor;

				if (e.Node.Tag is AlfaDbServerAlias)
				{
					AlfaDbServerAlias dbServerAlias = (AlfaDbServerAlias)e.Node.Tag;

					if (!dbServerAlias.Connected)
					{
						if (this.ConnectToServer(dbServerAlias))
						{
							this.UpdateDbNodes(e.Node, dbServerAlias);
						}
					}
				}
				this.Cursor = cursor;
			}
		}

		/// <summary>
		/// Clears the node's children before querying. If the query fails, the error is shown and
		/// the node stays empty with its icon unchanged. On success each database name becomes a
		/// child node, and the server node gets the connected icon, is expanded and is selected.
		/// </summary>
		private void UpdateDbNodes(TreeNode node, AlfaDbServerAlias aDbAlias)
		{
			treeView.BeginUpdate();
			node.Nodes.Clear();
			AlfaStrArray dbNames = null;

			// Firstly we try to connect
			try
			{
				dbNames = dbManager.GetAllDatabases(aDbAlias, true);
			}
			catch (Exception e)
			{
				AlfaGui.ShowError(this, e);
			}

			if (dbNames != null)
			{
				for (int i = 0; i < dbNames.Count; i++)
				{
					TreeNode dbNode = node.Nodes.Add(dbNames[i]);
					dbNode.ImageKey = "database";
					dbNode.SelectedImageKey = "database";
				}
				node.ImageKey = "sqlServerConnected";
				node.SelectedImageKey = "sqlServerConnected";
				node.Expand();
				treeView.SelectedNode = node;
			}
			treeView.EndUpdate();
		}

		private bool ConnectToServer(AlfaDbServerAlias srvAlias)
		{
			try
			{
				// The first attempt uses the stored settings with a timeout argument of 30. Any
				// exception falls through to the interactive login dialog.
				dbManager.ConnectServer(srvAlias, 30);
				return true;
			}
			catch (System.Exception)
			{
				AlfaSrvLoginDialog dlg = null;
				try
				{
					dlg = new AlfaSrvLoginDialog(srvAlias, dbManager);
					dlg.ShowDialog(this);
					if (dlg.DialogResult == DialogResult.OK)
					{
						// Success in the login dialog counts as connected. Cancelling leads to the
						// false return below.
						return true;
					}
				}
				finally
				{
					if (dlg != null)
					{
						dlg.Dispose();
					}
				}
			}
			return false;
		}

		/// <summary>
		/// On a right click the node is selected first, because every Ce and Cm method reads
		/// treeView.SelectedNode rather than the clicked node. Selecting it also raises
		/// treeView_AfterSelect, so the right panel changes with the menu.
		/// </summary>
		private void treeView_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
		{
			if (e.Button == MouseButtons.Right)
			{
				treeView.SelectedNode = e.Node;
				AlfaUniEntryArray entries = new AlfaUniEntryArray();
				// A single separator instance is added at each place a divider is needed.
				AlfaUniEntry separator = new AlfaUniEntry("-", "-");

				if (e.Node.Tag is AlfaMSAlias)
				{
					// Connect and Disconnect share CeAliasConnected, which enables "aliasConnect"
					// only when this alias is not connected and every other entry only when it is.
					AlfaUniEntry entry = new AlfaUniEntry("aliasConnect", Tr.Translate("Connect"));
					entry.Enabler += this.CeAliasConnected;
					entry.Handler += this.CmAliasConnect;
					entries.Add(entry);

					entry = new AlfaUniEntry("aliasDisconnect", Tr.Translate("Disconnect"));
					entry.Enabler += this.CeAliasConnected;
					entry.Handler += this.CmAliasDisconnect;
					entries.Add(entry);

					entry = new AlfaUniEntry("aliasCopy", Tr.Translate("Create the Alias as Copy"));
					entry.Enabler += this.CeAliasCreateCopy;
					entry.Handler += this.CmAliasCreateCopy;
					entries.Add(entry);

					entries.Add(separator);

					entry = new AlfaUniEntry("archiveDbAdb", Tr.Translate("Archive Current Database..."));
					entry.Enabler += this.CeArchiveDB;
					entry.Handler += this.CmArchiveDB;
					entries.Add(entry);

					entry = new AlfaUniEntry("restoreDbAdb", Tr.Translate("Restore Database Archive..."));
					entry.Enabler += this.CeRestoreDB;
					entry.Handler += this.CmRestoreDB;
					entries.Add(entry);

					entry = new AlfaUniEntry("releaseDb", Tr.Translate("Release Restricted Mode"));
					entry.Enabler += this.CeReleaseRestrictedMode;
					entry.Handler += this.CmReleaseRestrictedMode;
					entries.Add(entry);

					entries.Add(separator);

					entry = new AlfaUniEntry("anonymizedArchDbAdb", Tr.Translate("Archive Current Database with Anonymized Data..."));
					entry.Enabler += this.CeArchiveAnonDB;
					entry.Handler += this.CmArchiveAnonDB;
					entries.Add(entry);

					// These two entries are added to the list before their enabler and handler are
					// attached. This works because the same object is referenced.
					entry = new AlfaUniEntry("AnonimizeMM", Tr.Translate("Anonymize Data..."));
					entries.Add(entry);
					entry.Enabler += this.CeAnonymizeMetaModel;
					entry.Handler += this.CmAnoymizeMetaModel;

					entry = new AlfaUniEntry("AnonimizeUser", Tr.Translate("Anonymize User Data..."));
					entries.Add(entry);
					entry.Enabler += this.CeAnonymizeUserMetaModel;
					entry.Handler += this.CmAnoymizeUserMetaModel;

					entries.Add(separator);

					entry = new AlfaUniEntry("activateAudit", Tr.Translate("Activate Audit"));
					entry.Enabler += this.CeActivateAudit;
					entry.Handler += this.CmActivateAudit;
					entries.Add(entry);

					entry = new AlfaUniEntry("deactivateAudit", Tr.Translate("Deactivate Audit"));
					entry.Enabler += this.CeDeactivateAudit;
					entry.Handler += this.CmDeactivateAudit;
					entries.Add(entry);

					entries.Add(separator);

					// Execute Script and Update Assembly reuse CeAliasConnected. Their names are
					// not "aliasConnect", so they are enabled only while this alias is the
					// connected one.
					entry = new AlfaUniEntry("ExecuteScript", Tr.Translate("Execute Script..."));
					entries.Add(entry);
					entry.Enabler += this.CeAliasConnected;
					entry.Handler += this.CmExecuteScriptHandler;


					entry = new AlfaUniEntry("UpdateAssembly", Tr.Translate("Update Assembly..."));
					entries.Add(entry);
					entry.Enabler += this.CeAliasConnected;
					entry.Handler += this.CmUpdateAssemblyHandler;

					entry = new AlfaUniEntry("UpdateMM", Tr.Translate("Update Meta-Model"));
					entries.Add(entry);
					entry.Enabler += this.CeUpdateMetaModel;
					entry.Handler += this.CmUpdateMetaModel;

					entry = new AlfaUniEntry("SaveConfig", Tr.Translate("Create Configuration Meta-Model Update File"));
					entries.Add(entry);
					entry.Enabler += this.CeSaveConfigMetaModel;
					entry.Handler += this.CmSaveConfigMetaModel;

					entry = new AlfaUniEntry("checkSmtp", Tr.Translate("Check SMTP"));
					entry.Enabler += this.CeCheckSMTP;
					entry.Handler += this.CmCheckSMTP;
					entries.Add(entry);

					entries.Add(separator);

					entry = new AlfaUniEntry("", Tr.Translate("Register Event Logger"));
					entry.Enabler += this.CeRegisterEventLogging;
					entry.Handler += this.CmRegisterEventLogging;
					entries.Add(entry);
				}
				else if (e.Node == extSrcRoot)
				{
					entries.Add("addExtSrcPool", Tr.Translate("Add New External Source Pool"), this.CmAddNewExternalSourcePool);
					entries.Add(separator);
					entries.Add("addExtSrc", Tr.Translate("Add New LDAP External Source"), this.CmAddNewExternalSourceLDAP);
					entries.Add("addExtSrc", Tr.Translate("Add New SQL Server External Source"), this.CmAddNewExternalSourceSqlServer);
					entries.Add("addExtSrc", Tr.Translate("Add New Access External Source"), this.CmAddNewExternalSourceAccess);
				}
				else if (e.Node.Tag is AlfaExternalSourcePool)
				{
					entries.Add("addExtSrc", Tr.Translate("Add New LDAP External Source"), this.CmAddNewExternalSourceLDAP);
					entries.Add("addExtSrc", Tr.Translate("Add New SQL Server External Source"), this.CmAddNewExternalSourceSqlServer);
					entries.Add("addExtSrc", Tr.Translate("Add New Access Source"), this.CmAddNewExternalSourceAccess);
					entries.Add(separator);
					entries.Add("delete", Tr.Translate("Delete"), this.CmDelete);
				}
				else if (e.Node.Tag is AlfaExternalSource)
				{
					AlfaExternalSource extSource = (AlfaExternalSource)e.Node.Tag;
					// Only LDAP, SQL Server and Oracle sources get the configure entry. Other
					// types, such as Access, offer only connections, objects and delete.
					switch (extSource.Type)
					{
						case AlfaExternalSource.Types.LDAP:
							entries.Add("editExtSrc", Tr.Translate("Configure External Source"), this.CmEditExternalSource);
							break;
						case AlfaExternalSource.Types.SQLServer:
							entries.Add("editExtSrc", Tr.Translate("Configure External Source"), this.CmEditExternalSource);
							break;
						case AlfaExternalSource.Types.ORACLE:
							entries.Add("editExtSrc", Tr.Translate("Configure External Source"), this.CmEditExternalSource);
							break;
					}
					entries.Add(separator);
					entries.Add("addConn", Tr.Translate("Add New External Connection"), this.CmAddNewExternalConnection);
					entries.Add("addObj", Tr.Translate("Add New External Object"), this.CmAddNewExternalObject);
					entries.Add(separator);
					entries.Add("delete", Tr.Translate("Delete"), this.CmDelete);
				}
				else if (e.Node.Tag is AlfaExternalObject)
				{
					entries.Add("addAttr", Tr.Translate("Add New External Attribute"), this.CmAddNewExternalAttribute);
					entries.Add("delete", Tr.Translate("Delete"), this.CmDelete);
				}
				else if (e.Node.Tag is AlfaExternalSourceConnection)
				{
					entries.Add("delete", Tr.Translate("Delete"), this.CmDelete);
				}
				else if (e.Node.Tag is AlfaExternalAttribute)
				{
					entries.Add("delete", Tr.Translate("Delete"), this.CmDelete);
				}

				// Nodes with no matching branch, such as the root or the user management nodes,
				// build no entries and show no menu.
				if (entries.Count > 0)
				{
					_cMenu.Entries.Clear();
					_cMenu.Entries.AddRange(entries);
					_cMenu.Show(PointToScreen(e.Location));
				}
			}
		}

		/// <summary>
		/// Enabled only while this alias is connected and its application server setting is not
		/// specified.
		/// </summary>
		private void CeCheckSMTP(AlfaUniEntry entry)
		{
			AlfaMSAlias alias = (AlfaMSAlias)treeView.SelectedNode.Tag;
			entry.Enabled = this.IsConnected(alias) && !alias.ApplicationServer.IsSpecified();
		}

		/// <summary>
		/// The dialog works with the session's model source, so it returns early when no alias is
		/// connected.
		/// </summary>
		private void CmCheckSMTP(AlfaUniEntry entry)
		{
			this.Refresh();
			if (this.connectedAlias == null)
			{
				return;
			}
			SMTPTestDialog dlg = new SMTPTestDialog(connectedAlias, ms);
			dlg.ShowDialog();
			dlg.Dispose();
		}
		/// <summary>
		/// Does not require a connection. It needs active logging on the alias and a source name
		/// that is not blank.
		/// </summary>
		private void CeRegisterEventLogging(AlfaUniEntry entry)
		{
			AlfaMSAlias alias = (AlfaMSAlias)treeView.SelectedNode.Tag;
			entry.Enabled = alias.LogConfig.Active && !string.IsNullOrWhiteSpace(alias.LogConfig.LogSourceName);
		}

		/// <summary>
		/// Registers the event log source named in the alias, initialises logging for the alias,
		/// then writes and shows the same message with the source name filled in for {0}.
		/// </summary>
		private void CmRegisterEventLogging(AlfaUniEntry entry)
		{
			try
			{
				AlfaMSAlias alias = (AlfaMSAlias)treeView.SelectedNode.Tag;
				LogWriterBase.RegisterLogSource(alias.LogConfig.LogSourceName);
				AlfaRunTimeEnv.InitBriritorLogging(alias);
				string log = string.Format(Tr.Translate("Event logger '{0}' has been successfully registered."), alias.LogConfig.LogSourceName);
				LogHelper.WriteInfo(LogSubjects.Model, log);
				AlfaGui.ShowInfo(log);
			}
			catch (Exception ex)
			{
				AlfaGui.ShowError(this, ex);
			}
		}

		private void CeAliasConnected(AlfaUniEntry entry)
		{
			AlfaMSAlias alias = (AlfaMSAlias)treeView.SelectedNode.Tag;
			bool isConnected = this.IsConnected(alias);
			if (entry.Name == "aliasConnect")
			{
				entry.Enabled = !isConnected;
			}
			else
			{
				entry.Enabled = isConnected;
			}
		}

		/// <summary>
		/// The entry stays disabled unless the selected node carries an alias. It is then enabled
		/// only while no alias at all is connected, which matches the early return in
		/// CmUpdateMetaModel.
		/// </summary>
		private void CeUpdateMetaModel(AlfaUniEntry entry)
		{
			entry.Enabled = false;
			if ((AlfaMSAlias)treeView.SelectedNode.Tag == null)
			{
				return;
			}
			entry.Enabled = (this.connectedAlias == null);
		}

		/// <summary>
		/// Enabled when nothing is connected or when the selected alias is the connected one.
		/// </summary>
		private void CeAnonymizeMetaModel(AlfaUniEntry entry)
		{
			entry.Enabled = false;
			AlfaMSAlias alias = (AlfaMSAlias)treeView.SelectedNode.Tag;
			if (alias == null)
			{
				return;
			}
			entry.Enabled = (this.connectedAlias == alias || this.connectedAlias == null);
		}

		/// <summary>
		/// Needs this alias connected and a class named "Person" in the current model source that
		/// is marked ShouldBeAnonymized.
		/// </summary>
		private void CeAnonymizeUserMetaModel(AlfaUniEntry entry)
		{
			bool isReadyForUserAnonymization = false;
			var alias = (AlfaMSAlias)treeView.SelectedNode.Tag;			

			if (alias != null 
				&& this.IsConnected(alias))
			{
				var personClass = ms.FindClassByName("Person");
				if (personClass != (AlfaClass)null && personClass.ShouldBeAnonymized)
				{
					isReadyForUserAnonymization = true;
				}
			}

			entry.Enabled = isReadyForUserAnonymization;
		}

		/// <summary>
		/// Needs this alias connected and the model source's database open.
		/// </summary>
		private void CeSaveConfigMetaModel(AlfaUniEntry entry)
		{
			entry.Enabled = false;
			AlfaMSAlias alias = (AlfaMSAlias)treeView.SelectedNode.Tag;
			if (alias == null)
			{
				return;
			}
			entry.Enabled = (this.connectedAlias == alias && this.ms != null && this.ms.DB != null && this.ms.DB.IsOpen());
		}

		/// <summary>
		/// The current connection is dropped before connecting to the selected alias, so at most
		/// one alias is connected. If the login prompt is then cancelled, the session stays
		/// disconnected.
		/// </summary>
		private void CmAliasConnect(AlfaUniEntry entry)
		{
			Cursor cursor = this.Cursor;
			this.Cursor = Cursors.WaitCursor;
			this.Refresh();

			this.DisconnectFromAlias();//Disconnect existing connection
			this.ConnectToAlias(treeView.SelectedNode);
			this.Cursor = cursor;
		}

		/// <summary>
		/// The dialog fills the AlfaLoginInfo passed to it in place. The method returns null for
		/// any result other than OK. Empty and case-sensitive user names are accepted.
		/// </summary>
		private AlfaLoginInfo GetUserLoginInfo(AlfaMSAlias anAlias)
		{
			AlfaLoginInfo anUserLoginInfo = new AlfaLoginInfo();

			AlfaLoginDlg dlg = new AlfaLoginDlg(anUserLoginInfo, DeveloperMode.Developer);
			dlg.ShowAliasSelector = false;
			dlg.EnableEmptyUserName = true;
			dlg.FillUserNameOnShow = false;
			dlg.ShowForgotPasswordLabel = false;
			dlg.UserNameControlCaption = Tr.Translate("Database User Name");
			dlg.CaseSensitiveUserName = true;

			DialogResult result = dlg.ShowDialog(this);

			dlg.Dispose();

			if (result != DialogResult.OK)
			{
				return null;
			}

			return anUserLoginInfo;
		}

		/// <summary>
		/// Prompts for a login and returns with nothing changed if it is cancelled. connectedAlias
		/// is set before OpenModelSource because OpenModelSource calls SetCurrentCulture, which
		/// applies the culture to ms only while connectedAlias is set. Child nodes are attached
		/// after the model source is running, because the external source rescan reads it. The
		/// login is stored only once every step has succeeded.
		/// </summary>
		private void ConnectToAlias(TreeNode anAliasNode)
		{
			#region ConnectToAlias
			AlfaMSAlias anAlias = (AlfaMSAlias)anAliasNode.Tag;

			AlfaLoginInfo anUserLoginInfo = this.GetUserLoginInfo(anAlias);
			if (anUserLoginInfo == null)
			{
				return;
			}

			Cursor cursor = this.Cursor;
			Cursor = Cursors.WaitCursor;
			try
			{
				AlfaRunTimeEnv.InitBriritorLogging(anAlias);
				treeView.BeginUpdate();

				connectedAlias = anAlias;
				this.OpenModelSource(anAlias, anUserLoginInfo);

				anAliasNode.ImageKey = "aliasConnected";
				anAliasNode.SelectedImageKey = "aliasConnected";

				AttachNodesToConnectedAlias(anAliasNode);

				connectionLoginInfo = anUserLoginInfo;
			}
			catch (Exception exception)
			{
				// On failure the partly opened model source is closed and both connection fields
				// are cleared. SetCurrentCulture then applies the culture to the thread, since
				// connectedAlias is null again.
				CloseModelSource();
				AlfaGui.ShowError(this, exception);
				connectedAlias = null;
				connectionLoginInfo = null;
				SetCurrentCulture(false);
			}
			finally
			{
				treeView.EndUpdate();
				Cursor = cursor;
			}
			#endregion ConnectToAlias
		}

		/// <summary>
		/// Finds the node of the connected alias and, for that node only, closes the model source,
		/// removes its children and resets its icon. Unlike the node overload it leaves
		/// connectionLoginInfo as it is. If no connection exists or no node matches, nothing
		/// changes.
		/// </summary>
		private void DisconnectFromAlias()
		{
			if (connectedAlias != null)
			{
				try
				{
					for (int i = 0; i < aliasesNode.Nodes.Count; i++)
					{
						TreeNode otherAliasNode = aliasesNode.Nodes[i];

						if ((AlfaMSAlias)otherAliasNode.Tag == connectedAlias)
						{
							this.CloseModelSource();
							treeView.BeginUpdate();
							otherAliasNode.Nodes.Clear();

							this.connectedAlias = null;
							otherAliasNode.ImageKey = "aliasDisconnected";
							otherAliasNode.SelectedImageKey = "aliasDisconnected";

							treeView.EndUpdate();
							this.Refresh();

							break;
						}
					}
				}
				catch (Exception e)
				{
					AlfaGui.ShowError(this, e);
				}
			}
		}

		/// <summary>
		/// Replaces the alias's children with a fixed sequence: domain configuration, external
		/// sources, user management with Users and System Users, XML objects, job schedules and
		/// assemblies. extSrcRoot must be assigned before RescanExtSourceNodes fills it. usersNode
		/// and sysUsersNode are replaced here, which matters because treeView_AfterSelect compares
		/// them by reference.
		/// </summary>
		private void AttachNodesToConnectedAlias(TreeNode anAliasNode)
		{
			AlfaMSAlias anAlias = (AlfaMSAlias)anAliasNode.Tag;

			anAliasNode.Nodes.Clear();

			//Domain Accessibility Configuration
			TreeNode userMngNode = anAliasNode.Nodes.Add(this.domainConfigNodeName);
			userMngNode.ImageKey = "authorizationConfiguration";
			userMngNode.SelectedImageKey = "authorizationConfiguration";

			//External Source Configuration
			this.extSrcRoot = anAliasNode.Nodes.Add(this.extSrcNodeName);
			this.extSrcRoot.ImageKey = "Folder";
			this.extSrcRoot.SelectedImageKey = "Folder";
			this.RescanExtSourceNodes();

			//User Management
			userMngNode = anAliasNode.Nodes.Add(this.userMngNodeName);
			userMngNode.ImageKey = "userManagement";
			userMngNode.SelectedImageKey = "userManagement";

			this.usersNode = userMngNode.Nodes.Add(Tr.Translate("Users"));
			this.usersNode.ImageKey = "users";
			this.usersNode.SelectedImageKey = "users";

			this.sysUsersNode = userMngNode.Nodes.Add(Tr.Translate("System Users"));
			this.sysUsersNode.ImageKey = "users";
			this.sysUsersNode.SelectedImageKey = "users";

			//XML Objects Management
			TreeNode xmlObjectsNode = anAliasNode.Nodes.Add(this.xmlObjectsNodeName);
			xmlObjectsNode.ImageKey = "XML_Object";
			xmlObjectsNode.SelectedImageKey = "XML_Object";

			TreeNode jobScheduleNode = anAliasNode.Nodes.Add(this.jobScheduleNodeName);
			jobScheduleNode.ImageKey = "";
			jobScheduleNode.SelectedImageKey = "";

			//Assemblies Management
			TreeNode assebliesNode = anAliasNode.Nodes.Add(this.assebliesName);
			assebliesNode.ImageKey = "assemblies";
			assebliesNode.SelectedImageKey = "assemblies";

			//Expand first level
			anAliasNode.Expand();

		}

		/// <summary>
		/// Replaces a stored assembly in two transactions. The first transaction deletes, with
		/// cascade, every assembly instance whose NAME equals the file name. The file is then read,
		/// and the second transaction creates a new instance with the name, the file date and the
		/// bytes. The deletion is committed before the file is read, so a read failure leaves no
		/// instance under that name.
		/// </summary>
		private void CmUpdateAssemblyHandler(AlfaUniEntry entry)
		{
			OpenFileDialog dlg = new OpenFileDialog();
			dlg.Filter=".NET Assemly (*.dll)|*.dll";
			DialogResult result = dlg.ShowDialog();
			dlg.Dispose();
			if (result != DialogResult.OK)
			{
				return;
			}
			string fileFullName = dlg.FileName;
			FileInfo file = new FileInfo(fileFullName);

			ms.StartInMemoryTransaction(true);
			bool bCommitted = false;
			try
			{
				AlfaSql sql = new AlfaSql(AlfaAssemblyManager.CLASS_ALFA_ASSEMBLY, "NAME", "NAME");
				// Single quotes are doubled so the name stays inside the quoted literal. For
				// example, O'Neil.dll becomes 'O''Neil.dll'.
				sql.Where = "NAME = '" + file.Name.Replace("'", "''") + "'";
				AlfaDataSet ds = ms.GetDataSet(sql);
				if (ds != null && ds.Count > 0)
				{
					for (int i = 0; i < ds.Count; i++)
					{
						ms.DeleteInstanceCascade(ds[i].Reference);
					}
				}
				// The flag becomes true only if every delete ran. It is passed to
				// EndInMemoryTransaction as its first argument, and the method stops here when it
				// stays false.
				bCommitted = true;
			}
			catch (Exception ex)
			{
				AlfaGui.ShowError(this, ex);
			}
			finally
			{
				ms.EndInMemoryTransaction(bCommitted, false);
			}
			if (!bCommitted)
			{
				return;
			}

			FileStream fileStream = null;
			byte[] fileContent;
			try
			{
				fileStream = new FileStream(fileFullName, FileMode.Open, FileAccess.Read, FileShare.Read);
				// The whole file is read into one array sized from the stream length, in a single
				// Read call.
				fileContent = new byte[(int)fileStream.Length];
				fileStream.Read(fileContent, 0, fileContent.Length);
			}
			catch (Exception ex)
			{
				AlfaGui.ShowError(this, ex);
				return;
			}
			finally
			{
				if (fileStream != null)
				{
					fileStream.Close();
				}
			}
			AlfaClass assemblyClass = ms.FindClassByName(AlfaAssemblyManager.CLASS_ALFA_ASSEMBLY);
			AlfaInstance assemblyInstance = null;

			ms.StartInMemoryTransaction(true);
			bCommitted = false;
			try
			{
				assemblyInstance = ms.CreateInstance(assemblyClass);
				assemblyInstance.PutValue("NAME", file.Name);
				// The date is stored as a short date string formatted with the thread's current
				// culture.
				assemblyInstance.PutValue("DATE", file.LastWriteTime.ToShortDateString());
				using (AlfaBuffer assemblyBuffer = new AlfaBuffer(fileContent))
				{
					assemblyInstance.PutValue("BUFFER", assemblyBuffer);
				}
				bCommitted = true;
			}
			catch (Exception ex)
			{
				AlfaGui.ShowError(this, ex);
			}
			finally
			{
				ms.EndInMemoryTransaction(bCommitted, false);
			}
			if (bCommitted)
			{
				// After a successful commit the new instance is dropped from the model source's
				// memory.
				ms.RemoveInstanceFromMemory(assemblyInstance);
			}
		}

        /// <summary>
        /// Opens the script form modally over the current model source.
        /// </summary>
        private void CmExecuteScriptHandler(BellaTra.AlfaUniEntry entry)
        {
            AlfaDesign.ScriptForm form = new AlfaDesign.ScriptForm(ms);
            form.ShowDialog();
            form.Dispose();
        }

        private void CmAliasDisconnect(AlfaUniEntry entry)
		{
			this.DisconnectFromAlias(treeView.SelectedNode);
		}

		/// <summary>
		/// Closes the model source no matter which alias node is passed, then empties the node,
		/// resets its icon and clears both connection fields. If closing throws, the error is shown
		/// and the fields keep their values.
		/// </summary>
		private void DisconnectFromAlias(TreeNode aliasNode)
		{
			Cursor cursor = this.Cursor;
			this.Cursor = Cursors.WaitCursor;
			this.Refresh();

			try
			{
				treeView.BeginUpdate();
				this.CloseModelSource();
				aliasNode.Nodes.Clear();
				aliasNode.ImageKey = "aliasDisconnected";
				aliasNode.SelectedImageKey = "aliasDisconnected";
				connectedAlias = null;
				connectionLoginInfo = null;

			}
			catch (Exception exception)
			{
				AlfaGui.ShowError(this, exception);
			}
			finally
			{
				treeView.EndUpdate();
				Cursor = cursor;
			}
		}

		/// <summary>
		/// Always enabled. The alias read from the Tag is not consulted.
		/// </summary>
		private void CeAliasCreateCopy(AlfaUniEntry entry)
		{
			AlfaMSAlias alias = (AlfaMSAlias)treeView.SelectedNode.Tag;
			entry.Enabled = true;
		}

		/// <summary>
		/// Copies the selected alias through XML serialization and appends the first free numeric
		/// suffix. For example, "Prod" becomes "Prod_1", or "Prod_2" when "Prod_1" already exists.
		/// The copy is added, the alias file is written, and the New operation adds and selects its
		/// node.
		/// </summary>
		private void CmAliasCreateCopy(AlfaUniEntry entry)
		{
			try
			{
				AlfaMSAlias selectedAlias = (AlfaMSAlias)treeView.SelectedNode.Tag;
				AlfaMSAlias newAlias = new AlfaMSAlias();
				XmlSerializableUtils.Copy(selectedAlias, "AlfaMSAlias", newAlias);

				int i = 1;
				while (true)
				{
					string newName = newAlias.Name + "_" + i;
					AlfaMSAlias existingAlias = aliasManager.Aliases.FindByName(newName);
					if (existingAlias == null)
					{
						newAlias.Name = newName;
						newAlias.DisplayText = String.IsNullOrEmpty(newAlias.SolutionCaption) ? newAlias.Name :
							newAlias.Name + " : " + newAlias.SolutionCaption;
						break;
					}
					++i;
				}

				aliasManager.Aliases.Add(newAlias);
				aliasManager.WriteXml(AlfaMSAliasManager.FileFullName);

				this.OnAdminOperationDone(AdminOperations.New, newAlias);
			}
			catch (Exception exception)
			{
				AlfaGui.ShowError(this, exception);
			}
		}

		/// <summary>
		/// Builds a fresh user panel on the connected session and subscribes to its operations, so
		/// every change rebuilds the panel. Construction errors are shown, and the cursor is
		/// restored in all cases.
		/// </summary>
		private void InitUserManagementPanel()
		{
			Cursor cursor = this.Cursor;
			this.Cursor = Cursors.WaitCursor;
			try
			{
				var userPanel = new AlfaDesign.AlfaUserDataSetPanel(this.ms, this.connectedAlias, 300, this);
				userPanel.UserOperationDone += this.UserOperationHandler;
				this.SetRightPanelContent(userPanel);
			}
			catch (Exception exc)
			{
				AlfaGui.ShowError(this, exc);
			}
			finally
			{
				this.Cursor = cursor;
			}
		}

		/// <summary>
		/// New, edit and delete all reload the panel. SetRightPanelContent then disposes the
		/// previous instance.
		/// </summary>
		private void UserOperationHandler(AlfaDesign.AlfaUserDataSetPanel.Operations operation, AlfaUser user)
		{
			switch (operation)
			{
				case AlfaDesign.AlfaUserDataSetPanel.Operations.New:
				case AlfaDesign.AlfaUserDataSetPanel.Operations.Edit:
					{
						this.InitUserManagementPanel();
						break;
					}
				case AlfaDesign.AlfaUserDataSetPanel.Operations.Delete:
					{
						this.InitUserManagementPanel();
						break;
					}
			}
		}

		private void InitSystemUserManagementPanel()
		{
			Cursor cursor = this.Cursor;
			this.Cursor = Cursors.WaitCursor;
			try
			{
				var userPanel = new AlfaDesign.AlfaSystemUserDataSetPanel(this.ms, this.connectedAlias, 300, this, true);
				this.SetRightPanelContent(userPanel);
			}
			catch (Exception exc)
			{
				AlfaGui.ShowError(this, exc);
			}
			finally
			{
				this.Cursor = cursor;
			}
		}

		private void InitJobSchedulesPanel()
		{
			Cursor cursor = this.Cursor;
			this.Cursor = Cursors.WaitCursor;
			try
			{
				var jobPanel = new AlfaDesign.JobScheduleDataSetPanel(this.ms, this);
				this.SetRightPanelContent(jobPanel);
			}
			catch (Exception exc)
			{
				AlfaGui.ShowError(this, exc);
			}
			finally
			{
				this.Cursor = cursor;
			}
		}

		/// <summary>
		/// Edits a copy, so cancelling leaves the source untouched. On OK the copy is written back
		/// into the original object, which keeps references from the pool lists and the node Tag
		/// valid. The configuration is saved and the node's children are rebuilt. The node caption
		/// is not refreshed here.
		/// </summary>
		private void CmEditExternalSource(AlfaUniEntry entry)
		{
			TreeNode extSourceNode = treeView.SelectedNode;
			AlfaExternalSource extSource = (AlfaExternalSource)extSourceNode.Tag;

			AlfaExternalSource extSourceCopy = new AlfaExternalSource();
			XmlSerializableUtils.Copy(extSource, "ExternalSource", extSourceCopy);

			AlfaDesign.ExternalSource.ExternalSourceEditor editorForm = new AlfaDesign.ExternalSource.ExternalSourceEditor(ms, extSourceCopy);
			editorForm.ShowDialog(this);
			editorForm.Dispose();

			if (editorForm.DialogResult == DialogResult.OK)
			{
				XmlSerializableUtils.Copy(extSourceCopy, "ExternalSource", extSource);
				SaveExternalSourceConfig();

				treeView.BeginUpdate();
				extSourceNode.Nodes.Clear();
				BuildExternalSourceNode(extSourceNode);
				treeView.EndUpdate();
			}
		}

		/// <summary>
		/// Serializes the whole external source manager into the XML object named
		/// ExternalSourceConfiguration and saves it to the database. If that object does not exist,
		/// nothing is persisted. Every add, delete and grid edit calls this after changing the
		/// in-memory lists.
		/// </summary>
		private void SaveExternalSourceConfig()
		{
			string xml = XmlSerializableUtils.WriteXml(ms.ExternalSourceManager);
			AlfaXmlObject xmlObject = ms.ViewManager.GetXmlObjectDef("ExternalSourceConfiguration");
			if (xmlObject != null)
			{
				xmlObject.XmlDef = xml;
				ms.ViewManager.ChangeObject(xmlObject);
				ms.ViewManager.SaveIntoDatabase();
			}
		}

		/// <summary>
		/// The new pool is added to the manager and saved, then shown under extSrcRoot and
		/// selected, which opens its property grid.
		/// </summary>
		private void CmAddNewExternalSourcePool(AlfaUniEntry entry)
		{
			#region CmAddNewExternalSourcePool

			AlfaExternalSourcePool extSrcPool = new AlfaExternalSourcePool();
			extSrcPool.Name = "New Pool";
			ms.ExternalSourceManager.SourcePools.Add(extSrcPool);
			SaveExternalSourceConfig();

			treeView.BeginUpdate();
			TreeNode extSrcPoolNode = this.CreateExternalSourcePoolNode(extSrcRoot, extSrcPool);
			//Make new node active
			treeView.SelectedNode = extSrcPoolNode;

			treeView.EndUpdate();
			#endregion CmAddNewExternalSourcePool
		}
		private void CmAddNewExternalSourceLDAP(AlfaUniEntry entry)
		{
			this.AddNewExternalSource(AlfaExternalSource.Types.LDAP);
		}
		private void CmAddNewExternalSourceSqlServer(AlfaUniEntry entry)
		{
			this.AddNewExternalSource(AlfaExternalSource.Types.SQLServer);
		}
		private void CmAddNewExternalSourceOracle(AlfaUniEntry entry)
		{
			this.AddNewExternalSource(AlfaExternalSource.Types.ORACLE);
		}
		private void CmAddNewExternalSourceAccess(AlfaUniEntry entry)
		{
			this.AddNewExternalSource(AlfaExternalSource.Types.ACCESS);
		}

		/// <summary>
		/// The target list comes from the selected node. A pool Tag means the pool's list; anything
		/// else, in practice extSrcRoot, means the manager's top-level list. The new node is added
		/// under the selected node and selected, so its property grid opens.
		/// </summary>
		private void AddNewExternalSource(AlfaExternalSource.Types aType)
		{
			#region CmAddNewExternalSource
			TreeNode extSrcOrPoolNode = treeView.SelectedNode;

			AlfaExternalSource extSrc = new AlfaExternalSource();
			extSrc.Name = "New Source";
			extSrc.Type = aType;

			AlfaExternalSourcePool srcPool = extSrcOrPoolNode.Tag as AlfaExternalSourcePool;
			if (srcPool != null)
			{
				srcPool.Sources.Add(extSrc);
			}
			else
			{
				ms.ExternalSourceManager.Sources.Add(extSrc);
			}
			SaveExternalSourceConfig();

			treeView.BeginUpdate();
			TreeNode extSrcNode = this.CreateExternalSourceNode(extSrcOrPoolNode, extSrc);
			//Make new node active
			treeView.SelectedNode = extSrcNode;
			treeView.EndUpdate();
			#endregion CmAddNewExternalSource
		}

		/// <summary>
		/// Offers only classes that have a table and are not already used by this source, sorted by
		/// name. Only the first selected class is used. Cancel or an empty selection adds nothing.
		/// </summary>
		private void CmAddNewExternalObject(AlfaUniEntry entry)
		{
			TreeNode extSrcNode = treeView.SelectedNode;
			AlfaExternalSource extSrc = (AlfaExternalSource)extSrcNode.Tag;
			AlfaObjSelectComboDlg dlg = new AlfaObjSelectComboDlg();
			dlg.Text = Tr.Translate("Select Class");

			AlfaStrArray allClasses = new AlfaStrArray();
			for (int i = 0; i < ms.Classes.Count; i++)
			{
				AlfaClass alfaClass = ms.Classes[i];
				if (alfaClass.HasTable && !extSrc.Objects.Contains(alfaClass.Name))
				{
					allClasses.Add(alfaClass.Name);
				}
			}
			allClasses.Sort();

			dlg.Items = allClasses;
			DialogResult result = dlg.ShowDialog();
			dlg.Dispose();

			if (result != DialogResult.OK || dlg.SelectionCount == 0)
			{
				return;
			}

			AlfaExternalObject newObj = new AlfaExternalObject();
			newObj.AlfaClass = (string)dlg.Selection[0];
			extSrc.Objects.Add(newObj);
			SaveExternalSourceConfig();

			treeView.BeginUpdate();
			TreeNode extSrcObjNode = this.CreateExternalObjectNode(extSrcNode, newObj);
			//Make new node active
			treeView.SelectedNode = extSrcObjNode;
			treeView.EndUpdate();
		}

		/// <summary>
		/// Adds an empty connection and an empty attribute respectively. Their values are filled in
		/// afterwards through the property grid, which opens when the new node is selected.
		/// </summary>
		private void CmAddNewExternalConnection(AlfaUniEntry entry)
		{
			TreeNode extSrcNode = treeView.SelectedNode;
			AlfaExternalSource extSrc = (AlfaExternalSource)extSrcNode.Tag;
			AlfaExternalSourceConnection newConn = new AlfaExternalSourceConnection();
			extSrc.Connections.Add(newConn);
			SaveExternalSourceConfig();
			treeView.BeginUpdate();
			TreeNode extSrcConnNode = this.CreateExternalSourceConnectionNode(extSrcNode, newConn);
			//Make new node active
			treeView.SelectedNode = extSrcConnNode;
			treeView.EndUpdate();
		}
		private void CmAddNewExternalAttribute(AlfaUniEntry entry)
		{
			TreeNode extObjNode = treeView.SelectedNode;
			AlfaExternalObject extObj = (AlfaExternalObject)extObjNode.Tag;
			AlfaExternalAttribute newExtAttr = new AlfaExternalAttribute();
			extObj.Attributes.Add(newExtAttr);
			SaveExternalSourceConfig();
			treeView.BeginUpdate();
			TreeNode extSrcAttrNode = this.CreateExternalAttribueNode(extObjNode, newExtAttr);
			//Make new node active
			treeView.SelectedNode = extSrcAttrNode;
			treeView.EndUpdate();
		}

		/// <summary>
		/// Dispatches on the type of the selected node's Tag. Each branch asks for confirmation,
		/// removes the object from its owning list, saves the configuration, then removes the node
		/// and moves the selection to the parent. A source is removed from its parent pool when the
		/// parent Tag is a pool, and from the top-level list otherwise.
		/// </summary>
		private void CmDelete(AlfaUniEntry entry)
		{
			TreeNode extSrcNode = treeView.SelectedNode;

			AlfaExternalSourcePool extSrcPool = extSrcNode.Tag as AlfaExternalSourcePool;
			if (extSrcPool != null)
			{
				if (MessageBox.Show(Tr.Translate("Are you sure that you want to delete selected source pool?"), "Briritor", System.Windows.Forms.MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
				{
					return;
				}

				AlfaExternalSourcePool sourcePoolToRemove = extSrcPool;
				this.ms.ExternalSourceManager.SourcePools.Remove(sourcePoolToRemove);
				SaveExternalSourceConfig();

				treeView.BeginUpdate();
				extSrcNode.Remove();
				treeView.SelectedNode = extSrcRoot;
				treeView.EndUpdate();
				return;
			}

			AlfaExternalSource extSource = extSrcNode.Tag as AlfaExternalSource;
			if (extSource != null)
			{
				if (MessageBox.Show(Tr.Translate("Are you sure that you want to delete the selected external source?"), "Briritor", System.Windows.Forms.MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
				{
					return;
				}

				AlfaExternalSource sourceToRemove = extSource;

				AlfaExternalSourcePool parentPool = extSrcNode.Parent.Tag as AlfaExternalSourcePool;
				if (parentPool != null)
				{
					parentPool.Sources.Remove(sourceToRemove);
				}
				else
				{
					this.ms.ExternalSourceManager.Sources.Remove(sourceToRemove);
				}
				SaveExternalSourceConfig();

				treeView.BeginUpdate();
				TreeNode parentNode = extSrcNode.Parent;
				extSrcNode.Remove();
				treeView.SelectedNode = parentNode;
				treeView.EndUpdate();
				return;
			}

			AlfaExternalSourceConnection extConn = extSrcNode.Tag as AlfaExternalSourceConnection;
			if (extConn != null)
			{
				if (MessageBox.Show(Tr.Translate("Are you sure that you want to delete the selected external source connection?"), "Briritor", System.Windows.Forms.MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
				{
					return;
				}
				AlfaExternalSourceConnection connToRemove = extConn;
				((AlfaExternalSource)extSrcNode.Parent.Tag).Connections.Remove(connToRemove);
				SaveExternalSourceConfig();

				treeView.BeginUpdate();
				// Here the parent is selected before the node is removed, so treeView_AfterSelect
				// shows the parent's grid.
				treeView.SelectedNode = extSrcNode.Parent;
				extSrcNode.Remove();
				treeView.EndUpdate();
				return;
			}

			AlfaExternalObject extObj = extSrcNode.Tag as AlfaExternalObject;
			if (extObj != null)
			{
				if (MessageBox.Show(Tr.Translate("Are you sure that you want to delete the selected external object?"), "Briritor", System.Windows.Forms.MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
				{
					return;
				}
				AlfaExternalObject objToRemove = extObj;
				((AlfaExternalSource)extSrcNode.Parent.Tag).Objects.Remove(objToRemove);
				SaveExternalSourceConfig();

				treeView.BeginUpdate();
				treeView.SelectedNode = extSrcNode.Parent;
				extSrcNode.Remove();
				treeView.EndUpdate();
				return;
			}

			AlfaExternalAttribute extAttr = extSrcNode.Tag as AlfaExternalAttribute;
			if (extAttr != null)
			{
				if (MessageBox.Show(Tr.Translate("Are you sure that you want to delete the selected external attribute?"), "Briritor", System.Windows.Forms.MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
				{
					return;
				}
				AlfaExternalAttribute attrToRemove = extAttr;
				((AlfaExternalObject)extSrcNode.Parent.Tag).Attributes.Remove(attrToRemove);
				SaveExternalSourceConfig();

				treeView.BeginUpdate();
				treeView.SelectedNode = extSrcNode.Parent;
				extSrcNode.Remove();
				treeView.EndUpdate();
				return;
			}
		}

		/// <summary>
		/// Chooses a property descriptor from the node's Tag type. Connection and attribute
		/// descriptors also receive their parent's Tag. When a descriptor is found, the grid is
		/// placed in the panel and member changes go to OnNodeChanged. extSrcRoot empties the
		/// panel, and any other node leaves the panel as it is.
		/// </summary>
		private void SetPropertyGridObject(TreeNode aNode)
		{
			AlfaPropertyGrid grid = new AlfaPropertyGrid(ms);

			Cursor cursor = this.Cursor;
			this.Cursor = Cursors.WaitCursor;
			try
			{
				AlfaObjDescriptor descr = null;
				if (aNode == extSrcRoot)
				{
					SetRightPanelContent(null);
				}
				else
				{
					AlfaExternalSourcePool sourcePool = aNode.Tag as AlfaExternalSourcePool;
					if (sourcePool != null)
					{
						descr = new AlfaDesign.ExternalSourceDescriptors.PoolDescriptor(grid, sourcePool);
					}
					else
					{
						AlfaExternalSource source = aNode.Tag as AlfaExternalSource;
						if (source != null)
						{
							descr = new AlfaDesign.ExternalSourceDescriptors.SourceDescriptor(grid, source);
						}
						else
						{
							AlfaExternalObject extObj = aNode.Tag as AlfaExternalObject;
							if (extObj != null)
							{
								descr = new AlfaDesign.ExternalSourceDescriptors.ExternalObjectDescriptor(grid, extObj);
							}
							else
							{
								AlfaExternalSourceConnection conn = aNode.Tag as AlfaExternalSourceConnection;
								if (conn != null)
								{
									source = aNode.Parent.Tag as AlfaExternalSource;
									descr = new AlfaDesign.ExternalSourceDescriptors.ConnectionDescriptor(grid, source, conn, false);
								}
								else
								{
									AlfaExternalAttribute extAttr = aNode.Tag as AlfaExternalAttribute;
									if (extAttr != null)
									{
										descr = new AlfaDesign.ExternalSourceDescriptors.ExternalAttributeDescriptor(grid, extAttr, (AlfaExternalObject)aNode.Parent.Tag);
									}
								}
							}
						}
					}
				}
				if (descr != null)
				{
					descr.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
					grid.Dock = DockStyle.Fill;
					SetRightPanelContent(grid);
					grid.SelectedObject = descr;
				}
			}
			catch (Exception exc)
			{
				AlfaGui.ShowError(this, exc);
			}
			finally
			{
				this.Cursor = cursor;
			}
		}

		/// <summary>
		/// Runs after each property edit. It saves the whole external source configuration and
		/// refreshes the selected node's caption from the property that node displays, for example
		/// Name for pools and sources or ExternalName for attributes.
		/// </summary>
		public void OnNodeChanged(object sender, AlfaDEventArgs e)
		{
			TreeNode selecteNode = treeView.SelectedNode;
			if (selecteNode != null && selecteNode.Tag == null)
			{
				return;
			}

			AlfaExternalSourcePool extSrcPool = selecteNode.Tag as AlfaExternalSourcePool;
			if (extSrcPool != null)
			{
				AlfaExternalSourcePool edited = extSrcPool;
				SaveExternalSourceConfig();
				selecteNode.Text = edited.Name;
				return;
			}

			AlfaExternalSource extSource = selecteNode.Tag as AlfaExternalSource;
			if (extSource != null)
			{
				AlfaExternalSource edited = extSource;
				SaveExternalSourceConfig();
				selecteNode.Text = edited.Name;
				return;
			}

			AlfaExternalSourceConnection extConn = selecteNode.Tag as AlfaExternalSourceConnection;
			if (extConn != null)
			{
				AlfaExternalSourceConnection edited = extConn;
				SaveExternalSourceConfig();
				selecteNode.Text = edited.ConnectionString;
				return;
			}

			AlfaExternalObject extObj = selecteNode.Tag as AlfaExternalObject;
			if (extObj != null)
			{
				AlfaExternalObject edited = extObj;
				SaveExternalSourceConfig();
				selecteNode.Text = edited.AlfaClass;
				return;
			}

			AlfaExternalAttribute extAttr = selecteNode.Tag as AlfaExternalAttribute;
			if (extAttr != null)
			{
				AlfaExternalAttribute edited = extAttr;
				SaveExternalSourceConfig();
				selecteNode.Text = edited.ExternalName;
				return;
			}
		}

		/// <summary>
		/// Restore is always enabled, whether or not the alias is connected.
		/// </summary>
		private void CeRestoreDB(AlfaUniEntry entry)
		{
			AlfaMSAlias alias = (AlfaMSAlias)treeView.SelectedNode.Tag;
			var isEnabled = true;

			entry.Enabled = isEnabled;
		}

		/// <summary>
		/// Enabled only for SQL Server aliases that are not the connected one.
		/// </summary>
		private void CeReleaseRestrictedMode(AlfaUniEntry entry)
		{
			AlfaMSAlias alias = (AlfaMSAlias)treeView.SelectedNode.Tag;

			entry.Enabled = alias.DatabaseDriver == AlfaDbDriverType.SqlServer && !IsConnected(alias);
		}

		/// <summary>
		/// Restores a database archive. When the selected alias is not connected, any current
		/// connection is closed and a login is requested. A lightweight model source is then opened
		/// that skips the compatibility and lock checks. After a restore, the temporary source is
		/// cleared. When the session's own connection was used, the session is reopened with the
		/// stored login and the alias nodes are rebuilt.
		/// </summary>
		private void CmRestoreDB(AlfaUniEntry entry)
		{
			Cursor oldCursor = this.Cursor;
			this.Cursor = Cursors.WaitCursor;

			bool msOpenedLocally = false;
			AlfaMSAlias alias = (AlfaMSAlias)treeView.SelectedNode.Tag;
			AlfaModelSource backModelSource = ms;

			try
			{
				AlfaRunTimeEnv.InitBriritorLogging(alias);

				if (!this.IsConnected(alias))
				{
					DisconnectFromAlias();
					AlfaLoginInfo aLoginInfo = GetUserLoginInfo(alias);
					if (aLoginInfo == null)
					{
						return;
					}
					this.OpenModelSourceForDBOperation(alias, aLoginInfo);
					msOpenedLocally = true;
				}

				if (ms?.EnvOptions != null)
				{
					LogHelper.MetaModelVersion = ms.EnvOptions.ProductVersion;
				}

				AlfaDatabase aDb = ms.DB;

				// Called on the database before the restore manager and dialog are created.
				aDb.BeforeRestoreDatabase();

				AlfaDBRestoreManager aManager = new AlfaDBRestoreManager(aDb, DeveloperMode.Developer);
				if (connectedAlias == null)
				{
					// With no alias connected, which is always the case on the temporary path,
					// SetCurrentCulture applies the culture to the thread and rebuilds the tree.
					Tr.InitRuntimeTranslationFromFile();
					SetCurrentCulture(true);
				}
				AlfaDBRestoreDlg dlg = new AlfaDBRestoreDlg(aManager);
				dlg.ShowDialog();
				dlg.Dispose();
				if (dlg.DialogResult == DialogResult.OK)
				{
					ms.Clear();
					ms = null;
					if (connectedAlias == null)
					{
						Tr.InitRuntimeTranslationFromFile();
						SetCurrentCulture(true);
					}
					if (!msOpenedLocally)
					{
						OpenModelSource(connectedAlias, connectionLoginInfo);
						if (ms != null && ms.DB != null && ms.DB.ModelSource != null)
						{
							ms.DB.ModelSource.SetMMCulture(currentCulture);
						}
						treeView.BeginUpdate();
						this.AttachNodesToConnectedAlias(treeView.SelectedNode);
						treeView.EndUpdate();
					}
				}
			}
			catch (Exception ex)
			{
				AlfaGui.ShowError(this, ex);
			}
			finally
			{
				if (msOpenedLocally)
				{
					if (ms != null)
					{
						ms.Clear();
						ms = null;
					}
					ms = backModelSource;
				}
				Tr.InitRuntimeTranslationFromFile();

				this.Cursor = oldCursor;
			}
			this.Cursor = Cursors.Default;
		}

		/// <summary>
		/// Both archive entries are enabled only while the selected alias is the connected one.
		/// </summary>
		private void CeArchiveDB(AlfaUniEntry entry)
		{
			var isEnabled = false;
			AlfaMSAlias alias = (AlfaMSAlias)treeView.SelectedNode.Tag;

			if (this.IsConnected(alias))
			{
				isEnabled = true;
			}

			entry.Enabled = isEnabled;
		}

		private void CeArchiveAnonDB(AlfaUniEntry entry)
		{
			var isEnabled = false;
			AlfaMSAlias alias = (AlfaMSAlias)treeView.SelectedNode.Tag;

			if (this.IsConnected(alias))
			{
				isEnabled = true;
			}

			entry.Enabled = isEnabled;
		}

		/// <summary>
		/// Opens the archive dialog on the current database. If the alias is not connected, a model
		/// source is opened first with a prompted login. The session user type is set to Master
		/// before the archive manager is created.
		/// </summary>
		private void CmArchiveDB(AlfaUniEntry anEntry)
		{
			#region CmArchiveDB

			Cursor cursor = this.Cursor;
			this.Cursor = Cursors.WaitCursor;

			AlfaMSAlias alias = (AlfaMSAlias)treeView.SelectedNode.Tag;

			bool msOpenedLocally = false;
			AlfaModelSource backMS = this.ms;
			try
			{
				if (!this.IsConnected(alias))
				{
					AlfaLoginInfo aLoginInfo = GetUserLoginInfo(alias);
					if (aLoginInfo == null)
					{
						return;
					}
					this.OpenModelSource(alias, aLoginInfo);
					msOpenedLocally = true;
				}

				ms.User.Type = UserType.Master; // SystemAdmin

				AlfaDBArchiveDlg dlg = new AlfaDBArchiveDlg(new AlfaDBArchiveManager(this.ms.DB));
				dlg.ShowDialog();
				dlg.Dispose();
			}
			catch (Exception ex)
			{
				AlfaGui.ShowError(this, ex);
			}
			finally
			{
				this.Cursor = cursor;
				this.ms = backMS;

				if (msOpenedLocally)
				{
					if (this.ms != null)
					{
						this.ms.Clear();
						this.ms = null;
					}

					if (!IsConnected(alias))
					{
						Tr.InitRuntimeTranslationFromFile();
					}
				}
			}
			#endregion CmArchiveDB
		}

		/// <summary>
		/// Same flow as CmArchiveDB, except that the dialog's Anonymize option is switched on.
		/// </summary>
		private void CmArchiveAnonDB(AlfaUniEntry anEntry)
		{
			#region CmArchiveAnonDB
			Cursor cursor = this.Cursor;
			this.Cursor = Cursors.WaitCursor;

			AlfaMSAlias alias = (AlfaMSAlias)treeView.SelectedNode.Tag;

			bool msOpenedLocally = false;
			AlfaModelSource backMS = this.ms;
			try
			{
				if (!this.IsConnected(alias))
				{
					AlfaLoginInfo aLoginInfo = GetUserLoginInfo(alias);
					if (aLoginInfo == null)
					{
						return;
					}
					this.OpenModelSource(alias, aLoginInfo);
					msOpenedLocally = true;
				}

				ms.User.Type = UserType.Master; // SystemAdmin

				AlfaDBArchiveDlg dlg = new AlfaDBArchiveDlg(new AlfaDBArchiveManager(this.ms.DB));
				dlg.Anonymize = true;
				dlg.ShowDialog();
				dlg.Dispose();
			}
			catch (Exception ex)
			{
				AlfaGui.ShowError(this, ex);
			}
			finally
			{
				this.Cursor = cursor;
				this.ms = backMS;

				if (msOpenedLocally)
				{
					if (this.ms != null)
					{
						this.ms.Clear();
						this.ms = null;
					}

					if (!IsConnected(alias))
					{
						Tr.InitRuntimeTranslationFromFile();
					}
				}

			}

			#endregion CmArchiveAnonDB
		}

		/// <summary>
		/// After the warning is confirmed, a temporary database connection is opened for an
		/// unconnected alias and its restricted mode is released. The enabler only allows aliases
		/// that are not connected, and ReleaseRestrictedMode is called only on a database opened
		/// here. The finally block closes that database and puts the previous model source back.
		/// </summary>
		private void CmReleaseRestrictedMode(AlfaUniEntry anEntry)
		{
			if (!AlfaGui.ShowWarningYesNo(
				Tr.Translate("This function releases the restricted mode of the associated database. The restricted mode prevents user activity in the user interface when the meta-model is being updated or changes are being saved. Before using this function, it may be necessary to re-execute any meta-model interaction that has not been completed.")))
			{
				return;
			}

			this.Cursor = Cursors.WaitCursor;

			var alias = (AlfaMSAlias)treeView.SelectedNode.Tag;

			bool newConnection = false;
			AlfaDatabase aDatabase = null;
			AlfaModelSource backModelSource = this.ms;

			try
			{
				if (!this.IsConnected(alias))
				{
					AlfaRunTimeEnv.InitBriritorLogging(alias);

					AlfaLoginInfo userLoginInfo = this.GetUserLoginInfo(alias);
					if (userLoginInfo == null)
					{
						return;
					}

					this.OpenModelSourceForDBOperation(alias, userLoginInfo);
					aDatabase = this.ms.DB;
					newConnection = true;
				}

				if (ms?.EnvOptions != null)
				{
					LogHelper.MetaModelVersion = ms.EnvOptions.ProductVersion;
				}

				if (aDatabase != null)
				{
					aDatabase.ReleaseRestrictedMode();
				}

				AlfaGui.ShowInfo(Tr.Translate("Database has been set to the multi-user mode."));
			}
			catch (Exception exc)
			{
				this.Cursor = Cursors.Default;
				AlfaGui.ShowError(this, exc);
			}
			finally
			{
				this.Cursor = Cursors.Default;
				this.ms = backModelSource;

				if (newConnection)
				{
					if (aDatabase != null)
					{
						aDatabase.Close();
					}

					if (this.ms != null)
					{
						this.ms.Clear();
						this.ms = null;
					}

					if (!IsConnected(alias))
					{
						Tr.InitRuntimeTranslationFromFile();
					}
				}
			}
		}

		/// <summary>
		/// Both audit entries depend only on the current model source having an open database, not
		/// on which alias node is selected.
		/// </summary>
		private void CeActivateAudit(AlfaUniEntry anEntry)
		{
			anEntry.Enabled = this.ms != null && this.ms.DB != null && this.ms.DB.IsOpen();
		}

		private void CeDeactivateAudit(AlfaUniEntry anEntry)
		{
			anEntry.Enabled = this.ms != null && this.ms.DB != null && this.ms.DB.IsOpen();
		}

		/// <summary>
		/// The wait cursor is restored before the confirmation box is shown and again on failure.
		/// Errors are shown, not rethrown.
		/// </summary>
		private void CmActivateAudit(AlfaUniEntry anEntry)
		{
			Cursor cursor = this.Cursor;
			try
			{
				Cursor = Cursors.WaitCursor;
				ms.EnableAudit(true);
				Cursor = cursor;
				AlfaGui.ShowInfo(Tr.Translate("Audit triggers have been activated."));
			}
			catch (Exception ex)
			{
				Cursor = cursor;
				AlfaGui.ShowError(this, ex);
			}
		}

		private void CmDeactivateAudit(AlfaUniEntry anEntry)
		{
			Cursor cursor = this.Cursor;
			try
			{
				Cursor = Cursors.WaitCursor;
				ms.EnableAudit(false);
				Cursor = cursor;
				AlfaGui.ShowInfo(Tr.Translate("Audit triggers have been deactivated."));
			}
			catch (Exception ex)
			{
				Cursor = cursor;
				AlfaGui.ShowError(this, ex);
			}
		}

		/// <summary>
		/// Works on a clone of the selected alias, so the credentials written into it do not reach
		/// the alias manager's object. Without a connection it asks for a login, builds sysadmin
		/// login info from the clone and starts a model source with the version and compatibility
		/// checks off. With a connection it reuses the session's login and model source. The tree
		/// is rebuilt after the dialog closes.
		/// </summary>
		private void CmAnoymizeMetaModel(AlfaUniEntry entry)
		{
			Cursor cursor = this.Cursor;
			this.Cursor = Cursors.WaitCursor;

			bool msOpenedLocally = false;
			var alias = ((AlfaMSAlias)treeView.SelectedNode.Tag).Clone();
			AlfaModelSource backMS = this.ms;

			try
			{
				AlfaLoginInfo userLoginInfo = null;
				if (connectedAlias == null)
				{
					userLoginInfo = GetUserLoginInfo(alias);
					if (userLoginInfo == null)
					{
						return;
					}
					userLoginInfo.Alias = alias;
					alias.DatabaseUserName = userLoginInfo.Username;
					alias.DatabaseUserPassword = userLoginInfo.Password;
					userLoginInfo = AlfaLoginInfo.CreateSysAdminLoginInfo(alias);

					if (!IsConnected(alias))
					{
						if (ms == null)
						{
							this.ms = new AlfaModelSource(true);
							this.ms.ServiceProvider = _serviceProvider;
							AlfaRunTimeEnv.ModelSource = ms;

							ms.AlfaProduct = AlfaProducts.Admin;
						}
						if (ms.DB == null || !ms.DB.IsOpen())
						{
							ms.Alias = alias;
							try
							{
								ms.CheckDbCompatibility = false;
								ms.CheckProductVersion = false;
								ms.Start(userLoginInfo, true, false, false);
								AlfaTranslationServicesManager.InitTranslationServicesConfig(ms);
								ms.SetMMCulture(currentCulture);
								AlfaRunTimeEnv.Alias = userLoginInfo.Alias;
								AlfaRunTimeEnv.CreateTmpDir();
								ms.CreateExpandManager(DeveloperMode.Developer);
							}
							finally
							{
								// The flag is set in finally, so the temporary model source is
								// cleared even when Start throws.
								msOpenedLocally = true;
								ms.CheckDbCompatibility = true;
							}
						}
					}
				}
				else
				{
					userLoginInfo = connectionLoginInfo;
				}

				Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(currentCulture);
				Tr.InitRuntimeTranslationFromFile();
				AlfaDesign.MMAnonymizeDlg dlg = new AlfaDesign.MMAnonymizeDlg(ms, userLoginInfo);
				dlg.ShowDialog(this);
				dlg.Dispose();

				Tr.InitRuntimeTranslationFromFile();
				SetCurrentCulture(true);
			}
			catch (Exception ex)
			{
				AlfaGui.ShowError(this, ex);
				// On any failure the selected alias node is disconnected, which also closes the
				// current model source.
				DisconnectFromAlias(treeView.SelectedNode);
			}
			finally
			{
				if (msOpenedLocally)
				{
					ms.Clear();
				}
				this.Cursor = cursor;
				this.ms = backMS;
			}
		}

		/// <summary>
		/// Same flow as CmAnoymizeMetaModel with the user anonymization dialog. The existing
		/// connection is dropped first. The enabler requires this alias to be connected, so the
		/// command always asks for the login again before opening its own model source.
		/// </summary>
		private void CmAnoymizeUserMetaModel(AlfaUniEntry entry)
		{
			Cursor cursor = this.Cursor;
			this.Cursor = Cursors.WaitCursor;

			bool msOpenedLocally = false;
			var alias = ((AlfaMSAlias)treeView.SelectedNode.Tag).Clone();
			AlfaModelSource backMS = this.ms;

			try
			{
				DisconnectFromAlias();

				AlfaLoginInfo userLoginInfo = null;
				if (connectedAlias == null)
				{
					userLoginInfo = GetUserLoginInfo(alias);
					if (userLoginInfo == null)
					{
						return;
					}
					userLoginInfo.Alias = alias;
					alias.DatabaseUserName = userLoginInfo.Username;
					alias.DatabaseUserPassword = userLoginInfo.Password;
					userLoginInfo = AlfaLoginInfo.CreateSysAdminLoginInfo(alias);

					if (!IsConnected(alias))
					{
						if (ms == null)
						{
							this.ms = new AlfaModelSource(true);
							this.ms.ServiceProvider = _serviceProvider;
							ms.AlfaProduct = AlfaProducts.Admin;
							AlfaRunTimeEnv.ModelSource = ms;
						}
						if (ms.DB == null || !ms.DB.IsOpen())
						{
							ms.Alias = alias;
							try
							{
								ms.CheckDbCompatibility = false;
								ms.CheckProductVersion = false;
								ms.Start(userLoginInfo, true, false, false);
								AlfaTranslationServicesManager.InitTranslationServicesConfig(ms);
								ms.SetMMCulture(currentCulture);
								AlfaRunTimeEnv.Alias = userLoginInfo.Alias;
								AlfaRunTimeEnv.CreateTmpDir();
								ms.CreateExpandManager(DeveloperMode.Developer);
							}
							finally
							{
								msOpenedLocally = true;
								ms.CheckDbCompatibility = true;
							}
						}
					}
				}
				else
				{
					userLoginInfo = connectionLoginInfo;
				}

				Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(currentCulture);
				Tr.InitRuntimeTranslationFromFile();

				AlfaDesign.MMAnonymizeUserDlg dlg = new AlfaDesign.MMAnonymizeUserDlg(ms, userLoginInfo);
				dlg.ShowDialog(this);
				dlg.Dispose();

				Tr.InitRuntimeTranslationFromFile();
				SetCurrentCulture(true);
			}
			catch (Exception ex)
			{
				AlfaGui.ShowError(this, ex);
			}
			finally
			{
				if (msOpenedLocally)
				{
					ms.Clear();
				}
				this.Cursor = cursor;
				this.ms = backMS;
			}
		}

		/// <summary>
		/// Runs only while no alias is connected, which matches its enabler. A clone of the alias
		/// gets the prompted credentials, a model source is created if none exists, and the clone
		/// is assigned as alias when the database is not open. The model source is not started
		/// here; the update dialog receives it with the sysadmin login info.
		/// </summary>
		private void CmUpdateMetaModel(AlfaUniEntry entry)
		{
			Cursor cursor = this.Cursor;
			this.Cursor = Cursors.WaitCursor;

			var alias = ((AlfaMSAlias)treeView.SelectedNode.Tag).Clone();
			AlfaModelSource backMS = this.ms;

			try
			{
				if (this.connectedAlias != null)
				{
					return;
				}
				DisconnectFromAlias();

				AlfaLoginInfo userLoginInfo = GetUserLoginInfo(alias);
				if (userLoginInfo == null)
				{
					return;
				}
				userLoginInfo.Alias = alias;
				alias.DatabaseUserName = userLoginInfo.Username;
				alias.DatabaseUserPassword = userLoginInfo.Password;
				userLoginInfo = AlfaLoginInfo.CreateSysAdminLoginInfo(alias);

				if (ms == null)
				{
					ms = new AlfaModelSource(true);
					this.ms.ServiceProvider = _serviceProvider;
					AlfaRunTimeEnv.ModelSource = ms;

					ms.AlfaProduct = AlfaProducts.Admin;
				}
				if (ms.DB == null || !ms.DB.IsOpen())
				{
					ms.Alias = alias;
				}

				Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(currentCulture);
				Tr.InitRuntimeTranslationFromFile();
				AlfaDesign.MMUpdateDlg dlg = new AlfaDesign.MMUpdateDlg(ms, userLoginInfo);
				dlg.ShowDialog(this);
				dlg.Dispose();

				Tr.InitRuntimeTranslationFromFile();
				SetCurrentCulture(true);

			}
			catch (Exception ex)
			{
				AlfaGui.ShowError(this, ex);
			}
			finally
			{
				this.Cursor = cursor;
				this.ms = backMS;
			}
		}

		/// <summary>
		/// Opens the dialog that creates a configuration meta-model update file.
		/// </summary>
		/// <param name="entry"></param>
		private void CmSaveConfigMetaModel(AlfaUniEntry entry)
		{
			// Switches the model source's data culture to the form's current culture for the
			// dialog and switches it back after the dialog closes.
			try
			{
				int prevDataCulture = ms.DataCulture;
				ms.SetDataCulture(this.currentCulture);

				AlfaDesign.MMUpdateFileCreator dlg = new AlfaDesign.MMUpdateFileCreator(ms, AlfaMMUpdateInfo.Modes.Configuration);
				dlg.ShowDialog(this);
				dlg.Dispose();

				ms.SetDataCulture(prevDataCulture);
			}
			catch (Exception ex)
			{
				AlfaGui.ShowError(this, ex);
			}
		}


		/// <summary> gets the application identification of MetaModel </summary>
		private string GetApplicationID()
		{
			// GetRequiredService throws when no IApplicationUniqueIDProvider is registered in the
			// container.
			return _serviceProvider.GetRequiredService<IApplicationUniqueIDProvider>().ApplicationUniqueID;
		}

		/// <summary>
		/// Opens a database connection directly from a clone of the alias that carries the prompted
		/// credentials, with the compatibility and lock checks off. The connection is linked both
		/// ways to a new model source whose checks are also off. The model source is not started,
		/// and it replaces this.ms, so callers save the previous reference and restore it.
		/// </summary>
		private void OpenModelSourceForDBOperation(AlfaMSAlias msAlias, AlfaLoginInfo anUserLoginInfo)
		{
			AlfaMSAlias localAlias = msAlias.Clone();
			localAlias.DatabaseUserName = anUserLoginInfo.Username;
			localAlias.DatabaseUserPassword = anUserLoginInfo.Password;
			anUserLoginInfo.Alias = localAlias;

			AlfaDatabase aDB = AlfaDatabase.CreateDatabaseObject(localAlias, this.GetApplicationID());
			aDB.IsDatabaseCompatibilityCheckRequired = false;
			aDB.IsDatabaseLockCheckRequired = false;
			aDB.OpenBriritorConnection(true);

			this.ms = new AlfaModelSource(true);
			this.ms.CheckDbCompatibility = false;
			this.ms.CheckProductVersion = false;
			this.ms.CheckDbAccess = false;
			this.ms.Alias = localAlias;
			this.ms.ServiceProvider = _serviceProvider;

			aDB.ModelSource = ms;
			ms.DB = aDB;

			AlfaRunTimeEnv.ModelSource = ms;

			ms.AlfaProduct = AlfaProducts.Admin;
		}

		/// <summary>
		/// Builds the session on a clone of the alias. InitModelSource replaces ms first. The
		/// server alias is looked up by name when one is configured, and the prompted credentials
		/// go onto the clone. The model source is then started, followed by translation setup, the
		/// temporary directory, the expand manager and the culture. SetCurrentCulture expects
		/// connectedAlias to be set by the caller already. Batch utilities are read last.
		/// </summary>
		private void OpenModelSource(AlfaMSAlias anAlias, AlfaLoginInfo anUserLoginInfo)
		{
			AlfaMSAlias localAlias = anAlias.Clone();
			AlfaLoginInfo aLoginInfo = this.InitModelSource(localAlias);

			if (!String.IsNullOrEmpty(localAlias.ApplicationServer.ServerAlias))
			{
				ms.ServerAlias = aliasManager.Aliases.FindByName(localAlias.ApplicationServer.ServerAlias);
			}

			AlfaRunTimeEnv.AlfaMode = AlfaMode.Standalone;
			localAlias.DatabaseUserName = anUserLoginInfo.Username;
			localAlias.DatabaseUserPassword = anUserLoginInfo.Password;
			ms.AlfaProduct = AlfaProducts.Admin;
			ms.Start(aLoginInfo, true, false, false);
			AlfaTranslationServicesManager.InitTranslationServicesConfig(ms);
			AlfaRunTimeEnv.Alias = aLoginInfo.Alias;
			AlfaRunTimeEnv.CreateTmpDir();
			ms.CreateExpandManager(DeveloperMode.Developer);
			this.SetCurrentCulture(false);

			this.BatchUtilities = ADIF_SchemeManager.ReadBatchUtilities(ms.Context);
			
		}

		/// <summary>
		/// Replaces ms with a new model source tied to the form's service provider and registers it
		/// as the runtime model source. It returns sysadmin login info built from the given alias.
		/// </summary>
		private AlfaLoginInfo InitModelSource(AlfaMSAlias anAlias)
		{
			ms = new AlfaModelSource(true);
			this.ms.ServiceProvider = _serviceProvider;
			AlfaLoginInfo loginInfo = AlfaLoginInfo.CreateSysAdminLoginInfo(anAlias);
			AlfaRunTimeEnv.ModelSource = ms;

			ms.AlfaProduct = AlfaProducts.Admin;
			return loginInfo;
		}

		/// <summary>
		/// Clears the current model source without setting the field to null, then resets the
		/// shared runtime and configuration managers and drops the batch utilities. It runs even
		/// when ms is null.
		/// </summary>
		public void CloseModelSource()
		{
			AlfaModelSource modelSource = this.ms;
			
			if (modelSource != null)
			{
				modelSource.Clear();
				modelSource.ServerAlias = null;
			}
			
			AlfaRunTimeEnv.ClearFenlaNex();

			SolutionOptionsManager.Reset();
			AlfaTranslationServicesManager.Reset();
			AlfaMSTeamsConfigurationManager.Reset();
			Tr.InitRuntimeTranslationFromFile();

			this.BatchUtilities = null;
		}

		/// <summary>
		/// Uses reference equality, so an equal-looking alias from another manager instance does
		/// not count. It is false whenever nothing is connected.
		/// </summary>
		private bool IsConnected(AlfaMSAlias alias)
		{
			if (connectedAlias == null)
			{
				return false;
			}
			return connectedAlias == alias;
		}

		/// <summary>
		/// Clears and releases the model source before the window closes.
		/// </summary>
		private void OnFormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
		{
			if (this.ms != null)
			{
				ms.Clear();
				this.ms = null;
			}
			Tr.UnregisterEnvTranslation();
		}

		/// <summary>
		/// Stores the chosen culture's LCID and rebuilds the tree with it.
		/// </summary>
		private void OnChangeCulture(object sender, EventArgs e)
		{
			this.Cursor = Cursors.WaitCursor;
			var item = this.cmbCultures.SelectedItem as NamedTObject<System.Globalization.CultureInfo>;
			this.currentCulture = item.Object.LCID;
			this.SetCurrentCulture(true);
			this.Cursor = Cursors.Default;
		}

		/// <summary>
		/// Fills the culture box with each culture's native name in title case and selects the
		/// entry whose LCID matches currentCulture.
		/// </summary>
		private void InitCultures()
		{
			//reset
			this.cmbCultures.Items.Clear();
			Tr.InitRuntimeTranslationFromFile();
			this.SetCurrentCulture(true);

			var cultureInfoList = Tr.GetAllCultures();
			for (var i = 0; i < cultureInfoList.Count; i++)
			{
				var cultureInfo = cultureInfoList[i];
				var item = new NamedTObject<System.Globalization.CultureInfo>(cultureInfo.TextInfo.ToTitleCase(cultureInfo.NativeName), cultureInfo);
				this.cmbCultures.Items.Add(item);
				if (this.currentCulture == cultureInfo.LCID)
				{
					this.cmbCultures.SelectedItem = item;
				}
			}
		}

		/// <summary>
		/// With a connection the culture is applied to the model source, otherwise to the current
		/// thread. When asked to rescan, the tree is rebuilt and the connection is moved to the
		/// reloaded alias with the same name, keeping its connected flag. If that name is gone, the
		/// session is closed and this method runs once more without rescanning, which then sets the
		/// thread culture.
		/// </summary>
		private void SetCurrentCulture(bool bRescanTree)
		{
			if (this.connectedAlias != null)
			{
				ms.SetMMCulture(this.currentCulture);
			}
			else
			{
				Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(this.currentCulture);
			}

			Tr.RegisterEnvTranslation();

			if (bRescanTree)
			{
				AlfaMSAlias previousAlias = this.connectedAlias;
				this.InitTree();
				if (previousAlias != null)
				{
					// InitTree replaced aliasManager, so the connection moves to the matching new alias object.
					AlfaMSAlias reloadedAlias = this.aliasManager.Aliases.FindByName(previousAlias.Name);
					if (reloadedAlias != null)
					{
						reloadedAlias.bConnectedToDB = previousAlias.bConnectedToDB;
						this.connectedAlias = reloadedAlias;
						this.UpdateAliasesNode();
					}
					else
					{
						this.CloseModelSource();
						this.connectedAlias = null;
						this.connectionLoginInfo = null;
						this.SetCurrentCulture(false);
					}
				}
			}
		}

		/// <summary>
		/// Enabled only when no model source database is open.
		/// </summary>
		private void CeShowLicenseDlg(AlfaUniEntry anEntry)
		{
			anEntry.Enabled = (ms == null) || (ms.DB == null) || !ms.DB.IsOpen();
		}

		/// <summary>
		/// Closes the model source first when an alias is still connected, then disposes the
		/// designer components.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (connectedAlias != null)
			{
				CloseModelSource();
			}
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Designer layout. The tree image keys used throughout the node code are registered here,
		/// and the culture box change event and the FormClosing handler are wired here.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ZalraNoForm));
			this.viewToolstripImageList = new System.Windows.Forms.ImageList(this.components);
			this.imageList = new System.Windows.Forms.ImageList(this.components);
			this.treeImageList = new System.Windows.Forms.ImageList(this.components);
			this.splitter1 = new System.Windows.Forms.Splitter();
			this.mainPanel = new System.Windows.Forms.Panel();
			this.rightPanel = new System.Windows.Forms.Panel();
			this.pictureBox = new System.Windows.Forms.PictureBox();
			this.treePanel = new System.Windows.Forms.Panel();
			this.treeView = new System.Windows.Forms.TreeView();
			this.miniToolStrip = new System.Windows.Forms.MenuStrip();
			this.cmbCultures = new System.Windows.Forms.ToolStripComboBox();
			this.mainPanel.SuspendLayout();
			this.rightPanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox)).BeginInit();
			this.treePanel.SuspendLayout();
			this.miniToolStrip.SuspendLayout();
			this.SuspendLayout();
			// 
			// viewToolstripImageList
			// 
			this.viewToolstripImageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
			this.viewToolstripImageList.ImageSize = new System.Drawing.Size(16, 16);
			this.viewToolstripImageList.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// imageList
			// 
			this.imageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
			this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
			this.imageList.TransparentColor = System.Drawing.Color.Transparent;
			this.imageList.Images.SetKeyName(0, "Create.gif");
			this.imageList.Images.SetKeyName(1, "edit.gif");
			this.imageList.Images.SetKeyName(2, "export.gif");
			this.imageList.Images.SetKeyName(3, "Delete.gif");
			this.imageList.Images.SetKeyName(4, "Action.gif");
			this.imageList.Images.SetKeyName(5, "Create_bw.gif");
			this.imageList.Images.SetKeyName(6, "Edit_bw.gif");
			this.imageList.Images.SetKeyName(7, "Export_bw.gif");
			this.imageList.Images.SetKeyName(8, "Delete_bw.gif");
			this.imageList.Images.SetKeyName(9, "Action_bw.gif");
			this.imageList.Images.SetKeyName(10, "Detach.gif");
			this.imageList.Images.SetKeyName(11, "Detach_bw.gif");
			this.imageList.Images.SetKeyName(12, "Show.gif");
			this.imageList.Images.SetKeyName(13, "Show_bw.gif");
			// 
			// treeImageList
			// 
			this.treeImageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
			this.treeImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("treeImageList.ImageStream")));
			this.treeImageList.TransparentColor = System.Drawing.Color.Transparent;
			this.treeImageList.Images.SetKeyName(0, "administratorRootNode");
			this.treeImageList.Images.SetKeyName(1, "aliasConnected");
			this.treeImageList.Images.SetKeyName(2, "aliasDisconnected");
			this.treeImageList.Images.SetKeyName(3, "aliasRootNode");
			this.treeImageList.Images.SetKeyName(4, "allProfiles");
			this.treeImageList.Images.SetKeyName(5, "authorizationConfiguration");
			this.treeImageList.Images.SetKeyName(6, "database");
			this.treeImageList.Images.SetKeyName(7, "profile");
			this.treeImageList.Images.SetKeyName(8, "sqlServer");
			this.treeImageList.Images.SetKeyName(9, "sqlServerConnected");
			this.treeImageList.Images.SetKeyName(10, "sqlServerDisconnected");
			this.treeImageList.Images.SetKeyName(11, "users");
			this.treeImageList.Images.SetKeyName(12, "XML_Object");
			this.treeImageList.Images.SetKeyName(13, "auditManagement");
			this.treeImageList.Images.SetKeyName(14, "mandates");
			this.treeImageList.Images.SetKeyName(15, "solutionAdmin");
			this.treeImageList.Images.SetKeyName(16, "userManagement");
			this.treeImageList.Images.SetKeyName(17, "assemblies");
			this.treeImageList.Images.SetKeyName(18, "LDAPdisabled");
			this.treeImageList.Images.SetKeyName(19, "LDAPenabled");
			this.treeImageList.Images.SetKeyName(20, "Folder");
			this.treeImageList.Images.SetKeyName(21, "Folder_Closed");
			this.treeImageList.Images.SetKeyName(22, "Folder_Open");
			this.treeImageList.Images.SetKeyName(23, "ExtSource");
			this.treeImageList.Images.SetKeyName(24, "LicenseManagement");
			// 
			// splitter1
			// 
			this.splitter1.Location = new System.Drawing.Point(374, 0);
			this.splitter1.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
			this.splitter1.Name = "splitter1";
			this.splitter1.Size = new System.Drawing.Size(4, 825);
			this.splitter1.TabIndex = 5;
			this.splitter1.TabStop = false;
			// 
			// mainPanel
			// 
			this.mainPanel.Controls.Add(this.rightPanel);
			this.mainPanel.Controls.Add(this.splitter1);
			this.mainPanel.Controls.Add(this.treePanel);
			this.mainPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.mainPanel.Location = new System.Drawing.Point(0, 28);
			this.mainPanel.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
			this.mainPanel.Name = "mainPanel";
			this.mainPanel.Size = new System.Drawing.Size(1281, 825);
			this.mainPanel.TabIndex = 1;
			// 
			// rightPanel
			// 
			this.rightPanel.BackColor = System.Drawing.SystemColors.Control;
			this.rightPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.rightPanel.Controls.Add(this.pictureBox);
			this.rightPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.rightPanel.Location = new System.Drawing.Point(378, 0);
			this.rightPanel.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
			this.rightPanel.Name = "rightPanel";
			this.rightPanel.Size = new System.Drawing.Size(903, 825);
			this.rightPanel.TabIndex = 6;
			// 
			// pictureBox
			// 
			this.pictureBox.BackColor = System.Drawing.Color.White;
			this.pictureBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pictureBox.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox.Image")));
			this.pictureBox.Location = new System.Drawing.Point(0, 0);
			this.pictureBox.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
			this.pictureBox.Name = "pictureBox";
			this.pictureBox.Size = new System.Drawing.Size(901, 823);
			this.pictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
			this.pictureBox.TabIndex = 0;
			this.pictureBox.TabStop = false;
			// 
			// treePanel
			// 
			this.treePanel.BackColor = System.Drawing.SystemColors.Control;
			this.treePanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.treePanel.Controls.Add(this.treeView);
			this.treePanel.Dock = System.Windows.Forms.DockStyle.Left;
			this.treePanel.Location = new System.Drawing.Point(0, 0);
			this.treePanel.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
			this.treePanel.Name = "treePanel";
			this.treePanel.Size = new System.Drawing.Size(374, 825);
			this.treePanel.TabIndex = 1;
			// 
			// treeView
			// 
			this.treeView.Dock = System.Windows.Forms.DockStyle.Fill;
			this.treeView.HideSelection = false;
			this.treeView.Location = new System.Drawing.Point(0, 0);
			this.treeView.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
			this.treeView.Name = "treeView";
			this.treeView.Size = new System.Drawing.Size(372, 823);
			this.treeView.TabIndex = 0;
			// 
			// miniToolStrip
			// 
			this.miniToolStrip.AutoSize = false;
			this.miniToolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.cmbCultures});
			this.miniToolStrip.Location = new System.Drawing.Point(0, 0);
			this.miniToolStrip.Name = "miniToolStrip";
			this.miniToolStrip.Padding = new System.Windows.Forms.Padding(7, 2, 0, 2);
			this.miniToolStrip.Size = new System.Drawing.Size(1281, 28);
			this.miniToolStrip.TabIndex = 1;
			// 
			// cmbCultures
			// 
			this.cmbCultures.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
			this.cmbCultures.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbCultures.Name = "cmbCultures";
			this.cmbCultures.Size = new System.Drawing.Size(209, 24);
			this.cmbCultures.SelectedIndexChanged += new System.EventHandler(this.OnChangeCulture);
			// 
			// ZalraNoForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(1281, 853);
			this.Controls.Add(this.mainPanel);
			this.Controls.Add(this.miniToolStrip);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MainMenuStrip = this.miniToolStrip;
			this.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
			this.Name = "ZalraNoForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "ZalraNo";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OnFormClosing);
			this.mainPanel.ResumeLayout(false);
			this.rightPanel.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.pictureBox)).EndInit();
			this.treePanel.ResumeLayout(false);
			this.miniToolStrip.ResumeLayout(false);
			this.miniToolStrip.PerformLayout();
			this.ResumeLayout(false);

		}
		
#region variables
		private System.ComponentModel.IContainer components;
		private ImageList viewToolstripImageList;
		private ImageList imageList;
		private ImageList treeImageList;
		private MenuStrip miniToolStrip;
		private PictureBox pictureBox;
		private Panel rightPanel;
		private Panel mainPanel;
		private Splitter splitter1;
		private TreeView treeView;
		private Panel treePanel;
		private ToolStripComboBox cmbCultures;
		/// <summary>
		/// The LCID read by SetCurrentCulture and the meta-model commands and changed by
		/// OnChangeCulture.
		/// </summary>
		private int currentCulture = 1033;//by default is en-US
		/// <summary>
		/// Passed to every model source the form creates and used by GetApplicationID.
		/// </summary>
		private readonly IServiceProvider _serviceProvider;
		#endregion
	}
}
