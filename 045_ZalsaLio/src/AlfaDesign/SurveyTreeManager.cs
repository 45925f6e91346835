/*
 * Shows surveys as a tree in the design explorer and routes every tree command made on it. Each
 * survey node is filled by subordinate tree managers built in the constructor: the class manager
 * adds the survey's base class and enums, and the others add views, wizards, class settings,
 * workflow templates, reports and publications. Commands and menu enablers ask the sub-managers in
 * turn through IsManagerObject and pass the node to the first that claims it; nodes none claims,
 * the root and the survey nodes themselves, are handled here. Objects created here for a survey
 * are linked to it by setting TechInfo.SystemTag to the survey's TechName. RescanTree must run
 * first, since it creates rootNode and the survey list the other methods rely on.
 */
using System;
using System.Collections;
using System.IO;
using System.Globalization;
using System.Windows.Forms;
using System.Xml;
using QuanoLix;
using PrideRen;
using BellaTra;
using AlfaCore;

namespace AlfaDesign
{
	/// <summary>
	/// A tree manager that owns one root node and composes the sub-managers below, so the whole
	/// meaning of a node depends on which sub-manager's IsManagerObject accepts it.
	/// </summary>
	public class SurveyTreeManager : DesignTreeManager
	{
		/// <summary>
		/// Supplies the full list of surveys each time RescanTree rebuilds the tree.
		/// </summary>
		private  AlfaCore.SurveyManager surMan = null;
		/// <summary>
		/// Each sub-manager creates and handles one kind of survey child node; the dispatch methods
		/// below query ctm, pmtm, wftm and rdtm, in an order that differs from method to method.
		/// </summary>
		protected ClassTreeManager ctm;
		protected PresentationModelTreeManager pmtm;
		protected WorkflowTreeManager wftm;
		protected ReportDesignTreeManager rdtm;	
		/// <summary>
		/// Used only to create publication nodes in BuildSurveyNode; none of the dispatch chains in
		/// this class query it.
		/// </summary>
		protected PublicationDesigner pdtm;	
		/// <summary>
		/// Holds the surveys loaded by the last rescan, plus surveys created or copied since then;
		/// survey deletion removes its entry.
		/// </summary>
		protected SurveyArray srvArray = new SurveyArray();
		/// <summary>
		/// Null until the first RescanTree, so menu and command methods that compare nodes to it
		/// depend on a rescan having run.
		/// </summary>
		private TreeNode rootNode;

		/// <summary>
		/// All sub-managers share this manager's model source and explorer; the publication flag is
		/// passed to the report manager only.
		/// </summary>
		public SurveyTreeManager(AlfaModelSource aMS, AlfaDesignExplorer aTree, bool bAllowPublications)	: base(aMS, aTree)
		{
			surMan = new SurveyManager(aMS);
			ctm = new ClassTreeManager(aMS, aTree);
			ctm.IsRootManager = false;
			pmtm = new PresentationModelTreeManager(aMS, aTree);
			pmtm.IsRootManager = false;
			pmtm.EnableCreateAsCopy = false;
			wftm = new WorkflowTreeManager(aMS, aTree);
			wftm.IsRootManager = false;
			wftm.EnableCreateAsCopy = false;
			wftm.EnableMigration = false;
			rdtm = new ReportDesignTreeManager(aMS, aTree, bAllowPublications);
			rdtm.IsRootManager = false;	
			pdtm = new PublicationDesigner(aMS, aTree);
			pdtm.IsRootManager = false;	
		}
		
		/// <summary>
		/// For each of the four sub-managers, the save runs only when FindDesignExplorer returns
		/// null for the matching title; when an explorer with that title is found, this manager
		/// skips that save.
		/// </summary>
		public override void SaveMetaModel()
		{
			if (FindDesignExplorer("Meta Model") == null)
				ctm.SaveMetaModel();		
			if (FindDesignExplorer("Presentation") == null)
				pmtm.SaveMetaModel();		
			if (FindDesignExplorer("Reports") == null)
				rdtm.SaveMetaModel();		
			if (FindDesignExplorer("Workflow") == null)
				wftm.SaveMetaModel();
		}

		/// <summary>
		/// Rebuilds the whole tree from scratch; aSelObj is compared by reference while nodes are
		/// created, so passing the object that was selected before restores the selection.
		/// </summary>
		public override void RescanTree(object aSelObj)
		{
			try
			{
				errors.Clear();
				Cursor preCursor = Cursor;
				Cursor = Cursors.WaitCursor;
				BeginUpdate();
				Nodes.Clear();
				
				rootNode = Nodes.Add(Tr.Translate("Surveys"));												
				rootNode.Tag = "Surveys";
				rootNode.ImageKey = DesignTreeManager.GROUP;
				rootNode.SelectedImageKey = DesignTreeManager.GROUP;
				// Set before the survey loop, because BuildSurveyNode calls ctm.CreateClassNode
				// for each survey.
				ctm.ClassRoot = rootNode;

				// The sort decides the order of survey nodes under the root.
				srvArray = surMan.GetAllSurveys();
				srvArray.Sort();
				for (int index=0; index < srvArray.Count; index++)
				{
					Survey item = (Survey) srvArray[index];
					CreateSurveyNode(item, aSelObj);
				}				
				
				EndUpdate();
				Cursor = preCursor;

				rootNode.Expand();				
				// When no created node matched aSelObj, the root is selected so the following
				// EnsureVisible has a node to act on.
				if (SelectedNode == null)
					SelectedNode = rootNode;
				SelectedNode.EnsureVisible();
			}
			catch (Exception exc)
			{
				// Balances BeginUpdate when the failure happened while the tree was being filled;
				// the message is stored in errors and not shown or rethrown.
				EndUpdate();
				errors.Add(exc.Message);
			}
			finally
			{
				// The cursor ends as Cursors.Default on every path, whatever preCursor held.
				this.Cursor = Cursors.Default;
			}
		}
		private void RemoveEmptyGroups()
		{
			for (int index=rootNode.Nodes.Count -1; index >= 0; index--)
			{
				TreeNode node = rootNode.Nodes[index];
				if (DesignTreeManager.GROUP.Equals(node.Tag))
				{			
					if (node.Nodes.Count == 0)
						node.Remove();
				}
			}
		}

		/// <summary>
		/// Adds a survey node under the root and fills it; the node is selected only when anObj is
		/// the same reference as aSelObj, which is how the New Survey commands select their new
		/// node.
		/// </summary>
		private void CreateSurveyNode(AlfaCore.Survey anObj, object aSelObj)
		{
			TreeNode newNode = rootNode.Nodes.Add(anObj.Name);
			if (anObj == aSelObj)
				this.SelectedNode = newNode;

			BuildSurveyNode(newNode, anObj, aSelObj);
		}

		/// <summary>
		/// Only Survey tags change the node; any other tag leaves it as it is. The label is read
		/// again from survey.Name on each call, which lets OnClassNodeChanged refresh an existing
		/// node.
		/// </summary>
		private void SetNodeProperties(TreeNode aNode, object aSemObj)
		{
			if (aSemObj is AlfaCore.Survey)
			{
				AlfaCore.Survey survey = (AlfaCore.Survey) aSemObj;
				aNode.Tag = survey;
				aNode.Text = survey.Name;
				aNode.ImageKey = "Assembly";
				aNode.SelectedImageKey = "Assembly";
			}
		}

