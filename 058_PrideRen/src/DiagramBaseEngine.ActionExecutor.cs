/*
 * Keeps a diagram's graphic objects in step with the model objects they show. Rescan and
 * Synchronize first run PrepareNodesRescan, which fills groupNodes and rescanNodeData, then attach
 * the model data trees to the nodes. Rescan also rebuilds grouped child items and recomputes links
 * for every enabled connection description; at the end it deletes each candidate link that no
 * model reference supports. The network generator starts from one object, follows model
 * connections level by level, places the new nodes in rows or columns and rescans links only
 * around actionNodes. The default-object generator runs report queries, creates top-level and
 * nested grouped items and lays them out on a grid. Every path shares the fields set here, so
 * GenerateNet needs InitGenNet first and GenerateDefaultObjects needs InitGenDefObjects first,
 * because gndt, gnAggrDefs, actionNodes and semObjDict are set there.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using QuanoLix;
using AlfaCore;
using MibeNor;

namespace PrideRen
{
    /// <summary>
    /// Исполнитель действий движка диаграмм
    /// </summary>
    public class DiagramEngineActionExecutor
    {
        /// <summary>
        /// Расширенный конструктор
        /// </summary>
        /// <param name="anEngine">Движок диаграмм</param>
        public DiagramEngineActionExecutor(DiagramBaseEngine anEngine)
        {
            // The diagram, its description and the model source are read from the engine once,
            // here. Every method below works through these fields and does not ask the engine
            // again, so an executor stays tied to the objects the engine held when it was
            // constructed.
            engine = anEngine;
            diagram = engine.Diagram;
            diagramDef = engine.DiagramDef;
            ms = engine.ModelSource;
        }

        #region Fields
        /// <summary>Движок диаграмм</summary>
        protected DiagramBaseEngine engine;

        /// <summary>Диаграмма</summary>
        protected AlfaDiagram diagram;

        /// <summary>Описание диаграммы</summary>
        protected AlfaDiagramDescription diagramDef;

        /// <summary>Источник моделей</summary>
        protected AlfaModelSource ms;

        /// <summary>Объекты легенды</summary>
        protected AlfaDiagramUserItemArray changeLegendItems = new AlfaDiagramUserItemArray();

        /// <summary>Деревья данных для обеспечения пересканирования объектов</summary>
        protected DiagramDataTrees rescanNodeData;

        /// <summary>Таблицы связей для обеспечения пересканирования связей</summary>
        protected AlfaIsolatedConnectionsArray rescanICArray;

        /// <summary>Узлы группировок</summary>
        protected AlfaDiagramObjectArray groupNodes;

        /// <summary>Массив узлов</summary>
        protected AlfaDiagramObjectArray nodes;

        /// <summary>Массив связей</summary>
        protected AlfaDiagramObjectArray allLinks;

        /// <summary>Массив связей</summary>
        protected AlfaDiagramObjectArray links;

        /// <summary>Массив действующих при пересканировании узлов</summary>
        protected AlfaDiagramObjectArray actionNodes;

        /// <summary>Словарь объектов диаграммы по ссылкам</summary>
        protected Dictionary<AlfaReference, AlfaDiagramObject> semObjDict = new Dictionary<AlfaReference, AlfaDiagramObject>();

        #region Fields of generation network
        /// <summary>Деревья данных генерации сети</summary>
        protected DiagramDataTrees gndt;

        /// <summary>Массив свойств классов агрегата в генерации сети</summary>
        protected AlfaAggregateNodeDefArray gnAggrDefs;

        /// <summary>Таблица соединений вершин</summary>
        protected AlfaNodeConnectionsArray gnncArray = new AlfaNodeConnectionsArray();

        /// <summary>Параметры генерации сети</summary>
        protected AlfaDiagramNetOptions gnOptions = new AlfaDiagramNetOptions();
        #endregion

        #region Fields of definition networks objects
        /// <summary>Параметры выгрузки объекта</summary>
        protected AlfaDiagramGenDefObjectsOptions gnDefOptions = new AlfaDiagramGenDefObjectsOptions();
        #endregion
        #endregion

        #region Properties
        /// <summary>Контекст доступа к модели</summary>
        public IAlfaContext Cntx
        {
            get
            {
                // Forwards to the context of the model source captured in the constructor.
                return ms.Context;
            }
        }
        #endregion

        #region Public Methods
        /// <summary>Пересканирование диаграммы</summary>
        public void Rescan()
        {
            // Nodes come before connections. RescanNodes attaches a data-tree node (SystemTag) and
            // an aggregate definition (its Tag) to every top-level and grouped node.
            // RescanConnections reads these to find outputs and inputs, and
            // LoadDiagramIsolatedConnections takes its references from the rescanNodeData built by
            // PrepareNodesRescan.
            PrepareNodesRescan();
            RescanNodes();

            // PrepareConnectionsRescan sets nodes, allLinks, links and rescanICArray, and
            // RescanConnections consumes them. When the diagram has no semantic nodes, the
            // preparation returns early and RescanConnections only handles links drawn by hand.
            PrepareConnectionsRescan();
            RescanConnections();
        }
        #endregion

        #region Protected Methods
        #region Legend tools
        /// <summary>Обновление отображения легенды</summary>
        protected void RescanChangeLegendItems()
        {
            // The list is created with the field, so this only returns when a subclass has
            // replaced it with null.
            if (changeLegendItems == null)
                return;
            // The flag is forced on for the rescan of each legend item. The finally block puts
            // back the value it had before, even if an item's Rescan throws, so the rest of the
            // diagram keeps its own setting.
            bool oldRescanProps = diagram.ObjectRescanProperties;
            try
            {
                diagram.ObjectRescanProperties = true;
                for (int i = 0; i < changeLegendItems.Count; i++)
                {
                    changeLegendItems[i].Rescan();
                }
            }
            finally
            {
                diagram.ObjectRescanProperties = oldRescanProps;
            }
        }

        /// <summary>Проверка на объект легенды изменений</summary>
        /// <param name="anObj">Проверяемый объект</param>
        /// <returns>Признак объекта легенды</returns>
        protected bool IsChangeLegendItem(AlfaDiagramObject anObj)
        {
            // Change-legend items are recognised only by this exact ItemSource value. They have no
            // model object behind them, so every scan keeps them out of model lookups and rescans
            // them on their own.
            return anObj is AlfaDiagramUserItem && ((AlfaDiagramUserItem)anObj).ItemSource == "SystemItems:ChangeLegend";
        }
        #endregion

        #region NodesRescan tools
        /// <summary>Подготовительная часть пересканирования узлов</summary>
        protected void PrepareNodesRescan()
        {
            // The definitions are fetched before the loop because the trimmed copies built below
            // are derived from them.
            AlfaAggregateNodeDefArray defs = GetAggregateNodeDefs();

            // groupNodes is rebuilt from scratch on each call. It ends up holding only top-level
            // semantic nodes: those with no group owner or with an aggregate owner. Each of these
            // becomes a root of the data tree.
            groupNodes = new AlfaDiagramObjectArray(diagram.Objects.Count);
            // Legend items from an earlier scan are dropped, so only the ones found in this pass
            // are rescanned.
            changeLegendItems.Clear();

            AlfaRefArray refs = new AlfaRefArray(diagram.Objects.Count);
            AlfaIntArray classIds = new AlfaIntArray();
            AlfaIntArray hiddenClassIds = new AlfaIntArray();
            for (int i = 0; i < diagram.Objects.Count; i++)
            {
                AlfaDiagramObject obj = diagram.Objects[i];
                // Legend items are set aside and are never looked up in the model.
                if (IsChangeLegendItem(obj)) //change legend item - don't search it in model
                {
                    changeLegendItems.Add(obj);
                }
                else if (obj.IsSemanticNode && !obj.ObjRef.IsEmpty)
                {
                    // The class of every semantic node with a reference is recorded. Nodes with an
                    // empty ObjRef are skipped entirely and keep their current state.
                    int classId = obj.ObjRef.ClassId;
                    classIds.Adjoin(classId);
                    // Only top-level objects become roots of the data tree. An object inside a
                    // non-aggregate group is reached through its owner's branch, so only its class
                    // is noted in hiddenClassIds; that class later decides which group branches
                    // are worth loading.
                    if (obj.GroupOwner == null || obj.GroupOwner.IsAggregate)
                    {
                        refs.Adjoin(obj.ObjRef);
                        groupNodes.Add(obj);
                    }
                    else
                    {
                        hiddenClassIds.Adjoin(classId);
                    }
                }
            }

            // One enabled and visible implicit connection is enough to disable pruning. Implicit
            // connections collect outputs and inputs from grouped subtrees that may have no
            // diagram object (see GetImplicitGroup and GetTreeNodeOutputs), so every group branch
            // must stay in the tree.
            bool bHasImpConn = false;
            for (int i = 0; i < diagramDef.Connections.Count; i++)
            {
                AlfaConnectionDescription con = diagramDef.Connections[i];
                if (!engine.IsDisabledDef(con) && con.Implicit && diagram.ViewSettings.IsVisible(con))
                {
                    bHasImpConn = true;
                    break;
                }
            }

            // neDefs starts empty. When no semantic node has a class, the data tree is requested
            // with no definitions at all.
            AlfaAggregateNodeDefArray neDefs = new AlfaAggregateNodeDefArray(ms);
            rescanNodeData = new DiagramDataTrees(ms);
            if (bHasImpConn)
            {
                neDefs = defs;
            }
            else
            {
                // Class ids that the model source cannot resolve are dropped here and therefore
                // never keep a group alive.
                AlfaClassArray hClasses = new AlfaClassArray();
                for (int i = 0; i < hiddenClassIds.Count; i++)
                {
                    AlfaClass cls = ms.FindClassById(hiddenClassIds[i]);
                    if (cls != null)
                        hClasses.Add(cls);
                }
                for (int i = 0; i < classIds.Count; i++)
                {
                    AlfaClass cls = ms.FindClassById(classIds[i]);
                    if (cls != null)
                    {
                        // Definitions are matched by class name. A class with no aggregate
                        // definition adds nothing to neDefs, so its objects get no branches below
                        // the root.
                        AlfaAggregateNodeDef nodeDef = defs.Find(cls.Name);
                        if (nodeDef != null)
                        {
                            // Groups are pruned on the AlfaAggregateNodeDef built from nodeDef,
                            // not on nodeDef itself, and the new definition is what goes into
                            // neDefs.
                            AlfaAggregateNodeDef newNodeDef = new AlfaAggregateNodeDef(nodeDef);
                            neDefs.Add(newNodeDef);

                            // The loop runs backwards so that RemoveAt does not shift entries that
                            // are still to be visited. Example: a definition groups classes A and
                            // B, and the only grouped objects on the diagram derive from A. The B
                            // group is removed and the data tree will not load B children.
                            for (int j = newNodeDef.Groups.Count - 1; j >= 0; j--)
                            {
                                AlfaNodeGroup nodeGroup = (AlfaNodeGroup)newNodeDef.Groups[j];
                                bool isVisibleClass = false;
                                for (int k = 0; k < hClasses.Count; k++)
                                {
                                    if (hClasses[k].HasParent(nodeGroup.ClassName))
                                    {
                                        isVisibleClass = true;
                                        break;
                                    }
                                }
                                if (!isVisibleClass)
                                {
                                    newNodeDef.Groups.RemoveAt(j);
                                }
                            }
                        }
                    }
                }
            }
            // Fills rescanNodeData using the roots and definitions chosen above.
            GetDataTreeForRescan(refs, neDefs);
        }

        /// <summary>Формирование деревьев данных для пересканирования</summary>
        /// <param name="groupRefs">Ссылки на объекты</param>
        /// <param name="entries">Свойства классов графических объектов</param>
        protected virtual void GetDataTreeForRescan(AlfaRefArray groupRefs, AlfaAggregateNodeDefArray entries)
        {
            // A threshold of -1 makes the method build the trees from the collected root
            // references. Any other value asks the existing trees to update from the groupNodes
            // objects instead. The method is virtual, so a subclass can replace this choice.
            int thresh = AlfaAggregateNodeDef.GetGeneralChildNodeThreshold(ms);
            if (thresh == -1)
            {
                rescanNodeData.GetDataTree(groupRefs, entries);
            }
            else
            {
                rescanNodeData.UpdateDataTree(groupNodes, entries);
            }
        }

        /// <summary>Пересканирование объектов</summary>
        protected void RescanNodes()
        {
            // Each top-level node is matched to its root in the first data tree by ObjRef. On a
            // match the tree node, its aggregate definition and the node description are bound,
            // and then the whole group is rescanned. When the model no longer returns the object,
            // its reference and SystemTag are cleared. The shape stays on the diagram, but every
            // later step treats it as a node without a model object.
            AlfaAggregateNodeDefArray defs = GetAggregateNodeDefs();

            // Get & update nodes
            bool bChanged = false;
            for (int i = 0; i < groupNodes.Count; i++)
            {
                AlfaDiagramNode node = (AlfaDiagramNode)groupNodes[i];
                int index = rescanNodeData.FirstTree.Roots.IndexOf(node.ObjRef);
                if (index != -1)
                {
                    AlfaDataTreeNode treeNode = rescanNodeData.FirstTree.Roots[index];
                    // The Tag must be set before RescanGroupNode, which reads it as the aggregate
                    // definition and returns false when it is null.
                    treeNode.Tag = defs.Find(treeNode.ClassName);
                    node.SystemTag = treeNode;
                    node.NodeDef = defs.FindNodeDef(treeNode.ClassName);
                    // The two arguments mean: do not force creation of missing children, but do
                    // recurse into every grouped sub-node.
                    if (RescanGroupNode(node, false, true))
                    {
                        // Marked flags the nodes whose groups changed in this pass.
                        node.Marked = true;
                        bChanged = true;
                    }
                }
                else
                {
                    node.ObjRef = AlfaReference.Empty;
                    node.SystemTag = null;
                }
            }

            // After all groups are updated, every non-link object refreshes itself, including
            // items just created inside groups and nodes whose reference was just cleared. Links
            // are handled later by RescanConnections.
            for (int i = 0; i < diagram.Objects.Count; i++)
            {
                AlfaDiagramObject obj = diagram.Objects[i];
                if (!obj.IsLink)
                    obj.Rescan();
            }

            // The diagram is flagged as modified only when at least one group reported a change.
            if (bChanged)
                diagram.Modified = true;
        }

        /// <summary>Пересканирование узла группировки</summary>
        /// <param name="node">Проверяемый узел</param>
        /// <param name="bAutoRescan">Признак принудительного пересканирования</param>
        /// <param name="bRescanSubNodes">Признак пересканирования узлов группировки для дочерних узлов</param>
        /// <returns>Признак проведенных изменений</returns>
        protected bool RescanGroupNode(AlfaDiagramNode node, bool bAutoRescan, bool bRescanSubNodes)
        {
            // Each guard returns false, meaning no change, when the node has no reference, no
            // bound tree node, no aggregate definition or no node description. RescanNodes clears
            // SystemTag for unmatched nodes, and the sub-node binding loop below clears it for
            // unmatched children, which is how those nodes reach these guards.
            if (node.ObjRef.IsEmpty)
                return false;

            if (node.SystemTag == null)
                return false;
            AlfaDataTreeNode treeNode = (AlfaDataTreeNode)node.SystemTag;
            if (treeNode.Tag == null)
                return false;
            AlfaAggregateNodeDef nodeDef = (AlfaAggregateNodeDef)treeNode.Tag;
            if (nodeDef.NodeDef == null)
                return false;
            if (node is AlfaDiagramUserItem)
            {
                AlfaDiagramUserItem userItem = (AlfaDiagramUserItem)node;
                // A user item is checked only if the diagram asks for image checks or the item's
                // group name is a standard one. If the diagram manager lacks the figure named by
                // ItemSource, the source from the node description is substituted and the toolbox
                // diagram's background shape is copied onto the item.
                if (diagram.CheckUserItemImage || AlfaDiagramUserItem.IsStandard(userItem.GroupName))
                {
                    if (nodeDef.NodeDef.Source != null &&
                       !diagram.DiagramManager.HasUserItem(nodeDef.NodeDef, userItem.ItemSource)) //Пользовательская фигура отсутствует
                    {
                        userItem.ItemSource = nodeDef.NodeDef.Source.ItemSource; //Подстановка источника

                        AlfaDiagram toolDiagram = userItem.FindToolboxDiagram();
                        if (toolDiagram != null && toolDiagram.VisibleBackgroundShape)
                        {
                            // The background shape is shown unless the toolbox diagram asks to
                            // keep the original shape rendering.
                            userItem.VisibleBackgroundShape = !toolDiagram.KeepOriginalShapeRendering;
                            userItem.SetShapeAttributes(toolDiagram.BackgroundShape);
                        }
                        userItem.Modified = true;
                        diagram.Modified = true;
                    }
                }
            }
            // A grouped item hidden internally is left as it is, and so is its whole subtree.
            if (node.IsGroupItem && node.HiddenInternal)
                return false;

            // If the view settings hide this kind of node, the node and everything under it is
            // hidden and the group is not touched. Otherwise the node is shown again, which undoes
            // a hide from an earlier pass.
            if (!diagram.ViewSettings.IsVisible(nodeDef.NodeDef))
            {
                node.HideInternalCascade();
                return false;
            }
            else
                node.ShowInternalCascade();

            // Children are bound with the full definitions from the engine, not with the pruned
            // copies used to build the tree in PrepareNodesRescan.
            AlfaAggregateNodeDefArray newDefs = GetAggregateNodeDefs();
            // Runs the rescan method attached to the node's description against this diagram node
            // before its group is compared with the model.
            engine.ExecuteObjectRescanMethod(nodeDef.NodeDef, node);

            //Проверка на циклы дерева
            if (!CheckTreeLoop(node))
            {
                return false;
            }

            bool bChanged = false;

            // treeRefs holds the references already in the group. newTreeRefs holds the model
            // children that this group may contain. hiddenTreeRefs holds the eligible children
            // whose node group the view settings hide.
            AlfaRefArray treeRefs = new AlfaRefArray(node.Group.Count); //refs from objects group
            AlfaRefArray newTreeRefs = new AlfaRefArray(node.Group.Count); //refs that can placed in object group
            AlfaRefArray hiddenTreeRefs = new AlfaRefArray(node.Group.Count); //refs that can placed in object group, but they's invisible

            for (int i = 0; i < node.Group.Count; i++)
            {
                //Находим ссылки группирующихся объектов группировки
                if (!node.Group[i].ObjRef.IsEmpty)
                {
                    treeRefs.Adjoin(node.Group[i].ObjRef);
                }
            }
            // A model child is eligible only when its class has an aggregate definition and the
            // engine defines a node group between the owner's class and the child's class.
            // Children of any other class are ignored and never created here.
            for (int i = 0; i < treeNode.Nodes.Count; i++)
            {
                AlfaDataTreeNode funcNode = treeNode.Nodes[i];
                AlfaAggregateNodeDef funcDef = newDefs.Find(funcNode.ClassName);
                if (funcDef != null)
                {
                    AlfaNodeGroup nodeGroup = engine.GetNodeGroup(nodeDef.NodeClass, funcDef.NodeClass);
                    if (nodeGroup != null)
                    {
                        newTreeRefs.Add(treeNode.Nodes[i].Reference);
                        if (!diagram.ViewSettings.IsVisible(nodeGroup))
                        {
                            hiddenTreeRefs.Add(treeNode.Nodes[i].Reference);
                        }
                    }
                }
            }

            // Example: the group holds A and B; the model gives B and C, and C's group is hidden.
            // Then removeRefs is {A} and createRefs is {C} minus {C}, which is empty. B stays, A
            // is deleted and C is not created.
            AlfaRefArray removeRefs = treeRefs.Difference(newTreeRefs); //ссылки, которые нужно удалить из группировки
            AlfaRefArray createRefs = newTreeRefs.Difference(treeRefs); //ссылки, которые нужно добавить к группировке
            createRefs = createRefs.Difference(hiddenTreeRefs); //невидимые ссылки в группу не добавляются

            // remove old objects
            AlfaDiagramObjectArray removeObjects = new AlfaDiagramObjectArray(10);
            // Members with an empty reference are always removed. Members no longer eligible are
            // removed as well. Members that are still eligible but hidden by view settings are
            // only hidden, so their layout survives until the setting changes.
            for (int i = 0; i < node.Group.Count; i++)
            {
                AlfaDiagramObject obj = node.Group[i];
                if (obj.ObjRef.IsEmpty)
                {
                    removeObjects.Add(obj);
                    continue;
                }
                if (removeRefs.IndexOf(obj.ObjRef) != -1)
                {
                    removeObjects.Add(obj);
                }
                else if (hiddenTreeRefs.IndexOf(obj.ObjRef) != -1)
                {
                    obj.HideInternalCascade();
                }
            }
            if (removeObjects.Count > 0)
            {
                // Removal is done in one cascade call after the scan, so node.Group is not changed
                // while it is being iterated.
                diagram.RemoveItemsCascade(removeObjects);
                bChanged = true;
            }
            // add new objects
            if (bAutoRescan || nodeDef.NodeDef.AutoRescanGroup)
            {
                // New items are created with an empty rectangle at the origin and are placed only
                // by being added to the group.
                AlfaDRect rect = new AlfaDRect(0, 0, 0, 0);

                for (int i = 0; i < createRefs.Count; i++)
                {
                    AlfaDiagramObject obj = diagram.CreateUserItem(createRefs[i], "", rect, false, -1);
                    if (obj != null)
                    {
                        // Each creation is recorded with the undo manager before the item joins
                        // the group, so it can be undone.
                        AlfaDiagramCommand com = new AlfaDiagramCommandCreate(diagram, obj);
                        diagram.UndoManager.AddCommand(com);

                        node.AddGroupItem(obj);
                        bChanged = true;
                    }
                }
            }
            // make hidden not align objects
            if (hiddenTreeRefs.Count > 0)
            {
                bChanged = true;
            }

            // get & update sub nodes
            for (int i = 0; i < node.Group.Count; i++)
            {
                AlfaDiagramObject obj = node.Group[i];
                if (obj is AlfaDiagramNode)
                {
                    AlfaDiagramNode subNode = (AlfaDiagramNode)obj;
                    int index = treeNode.Nodes.IndexOf(subNode.ObjRef);
                    if (index != -1)
                    {
                        AlfaDataTreeNode funcNode = treeNode.Nodes[index];
                        funcNode.Tag = newDefs.Find(funcNode.ClassName);
                        subNode.SystemTag = funcNode;
                        subNode.NodeDef = newDefs.FindNodeDef(funcNode.ClassName);
                        AlfaClass objClass = ms.FindClassByName(funcNode.ClassName);
                        if (objClass != null)
                            subNode.NodeGroup = nodeDef.FindNodeGroup(objClass, funcNode.PropertyName);
                    }
                    else
                    {
                        subNode.SystemTag = null;
                        subNode.NodeDef = null;
                    }
                }
            }
            // Recursion passes the same bAutoRescan, so a forced actualization also creates
            // missing objects at every depth. Members that changed are marked individually.
            if (bRescanSubNodes)
            {
                for (int i = 0; i < node.Group.Count; i++)
                {
                    if (RescanGroupNode((AlfaDiagramNode)node.Group[i], bAutoRescan, true))
                    {
                        node.Group[i].Marked = true;
                        bChanged = true;
                    }
                }
            }

            //Скрытие объектов, не помещающихся в таблицу группы
            if (node.GroupTableLayout && node.GroupRows > 0 && node.GroupColumns > 0)
            {
                int count = node.GroupRows * node.GroupColumns;
                int counter = 0;
                for (int i = 0; i < node.Group.Count; i++)
                {
                    AlfaDiagramObject obj = node.Group[i];
                    if (obj.Visible)
                    {
                        counter++;
                        if (counter > count)
                        {
                            obj.HideInternalCascade();
                            bChanged = true;
                        }
                    }
                }
            }
            return bChanged;
        }
        #endregion

        #region Synchronize tools
        /// <summary>Синхронизация образа диаграммы с моделью</summary>
        public void Synchronize()
        {
            // Uses the same preparation as Rescan, but only binds tree data and runs rescan
            // methods. Nothing is created, removed or hidden, and links are not touched.
            PrepareNodesRescan();
            SynchronizeNodes();
        }

        /// <summary>Синхронизация объекта с моделью</summary>
        protected void SynchronizeNodes()
        {
            // The binding matches RescanNodes, including clearing the reference of nodes the model
            // no longer returns, but no change flag is collected and the diagram is not marked
            // modified.
            AlfaAggregateNodeDefArray defs = GetAggregateNodeDefs();

            // Get & update nodes
            for (int i = 0; i < groupNodes.Count; i++)
            {
                AlfaDiagramNode node = (AlfaDiagramNode)groupNodes[i];
                int index = rescanNodeData.FirstTree.Roots.IndexOf(node.ObjRef);
                if (index != -1)
                {
                    AlfaDataTreeNode treeNode = rescanNodeData.FirstTree.Roots[index];
                    treeNode.Tag = defs.Find(treeNode.ClassName);
                    node.SystemTag = treeNode;
                    node.NodeDef = defs.FindNodeDef(treeNode.ClassName);

                    SynchronizeGroupNode(node);
                }
                else
                {
                    node.ObjRef = AlfaReference.Empty;
                    node.SystemTag = null;
                }
            }
        }

        /// <summary>Синхронизация узла группировки</summary>
        /// <param name="node">Проверяемый узел</param>
        protected void SynchronizeGroupNode(AlfaDiagramNode node)
        {
            // The guards match those in RescanGroupNode: a node without a reference, tree node,
            // aggregate definition or description is left alone.
            if (node.ObjRef.IsEmpty)
                return;

            if (node.SystemTag == null)
                return;
            AlfaDataTreeNode treeNode = (AlfaDataTreeNode)node.SystemTag;
            if (treeNode.Tag == null)
                return;
            AlfaAggregateNodeDef nodeDef = (AlfaAggregateNodeDef)treeNode.Tag;
            if (nodeDef.NodeDef == null)
                return;

            AlfaAggregateNodeDefArray newDefs = GetAggregateNodeDefs();
            // The node's rescan method runs before the loop check, as in RescanGroupNode.
            engine.ExecuteObjectRescanMethod(nodeDef.NodeDef, node);

            //Проверка на циклы дерева
            if (!CheckTreeLoop(node))
            {
                return;
            }

            // get & update sub nodes
            for (int i = 0; i < node.Group.Count; i++)
            {
                AlfaDiagramObject obj = node.Group[i];
                if (obj is AlfaDiagramNode)
                {
                    AlfaDiagramNode subNode = (AlfaDiagramNode)obj;
                    int index = treeNode.Nodes.IndexOf(subNode.ObjRef);
                    if (index != -1)
                    {
                        AlfaDataTreeNode funcNode = treeNode.Nodes[index];
                        funcNode.Tag = newDefs.Find(funcNode.ClassName);
                        subNode.SystemTag = funcNode;
                        subNode.NodeDef = newDefs.FindNodeDef(funcNode.ClassName);
                        AlfaClass objClass = ms.FindClassByName(funcNode.ClassName);
                        if (objClass != null)
                            subNode.NodeGroup = nodeDef.FindNodeGroup(objClass, funcNode.PropertyName);
                    }
                    else
                    {
                        subNode.SystemTag = null;
                        subNode.NodeDef = null;
                    }
                }
            }

            // Descends into every grouped node. CheckTreeLoop ends the descent when an ancestor
            // shows the same object in the same group.
            for (int i = 0; i < node.Group.Count; i++)
            {
                AlfaDiagramObject obj = node.Group[i];
                if (obj is AlfaDiagramNode) //Если группирующийся объект
                    SynchronizeGroupNode((AlfaDiagramNode)obj);
            }
        }
        #endregion

        #region ConnectionsRescan tools
        /// <summary>Подготовительная часть пересканирования связей</summary>
        protected void PrepareConnectionsRescan()
        {
            // nodes is replaced on every call and holds the semantic nodes the engine reports for
            // the diagram.
            nodes = new AlfaDiagramObjectArray(diagram.Objects.Count);
            engine.GetDiagramSemanticNodes(nodes);

            // With no nodes, links, allLinks and rescanICArray keep whatever an earlier call left,
            // or stay null on the first call. RescanDesignedShapeConnections handles the null case
            // of links.
            if (nodes.Count == 0) //Нет смысла получать остальное, так как это действие может оказаться очень продолжительным
                return;

            // Isolated connection tables are loaded for the references in rescanNodeData before
            // links are collected, so RescanConnections can read them for each description.
            LoadDiagramIsolatedConnections();
            GetAllDiagramLinks(); //Все связи
            // links is built from allLinks and then passed to GetDiagramRelations. It is the list
            // of candidates for deletion: every link that RescanConnections confirms is taken out
            // of it, and whatever is left is removed at the end.
            links = new AlfaDiagramObjectArray(allLinks); //Только для пересоздания
            engine.GetDiagramRelations(links); //Все связи, кроме виртуальных

            //Удаляем все виртуальные связи
            for (int i = links.Count - 1; i >= 0; i--)
            {
                if (links[i].Generated)
                    links.RemoveAt(i);
            }

            // The search stops at the first enabled description that the view settings show.
            bool bExistVisibleConnection = false; //Признак того, что существует видимая связь
            for (int i = 0; i < diagramDef.Connections.Count; i++)
            {
                AlfaConnectionDescription conn = diagramDef.Connections[i];
                if (!engine.IsDisabledDef(conn))
                {
                    bExistVisibleConnection = diagram.ViewSettings.IsVisible(conn);
                    if (bExistVisibleConnection) //есть видимые связи
                        break;
                }
            }

            // If no connection kind is visible, clearing nodes makes RescanConnections stop after
            // the pass over hand-drawn links. The candidate links are hidden rather than deleted,
            // so they return once a kind is shown again.
            if (!bExistVisibleConnection)
            {
                nodes.Clear(); //Связи не пересканируются
                links.HideInternalCascade();
            }
        }

        /// <summary>Получение всех связей диаграммы</summary>
        protected void GetAllDiagramLinks()
        {
            // allLinks is the pool that FindExistingConnection searches. RescanComplexConnections
            // also appends the links it creates, so later descriptions see them.
            allLinks = new AlfaDiagramObjectArray(diagram.Objects.Count);
            engine.GetDiagramSemanticLinks(allLinks);

            //Удаляем все виртуальные связи
            for (int i = allLinks.Count - 1; i >= 0; i--)
            {
                if (allLinks[i].Generated)
                    allLinks.RemoveAt(i);
            }
        }

        /// <summary>Обновление состояния существующих связей</summary>
        protected void RescanDesignedShapeConnections()
        {
            // links is null only when PrepareConnectionsRescan has never got past its early
            // return. In that case the links are collected here from the diagram objects directly,
            // provided nodes is empty.
            if (links == null) //Связи не запрашивались, так как Nodes.Count = 0
            {
                if (nodes.Count != 0)
                    return;

                //Запрашиваем связи
                links = new AlfaDiagramObjectArray(diagram.Objects.Count);
                for (int i = 0; i < diagram.Objects.Count; i++)
                {
                    AlfaDiagramObject obj = diagram.Objects[i];
                    if (obj.IsLink && !obj.Generated)
                        links.Add(obj);
                }
            }

            //Переносим связи которые созданы на диаграмме
            for (int i = links.Count - 1; i >= 0; i--)
            {
                AlfaDiagramObject link = links[i];
                if (!link.IsSemantic)
                {
                    links.RemoveAt(i);
                    link.Rescan();
                }
            }
        }

        /// <summary>Проверка на то что нужно пересканировать связь</summary>
        /// <param name="param">Параметры сканирования связи</param>
        /// <param name="fromNode">Узел источник</param>
        /// <param name="toNode">Узел назначения</param>
        /// <returns>Результат проверки.
        /// True - нужно сканировать
        /// False - не сканируем</returns>
        protected virtual bool IsValidConnectionNodes(RescanConnectionParams param, AlfaDiagramNode fromNode, AlfaDiagramNode toNode)
        {
            // While actionNodes exists (it is set by the generators), any pair that includes an
            // action node is accepted, even a self pair that the description forbids. Otherwise a
            // node is paired with itself only if the description allows self connections. The
            // method is virtual, so subclasses can narrow the pairs further.
            if (actionNodes != null) //Идёт сканирования связей для узлов....
            {
                if (actionNodes.IndexOfObject(fromNode) >= 0 ||
                    actionNodes.IndexOfObject(toNode) >= 0)
                {
                    return true;
                }
            }

            if (fromNode == toNode && param.con != null && !param.con.AllowSelfConnection) // нельзя связывать саму с собой
            {
                return false;
            }

            return true;
        }

        /// <summary>Пересканирование связей</summary>
        protected void RescanConnections()
        {
            //Пересканируем соединения которые нарисованы разработчиком
            RescanDesignedShapeConnections();

            // Hand-drawn links are always refreshed first; the guards below only stop the
            // model-driven part.
            if (diagramDef == null)
                return;
            if (ms == null)
                return;

            if (nodes.Count == 0)
                return;

            //Находим повторяющиеся узлы
            bool[] bIsRepeatReadpodIndex = new bool[nodes.Count];
            AlfaRefArray nodeReffs = new AlfaRefArray(nodes.Count);
            for (int i = 0; i < nodes.Count; i++)
            {
                AlfaReference refNodeRef = nodes[i].ObjRef;
                nodeReffs.Add(refNodeRef);
                if (!bIsRepeatReadpodIndex[i])
                {
                    for (int j = i + 1; j < nodes.Count; j++)
                    {
                        if (nodes[j].ObjRef.Equals(refNodeRef))
                            bIsRepeatReadpodIndex[j] = true;
                    }
                }
            }

            // Обработка описаний соединений
            RescanConnectionParams param = new RescanConnectionParams();

            // Every enabled description is checked against every ordered pair of nodes, so the
            // cost grows with descriptions × nodes².
            for (int i = 0; i < diagramDef.Connections.Count; i++)
            {
                AlfaConnectionDescription con = diagramDef.Connections[i];

                if (engine.IsDisabledDef(con)) //Отключённые описания пропускаем
                    continue;
                // An empty LinkClass means a simple connection. A named class that the model does
                // not know makes the description unusable, so it is skipped.
                if (con.LinkClass != "" && ms.FindClassByName(con.LinkClass) == null) //Пропускаем те соединения, которые не существуют
                    continue;

                //Нужно определить видимы ли связи по соединениям
                AlfaIsolatedConnections icConns = null;
                // Descriptions stored in an isolated table need that table to be loaded. Without
                // it the description produces no links in this pass.
                if (con.CommitedIsolation)
                {
                    icConns = rescanICArray.Find(con);
                    if (icConns == null)
                        continue;
                }

                // One params object is reused for all pairs: the description, source and target
                // fields are overwritten as the loops advance.
                param.con = con;

                //Синхронизация проверки соединений на те состояния которые были проверены к этому моменту
                Hashtable syncHash = new Hashtable();

                for (int j = 0; j < nodes.Count; j++) // Цикл по всем объектам диаграммы
                {
                    // A node can only be a source if it has tree data, an aggregate definition and
                    // a class that derives from the description's FromClass. All other nodes are
                    // skipped as sources.
                    if (con.Rescan && bIsRepeatReadpodIndex[j])
                        continue;
                    AlfaDiagramNode fromNode = (AlfaDiagramNode)nodes[j];
                    param.fromNode = fromNode;
                    AlfaDataTreeNode fNode = null;
                    if (fromNode.SystemTag != null)
                        fNode = (AlfaDataTreeNode)fromNode.SystemTag;

                    if (fNode == null)
                        continue;
                    AlfaAggregateNodeDef fDef = (AlfaAggregateNodeDef)fNode.Tag;
                    if (fDef == null)
                        continue;

                    AlfaReference fRef = fromNode.ObjRef;
                    AlfaClass fClass = fDef.NodeClass;
                    if (fClass == null || !fClass.HasParent(con.FromClass)) //Если класс начала не наследник то нужны другие связи
                        continue;
                    // The output-side fields are reset for each source so that values from the
                    // previous source cannot leak into this one.
                    param.fromRef = fRef;
                    param.implicitFromRefs = null;
                    param.outputs = null;
                    param.implicitOutputs = null;

                    // The source's outputs are computed once, at its first target that passes all
                    // checks, and then reused for every further target.
                    bool bOutputProcessed = false;
                    for (int k = 0; k < nodes.Count; k++) // Цикл по всем объектам диаграммы
                    {
                        if (con.Rescan && bIsRepeatReadpodIndex[k])
                            continue;
                        AlfaDiagramNode toNode = (AlfaDiagramNode)nodes[k];
                        if (!IsValidConnectionNodes(param, fromNode, toNode))
                            continue;

                        // Self pairs pass only when the description allows them. A pair in which
                        // one node is a group ancestor of the other is never connected.
                        if (fromNode == toNode)
                        {
                            if (!con.AllowSelfConnection)
                                continue;
                        }
                        else if (fromNode.HasGroupParent(toNode) || toNode.HasGroupParent(fromNode))
                        {
                            continue;
                        }

                        param.toNode = toNode;
                        // The target needs tree data, an aggregate definition and a class derived
                        // from the description's ToClass, mirroring the source checks.
                        AlfaDataTreeNode tNode = (AlfaDataTreeNode)toNode.SystemTag;
                        if (tNode == null)
                            continue;
                        AlfaAggregateNodeDef tDef = (AlfaAggregateNodeDef)tNode.Tag;
                        if (tDef == null)
                            continue;

                        AlfaReference tRef = toNode.ObjRef;
                        AlfaClass tClass = tDef.NodeClass;
                        if (tClass == null || !tClass.HasParent(con.ToClass))//Если класс назначения не наследник то нужны другие связи
                            continue;

                        AlfaValue outputValue = null;
                        if (!bOutputProcessed)
                        {
                            // Outputs come from the isolated table when the description uses one.
                            // Otherwise they come from the OutputProperty value, but only when the
                            // source definition lists that property as an output and the value is
                            // defined; in any other case outputs stays null.
                            if (con.CommitedIsolation) //Получаем исходящие связи из самостоятельной таблицы
                            {
                                param.outputs = new RefHashArray(icConns.GetOutputs(fRef));
                            }
                            else
                            {
                                if (fDef.OutputProps.Contains(con.OutputProperty))
                                    outputValue = fNode[con.OutputProperty];
                                if (outputValue != null && outputValue.Defined())
                                {
                                    param.outputs = new RefHashArray(outputValue.GetReferences());
                                }
                            }
                            // For implicit descriptions, the outputs of grouped subtrees without a
                            // visible diagram object are merged into implicitOutputs. When there
                            // is no link class, every reference in those subtrees also becomes
                            // implicitFromRefs, which CheckSimpleConnections matches against.
                            if (con.Implicit) //Получаем ссылки из группирующихся объектов
                            {
                                AlfaDataTreeNodeArray treeNodes = GetImplicitGroup(fromNode, fNode);
                                RefHashArray intRefs = null;
                                for (int l = 0; l < treeNodes.Count; l++)
                                {
                                    AlfaDataTreeNode item = treeNodes[l];
                                    RefHashArray outs = GetTreeNodeOutputs(item);
                                    if (intRefs == null)
                                    {
                                        intRefs = outs;
                                    }
                                    else if (outs != null)
                                    {
                                        intRefs.UnionOf(outs.RefArray);
                                    }
                                }
                                if (intRefs != null)
                                {
                                    param.implicitOutputs = intRefs;
                                }

                                if (con.LinkClass == "")
                                    param.implicitFromRefs = GetAllReferences(treeNodes);
                            }
                            bOutputProcessed = true;
                        }
                        // outputValue is reused to hold the target's input value.
                        outputValue = null;
                        param.toRef = tRef;
                        param.implicitToRefs = null;
                        param.inputs = null;
                        param.implicitInputs = null;
                        // A target already seen under this description reuses its cached input
                        // data and skips the model reads.
                        if (syncHash[toNode] != null)
                        {
                            RescanConnectionParams prevPar = (RescanConnectionParams)syncHash[toNode];
                            param.implicitToRefs = prevPar.implicitToRefs;
                            param.inputs = prevPar.inputs;
                            param.implicitInputs = prevPar.implicitInputs;
                        }
                        else
                        {
                            // Inputs are read exactly as outputs are, from the isolated table or
                            // from the InputProperty value, using the target's own definition.
                            if (con.CommitedIsolation)//Получаем входящие связи из самостоятельной таблицы
                            {
                                param.inputs = new RefHashArray(icConns.GetInputs(tRef));
                            }
                            else
                            {
                                if (tDef.InputProps.Contains(con.InputProperty))
                                    outputValue = tNode[con.InputProperty];
                                if (outputValue != null && outputValue.Defined())
                                {
                                    param.inputs = new RefHashArray(outputValue.GetReferences());
                                }
                            }
                            // This mirrors the implicit output collection, but it gathers inputs
                            // of the target's unshown subtrees and stores the subtree references
                            // as implicitToRefs.
                            if (con.Implicit) //Получаем ссылки из группирующихся объектов
                            {
                                AlfaDataTreeNodeArray treeNodes = GetImplicitGroup(toNode, tNode);
                                RefHashArray intRefs = null;
                                for (int l = 0; l < treeNodes.Count; l++)
                                {
                                    AlfaDataTreeNode item = treeNodes[l];
                                    RefHashArray outs = GetTreeNodeInputs(item);
                                    if (intRefs == null)
                                    {
                                        intRefs = outs;
                                    }
                                    else if (outs != null)
                                    {
                                        intRefs.UnionOf(outs.RefArray);
                                    }
                                }
                                if (intRefs != null)
                                {
                                    param.implicitInputs = intRefs;
                                }

                                if (con.LinkClass == "")
                                    param.implicitToRefs = GetAllReferences(treeNodes);
                            }
                            // A separate params object created from the current one is cached,
                            // because param itself is overwritten for the next pair.
                            RescanConnectionParams parSync = new RescanConnectionParams(param);
                            syncHash.Add(toNode, parSync);
                        }
                        // A description that names a link class is matched through the model
                        // objects of that class; otherwise the nodes are linked directly.
                        if (con.LinkClass != "")
                        {
                            RescanComplexConnections(param); //Обработка через класс связи
                        }
                        else
                        {
                            RescanSimpleConnections(param); //Обработка без класса связи
                        }
                    }
                }
            }

            // Удаление лишних связей
            if (links.Count > 0)
            {
                diagram.RemoveItemsCascade(links);
                diagram.Modified = true;
            }
        }

        /// <summary>Проверка возможности создания простых соединений</summary>
        /// <param name="param">Параметры сканрования соединений</param>
        /// <returns>Признак создания соединений</returns>
        protected bool CheckSimpleConnections(RescanConnectionParams param)
        {
            // Explicit case: the source's outputs contain the target; if an InputProperty is set,
            // the target's inputs must also contain the source. Or the target's inputs contain the
            // source, and then the source's outputs must contain the target if an OutputProperty
            // is set. Example: A.Next holds B and no InputProperty is set, so A→B qualifies.
            bool bCreateOutputConnection = false;
            if (!param.con.Implicit)
            {
                if (param.outputs != null && param.outputs.Contains(param.toRef))
                {
                    bCreateOutputConnection = true;
                    //Обработка свойств
                    if (param.con.InputProperty != "")
                    {
                        if (param.inputs == null || !param.inputs.Contains(param.fromRef))
                            return false;
                    }
                }
                else if (param.inputs != null && param.inputs.Contains(param.fromRef))
                {
                    bCreateOutputConnection = true;

                    if (param.con.OutputProperty != "")
                    {
                        if (param.outputs == null || !param.outputs.Contains(param.toRef))
                            return false;
                    }
                }
            }
            else //Будет всегда лишь одна связь, невзависимо от результата проверки на свойства
            {
                // Implicit case: only one link is wanted per pair. It is allowed when the target
                // has implicit refs and inputs, and either the source's outputs touch the target's
                // subtree, or the source's implicit outputs touch that subtree or the target
                // itself.
                if ((param.implicitToRefs != null && param.implicitInputs != null) &&
                    ((param.outputs != null && param.outputs.HasIntersection(param.implicitToRefs)) ||
                     (param.implicitOutputs != null && (param.implicitOutputs.HasIntersection(param.implicitToRefs) || param.implicitOutputs.Contains(param.toRef)))))
                {
                    bCreateOutputConnection = true;
                }
            }
            return bCreateOutputConnection;
        }

        /// <summary>Пересканирование соединений без новых классов</summary>
        /// <param name="param">Параметры сканрования соединений</param>
        protected virtual void RescanSimpleConnections(RescanConnectionParams param)
        {
            if (CheckSimpleConnections(param))
            {
                AlfaDiagramLink link = null;

                // Simple links are found among the source's outputs by target and by a reference
                // with class id 0. This is what separates them from link-class links, which the
                // complex path matches with a non-zero class id.
                for (int k = 0; k < param.fromNode.Outputs.Count; k++)
                {
                    link = param.fromNode.Outputs[k];
                    if (link.ObjRef.ClassId == 0 && link.To != null && link.To == param.toNode)
                    {
                        // A user link whose figure the diagram manager lacks takes the
                        // description's source, under the same conditions used for user items in
                        // RescanGroupNode.
                        if (!link.Generated && link is AlfaDiagramUserLink)
                        {
                            AlfaDiagramUserLink userLink = (AlfaDiagramUserLink)link;
                            if (!diagram.DiagramManager.HasUserLink(param.con, userLink.LinkSource))
                            {
                                if (diagram.CheckUserLinkImage || AlfaDiagramUserLink.IsStandard(userLink.GroupName))
                                {
                                    if (param.con.Source != null)
                                    {
                                        userLink.LinkSource = param.con.Source.ItemSource;
                                        userLink.Modified = true;
                                        diagram.Modified = true;
                                    }
                                }
                            }
                        }

                        // A matched link leaves the candidate list so it survives the final
                        // removal. It is then bound to the description.
                        links.Remove(link);
                        link.ConDef = param.con;
                        // Visibility is decided in order: a user-hidden end also hides the link; a
                        // hidden description, an implicit self loop or an internally hidden end
                        // hides it internally. In the hidden branches the search goes on, so
                        // further matching links are kept too; only a visible match ends it.
                        if (param.fromNode.HiddenByUser || param.toNode.HiddenByUser)
                            link.HideByUserCascade();
                        if (!diagram.ViewSettings.IsVisible(param.con))
                        {
                            link.HideInternalCascade();
                        }
                        else if (param.con.Implicit && link.From == link.To)
                        {
                            link.HideInternalCascade();
                        }
                        else if (param.fromNode.HiddenInternal || param.toNode.HiddenInternal)
                        {
                            link.HideInternalCascade();
                        }
                        else
                        {
                            link.ShowInternalCascade();
                            engine.ExecuteObjectRescanMethod(param.con, link);
                            link.Rescan();
                            return; //link is finded
                        }
                    }
                }

                // source node is self node
                if (param.con.Implicit && param.fromNode == param.toNode)
                    return;

                // skip invisible objects
                if (param.fromNode.HiddenByUser || param.toNode.HiddenByUser)
                    return;

                //Create new simple link
                if (diagram.ViewSettings.IsVisible(param.con) && engine.CreateConnectionsOnRescan)
                {
                    link = engine.CreateConnection(param.fromNode, param.toNode, param.con, AlfaReference.Empty);
                    // Implicit links get the DisableAutoSize flag, which RescanLink also sets.
                    if (param.con.Implicit)
                        link.SetPersistentFlags(AlfaDiagramObjectPersistentState.DisableAutoSize, true);
                }
            }
        }

        /// <summary>Пересканирование соединений с новыми классами</summary>
        /// <param name="param">Параметры сканрования соединений</param>
        protected virtual void RescanComplexConnections(RescanConnectionParams param)
        {
            // Explicit descriptions intersect the source's outputs with the target's inputs
            // directly.
            if (!param.con.Implicit)
            {
                // Make link references for each complex connection
                RescanComplexConnections(param, param.outputs, param.inputs);
                return;
            }

            // Implicit descriptions make two passes: the union of the source's outputs against the
            // target's implicit inputs, then the source's implicit outputs against the union of
            // the target's inputs. Links from either side of the grouping can therefore be found.
            RefHashArray rha = param.GetOutputsUnion();
            RescanComplexConnections(param, rha, param.implicitInputs);
            rha = param.GetInputsUnion();
            RescanComplexConnections(param, param.implicitOutputs, rha);
        }

        /// <summary>Пересканирование соединений по ссылкам на связи</summary>
        /// <param name="param">Параметры сканрования соединений</param>
        /// <param name="outputs">Исходящая ссылки начала соединения</param>
        /// <param name="inputs">Входящие ссылки для конца соединения</param>
        protected virtual void RescanComplexConnections(RescanConnectionParams param, RefHashArray outputs, RefHashArray inputs)
        {
            // If either side has no references, there can be no link object between the nodes.
            if (outputs == null || inputs == null)
                return;

            // пересечение: остаются только ссылки(инстансы) выходящие из объекта и ссылающиеся на конечный объект.
            AlfaRefArray links = outputs.Intersection(inputs).RefArray;

            if (links.Count == 0)//Ссылки не пересекаются
                return;

            Hashtable map = null;
            // With more than 50 outputs, a lookup table from reference text to the first matching
            // link is built once. This replaces the linear search of all outputs for each
            // reference.
            if (param.fromNode.Outputs.Count > 50)
            {
                map = new Hashtable();
                for (int i = 0; i < param.fromNode.Outputs.Count; i++)
                {
                    AlfaDiagramLink linkForSearch = param.fromNode.Outputs[i];
                    if (linkForSearch.ObjRef.ClassId != 0 && linkForSearch.To != null && linkForSearch.To == param.toNode)
                    {
                        string key = linkForSearch.ObjRef.ToString();
                        if (map[key] == null)//Может существовать ещё связи между fromNode и toNode с такими же ссылками
                        {
                            map.Add(key, linkForSearch);
                        }
                    }
                }
            }

            // The references are walked backwards so RemoveAt keeps the remaining indexes valid. A
            // reference whose class does not derive from the description's link class is dropped.
            for (int j = links.Count - 1; j >= 0; j--)
            {
                AlfaReference lnkRef = links[j];

                AlfaClass lnkClass = ms.FindClassById(lnkRef.ClassId);

                if (lnkClass == null || !lnkClass.HasParent(param.con.LinkClass))
                {
                    links.RemoveAt(j);//Ссылки оказались выходными не для всех объектов назначения (может оказаться даже что и не из всех объектов группы)
                    continue;
                }

                // On the table path a found link is confirmed and rescanned. The reference leaves
                // the local list only when it is currently the last entry. A reference missing
                // from the table is left for the creation step.
                if (map != null)
                {
                    string key = lnkRef.ToString();
                    if (map[key] != null)
                    {
                        AlfaDiagramLink prev = (AlfaDiagramLink)map[key];
                        if (j == links.Count - 1)
                        {
                            links.RemoveAt(j);
                        }
                        this.links.Remove(prev);
                        RescanLink(param, prev);
                    }
                    continue;
                }

                // find & rescan exists equal connection or create new
                for (int k = 0; k < param.fromNode.Outputs.Count; k++)
                {
                    AlfaDiagramLink linkForSearch = param.fromNode.Outputs[k];

                    if (linkForSearch.ObjRef.ClassId != 0 && linkForSearch.To != null && linkForSearch.To == param.toNode && linkForSearch.ObjRef.Equals(lnkRef))
                    {
                        if (j == links.Count - 1)
                        {
                            links.RemoveAt(j);
                        }
                        this.links.Remove(linkForSearch);
                        RescanLink(param, linkForSearch);
                        break;//Потому как ищем лишь один объект, так как связь одна
                    }
                }
            }
            // When every reference matched a link already on the diagram, nothing is left to
            // create.
            if (links.Count == 0)//Пересканировали существующие links
                return;

            // New links are only made between visible nodes, never for an implicit self pair and
            // never for a description the view settings hide.
            if (!param.fromNode.Visible || !param.toNode.Visible) //Невидимые объекты
                return;

            // skip self object connection
            if (param.con.Implicit && param.fromNode == param.toNode)
                return;

            if (!diagram.ViewSettings.IsVisible(param.con))
                return;

            // create new links with References
            for (int k = 0; k < links.Count; k++)
            {
                AlfaReference lnkRef = links[k];
                AlfaDiagramLink link = null;
                // For descriptions with Rescan set, a link with the same link reference and the
                // same end references may already exist elsewhere, for example on a duplicate
                // node. If it is still a candidate it is taken over; if it was already confirmed,
                // nothing is created.
                if (param.con.Rescan)
                {
                    link = FindExistingConnection(this.allLinks, param.con, param.fromRef, param.toRef, lnkRef);
                    if (link != null)
                    {
                        if (!this.links.Contains(link))
                            continue;
                        this.links.Remove(link);
                        RescanLink(param, link);
                        continue;
                    }
                }
                if (engine.CreateConnectionsOnRescan)
                {
                    link = engine.CreateConnection(param.fromNode, param.toNode, param.con, lnkRef);
                    if (link != null)
                    {
                        // The new link is added to allLinks so that FindExistingConnection finds
                        // it for later descriptions and pairs.
                        allLinks.Add(link); //Связи участвуют в других проверках фигур ...
                        if (param.con.Implicit)
                            link.SetPersistentFlags(AlfaDiagramObjectPersistentState.DisableAutoSize, true);
                    }
                }
            }
        }

        /// <summary>Пересканирование связи</summary>
        /// <param name="param">Параметры сканрования соединений</param>
        /// <param name="link">Связь</param>
        protected void RescanLink(RescanConnectionParams param, AlfaDiagramLink link)
        {
            //Устанавливаем свойство отвечающее за отображение на диаграмме нарисованной разработчиком
            if (link is AlfaDiagramUserLink)
            {
                // The same figure substitution as in RescanSimpleConnections, applied to links
                // found through link references.
                AlfaDiagramUserLink userLink = (AlfaDiagramUserLink)link;
                if (!diagram.DiagramManager.HasUserLink(param.con, userLink.LinkSource))
                {
                    if (diagram.CheckUserLinkImage || AlfaDiagramUserLink.IsStandard(userLink.GroupName))
                    {
                        if (param.con.Source != null)
                        {
                            userLink.LinkSource = param.con.Source.ItemSource;
                            userLink.Modified = true;
                            diagram.Modified = true;
                        }
                    }
                }
            }

            link.ConDef = param.con;

            //Устанавливаем видимость и выполняем действия пересканирования связи
            if ((link.From != null && link.From.HiddenByUser) || (link.To != null && link.To.HiddenByUser))
                link.HideByUserCascade();
            if (param.con.Implicit && link.From == link.To)
            {
                link.HideInternalCascade();
            }
            else if (!diagram.ViewSettings.IsVisible(param.con))
            {
                link.HideInternalCascade();
            }
            else if ((link.From != null && link.From.HiddenInternal) || (link.To != null && link.To.HiddenInternal))
            {
                link.HideInternalCascade();
            }
            else
            {
                link.ShowInternalCascade();
                engine.ExecuteObjectRescanMethod(param.con, link);
                link.Rescan();

                if (param.con.Implicit)
                    link.SetPersistentFlags(AlfaDiagramObjectPersistentState.DisableAutoSize, true);
            }
        }
        #endregion
        #endregion

        #region PrivateMethods
        /// <summary>Получение набора свойств классов узлов</summary>
        /// <returns>Набор свойств</returns>
        protected AlfaAggregateNodeDefArray GetAggregateNodeDefs()
        {
            // Every call asks the engine again; the result is not kept between methods.
            return engine.GetAggregateNodeDefs();
        }

        /// <summary>Проверка на циклы дерева</summary>
        /// <param name="node">Проверяемый или расставляемый объект</param>
        /// <returns>True - конфигурация дерева корректна
        ///          False - конфигурация дерева некорректна</returns>
        protected bool CheckTreeLoop(AlfaDiagramNode node)
        {
            // Walks up the group owners. Example: A groups B, and B groups another object for A in
            // the same node group. The walk from that inner object reaches A, so the method
            // returns false.
            AlfaDiagramObject objDad = node.GroupOwner;
            while (objDad != null)
            {
                if (objDad is AlfaDiagramNode) //Если группирующийся объект
                {
                    AlfaDiagramNode dadNode = (AlfaDiagramNode)objDad;
                    if (dadNode.ObjRef.Equals(node.ObjRef) && dadNode.NodeGroup == node.NodeGroup)
                    {
                        return false;//Противоречие
                    }
                }
                objDad = objDad.GroupOwner;
            }
            return true;//Противоречия не найдены
        }

        /// <summary>Загрузка таблиц связи для заданных в узлах ссылах</summary>
        protected void LoadDiagramIsolatedConnections()
        {
            // A fresh table set is built on each call. Without rescanNodeData it stays empty, so
            // every isolated description is skipped in RescanConnections.
            rescanICArray = new AlfaIsolatedConnectionsArray();
            if (rescanNodeData == null)
                return;

            for (int i = 0; i < diagramDef.Connections.Count; i++)
            {
                AlfaConnectionDescription def = diagramDef.Connections[i];
                if (def.CommitedIsolation)
                {
                    // Descriptions that FindByDescription matches are gathered into one
                    // AlfaIsolatedConnections, and a new entry is added for each description that
                    // matches none.
                    AlfaIsolatedConnections conns = rescanICArray.FindByDescription(def);
                    if (conns == null)
                    {
                        conns = new AlfaIsolatedConnections();
                        rescanICArray.Add(conns);
                    }
                    conns.Add(def);
                }
            }
            // The diagram handler, if the engine has one, can set an SQL filter on the tables
            // before they are loaded.
            IAlfaDiagramHandler handler = engine.GetDiagramHandler();
            if (handler != null)
                handler.SetSqlFilterForConnections(diagram, rescanICArray);

            // Connections are loaded only for objects in the first data tree, roots and grouped
            // children alike.
            AlfaRefArray refs = rescanNodeData.FirstTree.GetNodeReferences();
            rescanICArray.LoadConnections(ms, refs);
        }

        /// <summary>Загрузка таблиц связи для заданных в узлах ссылах</summary>
        /// <param name="refs">Загружаемые ссылки</param>
        protected void LoadIsolatedConnections(AlfaRefArray refs)
        {
            // Same as LoadDiagramIsolatedConnections, but for a given reference set and without
            // the handler's filter. The generators use it to load only the objects around
            // actionNodes.
            rescanICArray = new AlfaIsolatedConnectionsArray();
            for (int i = 0; i < diagramDef.Connections.Count; i++)
            {
                AlfaConnectionDescription def = diagramDef.Connections[i];
                if (def.CommitedIsolation)
                {
                    AlfaIsolatedConnections conns = rescanICArray.FindByDescription(def);
                    if (conns == null)
                    {
                        conns = new AlfaIsolatedConnections();
                        rescanICArray.Add(conns);
                    }
                    conns.Add(def);
                }
            }
            rescanICArray.LoadConnections(ms, refs);
        }

        /// <summary>Получение дочерних группы узлов, которые не обслуживаются объектом группировки</summary>
        /// <param name="node">Объект группировки</param>
        /// <param name="treeNode">Дерево группировки</param>
        /// <returns>Неинициализированный набор дочерних ветвей</returns>
        protected AlfaDataTreeNodeArray GetImplicitGroup(AlfaDiagramNode node, AlfaDataTreeNode treeNode)
        {
            // A data-tree child counts as implicit when no group member refers to it as its
            // SystemTag while being not hidden internally. Implicit connections read outputs and
            // inputs only from these unshown subtrees.
            AlfaDataTreeNodeArray nodes = new AlfaDataTreeNodeArray(treeNode.Nodes.Count);
            for (int i = 0; i < treeNode.Nodes.Count; i++)
            {
                AlfaDataTreeNode subNode = treeNode.Nodes[i];
                AlfaDiagramObject obj = null;
                for (int j = 0; j < node.Group.Count; j++)
                {
                    AlfaDiagramObject itemObj = node.Group[j];
                    if (itemObj.SystemTag == subNode && !itemObj.HiddenInternal)
                    {
                        obj = itemObj;
                        break;
                    }
                }
                if (obj == null)
                    nodes.Add(subNode);
            }
            return nodes;
        }

        /// <summary>Получение исходящих ссылок для дерева</summary>
        /// <param name="treeNode">Данные дерева</param>
        /// <returns>Хеш ссылок объектов дерева</returns>
        protected RefHashArray GetTreeNodeOutputs(AlfaDataTreeNode treeNode)
        {
            // Builds the set bottom-up: the children's outputs first, then this node's output
            // properties from its definition, then its isolated-table outputs. The first non-null
            // child set is reused as the result and grows with each union.
            RefHashArray refs = null;

            for (int i = 0; i < treeNode.Nodes.Count; i++)
            {
                AlfaDataTreeNode node = treeNode.Nodes[i];
                RefHashArray subRefs = GetTreeNodeOutputs(node);
                if (refs == null)
                {
                    refs = subRefs;
                }
                else if (subRefs != null)
                {
                    refs.UnionOf(subRefs.RefArray);
                }
            }

            AlfaAggregateNodeDef def = GetAggregateNodeDefs().Find(treeNode.ClassName);
            if (def != null)
            {
                for (int i = 0; i < def.OutputProps.Count; i++)
                {
                    AlfaValue val = treeNode[def.OutputProps[i]];
                    if (val != null && val.Defined())
                    {
                        AlfaRefArray arr = val.GetReferences();
                        if (refs == null)
                        {
                            refs = new RefHashArray(arr);
                        }
                        else
                        {
                            refs.UnionOf(arr);
                        }
                    }
                }
            }

            // If nothing was found above, a new set is built from the isolated-table references
            // alone, so the caller gets an object either way.
            AlfaRefArray isoRefs = rescanICArray.GetOutputs(treeNode.Reference);
            if (refs == null)
            {
                refs = new RefHashArray(isoRefs);
            }
            else if (isoRefs != null)
            {
                refs.UnionOf(isoRefs);
            }
            return refs;
        }

        /// <summary>Получение входящих ссылок для дерева</summary>
        /// <param name="treeNode">Данные дерева</param>
        /// <returns>Хеш ссылок объектов дерева</returns>
        protected RefHashArray GetTreeNodeInputs(AlfaDataTreeNode treeNode)
        {
            // Mirror of GetTreeNodeOutputs for inputs: children first, then input properties, then
            // isolated-table inputs.
            RefHashArray refs = null;

            for (int i = 0; i < treeNode.Nodes.Count; i++)
            {
                AlfaDataTreeNode node = treeNode.Nodes[i];
                RefHashArray subRefs = GetTreeNodeInputs(node);
                if (refs == null)
                {
                    refs = subRefs;
                }
                else if (subRefs != null)
                {
                    refs.UnionOf(subRefs.RefArray);
                }
            }

            AlfaAggregateNodeDef def = GetAggregateNodeDefs().Find(treeNode.ClassName);
            if (def != null)
            {
                for (int i = 0; i < def.InputProps.Count; i++)
                {
                    AlfaValue val = treeNode[def.InputProps[i]];
                    if (val != null && val.Defined())
                    {
                        AlfaRefArray arr = val.GetReferences();
                        if (refs == null)
                        {
                            refs = new RefHashArray(arr);
                        }
                        else
                        {
                            refs.UnionOf(arr);
                        }
                    }
                }
            }

            AlfaRefArray isoRefs = rescanICArray.GetInputs(treeNode.Reference);
            if (refs == null)
            {
                refs = new RefHashArray(isoRefs);
            }
            else if (isoRefs != null)
            {
                refs.UnionOf(isoRefs);
            }
            return refs;
        }

        /// <summary>Экстрактор ссылок</summary>
        /// <param name="array">Деревья данных</param>
        /// <returns>Хеш ссылок</returns>
        protected RefHashArray GetAllReferences(AlfaDataTreeNodeArray array)
        {
            // Flattens each subtree into one set, with every node's own reference added before its
            // children's.
            RefHashArray refs = new RefHashArray();
            for (int i = 0; i < array.Count; i++)
            {
                GetAllReferences(array[i], ref refs);
            }
            return refs;
        }

        /// <summary>Экстрактор ссылок для дерева</summary>
        /// <param name="treeNode">Данные дерева</param>
        /// <param name="result">Извлечённые ссылки дерева</param>
        protected void GetAllReferences(AlfaDataTreeNode treeNode, ref RefHashArray result)
        {
            // The ref parameter passes one shared set down the recursion, so each level adds to
            // it.
            result.Adjoin(treeNode.Reference);
            for (int i = 0; i < treeNode.Nodes.Count; i++)
            {
                GetAllReferences(treeNode.Nodes[i], ref result);
            }
        }

        /// <summary>Поиск существующей связи для пересоединения</summary>
        /// <param name="allLinks">Массив связей</param>
        /// <param name="con">Описание соединения</param>
        /// <param name="fromRef">Ссылка источника</param>
        /// <param name="toRef">Ссылка получателя</param>
        /// <param name="linkRef">Ссылка на добавочный объект</param>
        /// <returns>Объект связи</returns>
        protected AlfaDiagramLink FindExistingConnection(AlfaDiagramObjectArray allLinks, AlfaConnectionDescription con, AlfaReference fromRef, AlfaReference toRef, AlfaReference linkRef)
        {
            // Linear search over the given array, which shadows the field of the same name. The
            // first link whose own reference, source reference and target reference all match is
            // returned, or null.
            for (int i = 0; i < allLinks.Count; i++)
            {
                if (allLinks[i] is AlfaDiagramLink)
                {
                    AlfaDiagramLink link = (AlfaDiagramLink)allLinks[i];
                    if (link.ObjRef.Equals(linkRef) &&
                        link.From != null && link.From.ObjRef.Equals(fromRef) &&
                        link.To != null && link.To.ObjRef.Equals(toRef))
                    {
                        return link;
                    }
                }
            }
            return null;
        }
        #endregion

        #region Interface methods
        #region ActualizeGroup
        /// <summary>Актуализация формы объектов группы в соответствии с моделью</summary>
        /// <param name="node">Узел объектов узлов группы</param>
        public bool ActualizeGroup(AlfaDiagramNode node)
        {
            // Links are rescanned only when the group was actualized and the diagram is in layout
            // mode. actionNodes must already exist, as InitGenNet or InitGenDefObjects create it.
            // The node and its members become action nodes, tables are loaded only for their
            // references, and only their non-generated links become candidates. RescanConnections
            // can therefore delete links touching these nodes alone.
            bool res = ActualizeGroupNode(node);
            if (res && diagram.LayoutMode)
            {
                engine.Synchronize();

                nodes = new AlfaDiagramObjectArray(diagram.Objects.Count);
                engine.GetDiagramSemanticNodes(nodes);

                AlfaRefArray refs = new AlfaRefArray(nodes.Count);
                actionNodes.Add(node);
                refs.Add(node.ObjRef);
                for (int i = 0; i < node.Group.Count; i++)
                {
                    AlfaDiagramObject obj = node.Group[i];
                    actionNodes.Add(obj);
                    refs.Add(obj.ObjRef);
                }

                // Duplicates are removed because several group members may show the same model
                // object.
                refs.RemoveDuplications();
                LoadIsolatedConnections(refs);
                links = new AlfaDiagramObjectArray(100);
                for (int i = 0; i < actionNodes.Count; i++)
                {
                    AlfaDiagramNode actNode = (AlfaDiagramNode)actionNodes[i];
                    for (int j = 0; j < actNode.Outputs.Count; j++)
                    {
                        AlfaDiagramLink outLink = actNode.Outputs[j];
                        if (!outLink.Generated)
                            links.Adjoin(outLink);
                    }
                    for (int j = 0; j < actNode.Inputs.Count; j++)
                    {
                        AlfaDiagramLink inLink = actNode.Inputs[j];
                        if (!inLink.Generated)
                            links.Adjoin(inLink);
                    }
                }
                GetAllDiagramLinks();

                RescanConnections();
            }

            return res;
        }

        /// <summary>Актуализация формы объектов группы в соотвествии с моделью</summary>
        /// <param name="node">Узел объектов группы</param>
        /// <returns>Признак актуализации</returns>
        protected bool ActualizeGroupNode(AlfaDiagramNode node)
        {
            AlfaAggregateNodeDefArray defs = GetAggregateNodeDefs();

            // A legend item replaces the legend list and is rescanned alone; it is never looked up
            // in the model.
            if (IsChangeLegendItem(node))//change legend item - don't search it in model
            {
                changeLegendItems.Clear();
                changeLegendItems.Add(node);

                RescanChangeLegendItems();
                return true;
            }

            AlfaRefArray refs = new AlfaRefArray(1);
            refs.Add(node.ObjRef);
            // A separate data tree with the full definitions is built for just this node, so the
            // shared rescanNodeData is left as it is.
            DiagramDataTrees nd = new DiagramDataTrees(ms);
            AlfaDataTree tree = nd.GetDataTree(refs, defs);

            int index = tree.Roots.IndexOf(node.ObjRef);
            if (index != -1)
            {
                AlfaDataTreeNode treeNode = tree.Roots[index];
                node.SystemTag = treeNode;
                node.NodeDef = defs.FindNodeDef(treeNode.ClassName);
                treeNode.Tag = defs.Find(treeNode.ClassName);
                // Creation is forced, but sub-nodes are not rescanned, so only this node's own
                // group is brought up to date. The node is marked and true is returned even when
                // nothing changed. Returns false without touching the node when the model does not
                // return it.
                RescanGroupNode(node, true, false);
                node.Marked = true;
                return true;
            }
            return false;
        }
        #endregion

        #region ActualizeAllNodes
        /// <summary>Актуализация всех узлов диаграммы в соотвествии с моделью</summary>
        public void ActualizeAllNodesRecursive()
        {
            // Unlike PrepareNodesRescan, only visible semantic nodes are used and no definitions
            // are pruned. The local groupNodes shadows the field, so the field is left as it is.
            AlfaAggregateNodeDefArray defs = GetAggregateNodeDefs();

            AlfaDiagramObjectArray groupNodes = new AlfaDiagramObjectArray(diagram.Objects.Count);
            AlfaRefArray refs = new AlfaRefArray(diagram.Objects.Count);
            changeLegendItems.Clear();
            for (int i = 0; i < diagram.Objects.Count; i++)
            {
                AlfaDiagramObject obj = diagram.Objects[i];
                if (IsChangeLegendItem(obj))//change legend item - don't search it in model
                {
                    // Each legend item found clears the list before being added. Example: with
                    // three legend items only the last one in object order is rescanned.
                    changeLegendItems.Clear();
                    changeLegendItems.Add(obj);
                }
                else if (obj.IsSemanticNode && obj.Visible)
                {
                    if (obj.GroupOwner == null || obj.GroupOwner.IsAggregate)
                    {
                        if (!obj.ObjRef.IsEmpty)
                        {
                            refs.Adjoin(obj.ObjRef);
                            groupNodes.Add(obj);
                        }
                    }
                }
            }

            RescanChangeLegendItems();

            DiagramDataTrees nd = new DiagramDataTrees(ms);
            AlfaDataTree dataTree = nd.GetDataTree(refs, defs);

            // Get & update nodes
            bool bChanged = false;
            for (int i = 0; i < groupNodes.Count; i++)
            {
                AlfaDiagramNode node = (AlfaDiagramNode)groupNodes[i];
                int index = dataTree.Roots.IndexOf(node.ObjRef);
                if (index != -1)
                {
                    AlfaDataTreeNode treeNode = dataTree.Roots[index];
                    treeNode.Tag = defs.Find(treeNode.ClassName);
                    node.SystemTag = treeNode;
                    node.NodeDef = defs.FindNodeDef(treeNode.ClassName);
                    // Forced creation with recursion: missing children are created at every depth
                    // of every top-level group.
                    if (RescanGroupNode(node, true, true))
                    {
                        node.Marked = true;
                        bChanged = true;
                    }
                }
                else
                {
                    node.ObjRef = AlfaReference.Empty;
                    node.SystemTag = null;
                }
            }
            if (bChanged)
                diagram.Modified = true;
        }

        /// <summary>Актуализация всех узлов диаграммы в соотвествии с моделью без актуализации внутренних объекты группировки </summary>
        public void ActualizeAllNodes()
        {
            // Roots are collected as in ActualizeAllNodesRecursive, but every visible semantic
            // node is then bound directly, grouped ones included, and actualized without
            // recursion.
            AlfaAggregateNodeDefArray defs = GetAggregateNodeDefs();

            AlfaRefArray refs = new AlfaRefArray(diagram.Objects.Count);
            changeLegendItems.Clear();
            for (int i = 0; i < diagram.Objects.Count; i++)
            {
                AlfaDiagramObject obj = diagram.Objects[i];
                if (IsChangeLegendItem(obj))//change legend item - don't search it in model
                {
                    changeLegendItems.Clear();
                    changeLegendItems.Add(obj);
                }
                else if (obj.IsSemanticNode && obj.Visible)
                {
                    if (obj.GroupOwner == null || obj.GroupOwner.IsAggregate)
                    {
                        if (!obj.ObjRef.IsEmpty)
                        {
                            refs.Adjoin(obj.ObjRef);
                        }
                    }
                }
            }
            RescanChangeLegendItems();

            DiagramDataTrees nd = new DiagramDataTrees(ms);
            AlfaDataTree dataTree = nd.GetDataTree(refs, defs);

            AlfaDataTreeNodeArray allNodes = dataTree.GetAllNodes();
            Hashtable nodeHash = new Hashtable();
            // Every tree node, at any depth, is indexed by its reference. When a reference occurs
            // more than once, the first tree node reached wins.
            for (int i = 0; i < allNodes.Count; i++)
            {
                AlfaDataTreeNode dataNode = allNodes[i];
                AlfaReference dataRef = dataNode.Reference;
                if (nodeHash[dataRef] == null)
                    nodeHash.Add(dataRef, dataNode);
            }

            AlfaDiagramObjectArray groupNodes = new AlfaDiagramObjectArray(diagram.Objects.Count);
            for (int i = 0; i < diagram.Objects.Count; i++)
            {
                AlfaDiagramObject obj = diagram.Objects[i];
                if (obj.IsSemanticNode && obj.Visible && !obj.ObjRef.IsEmpty)
                    groupNodes.Add(obj);
            }

            bool bChanged = false;
            for (int i = 0; i < groupNodes.Count; i++)
            {
                AlfaDiagramNode node = (AlfaDiagramNode)groupNodes[i];
                // Nodes whose reference is missing from the hash lose their reference and tree
                // data, as in RescanNodes.
                AlfaDataTreeNode treeNode = (AlfaDataTreeNode)nodeHash[node.ObjRef];
                if (treeNode != null)
                {
                    treeNode.Tag = defs.Find(treeNode.ClassName);
                    node.SystemTag = treeNode;
                    node.NodeDef = defs.FindNodeDef(treeNode.ClassName);
                    if (RescanGroupNode(node, true, false))
                    {
                        node.Marked = true;
                        bChanged = true;
                    }
                }
                else//Если ссылки слетели из-за изменения в БД
                {
                    node.ObjRef = AlfaReference.Empty;
                    node.SystemTag = null;
                }
            }
            if (bChanged)
                diagram.Modified = true;
        }
        #endregion

        #region Network Generator
        /// <summary>Узлы пересетей генерации сети</summary>
        public AlfaNodeConnectionsArray GenNetNodeConnections
        {
            get { return gnncArray; }
        }

        /// <summary>Получение параметров генерации сети</summary>
        public AlfaDiagramNetOptions GenNetOptions
        {
            get { return gnOptions; }
        }

        /// <summary>Отправка параметров генерации сети</summary>
        /// <param name="anOptions">Параметры генерации сети</param>
        public void InitGenNet(AlfaDiagramNetOptions anOptions)
        {
            // The order matters: gnAggrDefs must be set before GetNodeConnectionsArray, which
            // walks it. actionNodes is reset here, and semObjDict is rebuilt from the objects
            // currently on the diagram.
            gndt = new DiagramDataTrees(engine.ModelSource);
            gnOptions = anOptions;
            gnAggrDefs = GetAggregateNodeDefs();
            gnncArray = GetNodeConnectionsArray(anOptions.Connections);
            actionNodes = new AlfaDiagramObjectArray();
            CreateSemObjDictionary();
        }

        /// <summary>Получение ссылок связанных с заданным набором ссылок</summary>
        /// <param name="levelRefs">Ссылки заданного уровня </param>
        /// <param name="ncArray">Таблица связей</param>
        /// <param name="bReverse">Признак обратного направления</param>
        /// <returns>Набор ссылок</returns>
        protected AlfaRefArray GetNextLevelRefs(AlfaRefArray levelRefs, AlfaNodeConnectionsArray ncArray, bool bReverse)
        {
            // The references of one level are first expanded through the data tree so that grouped
            // children count as well. The loop runs while treeRefs still has entries and never
            // removes any itself, so it depends on SortReferencesByClass shrinking treeRefs as it
            // moves references into classRefs. Any exception from GetConnectedObjects makes the
            // method return null instead of a partial set.
            AlfaRefArray treeRefs = gndt.GetDataTree(levelRefs, gnAggrDefs).GetNodeReferences();
            RefHashArray nextLevel = new RefHashArray();
            while (treeRefs.Count > 0)
            {
                AlfaRefArray classRefs = new AlfaRefArray();
                int classId = ms.SortReferencesByClass(treeRefs, classRefs);
                if (classId != 0)
                {
                    AlfaClass cls = ms.FindClassById(classId);
                    if (cls != null)
                    {
                        AlfaNodeConnections ncs = ncArray.Find(cls);
                        if (ncs != null)
                        {
                            try
                            {
                                AlfaRefArray refs = ncs.GetConnectedObjects(classRefs, bReverse);
                                nextLevel.UnionOf(refs);
                            }
                            catch (Exception)
                            {
                                return null;
                            }
                        }
                    }
                }
            }
            return nextLevel.RefArray;
        }

        /// <summary>Формирование таблицы соединений вершин по описаниям соединений</summary>
        /// <param name="conDefs">Описания соединений</param>
        /// <returns>Таблица соединений вершин</returns>
        public AlfaNodeConnectionsArray GetNodeConnectionsArray(AlfaConnectionDescriptionArray conDefs)
        {
            // For each description, every aggregate class derived from FromClass gets it as an
            // output. This happens when the description uses an isolated table, or when the class
            // has the OutputProperty and either there is no link class or the link class has the
            // ToProperty. The same test is made for classes derived from ToClass, using
            // InputProperty and FromProperty, and those classes get it as an input.
            AlfaNodeConnectionsArray ncArray = new AlfaNodeConnectionsArray();
            for (int i = 0; i < conDefs.Count; i++)
            {
                AlfaConnectionDescription def = conDefs[i];
                AlfaClass connClass = ms.FindClassByName(def.FromClass);
                if (connClass != null)
                {
                    for (int j = 0; j < gnAggrDefs.Count; j++)
                    {
                        AlfaClass cls = gnAggrDefs[j].NodeClass;
                        if (cls != null && cls.HasParent(connClass.Name))
                        {
                            bool use = false;
                            if (def.CommitedIsolation)
                            {
                                use = true;//Нет смысла проверять свойства
                            }
                            else if (def.OutputProperty != "" && cls.HasProperty(def.OutputProperty))
                            {
                                string propName = def.OutputProperty;

                                use = true;
                                if (def.LinkClass != "") // связь через отдельный класс объекта
                                {
                                    use = false;
                                    AlfaClass linkCls = ms.FindClassByName(def.LinkClass);
                                    if (linkCls != null && def.ToProperty != "" && linkCls.HasProperty(def.ToProperty))
                                    {
                                        propName += "." + def.ToProperty;
                                        use = true;
                                    }
                                }
                            }
                            if (use)
                            {
                                AlfaNodeConnections nodeConn = ncArray.Find(cls);
                                if (nodeConn == null)
                                {
                                    nodeConn = new AlfaNodeConnections(ms, cls);
                                    ncArray.Add(nodeConn);
                                }
                                nodeConn.AddOutput(def);
                            }
                        }
                    }
                }
                connClass = ms.FindClassByName(def.ToClass);
                if (connClass != null)
                {
                    for (int j = 0; j < gnAggrDefs.Count; j++)
                    {
                        AlfaClass cls = gnAggrDefs[j].NodeClass;
                        if (cls != null && cls.HasParent(connClass.Name))
                        {
                            bool use = false;
                            if (def.CommitedIsolation)
                            {
                                use = true;//Нет смысла проверять свойства
                            }
                            else if (def.InputProperty != "" && cls.HasProperty(def.InputProperty))
                            {
                                string propName = def.InputProperty;

                                use = true;
                                if (def.LinkClass != "") // связь через отдельный класс объекта
                                {
                                    use = false;
                                    AlfaClass linkCls = ms.FindClassByName(def.LinkClass);
                                    if (linkCls != null && def.FromProperty != "" && linkCls.HasProperty(def.FromProperty))
                                    {
                                        propName += "." + def.FromProperty;
                                        use = true;
                                    }
                                }
                            }
                            if (use)
                            {
                                AlfaNodeConnections nodeConn = ncArray.Find(cls);
                                if (nodeConn == null)
                                {
                                    nodeConn = new AlfaNodeConnections(ms, cls);
                                    ncArray.Add(nodeConn);
                                }
                                nodeConn.AddInput(def);
                            }
                        }
                    }
                }
            }
            return ncArray;
        }

        /// <summary>Генерация сети</summary>
        /// <param name="obj">Начальный объект</param>
        public void GenerateNet(AlfaDiagramObject obj)
        {
            // Breadth-first walk over at most Levels levels. Example with Levels = 2: start S
            // gives {A, B}. A is already on the diagram, so it becomes an action node without a
            // level entry; level 1 is {B}, and level 2 is expanded from {B} alone.
            AlfaReference aRef = obj.ObjRef;
            AlfaRefArray levelRefs = new AlfaRefArray(aRef);
            int level = 0;
            ArrayList levelRefsArray = new ArrayList(gnOptions.Levels);
            Dictionary<AlfaReference, AlfaReference> processedNodeRefs = new Dictionary<AlfaReference, AlfaReference>();
            // The start object is marked processed, so a connection that leads back to it does not
            // place it again.
            processedNodeRefs[aRef] = aRef;

            while (levelRefs.Count != 0 && level < gnOptions.Levels)
            {
                AlfaRefArray nextRefs = GetNextLevelRefs(levelRefs, gnncArray, gnOptions.Reverse);
                nextRefs.RemoveDuplications();
                for (int i = nextRefs.Count - 1; i >= 0; i--)
                {
                    AlfaReference nextRef = nextRefs[i];

                    // References whose class has no node description could not be drawn, so they
                    // are dropped.
                    if (!IsValidInGenerateNet(nextRef))
                    {
                        nextRefs.RemoveAt(i);
                        continue;
                    }

                    AlfaDiagramObject semObj;
                    // Objects already on the diagram are not created again; they only join
                    // actionNodes, so their links are rescanned later. They are not expanded
                    // further, because levelRefs holds only new references.
                    if (semObjDict.TryGetValue(nextRef, out semObj))
                    {
                        actionNodes.Adjoin(semObj);
                        nextRefs.RemoveAt(i);
                        continue;
                    }

                    //Проверка на обработку объектов с циклами
                    AlfaReference processedNodeRef;
                    // References already placed on an earlier level are dropped, which stops
                    // cycles in the model from repeating the walk.
                    if (processedNodeRefs.TryGetValue(nextRef, out processedNodeRef))
                    {
                        nextRefs.RemoveAt(i);
                    }
                }
                if (nextRefs.Count > 0)
                {
                    foreach (AlfaReference lRef in nextRefs)
                    {
                        processedNodeRefs[lRef] = lRef;
                    }
                    AlfaRefArray nextlevelRefs = new AlfaRefArray(nextRefs);
                    levelRefsArray.Add(nextlevelRefs);
                }

                levelRefs = nextRefs;
                level++;
            }

            // When no new object was found, nothing is laid out and no links are rescanned.
            if (levelRefsArray.Count == 0)
                return;

            // Level placement starts from the top-left corner of the start object's occupied
            // rectangle.
            AlfaDRect objRect = obj.OccupiedRectangle();
            gnOptions.StartPoint = objRect.TopLeft;
            GenerateNodeLevels(levelRefsArray, gnOptions);

            // In layout mode the links around actionNodes are rescanned, which now hold both the
            // new objects and those already on the diagram. This is the same restricted sequence
            // used by ActualizeGroup.
            if (diagram.LayoutMode)
            {
                engine.Synchronize();

                nodes = new AlfaDiagramObjectArray(diagram.Objects.Count);
                engine.GetDiagramSemanticNodes(nodes);

                AlfaRefArray refs = new AlfaRefArray(actionNodes.Count);
                for (int i = 0; i < actionNodes.Count; i++)
                {
                    AlfaDiagramObject actObj = actionNodes[i];
                    refs.Add(actObj.ObjRef);
                }
                refs.RemoveDuplications();
                LoadIsolatedConnections(refs);
                links = new AlfaDiagramObjectArray(100);
                for (int i = 0; i < actionNodes.Count; i++)
                {
                    AlfaDiagramNode actNode = (AlfaDiagramNode)actionNodes[i];
                    for (int j = 0; j < actNode.Outputs.Count; j++)
                    {
                        AlfaDiagramLink outLink = actNode.Outputs[j];
                        if (!outLink.Generated)
                            links.Adjoin(outLink);
                    }
                    for (int j = 0; j < actNode.Inputs.Count; j++)
                    {
                        AlfaDiagramLink inLink = actNode.Inputs[j];
                        if (!inLink.Generated)
                            links.Add(inLink);
                    }
                }
                GetAllDiagramLinks();

                RescanConnections();
            }
        }

        /// <summary>Проверка, обработки ссылки при генерации сети</summary>
        /// <param name="aRef">Проверяемая ссылка</param>
        /// <returns>Признак обработки ссылки</returns>
        protected bool IsValidInGenerateNet(AlfaReference aRef)
        {
            bool bRes = false;
            AlfaClass cls = ms.FindClassById(aRef.ClassId);
            if (cls != null)
                bRes = engine.GetNodeDescription(null, cls) != null;

            return bRes;
        }

        /// <summary>Генерация вершин сети по уровням</summary>
        /// <param name="levelRefsArray">Уровни простановки объектов</param>
        /// <param name="options">Опции генерации</param>
        protected void GenerateNodeLevels(ArrayList levelRefsArray, AlfaDiagramNetOptions options)
        {
            //Находим максимум в длине массива
            int pos = 0;
            // pos ends as the size of the largest level. Each level is centred against that size.
            for (int i = 0; i < levelRefsArray.Count; i++)
            {
                pos = Math.Max(pos, ((AlfaRefArray)levelRefsArray[i]).Count);
            }

            AlfaDPoint aStartPoint = options.StartPoint;
            // Reverse places the levels toward smaller coordinates by flipping the sign of the
            // step.
            int k = 1;
            if (options.Reverse)
                k = -1;

            if (options.Horizontal)
            {
                // Horizontal mode: levels step along X by HorDistance and spread along Y by
                // VerDistance. Example: level sizes 3 and 1 with VerDistance 50 give len 150, so
                // the single node sits at Y + 50 and the three at Y, Y + 50 and Y + 100. Start X
                // 100 with HorDistance 200 gives columns at 300 and 500.
                double len = pos * options.VerDistance;
                double delta = aStartPoint.X + k * options.HorDistance;
                // The level position is clamped at 0. Example: reverse from X 100 with step 200
                // gives -100, which becomes 0, and every further level also stays at 0.
                delta = Math.Max(0, delta);

                for (int i = 0; i < levelRefsArray.Count; i++)
                {
                    AlfaRefArray levelRefs = (AlfaRefArray)levelRefsArray[i];
                    int lenLevel = levelRefs.Count;
                    double start = (len - options.VerDistance * lenLevel) / 2;
                    for (int j = 0; j < levelRefs.Count; j++)
                    {
                        AlfaDPoint levelPoint = new AlfaDPoint(delta, aStartPoint.Y + start + j * options.VerDistance);
                        AlfaReference aLevelRef = levelRefs[j];
                        CreateLevelNode(aLevelRef, levelPoint);
                    }
                    delta += k * options.HorDistance;
                    delta = Math.Max(0, delta);
                }
            }
            else
            {
                // Vertical mode mirrors the horizontal one: levels step along Y by VerDistance and
                // spread along X by HorDistance.
                double len = pos * options.HorDistance;
                double delta = aStartPoint.Y + k * options.VerDistance;
                delta = Math.Max(0, delta);

                for (int i = 0; i < levelRefsArray.Count; i++)
                {
                    AlfaRefArray levelRefs = (AlfaRefArray)levelRefsArray[i];
                    int lenLevel = levelRefs.Count;
                    double start = (len - options.HorDistance * lenLevel) / 2;
                    for (int j = 0; j < levelRefs.Count; j++)
                    {
                        AlfaDPoint levelPoint = new AlfaDPoint(aStartPoint.X + start + j * options.HorDistance, delta);
                        AlfaReference aLevelRef = levelRefs[j];
                        CreateLevelNode(aLevelRef, levelPoint);
                    }
                    delta += k * options.VerDistance;
                    delta = Math.Max(0, delta);
                }
            }
        }

        /// <summary>Создание вершин сети</summary>
        /// <param name="aLevelRef">Ссылка создаваемой вершины</param>
        /// <param name="nodePoint">Координаты объекта</param>
        /// <returns>Созданный объект</returns>
        protected (AlfaDiagramObject mainObj, AlfaDiagramObject groupObj) CreateLevelNode(AlfaReference aLevelRef, AlfaDPoint nodePoint)
        {
            // Returns the object created for the reference and, separately, the new top-level
            // object. For a free node both are the same. For an item that can only live in a
            // group, groupObj is the owner created on the way, or null when the owner was already
            // on the diagram.
            AlfaDiagramUserItem mainObj = null;
            AlfaDiagramObject groupObj = null;

            AlfaClass itemClass = ms.FindClassById(aLevelRef.ClassId);
            if (itemClass == null)
                return (null, null);
            AlfaNodeDescription itemNodeDef = engine.GetNodeDescription(null, itemClass);
            if (itemNodeDef == null)
                return (null, null);

            if (!itemNodeDef.GroupItemOnly)
            {
                // A free node is created at the given point, recorded as an action node with undo
                // support, and registered in semObjDict so later references find it.
                mainObj = diagram.CreateUserItem(aLevelRef, nodePoint);
                mainObj.NodeDef = itemNodeDef;
                actionNodes.Add(mainObj);
                AlfaDiagramCommand com = new AlfaDiagramCommandCreate(diagram, mainObj);
                diagram.UndoManager.AddCommand(com);
                semObjDict[aLevelRef] = mainObj;
                groupObj = mainObj;
            }
            else
            {
                if (itemNodeDef.GroupOwner == "")
                    return (null, null);

                // GroupOwner is a comma-separated list of property names. The first property whose
                // value yields a referenced object with a node description and a node group for
                // this item's class decides the owner.
                AlfaStrArray groupOwnerProps = new AlfaStrArray(itemNodeDef.GroupOwner, ',');
                foreach (string propName in groupOwnerProps)
                {
                    AlfaValue propVal = ms.GetRefValue(aLevelRef, propName);
                    if (propVal == null || !propVal.Defined() || !propVal.IsRefValue())
                        continue;

                    AlfaRefArray refs = propVal.GetReferences();
                    if (refs.Count == 0)
                        continue;
                    AlfaReference lRef = refs[0];
                    AlfaClass cls = ms.FindClassById(lRef.ClassId);
                    if (cls == null)
                        continue;
                    AlfaNodeDescription ownerNodeDef = engine.GetNodeDescription(null, cls);
                    if (ownerNodeDef == null)
                        continue;

                    AlfaNodeGroup nodeGroup = engine.GetNodeGroup(cls, itemClass);
                    if (nodeGroup == null)
                        continue;

                    AlfaDiagramObject ownerNode;

                    // A missing owner is created first, by a recursive call at the same point, so
                    // chains of group-only classes are built from the top down.
                    if (!semObjDict.TryGetValue(lRef, out ownerNode))
                    {
                        var tplOwnerNode = CreateLevelNode(lRef, nodePoint);
                        ownerNode = tplOwnerNode.mainObj;
                        groupObj = tplOwnerNode.groupObj;
                    }
                    if (ownerNode != null)
                    {
                        AlfaDRect rect = new AlfaDRect(0, 0, 0, 0);
                        // The item is created with an empty rectangle and added to the owner's
                        // group. The loop stops after the first owner that works. If creation
                        // fails, the method returns without trying the remaining properties.
                        mainObj = diagram.CreateUserItem(aLevelRef, "", rect, false, -1);
                        if (mainObj == null)
                            break;
                        mainObj.NodeDef = itemNodeDef;
                        mainObj.NodeGroup = nodeGroup;
                        actionNodes.Add(mainObj);
                        AlfaDiagramCommand com = new AlfaDiagramCommandCreate(diagram, mainObj);
                        diagram.UndoManager.AddCommand(com);
                        ownerNode.AddGroupItem(mainObj);
                        ownerNode.Marked = true;

                        semObjDict[aLevelRef] = mainObj;
                        break;
                    }
                }
            }

            return (mainObj, groupObj);
        }

        /// <summary>Создание словаря объектов диаграммы</summary>
        protected void CreateSemObjDictionary()
        {
            // Maps every object with a reference on the diagram. When two objects show the same
            // reference, the later one in object order wins.
            semObjDict.Clear();
            foreach (AlfaDiagramObject genObj in diagram.Objects)
            {
                if (!genObj.ObjRef.IsEmpty)
                    semObjDict[genObj.ObjRef] = genObj;
            }
        }
        #endregion

        #region Generate DefObjects
        /// <summary>Отправка параметров выгрузки объекта</summary>
        /// <param name="anOptions">Параметры выгрузки объекта</param>
        public void InitGenDefObjects(AlfaDiagramGenDefObjectsOptions anOptions)
        {
            // Same setup as InitGenNet, but with default-object options and no connection table.
            gndt = new DiagramDataTrees(engine.ModelSource);
            gnDefOptions = anOptions;
            gnAggrDefs = GetAggregateNodeDefs();
            actionNodes = new AlfaDiagramObjectArray();
            CreateSemObjDictionary();
        }

        /// <summary>Выгрузка объектов</summary>
        public virtual AlfaDiagramObjectArray GenerateDefaultObjects()
        {
            // With no reports configured, the method returns null rather than an empty array.
            if (gnDefOptions.QueryReports.Count == 0)
            {
                return null;
            }

            List<AlfaDataSetRow> objects = GetDefaultObjectsRows();

            return CreateDefaultDiagramObjects(objects);
        }

        /// <summary>Получение строк данных для объектов диаграммы</summary>
        /// <returns>Данные для объектов</returns>
        protected List<AlfaDataSetRow> GetDefaultObjectsRows()
        {
            // Only active reports with a non-blank query run. Each query is run against the
            // diagram's base reference.
            List<AlfaDataSetRow> objects = new List<AlfaDataSetRow>();

            foreach (string shortName in gnDefOptions.QueryReports)
            {
                AlfaReport report = ms.ReportManager.GetReport(shortName);
                if (report == null || report.State != AlfaReport.States.Active)
                    continue;
                if (string.IsNullOrWhiteSpace(report.Query))
                    continue;
                AlfaDataSet dataSet = new CustomReportExecutor(ms).ExecuteQuery(report.Query, "", diagram.BaseReference, AlfaReference.Empty, null, null);

                if (AlfaDataSet.IsNullOrEmpty(dataSet))
                    continue;
                for (int i = 0; i < dataSet.Count; i++)
                {
                    AlfaDataSetRow row = dataSet[i];

                    // Only top-level rows become diagram objects here; deeper rows are reached
                    // through their parent's child rows.
                    if (row.Level != 0)
                        continue;
                    // A row already on the diagram is kept only when it has child rows, so those
                    // children can still be generated inside it.
                    if (semObjDict.ContainsKey(row.Reference) && row.ChildRowsCount == 0) //Если объект уже на диаграмме и у него нет потомков
                        continue;
                    objects.Add(row);
                }
            }
            return objects;
        }

        /// <summary>Создание объектов диаграммы</summary>
        /// <param name="objects">Объекты их данные</param>
        /// <returns>Объекты диаграммы</returns>
        protected AlfaDiagramObjectArray CreateDefaultDiagramObjects(List<AlfaDataSetRow> objects)
        {
            // Objects are created at the origin and moved at the end. nodeSize tracks the largest
            // width and height among the new top-level objects and serves as the grid cell.
            AlfaDSize nodeSize = AlfaDSize.Empty;
            AlfaDPoint frstPoint = new AlfaDPoint(0, 0);
            AlfaDiagramObjectArray diagramObjects = new AlfaDiagramObjectArray(objects.Count);

            for (int i = 0; i < objects.Count; i++)
            {
                AlfaDataSetRow obj = objects[i];

                AlfaReference refLink = CreateExtendedReference(obj);
                AlfaDiagramObject mainObj, defObj;
                if (!semObjDict.TryGetValue(refLink, out defObj))
                {
                    // Only objects missing from the diagram are created. groupObj, the new
                    // top-level object, is collected for layout, so an item created inside an
                    // existing owner is not moved.
                    var tplDefObj = CreateLevelNode(refLink, frstPoint);
                    defObj = tplDefObj.mainObj;
                    mainObj = tplDefObj.groupObj;

                    if (mainObj != null)
                    {
                        AlfaDiagramNode defObjNode = mainObj as AlfaDiagramNode;
                        AlfaDSize size = defObjNode.Box.Size;
                        if (nodeSize.Width < size.Width)
                            nodeSize.Width = size.Width;
                        if (nodeSize.Height < size.Height)
                            nodeSize.Height = size.Height;
                        diagramObjects.Add(defObjNode);
                    }
                }
                // Children are generated both for new objects and for objects already on the
                // diagram.
                if (defObj != null)
                {
                    if (obj.ChildRowsCount > 0)
                        GenerateDefChildren(defObj as AlfaDiagramNode, obj.Rows);//Рекурсивный метод
                }
            }

            // When nothing new was created at top level there is nothing to lay out, but the
            // action nodes, which may hold new grouped children, are still returned.
            if (diagramObjects.Count == 0) // Нечего заполнять
            {
                return actionNodes;
            }

            AlfaDPoint startPoint = gnDefOptions.StartPoint;

            // A configured distance is the pitch from one cell to the next, so the gap is that
            // pitch minus the largest node size. Example: HorDistance 150 and a widest node of 100
            // leave a 50 gap. A value of -1 keeps the default gap of 10.
            double horDistance = 10, verDistance = 10;
            if (gnDefOptions.HorDistance != -1)
                horDistance = gnDefOptions.HorDistance - nodeSize.Width;
            if (gnDefOptions.VerDistance != -1)
                verDistance = gnDefOptions.VerDistance - nodeSize.Height;
            //Определяем компоновку

            int numCol = 1;
            int numRow = 1;
            int indxRow = 0, indxCol = 0;
            bool naturalFlow = gnDefOptions.NaturalFlow;
            if (gnDefOptions.Horizontal)
            {
                // Rows are filled first, using a near-square grid. Example: 10 objects give
                // ceil(sqrt(10)) = 4 columns and 3 rows.
                numCol = (int)Math.Ceiling(Math.Sqrt(diagramObjects.Count));
                if (numCol > 0)
                {
                    numRow = diagramObjects.Count / numCol;
                    if (diagramObjects.Count % numCol != 0)
                        numRow++;
                }
                // If that grid would run past the diagram's width or height, the layout switches
                // to natural flow, which wraps against the diagram edges instead.
                if (startPoint.X + (numCol * nodeSize.Width) + ((numCol - 1) * horDistance) > diagram.Width ||
                    startPoint.Y + (numRow * nodeSize.Height) + ((numRow - 1) * verDistance) > diagram.Height)
                {
                    naturalFlow = true;
                }
                //Размещаем по полям
                for (int i = 0; i < diagramObjects.Count; i++)
                {
                    AlfaDiagramObject mainObj = diagramObjects[i];

                    // In natural flow a new row starts when the next cell would pass the right
                    // edge. When rows run past the bottom edge, placement starts again from row 0
                    // with the start point moved by one unit in each direction.
                    if (naturalFlow && indxCol > 0 && startPoint.X + indxCol * (nodeSize.Width + horDistance) + nodeSize.Width > diagram.Width)
                    {
                        indxCol = 0;
                        indxRow += 1;
                        if (startPoint.Y + indxRow * (nodeSize.Height + verDistance) + nodeSize.Height > diagram.Height)
                        {
                            indxRow = 0;
                            startPoint.X++;//Чтобы начиналось всё с другого места
                            startPoint.Y++;
                        }
                    }

                    // The objects were created at the origin, so the shift is the cell position
                    // itself: the start point plus column and row times cell size plus gap.
                    AlfaDSize newPoint = new AlfaDSize(startPoint.X, startPoint.Y);
                    newPoint.Width += indxCol * (nodeSize.Width + horDistance);
                    newPoint.Height += indxRow * (nodeSize.Height + verDistance);
                    mainObj.Shift(ref newPoint);
                    indxCol += 1;
                    // In the fixed grid a new row starts after numCol objects.
                    if (!naturalFlow && indxCol >= numCol)
                    {
                        indxCol = 0;
                        indxRow += 1;
                    }
                }
            }
            else
            {
                // Vertical mode fills columns first. Example: 10 objects give 4 rows and 3
                // columns.
                numRow = (int)Math.Ceiling(Math.Sqrt(diagramObjects.Count));
                if (numRow > 0)
                {
                    numCol = diagramObjects.Count / numRow;
                    if (diagramObjects.Count % numRow != 0)
                        numCol++;
                }
                if (startPoint.X + (numCol * nodeSize.Width) + ((numCol - 1) * horDistance) > diagram.Width ||
                    startPoint.Y + (numRow * nodeSize.Height) + ((numRow - 1) * verDistance) > diagram.Height)
                {
                    naturalFlow = true;
                }
                //Размещаем по полям
                for (int i = 0; i < diagramObjects.Count; i++)
                {
                    AlfaDiagramObject mainObj = diagramObjects[i];

                    // This mirrors the horizontal wrap: a new column starts at the bottom edge,
                    // and placement starts again, shifted by one unit, when columns run past the
                    // right edge.
                    if (naturalFlow && indxRow > 0 && startPoint.Y + indxRow * (nodeSize.Height + verDistance) + nodeSize.Height > diagram.Height)
                    {
                        indxRow = 0;
                        indxCol += 1;
                        if (startPoint.X + indxCol * (nodeSize.Width + horDistance) + nodeSize.Width > diagram.Width)
                        {
                            indxCol = 0;
                            startPoint.X++;//Чтобы начиналось всё с другого места
                            startPoint.Y++;
                        }
                    }

                    AlfaDSize newPoint = new AlfaDSize(startPoint.X, startPoint.Y);
                    newPoint.Width += indxCol * (nodeSize.Width + horDistance);
                    newPoint.Height += indxRow * (nodeSize.Height + verDistance);
                    mainObj.Shift(ref newPoint);
                    indxRow += 1;
                    if (!naturalFlow && indxRow >= numRow)
                    {
                        indxRow = 0;
                        indxCol += 1;
                    }
                }
            }
            return actionNodes;
        }

        /// <summary>Метод генерации дочерних группирующихся объектов</summary>
        /// <param name="aNode">Объект группирующийся</param>
        /// <param name="rows">Дочерние строки деревьев</param>
        protected void GenerateDefChildren(AlfaDiagramNode aNode, AlfaDataSetRowArray rows)
        {
            //Ассоциативный массив дочерних группирующихся объектов
            Dictionary<AlfaReference, AlfaDiagramNode> groupDict = new Dictionary<AlfaReference, AlfaDiagramNode>();
            //Заполняем массив группирующихся объектов
            foreach (AlfaDiagramNode node in aNode.Group)
            {
                // The existing members of the group are indexed by reference, so rows that are
                // already present are reused instead of duplicated.
                groupDict[node.ObjRef] = node;
            }
            //Пробегаемся по набору полученному из БД
            foreach (AlfaDataSetRow row in rows)
            {
                //Если объекта нет, создаём его
                if (!groupDict.TryGetValue(row.Reference, out AlfaDiagramNode childNode))
                {
                    // Missing children are created inside aNode. The owner is marked, and the new
                    // child is indexed so that a repeated row in the same set reuses it.
                    AlfaRefImageEx refLink = CreateExtendedReference(row);
                    childNode = CreateDefChildNode(aNode, refLink);
                    if (childNode != null)
                    {
                        aNode.Marked = true;
                        groupDict.Add(row.Reference, childNode);
                    }
                }
                //Если есть дети, создаём их
                if (childNode != null && row.ChildRowsCount > 0)
                {
                    // The recursion follows the row hierarchy, so nesting depth on the diagram
                    // follows the query result.
                    GenerateDefChildren(childNode, row.Rows);//Рекурсивный метод
                }
            }
        }

        /// <summary>Создание вершин сети для группирующихся объектов</summary>
        /// <param name="ownerNode">Объект владелец</param>
        /// <param name="aLevelRef">Класс самого объекта</param>
        /// <returns>Созданный объект</returns>
        protected AlfaDiagramNode CreateDefChildNode(AlfaDiagramNode ownerNode, AlfaReference aLevelRef)
        {
            AlfaDiagramNode mainObj = null;

            AlfaClass itemClass = ms.FindClassById(aLevelRef.ClassId);
            if (itemClass == null)
                return null;
            AlfaNodeDescription itemNodeDef = engine.GetNodeDescription(null, itemClass);
            if (itemNodeDef == null)
                return null;

            // The owner must carry a node description: CreateLevelNode sets one on new objects,
            // and the scans set it on existing ones.
            AlfaNodeDescription ownerNodeDef = ownerNode.NodeDef;
            if (ownerNodeDef == null)
                return null;


            AlfaNodeGroup nodeGroup = null;
            // The first group in the owner's description whose class is an ancestor of the item's
            // class is used. With no such group, no child is created and null is returned.
            for (int i = 0; i < ownerNodeDef.Groups.Count; i++)
            {
                AlfaNodeGroup gp = ownerNodeDef.Groups[i];
                if (itemClass.HasParent(gp.ClassName))
                {
                    nodeGroup = gp;
                    break;
                }
            }
            if (nodeGroup != null)
            {
                AlfaDRect rect = new AlfaDRect(0, 0, 0, 0);
                // The child is created with an empty rectangle, given undo support, added to the
                // owner's group and registered in semObjDict.
                mainObj = diagram.CreateUserItem(aLevelRef, "", rect, false, -1);
                if (mainObj != null)
                {
                    actionNodes.Add(mainObj);
                    mainObj.NodeDef = itemNodeDef;
                    mainObj.NodeGroup = nodeGroup;
                    AlfaDiagramCommand com = new AlfaDiagramCommandCreate(diagram, mainObj);
                    diagram.UndoManager.AddCommand(com);
                    ownerNode.AddGroupItem(mainObj);
                    ownerNode.Marked = true;

                    semObjDict[aLevelRef] = mainObj;
                }
            }

            return mainObj;
        }

        /// <summary>Извлечение расширенной ссылки из строки запроса</summary>
        /// <param name="aRow">Строка запроса</param>
        /// <returns>Расширенная ссылка</returns>
        protected AlfaRefImageEx CreateExtendedReference(AlfaDataSetRow aRow)
        {
            AlfaRefImageEx refLink = new AlfaRefImageEx(aRow.Reference);
            AlfaClass cls = ms.FindClassById(refLink.ClassId);
            // Returns null when the row's class is unknown to the model source.
            if (cls == null) return null;

            refLink.ClassName = cls.Name;
            // A stereotype name is set only when the class has stereotypes and the row's
            // stereotype is not -1.
            if (cls.HasStereotypes && aRow.Stereotype != -1)
                refLink.Stereotype = cls.GetStereotypeName(aRow.Stereotype);

            return refLink;
        }
        #endregion
        #endregion
    }    
}
