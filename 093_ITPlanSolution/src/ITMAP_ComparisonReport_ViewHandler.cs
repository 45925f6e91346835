/*
 * Drives a comparison report form in two steps: a picker with four fixed comparison types, and an
 * object picker whose choices depend on the chosen type. Both pickers keep the context object
 * consistent. When the stored choice is missing or no longer valid, the first entry is selected
 * and written back. So when OnGetComparisonType runs before OnGetObjects, OnGetObjects reads a
 * Type that the first step has already normalized. All methods are virtual, so derived handlers
 * can replace them.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using MibeNor;
using System;

namespace ITPlanSolution
{
    [AlfaClass("ViewHandler")]
    public class ITMAP_ComparisonReport_ViewHandler : AlfaExecutable
    {
        public ITMAP_ComparisonReport_ViewHandler() : base() { }

        /*****************************************************************************/

        [AlfaMethod("ViewHandler", "OnEnterView")]
        public virtual void OnEnterView(IAlfaView aView)
        {
        }

        /*****************************************************************************/

        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public virtual void OnGetComparisonType(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                // These keys are stored in the context's Type property and must match the case
                // labels in OnGetObjects exactly. lLocalTypes holds the displayed labels in the
                // same order.
                AlfaStrArray lTypes = new AlfaStrArray("Organization,Market Product,Business Process,Domain", ',');
                AlfaStrArray lLocalTypes = new AlfaStrArray();
                lLocalTypes.Add(SolTr.Translate("Organization"));
                lLocalTypes.Add(SolTr.Translate("Market Product"));
                lLocalTypes.Add(SolTr.Translate("Business Process"));
                lLocalTypes.Add(SolTr.Translate("Domain"));
                AlfaDataSet lDataSet = Cntx.CreateStringDataSet(lTypes, false, false, false);
                CommonUtil.TranslateStringDataSet(lDataSet, lLocalTypes);
                string lType = Cntx.GetStrValue(aView.ContextReference, "Type");
                // An empty or unknown stored type falls back to the first key, Organization, which
                // is also saved.
                if(lTypes.Contains(lType))
                {
                    lDataSet.Select(lType, true);
                }
                else
                {
                    lDataSet.Select(0, true);
                    Cntx.PutValue(aView.ContextReference, "Type", lTypes[0]);
                }    

                aCtrl.DataSet = lDataSet;
            }
            catch (Exception lException)
            {
                aView.ErrorState.Set(lException, AppError.Error);
            }

        }

        /*****************************************************************************/

        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public virtual void OnGetObjects(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                AlfaReference lReference = aView.BaseReference;
                string lType = Cntx.GetStrValue(aView.ContextReference, "Type");
                string lClassName = "";
                string lProperty = aCtrl.PropertyName;
                string lSortString = "";
                string lDataProps = "";

                // Maps the type to the base-object property that holds the candidate references,
                // plus the fields to load and the sort order. Business Process and Domain also
                // load level fields and sort by the numeric level before the name.
                switch(lType)
                {
                    case "Organization":
                        lClassName = "YObjects1";
                        lDataProps = "Name";
                        lSortString = "Name";
                        break;
                    case "Market Product":
                        lClassName = "YObjects2";
                        lDataProps = "Name";
                        lSortString = "Name";
                        break;
                    case "Business Process":
                        lClassName = "XObjects1";
                        lDataProps = "LevelIDNum,LevelID,Name";
                        lSortString = "LevelIDNum,Name";
                        break;
                    case "Domain":
                        lClassName = "XObjects2";
                        lDataProps = "LevelIDNum,LevelID,Name";
                        lSortString = "LevelIDNum,Name";
                        break;
                }

                AlfaRefArray lRefs = Cntx.GetRefArrayValue(lReference, lClassName);
                // With no candidates, the control's saved selection is cleared and no data set is
                // assigned. The same applies when none of the references yield rows.
                if(lRefs.Count == 0)
                {
                    Cntx.ClearValue(aView.ContextReference, lProperty);
                    return;
                }    

                AlfaDataSet lDataSet = CommonUtil.GetDataSetEx(Cntx, lRefs, lDataProps, lSortString);
                if(lDataSet.Count == 0)
                {
                    Cntx.ClearValue(aView.ContextReference, lProperty);
                    return;
                }    
                // LevelIDNum is needed only for sorting, so it is dropped before the list is
                // shown.
                lDataSet.RemoveColumn("LevelIDNum");
                AlfaReference lRef = Cntx.GetRefValue(aView.ContextReference, lProperty);
                // The saved reference is checked against the base object's candidates. A reference
                // left over from another type fails this check and is replaced.
                if (lRefs.Contains(lRef))
                {
                    lDataSet.Select(lRef, true);
                }
                else
                {
                    // The default is the first row in sorted order, for example the lowest
                    // LevelIDNum for processes and domains, and it is saved so that later reads
                    // see a valid choice.
                    lDataSet.Select(0, true);
                    Cntx.PutValue(aView.ContextReference, lProperty, lDataSet[0].Reference);
                }

                aCtrl.DataSet = lDataSet;
            }
            catch (Exception lException)
            {
                aView.ErrorState.Set(lException, AppError.Error);
            }
        }

        /*****************************************************************************/
    }
}