		/// <summary>
		/// Clears the node first, so it can be called again on an existing survey node to rebuild
		/// it, as CmNewClassSettings and CmDelete do. Children are added in a fixed order: base
		/// class, enums, edit views, wizards, class settings, object views, workflow templates,
		/// reports, publications.
		/// </summary>
		private void BuildSurveyNode(TreeNode aNode, AlfaCore.Survey anObj, object aSelObj)
		{
			aNode.Nodes.Clear();
			SetNodeProperties(aNode, anObj);
			// Only the survey's BaseClass gets a class node here; other entries of survey.Classes
			// get none.
			ctm.CreateClassNode(aNode, anObj.BaseClass, aSelObj);

			for (int i=0;i < anObj.Enums.Count;i++)
			{
				AlfaEnum item = (AlfaEnum) anObj.Enums[i];
				ctm.CreateEnumNode(aNode, item, aSelObj);
			}

			for (int i=0;i < anObj.EditViews.Count;i++)
			{
				AlfaViewDef item = (AlfaViewDef) anObj.EditViews[i];
				pmtm.CreateEditViewNode(aNode, item, aSelObj);
			}

			for (int i=0;i < anObj.Wizards.Count;i++)
			{
				AlfaWizardDef item = (AlfaWizardDef) anObj.Wizards[i];
				pmtm.CreateWizardNode(aNode, item, aSelObj);
			}

			for (int i=0;i < anObj.ClassSettingsArray.Count;i++)
			{
				AlfaClassSettings item = (AlfaClassSettings) anObj.ClassSettingsArray[i];
				pmtm.CreateClassSettingsNode(aNode, item, aSelObj);
			}

			for (int i=0;i < anObj.ObjectViews.Count;i++)
			{
				AlfaObjectViewDef item = (AlfaObjectViewDef) anObj.ObjectViews[i];
				pmtm.CreateContentAreaNode(aNode, item, aSelObj);
			}

			for (int i=0;i < anObj.WorkflowTemplates.Count;i++)
			{
				AlfaWorkflowTemplate item = (AlfaWorkflowTemplate) anObj.WorkflowTemplates[i];
				wftm.CreateWorkflowTemplateNode(aNode, item, aSelObj);
			}

			for (int i=0;i < anObj.Reports.Count;i++)
			{
				AlfaReport item = (AlfaReport) anObj.Reports[i];
				rdtm.CreateReportNode(aNode, item, aSelObj);
			}

			for (short i=0; i < anObj.Publications.Count; i++)
			{
				AlfaPublicationDef item = (AlfaPublicationDef) anObj.Publications[i];
				pdtm.CreatePublicationNode(aNode, item, aSelObj);
			}			
		}

		/// <summary>
		/// Empties the grid and lets the class manager try first; if it fills the grid, the search
		/// stops there. Otherwise the workflow, report and presentation managers are tried in that
		/// order, and each later one runs only while the grid is still empty.
		/// </summary>
		public override void SetPropertyGridObject(TreeNode aNode)
		{
			if (propGrid == null)
				return;
			if (aNode == null)
				return;
			propGrid.SelectedObject = null;
			ctm.SetPropertyGridObject(aNode);
			if (propGrid.SelectedObject != null)
			{
				// For a class node the descriptor's member-change event is hooked, so renaming the
				// class reaches OnClassNodeChanged and the survey label is refreshed.
				if (aNode.Tag is AlfaClass)
					(propGrid.SelectedObject as ZendeLin.AlfaClassDescriptor).OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnClassNodeChanged);
				return;
			}

			if (propGrid.SelectedObject == null && wftm.IsManagerObject(aNode))
				wftm.SetPropertyGridObject(aNode);	

			if (propGrid.SelectedObject == null && rdtm.IsManagerObject(aNode))
				rdtm.SetPropertyGridObject(aNode);		

			if (propGrid.SelectedObject == null && pmtm.IsManagerObject(aNode))
				pmtm.SetPropertyGridObject(aNode);	
		}

		/// <summary>
		/// Acts only when the selected node's tag implements IIxviDexInfo, calling ChangeTechInfo
		/// on it; every other tag, or no selection, is ignored.
		/// </summary>
		public void OnNodeChanged(object sender, AlfaDEventArgs e)
		{
			if (SelectedNode == null)
				return;
			object obj = SelectedNode.Tag;
			if (obj is IIxviDexInfo)
				(obj as IIxviDexInfo).TechInfo.ChangeTechInfo();
		}

		/// <summary>
		/// Reacts only to a change of the Name property on a class node. The parent node is passed
		/// to SetNodeProperties, which relabels it from survey.Name when that parent is a survey
		/// node and does nothing otherwise.
		/// </summary>
		public void OnClassNodeChanged(object sender, AlfaDEventArgs e)
		{								   
			TreeNode aNode = this.SelectedNode;
			if (aNode == null)
				return;
			if (SelectedNode.Tag is AlfaClass && 
				e.Property.Name == "Name")
			{
				TreeNode survey = aNode.Parent;
				SetNodeProperties(survey, survey.Tag);
			}
		}

		/// <summary>
		/// The base handler always runs first; after that, a node other than the root is passed to
		/// the first of the report, class, presentation and workflow managers that claims it.
		/// Survey nodes get only the base behaviour.
		/// </summary>
		public override void OnDoubleClick(EventArgs  e)
		{			
			base.OnDoubleClick(e);		
			TreeNode aNode = this.SelectedNode;
			if (aNode == null || aNode.Tag == null)
				return;

			if (aNode != rootNode)
			{
				if (rdtm.IsManagerObject(aNode))	
				{
					rdtm.OnDoubleClick(e);
					return;
				}
				else 
					if (ctm.IsManagerObject(aNode))	
				{
					ctm.OnDoubleClick(e);
					return;
				}
				else if (pmtm.IsManagerObject(aNode))	
				{
					pmtm.OnDoubleClick(e);
					return;
				}
				else if (wftm.IsManagerObject(aNode))
				{
					wftm.OnDoubleClick(e); 
					return;
				}
			}
		}	
	
		/// <summary>
		/// Builds the menu in three parts: object entries from FillObjectContextMenu, the clipboard
		/// and delete entries, then navigation and node information. Each clipboard or delete entry
		/// is added only when its CanCreate check passes; its Cm method performs the action and its
		/// Ce method decides whether it is enabled.
		/// </summary>
		public override void FillContextMenu(BellaTra.AlfaContextMenu cMenu, TreeNode aNode)
		{
			if (aNode == null)
				return;
			FillObjectContextMenu(cMenu, aNode);

			AlfaUniEntry item = null;
			// A separator is added only when the menu already has entries and the last one is not
			// a separator, so an empty menu never starts with one and two separators never follow
			// each other.
			if (cMenu.Entries.Count > 0 && cMenu.Entries[cMenu.Entries.Count-1].ItemType != 
				AlfaMenuItemType.Separator)
				cMenu.AddSeparator();	// divider

			// cut 
			if (CanCreateCutEntry(aNode))
			{
				item = AlfaMenuManager.CreateCutEntry();
				item.Handler += new ActionHandler(CmCut);
				item.Enabler +=new ItemEnabler(CeCut);
				cMenu.AddEntry(item);
			}
			// copy 
			if (CanCreateCopyEntry(aNode))
			{
				item = AlfaMenuManager.CreateCopyEntry();
				item.Handler += new ActionHandler(CmCopy);
				item.Enabler +=new ItemEnabler(CeCopy);
				cMenu.AddEntry(item);			
			}
			// paste
			if (CanCreatePasteEntry(aNode))
			{
				item = AlfaMenuManager.CreatePasteEntry();
				item.Handler += new ActionHandler(CmPaste);
				item.Enabler +=new ItemEnabler(CePaste);
				cMenu.AddEntry(item);
			}
			// delete
			if (CanCreateDeleteEntry(aNode))
			{
				item = AlfaMenuManager.CreateDeleteEntry();
				item.Handler += new ActionHandler(CmDelete);
				item.Enabler +=new ItemEnabler(CeDelete);
				cMenu.AddEntry(item);
			}
			AddNavigationMenu(cMenu);
			AddNodeInfoMenu(aNode, cMenu);
		}	
		
