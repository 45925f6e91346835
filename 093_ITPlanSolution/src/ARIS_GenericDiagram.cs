/*
 * Loads and drives a generic ARIS diagram view. OnGetData reads the DiagramView reference from the
 * context object and has DiagramViewManager build an information flow diagram. The diagram is
 * aggregated only if the ActivateAggregation action ran just before. OnBeforeEdit sends ARIS
 * functions to their own editor view. OnBeforeNavigate turns a navigation item on the diagram into
 * the ARIS diagrams it refers to, then either jumps straight to one or offers a list to choose
 * from.
 */
using Syncfusion.XlsIO;
using System.Data;

using System.Drawing.Text;
using System;
using Syncfusion.XlsIO.Implementation;
using AlfaCore;
using QuanoLix;
using PrideRen;
using MibeNor;
using System.Text;
using Lucene.Net.Search;
using Lucene.Net.Index;
using ObdaLix;

namespace ITPlanSolution
{
[AlfaClass("PresentationObjectHandler")]
public class ARIS_GenericDiagram : AlfaExecutable
{
    /// <summary>
    /// One-shot flag: it is set by ActivateAggregation, consumed by the next OnGetData and reset
    /// right after a successful load. If the load throws, the flag stays set for the next call.
    /// </summary>
    protected bool bAggregate = false;
    private AlfaReference diagramViewRef = AlfaReference.Empty;

    public ARIS_GenericDiagram()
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
            // The diagram is cleared first, so a failed load leaves no stale diagram behind.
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

    [AlfaMethod("PresentationObjectHandler", "OnBeforeEdit")]
    public void OnBeforeEdit(AlfaPresentationDiagram anObject, AlfaActionInfo anInfo)
    {
        try
        {
            // Only Edit actions on OT_FUNC objects are redirected. Every other object keeps the
            // view the caller chose.
            if(anInfo.Name == "Edit")
            {
                AlfaClass objClass = Cntx.FindClassById(anInfo.Reference.ClassId);
                if(objClass != null)
                {
                    if(objClass.Name == "OT_FUNC")
                    {
                        // BP function
                        anInfo.View = "OT_FUNC_Editor";
                    }
                }
            }
        }
        catch (Exception e)
        {
            anObject.ErrorState.Set(e, AppError.Ok);
        }
    }

    [AlfaMethod("PresentationObjectHandler", "OnBeforeNavigate")]
    public void OnBeforeNavigate(AlfaPresentationDiagram anObject, AlfaActionInfo anInfo)
    {
        try
        {
            const string objName = "ARIS_Items:ARIS_Navigation";
            // Navigation applies only when the selected area is a user item from
            // ARIS_Items:ARIS_Navigation with a non-empty object reference.
            if (anObject.SelectedArea != null)
            {
                AlfaDiagramObject diagramObj = anObject.Diagram.FindObjectByUniqueId(anObject.SelectedArea.ObjectId);
                if (diagramObj != null && diagramObj is AlfaDiagramUserItem)
                {
                    AlfaDiagramUserItem userItem = diagramObj as AlfaDiagramUserItem;
                    if (userItem.ItemSource == objName)
                    {
                        AlfaReference objRef = userItem.ObjRef;
                        if (!AlfaReference.IsNullOrEmpty(objRef))
                        {
                            // ARIS_MODELS holds space-separated ARIS IDs, which are matched
                            // against ARIS_DIAGRAM.ARIS_ID.
                            string idList = Cntx.GetStrValue(objRef, "ARIS_MODELS");
                            if (!string.IsNullOrEmpty(idList))
                            {
                                AlfaStrArray idArray = new AlfaStrArray(idList, ' ');
                                string sql = $"SELECT REFSTR, NAME, ARIS_MODELTYPE FROM ARIS_DIAGRAM WHERE ARIS_ID IN {idArray.ToString_NativeSql()}";
                                AlfaDataSet ds = Cntx.ModelSource.GetDataSetSql(sql);
                                if (AlfaDataSet.IsNullOrEmpty(ds))
                                {
                                    // When no diagram matches, navigation has no target.
                                    anInfo.Reference = AlfaReference.Empty;
                                    return;
                                }
                                ds.SetRowReferenceFromColumn("REFSTR");
                                // The diagram already open is removed. The loop walks backwards so
                                // that removals do not skip rows.
                                for (int i = ds.Count - 1; i >= 0; i--)
                                {
                                    if (ds[i].Reference.Equals(anObject.BaseReference))
                                    {
                                        ds.Rows.RemoveAt(i);
                                    }
                                }
                                // Exactly one remaining diagram is opened directly. Any other
                                // count, including zero after the removal, takes the choice path.
                                if (ds.Count == 1)
                                {
                                    anInfo.Reference = ds[0].Reference;
                                }
                                else
                                {
                                    anInfo.Reference = AlfaReference.Empty;
                                    ds.AddColumn("VIEW", AlfaValueType.String, false);
                                    for (int i = 0; i < ds.Count; i++)
                                    {
                                        string diagramName = ds.GetString(i, "NAME");
                                        string diagramType = ArisHelper.GetTypeName(ds.GetString(i, "ARIS_MODELTYPE"));
                                        // Each name shows its ARIS model type in parentheses, and
                                        // every entry opens in the GraphicView:ARIS_GenericDiagram
                                        // view.
                                        diagramName += " (" + diagramType + ")";
                                        ds.PutValue(i, "NAME", diagramName);
                                        ds.PutValue(i, "VIEW", "GraphicView:ARIS_GenericDiagram");
                                        // The first entry is preselected.
                                        if(i == 0)
                                        {
                                            ds[i].IsSelected = true;
                                        }
                                    }
                                    // The model type column is dropped once its value has been
                                    // merged into the name.
                                    ds.RemoveColumn("ARIS_MODELTYPE");
                                    anInfo.DataSet = ds;
                                    anInfo.ViewCaption = SolTr.Translate("Which ARIS business process model do you want to open?");
                                }
                            }
                        }
                    }
                }
            }
        }
        catch (Exception e)
        {
            anObject.ErrorState.Set(e, AppError.Ok);
        }
    }
}
}
