/*
 * Lets a user edit the field mappings of a publication entry in a designer tree and preview the
 * entry's Word template as HTML. On entering the view it takes the designer, the publication
 * definition, the entry and the template from the view globals. When the explorer asks for nodes,
 * it builds one tree node per mapping, each holding a separate AlfaMappingInfo copy, and renders
 * the template to HTML. Selecting a node shows that copy in the property grid, and any grid change
 * sets a changed flag. On an accepted exit with changes, the copies are written back to the
 * entry's mappings by index and the definition is handed to the designer.
 */
using System;
using AlfaCore;
using PrideRen;
using QuanoLix;
using System.IO;
using AlfaCore.AlfaBinaryExport;

namespace ZendeLin.Expand
{
	[AlfaClass("EditorHandler")]
	public class PublicationTemplateEditor : AlfaExecutable
	{
		/// <summary>
		/// Gives the definition to SetChanges on exit, and its TemplatePathHash caches one preview
		/// directory per template guid.
		/// </summary>
		protected PublicationDesigner pubDesigner;
		protected AlfaPresentationDesignTree dTree;

		protected AlfaModelSource ms;
		protected AlfaReport alfaReport;
		protected AlfaPublicationTemplateInfo tInfo;
		protected AlfaPublicationDef pubDef;
		protected AlfaPublicationEntry pubEntry;
		/// <summary>
		/// Set by OnNodeChanged from grid edits and read only by OnExitView to decide whether to
		/// write mappings back.
		/// </summary>
		protected bool bChanged = false;
		protected AlfaStrArray errors = new AlfaStrArray();

		#region Solution interface


		public PublicationTemplateEditor()
		{
		}

		[AlfaMethod("EditorHandler", "OnEnterView")]
		public void OnEnterView(IAlfaView aView)
		{
			try {
				// The null-conditional leaves pubDesigner null when the activator is not a design
				// tree; the exit path and temp file naming both use it.
				pubDesigner = (aView.Activator as AlfaPresentationDesignTree)?.Designer as PublicationDesigner;
				pubDef = aView.Globals["Publication"] as AlfaPublicationDef;
				pubEntry = aView.Globals["Entry"] as AlfaPublicationEntry;
				tInfo = aView.Globals["Template"] as AlfaPublicationTemplateInfo;
				ms = Cntx.ModelSource;
			}
			catch (Exception ex) {
				aView.ErrorState.Set(ex, AppError.Error);  
			}

		}


		[AlfaMethod("EditorHandler", "OnExitView")]
		public void OnExitView(IAlfaView aView, bool bRes)
		{
			// A false result means the view was not accepted, so the edited node copies are never
			// written back.
			if (!bRes)
				return;

			try {
				if (bChanged) {
					// Mappings are updated before SetChanges so the definition passed on already
					// reflects the grid edits.
					UpdatePublicationMappings();
					pubDesigner.SetChanges(pubDef);
				}
			}
			catch (Exception ex) {
				aView.ErrorState.Set(ex, AppError.Error);  
			}
		}

		[AlfaMethod("EditorHandler", "OnGetExplorerMenu")]
		public void OnGetExplorerMenu(AlfaPresentationDesignTree anObject, AlfaExplNode aNode, PrideRen.Expand.WebDesignerMenu aMenu)
		{
		}


		[AlfaMethod("EditorHandler", "OnGetExplorerNodes")]
		public void OnGetExplorerNodes(AlfaPresentationPublicationHtml anObject)
		{
			try {
				// Stores the tree for selection and write-back; CloneMappingsToExplorer below
				// needs it set first.
				dTree = anObject as AlfaPresentationDesignTree;

				anObject.PubEntry = this.pubEntry;
				CloneMappingsToExplorer();

				// Writes the template content to a fresh .docx in the template's preview directory
				// and registers it as a temporary file of the presentation.
				string wordFile = GetTemplateFileDiskPath(tInfo, true, false);
				anObject.TmpFiles.Add(wordFile);
				string rootDir = Path.GetDirectoryName(wordFile);

				WordExporter exporter = new AlfaCore.AlfaBinaryExport.WordExporter(ms);
				exporter.OpenDocument(wordFile);
				SetHtmlHeaderScript(exporter, anObject.Id);
				// HTML is saved next to the .docx, and every file found recursively under the
				// result's directory is registered as temporary too.
				string resHtmlFile = exporter.SaveFormattedHtml(rootDir);
				string resDir = Path.GetDirectoryName(resHtmlFile);
				AddTmpFiles(anObject.TmpFiles, resDir);

				// Turns the physical path into a relative one: with TmpPhysicalPath "C:\Tmp\" and
				// TmpRelativePath "/tmp/", "C:\Tmp\Preview\X\a.html" becomes "Preview\X\a.html"
				// and then "/tmp/Preview\X\a.html".
				string resRelPath = resHtmlFile.Replace(AlfaRunTimeEnv.TmpPhysicalPath, "");
				resRelPath = AlfaRunTimeEnv.TmpRelativePath + resRelPath;
				anObject.PublicationPath = resRelPath;
			}
			catch (Exception ex) {
				anObject.ErrorState.Set(ex, AppError.Error);  
			}
		}


