using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml;
using QuanoLix;
using QuanoLix.Exceptions;
using QuanoLix.Utilities;
using AlfaCore;
using static AlfaCore.Design.ExpandModule;
using PrideRen;
using static PrideRen.ClassPropertySelector;
using PrideRen.Expand;
using Newtonsoft.Json.Linq;

namespace ZendeLin.Expand {
    /// <summary>
    /// Each tree node keeps its model object in Tag, and nearly every method picks its behaviour by
    /// testing that Tag's type. The explorer root, the Reports node and the Publications folder
    /// carry strings instead, so none of the model type tests match them.
    /// </summary>
    public class ReportDesigner : ExpandDesigner {
        public ReportDesigner(AlfaModelSource ms, Designers aDesignerType) : base(ms, aDesignerType) { }

        /// <summary>
        /// The Reports node that RescanTree creates under the explorer root; it stays null until
        /// the first rescan. Methods compare nodes with it by reference to recognise the top of the
        /// report tree, because its Tag is the string "Reports" and not a model object.
        /// </summary>
        AlfaExplNode repRoot;

        /// <summary>
        /// Every tree build, add, remove and save goes through this manager. RescanTree calls
        /// ReadFromDatabaseForRuntime on it before building, so the tree shows stored content.
        /// </summary>
        IReportDesignManager reportMan;

        /// <summary>
        /// String Tag that marks the Publications folder under a report. IsNodePublicationFolder
        /// compares Tags with it by value, so no model object can be taken for the folder.
        /// </summary>
        readonly string publicationFolderNodeTag = "PUBLICATION_FOLDER_NODE";

        /// <summary>
        /// Gate for the publication parts of the tree and menu. When false,
        /// BuildPublicationSubNodes returns at once and the report menu leaves out Add Publication.
        /// Being readonly and set here, it is true for every instance.
        /// </summary>
        readonly bool __IS_PUBLICATION_ENABLED = true;
    
        /// <summary>
        /// Refreshed on each RescanTree and passed to the report's property grid descriptor; before
        /// the first rescan it is an empty array.
        /// </summary>
        AlfaDbRestrictedUserArray _dbUsers = new();

        /// <summary>
        /// Tells whether a node belongs to the report tree: the Reports node, a folder or report
        /// node, or any node below a report. The last test walks up the parents, so view,
        /// presentation, button and analysis nodes under a report also count. A null node gives
        /// false.
        /// </summary>
        public bool IsManagerObject(AlfaExplNode aNode)
        {
            if (aNode == null)
                return false;
            if (aNode == repRoot)
                return true;
            if (aNode.Tag is AlfaReportFolder)
                return true;
            if (aNode.Tag is AlfaReport)
                return true;
            if (GetReportFromNode(aNode) != null)
                return true;
            return false;
        }

        /// <summary>
        /// Turns the event into an action for a button with no operation, run in CustomizeReport
        /// test mode. The action's instance and view name are set only when the SEMANTICCLASS class
        /// exists; the new temporary instance is also kept in tmpInstance, and the view name is the
        /// report's name.
        /// </summary>
        void StartDesignTimeReport(PresentationEvent e, string aBtnName, AlfaReport aReport)
        {
            e.Type = PresentationEventType.Action;
            e.SubType = ButtonOperation.None;
            AlfaButton b = new AlfaButton();
            b.Name = aBtnName;
            b.Operation = ButtonOperation.None;
            e.ActionInfo = new AlfaActionInfo(b);
            e.TestMode = AlfaViewTestMode.CustomizeReport;
            // The class lookup can fail. In that case the action info keeps no instance and no
            // view name.
            AlfaClass cl = ms.FindClassByName("SEMANTICCLASS");
            if (cl != null)
            {
                tmpInstance = ms.CreateTmpInstance(cl);
                e.ActionInfo.Instance = tmpInstance;
                e.ActionInfo.View = aReport.Name;
            }
        }

        /// <summary>
        /// Starts a design-time run of the report on the selected node, under the button name
        /// CmTestAssistantReport.
        /// </summary>
        public void CmTestAssistantReport(PresentationEvent ev)
        {
            AlfaReport n = SelectedNode.Tag as AlfaReport;
            StartDesignTimeReport(ev, "CmTestAssistantReport", n);
        }

        /// <summary>
        /// Opens the assistant editor tied to the selected report's template. The checks run in
        /// this order: template name set, template found with a DesignClass, view name derivable,
        /// edit view definition present, report already has a view. The first check that fails
        /// throws an AlfaSolutionException with a translated message.
        /// </summary>
        public void CmStartReportAssistant(PresentationEvent ev)
        {
            AlfaReport n = SelectedNode.Tag as AlfaReport;
            // Trimming makes a template name made only of spaces count as undefined.
            string templateName = n.Template.Trim();
            if (templateName == string.Empty)
                throw new AlfaSolutionException(Tr.Translate("Report template is not defined"));

            AlfaReportTemplate template = ms.ReportManager.Templates.FindByName(templateName);
            if (template == null || string.IsNullOrEmpty(template.DesignClass))
                throw new AlfaSolutionException(Tr.Translate("Report template has not been found"));

            // Example: DesignClass "Lib.Reports.Pivot" splits into three parts; skipping the first
            // leaves "Reports" and "Pivot", and the last of those is "Pivot". A DesignClass with
            // no dot leaves nothing after Skip(1), so viewName is null and the next check throws.
            string viewName = template.DesignClass.Split('.').Skip(1).LastOrDefault();
            if (viewName == null)
                throw new AlfaSolutionException(Tr.Translate("Report template has not been found"));
            
            // The suffix goes into both the local name and the event's view, so "Pivot" becomes
            // "PivotWeb" for the lookup below and for the editor the event opens.
            viewName = ev.ActionInfo.View = viewName + "Web";
            AlfaViewDef viewDef = ModelSource.ViewManager.GetEditViewDef(viewName);
            if (viewDef == null)
                throw new AlfaSolutionException(string.Format(Tr.Translate("Report assistant editor {0} has not been found."), viewName));
            // This check comes after the edit view lookup, so a missing editor is reported before
            // a missing report view.
            if (n.ViewDef == null || n.View == "")
                throw new AlfaSolutionException(Tr.Translate("You must first create a view for the report."));

            // The temporary instance is made only when the view's class exists; the report is then
            // put into Globals under "Report" so the editor can reach it. If the class is not
            // found, the event keeps the view name but gets no instance.
            AlfaClass cl = ms.FindClassByName(viewDef.ClassName);
            if (cl != null)
            {
                ev.ActionInfo.Instance = ms.CreateTmpInstance(cl);
                Globals["Report"] = n;
            }
        }

        /// <summary>
        /// Reloads the database users and the report content, then builds the whole tree anew: a
        /// new explorer root, a new Reports node in repRoot, and every visible folder and report
        /// below it. aSelObj is the model object whose node ends up selected. Any exception is only
        /// written to the debug log, so the user sees whatever part of the tree was built before
        /// the failure.
        /// </summary>
        public override void RescanTree(object aSelObj)
        {
            try
            {
                // Users are read first, so report descriptors built after the rescan see the
                // current list.
                _dbUsers = AlfaDbExtManager.ReadDbUsersFromDatabase(ms);
                reportMan.ReadFromDatabaseForRuntime();
                // The old root's children are cleared and the root itself is then replaced, so the
                // tree is always built again rather than merged with the old one.
                Explorer.rootNode.ClearNodes();
                Explorer.rootNode = new AlfaExplNode(Tr.Translate("Report Designer"));
                // The root's Tag is a plain string, so none of the model type tests in this class
                // match it.
                Explorer.rootNode.Tag = "Report Designer";
                Explorer.rootNode.Picture = "folder_open.gif";
                Explorer.rootNode.Icon = "dlt dlt-icon-folder-open";
                Explorer.rootNode.IsExpanded = true;
                Explorer.rootNode.HasMenu = false;
                // The Reports node is the only child built under the root. Its string Tag is what
                // MergeFromFile passes on to PrepareTreeUpdate.
                repRoot = (AlfaExplNode) Explorer.rootNode.CreateNode(Tr.Translate("Reports"));
                repRoot.HasMenu = true;
                repRoot.Tag = "Reports";
                repRoot.Picture = "Group.gif";
                repRoot.Icon = "dlt dlt-icon-folder";
                repRoot.IsExpanded = true;
                // Runs last because it clears and fills repRoot, which must exist by then.
                CreateReportNodes(aSelObj);
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.Exception, ex.Message, ex);
            }
        }

        /// <summary>
        /// Recognises the Publications folder under a report by its string Tag; a null node, or a
        /// node whose Tag is not a string, gives false.
        /// </summary>
        public bool IsNodePublicationFolder(AlfaExplNode aNode)
        {
            if (aNode == null) return false;
            return aNode.Tag is string && (((string)aNode.Tag) == publicationFolderNodeTag);
        }

        /// <summary>
        /// Shortcut overload that also selects the new node.
        /// </summary>
        AlfaExplNode CreateTreeNode(AlfaExplNode aParentNode, object aNodeTag)
        {
            return CreateTreeNode(aParentNode, aNodeTag, true);
        }
        /// <summary>
        /// Adds a child whose text is the tag's ToString and whose Tag is the object itself. Only a
        /// publication definition gets a picture, chosen from its state; any other tag gets an
        /// empty picture key. The node is selected through SelectNode when bSetSelected is true.
        /// </summary>
        AlfaExplNode CreateTreeNode(AlfaExplNode aParentNode, object aNodeTag, bool bSetSelected)
        {
            string imgKey = string.Empty;
            if (aNodeTag is AlfaPublicationDef)
            {
                AlfaPublicationDef pd = (AlfaPublicationDef)aNodeTag;
                imgKey = GetPublicationStateNodeImageKey(pd.State);
            }
            AlfaExplNode node = (AlfaExplNode)aParentNode.CreateNode(aNodeTag.ToString());
            node.HasMenu = true;
            node.Tag = aNodeTag;
            node.Picture = imgKey;
            if (bSetSelected) this.SelectNode(node);
            return node;
        }

        /// <summary>
        /// Builds a picture key from report state and accessibility. Example: Active with Protected
        /// gives "ReportActive_protected", and Plan with the default Public gives
        /// "ReportPlan_public". A state outside the three cases gives an empty key, whatever the
        /// accessibility.
        /// </summary>
        string GetReportStateNodeImageKey(AlfaReport.States aState, AlfaAccessibility accessibility = AlfaAccessibility.Public)
        {
            // Public is the starting suffix, so any accessibility other than Protected or Private
            // also ends in "_public".
            string imageSuffix = "_public";
            if (accessibility == AlfaAccessibility.Protected)
                imageSuffix = "_protected";
            if (accessibility == AlfaAccessibility.Private)
                imageSuffix = "_private";

            string nodeImageKey = string.Empty;
            switch (aState)
            {
                case AlfaReport.States.Active:
                    nodeImageKey = "ReportActive" + imageSuffix;
                    break;
                case AlfaReport.States.Plan:
                    nodeImageKey = "ReportPlan" + imageSuffix;
                    break;
                case AlfaReport.States.Retired:
                    nodeImageKey = "ReportRetired" + imageSuffix;
                    break;
            }
            return nodeImageKey;
        }

        /// <summary>
        /// Maps folder accessibility to a folder picture; a value outside the three checked gives
        /// an empty key. Unlike report keys, these keys include a file extension.
        /// </summary>
        string GetReportFolderNodeImageKey(AlfaAccessibility accessibility = AlfaAccessibility.Public)
        {
            string nodeImageKey = string.Empty;
            if (accessibility == AlfaAccessibility.Protected)
                nodeImageKey = "ReportFolder_protected.gif";
            else if (accessibility == AlfaAccessibility.Private)
                nodeImageKey = "ReportFolder_private.gif";
            else if (accessibility == AlfaAccessibility.Public)
                nodeImageKey = "ReportFolder.gif";
            return nodeImageKey;
        }

        /// <summary>
        /// Maps a publication's state, typed as a report state, to one of three picture keys; any
        /// other value gives an empty key. Accessibility plays no part here.
        /// </summary>
        string GetPublicationStateNodeImageKey(AlfaReport.States aState)
        {
            string nodeImageKey = string.Empty;
            switch (aState)
            {
                case AlfaReport.States.Active:
                    {
                        nodeImageKey = "PublicationDefActive";
                        break;
                    }
                case AlfaReport.States.Plan:
                    {
                        nodeImageKey = "PublicationDefPlan";
                        break;
                    }
                case AlfaReport.States.Retired:
                    {
                        nodeImageKey = "PublicationDefRetired";
                        break;
                    }
            }
            return nodeImageKey;
        }

        /// <summary>
        /// Fills repRoot with the top of the hierarchy: root folders first, each with its whole
        /// subtree, then root reports. Only items whose Visibility is Visible get nodes, and a
        /// hidden folder hides everything under it because building goes down from its node.
        /// aSelObj is passed down so that the node holding it becomes selected.
        /// </summary>
        void CreateReportNodes(object aSelObj)
        {
            // Clearing first lets callers such as CmNewReport and the delete-all commands call
            // this again to build the root level anew after a change.
            repRoot.ClearNodes();
            // The manager's hierarchy is rescanned before the root lists are read, so
            // GetRootFolders and GetRootReports work on the rescanned hierarchy.
            reportMan.RescanHierarchyByParentNames();
            AlfaReportFolderArray reportFolders = new AlfaReportFolderArray();
            reportMan.GetRootFolders(reportFolders);
            AlfaReportArray reports = new AlfaReportArray();
            reportMan.GetRootReports(reports);
            // Both lists are sorted before any node is made, so the tree order follows the sort
            // and not the stored order.
            reportFolders.SortRecursive();
            reports.Sort();
            for (int i = 0; i < reportFolders.Count; i++)
            {
                if (reportFolders[i].Visibility == Visibility.Visible)
                {
                    CreateReportFolderNode(repRoot, reportFolders[i], aSelObj);
                }
            }
            for (int i = 0; i < reports.Count; i++)
            {
                if (reports[i].Visibility == Visibility.Visible)
                {
                    CreateReportNode(repRoot, reports[i], aSelObj);
                }
            }
        }

        /// <summary>
        /// Creates a folder node with default folder icons, selects it when it holds aSelObj, and
        /// then builds its children; BuildReportFolderNode then sets the picture from the folder's
        /// accessibility.
        /// </summary>
        AlfaExplNode CreateReportFolderNode(AlfaExplNode aParent, AlfaReportFolder aFolder, object aSelObj)
        {
            AlfaExplNode node = aParent.CreateNode(aFolder.Name) as AlfaExplNode;
            node.HasMenu = true;
            node.Tag = aFolder;
            node.Picture = "Group.gif";
            node.Icon = "dlt dlt-icon-folder";
            if (aFolder == aSelObj)
                SelectedNode = node;
            // Children are built after this node's selection is set, and SelectedNode keeps the
            // last assignment, so a match deeper down takes over the selection.
            BuildReportFolderNode(node, aSelObj);
            return node;
        }

        /// <summary>
        /// Rebuilds a folder node's children from the model. It clears them, sets the folder
        /// picture, and adds visible subfolders (with their own subtrees) before visible reports.
        /// Commands call it after adding to a folder and pass the new object as aSelObj so that its
        /// new node is selected.
        /// </summary>
        void BuildReportFolderNode(AlfaExplNode aNode, object aSelObj)
        {
            aNode.ClearNodes();
            AlfaReportFolder folder = (AlfaReportFolder)aNode.Tag;
            SetReportFolderImage(aNode);
            for (int i = 0; i < folder.Folders.Count; i++)
            {
                if (folder.Folders[i].Visibility == Visibility.Visible)
                {
                    CreateReportFolderNode(aNode, folder.Folders[i], aSelObj);
                }
            }
            for (int i = 0; i < folder.Reports.Count; i++)
            {
                if (folder.Reports[i].Visibility == Visibility.Visible)
                {
                    CreateReportNode(aNode, folder.Reports[i], aSelObj);
                }
            }
        }

        /// <summary>
        /// Adds a report node named after the report, selects it when it is aSelObj, and fills its
        /// subtree.
        /// </summary>
        internal AlfaExplNode CreateReportNode(AlfaExplNode aParent, AlfaReport aReport, object aSelObj)
        {
            AlfaExplNode node = aParent.CreateNode(aReport.Name) as AlfaExplNode;
            node.HasMenu = true;
            node.Tag = aReport;
            if (aReport == aSelObj)
                SelectedNode = node;
            BuildReportNode(node, aSelObj);
            return node;
        }

        /// <summary>
        /// Rebuilds a report's subtree in a fixed order: the main view if there is one, the
        /// secondary views, the Publications folder, then the semantic analysis node. The report
        /// picture comes from state and accessibility. If the helper finds the node for aSelObj
        /// inside the analysis subtree, that node takes the selection over any node chosen earlier.
        /// </summary>
        public void BuildReportNode(AlfaExplNode aNode, object aSelObj)
        {
            // Because all children are cleared first, BuildPublicationSubNodes below never finds
            // an old Publications folder and always creates a new one when publications exist.
            aNode.ClearNodes();
            AlfaReport report = (AlfaReport)aNode.Tag;
            if (report.ViewDef != null)
                CreateReportViewNode(aNode, report.ViewDef, aSelObj);

            for (int i = 0; i < report.SecondaryViews.Count; i++)
                CreateSecondaryViewNode(aNode, report.SecondaryViews[i], aSelObj);
            // false keeps the new Publications folder collapsed; OnNodeChanged passes true to
            // expand it.
            BuildPublicationSubNodes(aNode, false);
            SetReportImage(aNode);

            AlfaExplNode selectedNode = null;
            // The helper gets the report's usage info and returns through selectedNode the node it
            // chose, if any.
            SemanticAnalyzerExplNodesHelper.CreateSemanticAnalyzerNode(aNode, report.ClassPropertiesUsageInfo, aSelObj, ms, ref selectedNode, false);
 
            if (selectedNode != null)
                SelectedNode = selectedNode;
        }

