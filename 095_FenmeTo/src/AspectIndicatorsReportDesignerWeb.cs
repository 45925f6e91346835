/*
 * Edits an aspect-indicators report definition inside the web report designer. OnEnterView finds
 * the first Presentation/DataSet control and reads its XML into the report field. RescanTree then
 * builds a tree from that object: a report root with three query groups (Aspects, Indicator Types,
 * Objects), each holding query nodes. The context menu, the property grid, paste and delete change
 * the report object and rebuild only the affected branch. OnExitView with a true result writes the
 * report back as the control's XML and passes alfaReport to SetChanges, so OnEnterView has to run
 * before the tree or exit handlers can use the report.
 */
using System;
using System.Xml;
using System.Collections;
using AlfaCore;
using QuanoLix;
using PrideRen;
using PrideRen.Expand;
using ITPlanSolution;

namespace FenmeTo
{
    [AlfaClass("EditorHandler")]
    public class AspectIndicatorsReportDesignerWeb : WebReportDesignerBase
    {
        /// <summary>
        /// Report being edited: null until OnEnterView finds a DataSet control, and replaced as a
        /// whole when a full report is pasted. Node tags refer to this object and to parts of it.
        /// </summary>
        AspectIndicatorsReportDef report = null;
        Hashtable indTypeHash = new Hashtable();
        Hashtable evTypeHash = new Hashtable();

        //--- Конструктор
        public AspectIndicatorsReportDesignerWeb()
        {
        }

