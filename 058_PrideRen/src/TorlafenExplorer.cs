using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using QuanoLix;
using AlfaCore;
using MibeNor;


namespace PrideRen
{
    public class AlfaExplorer : AlfaCodeHandler, IAlfaExplorer
    {
        /// <summary>
        /// Der aktuelle ModelSource.
        /// </summary>
        private AlfaModelSource ms = null;

        /// <summary>
        /// Die Explorer-Definition. Sie legt fest wie der Exploer sich vehlaten soll.
        /// </summary>
        private AlfaExplorerDef explDef = null;

        /// <summary>
        /// Der Wurzelknoten der Baumstruktur des Explorers. Der Wurzelknoten wird vom Explorer verwaltet.
        /// </summary>
        public AlfaExplNode rootNode = new AlfaExplNode();

        /// <summary>
        /// Der selektierte Knoten von allen Explorer-Knoten.
        /// </summary>
        private AlfaExplNode selectedNode = null;

        /// <summary>
        /// Die ausgewählte Instanz.
        /// </summary>
        private AlfaInstance rootInstance = null;

        /// <summary>
        /// Diese Liste die die ausgewählten Instanzen speichert.
        /// </summary>
        private AlfaRefArray selection = new AlfaRefArray();

        /// <summary>
        /// Der Status der letzten Operation (Fehler).
        /// </summary>
        private ErrorState errorState = new ErrorState();

        /// <summary>
        /// Der Name dieses Explorer Elements.
        /// </summary>
        private string name = "";

        private AlfaGlobalVars globals = new AlfaGlobalVars("Explorer");

        private AlfaPresentationObject presObject = null;

        private Hashtable classIconHash = new Hashtable();
        private AlfaExplorerSearchManager searchMngr = new AlfaExplorerSearchManager();

        private bool bRestoreSelection = true;

        /// <summary>
        /// Der Konstruktor.
        /// </summary>
        /// <param name="aMS">Das Modellsource-Objekt.</param>
        /// <param name="anExplDef">Die Definition des Explorer-Elements.</param>
        public AlfaExplorer(AlfaModelSource aMS, AlfaExplorerDef anExplDef)
        {
            name = anExplDef.Name;
            ms = aMS;
            searchMngr.AutoWildCard = ms.SearchManager.AutoWildCard;
            explDef = anExplDef;
            rootNode.Text = Tr.TranslateMM(explDef.Caption);
            if (explDef.ContextClass != "")
            {
                // With a context class, the root is bound to an instance of it: the first existing
                // instance, or a temporary one when none exists. Its Name is then overwritten with
                // the translated caption.
                AlfaClass cls = ms.FindClassByName(explDef.ContextClass);
                if (cls != null)
                {
                    AlfaInstArray instArr = new AlfaInstArray();
                    ms.GetClassInstances(cls, instArr);
                    if (instArr.Count == 0)
                        rootInstance = ms.CreateTmpInstance(cls, -1);
                    else
                        rootInstance = instArr[0];
                    rootInstance.PutValue("Name", Tr.TranslateMM(explDef.Caption));
                    rootNode.Reference = rootInstance.Reference;
                }
            }
            rootNode.Picture = "Explorer";
            rootNode.Icon = "dlt dlt-icon-folder-open";
            // The assembly name and class must be set before InitCodeExecutor reads them.
            assemblyName = explDef.AssemblyName;
            assemblyClass = explDef.AssemblyClass;
            InitCodeExecutor(ms.AssemblyManager);
        }

        /// <summary>
        /// Der zweite Konstruktor.
        /// </summary>
        /// <param name="aMS">Das Modellsource-Objekt.</param>
        public AlfaExplorer(AlfaModelSource aMS)
        {
            // No explorer definition and no code executor are set up here. GetNodeChildren then
            // returns at once, and the tree stays empty.
            name = "NoName";
            ms = aMS;
            rootNode.Picture = "Explorer";
            rootNode.Icon = "dlt dlt-icon-folder-open";
        }

        /// <summary>
        /// Gibt den Code-Executor frei.
        /// </summary>
        public void Dispose()
        {
            DisposeCodeExecutor();
        }

        /// <summary>
        /// Zurückgeben den Status der letzten Operation.
        /// </summary>
        /// <value>der Status der letzten Operation (Fehler, ok).</value>
        public ErrorState ErrorState
        {
            get { return errorState; }
        }

        public AlfaExplorerDef ExplorerDef
        {
            get { return explDef; }
        }

        /// <summary>
        /// Der Caption der Explorer-Definition zurückgeben.
        /// </summary>
        /// <value>Der Caption der Explorer-Definition.</value>
        public string Caption
        {
            get { return explDef.Caption; }
        }

        /// <summary>
        /// Der aktuelle ModelSorce. 
        /// </summary>
        /// <value>Modell-Quelle.</value>
        public AlfaModelSource ModelSource
        {
            get { return ms; }
        }

        public bool RestoreSelection
        {
            get { return bRestoreSelection; }
            set { bRestoreSelection = value; }
        }

        /// <summary>
        /// Gibt den Name dieses Explorer-Elements zurück.
        /// </summary>
        /// <value>Der Name des Explorer-Elements.</value>
        public string Name
        {
            set { name = value; }
            get { return name; }
        }

        /// <summary>
        /// Gibt die PO zurück.
        /// </summary>
        /// <value>die PO.</value>
        public AlfaPresentationObject PresentationObject
        {
            set { presObject = value; }
            get { return presObject; }
        }


        public AlfaGlobalVars Globals
        {
            get { return globals; }
            set { globals = value; }
        }

        /// <summary>
        /// Der Wurzelknoten der Struktur des Lexplorers zurückgeben. Der Knoten wird vom Explorer verwaltet.
        /// </summary>
        /// <value>Der Wurzelknoten.</value>
        /// <remarks>Typed as the node class, as SelectedNode is (the designers select the root);
        /// the interface gets the same node.</remarks>
        public AlfaExplNode RootNode
        {
            get { return rootNode; }
        }