		/// <summary>
		/// A non-root node claimed by a sub-manager gets that manager's menu and nothing else. The
		/// root gets only New Survey; a survey node gets creation commands for every child kind,
		/// Generate Editor and New Survey As Copy. A node that no manager claims and that is
		/// neither root nor survey gets no entries here.
		/// </summary>
		public override void FillObjectContextMenu(BellaTra.AlfaContextMenu cMenu, TreeNode aNode)
		{			
			if (aNode != rootNode)
			{
				if (rdtm.IsManagerObject(aNode))	
				{
					rdtm.FillObjectContextMenu(cMenu, aNode);
					return;
				}
				else if (ctm.IsManagerObject(aNode))	
				{
					ctm.FillObjectContextMenu(cMenu, aNode);
					return;
				}
				else 
					if (pmtm.IsManagerObject(aNode))	
				{
					pmtm.FillObjectContextMenu(cMenu, aNode);
					return;
				}
				else if (wftm.IsManagerObject(aNode))
				{
					wftm.FillObjectContextMenu(cMenu, aNode);
					return;
				}
			}
			AlfaUniEntry item = null;			
			if (aNode == rootNode)
			{
				item = new AlfaUniEntry("newSurvey", Tr.Translate("New Survey"), null , false);
				item.Handler += new ActionHandler(CmNewSurvey);
				cMenu.Entries.Add(item);			
			}
			// All survey commands below act on SelectedNode, and these entries are offered only on
			// survey nodes, so the new child nodes are added directly under the survey node.
			if (aNode.Tag is AlfaCore.Survey )
			{
				item = new AlfaUniEntry("newEnum", Tr.Translate("New Enum"), null , false);
				item.Handler += new ActionHandler(CmNewEnum);
				cMenu.Entries.Add(item);
				item = new AlfaUniEntry("newEditor", Tr.Translate("New Editor"), null , false);
				item.Handler += new ActionHandler(CmNewEditor);
				cMenu.Entries.Add(item);
				item = new AlfaUniEntry("newWizard", Tr.Translate("New Wizard"), null , false);
				item.Handler += new ActionHandler(CmNewWizard);
				cMenu.Entries.Add(item);
				item = new AlfaUniEntry("newObjectView", Tr.Translate("New Object View"), null , false);
				item.Handler += new ActionHandler(CmNewObjectView);
				cMenu.Entries.Add(item);
				item = new AlfaUniEntry("newClassSettings", Tr.Translate("New Class Settings") + "...",null , false);
				item.Handler += new ActionHandler(CmNewClassSettings);
				cMenu.Entries.Add(item);
		
				item = new AlfaUniEntry("newWorkflow", Tr.Translate("New Workflow"), null , false);
				item.Handler += new ActionHandler(CmNewWorkflow);
				cMenu.Entries.Add(item);
				item = new AlfaUniEntry("newReport", Tr.Translate("New Report"), null , false);
				item.Handler += new ActionHandler(CmNewReport);
				cMenu.Entries.Add(item);
				
				cMenu.AddSeparator();

				item = new AlfaUniEntry("generateEditor", Tr.Translate("Generate Editor"), null , false);
				item.Handler += new ActionHandler(CmGenerateEditor);
				cMenu.Entries.Add(item);

				cMenu.AddSeparator();

				item = new AlfaUniEntry("newSurveyAsCopy", Tr.Translate("New Survey As Copy"), null , false);
				item.Handler += new ActionHandler(CmNewSurveyAsCopy);
				cMenu.Entries.Add(item);		
			}			
		}	
	
		/// <summary>
		/// The root never offers Cut; claimed nodes defer to their manager; any other node, such as
		/// a survey node, offers it only in design mode.
		/// </summary>
		public override bool CanCreateCutEntry(TreeNode aNode)
		{
			if (aNode == rootNode)
				return false;
			if (rdtm.IsManagerObject(aNode))	
				return rdtm.CanCreateCutEntry(aNode);
			else 
				if (ctm.IsManagerObject(aNode))	
				return ctm.CanCreateCutEntry(aNode);
			else 
				if (pmtm.IsManagerObject(aNode))	
				return pmtm.CanCreateCutEntry(aNode);
			else 
				if (wftm.IsManagerObject(aNode))
				return wftm.CanCreateCutEntry(aNode);

			return this.IsDesignMode;
		}

		public override bool CanCreateCopyEntry(TreeNode aNode)
		{
			if (aNode == rootNode)
				return false;						
			if (rdtm.IsManagerObject(aNode))	
				return rdtm.CanCreateCopyEntry(aNode);
			else 
				if (ctm.IsManagerObject(aNode))	
				return ctm.CanCreateCopyEntry(aNode);
			else 
				if (pmtm.IsManagerObject(aNode))	
				return pmtm.CanCreateCopyEntry(aNode);
			else 
				if (wftm.IsManagerObject(aNode))
				return wftm.CanCreateCopyEntry(aNode);

			return this.IsDesignMode;
		}

		/// <summary>
		/// Unlike Cut, Copy and Paste, a node no manager claims, such as a survey node, always
		/// offers Delete regardless of design mode.
		/// </summary>
		public override bool CanCreateDeleteEntry(TreeNode aNode)
		{
			if (aNode == rootNode)
				return false;			
			if (rdtm.IsManagerObject(aNode))	
				return rdtm.CanCreateDeleteEntry(aNode);
			else 
				if (ctm.IsManagerObject(aNode))	
				return ctm.CanCreateDeleteEntry(aNode);
			else 
				if (pmtm.IsManagerObject(aNode))	
				return pmtm.CanCreateDeleteEntry(aNode);
			else 
				if (wftm.IsManagerObject(aNode))
				return wftm.CanCreateDeleteEntry(aNode);

			return true;
		}

		public override bool CanCreatePasteEntry(TreeNode aNode)
		{			
			if (aNode == rootNode)
				return false;						
			if (rdtm.IsManagerObject(aNode))	
				return rdtm.CanCreatePasteEntry(aNode);
			else 
				if (ctm.IsManagerObject(aNode))	
				return ctm.CanCreatePasteEntry(aNode);
			else 
				if (pmtm.IsManagerObject(aNode))	
				return pmtm.CanCreatePasteEntry(aNode);
			else 
				if (wftm.IsManagerObject(aNode))
				return wftm.CanCreatePasteEntry(aNode);

			return this.IsDesignMode;
		}

		/// <summary>
		/// A survey is always built on a new subclass of ALFA_QUESTIONARY. A missing base class is
		/// thrown and shown as an error; a cancelled class dialog makes CreateNewClass return null
		/// and nothing changes.
		/// </summary>
		protected void CmNewSurvey(AlfaUniEntry anEntry)
		{
			try
			{				
				string baseClassName = "ALFA_QUESTIONARY";

				AlfaCore.AlfaClass baseClass = ms.FindClassByName(baseClassName);
				if (baseClass == null)
					throw new Exception(String.Format(Tr.Translate("Class {0} not found"), baseClassName));

				AlfaCore.AlfaClass newClass = CreateNewClass(baseClass.Name, Tr.Translate("New Survey"));
				if (newClass == null)
					return;

				AlfaCore.Survey newObj = new AlfaCore.Survey(newClass);				
				// change Meta Model
				newClass.Changed = true;
				// This tag links the new class to the survey; the later creation commands put the
				// same TechName on each object they add to a survey.
				newClass.TechInfo.SystemTag = newObj.TechName; 
				srvArray.Add(newObj);
				// change Tree
				BeginUpdate();
				// Passing newObj as both arguments makes CreateSurveyNode select the new node,
				// which the EnsureVisible call then relies on.
				CreateSurveyNode(newObj,  newObj);
				EndUpdate();				
				SelectedNode.EnsureVisible();
				// change Gui
				ms.ExpandManager.Changed = true;
			}
			catch (Exception exc)
			{
				BellaTra.AlfaGui.ShowError(tree, exc);
			}	
		}

		/// <summary>
		/// GetCurrentSurvey walks up from the selected node, so the survey is found even from a
		/// child node. Commands stop silently when no survey or no base class is found.
		/// </summary>
		protected void CmNewEnum(AlfaUniEntry anEntry)
		{
			try
			{
				if (SelectedNode == null)
					return;
				AlfaCore.Survey currentSurvey = GetCurrentSurvey(SelectedNode);
				if (currentSurvey == null || currentSurvey.BaseClass== null)
					return;

				// CreateNewEnum makes the name unique among all enums and registers the enum with
				// MMManager, so a second new enum gets NewEnum_1, then NewEnum_2, and so on.
				AlfaCore.AlfaEnum newEnum = CreateNewEnum("NewEnum");
				newEnum.Changed = true;
				newEnum.TechInfo.SystemTag = currentSurvey.TechName; 
				currentSurvey.Enums.Add(newEnum);

				BeginUpdate();
				ctm.CreateEnumNode(SelectedNode, newEnum, newEnum);
				EndUpdate();				
				ms.ExpandManager.Changed = true;
			}
			catch (Exception exc)
			{
				BellaTra.AlfaGui.ShowError(tree, exc);
			}		
		}

		/// <summary>
		/// Creates an edit view for the survey's base class, adds it to the survey and its node,
		/// and then hands it to pmtm.SetChanges.
		/// </summary>
		protected void CmNewEditor(AlfaUniEntry anEntry)
		{
			try
			{
				if (SelectedNode == null)
					return;
				AlfaCore.Survey currentSurvey = GetCurrentSurvey(SelectedNode);
				if (currentSurvey == null || currentSurvey.BaseClass== null)
					return;

				AlfaViewDef newView = CreateNewEditView(currentSurvey.BaseClass.Name);				
				newView.Changed = true;
				newView.TechInfo.SystemTag = currentSurvey.TechName; 
				currentSurvey.EditViews.Add(newView);
				// change tree
				BeginUpdate();
				pmtm.CreateEditViewNode(SelectedNode, newView, newView);
				EndUpdate();				
				// change Gui
				pmtm.SetChanges(newView);		
			}
			catch (Exception exc)
			{
				BellaTra.AlfaGui.ShowError(tree, exc);
			}	
		}
	
