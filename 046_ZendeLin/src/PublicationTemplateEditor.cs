/*
 * Provides the event handlers for a publication template editor view. OnEnterView takes the
 * designer, publication definition, entry and template from the view globals. OnGetExplorerNodes
 * fills the explorer tree with copies of the entry's mappings and renders the template's Word
 * content as an HTML preview. Selecting a node shows its mapping copy in the property grid, and
 * edits there set a changed flag through OnNodeChanged. When the view is accepted and the flag is
 * set, the copies are written back into the entry by index and the definition is passed to the
 * designer.
 */
using System;
using System.IO;
using QuanoLix;
using AlfaCore;
using PrideRen;
using FlexCel.XlsAdapter;

namespace ZendeLin
{
	[AlfaClass("EditorHandler")]
	public class PublicationTemplateEditor : AlfaExecutable
	{
		protected AlfaPublicationDesigner pubDesigner = null;
		/// <summary>
		/// Assigned only in OnGetExplorerNodes, so SelectNode and SelectedNode do nothing until the
		/// explorer has requested its nodes.
		/// </summary>
		protected AlfaPresentationDesignTree dTree = null;
		protected AlfaModelSource ms = null;
		protected AlfaReport alfaReport = null;
		protected AlfaStrArray errors = new AlfaStrArray();
		protected AlfaPublicationTemplateInfo tInfo = null;
		protected AlfaPublicationDef pubDef = null;
		protected AlfaPublicationEntry pubEntry = null;

		/// <summary>
		/// Set only by OnNodeChanged, which is wired to the grid descriptor's change events; read
		/// in OnExitView.
		/// </summary>
		protected bool bChanged = false;

		public PublicationTemplateEditor()
		{
		}

		[AlfaMethod("EditorHandler", "OnEnterView")]
		public void OnEnterView(IAlfaView aView)
		{
			try
			{
				// The as casts give null instead of throwing when a global holds another type; an
				// exception here goes to the view's error state.
				pubDesigner = (aView.Activator as AlfaPublicationDesigner);
				pubDef = aView.Globals["Publication"] as AlfaPublicationDef;
				pubEntry = aView.Globals["Entry"] as AlfaPublicationEntry;
				tInfo = aView.Globals["Template"] as AlfaPublicationTemplateInfo;
				ms = Cntx.ModelSource;
			}
			catch (Exception e)
			{
				aView.ErrorState.Set(e, AppError.None);
			}

			return;
		}

		[AlfaMethod("EditorHandler", "OnExitView")]
		public void OnExitView(IAlfaView aView, bool bRes)
		{
			// A false result means the view was left without accepting, so edited mapping copies
			// are dropped.
			if( bRes == false )
				return;

			try
			{
				if (bChanged)
				{
					// The edited copies must be written back before SetChanges, so that the
					// designer receives the updated mappings.
					UpdatePublicationMappings();
					pubDesigner.SetChanges(pubDef);
				}
			}
			catch (Exception e)
			{
				aView.ErrorState.Set(e, AppError.None);
			}
		}

		[AlfaMethod("EditorHandler", "OnGetExplorerMenu")]
		public void OnGetExplorerMenu(AlfaPresentationDesignTree anObject, AlfaExplNode aNode, WebDesignerMenu aMenu)
		{
		}

		[AlfaMethod("EditorHandler", "OnGetExplorerNodes")]
		public void OnGetExplorerNodes(AlfaPresentationPublicationHtml anObject)
		{
			try
			{
				dTree = anObject as AlfaPresentationDesignTree;

				// The entry is passed to the presentation and its mappings are cloned into the
				// tree before the preview is built.
				anObject.PubEntry = pubEntry;
				CloneMappingsToExplorer();

				//Create temp word file
				string wordFilePath = GetTemplateFileDiskPath(tInfo, true, false);

				// Registered with the presentation's temporary files together with everything
				// found later in the HTML output directory.
				anObject.TmpFiles.Add(wordFilePath);

				string destDirectory = System.IO.Path.GetDirectoryName(wordFilePath);
				AlfaBinaryExport.WordExporter exporter = new AlfaBinaryExport.WordExporter(ms);
				exporter.OpenDocument(wordFilePath);
				// The script is set before SaveFormattedHtml so that the export can place it in
				// the HTML header.
				SetHtmlHeaderScript(exporter, anObject.Id);

				string htmlFilePath = exporter.SaveFormattedHtml(destDirectory);

				string htmlDirectory = System.IO.Path.GetDirectoryName(htmlFilePath);
				AddTmpFiles(anObject.TmpFiles, htmlDirectory);

				// This turns the physical path into a relative URL. For example, with
				// TmpPhysicalPath "C:\tmp\" and HTML at "C:\tmp\Preview\X\a.html", the result is
				// TmpRelativePath followed by "Preview\X\a.html".
				string resultPath = htmlFilePath.Replace(AlfaRunTimeEnv.TmpPhysicalPath, "");
				resultPath = AlfaRunTimeEnv.TmpRelativePath + resultPath;
				anObject.PublicationPath = resultPath;
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e, AppError.None);
			}
		}