        /// <summary>
        /// Refreshes the analysis subtree under a report node. It creates the analysis node when
        /// there is none and otherwise rebuilds the children of the existing node in place. When
        /// the node is missing, the parent's Tag is cast to AlfaReport to read its usage info.
        /// PrepareTreeUpdate then refreshes the report node's region.
        /// </summary>
        void ReCreateSemanticAnalyzerNode(AlfaExplNode aParentNode, object aSelObj)
        {
            // Only the first child whose Tag is usage info counts; a report node with no children
            // is treated as having no analysis node.
            var semAnalyzerInfoNode = aParentNode.HasSubNodes ? aParentNode.Nodes.Cast<AlfaExplNode>().FirstOrDefault(n => n.Tag is AlfaReportClassPropertiesUsageInfo) : null;
            AlfaExplNode semanticAnalyzerNode = null;
            if (semAnalyzerInfoNode == null)
                SemanticAnalyzerExplNodesHelper.CreateSemanticAnalyzerNode(aParentNode, ((AlfaReport)aParentNode.Tag).ClassPropertiesUsageInfo, aSelObj, ms, ref semanticAnalyzerNode, false);
            else
                SemanticAnalyzerExplNodesHelper.BuildSemanticAnalyzerSubnodes(semAnalyzerInfoNode, aSelObj, ms, ref semanticAnalyzerNode, false);
 
            if (semanticAnalyzerNode != null)
                SelectedNode = semanticAnalyzerNode;

            PrepareTreeUpdate(aParentNode, aSelObj);
        }

        /// <summary>
        /// Finds the analysis node that owns the current selection and rebuilds its children,
        /// keeping the selection on the same tag if the helper finds it again. The switch maps each
        /// level back to the analysis node: the node itself, the child of a selected report, the
        /// parent of a class entry, or the grandparent of a property entry. Any other selection
        /// leaves the tree as it is.
        /// </summary>
        void RebuildSemanticAnalyzerSubnodes()
        {
            AlfaExplNode semanticAnalyzerNode;
            // The tag is captured before the rebuild, since the rebuild replaces child nodes and
            // the old SelectedNode object may then be gone from the tree.
            object selectedNodeTag = SelectedNode.Tag;

            switch (selectedNodeTag)
            {
                case AlfaReportClassPropertiesUsageInfo _:
                    semanticAnalyzerNode = SelectedNode;
                    break;
                case AlfaReport _:
                    // For a report, this is the first child whose Tag is usage info; a report
                    // without such a child gives null, and the method returns.
                    semanticAnalyzerNode = SelectedNode.Nodes.Cast<AlfaExplNode>().FirstOrDefault(n => n.Tag is AlfaReportClassPropertiesUsageInfo);
                    break;
                case AlfaReportClassPropertiesUsageInfo.ReportClassUsageInfo _:
                    semanticAnalyzerNode = (AlfaExplNode) SelectedNode.Parent;
                    break;
                case AlfaReportClassPropertiesUsageInfo.ReportPropertyUsageInfo _:
                    semanticAnalyzerNode = (AlfaExplNode) SelectedNode.Parent.Parent;
                    break;
                default:
                    semanticAnalyzerNode = null;
                    break;
            }

            if (semanticAnalyzerNode == null)
                return;

            AlfaExplNode newSelectedNode = null;
            SemanticAnalyzerExplNodesHelper.BuildSemanticAnalyzerSubnodes(semanticAnalyzerNode, selectedNodeTag, ms,
                                                                          ref newSelectedNode, false);
            if (newSelectedNode != null)
                SelectedNode = newSelectedNode;
            // Runs whether or not the helper chose a node, so when nothing new was chosen the
            // previous selection is expanded.
            SelectedNode.IsExpanded = true;
            PrepareTreeUpdate(semanticAnalyzerNode, selectedNodeTag);
        }

        /// <summary>
        /// Brings the Publications folder under a report node in line with the report's
        /// PublicationDefs list of names. With no names, an existing folder is emptied but kept.
        /// Otherwise the folder is created or emptied, and one node is added for each name that
        /// resolves to a publication definition. Names without a matching definition are skipped
        /// quietly, so the folder can show fewer entries than the list holds.
        /// </summary>
        void BuildPublicationSubNodes(AlfaExplNode aReportNode, bool bOnPublicationAttatching)
        {
            if (!__IS_PUBLICATION_ENABLED)
                return;
            AlfaExplNode publicationFolderNode = null;
            AlfaReport report = (AlfaReport)aReportNode.Tag;
            // The first child recognised as the publication folder is reused; the loop stops
            // there.
            if (aReportNode.HasSubNodes)
            {
                for (int i = 0; i < aReportNode.Nodes.Count; i++)
                {
                    var node = ((AlfaExplNode)aReportNode.Nodes[i]);
                    if (IsNodePublicationFolder(node))
                    {
                        publicationFolderNode = node;
                        break;
                    }
                }
            }
            // An emptied folder node stays where it is among the report's children.
            if (report.PublicationDefs.Count == 0)
            {
                if (publicationFolderNode != null)
                    publicationFolderNode.ClearNodes();
                return;
            }

            if (publicationFolderNode == null)
            {
                publicationFolderNode = aReportNode.CreateNode(Tr.Translate("Publications")) as AlfaExplNode;
                publicationFolderNode.HasMenu = true;
                // IsNodePublicationFolder and the menu code recognise this folder by its string
                // tag.
                publicationFolderNode.Tag = publicationFolderNodeTag;
                publicationFolderNode.Picture = "Folder";
            }
            else
            {
                publicationFolderNode.ClearNodes();
            }
            for (int i = 0; i < report.PublicationDefs.Count; i++)
            {
                string pubName = report.PublicationDefs[i];
                AlfaPublicationDef pd = ms.PublicationManager.Publications.FindByName(pubName);
                if (pd == null)
                    continue;
                AlfaExplNode node = publicationFolderNode.CreateNode(pubName) as AlfaExplNode;
                node.HasMenu = true;
                node.Tag = pd;
                string imgKey = GetPublicationStateNodeImageKey(pd.State);
                node.Picture = imgKey;
                // Expansion happens inside the loop, so it takes place only when at least one name
                // resolves and the caller passed true, as OnNodeChanged does.
                if (bOnPublicationAttatching)
                {
                    publicationFolderNode.IsExpanded = true;
                    aReportNode.IsExpanded = true;
                }
            }
        }

        /// <summary>
        /// Adds the node for the report's main view, selects it when it holds aSelObj, and fills it
        /// with presentation object nodes.
        /// </summary>
        AlfaExplNode CreateReportViewNode(AlfaExplNode aParentNode, AlfaViewDef aViewDef, object aSelObj)
        {
            AlfaExplNode node = aParentNode.CreateNode(aViewDef.Name) as AlfaExplNode;
            node.HasMenu = true;
            node.Tag = aViewDef;
            if (node.Tag == aSelObj)
                SelectedNode = node;
            BuildReportViewNode(node, aSelObj);
            return node;
        }

        /// <summary>
        /// Adds a leaf node with a predefined picture for a secondary view; secondary views get no
        /// child nodes.
        /// </summary>
        void CreateSecondaryViewNode(AlfaExplNode aParentNode, SecondaryViewDef aDef, object aSelObj)
        {
            AlfaExplNode node = aParentNode.CreateNode(aDef.Name) as AlfaExplNode;
            node.Tag = aDef;
            node.HasMenu = true;
            node.Picture = "SecondaryView.png";
            node.PictureType = AlfaIconType.Predefined;
            if (aDef == aSelObj)
            {
                SelectedNode = node;
            }
        }

        /// <summary>
        /// Rebuilds a view node. It refreshes the text from the view name, replaces the children
        /// with one node per presentation object in list order, and sets the view picture. Commands
        /// pass a newly added presentation object as aSelObj so that its node becomes selected.
        /// </summary>
        void BuildReportViewNode(AlfaExplNode aNode, object aSelObj)
        {
            AlfaViewDef view = (AlfaViewDef)aNode.Tag;
            aNode.Text = view.Name;
            aNode.ClearNodes();
            for (int i = 0; i < view.PresentationObjects.Count; i++)
            {
                CreatePresentationObjectNode(aNode, view.PresentationObjects[i], aSelObj);
            }
            aNode.Picture = "View.png";
        }

        /// <summary>
        /// Sets the picture of a node whose Tag is a report folder from that folder's
        /// accessibility.
        /// </summary>
        void SetReportFolderImage(AlfaExplNode aNode)
        {
            if (aNode.Tag is AlfaReportFolder)
            {
                AlfaReportFolder folder = (AlfaReportFolder)aNode.Tag;
                aNode.Picture = GetReportFolderNodeImageKey(folder.Accessibility);
            }
            else if (aNode == repRoot)
            {
                AlfaReportFolder folder = (AlfaReportFolder)aNode.Tag;
                aNode.Picture = GetReportFolderNodeImageKey(folder.Accessibility);
            }
        }

        /// <summary>
        /// Refreshes the analysis subtree of a report node, or by recursion of every report below a
        /// folder node. A report node is refreshed through ReCreateSemanticAnalyzerNode, with the
        /// current SelectedNode passed as aSelObj. Nodes with other tags, and folders without
        /// children, are left as they are. CmSetStateToActive calls this after activation.
        /// </summary>
        void SetSemanticAnalysisNode(AlfaExplNode aNode)
        {
            var nodeTag = aNode.Tag;
            if (nodeTag is AlfaReport)
                ReCreateSemanticAnalyzerNode(aNode, SelectedNode);
            else if (nodeTag is AlfaReportFolder && aNode.HasSubNodes)
                foreach (AlfaExplNode subNode in aNode.Nodes)
                {
                    SetSemanticAnalysisNode(subNode);
                }
        }

        /// <summary>
        /// Sets a report node's picture from its state and accessibility, or recurses into every
        /// child of a folder node or of repRoot. The own picture of a folder node is not changed;
        /// only report pictures below it are refreshed. A node that is none of these kinds falls
        /// through with the defaults and gets "ReportPlan_public".
        /// </summary>
        void SetReportImage(AlfaExplNode aNode)
        {
            AlfaReport.States state = AlfaReport.States.Plan;
            AlfaAccessibility accessibility = AlfaAccessibility.Public;
            if (aNode.Tag is AlfaReport)
            {
                AlfaReport r = (AlfaReport)aNode.Tag;
                state = r.State;
                accessibility = r.Accessibility;
            }
            else if (aNode.Tag is AlfaReportFolder)
            {
                if (aNode.HasSubNodes)
                {
                    for (int i = 0; i < aNode.Nodes.Count; i++)
                    {
                        SetReportImage((AlfaExplNode)aNode.Nodes[i]);
                    }
                }
                return;
            }
            else if (aNode == repRoot)
            {
                if (repRoot.HasSubNodes)
                {
                    for (int i = 0; i < repRoot.Nodes.Count; i++)
                    {
                        SetReportImage((AlfaExplNode)repRoot.Nodes[i]);
                    }
                }
                return;
            }
            aNode.Picture = GetReportStateNodeImageKey(state, accessibility);
        }

        /// <summary>
        /// Depth-first search from aParentNode, itself included, for the first node whose Tag is
        /// aSelBase by reference. The node found becomes SelectedNode and is returned; null means
        /// no match, and the selection is left as it was.
        /// </summary>
        AlfaExplNode SelectReport(AlfaExplNode aParentNode, AlfaReportBase aSelBase)
        {
            AlfaExplNode choosenNode = null;
            if (aParentNode.Tag == aSelBase)
            {
                choosenNode = aParentNode;
            }
            else if (aParentNode.HasSubNodes)
            {
                for (int i = 0; i < aParentNode.Nodes.Count; i++)
                {
                    AlfaExplNode node = (AlfaExplNode)aParentNode.Nodes[i];
                    if (node.Tag == aSelBase)
                    {
                        choosenNode = node;
                    }
                    else
                    {
                        choosenNode = SelectReport(node, aSelBase);
                    }
                    if (choosenNode != null)
                        break;
                }
            }
            if (choosenNode != null)
                SelectedNode = choosenNode;
            return choosenNode;
        }

        /// <summary>
        /// Adds a presentation object node, selects it when it is aSelObj, and fills it with
        /// buttons and items.
        /// </summary>
        AlfaExplNode CreatePresentationObjectNode(AlfaExplNode aParentNode, AlfaPresentationDef aPresDef, object aSelObj)
        {
            AlfaExplNode node = aParentNode.CreateNode(aPresDef.Name) as AlfaExplNode;
            node.HasMenu = true;
            node.Tag = aPresDef;
            node.Picture = "Presentation.gif";
            if (aPresDef == aSelObj)
                SelectedNode = node;
            BuildPresentationObject(node, aSelObj);
            return node;
        }

        /// <summary>
        /// Rebuilds a presentation object's children: buttons first, and only in design mode, then
        /// one node per item. CreatePOButtonNode inserts button nodes ahead of item nodes, so
        /// buttons stay on top even when added later. Commands pass the new button or item as
        /// aSelObj so that its node is selected.
        /// </summary>
        void BuildPresentationObject(AlfaExplNode aNode, object aSelObj)
        {
            AlfaPresentationDef presentation = (AlfaPresentationDef)aNode.Tag;
            aNode.Text = presentation.Name;
            aNode.ClearNodes();

            if (IsDesignMode)
            {
                for (int i = 0; i < presentation.Buttons.Count; i++)
                {
                    // Each entry is cast to AlfaButton, so Buttons is expected to hold only
                    // buttons.
                    AlfaButton item = (AlfaButton)presentation.Buttons[i];
                    CreatePOButtonNode(aNode, item, aSelObj);
                }
            }

            for (int i = 0; i < presentation.Items.Count; i++)
            {
                AlfaPresentationItemDef item = presentation.Items[i];
                CreatePOItemNode(aNode, item, aSelObj);
            }
        }

        /// <summary>
        /// Adds a button node, moves it after the buttons already present and before the first item
        /// node, and then recurses into the button's menu items so that sub-menus nest as children.
        /// Example: with children [Button A, Button B, Item X], lastButtonIndex is 2, so the new
        /// node lands between Button B and Item X.
        /// </summary>
        AlfaExplNode CreatePOButtonNode(AlfaExplNode aParentNode, AlfaButton aButtonDef, object aSelObj)
        {
            string presItemName = aButtonDef.GetDesignName();
            // Counting stops at the first child whose Tag is an item; with no items, the index
            // equals the child count and the node stays last.
            int lastButtonIndex = 0;
            if (aParentNode.HasSubNodes)
            {
                for (int i = 0; i < aParentNode.Nodes.Count; i++)
                {
                    if ((((AlfaExplNode)aParentNode.Nodes[i]).Tag as AlfaPresentationItemDef) != null)
                    {
                        break;
                    }
                    lastButtonIndex++;
                }
            }
            AlfaExplNode node = aParentNode.CreateNode(presItemName) as AlfaExplNode;
            node.HasMenu = true;
            node.Tag = aButtonDef;
            // CreateNode appends the node, so it is taken out and put back at the computed index.
            aParentNode.Nodes.Remove(node);
            aParentNode.Nodes.Insert(lastButtonIndex, node);
            if (aButtonDef == aSelObj)
                SelectedNode = node;
            SetPOButtonNodeProperties(node);
            for (int i = 0; i < aButtonDef.MenuItems.Count; i++)
            {
                AlfaButton currItem = aButtonDef.MenuItems[i];
                CreatePOButtonNode(node, currItem, aSelObj);
            }
            return node;
        }

        /// <summary>
        /// Shows the button caption as node text and picks a picture. A caption of exactly "-"
        /// marks a separator, a button with menu items is a menu, and anything else is a menu item.
        /// The separator test wins even when a "-" button has menu items.
        /// </summary>
        void SetPOButtonNodeProperties(AlfaExplNode aNode)
        {
            AlfaButton button = (AlfaButton)aNode.Tag;
            string caption = button.Caption;
            aNode.Text = caption;
            if (!button.Caption.Equals("-"))
            {
                if (button.MenuItems.Count != 0)
                {
                    aNode.Picture = "Menu.gif";
                }
                else
                {
                    aNode.Picture = "MenuItem.gif";
                }
            }
            else
            {
                aNode.Picture = "MenuSeparator.gif";
            }
        }

        /// <summary>
        /// Adds an item node labelled with the item's class name, and selects it when it holds
        /// aSelObj.
        /// </summary>
        AlfaExplNode CreatePOItemNode(AlfaExplNode aParentNode, AlfaPresentationItemDef anItem, object aSelObj)
        {
            AlfaExplNode node = aParentNode.CreateNode(anItem.ClassName) as AlfaExplNode;
            node.HasMenu = true;
            node.Tag = anItem;
            if (anItem == aSelObj)
                SelectedNode = node;
            SetPOItemNodeProperties(node);
            return node;
        }

        void SetPOItemNodeProperties(AlfaExplNode aNode)
        {
            aNode.Picture = "PresentationItem";
            aNode.Text = ((AlfaPresentationItemDef)aNode.Tag).ClassName;
        }

        /// <summary>
        /// Walks up from the node, the node itself first, and returns the Tag of the first node
        /// that holds an AlfaReport. A null node, or a node under no report (a folder, repRoot),
        /// gives null. Commands and menu checks use it to find the report that owns a deep node
        /// such as a button or an analysis entry.
        /// </summary>
        AlfaReport GetReportFromNode(AlfaExplNode aNode)
        {
            for (var currNode = aNode; currNode != null; currNode = currNode.Parent as AlfaExplNode)
                if (currNode.Tag is AlfaReport)
                    return (AlfaReport)currNode.Tag;
            return null;
        }

        /// <summary>
        /// Returns the presentation object that owns a node, found through
        /// GetPresentationNodeFromNode; null when no presentation node is found or its Tag is not a
        /// presentation object.
        /// </summary>
        AlfaPresentationDef GetPresentationObjectFromNode(AlfaExplNode aNode)
        {
            AlfaExplNode presNode = GetPresentationNodeFromNode(aNode);
            if (presNode != null && presNode.Tag != null)
                return presNode.Tag as AlfaPresentationDef;
            return null;
        }

        /// <summary>
        /// Maps a node to its presentation node: the node itself for a presentation, the parent for
        /// a button directly under a presentation, and the grandparent for a button whose parent is
        /// a button. Any other node, or a node without Tag, gives null.
        /// </summary>
        AlfaExplNode GetPresentationNodeFromNode(AlfaExplNode aNode)
        {
            if ((aNode == null) || (aNode.Tag == null))
                return null;

            if (aNode.Tag is AlfaPresentationDef)
                return aNode;
            else if (aNode.Tag is AlfaButton
                && aNode.Parent.Tag is AlfaPresentationDef)
                return aNode.Parent as AlfaExplNode;
            else if (aNode.Tag is AlfaButton
                     && aNode.Parent.Tag is AlfaButton)
                return aNode.Parent.Parent as AlfaExplNode;
            else
                return null;
        }