		/// <summary>
		/// Generates an edit view from the base class's properties and opens it in the view
		/// designer.
		/// </summary>
		protected void CmGenerateEditor(AlfaUniEntry anEntry)
		{
			try
			{
				if (SelectedNode == null)
					return;
				AlfaCore.Survey currentSurvey = GetCurrentSurvey(SelectedNode);
				if (currentSurvey == null || currentSurvey.BaseClass== null)
					return;

				AlfaCore.AlfaPropertyArray allProps = null;
				// In design-light mode only public global properties are used, and the command
				// stops with a message when there are none; otherwise all global properties are
				// passed.
				if ( this.IsDesignLightMode == true)
				{
					allProps = currentSurvey.BaseClass.GetGlobalProperties(AlfaAccessibility.Public);
					if (allProps.Count == 0)
					{
						AlfaGui.ShowError(String.Format(Tr.Translate("There are no public properties in class {0}."), currentSurvey.BaseClass.Name));
						return;
					}				
				}
				else
					allProps = currentSurvey.BaseClass.GlobalProperties;

				// The generated view is added both to ViewManager.EditViews and, further down, to
				// the survey's EditViews list.
				AlfaCore.AlfaViewDef newView = ms.ViewManager.GenerateEditor(currentSurvey.BaseClass, allProps);
				ms.ViewManager.EditViews.Add(newView);
				if ( this.IsDesignLightMode == true)
				{
					newView.Accessibility = AlfaAccessibility.Public;
					newView.Visibility = Visibility.Visible;
				}
				// Runs after Accessibility and Visibility are set for design-light mode, so it
				// works with their final values.
				newView.PropagateDesignLightInfo();

				newView.Changed = true;
				newView.TechInfo.SystemTag = currentSurvey.TechName; 
				currentSurvey.EditViews.Add(newView);
				// change tree
				BeginUpdate();
				pmtm.CreateEditViewNode(SelectedNode, newView, newView);
				EndUpdate();				
				// change Gui
				pmtm.SetChanges(newView);
				pmtm.OpenViewDesigner(newView);			
			}
			catch (Exception exc)
			{
				BellaTra.AlfaGui.ShowError(tree, exc);
			}	
		}

		/// <summary>
		/// Same pattern as the editor command: create for the base class, set CachedDef off and
		/// Changed on, tag with the survey, make it public and visible in design-light mode, then
		/// add it to the survey and to the tree.
		/// </summary>
		protected void CmNewWizard(AlfaUniEntry anEntry)
		{
			try
			{
				if (SelectedNode == null)
					return;
				AlfaCore.Survey currentSurvey = GetCurrentSurvey(SelectedNode);
				if (currentSurvey == null || currentSurvey.BaseClass== null)
					return;

				QuanoLix.AlfaWizardDef newWizard = pmtm.CreateWizard(currentSurvey.BaseClass.Name,"");
				newWizard.CachedDef = false;
				newWizard.Changed = true;
				newWizard.TechInfo.SystemTag = currentSurvey.TechName;
				if ( this.IsDesignLightMode == true)
				{
					newWizard.Accessibility = AlfaAccessibility.Public;
					newWizard.Visibility = Visibility.Visible;
				}
				currentSurvey.Wizards.Add(newWizard);
				// change tree
				BeginUpdate();
				pmtm.CreateWizardNode(SelectedNode, newWizard, newWizard);
				EndUpdate();				
				// change Gui
				pmtm.SetChanges(newWizard);			
			}
			catch (Exception exc)
			{
				BellaTra.AlfaGui.ShowError(tree, exc);
			}	
		}

		protected void CmNewObjectView(AlfaUniEntry anEntry)
		{
			try
			{
				if (SelectedNode == null)
					return;
				AlfaCore.Survey currentSurvey = GetCurrentSurvey(SelectedNode);
				if (currentSurvey == null || currentSurvey.BaseClass== null)
					return;

				AlfaObjectViewDef newView = pmtm.CreateObjectView(currentSurvey.BaseClass.Name,"");
				newView.CachedDef = false;
				newView.Changed = true;
				newView.TechInfo.SystemTag = currentSurvey.TechName;
				// Every new object view is given this fixed profile name.
				newView.Profile = "Generic_NoReviewNotify_Profile";
				if ( this.IsDesignLightMode == true)
				{
					newView.Accessibility = AlfaAccessibility.Public;
					newView.Visibility = Visibility.Visible;
				}
				currentSurvey.ObjectViews.Add(newView);
				// change tree
				BeginUpdate();
				pmtm.CreateContentAreaNode(SelectedNode, newView, newView);
				EndUpdate();				
				// change Gui
				pmtm.SetChanges(newView);			
			}
			catch (Exception exc)
			{
				BellaTra.AlfaGui.ShowError(tree, exc);
			}	
		}
	
		/// <summary>
		/// The class settings may target any class, not only the survey's base class; the user
		/// picks it from a sorted list of all class names, with the base class name prefilled as
		/// the search text.
		/// </summary>
		void CmNewClassSettings(AlfaUniEntry anEntry)
		{			
			try
			{
				if (SelectedNode == null)
					return;
				TreeNode aNode = SelectedNode;
				AlfaCore.Survey currentSurvey = GetCurrentSurvey(aNode);
				if (currentSurvey == null || currentSurvey.BaseClass== null)
					return;

				string newClassName = "";
				using (AlfaObjSelectComboDlg dlg = new AlfaObjSelectComboDlg())
				{		
					dlg.SearchString = currentSurvey.BaseClass.Name;
					dlg.Text = Tr.Translate("Select Class");
					AlfaStrArray classNames = AlfaRunTimeEnv.ModelSource.GetAllClassNames(true);
					classNames.Sort();
					dlg.Items = classNames;
					// Cancelling the dialog, or confirming with nothing selected, ends the command
					// with no change.
					if (dlg.ShowDialog() != DialogResult.OK || dlg.SelectionCount == 0)
						return;
					newClassName = (string)dlg.Selection[0];				
				}

				AlfaClassSettings newObj = pmtm.CreateClassSettings(newClassName);
				if (newObj == null)
					return;

				// Rescans the view manager's default class settings after the new entry exists and
				// before it is added to the survey.
				pmtm.VM.ClassSettingsArray.RescanDefault();
				newObj.CachedDef = false;
				newObj.Changed = true;
				newObj.TechInfo.SystemTag = currentSurvey.TechName;
				currentSurvey.ClassSettingsArray.Add(newObj);
				// change tree
				BeginUpdate();
				// The whole survey node is rebuilt instead of one child being added; passing
				// newObj as the selection object selects its new node. This assumes the selected
				// node is the survey node itself.
				BuildSurveyNode(aNode, currentSurvey, newObj);
				EndUpdate();				
			}
			catch (Exception exc)
			{
				BellaTra.AlfaGui.ShowError(tree, exc);
			}	
		}

		/// <summary>
		/// Workflow templates and reports are added with fixed base names and, unlike the view
		/// commands, skip pmtm.SetChanges.
		/// </summary>
		protected void CmNewWorkflow(AlfaUniEntry anEntry)
		{
			try
			{
				if (SelectedNode == null)
					return;
				AlfaCore.Survey currentSurvey = GetCurrentSurvey(SelectedNode);
				if (currentSurvey == null || currentSurvey.BaseClass== null)
					return;

				AlfaCore.AlfaWorkflowTemplate newObj = wftm.CreateWorkflowTemplate("Workflow");
				newObj.Changed = true;
				newObj.TechInfo.SystemTag = currentSurvey.TechName; 
				currentSurvey.WorkflowTemplates.Add(newObj);
				
				BeginUpdate();
				wftm.CreateWorkflowTemplateNode(SelectedNode, newObj, newObj);
				EndUpdate();				
			}
			catch (Exception exc)
			{
				BellaTra.AlfaGui.ShowError(tree, exc);
			}	
		}

