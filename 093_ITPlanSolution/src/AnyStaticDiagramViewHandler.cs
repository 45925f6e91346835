/*
 * Handles views that show a static diagram of the view's base object: it sets the view caption,
 * supplies the static diagram source and supplies the data to open the diagram for design. The
 * diagram context control handlers are inherited from IFDiagramContextViewHandler, and the entry
 * and open handlers are virtual so subclasses can replace them.
 */
using System;

using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("ViewHandler")]
    public class AnyStaticDiagramViewHandler : IFDiagramContextViewHandler
    {
        public AnyStaticDiagramViewHandler()
        {
        }

        [AlfaMethod("ViewHandler", "OnEnterView")]
        public virtual void OnEnterView(IAlfaView aView)
        {
            try
            {
                AlfaClass cls = Cntx.FindClassById(aView.BaseReference.ClassId);
                // The caption changes only for classes deriving from USERPROJECT; a class caption
                // Project with NAME Alpha gives Project: Alpha, and an empty NAME leaves just
                // Project.
                if (cls != null && cls.HasParent("USERPROJECT"))
                {
                    string caption = Cntx.GetClassCaption(cls.Id);
                    string name = Cntx.GetStrValue(aView.BaseReference, "NAME");
                    if (name != "")
                    {
                        caption += ": " + name;
                    }
                    aView.Caption = caption;
                }

            }
            catch (Exception aErr)
            {
                aView.ErrorState.Set(aErr, AppError.Error);
            }
        }

        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public void OnGetDiagramSource(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                string dsStr = "";

                // An empty base reference yields an empty source string.
                if (!aView.BaseReference.IsEmpty)
                {
                    dsStr = AlfaDiagramSource.GetStaticSourceString(aView.BaseReference);
                }

                aCtrl.Data = dsStr;

            }
            catch (Exception aErr)
            {
                aView.ErrorState.Set(aErr, AppError.Error);
            }
        }

        [AlfaMethod("ViewHandler", "OnOpenDiagram")]
        public virtual void OnOpenDiagram(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                AlfaReference reference = aView.BaseReference;
                // With an empty base reference the control data is not touched.
                if (!reference.IsEmpty)
                {
                    aCtrl.Data = DiagramUtility.GetOpenDiagramData
                        (Cntx, reference, AlfaDiagramOpenInfo.OpenMode.DiagramDesign);
                }

            }
            catch (Exception aErr)
            {
                aView.ErrorState.Set(aErr, AppError.Error);
            }
        }

    }
} //namespace