        /// <summary>
        /// Collects every node in the explorer whose Tag is aTag by reference, searching from the
        /// root's children; an empty tree gives an empty array.
        /// </summary>
        AlfaExplNodeArray GetAllTreeNodesByTag(object aTag)
        {
            if (Explorer.rootNode.HasSubNodes)
            {
                return GetAllTreeNodesByTag(aTag, Explorer.rootNode.Nodes);
            }
            else
            {
                return new AlfaExplNodeArray();
            }
        }

        /// <summary>
        /// Recursive depth-first collection. Each node is tested before its children, so matches
        /// come out in pre-order. A null collection ends that branch with an empty list. The search
        /// does not stop at the first match, so every node holding the object is returned.
        /// </summary>
        AlfaExplNodeArray GetAllTreeNodesByTag(object aTag, AlfaExplNodeArray aNodeCollection)
        {
            AlfaExplNodeArray list = new AlfaExplNodeArray();
            if (aNodeCollection == null)
            {
                return list;
            }
            for (int i = 0; i < aNodeCollection.Count; i++)
            {
                AlfaExplNode node = aNodeCollection[i];
                if (node.Tag == aTag)
                {
                    list.Add(node);
                }
                AlfaExplNodeArray childList = GetAllTreeNodesByTag(aTag, node.Nodes);
                if (childList.Count > 0)
                {
                    list.AddRange(childList);
                }
            }
            return list;
        }

        /// <summary>
        /// Finds the first node, in pre-order from the explorer root's children, whose Tag is aTag
        /// by reference. Returns null when nothing matches or the root has no children.
        /// </summary>
        AlfaExplNode GetTreeNodeByTag(object aTag)
        {
            AlfaExplNode found = null;
            if (Explorer.rootNode.HasSubNodes)
            {
                found = GetTreeNodeByTag(aTag, Explorer.rootNode.Nodes);
            }
            return found;
        }

        /// <summary>
        /// Depth-first search that tests a node before its subtree and stops at the first hit; a
        /// null collection ends the branch.
        /// </summary>
        AlfaExplNode GetTreeNodeByTag(object aTag, AlfaExplNodeArray aNodeCollection)
        {
            AlfaExplNode found = null;
            if (aNodeCollection == null)
            {
                return found;
            }
            for (int i = 0; i < aNodeCollection.Count; i++)
            {
                AlfaExplNode node = aNodeCollection[i];
                if (node.Tag == aTag)
                {
                    found = node;
                    break;
                }
                found = GetTreeNodeByTag(aTag, node.Nodes);
                if (found != null)
                {
                    break;
                }
            }
            return found;
        }

        /// <summary>
        /// Tells whether any control from GetAllControls has Type "Presentation" and SubType
        /// "Publication", compared exactly and with case. FillObjectContextMenu uses the answer to
        /// disable Add Publication Control once such a control exists.
        /// </summary>
        bool HasPublicationControl(AlfaViewDef aViewDef)
        {
            bool hasPublicationControl = false;
            AlfaControlDefArray controls = aViewDef.GetAllControls();
            for (int i = 0; i < controls.Count; i++)
            {
                AlfaControlDef control = controls[i];
                if (control.Type.Equals("Presentation") && control.SubType.Equals("Publication"))
                {
                    hasPublicationControl = true;
                    break;
                }
            }
            return hasPublicationControl;
        }

        /// <summary>
        /// Chooses the property grid descriptor by the Tag's type, tested in the order shown, so a
        /// Tag that matches several tests gets the first. View, presentation, item, button and
        /// secondary view descriptors also receive the owning report found by walking up the tree.
        /// Nodes with other tags, such as repRoot, publications or analysis entries, get null.
        /// </summary>
        public override AlfaObjDescriptor GetPropertyGridDescriptor(AlfaExplNode aNode)
        {
            AlfaObjDescriptor descriptor = null;
            if (aNode.Tag is AlfaReportFolder)
            {
                descriptor = new AlfaReportFolderDesignDescriptor(Grid, (AlfaReportFolder)aNode.Tag, reportMan);
            }
            else if (aNode.Tag is AlfaReport)
            {
                descriptor = new AlfaReportDesignDescriptor(Grid, (AlfaReport)aNode.Tag, reportMan, _dbUsers);
            }
            else if (aNode.Tag is AlfaViewDef)
            {
                AlfaReport report = GetReportFromNode(aNode);
                // The last argument is whether the report is in Plan state; secondary views below
                // get the same value.
                descriptor = new AlfaViewDescriptor(Grid, (AlfaViewDef)aNode.Tag, true, report, report.State == AlfaReport.States.Plan);
            }
            else if (aNode.Tag is AlfaPresentationDef)
            {
                ((AlfaPresentationDef)aNode.Tag).SetTag();
                AlfaReport report = GetReportFromNode(aNode);
                descriptor = new AlfaPresentationDescriptor(Grid, (AlfaPresentationDef)aNode.Tag, true, report);
            }
            else if (aNode.Tag is AlfaPresentationItemDef)
            {
                AlfaReport report = GetReportFromNode(aNode);
                descriptor = new AlfaPresentationItemDescriptor(Grid, (AlfaPresentationItemDef)aNode.Tag, true, report);
            }
            else if (aNode.Tag is AlfaButton)
            {
                AlfaReport report = GetReportFromNode(aNode);
                AlfaPresentationDef def = GetPresentationObjectFromNode(aNode);
                descriptor = new AlfaButtonDescriptor(Grid, def, (AlfaButton)aNode.Tag, true, report);
            }
            else if (aNode.Tag is SecondaryViewDef)
            {
                AlfaReport report = GetReportFromNode(aNode);
                descriptor = new SecondaryViewDefDescriptor(Grid, (SecondaryViewDef)aNode.Tag, report, report.State == AlfaReport.States.Plan);
            }
            return descriptor;
        }

        /// <summary>
        /// Applies a property edit from the grid to the tree and the model. First it touches tech
        /// info and renames the object when its name no longer matches the node text, which still
        /// holds the old name. Then a branch for each Tag type refreshes the node's text and
        /// picture, marks the owning report or folder through SetChanges, and rebuilds subtrees
        /// where needed.
        /// </summary>
        public override void OnNodeChanged(AlfaExplNode aNode, AlfaObjPropDescriptor pd)
        {
            AlfaExplNode parentNode = (AlfaExplNode)aNode.Parent;
            object tag = aNode.Tag;
            // Any tag that carries tech info has it touched before the type-specific handling.
            if (tag is IIxviDexInfo)
                (tag as IIxviDexInfo).TechInfo.ChangeTechInfo();

            if (aNode.Tag is IDefAttributes)
            {
                IDefAttributes def = (IDefAttributes)aNode.Tag;
                // The node text still shows the name from before the edit, so a difference means
                // Name was changed in the grid. Example: renaming report "Sales" to "Revenue"
                // passes old "Sales" and new "Revenue" to the report rename helper, then the old
                // name to RenameObject.
                if (!def.Name.Equals(aNode.Text))
                {
                    if (def is AlfaReport)
                        ms.ReportManager.RenameReportUsedInOtherReports(aNode.Text, def.Name);
                    // Views and presentation objects are owned by the report above the selected
                    // node, as GetEmbeddedObjectOwner decides; other objects have no owner.
                    object owner = GetEmbeddedObjectOwner(def);
                    AlfaMMDesignManager.RenameObject(ms, def, aNode.Text, owner);
                }
            }

            if (tag is AlfaReportFolder)
            {
                AlfaReportFolder folder = (AlfaReportFolder)aNode.Tag;
                SetChanges(folder);
                SetReportImage(aNode);
                // The rescan of parent names runs only after a rename, because subfolders and
                // reports point to this folder through ParentName.
                if (aNode.Text != folder.Name)
                {
                    ms.ReportManager.RescanParentNamesByHierarchy();
                }
                aNode.Text = folder.Name;
            }
            else if (tag is AlfaReport)
            {
                AlfaReport report = (AlfaReport)aNode.Tag;
                string s = aNode.Text;
                aNode.Text = report.Name;
                SetChanges(report);
                SetReportImage(aNode);
                // When the report no longer has a view, its subtree is rebuilt from the model. The
                // publication and analysis nodes are then refreshed just below.
                if (report.ViewDef == null && aNode.HasSubNodes)
                    BuildReportNode(aNode, report);
                // Passing true expands the Publications folder and the report node when at least
                // one publication resolves.
                BuildPublicationSubNodes(aNode, true);
                // Works from SelectedNode, not aNode; when the edited report node is selected, the
                // switch there finds its analysis child.
                RebuildSemanticAnalyzerSubnodes();
            }
            else if (aNode.Tag is AlfaViewDef)
            {
                AlfaViewDef def = (AlfaViewDef)aNode.Tag;
                string s = def.Name;
                def.TechInfo.ChangeTechInfo();
                // A main view node sits directly under its report node, so the parent's Tag is
                // cast to AlfaReport; the edited name is then written to report.ViewDef and to the
                // node text.
                AlfaReport report = (AlfaReport)aNode.Parent.Tag;
                report.ViewDef.Name = s;
                SetChanges(report);
                aNode.Text = s;
            }
            else if (aNode.Tag is AlfaPresentationDef)
            {
                AlfaPresentationDef def = (AlfaPresentationDef)aNode.Tag;
                // The rebuild refreshes the node text and recreates the button and item children
                // from the edited object.
                BuildPresentationObject(aNode, def);
                AlfaReport report = GetReportFromNode(aNode);
                SetChanges(report);
            }
            else if (aNode.Tag is AlfaPresentationItemDef)
            {
                SetPOItemNodeProperties(aNode);
                AlfaReport report = GetReportFromNode(aNode);
                SetChanges(report);
            }
            else if (aNode.Tag is AlfaButton)
            {
                SetPOButtonNodeProperties(aNode);
                AlfaReport report = GetReportFromNode(aNode);
                SetChanges(report);
            }
            else if (aNode.Tag is SecondaryViewDef)
            {
                SecondaryViewDef def = (SecondaryViewDef)aNode.Tag;
                aNode.Text = def.Name;
                AlfaReport report = GetReportFromNode(aNode);
                SetChanges(report);
            }
        }

        /// <summary>
        /// Builds the context menu for a node. Analysis nodes get add and remove entries; any other
        /// node gets the object entries, plus Save As on the root, folders and reports. Cut, copy,
        /// paste and delete follow when allowed for the node, then the navigation entries.
        /// </summary>
        public override void FillContextMenu(WebDesignerMenu aMenu, AlfaExplNode aNode)
        {
            object tag = aNode.Tag;

            switch (tag)
            {
                case AlfaReportClassPropertiesUsageInfo usageInfo:
                {
                    // Adding properties is offered only when the usage info reports usage in
                    // native queries.
                    if (usageInfo.HasUsageInNativeQueries)
                    {
                        aMenu.AddItem(Tr.Translate("Add properties..."), "CmSemAnAddProperties");
                        aMenu.AddSeparator();
                    }

                    break;
                }
                case AlfaReportClassPropertiesUsageInfo.ReportClassUsageInfo classUsageInfo:
                {
                    // A class entry sits directly under the usage-info node, so the parent's Tag
                    // is cast to read the native-query flag.
                    if (((AlfaReportClassPropertiesUsageInfo)aNode.Parent.Tag).HasUsageInNativeQueries)
                    {
                        aMenu.AddItem(Tr.Translate("Add Properties..."), "CmSemAnAddSingleClassProperties");
                        // A class can be removed only when none of its properties is read-only; a
                        // class with no properties passes, because All is true for an empty set.
                        if (classUsageInfo.PropertiesInfo.Values.All(p => !p.IsReadOnly))
                            aMenu.AddItem(Tr.Translate("Remove Class"), "CmSemAnRemoveClass");

                        aMenu.AddSeparator();
                    }

                    break;
                }
                case AlfaReportClassPropertiesUsageInfo.ReportPropertyUsageInfo propertyUsageInfo:
                {
                    if (!propertyUsageInfo.IsReadOnly)
                    {
                        aMenu.AddItem(Tr.Translate("Remove Property"), "CmSemAnRemoveProperty");
                        aMenu.AddSeparator();
                    }

                    break;
                }
                default:
                {
                    FillObjectContextMenu(aMenu, aNode);
                    if (aNode == repRoot || aNode.Tag is AlfaReport || aNode.Tag is AlfaReportFolder)
                    {
                        aMenu.AddItem(Tr.Translate("Save As..."), "CmSaveAs");
                        aMenu.AddSeparator();
                    }

                    break;
                }
            }

            // The Can... checks decide whether an entry exists for aNode, while the Ce... methods
            // set Enabled from SelectedNode; both refer to the same node when the menu is opened
            // on the selection.
            if (CanCreateCutEntry(aNode))
            {
                WebDesignerMenuItem item = aMenu.CreateCutItem();
                CeCut(item);
            }

            if (CanCreateCopyEntry(aNode))
                aMenu.CreateCopyItem();

            if (CanCreatePasteEntry(aNode))
            {
                WebDesignerMenuItem item = aMenu.CreatePasteItem();
                CePaste(item);
            }

            if (CanCreateDeleteEntry(aNode))
            {
                WebDesignerMenuItem item = aMenu.CreateDeleteItem();
                CeDelete(item);
            }

            aMenu.CreateNavigationMenu();
        }

        /// <summary>
        /// In light design mode a private folder or report cannot change state. Outside that mode,
        /// or for any other selected node, state changes are allowed.
        /// </summary>
        internal bool CanChangeState()
        {
            if (IsDesignLightMode)
            {
                if ((SelectedNode.Tag is AlfaReportFolder folder))
                {
                    return !folder.IsPrivate;
                }
                if ((SelectedNode.Tag is AlfaReport report))
                {
                    return !report.IsPrivate;
                }
            }
            return true;
        }