        IAlfaExplNode IAlfaExplorer.RootNode => rootNode;

        /// <summary>
        /// Zurückgeben den selektierten Knoten.
        /// </summary>
        /// <value>Der selektierte Knoten.</value>
        public AlfaExplNode SelectedNode
        {
            set { selectedNode = value; }
            get { return selectedNode; }
        }

        /// <summary>
        /// Die selektierten Instanzen zurückgeben.
        /// </summary>
        /// <value>Die selektierten Instanzen.</value>
        public AlfaRefArray Selection
        {
            get { return selection; }
            // The field is never replaced. The value goes through Set, so holders of Selection
            // keep the same object.
            set { selection.Set(value); }
        }

        public AlfaExplorerSearchManager SearchManager 
        {
            get 
            {
                return searchMngr;
            }
        }

        public bool NoSearchPattern
        {
            get 
            {
                return searchMngr.NoSearchPattern;
            }
        }

        public override AlfaMethodArray GetExecutableMethods()
        {
            AlfaMethodArray methodsList = new AlfaMethodArray();

            if (explDef == null)
                return methodsList;

            // Explorer-level methods come first, then those of each node definition in definition
            // order. Duplicates are kept.
            if (explDef.Methods != null)
            {
                for (int i=0; i<explDef.Methods.Count; i++)
                {
                    methodsList.Add(explDef.Methods[i]);
                }
            }

            for (int i = 0; i < explDef.Nodes.Count; i++)
            {
                AlfaExplNodeDef explNodeDef = explDef.Nodes[i];
                if (explNodeDef.Methods != null)
                {
                    for (int j=0; j<explNodeDef.Methods.Count; j++)
                    {
                        methodsList.Add(explNodeDef.Methods[j]);
                    }
                }
            }
            return methodsList;
        }

        public string Parameters
        {
            get { return explDef.Parameters; }
        }

        public void SearchAllNodes()
        {
             SearchAllNodes(rootNode);
        }

        /// <summary>
        /// The root itself is not handed to the search manager, only its descendants. One hash is
        /// shared by all branches, so a node whose reference was already seen is skipped together
        /// with its subtree.
        /// </summary>
        public void SearchAllNodes(AlfaExplNode aRootNode)
        {
            try {
                if (!aRootNode.HasSubNodes && aRootNode.CanHaveNodes)
                {
                    GetNodeChildren(aRootNode);
                }

                if (aRootNode.HasSubNodes)
                {
                    Hashtable nodeHash = new Hashtable();
                    for (int i = 0; i < aRootNode.Nodes.Count; i++) 
                    {
                        SearchAllNodes(aRootNode.Nodes[i], nodeHash);
                    }
                }
            } catch (Exception e) {
              // Reaching the search limit ends up here as well. The exception is only logged, so
              // the search stops with the nodes collected so far.
              LogHelper.WriteDebug(LogSubjects.Startup, e.Message, e, false);
            }
        }

        public void SearchAllNodes(AlfaExplNode aNode, Hashtable aHash)
        {
            // Nodes without a reference are never deduplicated.
            if (!aNode.Reference.IsEmpty && aHash.ContainsKey(aNode.Reference))
                return;

            if (!aNode.Reference.IsEmpty)
                aHash[aNode.Reference] = aNode;

            searchMngr.AddNode(aNode);
            // The node that reaches the limit has already been added before the exception is
            // thrown.
            if (searchMngr.SearchCount >= searchMngr.SearchLimit)
                throw new AlfaSolutionException(Tr.Translate("Search Limit exhausted"));

            // Children are loaded on demand, so a full search can run the sub-node handler for
            // every reachable node.
            if (!aNode.HasSubNodes && aNode.CanHaveNodes)
            {
               GetNodeChildren(aNode);
            }

            if (aNode.HasSubNodes)
            {
                for (int i = 0; i < aNode.Nodes.Count; i++)
                {
                    SearchAllNodes(aNode.Nodes[i], aHash);
                }
            }
        }

        /// <summary>
        /// Bestimmt den Kinderknoten eines bestimmten Knoten.
        /// </summary>
        /// <param name="aNode">der Knoten, für dessen die Kinderknoten es muss bestimmt werden.</param>
        public void GetNodeChildren(AlfaExplNode aNode)
        {
            if (explDef == null)
                return;

            // The node is marked built and emptied before any handler runs. A node whose handlers
            // are missing or fail therefore stays built and empty.
            errorState.Clear();
            aNode.IsBuild = true;
            aNode.ClearNodes();

            if (!aNode.CanHaveNodes)
            {
                return;
            }

            // Lookup order is OnGetSubNodes on the node definition for the node's class, then
            // OnGetSubNodes on the explorer definition. A method without MethodInfo counts as
            // absent and lets the presentation-object handlers run instead.
            if (codeExecutor != null)
            {
                AlfaMethod mth = null;
                AlfaExplNodeDef def = GetNodeDefinition(aNode);
                if (def==null)
                {
                    mth = explDef.Methods.FindByType("OnGetSubNodes");
                } else {
                    mth = def.Methods.FindByType("OnGetSubNodes");
                    if (mth == null)
                    {
                        mth = explDef.Methods.FindByType("OnGetSubNodes");
                    }
                }
                if (mth != null)
                {
                    if (mth.MethodInfo != null)
                    {
                        // Handlers are called with (explorer, node) and fill node.Nodes
                        // themselves.
                        object[] pars = new object[2];
                        pars[0] = this;
                        pars[1] = aNode;
                        try 
                        {
                            if (!aNode.Reference.IsEmpty)
                            {
                                ms.GetActualInstance(aNode.Reference);  // Hole die aktuelle Instanz
                            }
                            codeExecutor.Execute(ms.Context, mth.MethodInfo, pars);
                        }
                        catch (Exception e)
                        {
                            // Handler exceptions are kept in ErrorState, not rethrown. Nodes added
                            // before the failure stay.
                            ErrorState.Set(e, AppError.Error);
                        }

                        if (aNode.HasSubNodes)
                        {
                             SetNodesIcons(aNode.Nodes);
                            return;
                        }

                        // An empty result marks the node as a leaf, so later expansions and
                        // searches do not call the handler again.
                        aNode.CanHaveNodes = false;
                        return;
                    }
                }
            }

            {
                // The fallback is OnGetExplorerNodes for the control in the view, then on the
                // object definition, each run by the code handler that owns the method. Without a
                // presentation object, the node stays empty and CanHaveNodes is unchanged.
                if (presObject != null)
                {
                    AlfaPOCodeHandler handler = null;
                    AlfaMethod mth = null;
                    if (presObject.View != null)
                    {
                       mth = presObject.View.FindControlMethodByType(presObject.Control, "OnGetExplorerNodes");
                       if (mth!=null)
                       {
                           handler = presObject.View.CodeHandler;
                       }
                    }
                    if (mth == null)
                    {
                        mth = presObject.ObjectDef.Methods.FindByType("OnGetExplorerNodes");
                        if (mth!=null)
                        {
                            handler = presObject.CodeHandler;
                        }
                    }
                    if (handler != null && mth != null && mth.MethodInfo != null)
                    {
                        object[] pars = new object[2];
                        pars[0] = this;
                        pars[1] = aNode;
                        try 
                        {
                            handler.CodeExecutor.Execute(ms.Context, mth.MethodInfo, pars);
                        }
                        catch (Exception e)
                        {
                            ErrorState.Set(e, AppError.Error);
                        }
                    }
                    
                    if (aNode.HasSubNodes)
                    {
                        SetNodesIcons(aNode.Nodes);
                        return;
                    }

                    aNode.CanHaveNodes = false;
                    return;
                }
            }
        }