		[AlfaMethod("EditorHandler", "OnSelectExplorerNode")]
		public void OnSelectExplorerNode(AlfaPresentationDesignTree anObject, AlfaExplNode aNode)
		{
			try {
				SelectNode(aNode);
				// SelectNode has just stored the node as the state node; this handler clears it
				// again while GridChanged stays set.
				dTree.State_OLD.Node = null;
			}
			catch (Exception ex) {
				anObject.ErrorState.Set(ex, AppError.Error);  
			}
		}


		[AlfaMethod("EditorHandler", "OnExecuteExplorerMenu")]
		public void OnExecuteExplorerMenu(AlfaPresentationDesignTree anObject, string aCmd, PresentationEvent ev)
		{
		}

		/// <summary>
		/// Rebuilds the root's children from scratch in mapping order, so node i always corresponds
		/// to mapping i. Each node's tag is a new AlfaMappingInfo filled from the entry's mapping
		/// with Set, so grid edits go to that object rather than to the entry.
		/// </summary>
		protected void CloneMappingsToExplorer()
		{
			AlfaExplNode rootNode = dTree.Explorer.RootNode as AlfaExplNode;
			rootNode.ClearNodes();

			if (pubEntry != null && pubEntry.Mappings.Count > 0) {
				for (int i = 0; i < pubEntry.Mappings.Count; i++) {
					AlfaMappingInfo info = pubEntry.Mappings[i];
					AlfaMappingInfo iNfo = new AlfaMappingInfo("");
					iNfo.Set(info);
					AlfaExplNode node = (rootNode.CreateNode(iNfo.Name) as AlfaExplNode);
					node.Tag = iNfo;
				}
			}
		}

		/// <summary>
		/// Copies each node's tag into the mapping at the same index. This relies on the root's
		/// children still being those built by CloneMappingsToExplorer, in the same count and
		/// order.
		/// </summary>
		protected void UpdatePublicationMappings()
		{
			if (pubEntry != null && pubEntry.Mappings.Count > 0) {
				AlfaExplNode rootNode = dTree.Explorer.RootNode as AlfaExplNode;
				for (int i = 0; i < pubEntry.Mappings.Count; i++) {
					AlfaMappingInfo iNfo = rootNode.Nodes[i].Tag as AlfaMappingInfo;
					AlfaMappingInfo info = pubEntry.Mappings[i];
					info.Set(iNfo);
				}
			}
		}

		/// <summary>
		/// Null before OnGetExplorerNodes has stored a tree; setting goes through SelectNode so the
		/// grid and state follow the selection.
		/// </summary>
		protected AlfaExplNode SelectedNode
		{
			get {
				if (dTree == null)
					return null;
				else
					return dTree.SelectedNode;
			}
			set {
				SelectNode(value);
			}
		}

		/// <summary>
		/// Order matters: the tree selection and state node are set, the grid is filled for the
		/// node, and GridChanged is raised last.
		/// </summary>
		protected void SelectNode(AlfaExplNode aNode)
		{
			if (dTree == null)
				return;

			dTree.SelectedNode = aNode;
			dTree.State_OLD.Node = aNode;
			SetPropertyGridObject(aNode);
			dTree.State_OLD.GridChanged = true;
		}

		/// <summary>
		/// If a node matching anObj exists below the start node, it is selected and scrolled into
		/// view while the state node is set to the start node; otherwise the start node itself is
		/// selected.
		/// </summary>
		protected void PrepareTreeUpdate(AlfaExplNode aStartNode, object anObj)
		{
			AlfaExplNode aNode = aStartNode.FindNode(anObj);
			if (aNode != null) {
				SelectNode(aNode);
				aNode.EnsureVisible();
				dTree.State_OLD.Node = aStartNode;
				return;
			}

			SelectNode(aStartNode);
		}

