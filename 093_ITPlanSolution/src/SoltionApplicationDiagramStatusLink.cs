/*
 * Builds an information flow diagram for the base object through DiagramViewManager, using the
 * DiagramView reference of the context object. The ActivateAggregation action sets a flag that
 * makes only the next OnGetData load aggregated; the flag is reset after that load.
 */
using Syncfusion.XlsIO;

using System.Drawing.Text;
using System;
using Syncfusion.XlsIO.Implementation;
using AlfaCore;
using QuanoLix;
using PrideRen;
using MibeNor;
using Lucene.Net.Search;
using Lucene.Net.Index;
using ObdaLix;

namespace ITPlanSolution
{
[AlfaClass("PresentationObjectHandler")]
public class SoltionApplicationDiagramStatusLink : AlfaExecutable
{
    /// <summary>
    /// One-shot aggregation flag. It is reset only after a load that does not throw.
    /// </summary>
    protected bool bAggregate = false;
    private AlfaReference diagramViewRef = AlfaReference.Empty;

    public SoltionApplicationDiagramStatusLink()
    {
    }

    private void Init(AlfaPresentationDiagram anObject)
    {
        diagramViewRef = Cntx.GetRefValue(anObject.ContextReference, "DiagramView");
    }

    [AlfaMethod("PresentationObjectHandler", "OnGetData")]
    public void OnGetData(AlfaPresentationDiagram anObject)
    {
        try
        {
            // The diagram is cleared first, so a failed load shows no stale diagram.
            anObject.Diagram = null;

            Init(anObject);

            DiagramViewManager mngr = new DiagramViewManager(Cntx);

            AlfaDiagram diagram = mngr.LoadInformationFlowDiagram(anObject, anObject.BaseReference,
                                anObject.ContextReference, diagramViewRef, bAggregate);

            bAggregate = false;

            anObject.Diagram = diagram;
        }
        catch (Exception e)
        {
            anObject.ErrorState.Set(e, AppError.Ok);
        }
    }

    [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
    public void OnExecuteAction(AlfaPresentationDiagram anObject, AlfaActionInfo anInfo)
    {
        try
        {
            if (anInfo.Name == "ActivateAggregation")
            {
                bAggregate = true;
            }
        }
        catch (Exception e)
        {
            anObject.ErrorState.Set(e, AppError.Ok);
        }
    }
}
}