		protected void CmNewReport(AlfaUniEntry anEntry)
		{
			try
			{
				if (SelectedNode == null)
					return;
				AlfaCore.Survey currentSurvey = GetCurrentSurvey(SelectedNode);
				if (currentSurvey == null || currentSurvey.BaseClass== null)
					return;

				AlfaCore.AlfaReport newObj = rdtm.CreateReport("Report");
				newObj.Changed = true;
				newObj.TechInfo.SystemTag = currentSurvey.TechName; 
				currentSurvey.Reports.Add(newObj);
				
				BeginUpdate();
				rdtm.CreateReportNode(SelectedNode, newObj, newObj);
				EndUpdate();				
			}
			catch (Exception exc)
			{
				BellaTra.AlfaGui.ShowError(tree, exc);
			}	
		}

        protected void CmNewPublication(AlfaUniEntry anEntry)
        {
        }

		/// <summary>
		/// Copying works in two steps: the survey node's direct children are gathered into a
		/// Survey, and CreateSurveyCopy then makes new objects from it.
		/// </summary>
		protected void CmNewSurveyAsCopy(AlfaUniEntry anEntry)
		{
			try
			{
				if (SelectedNode == null)
					return;	
				TreeNode aNode = SelectedNode;
				if (aNode.Tag is AlfaCore.Survey && 
					(aNode.Tag as AlfaCore.Survey).BaseClass != null)
				{
					AlfaCore.Survey src = CreateSurveyFromSurveyNode(aNode);							
					AlfaCore.Survey srv = CreateSurveyCopy(src);
					// Null means a class dialog was cancelled or the source had no base class; no
					// survey is added in that case.
					if (srv == null)
						return;
					srvArray.Add(srv);
					BeginUpdate();
					CreateSurveyNode(srv, srv);
					EndUpdate();				
					SelectedNode.EnsureVisible();
					ms.ExpandManager.Changed = true;
				}
			}
			catch (Exception exc)
			{
				BellaTra.AlfaGui.ShowError(tree, exc);
			}
		}

		/// <summary>
		/// The managers are asked in the order workflow, report, class, presentation; the first one
		/// that claims the node deletes it.
		/// </summary>
		void CmDelete(AlfaUniEntry anEntry)
		{
			TreeNode aNode = SelectedNode;
			if (aNode == null)
				return;		
	
			if (wftm.IsManagerObject(aNode))
			{
				wftm.CmDelete(anEntry);
				return;
			}
			else if (rdtm.IsManagerObject(aNode))
				{
				rdtm.CmDelete(anEntry);
				return;
			}
			else if (ctm.IsManagerObject(aNode))
				{
				ctm.CmDelete(anEntry);
				return;
			}
			else if (pmtm.IsManagerObject(aNode))
			{
				// The survey, the settings object and the parent node are captured before
				// pmtm.CmDelete runs, because that call can remove the node and change the
				// selection.
				Survey currentSurvey = GetCurrentSurvey(aNode);
				AlfaClassSettings settings = null;
				TreeNode parent = aNode.Parent;
				if (aNode.Tag is AlfaClassSettings)
					settings = aNode.Tag as AlfaClassSettings;
				pmtm.CmDelete(anEntry);
				if (settings != null && currentSurvey != null)
				{
					// Class settings are also removed from the survey's own list, and the survey
					// node is rebuilt from the parent captured above.
					currentSurvey.ClassSettingsArray.Remove(settings);
					BeginUpdate();
					BuildSurveyNode(parent, currentSurvey, SelectedNode);	
					EndUpdate();				
				}
				return;
			}						
			// Reached for nodes no manager claims, in practice survey nodes; the root finds no
			// survey and returns.
			Survey survey = GetCurrentSurvey(aNode);
			if (survey == null)
				return;

			if (!AlfaGui.ShowWarningYesNo(Tr.Translate("Would you like to delete the survey and all related objects from the database?")))  
				return;
			// After confirmation the survey leaves srvArray, and each class, enum, edit view,
			// class setting, wizard, workflow template, object view and publication it lists is
			// removed from the model source before its node is removed.
			srvArray.RemoveObject(survey);
			AlfaViewManager viewMan = ms.ViewManager;
			int index;
			for (index=0;index < survey.Classes.Count;index++)
			{
				AlfaCore.AlfaClass item = survey.Classes[index];
				MMManager.DeleteClass(item.Name);
				ms.ExpandManager.Changed = true;
				viewMan.DeleteClass(item.Name);
			}
			for (index=0;index < survey.Enums.Count;index++)
			{
				AlfaCore.AlfaEnum item = survey.Enums[index];
				MMManager.DeleteEnum(item.Name);
				ms.ExpandManager.Changed = true;
			}
			for (index=0;index < survey.EditViews.Count;index++)
			{
				AlfaViewDef item = survey.EditViews[index];
				viewMan.EditViews.Remove(item);
				viewMan.RemoveObject(item);
			}
			for (index=0;index < survey.ClassSettingsArray.Count;index++)
			{
				AlfaClassSettings item = survey.ClassSettingsArray[index];
				viewMan.ClassSettingsArray.RemoveObject(item);
				viewMan.RemoveObject(item);
			}
			for (index=0;index < survey.Wizards.Count;index++)
			{
				AlfaWizardDef item = survey.Wizards[index];
				viewMan.Wizards.RemoveObject(item);
				viewMan.RemoveObject(item);
			}
			for (index=0;index < survey.WorkflowTemplates.Count;index++)
			{
				AlfaWorkflowTemplate item = survey.WorkflowTemplates[index];
				ms.WorkflowManager.RemoveObject(item);
			}
			for (index=0;index < survey.ObjectViews.Count;index++)
			{
				AlfaObjectViewDef item = survey.ObjectViews[index];
				viewMan.ObjectViews.RemoveObject(item);
				viewMan.RemoveObject(item);
			}
			for (short index2=0;index2 < survey.Publications.Count;index2++)
			{
				AlfaPublicationDef item = survey.Publications[index2];
				ms.PublicationManager.RemovePublication(item);
			}
			DeleteOneNode(aNode);
		}

		/// <summary>
		/// A survey's base class can never be deleted through this menu: its entry is disabled.
		/// Other claimed nodes defer to their manager, and unclaimed nodes such as survey nodes are
		/// enabled.
		/// </summary>
		void CeDelete(AlfaUniEntry anEntry)
		{
			TreeNode aNode = SelectedNode;
			if (aNode == null)
				return;		
			Survey currentSurvey = GetCurrentSurvey(aNode);		
			if (ctm.IsManagerObject(aNode))
			{
				if (aNode.Tag is AlfaClass && ((AlfaClass)aNode.Tag) == currentSurvey.BaseClass)
				{
					anEntry.Enabled = false;
					return;
				}
				ctm.CeDelete(anEntry);
				return;
			}
			else if (wftm.IsManagerObject(aNode))
			{
				wftm.CeDelete(anEntry);
				return;
			}
			else if (rdtm.IsManagerObject(aNode))
				{
				rdtm.CeDelete(anEntry);
				return;
			}
			else if (pmtm.IsManagerObject(aNode))
			{
				pmtm.CeDelete(anEntry);
				return;
			}
			anEntry.Enabled = true;
		}

		/// <summary>
		/// For a survey node, Cut means Copy followed by the confirmed Delete; if the user declines
		/// the delete, the XML stays on the clipboard and the survey remains.
		/// </summary>
		void CmCut(AlfaUniEntry anEntry)
		{
			TreeNode aNode = SelectedNode;
			if (aNode == null)
				return;			
			if (wftm.IsManagerObject(aNode))
			{
				wftm.CmCut(anEntry);
				return;
			}
			else if (rdtm.IsManagerObject(aNode))
				{
				rdtm.CmCut(anEntry);
				return;
			}
			else if (ctm.IsManagerObject(aNode))
				{
				ctm.CmCut(anEntry);
				return;
			}
			else if (pmtm.IsManagerObject(aNode))
			{
				pmtm.CmCut(anEntry);
				return;
			}

			CmCopy(anEntry);
			CmDelete(anEntry);
		}

