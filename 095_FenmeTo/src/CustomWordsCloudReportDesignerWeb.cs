/*
 * Editor handler for a words-cloud report in the web report designer. On entering the view, it
 * asks CustomWordsCloudReport_ViewHandler for the graphic control and reads the report definition
 * from that control's XML when the XML has content. The explorer tree shows one node for the
 * report, titled with the report's name, and selecting it binds a descriptor to the property grid.
 * On an accepted exit, the definition is serialized back into the same control.
 */
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using PrideRen;
using PrideRen.Expand;
using ITPlanSolution;
using System;

namespace FenmeTo
{
    /// <summary>
    /// Обработчик редактора
    /// </summary>
    [AlfaClass("EditorHandler")]
    public class CustomWordsCloudReportDesignerWeb : WebReportDesignerBase
    {

        /// <summary>
        /// The definition is null when the view has no graphic control. When the control exists but
        /// its XML is empty, it is a new, default definition.
        /// </summary>
        private CustomWordsCloudReportDef _reportDef;

        /// <summary>
        /// Обработчик входа в редактор
        /// </summary>
        [AlfaMethod("EditorHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            try
            {
                InitBase(aView);
                // A report without a view gets a custom one built from Cntx.ModelSource.
                AlfaViewDef viewDef = alfaReport.ViewDef ?? alfaReport.CreateCustomReportView(Cntx.ModelSource);
                // Ищем специальный контрол, описывающий интерактивный отчет
                controlDef = CustomWordsCloudReport_ViewHandler.GetGraphicControlDef(viewDef);
                if (controlDef != null)
                {
                    _reportDef = new CustomWordsCloudReportDef();
                    // Reading is skipped for XML without content, so the defaults from the
                    // constructor remain.
                    if (controlDef.XmlDef.HasContent())
                    {
                        // The XML is read with the root name "CustomWordsCloudReportDef".
                        XmlSerializableUtils.ReadXml(_reportDef, "CustomWordsCloudReportDef", controlDef.XmlDef);
                    }
                }
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }

        /// <summary>
        /// Обработчик выхода из редактора
        /// </summary>
        [AlfaMethod("EditorHandler", "OnExitView")]
        public void OnExitView(IAlfaView aView, bool bRes)
        {
            if (!bRes)
            {
                return;
            }
            // Without both the control and the definition there is nothing to write back.
            if (controlDef == null || _reportDef == null)
            {
                return;
            }
            try
            {
                // The definition is serialized into the control before the changed report goes to
                // the designer.
                controlDef.XmlDef = XmlSerializableUtils.WriteXml(_reportDef);
                reportDesigner.SetChanges(alfaReport);
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }

        /// <summary>
        /// Обновить дерево на основе ReportDef
        /// </summary>
        protected override void RescanTree(AlfaPresentationDesignTree aTree, object aSelObj)
        {
            try
            {
                dTree = aTree;
                errors.Clear();
                (dTree.Explorer.RootNode as AlfaExplNode).ClearNodes();

                reportRoot = dTree.Explorer.RootNode.CreateNode("") as AlfaExplNode;
                // The root tag is _reportDef itself, which SetPropertyGridObject relies on when it
                // picks a descriptor.
                reportRoot.Tag = _reportDef;
                BuildReportNode(reportRoot, aSelObj);
                reportRoot.IsExpanded = true;
                SelectNode(reportRoot);

            }
            catch (Exception e)
            {
                errors.Add(e.Message);
            }
        }

        private void BuildReportNode(AlfaExplNode aNode, object aSelObj)
        {
            aNode.ClearNodes();
            SetNodeProperties(aNode, _reportDef);
            // This runs after SetNodeProperties, so the root shows the report's name from
            // alfaReport instead of the definition's Name.
            aNode.Text = alfaReport.Name;
            // The report node has no child nodes, so the node is selected only when aSelObj is the
            // definition itself.
            if (aSelObj == _reportDef)
            {// если объект для продолжения = это объект самой n-диаграммы, то выходим и не идем в дерево дочерних объектов
                SelectedNode = aNode;
                return;
            }
        }

        private void CreateQueryNode(AlfaExplNode aParentNode, ReportQueryDef anObj, object aSelObj)
        {
            // A query node is named after the query and selected when its object is the very
            // instance passed as aSelObj.
            AlfaExplNode nd = aParentNode.CreateNode(anObj.Name) as AlfaExplNode;
            if (anObj == aSelObj)
            {
                SelectedNode = nd;
            }
            BuildQueryNode(nd, anObj);
        }

        private void BuildQueryNode(AlfaExplNode aNode, AlfaSearchEntry anObj)
        {
            aNode.ClearNodes();
            SetNodeProperties(aNode, anObj);
        }

        private string GetQueryNodeText(ReportQueryDef anObj)
        {
            // Every query node gets the same translated text, whatever the query.
            return SolTr.Translate("Report Query");
        }

        private string GetQueryNodePictureName(ReportQueryDef aQueryDef)
        {
            return "Query.png";
        }

        private void SetNodeProperties(AlfaExplNode aNode, object aSemObj)
        {
            if (aSemObj is CustomWordsCloudReportDef reportDef)
            {
                aNode.Tag = reportDef;
                aNode.Text = reportDef.Name;
                aNode.Picture = "RDReport";
                // Menus are turned off for both node kinds.
                aNode.HasMenu = false;
            }
            if (aSemObj is ReportQueryDef queryDef)
            {
                aNode.Tag = queryDef;
                aNode.Text = GetQueryNodeText(queryDef);
                aNode.Picture = GetQueryNodePictureName(queryDef);
                aNode.HasMenu = false;
            }
        }

        /// <summary>
        /// Связаться с редактором свойств
        /// </summary>
        protected override void SetPropertyGridObject(AlfaExplNode aNode)
        {
            AlfaPresentationPropertyGrid grid = dTree.Grid;

            if (grid == null)
            {
                return;
            }
            if (aNode == null)
            {
                return;
            }
            grid.SelectedObject = null;

            AlfaObjDescriptor mObj = null;
            object aNodeTag = aNode.Tag;
            if (aNodeTag is CustomWordsCloudReportDef)
            {
                // The descriptor takes the _reportDef field, which is the same object as the root
                // node's tag.
                mObj = new CustomWordsCloudReportDescriptor(grid, _reportDef);
                mObj.OnMemberChangeEvent += OnNodeChanged;
            }
            else if (aNodeTag is ReportQueryDef queryDef)
            {
                // The query descriptor hides the Name property.
                mObj = new ReportQueryBaseDescriptor(grid, queryDef)
                {
                    NameVisible = false
                };
                mObj.OnMemberChangeEvent += OnNodeChanged;
            }

            // For any other tag, mObj stays null and the grid is left empty.
            grid.SelectedObject = mObj;
        }

        /// <summary>
        /// Событие на изменение свойств в редакторе по- умолчанию
        /// </summary>
        private void OnNodeChanged(object sender, AlfaDEventArgs e)
        {

        }
    }
}