        private void SetNodesIcons(AlfaExplNodeArray aNodes)
        {
            if (aNodes == null)
                return;

            for (int i=0; i<aNodes.Count; i++)
            {
                AlfaExplNode n = aNodes[i];
                // Every node has its picture type reset, including nodes that already have a
                // picture.
                n.PictureType = AlfaIconType.Unknown;
                // Only nodes that have a reference but no picture get one. It comes from the class
                // settings, looked up by class and stereotype name.
                if (n.Picture == "" && !n.Reference.IsEmpty)
                {
                    string clsName = ms.GetClassAndStereotypeName(n.Reference, n.Stereotype);
                    if (clsName == "")
                        continue;

                    string className = (string)classIconHash[clsName];
                    // A cached empty picture counts as a miss and is looked up again. The
                    // ContainsKey check keeps Add from throwing on that second pass.
                    if (string.IsNullOrWhiteSpace(className))
                    {
                        AlfaClassSettings clsSetts = ms.Solution.GetClassSettings(clsName, false);
                        if (clsSetts != null)
                            className = clsSetts.Picture;
                        else
                            className = "";
                        if (!classIconHash.ContainsKey(clsName))
                            classIconHash.Add(clsName, className);
                    }
                    // A "Picture" view-map entry replaces the class picture name with its target.
                    AlfaViewMapEntry entry = ModelSource.Solution.GetViewMapEntry("Picture", className);
                    if (entry != null)
                        className = entry.Target;
                    n.Picture = className;
                }
            }
        }

        /// <summary>
        /// Ausklappt der Knoten.
        /// </summary>
        /// <param name="aNode">der zu Expandierende Knoten.</param>
        public void ExpandNode(AlfaExplNode aNode)
        {
            // Each call reloads the children, replacing any that exist.
            aNode.IsExpanded = true;
            GetNodeChildren(aNode);
        }

        /// <summary>
        /// Liest alle Knoten der Struktur neu.
        /// </summary>
        public void Rescan()
        {
            // The root is cleared and rebuilt. Below it, only children the handlers return as
            // expanded are loaded.
            rootNode.Clear();
            rootNode.IsExpanded = true;
            CreateNodes(rootNode);
        }

        /// <summary>
        /// Neue die Liste von Knoten erzeugen und die Eigenschaft RootNode mit einem Wert belegen.
        /// </summary>
        /// <param name="aNode">Die Knoten.</param>
        private void CreateNodes(AlfaExplNode aNode)
        {
            // Any error stops the whole rebuild.
            GetNodeChildren(aNode);
            if (ErrorState.IsError)
                return;

            if (aNode.HasSubNodes)
            {
                for (int i=0; i<aNode.Nodes.Count; i++)
                {
                    AlfaExplNode n = aNode.Nodes[i];
                    // The rebuild descends only into children that come back from the handler
                    // already expanded and not yet built.
                    if (n.IsExpanded)
                        if (!n.IsBuild)
                            CreateNodes(n);
                }
            }
        }