		[AlfaMethod("EditorHandler", "OnSelectExplorerNode")]
		public void OnSelectExplorerNode(AlfaPresentationDesignTree anObject, AlfaExplNode aNode)
		{
			try
			{
				SelectNode(aNode);
				// SelectNode records the node in State_OLD; this clears it again, so only the
				// selection and the grid remain updated.
				dTree.State_OLD.Node = null;
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e, AppError.None);
			}
			return;
		}

		[AlfaMethod("EditorHandler", "OnExecuteExplorerMenu")]
		public void OnExecuteExplorerMenu(AlfaPresentationDesignTree anObject, 
		                                  string aCmd,
		                                  PresentationEvent ev)
		{
		}

		/// <summary>
		/// Rebuilds the tree as one root child per mapping, named after it and tagged with a copy
		/// made by Set. Grid edits therefore change only the copy until UpdatePublicationMappings
		/// runs. With a null entry or no mappings, the tree stays empty.
		/// </summary>
		protected void CloneMappingsToExplorer()
		{
			AlfaExplNode root = (AlfaExplNode)dTree.Explorer.RootNode;
			root.ClearNodes();
			if (pubEntry != null && pubEntry.Mappings.Count > 0)
			{
				for (int i = 0; i < pubEntry.Mappings.Count; i++)
				{
					AlfaMappingInfo mi = pubEntry.Mappings[i] as AlfaMappingInfo;
					AlfaMappingInfo copy = new AlfaMappingInfo("");
					copy.Set(mi);

					AlfaExplNode node = root.CreateNode(copy.Name) as AlfaExplNode;
					node.Tag = copy;
				}
			}
		}

		/// <summary>
		/// Pairs entry mappings with root child nodes by index. This relies on the tree keeping the
		/// order and count made by CloneMappingsToExplorer; each entry mapping is overwritten from
		/// its node's copy.
		/// </summary>
		protected void UpdatePublicationMappings()
		{
			if (pubEntry != null && pubEntry.Mappings.Count > 0)
			{
				AlfaExplNode root = (AlfaExplNode)dTree.Explorer.RootNode;
				for (int i = 0; i < pubEntry.Mappings.Count; i++)
				{
					AlfaMappingInfo src = pubEntry.Mappings[i] as AlfaMappingInfo;
					AlfaMappingInfo dest = root.Nodes[i].Tag as AlfaMappingInfo;

					src.Set(dest);
				}
			}
		}
		
		/// <summary>
		/// The getter returns null before dTree is assigned; the setter goes through SelectNode.
		/// </summary>
		protected AlfaExplNode SelectedNode
		{
			get 
			{
				return dTree != null ? dTree.SelectedNode : null;
			}
			set 
			{
				SelectNode( value );
			}
		}

		/// <summary>
		/// Updates the tree selection, the recorded state node and the property grid, then flags
		/// GridChanged so the grid is refreshed.
		/// </summary>
		protected void SelectNode(AlfaExplNode aNode)
		{
			if ( dTree == null )
				return;

			dTree.SelectedNode = aNode;
			dTree.State_OLD.Node = aNode;
			SetPropertyGridObject(aNode);
			dTree.State_OLD.GridChanged = true;
		}
		
		/// <summary>
		/// If a node for anObj is found below aStartNode, it is selected and scrolled into view,
		/// while the start node is kept as the state node. Otherwise the start node itself is
		/// selected.
		/// </summary>
		protected void PrepareTreeUpdate(AlfaExplNode aStartNode, object anObj)
		{
			AlfaExplNode needNode = aStartNode.FindNode(anObj);
			if (needNode != null)
			{
				this.SelectNode(needNode);
				needNode.EnsureVisible();
				dTree.State_OLD.Node = aStartNode;
			}
			else
				this.SelectNode(aStartNode);
		}
		
		/// <summary>
		/// The grid is cleared first, so a node whose tag is not a mapping leaves it empty. A
		/// mapping gets a descriptor over the copy and the entry, and both its member and method
		/// change events mark the editor as changed.
		/// </summary>
		protected void SetPropertyGridObject(AlfaExplNode aNode)
		{
			if (dTree.Grid == null)
				return;
			if (aNode == null)
				return;

			dTree.Grid.SelectedObject = null;
			AlfaObjDescriptor objSource = null;
			if (aNode.Tag is AlfaMappingInfo)
			{
				AlfaMappingInfo mInfo = (AlfaMappingInfo)aNode.Tag;
				AlfaPublicationEntry pubEntry = this.pubEntry;

				objSource = new MappingInfoDescriptor(dTree.Grid, mInfo, pubEntry);
				dTree.Grid.SelectedObject = objSource;
				objSource.OnMemberChangeEvent += new AlfaObjDescrEventHandler(this.OnNodeChanged);
				objSource.OnMethodChangeEvent += new AlfaObjDescrEventHandler(this.OnNodeChanged);
			}
		}

		public void OnNodeChanged(object sender, AlfaDEventArgs e)
		{
			bChanged = true;
		}

		/// <summary>
		/// Writes the template's bytes to a new file on each call and returns that file's path.
		/// </summary>
		private string GetTemplateFileDiskPath(AlfaPublicationTemplateInfo tInfo, bool bForceReload, bool bMarkFinal)
		{
			string tempWordFileName = CreateTempWordFileName(tInfo.Guid);
			System.IO.File.WriteAllBytes(tempWordFileName, tInfo.Content);
			return tempWordFileName;
		}

		/// <summary>
		/// Keeps one directory per template Guid in the designer's TemplatePathHash, creating
		/// Preview\&lt;new guid&gt;\ under the temporary path the first time. The suffix adds day,
		/// month, year, hours, minutes, seconds and four fractional-second digits, so repeated
		/// previews of one template get distinct names.
		/// </summary>
		private string CreateTempWordFileName(string aTemplateGuid)
		{
			string tmpDir = pubDesigner.TemplatePathHash[aTemplateGuid] as string;

			if (string.IsNullOrEmpty(tmpDir))
			{
				string s = Path.Combine(AlfaRunTimeEnv.TmpPhysicalPath, "Preview\\");
				tmpDir = Path.Combine(s, AlfaGuid.New() + "\\");
				System.IO.Directory.CreateDirectory(tmpDir);

				pubDesigner.TemplatePathHash[aTemplateGuid] = tmpDir;
			}

			string templatePath = string.Format("{0}{1}{2}.docx", tmpDir, aTemplateGuid, DateTime.Now.ToString("_ddMMyyyy_HHmmssffff"));

			return templatePath;
		}

		private void AddTmpFiles(AlfaStrArray tmpFiles, string aDir)
		{
			var files = System.IO.Directory.GetFiles(aDir, "*.*", SearchOption.AllDirectories);

			for (int i = 0; i < files.Length; i++)
				tmpFiles.Add(files[i]);
		}

		/// <summary>
		/// The script defines HightlightItem, which paints an element yellow and clears the
		/// previously painted one, and SelectItem. SelectItem highlights the element, shows the
		/// parent's shield and sends a Designer_Tree_SelectNode event with this presentation's Id
		/// as sender and the element id as arg.
		/// </summary>
		private void SetHtmlHeaderScript(AlfaBinaryExport.WordExporter exporter, string aSenderId)
		{
			string sript_splitter = Environment.NewLine;
			string header_script = sript_splitter;
			header_script = header_script + "<script type=\"text/javascript\">" + sript_splitter;
			header_script = header_script + "var prevItem = null;" + sript_splitter;
			header_script = header_script + "function HightlightItem(anId)" + sript_splitter;
			header_script = header_script + "{" + sript_splitter;
			header_script = header_script + "\tvar item = document.getElementById(anId);" + sript_splitter;
			header_script = header_script + "\tif ( item && prevItem != item ) {" + sript_splitter;
			header_script = header_script + "\t\tif ( prevItem )" + sript_splitter;
			header_script = header_script + "\t\t\tprevItem.style.backgroundColor = '';" + sript_splitter;
			header_script = header_script + "\t\titem.style.backgroundColor = 'yellow';" + sript_splitter;
			header_script = header_script + "\t\tprevItem = item;" + sript_splitter;
			header_script = header_script + "\t}" + sript_splitter;
			header_script = header_script + "}" + sript_splitter;
			header_script = header_script + "function SelectItem(item)" + sript_splitter;
			header_script = header_script + "{" + sript_splitter;
			header_script = header_script + "\tif ( item && prevItem != item ) {" + sript_splitter;
			header_script = header_script + "\t\tHightlightItem(item.id);" + sript_splitter;
			header_script = header_script + "\t\tvar anEvent = this.parent.eventManager.CreateEmptyEvent();" + sript_splitter;
			header_script = header_script + "\t\tanEvent.setAttribute('sender', '" + aSenderId + "');" + sript_splitter;
			header_script = header_script + "\t\tanEvent.setAttribute('type', 'Designer_Tree_SelectNode');" + sript_splitter;
			header_script = header_script + "\t\tanEvent.setAttribute('arg', item.id);" + sript_splitter;
			header_script = header_script + "\t\tthis.parent.ShowShield();" + sript_splitter;
			header_script = header_script + "\t\tthis.parent.eventManager.ExecuteEvent(anEvent);" + sript_splitter;
			header_script = header_script + "\t}" + sript_splitter;
			header_script = header_script + "}" + sript_splitter;
			header_script = header_script + "</script>" + sript_splitter;
			exporter.HtmlHeaderScript = header_script;
		}
	}
}
