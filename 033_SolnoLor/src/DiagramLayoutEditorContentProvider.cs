/*
 * Content provider for the diagram layout editor, built on the shared diagram content provider. It
 * sets DiagramLayoutEditor.aspx as the tool page, adds no access-right check of its own, and never
 * asks for a rescan. It builds the editor control with a title read from the diagram's model
 * instance, and creates the diagram's script model with custom node images and a text padding of 1
 * in both directions.
 */
using QuanoLix;
using QuanoLix.Logging;
using QuanoLix.Utilities;
using AlfaCore;
using TelbeVo;
using PrideRen;
using System;

namespace SolnoLor
{
    public class DiagramLayoutEditorContentProvider : DDContentProvider
	{
		public DiagramLayoutEditorContentProvider(IAlfaRequestContext aContext, IAlfaSessionState aSessionState): base(aContext, aSessionState)
		{
        }

        public DiagramLayoutEditorContentProvider(Common.ContentProvider aProvider) : base(aProvider)
        {
        }
        protected override void ValidateAccessRights()
        {
        }

        protected override string ToolPage
        { get { return "DiagramLayoutEditor.aspx"; } }

        /// <summary>
        /// The title is the report's caption, or its name when the caption is empty, joined to the
        /// image of the master object. For example, caption Sales and master object Order give
        /// "Sales - Order". Either part alone is used as it is, and with neither part, or with no
        /// instance, the title is empty.
        /// </summary>
        protected override DiagramDesignerControl CreateDesignerControl(
            AlfaPresentationDiagramEditor anEditor, AlfaDiagram aDiagram)
        {
            AlfaModelSource ms = App.ModelSource;
            AlfaInstance diagramInst = ms.GetInstance(aDiagram.Reference);
            string title = String.Empty;

            if (diagramInst != null)
            {
                AlfaReference reportRef = diagramInst.GetRefValue("ReportRef").Datum;
                if (!AlfaReference.IsNullOrEmpty(reportRef))
                {
                    AlfaReport report = App.ModelSource.ReportManager.GetReport(reportRef);
                    if (report != null)
                    {
                        title =
                            (report.Caption.HasContent()) ? report.Caption :
                            (report.Name.HasContent()) ? report.Name :
                            String.Empty;
                    }
                }

                AlfaReference masterObjectRef = diagramInst.GetRefValue("MASTEROBJECT").Datum;
                if (!AlfaReference.IsNullOrEmpty(masterObjectRef))
                {
                    string masterObjectName = ms.GetRefImage(masterObjectRef)?.Image;

                    if (masterObjectName.HasContent())
                    {
                        if (title.HasContent())
                            title = title + " - " + (masterObjectName);
                        else
                            title = masterObjectName;
                    }
                }
            }

            return new DiagramLayoutEditorControl(anEditor, title);
        }


        protected override bool IsRescanNeeded
        {
            get
            {
                return false;
            }
        }

        protected override DiagramJS CreateDiagramJS(AlfaDiagram aDiagram)
        {
            // Custom node images are set on the diagram before conversion, so the script model
            // includes them.
            aDiagram.SetCustomNodeImages();
            DiagramJS diagramJS = dc.CreateDiagramJS(aDiagram);
            diagramJS.horTextPadding = 1;
            diagramJS.vertTextPadding = 1;
            return diagramJS;
        }
    }
}