        /// <summary>
        /// Neues Lesen die Knoten in einem bestimmten Knote.
        /// </summary>
        /// <param name="aNode">Die Knoten.</param>
        public void RescanByPath(AlfaExplNode aNode, AlfaExplNodeArray aPath)
        {
            // aPath starts with the entry for aNode and is consumed in place, one entry per level.
            // Nodes that are already built are left alone. Each visited node becomes the selected
            // node, so the selection ends at the deepest node reached.
            if (aPath.Count == 0)
                return;

            if (aNode.IsBuild)
                return;

            selectedNode = aNode;

            AlfaExplNode path = aPath[0];
            aPath.RemoveAt(0);

            // A collapsed path entry ends the rebuild at this level, and the node keeps its old
            // children.
            if (!path.IsExpanded)
                return;

            aNode.Clear();
            GetNodeChildren(aNode);
            aNode.IsExpanded = true;
            if (aPath.Count == 0)
            {
                return;
            }

            if (aNode.HasSubNodes)
            {
                for (int i=0; i<aNode.Nodes.Count; i++)
                {
                    AlfaExplNode tmpNode = aNode.Nodes[i];
                    AlfaReference tmpRef = aPath[0].Reference;
                    // Entries with a reference match by reference, others by text. The first
                    // matching child wins.
                    if (!tmpRef.IsEmpty)
                    {
                        if (tmpNode.Reference.Equals(tmpRef))
                        {
                            tmpNode.IsExpanded = aPath[0].IsExpanded;
                            RescanByPath(tmpNode, aPath);
                            return;
                        }
                    } 
                    else 
                    {
                        if (tmpNode.Text == aPath[0].Text)
                        {
                            tmpNode.IsExpanded = aPath[0].IsExpanded;
                            RescanByPath(tmpNode, aPath);
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Erneutes Lesen der Struktur, bis ausgeklappter Knoten aus dem Pfad aPath.
        /// </summary>
        /// <param name="aPath">Der Pfad der ausgeklappten Knoten.</param>
        /// <returns>true, wenn alle neu gebildeten Knoten in der vorherigen Struktur gefunden wurden.</returns>
        public bool IntelligenceRescan(AlfaExplNodeArray aPath)
        {
            // Assuming that the drill down path (aPath) and the new rebuilded tree root node (this.rootNode)
            // are both initialized. Check out the property this.rootNode for null and don't call this method 
            // if true.

            bRestoreSelection = true;
            // The old tree is captured before anything is cleared. Its nodes, keyed by GetHashKey,
            // are the only source of the previous expansion state. DistinctBy keeps the first node
            // for each key, so duplicate keys do not make ToDictionary throw.
            AlfaExplNodeArray pendingNodes = new AlfaExplNodeArray();
            rootNode.GetAllChildNodes(pendingNodes);

            // Nodes hashed by their hierarchical identifier <code>GetHashKey()</code>
            Dictionary<string, AlfaExplNode> prevNodesHashed = pendingNodes.Select((AlfaExplNode el) => {
                    return new KeyValuePair<string, AlfaExplNode>(el.GetHashKey(), el);
                })
                .DistinctBy(kvp => kvp.Key)
                .ToDictionary(kvp => kvp.Key, kvp => kvp.Value);

            // extract the root node of the new tree.
            AlfaExplNode treeSegment = aPath[0];
            // Removing the root entry means the selection loop below sees only the entries beneath
            // the root. aPath is changed in place.
            aPath.RemoveAt(0);

            // no need to continue if the root node of the new tree is not expanded.
            if (!treeSegment.IsExpanded)
                return true;

            // Refresh the node by removing all subnodes starting from the root node (this.rootNode) 
            treeSegment = this.rootNode;
            // The root is rebuilt from scratch. Matching against the snapshot relies on the new
            // nodes producing the same GetHashKey values as before.
            treeSegment.Clear();
            GetNodeChildren(treeSegment);
            treeSegment.IsExpanded = true;

            // Tree root node is built, expected successfully and about to traverse nodes in breadth-first order
            pendingNodes.Clear();
            if (treeSegment.HasSubNodes)
                pendingNodes.Add(treeSegment.Nodes);

            // track hierarchical name consistency
            bool isHierTrackSucceeded = true;

            // traverse the tree by breadth-first search, 
            // crafting the tree structure level by level
            while (pendingNodes.Count > 0)
            {
                // A node loads children and queues them only if its old counterpart was expanded.
                // Nodes that were collapsed, or that have no counterpart, stay unbuilt, so
                // handlers run only for nodes that were open before.
                treeSegment = pendingNodes[0];
                pendingNodes.RemoveAt(0);

                // get hierarchical name e.g. "0,1,0", it shouln't be null
                string nodeHierName = treeSegment.GetHashKey();

                // do certain action on the node have been found in the table
                if (prevNodesHashed.TryGetValue(nodeHierName, out AlfaExplNode prevExplNode))
                {
                    // expand the node first
                    if (prevExplNode.IsExpanded)
                    {
                        // Subnodes already built, skipping
                        if (!treeSegment.IsBuild)
                            GetNodeChildren(treeSegment);
                        treeSegment.IsExpanded = true;

                        // add descendant nodes that can be expanded
                        if (treeSegment.HasSubNodes)
                            pendingNodes.Add(treeSegment.Nodes);
                    }

                } else {
                    // A missing counterpart only turns the result false. The traversal goes on
                    // with the remaining nodes.
                    isHierTrackSucceeded = false;
                } // if (prevNodesHashed.TryGetValue(nodeHierName, out TorlafenExplNode prevExplNode))

            } // while (pendingNodes.Count > 0)

            if (this.bRestoreSelection)
            {
                this.selectedNode = this.rootNode;
                // try to restore node selection from path aPath
                for (int pi = 0; pi < aPath.Count; pi++)
                {
                    // Path entries are matched by reference only, and the last entry found wins.
                    // For a path from GetSelectionPath, that is the deepest path node still
                    // present; if none is found, the selection stays on the root.
                    treeSegment = this.rootNode
                        .FindNode(aPath[pi].Reference);

                    if (treeSegment != null)
                        this.selectedNode = treeSegment;
                }

                // make all parents of the selected node expanded, making it visible in the hierarchy
                if (this.selectedNode != null)
                {
                    // This only sets the flags on the ancestors. No children are loaded.
                    AlfaExplNode curr = (AlfaExplNode)this.selectedNode.Parent;
                    while (curr != null)
                    {
                        curr.IsExpanded = true;
                        curr = (AlfaExplNode)curr.Parent;
                    }
                }
            }
            return isHierTrackSucceeded;
        } // IntelligenceRescan(TorlafenExplNodeArray aPath)

        /// <summary>
        /// Bildet den Pfad vom Wurzelknoten bis zum selektierten Knoten.
        /// </summary>
        /// <returns>Kopien der Knoten auf dem Pfad, beginnend mit dem Wurzelknoten.</returns>
        public AlfaExplNodeArray GetSelectionPath()
        {
            AlfaExplNodeArray path = new AlfaExplNodeArray();

            AlfaExplNode node = selectedNode;
            while (node != null)
            {
                // Only reference, text, expansion and id are copied. The copies have no parent and
                // share no state with the tree. The root comes first, which is the entry
                // RescanByPath and IntelligenceRescan consume first.
                AlfaExplNode alfaNode = new AlfaExplNode();
                alfaNode.Reference = node.Reference;
                alfaNode.Text = node.Text;
                alfaNode.IsExpanded = node.IsExpanded;
                alfaNode.Id = node.Id;
                path.Insert(0, alfaNode);

                node = (AlfaExplNode)node.Parent;
            }
            return path;
        }
        public string GetSelectedNodeReferencePath()
        {
            if (selectedNode == null)
                return string.Empty;

            var p = GetNodeReferencePath(selectedNode);
            return ExplorerPathHelper.GetNodeReferencePathString(p);
        }
        private string GetNodeReferencePath(AlfaExplNode node)
        {
            // Segments run from the root's child down to the node. The root is never included,
            // because the walk stops at the node without a parent. A node without a reference
            // contributes its text. For example, root > A (with reference) > "Orders" (without)
            // gives [A's reference string, "Orders"], the form NavigateToNodeByRefPath reads.
            return ExplorerPathHelper.GetRefPath(nodes().Reverse().Select(n => n.Reference.IsEmpty ? n.Text : n.Reference.ToRefString()));

            // link the path from the currentNode to the root of a tree with the node reference strings and use that path to link the selected node from a different session
            IEnumerable<AlfaExplNode> nodes()
            {
                AlfaExplNode currentNode = node;

                while (currentNode.Parent != null)
                {
                    // use the nomenclature from IntelliRescan (_aPath[0].Text),
                    // the searching algorithm uses node references esp. to link the node from the path _aPath
                    // to the new tree root _rescanRoot.
                    // newly created children (not taken from a database or a configuration) are simplified
                    // by the text property for searching algorithm (as far I'm aware of).
                    yield return currentNode;

                    currentNode = (AlfaExplNode)currentNode.Parent;
                }
            }
        }

        /// <summary>
        ///     Gets the selected node reference as an <see cref="System.String"/> that is formatted to be used as a URL parameter.
        /// </summary>
        /// <returns>
        ///     If there is a selected node reference, result is in the format: <c>;1,25,2,36</c>. Otherwise an 
        ///     empty <see cref="System.String"/> is returned.
        /// </returns>
        public string GetSelectedNodeUrlParam()
        {
            if (selectedNode == null)
                return string.Empty;

            return ExplorerPathHelper.GetNodeIdUrlParamString(selectedNode.Id);
        }

        /// <summary>
        /// Segments of the reference path are resolved level by level from the root, loading
        /// children on demand. A "*" segment takes the first child. A segment that gives an empty
        /// reference is matched against the node text; any other segment is matched against the
        /// node reference. An empty path returns the root.
        /// </summary>
        public AlfaExplNode NavigateToNodeByRefPath(string aPath)
        {
            string path = aPath;
            AlfaStrArray strArray = ExplorerPathHelper.GetStringsFromReferencePath(aPath);

            AlfaExplNode node = rootNode;
            AlfaExplNodeArray expandedNodes = new AlfaExplNodeArray();

            for (int i = 0; i < strArray.Count; i++)
            {
                // Nodes opened by this walk are remembered so they can be collapsed again if the
                // walk fails.
                if (!node.IsExpanded)
                    expandedNodes.Add(node);
                node.IsExpanded = true;

                // Children are loaded only when the node has none yet, so a filled node is not
                // reloaded.
                if (!node.HasSubNodes)
                {
                    GetNodeChildren(node);
                }

                AlfaReference refe = new AlfaReference(strArray[i]);

                bool bFoundNode = false;

                if (node.HasSubNodes)
                {
                    for (int j = 0; j < node.Nodes.Count; j++)
                    {
                        AlfaExplNode tmpNode = node.Nodes[j];
                        if (strArray[i] == "*")
                        {
                            bFoundNode = true;
                            node = tmpNode;
                            break;
                        }

                        if (refe.IsEmpty)
                        {
                            if (tmpNode.Text != strArray[i])
                                continue;

                            bFoundNode = true;
                            node = tmpNode;
                            break;
                        }
                        else if (tmpNode.Reference.Equals(refe))
                        {
                            bFoundNode = true;
                            node = tmpNode;
                            break;
                        }
                    }
                }
                // On a miss, the walk is undone and the script method OnNavigateToNodeByPath
                // receives the whole original path. If it returns null, this throws, preferring
                // the exception the script raised.
                if (!bFoundNode)
                {
                    for (int ei = 0; ei < expandedNodes.Count; ei++)
                    {
                        expandedNodes[ei].IsExpanded = false;
                    }
                    node = ExecuteNavigateToNodeByRefPathMethod(path);
                    if (node == null)
                    {
                        if (ErrorState.Exception != null)
                            throw ErrorState.Exception;
                        throw new AlfaSolutionException(Tr.Translate("The node has not been found in the explorer."));
                    }
                    bFoundNode = true;
                    // Root children carrying the workflow root reference are collapsed. Then every
                    // ancestor of the found node is expanded so the node is visible.
                    for (int k = 0; k < rootNode.Nodes.Count; k++)
                    {
                        if (rootNode.Nodes[k].Reference == AlfaWorkflow.WF_EXPLORER_ROOT_REF)
                        {
                            rootNode.Nodes[k].IsExpanded = false;
                        }
                    }
                    AlfaExplNode n = node;
                    while (n != null)
                    {
                        n.IsExpanded = true;
                        n = (AlfaExplNode)n.Parent;
                    }
                    return node;
                }
            }
            return node;
        }

        /// <summary>
        /// Returns null without an explorer definition, without a code executor, without the
        /// method, or when the script fails. In the last case the failure is left in ErrorState for
        /// the caller. A script result that is not a TorlafenExplNode also gives null.
        /// </summary>
        private AlfaExplNode ExecuteNavigateToNodeByRefPathMethod(string aPath)
        {
            if (this.explDef == null)
                return null;

            errorState.Clear();
            if (codeExecutor == null)
                return null;

            if (codeExecutor != null)
            {
                AlfaMethod mth = explDef.Methods.FindByType("OnNavigateToNodeByPath");
                if (mth != null)
                {
                    if (mth.MethodInfo != null)
                    {
                        object[] pars = new object[2];
                        pars[0] = this;
                        pars[1] = aPath;
                        try
                        {
                            return codeExecutor.Execute(ms.Context, mth.MethodInfo, pars) as AlfaExplNode;
                        }
                        catch (Exception e)
                        {
                            ErrorState.Set(e, AppError.Error);
                        }
                    }
                }
            }
            return null;
        }

        public bool NavigateToNodeByLevelPath(string aNodePath)
        {
            // The selection becomes the deepest node that could be reached, even when the path is
            // only partly resolved. The result is always true.
            this.selectedNode = NavigateToNodeByLevelPathImpl(aNodePath);
            return true;
        }

        private AlfaExplNode NavigateToNodeByLevelPathImpl(string aNodePath)
        {
            var treeNode = rootNode;
            // The first level entry is skipped because the walk already starts at the root.
            // Entries are one-based: 3 picks Nodes[2].
            var treeNodeEnumerator = AlfaExplNode.TraceNodeIndicesByLevel(aNodePath).Skip(1);

            foreach (var node in treeNodeEnumerator)
            {
                var index = node - 1;

                treeNode.IsExpanded = true;

                if (!treeNode.HasSubNodes)
                {
                    GetNodeChildren(treeNode);
                }

                // A missing level ends the walk without an error, and the node reached so far is
                // returned.
                if (!treeNode.HasSubNodes) break;
                if (treeNode.Nodes.Count <= index) break;

                treeNode = treeNode.Nodes[index];
            }

            return treeNode;
        }

        /// <summary>
        /// Erneut die Knoten der Struktur erzeugen.
        /// </summary>
        /// <param name="newNode">Der neu gebildete Knoten.</param>
        /// <param name="rescanRoot">Root Knoten der Knoten Struktur.</param>
        private void RecreateNodes(AlfaExplNode newNode, AlfaExplNode rescanRoot)
        {
            AlfaExplNode fNode;

            // Expansion state is copied from the equal node in the old tree. The recursion passes
            // that node as the new search root, so later lookups stay inside its subtree.
            fNode = rescanRoot.FindEqualNode(newNode);
            if (fNode != null)
            {
                newNode.IsExpanded = fNode.IsExpanded;
                if (fNode.IsExpanded)
                {
                    if (!newNode.HasSubNodes)
                    {
                        GetNodeChildren(newNode);
                        if (ErrorState.IsError)
                            return;
                    }
                    for (int i=0; i<newNode.Nodes.Count; i++)
                    {
                        AlfaExplNode node = newNode.Nodes[i];
                        RecreateNodes(node, fNode);
                    }
                }
            }
        }

        public AlfaExplNode GetNodeByHierarchicalName(string aName)
        {
            // The name is a list of comma-separated zero-based indices whose first entry addresses
            // the root itself: "0" gives the root, "0,2" its third child. An unparseable entry or
            // an index out of range gives null.
            ArrayList list = ParseNodeByHierarchicalName(aName);
            AlfaExplNode node = null;
            AlfaExplNodeArray subNodes = new AlfaExplNodeArray();
            if (rootNode != null)
            {
                subNodes.Add(rootNode);
            }
            while (list.Count > 0)
            {
                int index = (int)list[0];
                list.RemoveAt(0);
                if (subNodes == null || subNodes.Count <= index)
                {
                    node = null;
                    break;
                }

                node = subNodes[index];
                subNodes = node.Nodes;
            }
            return node;
        }

        public ArrayList ParseNodeByHierarchicalName(string aName)
        {
            char[] charTable = { ',' };
            string[] indexes = aName.Split(charTable);
            ArrayList intArray = new ArrayList(indexes.Length);
            for (int i = 0; i < indexes.Length; i++)
            {
                string ind = indexes[i];
                try
                {
                    int id = int.Parse(ind);
                    intArray.Add(id);
                }
                catch (Exception)
                {
                    // One bad entry empties the whole list, so callers never get a partial index
                    // path.
                    intArray.Clear();
                    break;
                }
            }
            return intArray;
        }

        /// <summary>
        /// Bestimmt den Name der Klasse vom bestimmten Node.
        /// </summary>
        /// <param name="aNode">Der Knoten</param>
        /// <returns>gibt den Name der Klasse vom gefundenen Node zurück.</returns>
        public string GetNodeClass(AlfaExplNode aNode)
        {
            if (aNode.Reference.IsEmpty)
                return "";
            AlfaClass cls = ms.FindClassById(aNode.Reference.ClassId);
            if (cls != null)
                return cls.Name;
            return "";
        }

        public AlfaExplNodeDef GetNodeDefinition(AlfaExplNode aNode)
        {
            if (explDef == null)
                return null;

            string className = GetNodeClass(aNode);
            AlfaClass cls = ms.FindClassByName(className);

            if (cls == null)
                return null;

            AlfaClassArray classParentsList = new AlfaClassArray();
            cls.GetAllParents(classParentsList);

            // The first class, in the order GetAllParents returns, that has a node definition
            // wins.
            for (int i=0; i<classParentsList.Count; i++)
            {
                AlfaExplNodeDef nodeDef = explDef.Nodes.FindByClass(classParentsList[i].Name);
                
                if (nodeDef != null)
                {
                    return nodeDef;
                }
            }
            return null;
        }

        /// <summary>
        /// Überprüft ob die Explorer-Wurzel expandierbar ist.
        /// </summary>
        /// <returns>gibt true zurück wenn die Explorer-Wurzel expandierbar ist, sonst false.</returns>
        public bool IsRootExpandable()
        {
            if (explDef == null)
                return true;
            return explDef.IsRootExpandable;
        }


        /// <summary>
        /// Überprüft ob der Knoten expandierbar ist.
        /// </summary>
        /// <param name="aNode">Der Knoten</param>
        /// <returns>gibt true zurück wenn der Knoten expandierbar ist, sonst false.</returns>
        public bool IsNodeExpandable(AlfaExplNode aNode)
        {
            if (explDef == null)
                return true;

            string clsName = GetNodeClass(aNode);

            // Unlike GetNodeDefinition, this checks only the node's own class. A node without a
            // node definition is not expandable; without an explorer definition, every node is.
            AlfaExplNodeDef nodeDef = explDef.Nodes.FindByClass(clsName);
            if (nodeDef == null)
                return false;

            return nodeDef.IsExpandable;
        }

        /// <summary>
        /// Bildet die Menüs für die Erstellung.
        /// </summary>
        /// <param name="aMenuItem">Das Menu.</param>
        /// <param name="aClassName">Der Name der Klasse.</param>
        public AlfaAppMenuItem CreateMenuItemCreate(AlfaAppMenuItem aMenuItem, string aClassName)
        {
            AlfaAppMenuItem item = aMenuItem.CreateSubItem(InstOperations.Create, "Create" + aClassName, "Create " + aClassName);
            item.TargetClass = aClassName;
            return item;
        }

        /// <summary>
        /// Bildet die Menüs für die Erstellung einer Kopie.
        /// </summary>
        /// <param name="aMenuItem">Das Menu.</param>
        /// <param name="aClassName">Der Name der Klasse.</param>
        public AlfaAppMenuItem CreateMenuItemCreateAsCopy(AlfaAppMenuItem aMenuItem, string aClassName)
        {
            AlfaAppMenuItem item = aMenuItem.CreateSubItem(InstOperations.CreateAsCopy, "CreateAsCopy" + aClassName, "Create " + aClassName + " as copy");
            item.TargetClass = aClassName;
            return item;
        }


        /// <summary>
        /// Bildet die Menüs für die Erstellung einer Kopie.
        /// </summary>
        /// <param name="aMenuItem">Das Menu.</param>
        /// <param name="aRef">die Referenz.</param>
        public AlfaAppMenuItem CreateMenuItemDuplicate(AlfaAppMenuItem aMenuItem, AlfaReference aRef)
        {
            // Precondition: aRef.ClassId must resolve to a class in the model source. The same
            // holds for the Delete, Detach, Edit and Rights items below.
            string clsName = ms.FindClassById(aRef.ClassId).Name;
            AlfaAppMenuItem item = aMenuItem.CreateSubItem(InstOperations.CreateAsCopy, "Duplicate" + clsName, "Duplicate " + clsName + "...");
            item.TargetClass = clsName;
            return item;
        }

        /// <summary>
        /// Bildet die Menüs für Löschung der Instanz.
        /// </summary>
        /// <param name="aMenuItem">Das Menu.</param>
        public AlfaAppMenuItem CreateMenuItemDelete(AlfaAppMenuItem aMenuItem, AlfaReference aRef)
        {
            string clsName = ms.FindClassById(aRef.ClassId).Name;
            AlfaAppMenuItem item = aMenuItem.CreateSubItem(InstOperations.Delete, "Delete" + clsName, "Delete " + clsName + "...");
            item.TargetClass = clsName;
            return item;
        }

        /// <summary>
        /// Bildet die Menüs für das Loslösen.
        /// </summary>
        /// <param name="aMenuItem">Das Menu.</param>
        /// <param name="aRef">die Referenz.</param>
        public AlfaAppMenuItem CreateMenuItemDetach(AlfaAppMenuItem aMenuItem, AlfaReference aRef)
        {
            string clsName = ms.FindClassById(aRef.ClassId).Name;
            AlfaAppMenuItem item = aMenuItem.CreateSubItem(InstOperations.Detach, "Detach" + clsName, "Detach " + clsName);
            item.TargetClass = clsName;
            return item;
        }

        /// <summary>
        /// Bildet die Menüs für das Änderung der Instanz.
        /// </summary>
        /// <param name="aMenuItem">Das Menu.</param>
        /// <param name="aRef">die Referenz.</param>
        public AlfaAppMenuItem CreateMenuItemEdit(AlfaAppMenuItem aMenuItem, AlfaReference aRef)
        {
            string clsName = ms.FindClassById(aRef.ClassId).Name;
            AlfaAppMenuItem item = aMenuItem.CreateSubItem(InstOperations.Edit, "Edit" + clsName, "Edit " + clsName + "...");
            item.TargetClass = clsName;
            return item;
        }

        public AlfaAppMenuItem CreateMenuItemRights(AlfaAppMenuItem aMenuItem, AlfaReference aRef)
        {
            string clsName = ms.FindClassById(aRef.ClassId).Name;
            AlfaAppMenuItem item = aMenuItem.CreateSubItem(InstOperations.SetRights, "SetRights" + clsName, "Set Access Permissions");
            item.TargetClass = clsName;
            return item;
        }


        public AlfaExplNode FindEqualNode(AlfaExplNode aNode)
        {
            return rootNode.FindEqualNode(aNode);
        }

        public AlfaViewType GetNodeView(AlfaExplNode aNode, ref string aViewName)
        {
            // A view set on the node wins, then the node definition's view. NONE is returned when
            // neither exists.
            if (aNode.View=="")
            {
                AlfaExplNodeDef def = GetNodeDefinition(aNode);
                if (def == null || def.NodeView == "")
                    return AlfaViewType.None;
                return def.GetNodeView(ref aViewName);
            }

            return aNode.GetView(ref aViewName);
        }

        public string GetExplorerDefHtml()
        {
            if (explDef == null)
                return "";

            // This local stream hides the model source field inside this method.
            MemoryStream ms = new MemoryStream();
            string basePath = AlfaRunTimeEnv.GetRunTimeBasePath();
            // basePath is concatenated directly, so it must end with a separator.
            string cssPath = basePath + @"css\ExplorerDef.css";
            string bgPath = basePath + @"images\SolutionImage.gif";

            StreamWriter writer = new StreamWriter(ms, Encoding.UTF8);
            writer.WriteLine("<html>");
            writer.WriteLine("<head>");
            writer.WriteLine("<title>Instance Browser</title>");
            writer.WriteLine("<meta http-equiv='Content-Type' content='text/html; charset=iso-8859-1'>");
            writer.WriteLine("<link rel='stylesheet' href='" + cssPath + "' type='text/css'>");
            writer.WriteLine("</head>");

            writer.WriteLine("<body topmargin='0' leftmargin='0'>");
            writer.WriteLine("<div id='imageTable' style=\"position:absolute;left:0px;top:0px;width:100%;height:100%;overflow:hidden\">");
            writer.WriteLine("<img src=\"" + bgPath + "\" width='100%' height='100%'>");
            writer.WriteLine("</div>");

            writer.WriteLine("<div id='Text' style=\"position:absolute;left:0px;top:0px\">");
            writer.WriteLine("<table width='100%' border='0' cellspacing='0' cellpadding='0'>");
            writer.WriteLine("<tr>");
            writer.WriteLine("<td class='TableHeader' height='30' width='75%'>");
            // Caption and comment are HTML-encoded before they are written.
            string text = WebUtility.HtmlEncode(Tr.TranslateMM(explDef.Caption));
            writer.WriteLine(text);
            writer.WriteLine("</td>");
            writer.WriteLine("<td width='20%'>&nbsp;</td>");
            writer.WriteLine("</tr>");
            writer.WriteLine("<tr>");
            writer.WriteLine("<td colspan='2' height='20'>&nbsp;</td>");
            writer.WriteLine("</tr>");
            writer.WriteLine("<tr>");
            writer.WriteLine("<td class='TableText' valign='top'>");
            writer.WriteLine("<p>");
            text = WebUtility.HtmlEncode(Tr.TranslateMM(explDef.Comment));
            writer.WriteLine(text);
            writer.WriteLine("</p>");
            writer.WriteLine("</td>");
            writer.WriteLine("<td width='20%'>&nbsp;</td>");
            writer.WriteLine("</tr>");
            writer.WriteLine("</table>");
            writer.WriteLine("</div>");
            writer.WriteLine("</body>");
            writer.WriteLine("</html>");
            // Flushing puts all the text into the stream, and rewinding lets the reader start at
            // the beginning. Closing the writer afterwards also closes the stream.
            writer.Flush();

            StreamReader rd = new StreamReader(ms);
            ms.Position = 0;
            String snippet = rd.ReadToEnd();
            writer.Close();
            return snippet;
        }
        public IEnumerable<AlfaExplNode> TraverseCreatedNodes()
        {
            // traverse all created nodes in depth-first order
            if (rootNode != null)
            {
                // This is a pre-order walk over nodes already created; no children are loaded. A
                // stack of enumerators replaces recursion, so deep trees do not grow the call
                // stack.
                var traversedTree = new Stack<IEnumerator<AlfaExplNode>>();
                traversedTree.Push(new List<AlfaExplNode> { rootNode }.GetEnumerator());
                while (traversedTree.Count > 0)
                {
                    var scope = traversedTree.Peek();
                    if (!scope.MoveNext())
                    {
                        traversedTree.Pop();
                        continue;
                    }

                    var currentNode = scope.Current;
                    yield return currentNode;

                    if (currentNode.HasSubNodes)
                    {
                        traversedTree.Push(currentNode.Nodes.GetEnumerator());
                    }
                }
            }
        }
        public (bool, IList<AlfaExplNode>) ExpandNodesByNodeIDs(IEnumerable<string> nodeIds)
        {
            // An empty id in nodeIds stands for the root. When one is present, the flag comes back
            // true and no top-level nodes are collected, so the returned list is empty.
            bool isAllNodesFound = nodeIds.Contains(string.Empty);
            AlfaExplNode rootNode = (AlfaExplNode)this.RootNode;
            string rootNodeId = rootNode.Id;

            // Each id is used as a level path, so an ancestor's id is shorter than its
            // descendants' ids. Ordering by length handles ancestors first, which lets the parent
            // walk below find an ancestor already in matchedNodes. Duplicates are dropped before
            // ordering.
            var tgtPaths = nodeIds
                .Select(nid => string.Empty == nid ? rootNodeId : nid)
                .Distinct()
                .OrderBy(nid => nid.Length);

            var matchedNodes = new HashSet<string>();
            var topLevelNodes = new List<AlfaExplNode>();

            foreach (var itgt in tgtPaths)
            {
                var targetNode = NavigateToNodeByLevelPathImpl(itgt);

                var requestedNode = targetNode;

                if (!requestedNode.HasSubNodes)
                {
                    GetNodeChildren(requestedNode);
                }

                // A node is marked expanded only when loading produced children, so leaves never
                // show as open.
                requestedNode.IsExpanded = requestedNode.HasSubNodes;

                if (!isAllNodesFound)
                {
                    var parentNode = (AlfaExplNode)requestedNode.Parent;

                    // Only ancestors are checked. A requested node counts as top level unless some
                    // ancestor was itself added as a top-level node earlier in this call.
                    while (parentNode != null)
                    {
                        // Walk up the hierarchy till root looking for the parent node had been already expanded.
                        // The subnodes are expanded here!
                        if (matchedNodes.Contains(parentNode.Id))
                            break;

                        parentNode = (AlfaExplNode)parentNode.Parent;
                    }

                    if (parentNode == null)
                    {
                        topLevelNodes.Add(requestedNode);
                        matchedNodes.Add(requestedNode.Id);
                    }
                }
            }
            return (isAllNodesFound, topLevelNodes);
        }
    }

}
