/*
 * Builds and serves an editable relationship report view. CreateView assembles a view definition
 * with a collapsible top panel holding an "Update" submit button, plus a fill-docked,
 * inline-editable dataset presentation, and attaches it to the report. When data is requested,
 * OnGetRelationsTable lets the base class fill the dataset, then expands its rows, initialises the
 * map and turns on editing. On submit, OnPutRelationsTable writes the edited rows back through
 * PutRelationshipData.
 */
using System;
using QuanoLix;
using AlfaCore;
using ZendeLin;
using PrideRen;
using MibeNor;

namespace ITPlanSolution
{
    [AlfaClassAttribute("ViewHandler")]
    public class RelationshipEditable_ReportView : Relationship_ReportView
    {
        /// <summary>
        /// Builds the whole view definition locally and only assigns it to aReport.ViewDef as the
        /// last step.
        /// </summary>
        public static void CreateView(AlfaModelSource ms, AlfaReport aReport)
        {
            ITMapDef oMapDef = ITMapDef.CreateMapDef(ms.Context);
            AlfaStrArray dataValues = new AlfaStrArray();

            // Reads only the first aspect group and its first aspect, building entries like
            // "Group:Aspect:Value". With no groups or no aspects, dataValues stays empty.
            if(oMapDef.AspectGroups.Count > 0)
            {
                ITMapAspectGroup oAspectGroup = oMapDef.AspectGroups[0];
                if (oAspectGroup.Aspects.Count > 0)
                {
                    ITMapAspect aspect = oAspectGroup.Aspects[0];
                    for(int iIx = 0; iIx < aspect.Values.Count; iIx++)
                        dataValues.Adjoin(oAspectGroup.Name + ":" + aspect.Name + ":" + aspect.Values[iIx]);
                    }
            }


            AlfaViewDef oViewDef = new AlfaViewDef();
            oViewDef.CanCreateBookmark = true;
            oViewDef.OwnerTag = aReport;
            // For a report whose InstanceId is 42, the view is named "Report_42".
            oViewDef.Name = "Report_" + aReport.InstanceId;
            oViewDef.Caption = aReport.Caption;
            oViewDef.SaveContext = true;
            oViewDef.Type = AlfaViewDef.Types.GraphicView;
            oViewDef.DesignType = AlfaViewDef.DesignTypes.ReportView;
            oViewDef.Accessibility = AlfaAccessibility.Private;
            // Together with AssemblyClass, this points at this class, whose attributed methods are
            // the ones the AlfaMethod entries name.
            oViewDef.AssemblyName = typeof(RelationshipEditable_ReportView).Assembly.GetName().Name;
            oViewDef.AssemblyClass = typeof(RelationshipEditable_ReportView).FullName;

            AlfaMethod oMethod = new AlfaMethod("OnEnterView", "OnEnterView");
            oViewDef.Methods.Add(oMethod);

            AlfaControlDef oParamsDef = new AlfaControlDef();
            oParamsDef.Name = "ParametersPanel";
            oParamsDef.Collapsable = true;
            oParamsDef.Type = "Panel";
            oParamsDef.Dock = "Top";
            oParamsDef.Height = 87;
            oParamsDef.TabIndex = 0;
            oViewDef.Controls.Add(oParamsDef);

                   
            // Layout cursor for controls inside the panel. The button is placed at left 0, top 14
            // and takes tab index 0, after which tabIx becomes 1.
            int leftPx = 0;
            int topPx = 14;
            int tabIx = 0;
            AlfaControlDef oCtrlDef = null;

            oCtrlDef = new AlfaControlDef();
            oCtrlDef.Name = "SubmitButton";
            oCtrlDef.Type = "Button";
            oCtrlDef.DefaultButton = true;
            oCtrlDef.Height = 20;
            oCtrlDef.Width = 100;
            oCtrlDef.Caption = "Update";
            oCtrlDef.Submit = true;
            oCtrlDef.Left = leftPx;
            oCtrlDef.Top = topPx;
            oCtrlDef.TabIndex = tabIx++;
            oCtrlDef.Methods.Add(new AlfaMethod("OnClickSubmit", "OnButtonClick"));
            oParamsDef.Controls.Add(oCtrlDef);        



            oCtrlDef = new AlfaControlDef();
            oCtrlDef.Name = "DataSet";
            oCtrlDef.Type = "Presentation";
            oCtrlDef.SubType = "DataSet";
            oCtrlDef.Dock = "Fill";
            oCtrlDef.RefreshOnSubmit = true;
            oCtrlDef.Source = "PO";
            oCtrlDef.TabIndex = 1;
            oCtrlDef.InlineEdit = true;            
            // Binds data retrieval to OnGetRelationsTable and data submission to
            // OnPutRelationsTable in this class.
            oMethod = new AlfaMethod("OnGetRelationsTable", "OnGetPresentationData");
            oCtrlDef.Methods.Add(oMethod);
            oMethod = new AlfaMethod("OnPutRelationsTable", "OnPutControlData");
            oCtrlDef.Methods.Add(oMethod);
            oViewDef.Controls.Add(oCtrlDef);

            AlfaPresentationDef oPresentDef = new AlfaPresentationDef();
            oPresentDef.Name = "PO";
            oPresentDef.HasToolBar = true;
            oPresentDef.HasEditButton = false;
            oViewDef.PresentationObjects.Add(oPresentDef);

            // At this point oCtrlDef still refers to the DataSet control, so the publication
            // control is inserted relative to it.
            if (aReport.PublicationDefs.Count > 0)
                aReport.InsertPublicationControl(oViewDef, oCtrlDef);

            aReport.ViewDef = oViewDef;   
        }

        [AlfaMethodAttribute("ViewHandler", "OnGetPresentationData")]
        public override void OnGetRelationsTable(AlfaPresentationDataSet anObject)
        {
            // When bExecute is false, the presentation object is left unfilled.
            if (!bExecute)
                return;

            // The base class fills anObject.DataSet first, and the steps below work on that
            // result.
            base.OnGetRelationsTable(anObject);


            AlfaDataSet oDataSet = anObject.DataSet;
            if (oDataSet == null)
                return;

            // Rows are expanded before InitMap and before editing is enabled. Any failure is shown
            // on the caption bar instead of being thrown.
            try
            {
                oDataSet.ExpandAllRows();
                InitMap(oDataSet);
                MakeDataSetEditable(oDataSet, true);

            }
            catch (Exception e)
            {
                anObject.CaptionBarException = e;
            }
        }

        [AlfaMethodAttribute("ViewHandler", "OnPutControlData")]
        public void OnPutRelationsTable(IAlfaView aView, IAlfaControl aControl)
        {
            // A null control, or one that is not an AlfaControl, makes this a silent no-op, as
            // does a missing dataset.
            AlfaControl oDataSetControl = aControl as AlfaControl;
            if (oDataSetControl == null)
                return;

            AlfaDataSet oDataSet = (oDataSetControl.PresentationObject as
                AlfaPresentationDataSet)?.DataSet;

            if (oDataSet == null)
                return;

            try
            {

                // A failed write is recorded in the presentation object's error state rather than
                // thrown.
                PutRelationshipData(oDataSet, true);
            }
            catch (Exception e)
            {
                oDataSetControl.PresentationObject.ErrorState.Set(e, AppError.Error);
            }

        }
    }
}