        /// <summary>
        /// Adds entries for each node kind: root and folders, reports, the Publications folder,
        /// views, presentation objects, top-level buttons and attached publications. Many entries
        /// depend on developer mode, accessibility and Plan state. The view, presentation and
        /// button sections return early when the owning report is missing or not in Plan, and their
        /// entries are then left out.
        /// </summary>
        public void FillObjectContextMenu(WebDesignerMenu aMenu, AlfaExplNode aNode)
        {
            WebDesignerMenuItem item = null;
            AlfaExplNode parentNode = aNode.Parent as AlfaExplNode;
            if ((aNode == repRoot) || aNode.Tag is AlfaReportFolder)
            {
                if (CanCreateNewReportBase())
                {
                    aMenu.AddItem(Tr.Translate("Create New Folder..."), "CmNewReportFolder");
                    aMenu.AddItem(Tr.Translate("Create New Report..."), "CmNewReport");
                    aMenu.AddSeparator();
                }
                // The root always gets the state entries; a folder gets them only when
                // CanChangeState allows.
                if (aNode == repRoot || CanChangeState())
                {
                    AddStateManipulatinEntries(aMenu);
                    aMenu.AddSeparator();
                }
                bool allowed = true;
                if (aNode.Tag is AlfaReportFolder)
                {
                    AlfaReportFolder folder = aNode.Tag as AlfaReportFolder;
                    // Developers may set selector behaviour on any folder, other users only on
                    // folders that are not private.
                    allowed = ms.ExpandManager.IsDeveloper || folder.Accessibility != AlfaAccessibility.Private;
                }
                if (allowed)
                {
                    AddSelectorBehaviourEntries(aMenu, true);
                    aMenu.AddSeparator();
                }
                if (aNode == repRoot)
                {
                    aMenu.AddItem(Tr.Translate("Delete All Folders..."), "CmDeleteAllFolders");
                    aMenu.AddItem(Tr.Translate("Delete All Root Reports..."), "CmDeleteAllReports");
                    aMenu.AddSeparator();
                    aMenu.AddItem(Tr.Translate("Merge from File..."), "CmMergeFromFile");
                    aMenu.AddItem(Tr.Translate("Replace from File..."), "CmReplaceFromFile");
                    aMenu.AddSeparator();
                    if (ms.ExpandManager != null)
                    {
                        aMenu.AddItem(Tr.Translate("Open Usage Activity Tracking..."), "CmOpenReportUATEvaliation");
                        aMenu.AddSeparator();
                    }
                }
                aMenu.AddItem(Tr.Translate("Update Translation"), "CmUpdateReportTranslation");
            }
            if (aNode.Tag is AlfaReport)
            {
                AlfaReport report = (AlfaReport)aNode.Tag;
                // The general assistant entry needs a report whose Assistant name is not blank.
                if (!string.IsNullOrWhiteSpace(report.Assistant))
                {
                    aMenu.AddItem(Tr.Translate("Start Assistant"), "CmStartAssistant");
                }
                aMenu.AddItem(Tr.Translate("Show Usage..."), "CmShowObjectUsage");
                if (CanChangeState())
                {
                    aMenu.AddSeparator();
                    AddStateManipulatinEntries(aMenu);
                }
                aMenu.AddSeparator();
                // Non-developers get selector entries and the view and assistant entries below
                // only for reports that are not private.
                if (ms.ExpandManager.IsDeveloper || report.Accessibility != AlfaAccessibility.Private)
                {
                    AddSelectorBehaviourEntries(aMenu);
                    aMenu.AddSeparator();
                }
                if (ms.ExpandManager.IsDeveloper || report.Accessibility != AlfaAccessibility.Private)
                {
                    if (report.State == AlfaReport.States.Plan)
                    {
                        // With no view yet, an entry to create one is offered: Query and Custom
                        // reports get the SQL view entry, every other type the configured view
                        // entry.
                        if (report.ViewDef == null)
                        {
                            if (report.Type == AlfaReport.Types.Query || report.Type == AlfaReport.Types.Custom || report.Type == AlfaReport.Types.Custom)
                            {
                                aMenu.AddItem(Tr.Translate("Create SQL Report View"), "CmCreateSqlReportView");
                            }
                            else
                            {
                                aMenu.AddItem(Tr.Translate("Create Configured Report View"), "CmCreateCustomReportView");
                            }
                        }
                        else if (report.PublicationDefs.Count > 0)
                        {
                            // Offered only when the report has a view and attached publications;
                            // disabled once the view already holds a publication control.
                            item = aMenu.AddItem(Tr.Translate("Add Publication Control") + "...", "CmAddPublicationControl");
                            item.Enabled = !HasPublicationControl(report.ViewDef);
                        }
                    }
                    // The template assistant is offered for Plan reports, and in any state to
                    // developers, but only when the manager finds an assistant for the report.
                    if (report.State == AlfaReport.States.Plan || ms.ExpandManager.IsDeveloper)
                    {
                        if (reportMan.HasAssistant(report))
                        {
                            aMenu.AddItem(Tr.Translate("Start Briritor Report Assistant") + "...", "CmStartReportAssistant");
                        }
                    }
                }
                item = aMenu.AddItem(Tr.Translate("Review Report..."), "CmTestReport");
                CeCustomizeReport(item);
                aMenu.AddSeparator();
                aMenu.AddItem(Tr.Translate("Update Translation"), "CmUpdateReportTranslation");
                aMenu.AddSeparator();
                if (__IS_PUBLICATION_ENABLED)
                {
                    item = aMenu.AddItem(Tr.Translate("Add Publication"), "CmAttachPublication");
                    // Publications can be attached only to reports that are not Active.
                    item.Enabled = !(report.State == AlfaReport.States.Active);
                }
                item = aMenu.AddItem(Tr.Translate("Add Secondary View"), "CmAddSecondaryView");
                item.Enabled = !(report.State == AlfaReport.States.Active);

                aMenu.AddSeparator();
            }
            if (IsNodePublicationFolder(aNode))
            {
                AlfaReport report = GetReportFromNode(aNode);
                item = aMenu.AddItem(Tr.Translate("Add Publication"), "CmAttachPublication");
                item.Enabled = !(report.State == AlfaReport.States.Active);

                item = aMenu.AddItem(Tr.Translate("Detach all"), "CmDetachAllPublications");
                CeDetachAllPublications(item);
                aMenu.AddSeparator();
            }
            if (aNode.Tag is AlfaViewDef)
            {
                AlfaViewDef view = (AlfaViewDef)aNode.Tag;
                AlfaReport report = GetReportFromNode(aNode);
                // This return leaves the whole method. Since the view section is the last one that
                // can apply to a view node, no later entries are lost.
                if ((report == null) || (report.State != AlfaReport.States.Plan))
                    return;
                if (ms.ExpandManager.IsDeveloper || report.Accessibility != AlfaAccessibility.Private)
                {
                    item = aMenu.AddItem(Tr.Translate("Design View"), "CmEditReportView");
                    item = aMenu.AddItem(Tr.Translate("Create Presentation Object"), "CmCreatePresentationObject");
                }
            }
            // The view test leaves view nodes out here, so a Tag that passes both type tests is
            // handled only by the view section above.
            if (aNode.Tag is AlfaPresentationDef && !(aNode.Tag is AlfaViewDef))
            {
                AlfaReport report = GetReportFromNode(aNode);
                if ((report == null) || (report.State != AlfaReport.States.Plan))
                    return;
                if (ms.ExpandManager.IsDeveloper || AlfaRunTimeEnv.IsAdvancedMode)
                {
                    aMenu.AddItem(Tr.Translate("Create Button ..."), "CmNewPresentationButton");
                }
                if (ms.ExpandManager.IsDeveloper || report.Accessibility != AlfaAccessibility.Private)
                {
                    aMenu.AddItem(Tr.Translate("Create Presentation Object Item ..."), "CmNewPresentationItem");
                }
            }
            // Sub-menu and separator entries go only on buttons with no parent button; the report
            // checks match those of the presentation section.
            if (aNode.Tag is AlfaButton && ((AlfaButton)aNode.Tag).Parent == null)
            {
                AlfaReport report = GetReportFromNode(aNode);
                if ((report == null) || (report.State != AlfaReport.States.Plan))
                    return;
                if (ms.ExpandManager.IsDeveloper || AlfaRunTimeEnv.IsAdvancedMode)
                {
                    aMenu.AddItem(Tr.Translate("Create Sub-Menu Item ..."), "CmNewPresentationButtonMenuItem");
                    aMenu.AddItem(Tr.Translate("Create Menu Separator ..."), "CmNewPresentationButtonMenuSeparator");
                }
            }
            else if (aNode.Tag is AlfaPublicationDef)
            {
                AlfaPublicationDef pd = (AlfaPublicationDef)aNode.Tag;
                // Detach is offered only for publications listed in a Publications folder, and it
                // is enabled only when the owning report can change.
                if (IsNodePublicationFolder(parentNode))
                {
                    item = aMenu.AddItem(Tr.Translate("Detach Publication"), "CmDetachPublication");
                    item.Enabled = CanChangeReport(aNode);
                }
            }
        }

        /// <summary>
        /// Sets Enabled on the Cut entry from SelectedNode. Publications are never enabled, folders
        /// follow CanChangeReportFolder, and nodes under a report are enabled when that report is
        /// not Active. For repRoot or a node under no report, Enabled keeps its current value.
        /// </summary>
        public void CeCut(WebDesignerMenuItem anItem)
        {
            if (anItem == null)
                return;
            if (SelectedNode.Tag is AlfaPublicationDef)
            {
                anItem.Enabled = false;
            }
            else if (SelectedNode.Tag is AlfaReportFolder)
            {
                anItem.Enabled = CanChangeReportFolder(SelectedNode);
            }
            else if (SelectedNode != repRoot)
            {
                AlfaReport report = GetReportFromNode(SelectedNode);
                if ((report != null) && (report.State != AlfaReport.States.Active))
                {
                    anItem.Enabled = true;
                }
                else if (report != null)
                {
                    anItem.Enabled = false;
                }
            }
        }

        /// <summary>
        /// Publications are never deletable. Folders follow CanChangeReportFolder, and every other
        /// node except repRoot follows CanChangeReport, which needs a report that is not Active and
        /// is either not private or edited by a developer. For repRoot, Enabled keeps its current
        /// value.
        /// </summary>
        public void CeDelete(WebDesignerMenuItem anItem)
        {
            if (anItem == null)
                return;
            if (SelectedNode.Tag is AlfaPublicationDef)
            {
                anItem.Enabled = false;
                return;
            }
            if (SelectedNode.Tag is AlfaReportFolder)
            {
                anItem.Enabled = CanChangeReportFolder(SelectedNode);
            }
            else if (SelectedNode != repRoot)
            {
                anItem.Enabled = CanChangeReport(SelectedNode);
            }
        }