        //--- Выполнить настройки перед входом в представление
        [AlfaMethod("EditorHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            // Any failure is recorded in the view's error state rather than thrown, so the report
            // may stay null.
            try
            {
                // Runs before the inherited fields such as alfaReport and ms are read below.
                this.InitBase(aView);

                AlfaViewDef viewDef = alfaReport.ViewDef;
                // With no view definition, a custom report view is created from ms so the control
                // search has a view to scan.
                if (viewDef == null) viewDef = alfaReport.CreateCustomReportView(ms);

                AlfaControlDefArray contDefs = viewDef.GetAllControls();
                // Only the first control of type Presentation and subtype DataSet is taken; the
                // break ignores any later match.
                for (int i = 0; i < contDefs.Count; i++)
                {
                    AlfaControlDef ctrl = contDefs[i];
                    if (ctrl.Type.Equals("Presentation") && ctrl.SubType.Equals("DataSet"))
                    {
                        controlDef = ctrl;
                        break;
                    }
                }

                // If no such control is found, report stays null and OnExitView writes nothing
                // back.
                if (controlDef != null)
                {
                    report = new AspectIndicatorsReportDef();
                    report.ReadXml(controlDef.XmlDef);
                }
            }
            catch (System.Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }

        //--- Выполнить настройки перед выходом из представления 
        [AlfaMethod("EditorHandler", "OnExitView")]
        public void OnExitView(IAlfaView aView, bool bRes)
        {
            // When bRes is false, the edits are not written back to the control definition.
            if (bRes == false) return;

            try
            {
                if (controlDef != null && report != null)
                {
                    // The whole XmlDef is replaced by the serialized report, and alfaReport is
                    // then passed to SetChanges.
                    controlDef.XmlDef = XmlSerializableUtils.WriteXml(report);
                    reportDesigner.SetChanges(alfaReport);
                }
            }
            catch (System.Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }

        #region Обработчики событий редактора

        //--- Обработчик заполнения контекстного меню
        [AlfaMethod("EditorHandler", "OnGetExplorerMenu")]
        public override void OnGetExplorerMenu(AlfaPresentationDesignTree anObject, AlfaExplNode aNode, WebDesignerMenu aMenu)
        {
            // Base items come first, then the group item, Clipboard and the edit commands.
            base.OnGetExplorerMenu(anObject, aNode, aMenu);

            WebDesignerMenuItem item = null;
            // Only query-group nodes offer Add New Query, which is handled by CmAddNewQuery.
            if (aNode.Tag is CustomMatrixReportDef.SqlGroup)
            {
                aMenu.AddItem(SolTr.Translate("Add New Query"), "CmAddNewQuery");
                aMenu.AddSeparator();
            }

            aMenu.AddItem(SolTr.Translate("Clipboard") + "...", "CmClipboard");
            aMenu.AddSeparator();

            // The report root and the query groups are recreated by BuildReportNode on every
            // rebuild, so Cut and Delete are offered only on the other nodes, which here are query
            // nodes.
            if (aNode.Tag is AspectIndicatorsReportDef == false &&
                aNode.Tag is CustomMatrixReportDef.SqlGroup == false)
            {
                item = aMenu.CreateCutItem();
                CeCut(item);
            }
            // Copy and Paste are offered on every node; each Ce method sets the state of the item
            // it is given.
            item = aMenu.CreateCopyItem();
            CeCopy(item);
            item = aMenu.CreatePasteItem();
            CePaste(item);
            if (aNode.Tag is AspectIndicatorsReportDef == false &&
                aNode.Tag is CustomMatrixReportDef.SqlGroup == false)
            {
                item = aMenu.CreateDeleteItem();
                CeDelete(item);
            }
        }
        #endregion

        #region Методы заполнения дерева отчетов

        //--- Перестроить дерево
        protected override void RescanTree(AlfaPresentationDesignTree aTree, object aSelObj)
        {
            // Errors from the rebuild are collected in the inherited errors list instead of being
            // thrown.
            try
            {
                // Kept in dTree because later handlers read SelectedNode and Grid from it.
                dTree = aTree;
                errors.Clear();
                (dTree.Explorer.RootNode as AlfaExplNode).ClearNodes();
                // Created with empty text; SetNodeProperties, called from BuildReportNode, gives
                // it its caption, icon and tag.
                reportRoot = dTree.Explorer.RootNode.CreateNode("") as AlfaExplNode;
                reportRoot.Tag = report;

                // aSelObj is passed down so that the node holding that object is selected while
                // the branches are built.
                BuildReportNode(reportRoot, report, aSelObj);
                reportRoot.IsExpanded = true;
                SelectNode(reportRoot);
            }
            catch (System.Exception e)
            {
                errors.Add(e.Message);
            }
        }

        //--- Заполнить свойства узла по объекту
        private void SetNodeProperties(AlfaExplNode aNode, object aSemObj)
        {
            // Caption, icon and tag are chosen by the object's runtime type; an object of any
            // other type leaves the node unchanged.
            if (aSemObj is AspectIndicatorsReportDef)
            {
                AspectIndicatorsReportDef obj = aSemObj as AspectIndicatorsReportDef;
                aNode.Tag = obj;
                aNode.Text = SolTr.Translate("Report");
                aNode.Picture = "RDReport";
                aNode.HasMenu = true;
            }
            else if (aSemObj is CustomMatrixReportDef.SqlGroup)
            {
                CustomMatrixReportDef.SqlGroup obj = aSemObj as CustomMatrixReportDef.SqlGroup;
                aNode.Tag = obj;
                aNode.Text = obj.Name;
                aNode.Picture = "RDItem";
                aNode.HasMenu = true;
            }
            else if (aSemObj is ReportQueryDef)
            {
                ReportQueryDef obj = aSemObj as ReportQueryDef;
                aNode.Tag = obj;
                // Concatenating with an empty string shows the query's ToString text.
                aNode.Text = obj + "";
                aNode.Picture = "Query.png";
                aNode.HasMenu = true;
            }
        }

        //--- Построить/перестроить ветку отчета
        private void BuildReportNode(AlfaExplNode aNode, AspectIndicatorsReportDef anObj, object aSelObj)
        {
            // All children are dropped first, so no stale group or query node survives a rebuild.
            aNode.ClearNodes();
            SetNodeProperties(aNode, anObj);

            CustomMatrixReportDef.SqlGroup sqlGroup = null;

            //--- Создаем узел "Aspects"
            sqlGroup = new CustomMatrixReportDef.SqlGroup("Aspects", SolTr.Translate("Aspects"), anObj.AspectQueries);
            // Groups are added in a fixed order: Aspects, Indicator Types, then Objects, each
            // wrapping one of the report's query collections.
            CreateSqlGroupNode(aNode, sqlGroup, aSelObj);

            //--- Создаем узел "IndicatorTypes"
            sqlGroup = new CustomMatrixReportDef.SqlGroup("IndicatorTypes", SolTr.Translate("Indicator Types"), anObj.IndicatorTypeQueries);
            CreateSqlGroupNode(aNode, sqlGroup, aSelObj);

            //--- Создаем узел "Objects"
            sqlGroup = new CustomMatrixReportDef.SqlGroup("Objects", SolTr.Translate("Objects"), anObj.ObjectQueries);
            CreateSqlGroupNode(aNode, sqlGroup, aSelObj);
        }

        //--- Создать/перестроить ветку группы запросов
        private void CreateSqlGroupNode(AlfaExplNode aParentNode, CustomMatrixReportDef.SqlGroup anObj, object aSelObj)
        {
            // The node is created, and selected if it holds aSelObj, before its children are
            // built.
            AlfaExplNode node = aParentNode.CreateNode(anObj.Name) as AlfaExplNode;
            if (anObj == aSelObj) SelectNode(node);
            BuildSqlGroupNode(node, anObj, aSelObj);
        }

        //--- Построить/перестроить ветку группы запросов
        private void BuildSqlGroupNode(AlfaExplNode aNode, CustomMatrixReportDef.SqlGroup anObj, object aSelObj)
        {
            // Existing children are removed so the branch is rebuilt only from anObj.Queries.
            ClearChildNodes(aNode);
            SetNodeProperties(aNode, anObj);

            //--- Создаем все дочерние узлы 
            for (int i = 0; i < anObj.Queries.Count; i++)
            {
                // Every entry is cast to ReportQueryDef, so the group's collection is expected to
                // hold only queries.
                ReportQueryDef query = (ReportQueryDef)anObj.Queries[i];
                CreateQueryNode(aNode, query, aSelObj);
            }
        }

        //--- Создать/перестроить ветку SQL-запроса
        private void CreateQueryNode(AlfaExplNode aParentNode, ReportQueryDef anObj, object aSelObj)
        {
            // The node is created with the query's Name as seen through AlfaSearchEntry.
            AlfaExplNode node = aParentNode.CreateNode((anObj as AlfaSearchEntry).Name) as AlfaExplNode;
            if (anObj == aSelObj) SelectNode(node);
            BuildQueryNode(node, anObj, aSelObj);
        }

        //--- Построить/перестроить ветку SQL-запроса
        private void BuildQueryNode(AlfaExplNode aNode, AlfaSearchEntry anObj, object aSelObj)
        {
            // Query nodes are leaves: any children are removed and none are added.
            ClearChildNodes(aNode);
            SetNodeProperties(aNode, anObj);
        }

        /// <summary>
        /// Finds the report through GetCurrentTypeNode with the AspectIndicatorsReportDef type;
        /// returns null when that lookup finds no node.
        /// </summary>
        private AspectIndicatorsReportDef GetCurrentReport(AlfaExplNode aNode)
        {
            AlfaExplNode node = GetCurrentTypeNode(aNode, typeof(AspectIndicatorsReportDef));
            if (node != null) return node.Tag as AspectIndicatorsReportDef;
            return null;
        }

        //--- Задать объект для редактирования в гриде свойств
        protected override void SetPropertyGridObject(AlfaExplNode aNode)
        {
            // Without a grid or a node there is nothing to show.
            if (dTree.Grid == null) return;
            if (aNode == null) return;
            // The grid is cleared first, so a node with no matching descriptor, such as a query
            // group, shows nothing.
            dTree.Grid.SelectedObject = null;

            AlfaObjDescriptor descriptor = null;
            if (aNode.Tag is AspectIndicatorsReportDef)
            {
                AspectIndicatorsReportDef obj = aNode.Tag as AspectIndicatorsReportDef;
                descriptor = new AspectIndicatorsReportDescriptor(dTree.Grid, obj);
                dTree.Grid.SelectedObject = descriptor;
                // Both member and method changes of the report go to OnNodeChanged, which
                // refreshes the tree.
                descriptor.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
                descriptor.OnMethodChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
            }
            else if (aNode.Tag is ReportQueryDef)
            {
                ReportQueryDef query = (ReportQueryDef)aNode.Tag;
                descriptor = new ReportQueryBaseDescriptor(dTree.Grid, query);
                dTree.Grid.SelectedObject = descriptor;
                // For queries, only member changes are routed to OnNodeChanged.
                descriptor.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
            }
        }

        //--- Обработчик изменений дочернего объекта
        public void OnNodeChanged(object sender, AlfaDEventArgs e)
        {
            // Works on the currently selected node, not on sender.
            AlfaExplNode node = dTree.SelectedNode;
            if (node == null) return;

            object obj = node.Tag;
            // Objects that carry technical info have it marked as changed on every edit.
            if (obj is IIxviDexInfo)
                (obj as IIxviDexInfo).TechInfo.ChangeTechInfo();

            AspectIndicatorsReportDef rep = GetCurrentReport(node);
            // A Type change rebuilds the whole report branch with the report as the selected
            // object; a Name or ClassName change only refreshes the current node's caption and
            // tag.
            if (e.Property.Name == "Type")
            {
                AlfaExplNode repNode = GetCurrentTypeNode(node, typeof(AspectIndicatorsReportDef));
                BuildReportNode(repNode, rep, rep);
                PrepareTreeUpdate(repNode, rep);
            }
            else if (e.Property.Name == "Name" ||
                e.Property.Name == "ClassName")
            {
                PrepareTreeUpdate(node, node.Tag);
                SetNodeProperties(node, node.Tag);
            }
        }
        #endregion

        #region Методы работы с буфером объектов

        //--- Очистить список подчиненных узлов
        private void ClearChildNodes(AlfaExplNode aNode)
        {
            // Clears only when the node has children.
            if (aNode.HasSubNodes)
                aNode.Nodes.Clear();
        }

        //--- Проверить доступность команды "Удалить" в буфере объектов
        protected override void CeDelete(WebDesignerMenuItem anItem)
        {
            // The report root is never deletable; any other node gets the same availability as
            // Copy.
            if (dTree.SelectedNode.Tag is AspectIndicatorsReportDef)
                anItem.Enabled = false;
            else CeCopy(anItem);
        }

        //--- Добавить новый запрос в группу запросов
        protected void CmAddNewQuery(PresentationEvent ev)
        {
            // Needs a selected node with a tag; the command is offered only on query groups, so
            // the tag is expected to be a SqlGroup.
            if (dTree.SelectedNode == null || dTree.SelectedNode.Tag == null) return;
            AlfaExplNode node = dTree.SelectedNode;
            CustomMatrixReportDef.SqlGroup pNode = dTree.SelectedNode.Tag as CustomMatrixReportDef.SqlGroup;
            ReportQueryDef query = new ReportQueryDef();
            // GetUniqueName, given the base "Query", returns a name not yet used in this group, so
            // repeated adds never clash.
            query.Name = pNode.Queries.GetUniqueName("Query");
            pNode.Queries.Add(query);
            // Passing the new query as aSelObj selects its node right after it is created.
            CreateQueryNode(node, query, query);
            PrepareTreeUpdate(node, query);
        }

        //--- Вставить ранее сохраненный в буфере обмена объект
        protected override void PasteReportObject(PresentationEvent ev, XmlReader reader, AlfaExplNode aNode)
        {
            // Dispatches on the target node's type; pasting onto a node of any other type does
            // nothing.
            if (aNode.Tag is AspectIndicatorsReportDef)
                PasteInReport(reader, aNode);
            if (aNode.Tag is ReportQueryDef)
                PasteInReportQuery(reader, aNode);
            if (aNode.Tag is CustomMatrixReportDef.SqlGroup)
                PasteInQueriesGroup(reader, aNode);
        }

        //--- Вставить ранее сохраненный в буфере обмена объект
        private void PasteInReport(XmlReader reader, AlfaExplNode aNode)
        {
            // Reads forward to the first AspectIndicatorsReportDef element; if none is found the
            // reader runs out and nothing changes.
            while (reader.Read() == true)
            {
                if (reader.NodeType == XmlNodeType.Element &&
                    reader.Name == "AspectIndicatorsReportDef")
                {
                    AspectIndicatorsReportDef rep = new AspectIndicatorsReportDef();
                    rep.ReadXml(reader);
                    // Replacing the field means OnExitView will serialize the pasted report, not
                    // the old one.
                    report = rep;
                    // The root branch is rebuilt in place from the new report, which also resets
                    // the root's tag.
                    BuildReportNode(aNode, rep, rep);
                    PrepareTreeUpdate(aNode, rep);
                    break;
                }
            }
        }

        //--- Вставить ранее сохраненный в буфере обмена объект
        private void PasteInQueriesGroup(XmlReader reader, AlfaExplNode aNode)
        {
            GetCurrentReport(aNode);
            CustomMatrixReportDef.SqlGroup queryGroup = (CustomMatrixReportDef.SqlGroup)aNode.Tag;
            // Only the first Query element is read and appended to the group.
            while (reader.Read() == true)
            {
                if (reader.NodeType == XmlNodeType.Element &&
                    reader.Name == "Query")
                {
                    ReportQueryDef obj = new ReportQueryDef();
                    obj.ReadXml(reader);
                    // Renamed to a name unique within the group, so pasting a copy next to its
                    // original keeps names distinct.
                    obj.Name = queryGroup.Queries.GetUniqueName(obj.Name);
                    queryGroup.Queries.Add(obj);
                    CreateQueryNode(aNode, obj, obj);

                    break;
                }
            }
        }

        //--- Вставить ранее сохраненный в буфере обмена объект
        private void PasteInReportQuery(XmlReader reader, AlfaExplNode aNode)
        {
            // A query node's parent is expected to be its group node.
            CustomMatrixReportDef.SqlGroup queryGroup = (CustomMatrixReportDef.SqlGroup)aNode.Parent.Tag;
            ReportQueryDef oldQuery = (ReportQueryDef)aNode.Tag;
            while (reader.Read() == true)
            {
                if (reader.NodeType == XmlNodeType.Element &&
                    reader.Name == "Query")
                {
                    ReportQueryDef query = new ReportQueryDef();
                    query.ReadXml(reader);
                    // The pasted query takes the old query's name and position: with the old one
                    // at index 2, the new one is inserted at index 2, so content changes while
                    // name and order stay.
                    query.Name = oldQuery.Name;
                    int index = queryGroup.Queries.IndexOfObject(oldQuery);
                    queryGroup.Queries.RemoveAt(index);
                    queryGroup.Queries.Insert(index, query);

                    // Only this node is rebuilt; its tag now points to the new query.
                    BuildQueryNode(aNode, query, query);
                    PrepareTreeUpdate(aNode, query);
                    break;
                }
            }
        }

        //--- Обработчик удаления объекта 
        protected override void CmDelete(PresentationEvent ev)
        {
            // Deleting needs a selected node that belongs to a report.
            AlfaExplNode node = dTree.SelectedNode;
            if (node == null) return;
            AspectIndicatorsReportDef rep = GetCurrentReport(node);
            if (rep == null) return;

            if (node.Tag is ReportQueryDef)
            {
                ReportQueryDef obj = node.Tag as ReportQueryDef;
                // A query is removed from its group's collection only when its parent is a group;
                // DeleteOneNode then removes the tree node whatever its type.
                if(node.Parent.Tag is CustomMatrixReportDef.SqlGroup)
                    ((CustomMatrixReportDef.SqlGroup)node.Parent.Tag).Queries.RemoveObject(obj);
            }

            DeleteOneNode(node);
        }
        #endregion
    }
}
