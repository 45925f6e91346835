/*
 * Edits a pivot table report in a web designer. On entering the view it takes the first
 * Presentation control with subtype HtmlView, parses its XML into a CustomPivotTableDef and also
 * stores that object in alfaReport.Tag. The explorer tree has a single root node for the
 * definition, whose properties are edited through a descriptor in the property grid. Pasting a
 * CustomPivotTableDef onto the root replaces the whole definition, and on exit with a positive
 * result the report field is serialized back into the control's XML.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using PrideRen.Expand;
using ITPlanSolution;
using System;
using System.Xml;

namespace FenmeTo
{
    [AlfaClass("EditorHandler")]
    public class CustomPivotTable_DesignerWeb : WebReportDesignerBase
    {
        /// <summary>
        /// Definition being edited; it stays null when no HtmlView control was found, and then
        /// OnExitView writes nothing.
        /// </summary>
        private CustomPivotTableDef report = null;

        public CustomPivotTable_DesignerWeb()
        {
        }

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            try
            {
                InitBase(aView);

                AlfaViewDef viewDef = alfaReport.ViewDef;

                if (viewDef == null)
                    viewDef = alfaReport.CreateCustomReportView(ms);

                AlfaControlDefArray allcontrols = viewDef.GetAllControls();
                for (int index = 0; index < allcontrols.Count; index++)
                {
                    AlfaControlDef aControlDef = allcontrols[index];
                    // Only the first HtmlView presentation control is used.
                    if (aControlDef.Type.Equals("Presentation") && aControlDef.SubType.Equals("HtmlView"))
                    {
                        controlDef = aControlDef;
                        break;
                    }
                }

                if (controlDef != null)
                {
                    report = new CustomPivotTableDef();
                    report.ReadXml(controlDef.XmlDef);
                    // The same object is kept in alfaReport.Tag, so edits made through either
                    // reference reach the XML saved on exit.
                    alfaReport.Tag = report;
                }
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public void OnExitView(IAlfaView aView, bool bRes)
        {
            // A false result skips saving.
            if (!bRes)
                return;

            try
            {
                if ((controlDef != null) && (report != null))
                {
                    // The report is written through its IAlfaXmlSerializable interface, and the
                    // changed report is then passed to the designer.
                    controlDef.XmlDef = XmlSerializableUtils.WriteXml((IAlfaXmlSerializable)report);
                    reportDesigner.SetChanges(alfaReport);
                }
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        /// <summary>
        /// OnGetExplorerMenu
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetExplorerMenu")]
        public override void OnGetExplorerMenu(AlfaPresentationDesignTree anObject, AlfaExplNode aNode, WebDesignerMenu aMenu)
        {
            base.OnGetExplorerMenu(anObject, aNode, aMenu);

            WebDesignerMenuItem it = null;

            // Only Clipboard, Copy and Paste are offered, since the tree has no child nodes to
            // add, cut or delete.
            aMenu.AddItem(SolTr.Translate("Clipboard") + "...", "CmClipboard");
            aMenu.AddSeparator();

            it = aMenu.CreateCopyItem();
            CeCopy(it);

            it = aMenu.CreatePasteItem();
            CePaste(it);
        }

        protected override void RescanTree(AlfaPresentationDesignTree aTree, object aSelObj)
        {
            try
            {
                dTree = aTree;

                errors.Clear();
                dTree.Explorer.RootNode.ClearNodes();

                // The root text is the report caption; BuildReportNode adds no children.
                reportRoot = dTree.Explorer.RootNode.CreateNode(alfaReport.Caption) as AlfaExplNode;
                BuildReportNode(reportRoot, report, report);
                reportRoot.IsExpanded = true;
                SelectNode(reportRoot);
            }
            catch (Exception ex)
            {
                // Build failures are kept in errors rather than thrown.
                errors.Add(ex.Message);
            }
        }

        void BuildReportNode(AlfaExplNode aNode, CustomPivotTableDef anObj, object aSelObj)
        {
            aNode.ClearNodes();

            SetNodeProperties(aNode, anObj);
        }

        /*
		 * Setta properties för noder
		 */
        void SetNodeProperties(AlfaExplNode aNode, Object aSemObj)
        {
            // Nodes of any other type are left unchanged.
            if (aSemObj is CustomPivotTableDef)
            {
                CustomPivotTableDef report = (CustomPivotTableDef)aSemObj;
                aNode.Tag = report;
                aNode.Picture = "RDReport";
                aNode.HasMenu = true;
            }
        }

        //Sätt objekt i property grid
        protected override void SetPropertyGridObject(AlfaExplNode aNode)
        {
            if (dTree.Grid == null) return;

            if (aNode == null)
            {
                return;
            }

            // The grid is cleared before the pivot definition descriptor is shown, so any other
            // tag leaves it empty.
            dTree.Grid.SelectedObject = null;

            AlfaObjDescriptor descr = null;

            if (aNode.Tag is CustomPivotTableDef)
            {
                CustomPivotTableDef rd = (CustomPivotTableDef)aNode.Tag;
                descr = new CustomPivotTableDefDescriptor(dTree.Grid, rd);
                dTree.Grid.SelectedObject = descr;
                descr.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
                descr.OnMethodChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
                return;
            }
        }

        public void OnNodeChanged(Object sender, AlfaDEventArgs e)
        {
        }

        protected override void PasteReportObject(PresentationEvent ev, XmlReader reader, AlfaExplNode aNode)
        {
            // Only a paste onto the root node has any effect.
            if (aNode.Tag is CustomPivotTableDef)
                PasteInReport(reader, aNode);
        }

        void PasteInReport(XmlReader reader, AlfaExplNode aNode)
        {
            CustomPivotTableDef rpt = (CustomPivotTableDef)aNode.Tag;

            // Reads forward to the first CustomPivotTableDef element; if there is none, the method
            // returns and the current definition stays.
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (reader.Name == "CustomPivotTableDef")
                    {
                        CustomPivotTableDef newrpt = new CustomPivotTableDef();
                        newrpt.ReadXml(reader);
                        // The node and the report field that OnExitView saves are rebound to
                        // the new object.
                        report = newrpt;
                        alfaReport.Tag = report;
                        BuildReportNode(aNode, newrpt, newrpt);
                        PrepareTreeUpdate(aNode, newrpt);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Writes the current definition into the control's XML without calling SetChanges; errors
        /// go to the tree's state instead of being thrown.
        /// </summary>
        private void CmTestAssistantReport(PresentationEvent ev)
        {
            try
            {
                if ((controlDef != null) && (report != null))
                {
                    controlDef.XmlDef = XmlSerializableUtils.WriteXml((IAlfaXmlSerializable)report);
                }
            }
            catch (Exception ex)
            {
                dTree.State_OLD.SetError(ex);
            }
        }
    }
}
