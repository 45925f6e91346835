/*
 * Registers OnGetData, OnAddInstance and OnDetachInstance entry points for a presentation object.
 * It also holds a protected evaluation manager and an indicator lookup table that derived classes
 * can reach.
 */
using AlfaCore;
using PrideRen;

namespace ITPlanSolution;

[AlfaClass("PresentationObjectHandler")]
public class INDLUT_Range : AlfaExecutable {
    protected EvaluationManager evalMan;
    protected IndicatorLookupTable table;

    public INDLUT_Range() { }

    [AlfaMethod("PresentationObjectHandler", "OnGetData")]
    public void OnGetData(AlfaPresentationDataSet anObject) { }

    //---------------------------------------------------------------------------
    // Creates a new instance.
    //---------------------------------------------------------------------------
    [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
    public void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo) {
    }

    //---------------------------------------------------------------------------
    // Detaches the selected instance.
    //---------------------------------------------------------------------------
    [AlfaMethod("PresentationObjectHandler", "OnDetachInstance")]
    public void OnDetachInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo) {
    }
}