		/// <summary>
		/// Survey-level Cut follows the same enabling rule as Delete.
		/// </summary>
		void CeCut(AlfaUniEntry anEntry)
		{
			TreeNode aNode = SelectedNode;
			if (aNode == null)
				return;			
			if (wftm.IsManagerObject(aNode))
			{
				wftm.CeCut(anEntry);
				return;
			}
			else if (rdtm.IsManagerObject(aNode))
			{
				rdtm.CeCut(anEntry);
				return;
			}
			else if (ctm.IsManagerObject(aNode))
			{
				ctm.CeCut(anEntry);
				return;
			}
			else if (pmtm.IsManagerObject(aNode))
			{
				pmtm.CeCut(anEntry);
				return;
			}

			CeDelete(anEntry);
		}

		/// <summary>
		/// Claimed nodes defer to their manager; otherwise the node's tag is written as XML inside
		/// a ROOT element and the text is placed on the clipboard.
		/// </summary>
		internal void CmCopy(AlfaUniEntry anEntry)
		{
			TreeNode aNode = SelectedNode;
			if (aNode == null)
				return;			
			if (wftm.IsManagerObject(aNode))
			{
				wftm.CmCopy(anEntry);
				return;
			}
			else if (rdtm.IsManagerObject(aNode))
			{
				rdtm.CmCopy(anEntry);
				return;
			}
			else if (ctm.IsManagerObject(aNode))
			{
				ctm.CmCopy(anEntry);
				return;
			}
			else if (pmtm.IsManagerObject(aNode))
			{
				pmtm.CmCopy(anEntry);
				return;
			}

			string str = "";
			AlfaXmlWriter writer = null;
			StreamReader str_reader = null;
			try 
			{
				// buld a result document
				MemoryStream str_mem = new MemoryStream();
				// Writes UTF-8 into memory, so the string read back below holds the complete
				// document.
				writer = new AlfaXmlWriter(str_mem, System.Text.Encoding.UTF8);
				writer.WriteStartDocument();
				writer.WriteStartElement("ROOT");
				// write xml fragment
				if (aNode.Tag is IAlfaXmlSerializable)
					(aNode.Tag as IAlfaXmlSerializable).WriteXml(writer);
				// write end of document
				writer.WriteEndElement();
				writer.WriteEndDocument();
				// Flush moves the written bytes into the stream, and rewinding to position 0 lets
				// the reader start at the beginning; without either, ReadToEnd would return too
				// little.
				writer.Flush();
				str_mem.Position = 0;		
				str_reader = new StreamReader(str_mem, System.Text.Encoding.UTF8);
				// retrieve the content of the string
				str = str_reader.ReadToEnd();
			}
			catch(Exception e)
			{
				AlfaGui.ShowWarning(e.Message);
			}
			finally
			{
				if (writer != null)
					writer.Close();
				if (str_reader != null)
					str_reader.Close();
			}
			try 
			{
				// The second argument keeps the data on the clipboard after the application exits.
				Clipboard.SetDataObject(str, true);
			}
			catch(Exception e)
			{
				AlfaGui.ShowWarning(e.Message);
			}
		}

		/// <summary>
		/// For unclaimed nodes, Copy is enabled only when the tag implements IAlfaXmlSerializable,
		/// matching what CmCopy can write.
		/// </summary>
		private void CeCopy(AlfaUniEntry anEntry)
		{
			TreeNode aNode = SelectedNode;
			if (aNode == null)
				return;			
			if (wftm.IsManagerObject(aNode))
			{
				wftm.CeCopy(anEntry);
				return;
			}
			else if (rdtm.IsManagerObject(aNode))
				{
				rdtm.CeCopy(anEntry);
				return;
			}
			else if (ctm.IsManagerObject(aNode))
				{
				ctm.CeCopy(anEntry);
				return;
			}
			else if (pmtm.IsManagerObject(aNode))
			{
				pmtm.CeCopy(anEntry);
				return;
			}

			// check is selected item can be exported as xml
			bool bEnable = false;
			if (aNode != null && aNode.Tag != null &&
				aNode.Tag is QuanoLix.IAlfaXmlSerializable)
				bEnable = true;	
			anEntry.Enabled = bEnable;
		}

		private void CePaste(AlfaUniEntry anEntry)
		{
			TreeNode aNode = SelectedNode;
			if (aNode == null)
				return;			

			// Only the class and presentation managers are asked here, unlike CmPaste, which also
			// asks the workflow and report managers.
			if (ctm.IsManagerObject(aNode))
			{
				ctm.CePaste(anEntry);
				return;
			}
			else if (pmtm.IsManagerObject(aNode))
			{
				pmtm.CePaste(anEntry);
				return;
			}

			// For other nodes, Paste is enabled whenever the clipboard holds text; clipboard
			// errors are logged and leave the entry disabled.
			bool bEnable = false;
            try {
                if (Clipboard.GetDataObject().GetDataPresent(DataFormats.Text))
                    bEnable = true;
            }
            catch (Exception e) {
                LogHelper.WriteDebug(LogSubjects.Presentation, e.Message, e);
            }
			anEntry.Enabled = bEnable;
		}

		private void CmPaste(AlfaUniEntry anEntry)
		{
			TreeNode aNode = SelectedNode;
			if (aNode == null)
				return;			

			// save technical tag in order to save it after paste operation
			IIxviDexInfo techObj = null;
			// The SystemTag is restored only on the four delegated paths, so a pasted object stays
			// linked to the same survey as the object it replaced.
			String sysTag = "";
			if (aNode.Tag is IIxviDexInfo)
			{
				techObj = (IIxviDexInfo)aNode.Tag;
				sysTag = techObj.TechInfo.SystemTag;
			}
			if (wftm.IsManagerObject(aNode))
			{
				wftm.CmPaste(anEntry);
				if (techObj != null)
					techObj.TechInfo.SystemTag = sysTag;
				return;
			}
			else if (rdtm.IsManagerObject(aNode))
			{
				rdtm.CmPaste(anEntry);
				if (techObj != null)
					techObj.TechInfo.SystemTag = sysTag;
				return;
			}
			else if (ctm.IsManagerObject(aNode))
			{
				ctm.CmPaste(anEntry);
				if (techObj != null)
					techObj.TechInfo.SystemTag = sysTag;
				return;
			}
			else if (pmtm.IsManagerObject(aNode))
			{
				pmtm.CmPaste(anEntry);
				if (techObj != null)
					techObj.TechInfo.SystemTag = sysTag;
				return;
			}

            XmlTextReader reader = null;
            // load nodes from the clipboard
            try {
                IDataObject iData = Clipboard.GetDataObject();
                // Unicode text is preferred over plain text; with neither present the command
                // returns, and the reader is closed in finally on every path.
                if (iData.GetDataPresent(DataFormats.UnicodeText))
                    reader = new XmlTextReader(new StringReader((string)iData.GetData(DataFormats.UnicodeText)));
                else if (iData.GetDataPresent(DataFormats.Text))
                    reader = new XmlTextReader(new StringReader((string)iData.GetData(DataFormats.Text)));
                else
                    return;

                if (aNode == rootNode)
                    PasteInRoot(reader, aNode);
            }
            catch (Exception e)
            {
                AlfaGui.ShowWarning(e.Message);
                return;
            }
            finally {
                if (reader != null)
                    reader.Close();
            }
		}

		private void PasteInRoot(XmlReader reader, TreeNode aNode)
		{			
		}

		/// <summary>
		/// Selects the next sibling, or the parent when there is none, before the tree redraws; for
		/// example, deleting the last survey selects the root.
		/// </summary>
		private void DeleteOneNode(TreeNode aNode)
		{
			this.BeginUpdate();			
			TreeNode newParent = aNode.NextNode;
			if (newParent == null)
				newParent = aNode.Parent;
			aNode.Remove();
			if (newParent != null)
			{
				SelectedNode = newParent;
				SelectedNode.EnsureVisible();
			}
			this.EndUpdate();										
		}

		/// <summary>
		/// Walks from aNode up through its parents and returns the first node whose tag is aType or
		/// a subclass of it, or null at the top; for an enum node under a survey it returns the
		/// survey node. aNode must not be null.
		/// </summary>
		private TreeNode GetCurrentTypeNode(TreeNode aNode, Type aType)
		{
			while (true)
			{
				if (aNode.Tag != null)
				{
					Type type = aNode.Tag.GetType();
					if (type.Equals(aType) || type.IsSubclassOf(aType))
						return aNode;
				}
				if (aNode.Parent == null)
					return null;
				aNode = aNode.Parent;
			}
		}

		private TreeNode GetCurrentSurveyNode(TreeNode aNode)
		{
			return GetCurrentTypeNode(aNode, typeof(AlfaCore.Survey));
		}

