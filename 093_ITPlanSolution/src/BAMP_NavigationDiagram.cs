/*
 * Base handler for navigation diagram presentations. OnGetData creates the BAMPresentation helper,
 * resolves the diagram and shows it, and the action handlers later reuse that helper. The diagram
 * is the base reference itself when its class descends from USERPROJECT, otherwise the reference
 * held in the base's Diagram attribute. If the presentation's ForwardedDiagram global holds a
 * diagram that is not disposed, that diagram is shown instead of loading one. OnCreateInstance and
 * OnAfterEdit are empty hooks for subclasses, and CheckButtons disables buttons whose action
 * cannot apply.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class BAMP_NavigationDiagram : AlfaExecutable
    {
        /// <summary>
        /// Set to true once a forwarded diagram has been shown; nothing here sets it back to false.
        /// </summary>
        protected bool bForwarded = false;
        /// <summary>
        /// Assigned only in OnGetData, so OnExecuteAction and the subclass handlers that use it
        /// need OnGetData to have run first on this instance.
        /// </summary>
        protected BAMPresentation bamp;

        public BAMP_NavigationDiagram()
        {

        }

        [AlfaMethod("PresentationObjectHandler", MetadataDef.OMOnGetData)]
        public virtual void OnGetData(AlfaPresentationDiagram anObject)
        {
            try
            {
                bamp = new BAMPresentation(Cntx);
                AlfaReference diagram = AlfaReference.Empty;
                AlfaClass cls = Cntx.FindClassById(anObject.BaseReference.ClassId);
                if (cls != null && cls.HasParent("USERPROJECT"))
                    diagram = anObject.BaseReference;
                else
                    diagram = Cntx.GetRefValue(anObject.BaseReference, "Diagram");

                // Buttons are checked before the forwarded-diagram return, so they are updated on
                // both paths.
                CheckButtons(anObject);
                AlfaDiagram d = null;

                // The global is cast directly, so a stored value of any other type throws and ends
                // up on the error state.
                AlfaDiagram forwardedDiagram = (AlfaDiagram)anObject.Globals["ForwardedDiagram"];
                if (forwardedDiagram != null && forwardedDiagram.Disposed == false)
                {
                    bForwarded = true;
                    anObject.Diagram = forwardedDiagram;
                    return;
                }
                // The diagram is loaded only when no live forwarded diagram is present.
                d = bamp.LoadDiagram(diagram);
                anObject.Diagram = d;
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", MetadataDef.OMOnCreateInstance)]
        public virtual void OnCreateInstance(AlfaPresentationDiagram anObject, AlfaActionInfo anInfo)
        {

        }

        [AlfaMethod("PresentationObjectHandler", MetadataDef.OMOnAfterEdit)]
        public virtual void OnAfterEdit(AlfaPresentationDiagram anObject, AlfaActionInfo anInfo, bool bRes)
        {

        }

        [AlfaMethod("PresentationObjectHandler", MetadataDef.OMOnExecuteAction)]
        public virtual void OnExecuteAction(AlfaPresentationDiagram anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // For DrillDown on a base whose class descends from USERPROJECT, the presentation
                // passed on is its MASTEROBJECT rather than the base itself.
                if (anInfo.Name == "DrillDown")
                {
                    AlfaReference pres = anObject.BaseReference;
                    AlfaClass cls = Cntx.FindClassById(anObject.BaseReference.ClassId);
                    if (cls != null && cls.HasParent("USERPROJECT"))
                        pres = Cntx.GetRefValue(anObject.BaseReference, "MASTEROBJECT");

                    bamp.DrillDown(anObject, anInfo, pres);
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", MetadataDef.OMOnOpenPresentationDiagram)]
        public virtual void OnOpenDiagram(AlfaPresentationDiagram anObject, AlfaActionInfo anInfo)
        {
            try
            {
                AlfaReference diagram = AlfaReference.Empty;
                AlfaClass cls = Cntx.FindClassById(anObject.BaseReference.ClassId);
                if (cls != null && cls.HasParent("USERPROJECT"))
                    diagram = anObject.BaseReference;
                else
                    diagram = Cntx.GetRefValue(anObject.BaseReference, "Diagram");

                // An empty diagram reference is reported as a translated error. Otherwise
                // anInfo.Parameters receives the data needed to open the diagram in plain mode.
                if (diagram.IsEmpty)
                    throw new AlfaSolutionException(SolTr.Translate("The diagram has not been defined."));

                anInfo.Parameters = DiagramUtility.GetOpenDiagramData(Cntx, diagram, AlfaDiagramOpenInfo.OpenMode.Plain);
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        /// <summary>
        /// Points the action at aPresRef, shown in the graphic view named after the current view
        /// definition. For example, a view definition named Main gives GraphicView:Main.
        /// </summary>
        protected void SetNavigation(AlfaPresentationObject anObject, AlfaActionInfo anInfo, AlfaReference aPresRef,
                                       string aPresType)
        {
            anInfo.NextOperation = ButtonOperation.None;
            anInfo.View = "GraphicView:" + anObject.View.ViewDef.Name;
            anInfo.Reference = aPresRef;
        }

        /// <summary>
        /// A base whose class descends from USERPROJECT cannot use &amp;New. Any other base without
        /// a Diagram cannot use OpenDiagram.
        /// </summary>
        public virtual void CheckButtons(AlfaPresentationDiagram anObject)
        {
            AlfaReference diagram = AlfaReference.Empty;
            AlfaClass cls = Cntx.FindClassById(anObject.BaseReference.ClassId);
            if (cls != null && cls.HasParent("USERPROJECT"))
            {
                AlfaButton newButton = anObject.FindButtonByName("&New");
                if (newButton != null)
                    newButton.Enabled = false;
            }
            else
            {
                diagram = Cntx.GetRefValue(anObject.BaseReference, "Diagram");
                if (diagram.IsEmpty)
                {
                    AlfaButton openButton = anObject.FindButtonByName("OpenDiagram");
                    if (openButton != null)
                        openButton.Enabled = false;
                }
            }
        }

    }

}
