/*
 * Backs a view that lists the operational aspects an object may use and lets the user attach or
 * detach them. OnGetAspects gathers the aspects offered by the object's XObject and YObject, drops
 * any attached aspect that is no longer offered, and builds a sorted, captioned data set with an
 * IsUsed flag. OnExecuteAction works on that same data set from the presentation object, so it
 * does nothing until OnGetAspects has filled it.
 */
namespace ITPlanSolution;

using QuanoLix;
using AlfaCore;
using ObdaLix;
using PrideRen;
using System;

[AlfaClass("ViewHandler")]
public class BSP_Aspects_ViewHandler : AlfaExecutable
{
    public BSP_Aspects_ViewHandler()
    {
    }

    [AlfaMethod("ViewHandler", "OnEnterView")]
    public void OnEnterView(IAlfaView aView)
    {

    }

    [AlfaMethod("ViewHandler", "OnGetPresentationData")]
    public void OnGetAspects(AlfaPresentationDataSet anObject)
    {
        try
        {
            // Stays null when neither linked object offers an aspect; later steps check for null,
            // and then no data set is assigned.
            AlfaDataSet aspects = null;

            //1. Get aspects from XObject
            AlfaReference xObjRef = Cntx.GetRefValue(anObject.BaseReference, "XObject");
            if (!xObjRef.IsEmpty)
            {
                AlfaRefArray aspectsRefs = Cntx.GetRefArrayValue(xObjRef, "OperationalAspects");
                if (aspectsRefs.Count > 0)
                {
                    AlfaDataSet ds = Cntx.GetDataSet(aspectsRefs, "ShortName,Name", "ShortName,Name");
                    if (!AlfaDataSet.IsNullOrEmpty(ds))
                        aspects = ds;
                }
            }

            //2. Get aspects from YObject
            AlfaReference yObjRef = Cntx.GetRefValue(anObject.BaseReference, "YObject");
            if (!yObjRef.IsEmpty)
            {
                AlfaRefArray aspectsRefs = Cntx.GetRefArrayValue(yObjRef, "OperationalAspects");
                if (aspectsRefs.Count > 0)
                {
                    AlfaDataSet ds = Cntx.GetDataSet(aspectsRefs, "ShortName,Name", "ShortName,Name");
                    if (!AlfaDataSet.IsNullOrEmpty(ds))
                    {
                        // The first non-empty source becomes the result and a second one is
                        // appended, so an aspect offered by both appears twice until duplicates
                        // are removed below.
                        if (aspects == null)
                            aspects = ds;
                        else
                            aspects.AddDataSet(ds, false);
                    }
                }
            }

            if (aspects != null)
            {
                // IsUsed starts false on every row; the loop over the attached aspects sets it to
                // true.
                aspects.AddColumn("IsUsed", AlfaValueType.Boolean, false);
                aspects = aspects.RemoveDuplications();
            }

            // Attached aspects no longer offered are detached inside a transaction: with A, B, C
            // offered and B, D attached, the relation to D is removed and B's row gets IsUsed
            // true.
            Cntx.StartTransaction();
            bool saveNeeded = false;
            AlfaRefArray usedAspects;
            try
            {
                // deal with the used aspects
                usedAspects = Cntx.GetRefArrayValue(anObject.BaseReference, "Aspects");
                for (int i = 0; i < usedAspects.Count; i++)
                {
                    if (aspects == null || aspects.Rows.IndexOf(usedAspects[i]) == -1)
                    {
                        Cntx.RemoveRelation(anObject.BaseReference, "Aspects", usedAspects[i]);
                        saveNeeded = true;
                    }
                    else
                    {
                        int pos = aspects.Rows.IndexOf(usedAspects[i]);
                        if (pos != -1)
                            aspects.PutValue(pos, "IsUsed", true);
                    }
                }
            }
            finally
            {
                // saveNeeded is true only when at least one relation was removed, and the finally
                // block ends the transaction even if a removal throws.
                Cntx.EndTransaction(saveNeeded);
            }

            if (aspects != null)
            {
                // The translated class caption lets rows be grouped by aspect type before short
                // name and name.
                aspects.AddColumn("ClassCaption", AlfaValueType.String, true);
                for (int i = 0; i < aspects.Count; i++)
                    aspects.PutValue(i, "ClassCaption", Tr.TranslateMM(Cntx.FindClassById(aspects[i].Reference.ClassId).Caption));

                aspects.SortColumns.Clear();
                aspects.SortColumns.Add("ClassCaption");
                aspects.SortColumns.Add("ShortName");
                aspects.SortColumns.Add("Name");
                aspects.Sort();

                aspects.Info = new AlfaDataSetInfo();
                aspects.Info.CreateColInfo(SolTr.Translate("Aspect Short Name"), aspects.GetColIndex("ShortName"), 40, true);
                aspects.Info.CreateColInfo(SolTr.Translate("Aspect Name"), aspects.GetColIndex("Name"), 40, true);
                aspects.Info.CreateColInfo(SolTr.Translate("Type"), aspects.GetColIndex("ClassCaption"), 40, true);
                aspects.Info.CreateColInfo(SolTr.Translate("Used"), aspects.GetColIndex("IsUsed"), 20, true);

                anObject.DataSet = aspects;
            }

        }
        catch (Exception e)
        {
            anObject.ErrorState.Set(e);
        }
    }

    [AlfaMethod("ViewHandler", "OnExecuteAction")]
    public void OnExecuteAction(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
    {
        try
        {
            // The rows and their selection come from OnGetAspects; without them there is nothing
            // to act on.
            AlfaDataSet aspects = anObject.DataSet;
            if (AlfaDataSet.IsNullOrEmpty(aspects))
                return;

            AlfaRefArray usedAspects = Cntx.GetRefArrayValue(anObject.BaseReference, "Aspects");

            switch (anInfo.Name)
            {
                default:
                    break;

                // Each selected row that is not attached gets a relation; adding it to usedAspects
                // as well stops a repeated reference from being added twice, and IsUsed is set so
                // the grid shows the change.
                case "AddAspects":
                    for (int i = 0; i < aspects.Count; ++i)
                    {
                        if (aspects[i].IsSelected && !usedAspects.Contains(aspects[i].Reference))
                        {
                            Cntx.AddRelation(anObject.BaseReference, "Aspects", aspects[i].Reference);
                            usedAspects.Add(aspects[i].Reference);
                            aspects.PutValue(i, "IsUsed", true);
                        }
                    }
                    break;

                // Mirrors AddAspects: only selected, attached rows are detached, and IsUsed is
                // cleared.
                case "RemoveAspects":
                    for (int i = 0; i < aspects.Count; ++i)
                    {
                        if (aspects[i].IsSelected && usedAspects.Contains(aspects[i].Reference))
                        {
                            Cntx.RemoveRelation(anObject.BaseReference, "Aspects", aspects[i].Reference);
                            usedAspects.Remove(aspects[i].Reference);
                            aspects.PutValue(i, "IsUsed", false);
                        }
                    }
                    break;
            }

        }
        catch (Exception e)
        {
            anObject.ErrorState.Set(e);
        }
    }
}