		private AlfaCore.Survey GetCurrentSurvey(TreeNode aNode)
		{
			TreeNode curNode = GetCurrentTypeNode(aNode, typeof(AlfaCore.Survey));
			if (curNode != null)
				return (AlfaCore.Survey) curNode.Tag;
			return null;
		}

		private void CmSaveAs(AlfaUniEntry anEntry)
		{
			AlfaXmlWriter xml_writer = null;
			try 
			{
				// get a name for the file to be saved
				TreeNode aNode = this.SelectedNode;
                string file_name = Utils.CreateFileNameWithTime(aNode.Text, "xml");

                SaveFileDialog dialog = new SaveFileDialog();
				dialog.Filter = "xml files (*.xml)|*.xml";
				dialog.RestoreDirectory = true;
				dialog.FileName = file_name;
				if(dialog.ShowDialog() != DialogResult.OK)
					return;
				xml_writer = new AlfaXmlWriter(dialog.FileName, System.Text.Encoding.UTF8);
				xml_writer.WriteStartDocument();
				xml_writer.WriteStartElement("ROOT");					
				if (aNode.Tag is IAlfaXmlSerializable)
					(aNode.Tag as IAlfaXmlSerializable).WriteXml(xml_writer);
				// write end of the document
				xml_writer.WriteEndElement();
				xml_writer.WriteEndDocument();
			}
			catch (Exception e)
			{
				AlfaGui.ShowError(e.Message);
			}		
			finally
			{
				if (xml_writer != null)
					xml_writer.Close();
			}
		}

		// if aPrefix is not free in the collection
		// function returns an unique name tha begins with aPrefix_#,
		// where # is the first unused number
		protected string GetUniqueName(AlfaCore.AlfaClassArray classes, string aPrefix)
		{													   
			// Names match exactly. With classes A and A_1 and prefix A: A is taken, A_1 is taken,
			// so A_2 is returned.
			Hashtable hash = new Hashtable();
			for (int index=0; index < classes.Count; index++)
			{
				hash[classes[index].Name] = classes[index];
			}
			object obj = hash[aPrefix];
			if (obj == null)
				return aPrefix;
			int cnt =1;
			while (true)
			{
				string newName = aPrefix + "_" + cnt.ToString(CultureInfo.InvariantCulture);
				obj = hash[newName];
				if (obj == null)
					return newName;
				cnt++;
			}			
		}
	
		// if aPrefix is not free in the collection
		// function returns an unique name tha begins with aPrefix_#,
		// where # is the first unused number
		protected string GetUniqueName(AlfaCore.AlfaEnumArray enums, string aPrefix)
		{													   
			// Same search over enum names; with an empty array the prefix itself is always
			// returned.
			Hashtable hash = new Hashtable();
			for (int index=0; index < enums.Count; index++)
			{
				hash[enums[index].Name] = enums[index];
			}

			object obj = hash[aPrefix];
			if (obj == null)
				return aPrefix;
			int cnt =1;
			while (true)
			{
				string newName = aPrefix + "_" + cnt.ToString(CultureInfo.InvariantCulture);
				obj = hash[newName];
				if (obj == null)
					return newName;
				cnt++;
			}			
		}


		/// <summary>
		/// The temporary class only carries the template name and a free id into the dialog; on OK
		/// the real class is created as a child of aParentClassName under the name set in the
		/// dialog, and the dialog's TechName is copied onto it. Cancel returns null and creates
		/// nothing.
		/// </summary>
		private AlfaCore.AlfaClass CreateNewClass(string aParentClassName, string aNameTemplate)
		{
			AlfaCore.AlfaClass newClass = new AlfaCore.AlfaClass(aNameTemplate, (short) MMManager.GetFreeClassId()); 
			ClassCreateDialog dlg = new ClassCreateDialog(this.MMManager, newClass, designManager);
			if (dlg.ShowDialog() != DialogResult.OK)
				return null; 
			AlfaCore.AlfaClass srcClass = MMManager.CreateChildClass(aParentClassName, newClass.Name);
			srcClass.TechName = newClass.TechName;		
			
			if (IsDesignLightMode == true)
			{
				srcClass.Accessibility = AlfaAccessibility.Public;
				srcClass.Visibility = Visibility.Visible;
			}
			return srcClass;
		}

		/// <summary>
		/// The enum is registered with MMManager before the design-light flags are set on it.
		/// </summary>
		private AlfaCore.AlfaEnum CreateNewEnum(string aNameTemplate)
		{
			AlfaCore.AlfaEnum newEnum = new AlfaCore.AlfaEnum(GetUniqueName(ms.EnumManager.Enums, aNameTemplate));
			newEnum.Changed = true;
			MMManager.AddEnum(newEnum);

			if (IsDesignLightMode == true)
			{
				newEnum.Accessibility = AlfaAccessibility.Public;
				newEnum.Visibility = Visibility.Visible;
			}

			return newEnum;
		}

		/// <summary>
		/// Helper for CmNewEditor: creates an edit view for the class, marks it changed and not
		/// cached, and makes it public and visible in design-light mode.
		/// </summary>
		private QuanoLix.AlfaViewDef CreateNewEditView(string aClassName)
		{
			AlfaViewDef newView = pmtm.CreateEditView(aClassName,"");
			newView.CachedDef = false;
			newView.Changed = true;
			if ( this.IsDesignLightMode == true)
			{
				newView.Accessibility = AlfaAccessibility.Public;
				newView.Visibility = Visibility.Visible;
			}
			return newView;
		}

		private QuanoLix.AlfaObjectViewDef CreateNewObjectView(string aClassName)
		{
			QuanoLix.AlfaObjectViewDef newView = pmtm.CreateObjectView(aClassName,"");
			newView.CachedDef = false;
			newView.Changed = true;
			if ( this.IsDesignLightMode == true)
			{
				newView.Accessibility = AlfaAccessibility.Public;
				newView.Visibility = Visibility.Visible;
			}
			return newView;
		}

		/// <summary>
		/// The copy is parented on the source's first parent, or on ALFA_QUESTIONARY when it has
		/// none, and a cancelled dialog returns null.
		/// </summary>
		private AlfaCore.AlfaClass CreateClassCopy(AlfaCore.AlfaClass srcClass)
		{
			string baseClassName = "ALFA_QUESTIONARY";
			if (srcClass.Parents.Count > 0)
				baseClassName = srcClass.Parents[0].Name;

			AlfaCore.AlfaClass newClass = CreateNewClass(baseClassName, srcClass.Name);
			if (newClass == null)
				return null;

			// Set copies everything from the source, including its identity, so the new class's
			// Id, Guid, Name and TechName are saved first and restored afterwards.
			int id = newClass.Id;
			string guid = newClass.Guid;
			string name = newClass.Name;
			string tech = newClass.TechName;

			newClass.Set(srcClass);
			newClass.Id = id;
			newClass.Guid = guid;
			newClass.Name = name;
			newClass.TechName = tech;

			// initialize parent names
			if (newClass.ParentNames != "")
			{
				// Parents are resolved again by name from ParentNames, split on commas and spaces;
				// names with no matching class are skipped.
				QuanoLix.AlfaStrArray parentNames = new QuanoLix.AlfaStrArray(newClass.ParentNames, new char[]{',', ' '});
				for (int index=0;index < parentNames.Count;index++)
				{
					AlfaCore.AlfaClass item = ms.FindClassByName(parentNames[index]);	
					if (item == null)
						continue; 
					newClass.AddParent(item);
				}
			}
			// save class in DB
			MMManager.UpdateClass(newClass);
			return newClass;
		}