		protected void SetPropertyGridObject(AlfaExplNode aNode)
		{
			if (dTree.Grid == null)
				return;

			if (aNode == null)
				return;

			// The grid is cleared first, so a node whose tag is not a mapping leaves it empty.
			dTree.Grid.SelectedObject = null;
			AlfaObjDescriptor descriptor = null;

			// MAPPINGS
			if (aNode.Tag is AlfaMappingInfo) {
				AlfaMappingInfo mapInfo = (AlfaMappingInfo)aNode.Tag;
				AlfaPublicationEntry pubEntry = this.pubEntry;
				descriptor = new MappingInfoDescriptor(dTree.Grid, mapInfo, pubEntry);
				dTree.Grid.SelectedObject = descriptor;
				// Handlers are attached to each new descriptor; member and method changes both
				// just mark the editor as changed.
				descriptor.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
				descriptor.OnMethodChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
			}
		}

		public void OnNodeChanged(object sender, AlfaDEventArgs e)
		{
			this.bChanged = true;
		}


		#endregion

		#region Publication Util Methods
		private string GetTemplateFileDiskPath(AlfaPublicationTemplateInfo tInfo, bool bForceReload, bool bMarkFinal)
		{
			string phFilePath = CreateTempWordFileName(tInfo.Guid);
			File.WriteAllBytes(phFilePath, tInfo.Content);
			return phFilePath;
		}

		/// <summary>
		/// One directory per template guid, created under Preview in a new guid folder and cached
		/// so later previews reuse it. The file name is the directory, the guid and a
		/// "_ddMMyyyy_HHmmssffff" timestamp down to ten-thousandths of a second, so repeated
		/// previews get distinct names.
		/// </summary>
		private string CreateTempWordFileName(string aTemplateGuid)
		{
			string dir = pubDesigner.TemplatePathHash[aTemplateGuid] as string;
			if (String.IsNullOrEmpty(dir)) {
				dir = Path.Combine(Path.Combine(AlfaRunTimeEnv.TmpPhysicalPath, @"Preview\"), AlfaGuid.New() + @"\");
				Directory.CreateDirectory(dir);
				pubDesigner.TemplatePathHash[aTemplateGuid] = dir;
			}

			return String.Format("{0}{1}{2}.docx", dir, aTemplateGuid, DateTime.Now.ToString("_ddMMyyyy_HHmmssffff"));
		}

		private void AddTmpFiles(AlfaStrArray tmpFiles, string aDir)
		{
			string[] arr = Directory.GetFiles(aDir, "*.*", SearchOption.AllDirectories);
			for (int i = 0; i < arr.Length; i++) {
				tmpFiles.Add(arr[i]);
			}
		}

		/// <summary>
		/// The script highlights an element by id in yellow and clears the previous one. For a
		/// newly clicked element, it shows the parent's shield and raises a
		/// Designer_Tree_SelectNode event through the parent's event manager, with this
		/// presentation's id as sender and the element id as argument.
		/// </summary>
		private void SetHtmlHeaderScript(WordExporter exporter, string aSenderId)
		{
			string nl = Environment.NewLine;

			string script = nl + "<script type=\"text/javascript\">" + nl + "var prevItem = null;" + nl +
			  "function HightlightItem(anId)" + nl + "{" + nl +
			  "\tvar item = document.getElementById(anId);" + nl + "\tif ( item && prevItem != item ) {" + nl +
			  "\t\tif ( prevItem )" + nl +
			  "\t\t\tprevItem.style.backgroundColor = '';" + nl +
			  "\t\titem.style.backgroundColor = 'yellow';" + nl +
			  "\t\tprevItem = item;" + nl +
			  "\t}" + nl + "}" + nl +
			  "function SelectItem(item)" + nl + "{" + nl +
			  "\tif ( item && prevItem != item ) {" + nl +
			  "\t\tHightlightItem(item.id);" + nl +
			  "\t\tvar anEvent = this.parent.eventManager.CreateEmptyEvent();" + nl +
			  "\t\tanEvent.setAttribute('sender', '" + aSenderId + "');" + nl + "\t\tanEvent.setAttribute('type', 'Designer_Tree_SelectNode');" + nl +
			  "\t\tanEvent.setAttribute('arg', item.id);" + nl + 
			  "\t\tthis.parent.ShowShield();" + nl + "\t\tthis.parent.eventManager.ExecuteEvent(anEvent);" + nl + 
			  "\t}" + nl +
			  "}" + nl + 
			  "</script>" + nl;

			exporter.HtmlHeaderScript = script;
		}

		#endregion

	}
}