        /// <summary>
        /// Starts disabled and enables paste by node kind: folders always, other nodes apart from
        /// repRoot through CanChangeReport, publications never. On repRoot paste needs a clipboard
        /// that is not empty; non-developers also need CanChangeReport, which finds no report above
        /// repRoot and returns false, so for them the entry stays disabled.
        /// </summary>
        public void CePaste(WebDesignerMenuItem entry)
        {
            if (entry == null)
                return;
            entry.Enabled = false;
            if (SelectedNode == null)
                return;
            if (SelectedNode.Tag is AlfaPublicationDef)
            {
                entry.Enabled = false;
                return;
            }
            if (SelectedNode.Tag is AlfaReportFolder)
            {
                entry.Enabled = true;
                return;
            }
            if (SelectedNode != repRoot)
            {
                entry.Enabled = CanChangeReport(SelectedNode);
                return;
            }
            try
            {
                if (!string.IsNullOrEmpty(ms.ExpandManager.Clipboard))
                {
                    entry.Enabled = true;
                    if (!ms.ExpandManager.IsDeveloper)
                    {
                        entry.Enabled = CanChangeReport(SelectedNode);
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.Exception, ex.Message, ex);
            }
        }

        /// <summary>
        /// Adds the three state entries in the order Plan, Active, Retired; each Ce... call
        /// disables the entry that matches the selected report's current state.
        /// </summary>
        void AddStateManipulatinEntries(WebDesignerMenu aMenu)
        {
            WebDesignerMenuItem item = null;
            item = aMenu.AddItem(Tr.Translate("Set Report State to 'Plan'"), "CmSetStateToPlan");
            CeSetToPlan(item);
            item = aMenu.AddItem(Tr.Translate("Set Report State to 'Active'"), "CmSetStateToActive");
            CeSetToActive(item);
            item = aMenu.AddItem(Tr.Translate("Set Report State to 'Retired'"), "CmSetStateToRetired");
            CeSetToRetired(item);
        }

        /// <summary>
        /// Adds the report selector visibility entries, preceded by folder-level entries when
        /// bFolder is true. Each entry is enabled by the Ce... check on SelectedNode.
        /// </summary>
        void AddSelectorBehaviourEntries(WebDesignerMenu aMenu, bool bFolder = false)
        {
            WebDesignerMenuItem item = null;
            if (bFolder)
            {
                item = aMenu.AddItem(Tr.Translate("Set Report Folder Selector Behavior to 'Visible'"), "CmSetFolderSelectorVisible");
                CeSetSelectorVisible(item);
                item = aMenu.AddItem(Tr.Translate("Set Report Folder Selector Behavior to 'Not Visible'"), "CmSetFolderSelectorNotVisible");
                CeSetSelectorNotVisible(item);
                aMenu.AddSeparator();
            }
            item = aMenu.AddItem(Tr.Translate("Set Report Selector Behavior to 'Visible'"), "CmSetSelectorVisible");
            CeSetSelectorVisible(item);
            item = aMenu.AddItem(Tr.Translate("Set Report Selector Behavior to 'Not Visible'"), "CmSetSelectorNotVisible");
            CeSetSelectorNotVisible(item);
        }

        /// <summary>
        /// Always enabled for folders and repRoot. For a report it is disabled when the report is
        /// already Active, so a Plan report gets it enabled. For any other node the default Active
        /// state leaves it disabled.
        /// </summary>
        void CeSetToActive(WebDesignerMenuItem anItem)
        {
            if ((SelectedNode.Tag is AlfaReportFolder) || (SelectedNode == repRoot))
            {
                anItem.Enabled = true;
                return;
            }
            AlfaReport.States state = AlfaReport.States.Active;
            if (SelectedNode.Tag is AlfaReport)
            {
                state = ((AlfaReport)SelectedNode.Tag).State;
            }
            anItem.Enabled = !(state == AlfaReport.States.Active);
        }

        /// <summary>
        /// Always enabled for folders and repRoot. For a report it is disabled when the behaviour
        /// is already Visible, and for any other node it is disabled.
        /// </summary>
        void CeSetSelectorVisible(WebDesignerMenuItem anItem)
        {
            if ((SelectedNode.Tag is AlfaReportFolder) || (SelectedNode == repRoot))
            {
                anItem.Enabled = true;
                return;
            }
            if (SelectedNode.Tag is AlfaReport)
            {
                AlfaUIReportBehaviourTypes state = ((AlfaReport)SelectedNode.Tag).AlfaUIBehaviour;
                anItem.Enabled = !(state == AlfaUIReportBehaviourTypes.Visible);
                return;
            }
            anItem.Enabled = false;
        }

        /// <summary>
        /// Same rules as CeSetSelectorVisible, with NotVisible as the value that disables the
        /// entry.
        /// </summary>
        void CeSetSelectorNotVisible(WebDesignerMenuItem anItem)
        {
            if ((SelectedNode.Tag is AlfaReportFolder) || (SelectedNode == repRoot))
            {
                anItem.Enabled = true;
                return;
            }
            if (SelectedNode.Tag is AlfaReport)
            {
                AlfaUIReportBehaviourTypes state = ((AlfaReport)SelectedNode.Tag).AlfaUIBehaviour;
                anItem.Enabled = !(state == AlfaUIReportBehaviourTypes.NotVisible);
                return;
            }
            anItem.Enabled = false;
        }

        /// <summary>
        /// Same pattern as CeSetToActive with Plan: disabled for a report already in Plan, and for
        /// nodes that are neither reports, folders nor repRoot.
        /// </summary>
        void CeSetToPlan(WebDesignerMenuItem anItem)
        {
            if ((SelectedNode.Tag is AlfaReportFolder) || (SelectedNode == repRoot))
            {
                anItem.Enabled = true;
                return;
            }
            AlfaReport.States state = AlfaReport.States.Plan;
            if (SelectedNode.Tag is AlfaReport)
            {
                state = ((AlfaReport)SelectedNode.Tag).State;
            }
            anItem.Enabled = !(state == AlfaReport.States.Plan);
        }

        /// <summary>
        /// Same pattern as CeSetToActive with Retired as the state that disables the entry.
        /// </summary>
        void CeSetToRetired(WebDesignerMenuItem anItem)
        {
            if ((SelectedNode.Tag is AlfaReportFolder) || (SelectedNode == repRoot))
            {
                anItem.Enabled = true;
                return;
            }
            AlfaReport.States state = AlfaReport.States.Retired;
            if (SelectedNode.Tag is AlfaReport)
            {
                state = ((AlfaReport)SelectedNode.Tag).State;
            }
            anItem.Enabled = !(state == AlfaReport.States.Retired);
        }

        /// <summary>
        /// The CmTestReport entry needs a report with no unsaved changes, a Reference that is not
        /// empty, and a Query or Custom type. SelectedNode's Tag is cast directly, so this is
        /// called only while a report node is selected.
        /// </summary>
        void CeCustomizeReport(WebDesignerMenuItem anEntry)
        {
            AlfaReport report = (AlfaReport)SelectedNode.Tag;
            anEntry.Enabled = (!report.Changed) && (!report.Reference.IsEmpty)
                && (report.Type == AlfaReport.Types.Query
                    || report.Type == AlfaReport.Types.Custom
                    || report.Type == AlfaReport.Types.Custom
                    || report.Type == AlfaReport.Types.Custom
                    || report.Type == AlfaReport.Types.Custom);
        }

        /// <summary>
        /// Enabled when the owning report has at least one publication name and can change.
        /// </summary>
        void CeDetachAllPublications(WebDesignerMenuItem anEntry)
        {
            AlfaReport report = GetReportFromNode(SelectedNode);
            if ((report.PublicationDefs.Count > 0) && (CanChangeReport(SelectedNode)))
            {
                anEntry.Enabled = true;
            }
            else
            {
                anEntry.Enabled = false;
            }
        }

        /// <summary>
        /// True for the three tag types of the analysis subtree: the usage-info node, a class entry
        /// and a property entry.
        /// </summary>
        private bool IsSemanticAnalysisNode(object nodeTag)
        {
            return nodeTag is AlfaReportClassPropertiesUsageInfo
                   || nodeTag is AlfaReportClassPropertiesUsageInfo.ReportClassUsageInfo
                   || nodeTag is AlfaReportClassPropertiesUsageInfo.ReportPropertyUsageInfo;
        }

        /// <summary>
        /// A cut entry exists for any node except repRoot, the Publications folder, analysis nodes
        /// and publications. A publication whose parent is not a Publications folder also gets
        /// none, because the flag starts false and that branch never sets it.
        /// </summary>
        public bool CanCreateCutEntry(AlfaExplNode aNode)
        {
            bool bCanCreateEntry = false;
            AlfaExplNode parentNode = aNode.Parent as AlfaExplNode;
            if (aNode.Tag is AlfaPublicationDef)
            {
                if (IsNodePublicationFolder(parentNode))
                    bCanCreateEntry = false;
            }
            else if (IsNodePublicationFolder(aNode))
                bCanCreateEntry = false;
            else if (IsSemanticAnalysisNode(aNode.Tag))
                bCanCreateEntry = false;
            else if (aNode != repRoot)
                bCanCreateEntry = true;
            return bCanCreateEntry;
        }

        /// <summary>
        /// Applies exactly the rules of CanCreateCutEntry.
        /// </summary>
        public bool CanCreateCopyEntry(AlfaExplNode aNode)
        {
            bool bCanCreateEntry = false;
            AlfaExplNode parentNode = aNode.Parent as AlfaExplNode;
            if (aNode.Tag is AlfaPublicationDef)
            {
                if (IsNodePublicationFolder(parentNode))
                    bCanCreateEntry = false;
            }
            else if (IsNodePublicationFolder(aNode))
                bCanCreateEntry = false;
            else if (IsSemanticAnalysisNode(aNode.Tag))
                bCanCreateEntry = false;
            else if (aNode != repRoot)
                bCanCreateEntry = true;
            return bCanCreateEntry;
        }

        /// <summary>
        /// Applies exactly the rules of CanCreateCutEntry.
        /// </summary>
        public bool CanCreateDeleteEntry(AlfaExplNode aNode)
        {
            bool bCanCreateEntry = false;
            AlfaExplNode parentNode = aNode.Parent as AlfaExplNode;
            if (aNode.Tag is AlfaPublicationDef)
            {
                if (IsNodePublicationFolder(parentNode))
                    bCanCreateEntry = false;
            }
            else if (IsNodePublicationFolder(aNode))
                bCanCreateEntry = false;
            else if (IsSemanticAnalysisNode(aNode.Tag))
                bCanCreateEntry = false;
            else if (aNode != repRoot)
                bCanCreateEntry = true;
            return bCanCreateEntry;
        }

        /// <summary>
        /// Same as the cut rules, except that a report node gets an entry only when CanChangeReport
        /// allows.
        /// </summary>
        public bool CanCreatePasteEntry(AlfaExplNode aNode)
        {
            bool bCanCreateEntry = false;
            AlfaExplNode parentNode = aNode.Parent as AlfaExplNode;
            if (aNode.Tag is AlfaPublicationDef)
            {
                if (IsNodePublicationFolder(parentNode))
                    bCanCreateEntry = false;
            }
            else if (IsNodePublicationFolder(aNode))
                bCanCreateEntry = false;
            else if (aNode.Tag is AlfaReport)
            {
                bCanCreateEntry = CanChangeReport(aNode);
            }
            else if (IsSemanticAnalysisNode(aNode.Tag))
                bCanCreateEntry = false;
            else if (aNode != repRoot)
                bCanCreateEntry = true;
            return bCanCreateEntry;
        }

        /// <summary>
        /// Finds the owning report by walking up; nodes under no report, including folders and
        /// repRoot, give false.
        /// </summary>
        bool CanChangeReport(AlfaExplNode aNode)
        {
            bool bReportCanChange = false;
            AlfaReport report = GetReportFromNode(aNode);
            if (report != null)
            {
                bReportCanChange = CanChangeReport(report);
            }
            return bReportCanChange;
        }

        /// <summary>
        /// A report can change unless it is Active, and a private report only when a developer
        /// edits it. Example: a private report in Plan is editable for a developer and locked for
        /// others, while an Active public report is locked for everyone.
        /// </summary>
        bool CanChangeReport(AlfaReport aReport)
        {
            return aReport.State != AlfaReport.States.Active
                   && (ms.ExpandManager.IsDeveloper || !aReport.IsPrivate);
        }

        bool CanChangeReportFolder(AlfaExplNode aNode)
        {
            // The node's Tag must be a report folder; CeCut and CeDelete call this only after that
            // type test.
            AlfaReportFolder rootFolder = (AlfaReportFolder)aNode.Tag;
            return CanChangeReportFolder(rootFolder);
        }

        /// <summary>
        /// A folder can change only when the user is a developer or the folder is public, and every
        /// report and subfolder below it can change too, checked recursively. One Active report
        /// anywhere below locks the whole folder, and an empty public folder can always change.
        /// </summary>
        bool CanChangeReportFolder(AlfaReportFolder aReportFolder)
        {
            bool bFolderCanChange = ms.ExpandManager.IsDeveloper || aReportFolder.IsPublic;
            for (int i = 0; i < aReportFolder.Reports.Count; i++)
            {
                AlfaReport r = aReportFolder.Reports[i];
                bool bReportCanChange = CanChangeReport(r);
                bFolderCanChange = bFolderCanChange && bReportCanChange;
            }
            for (int i = 0; i < aReportFolder.Folders.Count; i++)
            {
                AlfaReportFolder f = aReportFolder.Folders[i];
                bool bSubFolderCanChange = CanChangeReportFolder(f);
                bFolderCanChange = bFolderCanChange && bSubFolderCanChange;
            }
            return bFolderCanChange;
        }

        /// <summary>
        /// Returns the question to ask before a command, or an empty string for none. Merge,
        /// replace, paste, delete, cut and delete-all commands get fixed questions by node type;
        /// state and selector commands get one only while ExpandManager reports unsaved changes.
        /// With no selection, or a selection without Tag, there is no question.
        /// </summary>
        public override string GetCommandPrompt(string aCmd)
        {
            if ((SelectedNode == null) || (SelectedNode.Tag == null))
                return "";
            AlfaExplNode node = SelectedNode;
            AlfaExplNode parent = (AlfaExplNode)node.Parent;

            if (aCmd == "CmMergeReportsFromFile")
            {
                return Tr.Translate("Are you sure that you want to merge the reports?");
            }
            else if (aCmd == "CmReplaceReportsFromFile")
            {
                return Tr.Translate("Are you sure that you want to replace all reports?");
            }
            else if (aCmd == "CmPaste")
            {
                if (node.Tag is AlfaReport)
                {
                    // A report node asks before paste only when the clipboard text contains
                    // "AlfaReport", the element PasteInReport reads to replace the definition; a
                    // secondary view on the clipboard is pasted without a question.
                    if (ms.ExpandManager.Clipboard.Contains("AlfaReport"))
                        return Tr.Translate("Would you like to replace the report definition?");
                    return "";
                }
                if (node.Tag is SecondaryViewDef)
                {
                    return Tr.Translate("Would you like to replace the secondary view definition?");
                }
                if (node.Tag is AlfaViewDef)
                {
                    return Tr.Translate("Would you like to replace the view definition?");
                }
                if (node.Tag is AlfaPresentationDef)
                {
                    return Tr.Translate("Would you like to replace the presentation object definition?");
                }
            }
            else if (aCmd == "CmDelete" || aCmd == "CmCut")
            {
                if (node.Tag is AlfaReportFolder)
                {
                    return Tr.Translate("Are you sure that you want to delete the selected folder with all sub-folders and reports?");
                }
                if (node.Tag is AlfaReport)
                {
                    return Tr.Translate("Are you sure that you want to delete the selected report?");
                }
                if (node.Tag is AlfaViewDef)
                {
                    return Tr.Translate("Are you sure that you want to delete the report view?");
                }
                if (node.Tag is SecondaryViewDef)
                {
                    return Tr.Translate("Are you sure that you want to delete the secondary view?");
                }
            }
            else if (aCmd == "CmDeleteAllFolders")
            {
                return Tr.Translate("Are you sure that you want to delete all folders?");
            }
            else if (aCmd == "CmDeleteAllReports")
            {
                return Tr.Translate("Are you sure that you want to delete all root reports?");
            }
            else if (ms.ExpandManager.Changed)
            {
                // Reached only for commands not matched by the earlier branches, and only while
                // ExpandManager reports unsaved changes.
                if (aCmd == "CmSetStateToPlan" || aCmd == "CmSetStateToActive" || aCmd == "CmSetStateToRetired")
                {
                    return Tr.Translate("The operation cannot be executed because changes to the meta-model have not been saved.  Save changes and continue with the execution of the operation?");
                }
                else if (aCmd == "CmSetSelectorVisible" || aCmd == "CmSetSelectorNotVisible")
                {
                    return Tr.Translate("The operation cannot be executed because changes to the meta-model have not been saved.  Save changes and continue with the execution of the operation?");
                }
            }

            return "";
        }

        #region Private Command Event Handlers

        /// <summary>
        /// Copy runs before delete, so the clipboard holds the object's XML before the object
        /// leaves the model.
        /// </summary>
        public void CmCut(PresentationEvent ev)
        {
            CmCopy(ev);
            CmDelete(ev);
        }

        /// <summary>
        /// Dispatches on the selected Tag type to the matching Delete... helper; other tags, such
        /// as publications or analysis entries, do nothing. Errors from the helpers are shown
        /// through ShowErrorMessage.
        /// </summary>
        public void CmDelete(PresentationEvent ev)
        {
            if ((SelectedNode == null) || (SelectedNode.Tag == null))
                return;
            try
            {
                AlfaExplNode node = SelectedNode;
                AlfaExplNode parentNode = (AlfaExplNode)node.Parent;

                if (node.Tag is AlfaReportFolder)
                {
                    DeleteReportFolder();
                }
                else if (node.Tag is AlfaReport)
                {
                    DeleteReport();
                }
                else if (node.Tag is AlfaViewDef)
                {
                    DeleteReportView();
                }
                else if (node.Tag is AlfaPresentationDef)
                {
                    DeletePresentationObject();
                }
                else if (node.Tag is AlfaButton)
                {
                    DeletePOButton();
                }
                else if (node.Tag is AlfaPresentationItemDef)
                {
                    DeletePOItem();
                }
                else if (node.Tag is SecondaryViewDef)
                {
                    DeleteSecondaryView();
                }
            }
            catch (Exception ex)
            {
                ShowErrorMessage(ev, ex);
            }
        }

        /// <summary>
        /// Removes the folder from the manager and records a change. Selection moves to the parent
        /// before the node is removed, so it is not left on a removed node.
        /// </summary>
        protected void DeleteReportFolder()
        {
            AlfaExplNode node = SelectedNode;
            AlfaExplNode parentNode = (AlfaExplNode)node.Parent;
            AlfaReportFolder folder = (AlfaReportFolder)node.Tag;
            ms.ReportManager.RemoveFolder(folder);
            SetChanges(null);
            SelectNode(parentNode);
            node.Remove();
        }

        /// <summary>
        /// Unlike folder deletion, this also removes the report through
        /// AlfaMMDesignManager.DeleteObject; the selection moves to the parent before the node
        /// goes.
        /// </summary>
        protected void DeleteReport()
        {
            AlfaExplNode node = SelectedNode;
            AlfaExplNode parentNode = (AlfaExplNode)node.Parent;
            AlfaReport report = (AlfaReport)node.Tag;
            ms.ReportManager.RemoveReport(report);
            AlfaMMDesignManager.DeleteObject(ms, report);
            SetChanges(null);
            SelectNode(parentNode);
            node.Remove();
        }

        /// <summary>
        /// Clears both the report's ViewDef and its View name; the view node must sit directly
        /// under its report node.
        /// </summary>
        protected void DeleteReportView()
        {
            AlfaExplNode node = SelectedNode;
            AlfaExplNode parentNode = (AlfaExplNode)node.Parent;
            AlfaViewDef view = (AlfaViewDef)node.Tag;
            AlfaReport report = (AlfaReport)parentNode.Tag;
            report.ViewDef = null;
            report.View = "";
            SetChanges(report);
            SelectNode(parentNode);
            node.Remove();
        }

        /// <summary>
        /// Takes the secondary view out of the parent report's list and charges the change to that
        /// report.
        /// </summary>
        protected void DeleteSecondaryView()
        {
            AlfaExplNode node = SelectedNode;
            AlfaExplNode parentNode = (AlfaExplNode)node.Parent;
            SecondaryViewDef view = (SecondaryViewDef)node.Tag;
            AlfaReport report = (AlfaReport)parentNode.Tag;
            report.SecondaryViews.Remove(view);
            SetChanges(report);
            SelectNode(parentNode);
            node.Remove();
        }

        /// <summary>
        /// The parent node must hold the view. The object is removed from the view's
        /// PresentationObjects, and the change is charged to the owning report.
        /// </summary>
        protected void DeletePresentationObject()
        {
            AlfaExplNode node = SelectedNode;
            AlfaExplNode parentNode = (AlfaExplNode)node.Parent;
            AlfaReport report = GetReportFromNode(node);
            AlfaViewDef view = (AlfaViewDef)parentNode.Tag;
            AlfaPresentationDef presentation = (AlfaPresentationDef)node.Tag;
            view.PresentationObjects.Remove(presentation);
            SetChanges(report);
            SelectNode(parentNode);
            node.Remove();
        }

        /// <summary>
        /// Handles a top-level button, removed from the presentation's Buttons, and a menu item,
        /// removed from the parent button's MenuItems. For a menu item the presentation is read
        /// from the grandparent node.
        /// </summary>
        protected void DeletePOButton()
        {
            AlfaExplNode node = SelectedNode;
            AlfaExplNode parentNode = (AlfaExplNode)node.Parent;
            AlfaReport report = GetReportFromNode(node);
            AlfaPresentationDef presentation = null;
            if (parentNode.Tag is AlfaPresentationDef)
                presentation = (AlfaPresentationDef)parentNode.Tag;
            else
                presentation = (AlfaPresentationDef)parentNode.Parent.Tag;
            AlfaButton button = (AlfaButton)node.Tag;
            if (parentNode.Tag is AlfaPresentationDef)
                presentation.Buttons.RemoveObject(button);
            else
                ((AlfaButton)parentNode.Tag).MenuItems.RemoveObject(button);
            SetChanges(report);
            SelectNode(parentNode);
            node.Remove();
        }

        /// <summary>
        /// The parent node must hold the presentation object whose Items list loses the item.
        /// </summary>
        protected void DeletePOItem()
        {
            AlfaExplNode node = SelectedNode;
            AlfaExplNode parentNode = (AlfaExplNode)node.Parent;
            AlfaReport report = GetReportFromNode(node);
            AlfaPresentationDef presentation = (AlfaPresentationDef)parentNode.Tag;
            AlfaPresentationItemDef item = (AlfaPresentationItemDef)node.Tag;
            presentation.Items.RemoveObject(item);
            SetChanges(report);
            SelectNode(parentNode);
            node.Remove();
        }

        /// <summary>
        /// Removes every root folder through reportMan, then rebuilds the root level with no object
        /// to select and selects repRoot; root reports stay.
        /// </summary>
        public void CmDeleteAllFolders(PresentationEvent ev)
        {
            try
            {
                AlfaExplNode node = SelectedNode;
                AlfaExplNode parentNode = (AlfaExplNode)node.Parent;

                AlfaReportFolderArray list = new AlfaReportFolderArray();
                reportMan.GetRootFolders(list);
                for (int i = 0; i < list.Count; i++)
                {
                    reportMan.RemoveFolder(list[i]);
                }
                SetChanges(null);
                CreateReportNodes(null);
                SelectNode(repRoot);
            }
            catch (Exception ex)
            {
                ShowErrorMessage(ev, ex);
            }
        }

        /// <summary>
        /// Removes every root report from the manager and through the design manager; reports
        /// inside folders stay. The root level is then rebuilt and repRoot selected.
        /// </summary>
        public void CmDeleteAllReports(PresentationEvent ev)
        {
            try
            {
                AlfaReportArray list = new AlfaReportArray();
                reportMan.GetRootReports(list);
                for (int i = 0; i < list.Count; i++)
                {
                    reportMan.RemoveReport(list[i]);
                    AlfaMMDesignManager.DeleteObject(ms, list[i]);
                }
                SetChanges(true);
                CreateReportNodes(null);
                SelectNode(repRoot);
            }
            catch (Exception ex)
            {
                ShowErrorMessage(ev, ex);
            }
        }

        /// <summary>
        /// Activates the selected report, every report under a selected folder, or every report the
        /// manager holds when repRoot is selected. A single report is first checked with
        /// IsDeprecatedReport and refused with its details. After the branch the manager saves
        /// again, analysis subtrees are refreshed and change tracking is saved.
        /// </summary>
        void CmSetStateToActive(PresentationEvent ev)
        {
            try
            {
                AlfaExplNode node = SelectedNode;
                if (node.Tag is AlfaReport)
                {
                    AlfaReport report = (AlfaReport)node.Tag;
                    // Only the single-report branch makes the deprecation check; folder and root
                    // activation do not.
                    var (bIsDeprecated, details) = AlfaReportManager.IsDeprecatedReport(report);
                    if (bIsDeprecated)
                    {
                        throw new AlfaException(Tr.Translate("This report cannot be activated: ") + details);
                    }
                    else
                    {
                        ActivateReport(report);
                        // A single report is saved with true here and saved again with false after
                        // the branch.
                        reportMan.SaveIntoDatabase(true);
                        SetReportImage(SelectedNode);
                        SelectNode(node);
                    }
                }
                else if (node.Tag is AlfaReportFolder)
                {
                    AlfaReportFolder folder = (AlfaReportFolder)node.Tag;
                    AlfaReportArray reports = new AlfaReportArray();
                    folder.GetAllReports(reports);
                    for (int i = 0; i < reports.Count; i++)
                    {
                        // A report is skipped only when it is private and light design mode is on.
                        // Example: in light mode a public report is activated and a private one
                        // skipped; outside light mode both are activated.
                        if (!reports[i].IsPrivate || !IsDesignLightMode)
                        {
                            ActivateReport(reports[i]);
                        }
                    }
                    reportMan.SaveIntoDatabase(true);
                    SetReportImage(node);
                    SelectNode(node);
                }
                else if (node == repRoot)
                {
                    for (int i = 0; i < reportMan.Reports.Count; i++)
                    {
                        if (!reportMan.Reports[i].IsPrivate || !IsDesignLightMode)
                        {
                            ActivateReport(reportMan.Reports[i]);
                        }
                    }
                    reportMan.SaveIntoDatabase(true);
                    SetReportImage(node);
                    SelectNode(node);
                }
                // This second save, with false, follows the branch's save with true; it also runs
                // when the node matched no branch.
                reportMan.SaveIntoDatabase(false);
                // Analysis subtrees are refreshed after activation and saving, so they show the
                // reports' usage info as it now stands.
                SetSemanticAnalysisNode(node);
                SelectNode(node);
                AlfaMMChangesTracker.SaveMMChangesTracking();
            }
            catch (Exception ex)
            {
                ShowErrorMessage(ev, ex);
            }
        }

        /// <summary>
        /// A semantic analysis failure is logged, with the inner exception when there is one, and
        /// does not stop the caller, so folder and root activation go on with the next report.
        /// Other exceptions reach the command's handler.
        /// </summary>
        void ActivateReport(AlfaReport aReport)
        {
            try
            {
                AlfaReportManager.ActivateReport(ms, aReport);
            }
            catch (AlfaSemanticAnalysisException ex)
            {
                LogHelper.WriteError(LogSubjects.Model, "Semantic Analysis Error", ex.InnerException ?? ex);
            }
        }

        /// <summary>
        /// Sets selector behaviour to NotVisible on the selected report, on every report under a
        /// folder, or on every report for repRoot, marks each one changed and saves with false.
        /// Only the root branch skips private reports in light design mode; the folder branch
        /// changes them all.
        /// </summary>
        void CmSetSelectorNotVisible(PresentationEvent ev)
        {
            try
            {
                AlfaExplNode node = SelectedNode;
                if (node.Tag is AlfaReport)
                {
                    AlfaReport report = (AlfaReport)node.Tag;
                    report.AlfaUIBehaviour = AlfaUIReportBehaviourTypes.NotVisible;
                    report.Changed = true;
                    reportMan.SaveIntoDatabase(false);
                    SetReportImage(node);
                    SelectNode(node);
                }
                else if (node.Tag is AlfaReportFolder)
                {
                    AlfaReportFolder folder = (AlfaReportFolder)node.Tag;
                    AlfaReportArray reports = new AlfaReportArray();
                    folder.GetAllReports(reports);
                    for (int i = 0; i < reports.Count; i++)
                    {
                        reports[i].AlfaUIBehaviour = AlfaUIReportBehaviourTypes.NotVisible;
                        reports[i].Changed = true;
                    }
                    reportMan.SaveIntoDatabase(false);
                    SetReportImage(node);
                    SelectNode(node);
                }
                else if (node == repRoot)
                {
                    for (int i = 0; i < reportMan.Reports.Count; i++)
                    {
                        if (!reportMan.Reports[i].IsPrivate || !IsDesignLightMode)
                        {
                            reportMan.Reports[i].AlfaUIBehaviour = AlfaUIReportBehaviourTypes.NotVisible;
                            reportMan.Reports[i].Changed = true;
                        }
                    }
                    reportMan.SaveIntoDatabase(false);
                    SetReportImage(node);
                    SelectNode(node);
                }
                AlfaMMChangesTracker.SaveMMChangesTracking();
            }
            catch (Exception ex)
            {
                ShowErrorMessage(ev, ex);
            }
        }

        /// <summary>
        /// Same as CmSetSelectorNotVisible, with Visible as the value written.
        /// </summary>
        void CmSetSelectorVisible(PresentationEvent ev)
        {
            try
            {
                AlfaExplNode node = SelectedNode;
                if (node.Tag is AlfaReport)
                {
                    AlfaReport report = (AlfaReport)node.Tag;
                    report.AlfaUIBehaviour = AlfaUIReportBehaviourTypes.Visible;
                    report.Changed = true;
                    reportMan.SaveIntoDatabase(false);
                    SetReportImage(node);
                    SelectNode(node);
                }
                else if (node.Tag is AlfaReportFolder)
                {
                    AlfaReportFolder folder = (AlfaReportFolder)node.Tag;
                    AlfaReportArray reports = new AlfaReportArray();
                    folder.GetAllReports(reports);
                    for (int i = 0; i < reports.Count; i++)
                    {
                        reports[i].AlfaUIBehaviour = AlfaUIReportBehaviourTypes.Visible;
                        reports[i].Changed = true;
                    }
                    reportMan.SaveIntoDatabase(false);
                    SetReportImage(node);
                    SelectNode(node);
                }
                else if (node == repRoot)
                {
                    for (int i = 0; i < reportMan.Reports.Count; i++)
                    {
                        if (!reportMan.Reports[i].IsPrivate || !IsDesignLightMode)
                        {
                            reportMan.Reports[i].AlfaUIBehaviour = AlfaUIReportBehaviourTypes.Visible;
                            reportMan.Reports[i].Changed = true;
                        }
                    }
                    reportMan.SaveIntoDatabase(false);
                    SetReportImage(node);
                    SelectNode(node);
                }
                AlfaMMChangesTracker.SaveMMChangesTracking();
            }
            catch (Exception ex)
            {
                ShowErrorMessage(ev, ex);
            }
        }

        /// <summary>
        /// Also sets the behaviour on folders. For a folder it covers every folder GetAllFolders
        /// returns and every report below; for repRoot it covers every folder and report the
        /// manager holds, skipping private ones in light design mode. A report node or any other
        /// node changes nothing, though change tracking is still saved.
        /// </summary>
        void CmSetFolderSelectorNotVisible(PresentationEvent ev)
        {
            try
            {
                AlfaExplNode node = SelectedNode;
                if (node.Tag is AlfaReportFolder)
                {
                    AlfaReportFolder folder = (AlfaReportFolder)node.Tag;
                    AlfaReportFolderArray folders = new AlfaReportFolderArray();
                    folder.GetAllFolders(folders);
                    for (int i = 0; i < folders.Count; i++)
                    {
                        folders[i].AlfaUIBehaviour = AlfaUIReportBehaviourTypes.NotVisible;
                        folders[i].Changed = true;
                    }
                    AlfaReportArray reports = new AlfaReportArray();
                    folder.GetAllReports(reports);
                    for (int i = 0; i < reports.Count; i++)
                    {
                        reports[i].AlfaUIBehaviour = AlfaUIReportBehaviourTypes.NotVisible;
                        reports[i].Changed = true;
                    }
                    reportMan.SaveIntoDatabase(false);
                    SetReportImage(node);
                    SelectNode(node);
                }
                else if (node == repRoot)
                {
                    for (int i = 0; i < reportMan.ReportFolders.Count; i++)
                    {
                        if (!reportMan.ReportFolders[i].IsPrivate || !IsDesignLightMode)
                        {
                            reportMan.ReportFolders[i].AlfaUIBehaviour = AlfaUIReportBehaviourTypes.NotVisible;
                            reportMan.ReportFolders[i].Changed = true;
                        }
                    }
                    for (int i = 0; i < reportMan.Reports.Count; i++)
                    {
                        if (!reportMan.Reports[i].IsPrivate || !IsDesignLightMode)
                        {
                            reportMan.Reports[i].AlfaUIBehaviour = AlfaUIReportBehaviourTypes.NotVisible;
                            reportMan.Reports[i].Changed = true;
                        }
                    }
                    reportMan.SaveIntoDatabase(false);
                    SetReportImage(node);
                    SelectNode(node);
                }
                AlfaMMChangesTracker.SaveMMChangesTracking();
            }
            catch (Exception ex)
            {
                ShowErrorMessage(ev, ex);
            }
        }

        /// <summary>
        /// Same as CmSetFolderSelectorNotVisible, with Visible as the value written.
        /// </summary>
        void CmSetFolderSelectorVisible(PresentationEvent ev)
        {
            try
            {
                AlfaExplNode node = SelectedNode;
                if (node.Tag is AlfaReportFolder)
                {
                    AlfaReportFolder folder = (AlfaReportFolder)node.Tag;
                    AlfaReportFolderArray folders = new AlfaReportFolderArray();
                    folder.GetAllFolders(folders);
                    for (int i = 0; i < folders.Count; i++)
                    {
                        folders[i].AlfaUIBehaviour = AlfaUIReportBehaviourTypes.Visible;
                        folders[i].Changed = true;
                    }
                    AlfaReportArray reports = new AlfaReportArray();
                    folder.GetAllReports(reports);
                    for (int i = 0; i < reports.Count; i++)
                    {
                        reports[i].AlfaUIBehaviour = AlfaUIReportBehaviourTypes.Visible;
                        reports[i].Changed = true;
                    }
                    reportMan.SaveIntoDatabase(false);
                    SetReportImage(node);
                    SelectNode(node);
                }
                else if (node == repRoot)
                {
                    for (int i = 0; i < reportMan.ReportFolders.Count; i++)
                    {
                        if (!reportMan.ReportFolders[i].IsPrivate || !IsDesignLightMode)
                        {
                            reportMan.ReportFolders[i].AlfaUIBehaviour = AlfaUIReportBehaviourTypes.Visible;
                            reportMan.ReportFolders[i].Changed = true;
                        }
                    }
                    for (int i = 0; i < reportMan.Reports.Count; i++)
                    {
                        if (!reportMan.Reports[i].IsPrivate || !IsDesignLightMode)
                        {
                            reportMan.Reports[i].AlfaUIBehaviour = AlfaUIReportBehaviourTypes.Visible;
                            reportMan.Reports[i].Changed = true;
                        }
                    }
                    reportMan.SaveIntoDatabase(false);
                    SetReportImage(node);
                    SelectNode(node);
                }
                AlfaMMChangesTracker.SaveMMChangesTracking();
            }
            catch (Exception ex)
            {
                ShowErrorMessage(ev, ex);
            }
        }

        /// <summary>
        /// Puts reports back into Plan through the same three branches, marks them changed and
        /// saves with false. Unlike activation, it makes no deprecation check and no analysis
        /// refresh follows.
        /// </summary>
        void CmSetStateToPlan(PresentationEvent ev)
        {
            try
            {
                AlfaExplNode node = SelectedNode;
                if (node.Tag is AlfaReport)
                {
                    AlfaReport report = (AlfaReport)node.Tag;
                    report.State = AlfaReport.States.Plan;
                    report.Changed = true;
                    reportMan.SaveIntoDatabase(false);
                    SetReportImage(node);
                    SelectNode(node);
                }
                else if (node.Tag is AlfaReportFolder)
                {
                    AlfaReportFolder folder = (AlfaReportFolder)node.Tag;
                    AlfaReportArray reports = new AlfaReportArray();
                    folder.GetAllReports(reports);
                    for (int i = 0; i < reports.Count; i++)
                    {
                        if (!reports[i].IsPrivate || !IsDesignLightMode)
                        {
                            reports[i].State = AlfaReport.States.Plan;
                            reports[i].Changed = true;
                        }
                    }
                    reportMan.SaveIntoDatabase(false);
                    SetReportImage(node);
                    SelectNode(node);
                }
                else if (node == repRoot)
                {
                    for (int i = 0; i < reportMan.Reports.Count; i++)
                    {
                        if (!reportMan.Reports[i].IsPrivate || !IsDesignLightMode)
                        {
                            reportMan.Reports[i].State = AlfaReport.States.Plan;
                            reportMan.Reports[i].Changed = true;
                        }
                    }
                    reportMan.SaveIntoDatabase(false);
                    SetReportImage(node);
                    SelectNode(node);
                }
                AlfaMMChangesTracker.SaveMMChangesTracking();
            }
            catch (Exception ex)
            {
                ShowErrorMessage(ev, ex);
            }
        }

        /// <summary>
        /// Same branches as CmSetStateToPlan with Retired, but the saves pass true, as activation
        /// does.
        /// </summary>
        void CmSetStateToRetired(PresentationEvent ev)
        {
            try
            {
                AlfaExplNode node = SelectedNode;
                if (node.Tag is AlfaReport)
                {
                    AlfaReport report = (AlfaReport)node.Tag;
                    report.State = AlfaReport.States.Retired;
                    report.Changed = true;
                    reportMan.SaveIntoDatabase(true);
                    SetReportImage(node);
                    SelectNode(node);
                }
                else if (node.Tag is AlfaReportFolder)
                {
                    AlfaReportFolder folder = (AlfaReportFolder)node.Tag;
                    AlfaReportArray reports = new AlfaReportArray();
                    folder.GetAllReports(reports);
                    for (int i = 0; i < reports.Count; i++)
                    {
                        if (!reports[i].IsPrivate || !IsDesignLightMode)
                        {
                            reports[i].State = AlfaReport.States.Retired;
                            reports[i].Changed = true;
                        }
                    }
                    reportMan.SaveIntoDatabase(true);
                    SetReportImage(node);
                    SelectNode(node);
                }
                else if (node == repRoot)
                {
                    for (int i = 0; i < reportMan.Reports.Count; i++)
                    {
                        if (!reportMan.Reports[i].IsPrivate || !IsDesignLightMode)
                        {
                            reportMan.Reports[i].State = AlfaReport.States.Retired;
                            reportMan.Reports[i].Changed = true;
                        }
                    }
                    reportMan.SaveIntoDatabase(true);
                    SetReportImage(node);
                    SelectNode(node);
                }
                AlfaMMChangesTracker.SaveMMChangesTracking();
            }
            catch (Exception ex)
            {
                ShowErrorMessage(ev, ex);
            }
        }

        /// <summary>
        /// In light design mode new folders and reports can be created only in public folders; the
        /// root, and every node outside that mode, allow creation.
        /// </summary>
        internal bool CanCreateNewReportBase()
        {
            if (IsDesignLightMode)
            {
                if (SelectedNode.Tag is AlfaReportFolder folder)
                {
                    return folder.IsPublic;
                }
            }
            return true;
        }

        /// <summary>
        /// Creates "New Folder" inside the selected folder, or at root level from any other node,
        /// registers it with the manager and rebuilds the affected subtree so the new node is
        /// selected. In light design mode the folder is made public and visible after it is added.
        /// </summary>
        void CmNewReportFolder(PresentationEvent ev)
        {
            try
            {
                AlfaExplNode node = SelectedNode;
                AlfaExplNode parentNode = (AlfaExplNode)node.Parent;
                AlfaReportFolder newFolder = new AlfaReportFolder("New Folder");
                // Only ParentName links the new folder into the hierarchy; an empty parent name
                // keeps it at root level.
                if (node.Tag is AlfaReportFolder)
                {
                    newFolder.ParentName = ((AlfaReportFolder)node.Tag).Name;
                }
                newFolder.TechInfo.ChangeTechInfoAsCreated(false);
                reportMan.AddFolder(newFolder);
                if (IsDesignLightMode)
                {
                    newFolder.Accessibility = AlfaAccessibility.Public;
                    newFolder.Visibility = Visibility.Visible;
                }
                SetChanges(newFolder);
                // Inside a folder only that folder's children are rebuilt; from any other node the
                // whole root level is rebuilt, with the new folder as the object to select.
                if (node.Tag is AlfaReportFolder)
                {
                    BuildReportFolderNode(node, newFolder);
                }
                else
                {
                    CreateReportNodes(newFolder);
                }
                // PrepareTreeUpdate gets the parent of the selected node, so the refreshed region
                // includes the node whose children were rebuilt.
                PrepareTreeUpdate(parentNode, newFolder);
            }
            catch (Exception ex)
            {
                ShowErrorMessage(ev, ex);
            }
        }

        /// <summary>
        /// Creates a Query report in Plan named "New Report" under the selected folder, or at root
        /// level from any other node, and rebuilds that part of the tree with the new report
        /// selected.
        /// </summary>
        void CmNewReport(PresentationEvent ev)
        {
            try
            {
                AlfaExplNode node = SelectedNode;
                AlfaExplNode parentNode = (AlfaExplNode)node.Parent;
                string parentFolderName = "";
                if (node.Tag is AlfaReportFolder)
                {
                    parentFolderName = ((AlfaReportFolder)node.Tag).Name;
                }
                AlfaReport newReport = CreateReport("New Report", parentFolderName);
                newReport.TechInfo.ChangeTechInfoAsCreated(false);
                if (node.Tag is AlfaReportFolder)
                {
                    BuildReportFolderNode(node, newReport);
                }
                else
                {
                    CreateReportNodes(newReport);
                }
                PrepareTreeUpdate(parentNode, newReport);
            }
            catch (Exception ex)
            {
                ShowErrorMessage(ev, ex);
            }
        }

        /// <summary>
        /// Creates a Query report with the given name and parent folder name, registers it with the
        /// manager, sets it to Plan and marks it changed. The state is set after AddReport, and
        /// light design mode makes the report public and visible.
        /// </summary>
        internal AlfaReport CreateReport(string aNamePrefix, string aParentName)
        {
            AlfaReport newReport = new AlfaReport(aNamePrefix);
            newReport.ParentName = aParentName;
            newReport.Type = AlfaReport.Types.Query;
            newReport.HelpIndex = "PivotTableAnalysis.html";
            reportMan.AddReport(newReport);
            newReport.State = AlfaReport.States.Plan;
            if (IsDesignLightMode)
            {
                newReport.Accessibility = AlfaAccessibility.Public;
                newReport.Visibility = Visibility.Visible;
            }
            SetChanges(newReport);
            return newReport;
        }

        /// <summary>
        /// Root-level variant with an empty parent name.
        /// </summary>
        internal AlfaReport CreateReport(string aNamePrefix)
        {
            return CreateReport(aNamePrefix, "");
        }

        /// <summary>
        /// Reads each file as a meta-model and merges its reports into reportMan, replacing content
        /// when bReplace is true. When at least one file was read, the tree is rebuilt, refreshed
        /// and a change is recorded; an empty file list changes nothing.
        /// </summary>
        protected override void MergeFromFile(AlfaStrArray files, bool bReplace)
        {
            AlfaViewManager viewMan = ms.ViewManager;
            int nbFiles = 0;
            for (int i = 0; i < files.Count; i++)
            {
                AlfaMetaModel mm = new AlfaMetaModel();
                mm.ReadXml(files[i]);
                reportMan.MergeContent(mm.ReportManager, bReplace, IsDesignMode);
                nbFiles++;
            }
            if (nbFiles > 0)
            {
                RescanTree(repRoot);
                // repRoot is read again after RescanTree, so PrepareTreeUpdate gets the new
                // Reports node and its string Tag.
                PrepareTreeUpdate(repRoot, repRoot.Tag);
                SetChanges(null);
            }
        }

        /// <summary>
        /// Serialises the selected object to UTF-8 XML text and stores it in
        /// ExpandManager.Clipboard. A folder is written with its whole hierarchy, and any other tag
        /// that implements IAlfaXmlSerializable is written on its own; any other tag leaves the
        /// clipboard unchanged.
        /// </summary>
        internal void CmCopy(PresentationEvent ev)
        {
            try
            {
                AlfaExplNode node = SelectedNode;
                if (node.Tag is AlfaReportFolder)
                {
                    AlfaReportFolder folder = (AlfaReportFolder)node.Tag;
                    MemoryStream mStream = new MemoryStream(1024);
                    AlfaXmlWriter aw = new AlfaXmlWriter(mStream, System.Text.Encoding.UTF8);
                    aw.WriteStartDocument();
                    folder.WriteXmlWithHierarchy(aw);
                    aw.WriteEndDocument();
                    aw.Flush();
                    // The writer is flushed before the stream is rewound, so the reader sees the
                    // whole document.
                    mStream.Position = 0;
                    StreamReader sr = new StreamReader(mStream, System.Text.Encoding.UTF8);
                    string sClipboardValue = sr.ReadToEnd();
                    aw.Close();
                    ms.ExpandManager.Clipboard = sClipboardValue;
                }
                else if (node.Tag is IAlfaXmlSerializable)
                {
                    MemoryStream mStream = new MemoryStream(1024);
                    AlfaXmlWriter aw = new AlfaXmlWriter(mStream, System.Text.Encoding.UTF8);
                    aw.WriteStartDocument();
                    ((IAlfaXmlSerializable)node.Tag).WriteXml(aw);
                    aw.WriteEndDocument();
                    aw.Flush();
                    mStream.Position = 0;
                    StreamReader sr = new StreamReader(mStream, System.Text.Encoding.UTF8);
                    string sClipboardValue = sr.ReadToEnd();
                    aw.Close();
                    ms.ExpandManager.Clipboard = sClipboardValue;
                }
            }
            catch (Exception ex)
            {
                ShowErrorMessage(ev, ex);
            }
        }

        /// <summary>
        /// Writes the clipboard text into a memory stream as UTF-8 and parses it with an
        /// XmlTextReader that has DTD processing prohibited, then hands the reader to the paste
        /// routine for the selected node's type. A blank clipboard shows the clipboard error at
        /// once. Errors are wrapped as AlfaSolutionException when they are not one already, and the
        /// stream is closed in every case.
        /// </summary>
        internal void CmPaste(PresentationEvent ev)
        {
            AlfaExplNode node = SelectedNode;
            string clipboard = ms.ExpandManager.Clipboard;
            if (string.IsNullOrWhiteSpace(clipboard))
            {
                ShowClipboardError(ev);
                return;
            }
            MemoryStream mStream = null;
            try
            {
                mStream = new MemoryStream(1024);
                StreamWriter sw = new StreamWriter(mStream, System.Text.Encoding.UTF8);
                sw.Write(clipboard);
                sw.Flush();
                mStream.Position = 0;
                XmlTextReader xmlDef = new XmlTextReader(mStream);
                xmlDef.DtdProcessing = DtdProcessing.Prohibit;

                if (node == repRoot)
                {
                    PasteInReportRoot(ev, xmlDef, node);
                }
                if (node.Tag is AlfaReportFolder)
                {
                    PasteInReportFolder(ev, xmlDef, node);
                }
                if (node.Tag is AlfaReport)
                {
                    PasteInReport(ev, xmlDef, node);
                }
                if (node.Tag is SecondaryViewDef)
                {
                    PasteInSecondaryView(ev, xmlDef, node);
                }
                if (node.Tag is AlfaViewDef)
                {
                    PasteInReportView(ev, xmlDef, node);
                }
                else if (node.Tag is AlfaPresentationDef)
                {
                    PasteInPresentationObject(ev, xmlDef, node);
                }
            }
            catch (Exception ex)
            {
                if (!(ex is AlfaSolutionException))
                    ex = new AlfaSolutionException(ex);
                ShowErrorMessage(ev, ex);
            }
            finally
            {
                if (mStream != null)
                    mStream.Close();
            }
        }

        /// <summary>
        /// Reads every element of the clipboard document; each AlfaReportFolder or AlfaReport
        /// element makes a new root-level object, which is registered and the root level rebuilt
        /// with it selected. A pasted report always starts in Plan. When neither element is found,
        /// the clipboard error is shown.
        /// </summary>
        void PasteInReportRoot(PresentationEvent ev, XmlReader xmlReader, AlfaExplNode aNode)
        {
            bool bIsPasteNotSuccessful = false;
            AlfaExplNode parentNode = (AlfaExplNode)aNode.Parent;
            while (xmlReader.Read())
            {
                if (xmlReader.NodeType == XmlNodeType.Element)
                {
                    if (xmlReader.Name == "AlfaReportFolder")
                    {
                        AlfaReportFolder newFolder = new AlfaReportFolder();
                        newFolder.ReadXml(xmlReader);
                        // The parent name from the source is cleared so the folder lands at root
                        // level.
                        newFolder.ParentName = "";
                        newFolder.TechInfo.ChangeTechInfoAsCreated(false);
                        reportMan.AddFolder(newFolder);
                        SetChanges(newFolder);
                        if (IsDesignLightMode)
                        {
                            newFolder.Accessibility = AlfaAccessibility.Public;
                            newFolder.Visibility = Visibility.Visible;
                            // In light design mode the folder's accessibility is also propagated
                            // to its contents.
                            newFolder.PropagateAccessibility();
                        }
                        CreateReportNodes(newFolder);
                        PrepareTreeUpdate(parentNode, newFolder);
                        bIsPasteNotSuccessful = true;
                    }
                    else if (xmlReader.Name == "AlfaReport")
                    {
                        AlfaReport newReport = new AlfaReport("New Report");
                        newReport.ReadXml(xmlReader);
                        newReport.ParentName = "";
                        newReport.TechInfo.ChangeTechInfoAsCreated(false);
                        reportMan.AddReport(newReport);
                        newReport.State = AlfaReport.States.Plan;
                        SetChanges(newReport);
                        if (IsDesignLightMode)
                        {
                            newReport.Accessibility = AlfaAccessibility.Public;
                            newReport.Visibility = Visibility.Visible;
                        }
                        CreateReportNodes(newReport);
                        PrepareTreeUpdate(parentNode, newReport);
                        bIsPasteNotSuccessful = true;
                    }
                }
            }
            if (!bIsPasteNotSuccessful)
            {
                ShowClipboardError(ev);
                return;
            }
        }

        /// <summary>
        /// Like the root paste, but new objects take the selected folder's name as parent, and only
        /// the folder's children are rebuilt. Pasted subfolders receive a copy of the target
        /// folder's tech info, which is then touched, while pasted reports are marked as created.
        /// </summary>
        void PasteInReportFolder(PresentationEvent ev, XmlReader xmlReader, AlfaExplNode aNode)
        {
            AlfaExplNode parentNode = (AlfaExplNode)aNode.Parent;
            AlfaReportFolder folder = (AlfaReportFolder)aNode.Tag;
            // The target folder's tech info is copied once, and each pasted subfolder gets its own
            // copy of that.
            IxviDexInfo ti = new IxviDexInfo(folder.TechInfo);
            bool bIsPasteNotSuccessfull = false;
            while (xmlReader.Read())
            {
                if (xmlReader.NodeType == XmlNodeType.Element)
                {
                    if (xmlReader.Name == "AlfaReportFolder")
                    {
                        AlfaReportFolder newFolder = new AlfaReportFolder();
                        newFolder.ReadXml(xmlReader);
                        newFolder.ParentName = folder.Name;
                        newFolder.TechInfo = new IxviDexInfo(ti);
                        newFolder.TechInfo.ChangeTechInfo();
                        reportMan.AddFolder(newFolder);
                        SetChanges(newFolder);
                        if (IsDesignLightMode)
                        {
                            newFolder.Accessibility = AlfaAccessibility.Public;
                            newFolder.Visibility = Visibility.Visible;
                            newFolder.PropagateAccessibility();
                        }
                        BuildReportFolderNode(aNode, newFolder);
                        PrepareTreeUpdate(parentNode, newFolder);
                        bIsPasteNotSuccessfull = true;
                    }
                    else if (xmlReader.Name == "AlfaReport")
                    {
                        AlfaReport newReport = new AlfaReport("New Report");
                        newReport.ReadXml(xmlReader);
                        newReport.ParentName = folder.Name;
                        newReport.TechInfo.ChangeTechInfoAsCreated(false);
                        reportMan.AddReport(newReport);
                        newReport.State = AlfaReport.States.Plan;
                        SetChanges(newReport);
                        if (IsDesignLightMode)
                        {
                            newReport.Accessibility = AlfaAccessibility.Public;
                            newReport.Visibility = Visibility.Visible;
                        }
                        BuildReportFolderNode(aNode, newReport);
                        PrepareTreeUpdate(parentNode, newReport);
                        bIsPasteNotSuccessfull = true;
                    }
                }
            }
            if (!bIsPasteNotSuccessfull)
            {
                ShowClipboardError(ev);
                return;
            }
        }

        /// <summary>
        /// Handles two elements. An AlfaReport replaces the selected report's definition in place;
        /// a SecondaryViewDef adds a secondary view under a unique name. On replacement the report
        /// keeps its name, parent name and tech info and returns to Plan, so its node stays in the
        /// same place in the tree.
        /// </summary>
        void PasteInReport(PresentationEvent ev, XmlReader xmlReader, AlfaExplNode aNode)
        {
            AlfaExplNode parentNode = (AlfaExplNode)aNode.Parent;
            AlfaReport report = (AlfaReport)aNode.Tag;
            bool bIsPasteNotSuccessfull = false;
            while (xmlReader.Read())
            {
                if (xmlReader.NodeType == XmlNodeType.Element)
                {
                    if (xmlReader.Name == "AlfaReport")
                    {
                        // Name, parent and tech info are saved before ReadXml, because ReadXml
                        // reads the clipboard definition into this same object.
                        string name = report.Name;
                        string parent = report.ParentName;
                        IxviDexInfo ti = new IxviDexInfo(report.TechInfo);
                        report.ReadXml(xmlReader);
                        report.TechInfo.Set(ti);
                        report.TechInfo.ChangeTechInfo();
                        report.Name = name;
                        report.ParentName = parent;
                        report.State = AlfaReport.States.Plan;
                        SetChanges(report);
                        bIsPasteNotSuccessfull = true;
                        if (IsDesignLightMode)
                        {
                            report.Accessibility = AlfaAccessibility.Public;
                            report.Visibility = Visibility.Visible;
                        }
                        BuildReportNode(aNode, report);
                        PrepareTreeUpdate(parentNode, report);
                    }
                    if (xmlReader.Name == "SecondaryViewDef")
                    {
                        SecondaryViewDef view = new SecondaryViewDef(report);
                        view.ReadXml(xmlReader);
                        // The report makes a clashing name unique, starting from the name read
                        // from the clipboard.
                        view.Name = report.GetUniqueSecondaryViewName(view.Name);
                        report.SecondaryViews.Add(view);
                        SetChanges(report);
                        bIsPasteNotSuccessfull = true;
                        BuildReportNode(aNode, report);
                        PrepareTreeUpdate(parentNode, report);
                    }
                }
            }
            if (!bIsPasteNotSuccessfull)
            {
                ShowClipboardError(ev);
                return;
            }
        }

        /// <summary>
        /// Replaces the selected secondary view's definition with the first SecondaryViewDef
        /// element found, keeps the view's old name, marks the report changed and returns at once.
        /// The parent node must hold the report. The name is restored after reading, so the node
        /// text still matches and nothing is rebuilt; without such an element the clipboard error
        /// is shown.
        /// </summary>
        void PasteInSecondaryView(PresentationEvent ev, XmlReader xmlReader, AlfaExplNode aNode)
        {
            AlfaExplNode parentNode = (AlfaExplNode)aNode.Parent;
            SecondaryViewDef sv = (SecondaryViewDef)aNode.Tag;
            AlfaReport report = (AlfaReport)parentNode.Tag;
            string viewName = sv.Name;
            bool bIsPasteNotSuccessfull = false;
            while (xmlReader.Read())
            {
                if (xmlReader.NodeType == XmlNodeType.Element)
                {
                    if (xmlReader.Name == "SecondaryViewDef")
                    {
                        sv.ReadXml(xmlReader);
                        sv.Name = viewName;
                        SetChanges(report);
                        return;
                    }
                }
            }
            if (!bIsPasteNotSuccessfull)
            {
                ShowClipboardError(ev);
                return;
            }
        }

        /// <summary>
        /// Handles three elements: AlfaPresentationObject replaces the selected object's
        /// definition, Button appends a button, and Item adds an item. Each pasted part rebuilds
        /// the node's children with the new object selected.
        /// </summary>
        void PasteInPresentationObject(PresentationEvent ev, XmlReader xmlReader, AlfaExplNode aNode)
        {
            AlfaExplNode parentNode = (AlfaExplNode)aNode.Parent;
            AlfaReport report = GetReportFromNode(aNode);
            if (!(aNode.Tag is AlfaPresentationDef))
                return;
            AlfaPresentationDef presentation = (AlfaPresentationDef)aNode.Tag;
            bool bIsPasteNotSuccessfull = false;
            while (xmlReader.Read())
            {
                if (xmlReader.NodeType == XmlNodeType.Element)
                {
                    if (xmlReader.Name == "AlfaPresentationObject")
                    {
                        presentation.ReadXml(xmlReader);
                        SetChanges(report);
                        bIsPasteNotSuccessfull = true;
                        BuildPresentationObject(aNode, presentation);
                        PrepareTreeUpdate(parentNode, presentation);
                    }
                    if (xmlReader.Name == "Button")
                    {
                        AlfaButton button = new AlfaButton();
                        button.ReadXml(xmlReader);
                        presentation.Buttons.Add(button);
                        SetChanges(report);
                        bIsPasteNotSuccessfull = true;
                        BuildPresentationObject(aNode, button);
                        PrepareTreeUpdate(aNode, button);
                    }
                    if (xmlReader.Name == "Item")
                    {
                        AlfaPresentationItemDef item = new AlfaPresentationItemDef();
                        item.ReadXml(xmlReader);
                        // One item per class name is kept. Example: pasting an item for class
                        // "Order" when one already exists removes the old one and appends the new,
                        // so the item count stays the same.
                        AlfaPresentationItemDef existedItem = presentation.Items.FindByName(item.ClassName);
                        if (existedItem != null)
                        {
                            presentation.Items.RemoveObject(existedItem);
                        }
                        presentation.Items.Add(item);
                        SetChanges(report);
                        bIsPasteNotSuccessfull = true;
                        BuildPresentationObject(aNode, item);
                        PrepareTreeUpdate(aNode, item);
                    }
                }
            }
            if (!bIsPasteNotSuccessfull)
            {
                ShowClipboardError(ev);
                return;
            }
        }

        /// <summary>
        /// Reads each AlfaView element into the selected view itself, links it back to the owning
        /// report through OwnerTag and rebuilds the view node.
        /// </summary>
        void PasteInReportView(PresentationEvent ev, XmlReader xmlReader, AlfaExplNode aNode)
        {
            AlfaReport report = GetReportFromNode(aNode);
            if (!(aNode.Tag is AlfaViewDef))
                return;
            AlfaViewDef view = (AlfaViewDef)aNode.Tag;
            bool bIsPasteNotSuccessfull = false;
            while (xmlReader.Read())
            {
                if (xmlReader.NodeType == XmlNodeType.Element)
                {
                    if (xmlReader.Name == "AlfaView")
                    {
                        view.ReadXml(xmlReader);
                        // OwnerTag is set after ReadXml, so the owner is the report above this
                        // node whatever the clipboard held.
                        view.OwnerTag = report;
                        BuildReportViewNode(aNode, view);
                        SetChanges(report);
                        PrepareTreeUpdate(aNode, view);
                        bIsPasteNotSuccessfull = true;
                    }
                }
            }
            if (!bIsPasteNotSuccessfull)
            {
                ShowClipboardError(ev);
                return;
            }
        }

        /// <summary>
        /// Marks as changed all folders and reports for repRoot, a folder recursively, or a single
        /// report, and saves with true; only the root branch also saves change tracking. A node of
        /// any other kind still gets the success message without any save.
        /// </summary>
        public void CmUpdateReportTranslation(PresentationEvent ev)
        {
            try
            {
                AlfaExplNode node = SelectedNode;
                if (node == repRoot)
                {
                    for (int i = 0; i < reportMan.ReportFolders.Count; i++)
                        reportMan.ReportFolders[i].Changed = true;

                    for (int i = 0; i < reportMan.Reports.Count; i++)
                        reportMan.Reports[i].Changed = true;

                    reportMan.SaveIntoDatabase(true);
                    AlfaMMChangesTracker.SaveMMChangesTracking();
                }
                else if (node.Tag is AlfaReportFolder)
                {
                    (node.Tag as AlfaReportFolder).SetChangedRecursive();
                    reportMan.SaveIntoDatabase(true);
                }
                else if (node.Tag is AlfaReport)
                {
                    (node.Tag as AlfaReport).Changed = true;
                    reportMan.SaveIntoDatabase(true);
                }
                ShowInfoMessage(ev, Tr.Translate("The translation has been successfully updated."));
            }
            catch (Exception ex)
            {
                ShowErrorMessage(ev, ex);
            }
        }

        /// <summary>
        /// Creates the SQL view for the selected report and, when a template is set, runs the
        /// template's creation method. A failure in the template step is kept and shown only as an
        /// information message after the tree is rebuilt, so the SQL view stays in place.
        /// </summary>
        public void CmCreateSqlReportView(PresentationEvent ev)
        {
            try
            {
                AlfaExplNode node = SelectedNode;
                AlfaReport report = node.Tag as AlfaReport;
                AlfaViewDef view = report.CreateSqlReportView(ms);
                Exception createSemanticAnalyzerViewException = null;
                // A template made only of spaces passes this test; CreateReportViewFromTemplate
                // then trims it and returns without doing anything.
                if (report.Template != "")
                {
                    try
                    {
                        CreateReportViewFromTemplate(report);
                    }
                    catch (Exception ex)
                    {
                        createSemanticAnalyzerViewException = ex;
                    }
                }
                view.OwnerTag = report;
                SetChanges(report);
                BuildReportNode(node, view);
                PrepareTreeUpdate(node, view);
                if (createSemanticAnalyzerViewException != null)
                    ShowInfoMessage(ev, createSemanticAnalyzerViewException.Message);
            }
            catch (Exception ex)
            {
                if (!(ex is AlfaSolutionException)) ex = new AlfaSolutionException(ex);
                ShowErrorMessage(ev, ex);
            }
        }

        /// <summary>
        /// Runs the template's creation method first, then uses the report's view if one now exists
        /// and otherwise creates a configured view. Unlike the SQL variant, a template failure
        /// stops the command and is shown as an error.
        /// </summary>
        public void CmCreateCustomReportView(PresentationEvent ev)
        {
            try
            {
                AlfaExplNode node = SelectedNode;
                AlfaReport report = node.Tag as AlfaReport;
                if (report.Template != "")
                {
                    CreateReportViewFromTemplate(report);
                }
                AlfaViewDef view = report.ViewDef;
                // A view is created only when ViewDef is still null, so a view the template method
                // set is not replaced.
                if (view == null)
                    view = report.CreateCustomReportView(ms);
                view.OwnerTag = report;
                SetChanges(report);
                BuildReportNode(node, view);
                PrepareTreeUpdate(node, view);
            }
            catch (Exception ex)
            {
                if (!(ex is AlfaSolutionException)) ex = new AlfaSolutionException(ex);
                ShowErrorMessage(ev, ex);
            }
        }

        /// <summary>
        /// Builds the report's view by invoking a static method named by the report's template
        /// through reflection. It reads templates through a separate manager so that the designer's
        /// own reportMan is left unchanged. An empty template name or an empty CreateViewMethod
        /// returns quietly. A missing assembly, class or method throws a TorlafenSolutionException
        /// naming the part that could not be resolved.
        /// </summary>
        void CreateReportViewFromTemplate(AlfaReport aReport)
        {
            // This manager is only used to read the templates; never use it to save into the database.
            AlfaReportManager man = new AlfaReportManager(ms);
            man.ReadFromDatabaseForRuntime();
            string templateName = aReport.Template.Trim();
            if (string.IsNullOrEmpty(templateName))
                return;
            string method = man.Templates.FindByName(templateName)?.CreateViewMethod;
            if (string.IsNullOrEmpty(method))
                return;
            // The decoder yields the assembly, class and method names, which are resolved in turn
            // below.
            var (assemblyName, className, methodName) = AlfaReportManager.DecodeCreateViewMethodName(method);
            var assembly = ms.AssemblyManager.GetAssembly(assemblyName);
            if (assembly == null)
                throw new AlfaSolutionException(string.Format(Tr.Translate("Cannot find the assembly {0}"), assemblyName));
            var classType = assembly.GetType(className);
            if (classType == null)
                throw new AlfaSolutionException(string.Format(Tr.Translate("Cannot find the class {0} in assembly {1}"), className, assemblyName));
            // Static methods are found whether public or not; instance methods are never found.
            var methodInfo = classType.GetMethod(methodName, System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
            if (methodInfo == null)
                throw new AlfaSolutionException(string.Format(Tr.Translate("Cannot find the method {0} in class {1}"), methodName, className));
            // The method is called with no target and two arguments, ms and the report, so its
            // parameters must accept exactly these; a mismatch throws from Invoke, and an
            // exception thrown inside the method arrives wrapped in a TargetInvocationException.
            methodInfo.Invoke(null, new object[] { ms, aReport });
        }

        /// <summary>
        /// Adds a new presentation object named "PO_" plus a new GUID to the selected view, so the
        /// name does not clash with existing ones, and rebuilds the view node with the new object
        /// selected.
        /// </summary>
        public void CmCreatePresentationObject(PresentationEvent ev)
        {
            try
            {
                AlfaExplNode node = SelectedNode;
                AlfaReport report = GetReportFromNode(node);
                AlfaViewDef view = node.Tag as AlfaViewDef;
                AlfaPresentationDef presentation = new AlfaPresentationDef();
                presentation.Name = "PO_" + AlfaGuid.New();
                view.PresentationObjects.Add(presentation);
                SetChanges(report);
                BuildReportViewNode(node, presentation);
                PrepareTreeUpdate(node, presentation);
            }
            catch (Exception ex)
            {
                ShowErrorMessage(ev, ex);
            }
        }

        /// <summary>
        /// Appends a button whose name and caption are a free "MenuItem" name, then rebuilds the
        /// presentation object's children with the new button selected.
        /// </summary>
        public void CmNewPresentationButton(PresentationEvent ev)
        {
            try
            {
                AlfaExplNode node = SelectedNode;
                AlfaReport report = GetReportFromNode(node);
                AlfaPresentationDef presentation = node.Tag as AlfaPresentationDef;
                AlfaButton newButton = new AlfaButton();
                // The default name is based on the count. For example, with 2 buttons the new one
                // is "MenuItem3"; if that name is taken, the number is raised until it is free.
                int ind = presentation.Buttons.Count + 1;
                while (presentation.Buttons.FindByName("MenuItem" + ind) != null)
                    ind++;
                newButton.Name = "MenuItem" + ind;
                newButton.Caption = newButton.Name;
                presentation.Buttons.Add(newButton);

                SetChanges(report);
                BuildPresentationObject(node, newButton);
                PrepareTreeUpdate(node, newButton);
            }
            catch (Exception ex)
            {
                ShowErrorMessage(ev, ex);
            }
        }

        /// <summary>
        /// Reads the class name from the "String" value of tmpInstance, not from the event, and
        /// refuses a class that already has an item by throwing AlfaAfterEditException. Otherwise
        /// it adds an item for that class and rebuilds the node with the item selected.
        /// </summary>
        public void CmNewPresentationItem(PresentationEvent ev)
        {
            if (SelectedNode == null)
                return;
            try
            {
                AlfaExplNode node = SelectedNode;
                AlfaReport report = GetReportFromNode(node);

                AlfaModelSource ms = ModelSource;
                AlfaPresentationDef presentation = (AlfaPresentationDef)node.Tag;

                string classStr = ms.Context.GetStrValue(tmpInstance, "String");
                if (presentation.Items.FindByName(classStr) != null)
                {
                    throw new AlfaAfterEditException(Tr.Translate("The presentation object item already exists for the selected object class."));
                }
                AlfaPresentationItemDef item = new AlfaPresentationItemDef(classStr);
                presentation.Items.Add(item);

                SetChanges(report);
                BuildPresentationObject(node, item);
                PrepareTreeUpdate(node, item);
            }
            catch (Exception ex)
            {
                ShowErrorMessage(ev, ex);
            }
        }

        /// <summary>
        /// Adds a sub-menu item to the selected button, named from the menu item count plus one;
        /// for example "MenuItem3" when the button has two. No free-name search is made here.
        /// </summary>
        void CmNewPresentationButtonMenuItem(PresentationEvent ev)
        {
            if (SelectedNode == null)
                return;
            try
            {
                AlfaExplNode node = SelectedNode;
                AlfaReport report = GetReportFromNode(node);
                AlfaButton button = (AlfaButton)node.Tag;
                AlfaButton newButton = new AlfaButton(button.ClassName);
                newButton.Name = "MenuItem" + (button.MenuItems.Count + 1);
                newButton.Caption = newButton.Name;
                // The object returned by CreateChildButton takes the place of newButton, so the
                // node and the selection use the object the parent button now holds.
                newButton = button.CreateChildButton(newButton);
                CreatePOButtonNode(node, newButton, newButton);

                SetChanges(report);
                PrepareTreeUpdate(node, newButton);
            }
            catch (Exception ex)
            {
                ShowErrorMessage(ev, ex);
            }
        }

        /// <summary>
        /// Adds a separator child to the selected button: caption "-" so SetPOButtonNodeProperties
        /// shows the separator picture, no operation, no transaction, and a name such as "Sep3" for
        /// a button with two menu items.
        /// </summary>
        void CmNewPresentationButtonMenuSeparator(PresentationEvent ev)
        {
            if (SelectedNode == null)
                return;
            try
            {
                AlfaExplNode node = SelectedNode;
                AlfaReport report = GetReportFromNode(node);
                AlfaButton button = (AlfaButton)node.Tag;
                AlfaButton newSep = new AlfaButton();
                newSep.Transaction = false;
                newSep.Operation = ButtonOperation.None;
                newSep.Name = "Sep" + (button.MenuItems.Count + 1);
                newSep.Caption = "-";
                newSep = button.CreateChildButton(newSep);
                CreatePOButtonNode(node, newSep, newSep);

                SetChanges(report);
                PrepareTreeUpdate(node, newSep);
            }
            catch (Exception ex)
            {
                ShowErrorMessage(ev, ex);
            }
        }

        /// <summary>
        /// Opens the publication control dialog as an edit event; the control is added by the
        /// dialog's completion handling, not here.
        /// </summary>
        public void CmAddPublicationControl(PresentationEvent ev)
        {
            CreateEditEvent(ev, "CmAddPublicationControl", "PublicationControlDialog", DefaultEditorType.Undefined);
        }

        /// <summary>
        /// Offers every publication not yet attached to the report as the selector range in
        /// Globals, clears StringArray on tmpInstance so the dialog starts empty, and opens the
        /// multi-selector. The report comes from the selected report node, or from the parent of a
        /// selected Publications folder. Example: with publications A, B and C and A attached, the
        /// range is B and C.
        /// </summary>
        public void CmAttachPublication(PresentationEvent ev)
        {
            AlfaReport report = null;
            AlfaExplNode node = null;
            if (SelectedNode.Tag is AlfaReport)
            {
                node = SelectedNode;
            }
            else
            {
                if (IsNodePublicationFolder(SelectedNode))
                {
                    node = (AlfaExplNode)SelectedNode.Parent;
                }
            }
            report = ((AlfaReport)node.Tag);
            AlfaStrArray range = new AlfaStrArray();
            AlfaPublicationDefArray publications = ms.PublicationManager.Publications;
            for (int i = 0; i < publications.Count; i++)
            {
                AlfaPublicationDef pub = publications[i];
                if (!report.PublicationDefs.Contains(pub.Name))
                {
                    range.Add(pub.Name);
                }
            }
            Globals["PM_Selector_Range"] = range;
            tmpInstance.ClearValue("StringArray", false);
            CreateEditEvent(ev, "CmAttachPublication", "PM_Multi_Selector", DefaultEditorType.Undefined);
        }

        /// <summary>
        /// Run on the Publications folder node: clears the parent report's publication names and
        /// rebuilds its Publications folder, which then remains as an empty node.
        /// </summary>
        void CmDetachAllPublications(PresentationEvent ev)
        {
            if (SelectedNode == null)
                return;
            try
            {
                AlfaExplNode node = SelectedNode;

                AlfaExplNode parentNode = (AlfaExplNode)SelectedNode.Parent;
                AlfaReport report = parentNode.Tag as AlfaReport;

                report.PublicationDefs.Clear();
                SetChanges(report);
                BuildPublicationSubNodes(parentNode, false);
                PrepareTreeUpdate(node, node.Tag);
            }
            catch (Exception ex)
            {
                ShowErrorMessage(ev, ex);
            }
        }

        /// <summary>
        /// Removes the publication's name from the owning report and removes its node, then selects
        /// the Publications folder, which stays even when it becomes empty.
        /// </summary>
        void CmDetachPublication(PresentationEvent ev)
        {
            AlfaReport report = GetReportFromNode(SelectedNode);
            AlfaPublicationDef pd = (AlfaPublicationDef)SelectedNode.Tag;

            report.PublicationDefs.Remove(pd.Name);
            SetChanges(report);
            AlfaExplNode parentNode = (AlfaExplNode)SelectedNode.Parent;
            SelectedNode.Remove();
            SelectNode(parentNode);
        }

        /// <summary>
        /// Adds a secondary view to the selected report. The name is asked from the report after
        /// the view is added, with an empty hint, and is also used as caption; the report node is
        /// then rebuilt with the view selected.
        /// </summary>
        void CmAddSecondaryView(PresentationEvent ev)
        {
            AlfaExplNode node = SelectedNode;
            AlfaReport report = (AlfaReport)node.Tag;
            SecondaryViewDef view = new SecondaryViewDef(report);
            report.SecondaryViews.Add(view);
            view.Name = report.GetUniqueSecondaryViewName("");
            view.Caption = view.Name;
            SetChanges(report);
            BuildReportNode(node, view);
            PrepareTreeUpdate(node, view);
        }

        /// <summary>
        /// Exports the root (all folders and all reports), a folder with its hierarchy, or a single
        /// report. The output is wrapped in a BriritorReports element in a timestamped temporary
        /// file. The file is then sent to the client.
        /// </summary>
        void CmSaveAs(PresentationEvent ev)
        {
            try
            {
                AlfaExplNode node = SelectedNode;
                // Folder and report nodes use their own name, while repRoot and any other node use
                // the plural default, so the first value is always replaced.
                string fileName = "BriritorReport";
                if (node.Tag is AlfaReportBase)
                {
                    fileName = ((AlfaReportBase)node.Tag).Name;
                }
                else
                {
                    fileName = "BriritorReports";
                }
                // The name gets a time part and an xml extension, and the file is placed under the
                // runtime's temporary path.
                fileName = Utils.CreateFileNameWithTime(fileName, "xml");
                fileName = Path.Combine(AlfaRunTimeEnv.TmpPhysicalPath, fileName);
                using (var outputStream = StartDownloadOperation(fileName, out string fileNameOnClient))
                {
                    // The writer writes to the file by its path, not to outputStream, and
                    // CompleteDownloadOperation is then given that file name.
                    AlfaXmlWriter xw = new AlfaXmlWriter(fileName, System.Text.Encoding.UTF8);
                    xw.WriteStartDocument();
                    xw.WriteStartElement("BriritorReports");
                    if (node == repRoot)
                    {
                        // For repRoot every folder and every report the manager holds is written
                        // one after another with WriteXml, while a folder node is written with
                        // WriteXmlWithHierarchy.
                        for (int i = 0; i < reportMan.ReportFolders.Count; i++)
                        {
                            reportMan.ReportFolders[i].WriteXml(xw);
                        }
                        for (int i = 0; i < reportMan.Reports.Count; i++)
                        {
                            reportMan.Reports[i].WriteXml(xw);
                        }
                    }
                    else if (node.Tag is AlfaReportFolder)
                    {
                        ((AlfaReportFolder)node.Tag).WriteXmlWithHierarchy(xw);
                    }
                    else if (node.Tag is AlfaReport)
                    {
                        ((AlfaReport)node.Tag).WriteXml(xw);
                    }
                    xw.WriteEndElement();
                    xw.WriteEndDocument();
                    // The writer is closed before the download is completed, so the file is
                    // complete when it is handed over.
                    xw.Close();
                    CompleteDownloadOperation(ev, "CmSaveAs", fileName, fileNameOnClient);
                }
            }
            catch (Exception ex)
            {
                if (!(ex is AlfaSolutionException))
                    ex = new AlfaSolutionException(ex);
                ShowErrorMessage(ev, ex);
            }
        }

        /// <summary>
        /// Prepares a property selector over all classes available in the model and opens it. The
        /// selector data is kept in Globals under "classpropertyselectordlg", where
        /// CmSemAnAddPropertiesImpl reads the selection back.
        /// </summary>
        public void CmSemAnAddProperties(PresentationEvent ev)
        {
            var availableClassesWithCaption = AlfaReportClassPropertiesUsageInfo.GetAvailableClassesListWithCaptions(ms);
            var cpssData = new ClassPropertySelectorData(Tr.Translate("Select Properties"), availableClassesWithCaption, new AlfaPropPickerFilter(), true);
            Globals["classpropertyselectordlg"] = cpssData;
            CreateEditEvent(ev, "CmSemAnAddProperties", "ClassPropertySelectorWithSearchDialog", DefaultEditorType.Undefined);
        }

        /// <summary>
        /// Same as CmSemAnAddProperties, but limited to the class of the selected class entry and
        /// filtered by the usage info's properties filter.
        /// </summary>
        public void CmSemAnAddSingleClassProperties(PresentationEvent ev)
        {
            AlfaReportClassPropertiesUsageInfo.ReportClassUsageInfo curClassUsageInfo = (AlfaReportClassPropertiesUsageInfo.ReportClassUsageInfo)SelectedNode.Tag;
            AlfaClass newClass = ms.FindClassByName(curClassUsageInfo.ClassName);
            var availableClassesWithCaption = AlfaReportClassPropertiesUsageInfo.GetAvailableClassesListWithCaptions(newClass.ToEnumerable());
            var cpssData = new ClassPropertySelectorData(Tr.Translate("Select Properties"), availableClassesWithCaption, AlfaReportClassPropertiesUsageInfo.PropertiesFilter, true);

            Globals["classpropertyselectordlg"] = cpssData;
            CreateEditEvent(ev, "CmSemAnAddSingleClassProperties", "ClassPropertySelectorWithSearchDialog", DefaultEditorType.Undefined);
        }

        /// <summary>
        /// Adds each selected property to the usage info held by aUsageInfoNode. Results are
        /// combined with |=, so every property is tried and a single success is enough to mark the
        /// report changed and rebuild the analysis subtree. If no selector data is found, it
        /// returns quietly.
        /// </summary>
        void CmSemAnAddPropertiesImpl(PresentationEvent ev, AlfaExplNode aUsageInfoNode)
        {
            ClassPropertySelectorData cpssData = Globals["classpropertyselectordlg"] as ClassPropertySelectorData;
            if (cpssData == null) return;

            bool atLeastOnePropertyAdded = false;
            var usageInfo = (AlfaReportClassPropertiesUsageInfo)aUsageInfoNode.Tag;
            foreach (var queryProperty in cpssData.GetSelection())
                atLeastOnePropertyAdded |= usageInfo.AddProperty(ms.FindClassByName(queryProperty.ClassName), queryProperty.Name);

            if (atLeastOnePropertyAdded)
            {
                // The usage-info node sits directly under its report node, so the parent's Tag is
                // the report passed to SetChanges.
                SetChanges(aUsageInfoNode.Parent.Tag);
                RebuildSemanticAnalyzerSubnodes();
            }
        }

        /// <summary>
        /// Removes a class entry from the usage info; the tree and the report change only when
        /// RemoveClass reports success. The report is two levels up from the class node.
        /// </summary>
        void CmSemAnRemoveClass(PresentationEvent ev)
        {
            AlfaExplNode node = SelectedNode;
            AlfaReportClassPropertiesUsageInfo.ReportClassUsageInfo aClassInfo = node.Tag as AlfaReportClassPropertiesUsageInfo.ReportClassUsageInfo;
            AlfaExplNode parentNode = (AlfaExplNode)node.Parent;
            AlfaReportClassPropertiesUsageInfo usageInfo = parentNode.Tag as AlfaReportClassPropertiesUsageInfo;

            if ((aClassInfo == null) || (usageInfo == null))
                return;

            if (usageInfo.RemoveClass(aClassInfo.ClassName))
            {
                SetChanges(parentNode.Parent.Tag);

                SelectNode(parentNode);
                node.Remove();
                PrepareTreeUpdate(parentNode, usageInfo);
            }
        }

        /// <summary>
        /// Removes a property entry when RemoveProperty reports success. The report is three levels
        /// up: property, class, usage info, report.
        /// </summary>
        void CmSemAnRemoveProperty(PresentationEvent ev)
        {
            AlfaExplNode node = SelectedNode;
            AlfaReportClassPropertiesUsageInfo.ReportPropertyUsageInfo aPropInfo = node.Tag as AlfaReportClassPropertiesUsageInfo.ReportPropertyUsageInfo;
            AlfaExplNode parentNode = (AlfaExplNode)node.Parent;
            AlfaReportClassPropertiesUsageInfo.ReportClassUsageInfo aClassInfo = parentNode.Tag as AlfaReportClassPropertiesUsageInfo.ReportClassUsageInfo;
            AlfaReportClassPropertiesUsageInfo usageInfo = parentNode.Parent.Tag as AlfaReportClassPropertiesUsageInfo;

            if ((aPropInfo == null) || (aClassInfo == null) || (usageInfo == null))
                return;

            if (usageInfo.RemoveProperty(aClassInfo.ClassName, aPropInfo.PropertyName))
            {
                SetChanges(parentNode.Parent.Parent.Tag);

                SelectNode(parentNode);
                node.Remove();
                PrepareTreeUpdate(parentNode, aClassInfo);
            }
        }

        /// <summary>
        /// Views and presentation objects are owned by the report above the selected node, found by
        /// walking up from SelectedNode and not from the definition itself; other definitions have
        /// no owner.
        /// </summary>
        public override object GetEmbeddedObjectOwner(IDefAttributes aDef)
        {
            bool isViewOrPresentationDef = aDef is AlfaViewDef || aDef is AlfaPresentationDef;
            return isViewOrPresentationDef ? GetReportFromNode(SelectedNode) : null;
        }

        /// <summary>
        /// Overridden with an empty body, so completing an assistant started from this designer
        /// does nothing in this class.
        /// </summary>
        protected override void StartAssistant_Complete(PresentationEvent e)
        {
        }

        #endregion
    }
}
