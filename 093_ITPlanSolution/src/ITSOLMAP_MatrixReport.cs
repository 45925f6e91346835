/*
 * Report variant of the solution map matrix, shown read-only through the inherited report handler.
 * After the map is created it caches the retired state name, the SolutionBusinessSupport class ID
 * and the retired colour. Item creation reads these to grey out retired supports. Navigation
 * redirects from a support to its object, and from a deleted solution application to its Base
 * original in read-only mode.
 */
using System;
using System.Drawing;

namespace ITPlanSolution;

[AlfaClass("PresentationObjectHandler")]
public class ITSOLMAP_MatrixReport : ITMPM_MatrixReport
{
    protected int sbsClassId = -1;
    protected string retiredState = "";
    protected Color retiredColor = Color.FromArgb(178, 178, 178);

    protected override ITMap CreateObjectMap(PrideRen.AlfaPresentationObject anObject)
    {
        ITMap result = base.CreateObjectMap(anObject);
        // These values are set only when a map was created; otherwise they stay at their defaults
        // of -1, empty and grey.
        if (result != null)
        {
            retiredState = ObjectStateManager.GetRetiredStateName(Cntx);
            sbsClassId = Cntx.GetClassId("SolutionBusinessSupport");
            retiredColor = result.MapDef.GetSolutionRetired_BColor(anObject);
        }
        return result;
    }

    protected override void CompleteMapItemCreation(
        AlfaDataSet ds,
        int iRow,
        PrideRen.AlfaMatrixItem anItem
    )
    {
        // Only the background colour changes here; the report sets no categories or dragging.
        if (anItem.Reference.ClassId == sbsClassId)
        {
            if (ds.GetString(iRow, "BSState", false) == retiredState)
            {
                anItem.BColor = retiredColor;
            }
        }
    }

    [AlfaMethod("PresentationObjectHandler", "OnBeforeNavigate")]
    public override void OnBeforeNavigate(
        PrideRen.AlfaPresentationObject anObject,
        PrideRen.AlfaActionInfo anInfo
    )
    {
        try
        {
            if (map == null)
            {
                // Returning here also skips the base navigation call after the try block.
                return;
            }

            if (anInfo.Name == "NavigateToObject")
            {
                AlfaReference targetRef = anInfo.Reference;
                string className = Cntx.GetClassName(targetRef);
                if (className == "SolutionBusinessSupport")
                {
                    targetRef = Cntx.GetRefValue(anInfo.Reference, "Object");
                    anInfo.Reference = targetRef;
                    className = Cntx.GetClassName(targetRef);
                }

                // A deleted solution application opens its Base original read-only. An empty Base
                // records an error, but base navigation still runs with the reference set above.
                if (className == "SolutionApplication" && Cntx.GetBoolValue(targetRef, "Deleted"))
                {
                    AlfaReference origAppRef = Cntx.GetRefValue(targetRef, "Base");
                    if (origAppRef.IsEmpty)
                    {
                        throw new AlfaSolutionException(SolTr.Translate("Cannot find the object."));
                    }

                    anInfo.ViewMode = AppViewMode.ReadOnly;
                    anInfo.Reference = origAppRef;
                }
            }
        }
        catch (Exception e)
        {
            anObject.ErrorState.Set(e, AppError.Error);
        }

        base.OnBeforeNavigate(anObject, anInfo);
    }
}
