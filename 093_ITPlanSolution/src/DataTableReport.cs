/*
 * Creates or adjusts the view of a data table report. If the report has no view, a default one is
 * built with an Update button and a DataTable presentation control, and is saved on the report.
 * The DataTable control and the first presentation object are then bound together under alias PO1.
 * For six capture template names, the view's handler class is redirected, and buttons are copied
 * from a named presentation object that must already exist.
 */
using System;
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("ViewHandler")]
    public class DataTableReport : CustomReport_ViewHandler
    {
        protected AlfaInstance tmpInst;

        public DataTableReport()
        {
        }


        /// <summary>
        /// An existing ViewDef is reused as it is, and only the binding and button steps below are
        /// applied to it; a default view is built only when the report has none.
        /// </summary>
        public static void CreateView(AlfaModelSource ms, AlfaReport aReport)
        {
            AlfaViewDef viewDef = aReport.ViewDef;
            if (viewDef == null)
            {
                viewDef = new AlfaViewDef();
                viewDef.CanCreateBookmark = true;
                viewDef.OwnerTag = aReport;
                viewDef.Name = "Report_View";
                viewDef.Caption = Tr.TranslateMM(aReport.Caption);
                viewDef.SaveContext = true;
                viewDef.Type = AlfaViewDef.Types.GraphicView;
                viewDef.DesignType = AlfaViewDef.DesignTypes.GraphicView;
                viewDef.Accessibility = AlfaAccessibility.Private;

                //Method
                var method = new AlfaMethod("OnEnterView", "OnEnterView");
                viewDef.Methods.Add(method);

                //Panel
                var panelControlDef = new AlfaControlDef();
                panelControlDef.Name = "ParametersPanel";
                panelControlDef.Collapsable = true;
                panelControlDef.Type = "Panel";
                panelControlDef.Dock = "Top";
                panelControlDef.Height = 87;
                panelControlDef.TabIndex = 0;
                viewDef.Controls.Add(panelControlDef);

                //Submit button
                var submitButtonControlDef = new AlfaControlDef();
                submitButtonControlDef.Name = "SubmitButton";
                submitButtonControlDef.Type = "Button";
                submitButtonControlDef.DefaultButton = true;
                submitButtonControlDef.Height = 20;
                submitButtonControlDef.Width = 100;
                submitButtonControlDef.Caption = "Update";
                submitButtonControlDef.Submit = true;
                submitButtonControlDef.Left = 300;
                submitButtonControlDef.Top = 20;
                submitButtonControlDef.TabIndex = 0;
                submitButtonControlDef.Methods.Add(new AlfaMethod("OnClickSubmit", "OnButtonClick"));
                panelControlDef.Controls.Add(submitButtonControlDef);

                // This DataTable control is what the search below has to find, so its Type and
                // SubType strings must not change.
                var controlDef = new AlfaControlDef();
                controlDef.Name = "DataSet";
                controlDef.Type = "Presentation";
                controlDef.SubType = "DataTable";
                controlDef.Dock = "Fill";
                controlDef.RefreshOnSubmit = true;
                controlDef.Source = "PO1";
                controlDef.TabIndex = 1;
                viewDef.Controls.Add(controlDef);

                var presentationDef = new AlfaPresentationDef();
                viewDef.PresentationObjects.Add(presentationDef);
                presentationDef.Name = "PO1";
                presentationDef.HasActionButton = false;
                presentationDef.HasDeleteButton = false;
                presentationDef.HasDetachButton = false;
                presentationDef.HasEditButton = false;
                presentationDef.HasShowButton = false;
                presentationDef.HasExportButton = true;
                presentationDef.HasNavigateButton = true;
                presentationDef.HasToolBar = true;
                presentationDef.HasCaptionBar = true;
                presentationDef.HasZoomButton = false;

                var presentationItemDef = new AlfaPresentationItemDef("Artifact");
                presentationItemDef.CanDelete = false;
                presentationItemDef.CanDetach = false;
                presentationItemDef.CanEdit = false;
                presentationItemDef.CanShow = false;
                presentationItemDef.CanNavigate = true;
                presentationDef.Items.Add(presentationItemDef);

                aReport.ViewDef = viewDef;
                // The view is serialized here, before the alias, handler class and button changes
                // below are made to viewDef.
                aReport.View = viewDef.WriteXml();
            }

            AlfaControlDef? controlDef1 = null;
            if (viewDef != null)
            {
                // Picks the first control, in GetAllControls order, whose Type is "Presentation"
                // and SubType is "DataTable".
                AlfaControlDefArray controls = viewDef.GetAllControls();
                for (int i = 0; i < controls.Count; i++)
                {
                    AlfaControlDef ctrlDef = controls[i];
                    if (ctrlDef.Type.Equals("Presentation") && ctrlDef.SubType.Equals("DataTable"))
                    {
                        controlDef1 = ctrlDef;
                        break;
                    }
                }
            }

            // This can only fail for a view that already existed and has no DataTable presentation
            // control.
            if (controlDef1 == null)
            {
                throw new AlfaSolutionException(
                    SolTr.Translate(
                        SolTr.Translate(
                            "Control with type PRESENTATION and subtype DataTable has not been found in the view.")));
            }

            AlfaPresentationDef? poDef = null;
            // The first presentation object is reused, or an empty one is added; it and the
            // control's Source are then both set to PO1 so that they are bound.
            if (viewDef.PresentationObjects.Count > 0)
            {
                poDef = viewDef.PresentationObjects[0];
            }
            else
            {
                poDef = new AlfaPresentationDef();
                viewDef.PresentationObjects.Add(poDef);
            }

            string poAlias = "PO1";
            poDef.Name = poAlias;
            controlDef1.Source = "PO1";

            string printPOAlias = "";
            string printReference = "ITPlanSolution.CaptureArtifactReport";
            // Only the six listed template names set printPOAlias; for any other template it stays
            // empty, so the block below is skipped and the handler class and buttons are left
            // unchanged.
            switch (aReport.Template)
            {
                case "CaptureApplications":
                    printPOAlias = "APP_UserApplications";
                    printReference = "ITPlanSolution.CaptureApplicationsReport";
                    break;
                case "CaptureComponents":
                    printPOAlias = "COM_UserComponents";
                    printReference = "ITPlanSolution.CaptureComponentsReport";
                    break;
                case "CaptureICTObjects":
                    printPOAlias = "ICTO_UserICTObjects";
                    printReference = "ITPlanSolution.CaptureArtifactReport";
                    break;
                case "CapturePeripherals":
                    printPOAlias = "PRF_UserPeripherals";
                    printReference = "ITPlanSolution.CaptureArtifactReport";
                    break;
                case "CaptureDevices":
                    printPOAlias = "DVC_UserDevices";
                    printReference = "ITPlanSolution.CaptureArtifactReport";
                    break;
                case "CaptureServiceProducts":
                    printPOAlias = "SRVPRDG_Cupture";
                    printReference = "ITPlanSolution.CaptureServiceProductsReport";
                    break;
            }

            if (!string.IsNullOrEmpty(printPOAlias))
            {
                // For matching templates, the view is handled by the class named in
                // printReference, in the "ITPlan" assembly, instead of the class set by the view
                // definition.
                aReport.ViewDef.AssemblyClass = printReference;
                aReport.ViewDef.AssemblyName = "ITPlan";
                AlfaPresentationDef poSource = ms.ViewManager.GetPresentationDef(printPOAlias);

                // The source presentation object has to be known to the view manager; otherwise an
                // exception naming the alias is thrown.
                if (poSource == null)
                {
                    throw new Exception(string.Format(SolTr.Translate("Presentation object {0} does not exist."),
                        printPOAlias));
                }

                poDef.Name = poAlias;
                poDef.HasDeleteButton = true;
                
                // Every source button except "ViewOptions" is copied into a new AlfaButton and
                // added after any buttons poDef already has.
                for (int i = 0; i < poSource.Buttons.Count; i++)
                {
                    if (!poSource.Buttons[i].Name.Equals("ViewOptions"))
                    {
                        AlfaButton button = new AlfaButton(poSource.Buttons[i]);
                        poDef.Buttons.Add(button);
                    }
                }
            }
        }
    }
}