		// source survey to be copied should not have any references to
		//  objects outside
		private Survey CreateSurveyCopy(Survey srcSurvey)
		{
			// A source without a base class yields null.
			if (srcSurvey.BaseClass == null)
				return null;

			AlfaCore.AlfaClass baseClass = null;;
			// With exactly one class the base class is copied first, so its dialog appears before
			// any other work; with more classes, every class, the base included, is copied in the
			// loop further down.
			if (srcSurvey.Classes.Count == 1)
			{
				// create a copy of the base class			
				baseClass = CreateClassCopy(srcSurvey.BaseClass);
				if (baseClass == null)
					return null;
			}
			// make copy of the the original Meta Model
			// and rename all names in the new Meta Model
			RemoteMetaModelUpdate newMeta = new RemoteMetaModelUpdate();
			AlfaNameObjectCollection oldContainers = srcSurvey.GetAllContainers();
			AlfaNameObjectCollection newMetaContainers = newMeta.GetAllContainers();
            // Only container names that the new meta model also has are filled; lists whose key it
            // lacks are skipped.
            for (int nameIndex = 0; nameIndex < oldContainers.Count; nameIndex++)
            {
                // get lists of objects with the same name in both models
                IList nl = (IList)oldContainers[nameIndex];
                string nm = oldContainers.GetKey(nameIndex);
                IList ol = (IList)newMetaContainers[nm];
                // add the objects from the copied survey 
                // to the new Meta Model
                if (ol != null)
                {
                    for (int index = 0; index < nl.Count; index++)
                    {
                        object obj = nl[index];
                        ol.Add(obj);
                    }
                }
            }
			// The string round trip gives newMeta fresh instances, which the renames below then
			// change without touching the source objects.
			string xmlStr = newMeta.GetXml();
			// read every object from the new container once again, in order to 
			// avoid object by reference copying, and in the same time save 
			// all connections between the objects
			newMeta = new RemoteMetaModelUpdate();
			newMeta.ReadFromXml(xmlStr);

			Survey survey = new Survey();
			for (int index=0; index < srcSurvey.Classes.Count; index++)
			{
				AlfaCore.AlfaClass item = srcSurvey.Classes[index];
				AlfaCore.AlfaClass copyClass = null;
				// The base class copied in advance is reused here, so its dialog is not shown
				// twice.
				if (item == srcSurvey.BaseClass && baseClass != null)
					copyClass = baseClass;
				else
				{
					copyClass = CreateClassCopy(item);
				}
				if (copyClass == null)
					return null;
				if (item == srcSurvey.BaseClass)
					survey.BaseClass = copyClass;
				// References to the old class name inside the round-tripped objects are changed to
				// the copy's name.
				newMeta.RenameClass(ms, item.Name, copyClass.Name);
				copyClass.TechInfo.SystemTag = survey.TechName; 
				survey.Classes.Add(copyClass);
			}

			for (int index=0; index < srcSurvey.Enums.Count; index++)
			{
				AlfaCore.AlfaEnum item = srcSurvey.Enums[index];				
				// CreateNewEnum gives the copy a unique name based on the source name; Set then
				// copies the source, and the saved Name and Guid are written back.
				AlfaCore.AlfaEnum copyEnum = CreateNewEnum(item.Name); 
				string name = copyEnum.Name;
				string guid = copyEnum.Guid;
				copyEnum.Set(item);
				copyEnum.Name = name;
				copyEnum.Guid = guid;

				copyEnum.TechInfo.SystemTag = survey.TechName;
				survey.Enums.Add(copyEnum);
				newMeta.RenameEnum(item.Name, copyEnum.Name);
			}
			// Lists the round-tripped objects; the loop below gives each a unique name and
			// registers it with the model source and with the new survey.
			AlfaNameObjectCollection newOldContainers = newMeta.GetAllContainers();

			// rename new objects (write all connections first)
			newMetaContainers = newMeta.GetAllContainers(ms);
			AlfaNameObjectCollection newCopyContainers = survey.GetAllContainers();

            // A key is processed only when both the model-source containers and the new survey's
            // containers have it; objects that are not IDefAttributes are skipped.
            for (int nameIndex = 0; nameIndex < newOldContainers.Count; nameIndex++)
            {
                // get lists of objects with the same name in both models
                IList nl = (IList)newOldContainers[nameIndex];
                string nm = newOldContainers.GetKey(nameIndex);
                IList ml = (IList)newMetaContainers[nm];
                IList sl = (IList)newCopyContainers[nm];
                // add the objects from the copied survey 
                // to the new Meta Model
                if (ml != null && sl != null)
                {
                    for (int index = 0; index < nl.Count; index++)
                    {
                        object obj = nl[index];
                        if (obj is IDefAttributes)
                        {
                            IDefAttributes def = (IDefAttributes)obj;
                            string name = def.Name;
                            // RenameObject runs after def.Name is changed so that references in
                            // the other round-tripped objects follow the new name.
                            string uName = GetUniqueName(ms, def, name);
                            def.Name = uName;
                            newMeta.RenameObject(def, nm, name, uName);
                            def.Changed = true;
                            if (def is IIxviDexInfo)
                                (def as IIxviDexInfo).TechInfo.SystemTag = survey.TechName;
                            ml.Add(def);
                            sl.Add(def);
                        }
                    }
                }
            }
            return survey;
		}

		/// <summary>
		/// The name source is chosen by runtime type, and AlfaObjectDef is checked first, so its
		/// subclasses use the view manager. Types matching none of the four branches get the fixed
		/// name NewObject.
		/// </summary>
		private string GetUniqueName(AlfaModelSource targetMS, IDefAttributes aDef, string anOldName)
		{
			string newName = "NewObject";
			if (aDef is AlfaObjectDef)
			{
				newName = ms.ViewManager.GetUniqueName((QuanoLix.AlfaObjectDef)aDef, anOldName);
			}
			else if (aDef is AlfaReport)
			{
				newName = targetMS.ReportManager.GetUniqueReportName(anOldName);
			}
			else if (aDef is AlfaReportFolder)
			{
				newName = targetMS.ReportManager.GetUniqueFolderName(anOldName);
			}
			else if (aDef is AlfaWorkflowTemplate)
			{
				newName = targetMS.WorkflowManager.DesignTimeTemplates.GetWorkflowTemplateUniqueName(anOldName);
			}
			return newName;
		}

		// function fills Survey object from the Tree node that represents
		// a survey. Objects of known types directly under the node are saved to the new Survey,
		// all other objects are ignored. There is no any recursive logic here.
		private Survey CreateSurveyFromSurveyNode(TreeNode aNode)
		{
			// Collects the same instances, not copies; BaseClass and TechName are taken from the
			// source survey. Among the views, only InstanceEditor views are collected. For each
			// child the first matching type check wins. A node whose tag is not a Survey yields an
			// empty Survey without a base class, which CreateSurveyCopy turns into null.
			Survey newObj = new Survey();
			if (aNode.Tag != null &&
				aNode.Tag is AlfaCore.Survey)
			{
				AlfaCore.Survey srcSurvey = (AlfaCore.Survey)aNode.Tag;
				newObj.BaseClass = srcSurvey.BaseClass;
				newObj.TechName = srcSurvey.TechName;

				for (int index=0; index < aNode.Nodes.Count; index++)
				{
					TreeNode item = aNode.Nodes[index];
					if      (item.Tag != null && item.Tag is AlfaCore.AlfaClass)
						newObj.Classes.Add((AlfaCore.AlfaClass)item.Tag);
					else if (item.Tag != null && item.Tag is AlfaCore.AlfaEnum)
						newObj.Enums.Add((AlfaCore.AlfaEnum)item.Tag);
					else if (item.Tag != null && item.Tag is QuanoLix.AlfaViewDef && 
						((QuanoLix.AlfaViewDef) item.Tag).Type == QuanoLix.AlfaViewDef.Types.InstanceEditor)
						newObj.EditViews.Add((QuanoLix.AlfaViewDef) item.Tag);
					else if (item.Tag != null && item.Tag is QuanoLix.AlfaWizardDef)
						newObj.Wizards.Add((QuanoLix.AlfaWizardDef) item.Tag);
					else if (item.Tag != null && item.Tag is QuanoLix.AlfaClassSettings)
						newObj.ClassSettingsArray.Add((QuanoLix.AlfaClassSettings) item.Tag);
					else if (item.Tag != null && item.Tag is AlfaCore.AlfaWorkflowTemplate)
						newObj.WorkflowTemplates.Add((AlfaCore.AlfaWorkflowTemplate) item.Tag);
					else if (item.Tag != null && item.Tag is AlfaCore.AlfaReport)
						newObj.Reports.Add((AlfaCore.AlfaReport) item.Tag);
					else if (item.Tag != null && item.Tag is QuanoLix.AlfaObjectViewDef)
						newObj.ObjectViews.Add((QuanoLix.AlfaObjectViewDef) item.Tag);
					else if (item.Tag != null && item.Tag is AlfaCore.AlfaPublicationDef)
						newObj.Publications.Add((AlfaCore.AlfaPublicationDef) item.Tag);

				}
			}
			return newObj;
		}
		// end of methods manipulating objects
	}
}
